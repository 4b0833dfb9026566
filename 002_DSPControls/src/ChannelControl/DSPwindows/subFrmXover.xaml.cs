using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.ChannelControl.DSPwindows
{
    public partial class subFrmXover : Window
    {
        /// <summary>
        /// This window has no controls or logic beyond its generated setup.
        /// </summary>
        public subFrmXover()
        {
            InitializeComponent();
        }
    }
}
