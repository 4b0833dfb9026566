using System.Windows.Controls;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for EQfullSize.xaml
    /// </summary>
    public partial class EQfullSize : UserControl
    {    
        public EQfullSize()
        {
            // Holds no state or logic; it only loads its XAML, an empty grid.
            InitializeComponent();           
        }
    }
}
