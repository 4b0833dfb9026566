/*
 * User control whose code only loads its XAML-defined content in the constructor and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

using SyvoRio.lib;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrtogglebutton.xaml
    /// </summary>
    public partial class ctrToggleButton : UserControl
    {
        public ctrToggleButton()
        {
            this.InitializeComponent();
        }

    }

}
