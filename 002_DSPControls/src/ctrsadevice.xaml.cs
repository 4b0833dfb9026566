using System.Windows;
using System.Windows.Controls;


namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSAdevice.xaml
    /// </summary>
    public partial class ctrSAdevice : UserControl
    {
        public ctrSAdevice()
        {
            // Until InitializeComponent runs, the txtdb field declared in the markup stays null.
            InitializeComponent();
        }
    }
}
