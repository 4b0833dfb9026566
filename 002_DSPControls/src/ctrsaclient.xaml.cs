using System.Windows;
using System.Windows.Controls;


namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSAclient.xaml
    /// </summary>
    public partial class ctrSAclient : UserControl
    {
        public ctrSAclient()
        {
            // InitializeComponent loads the markup layout; it must run before any element in the
            // markup is used.
            InitializeComponent();
        }
    }
}
