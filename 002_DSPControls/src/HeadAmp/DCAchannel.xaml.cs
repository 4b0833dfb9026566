/*
 * Code-behind for the DCAchannel user control; the constructor just loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace DSP.Controls.HeadAmp
{
    public partial class DCAchannel : UserControl
    {
        public DCAchannel()
        {
            InitializeComponent();
        }
    }
}
