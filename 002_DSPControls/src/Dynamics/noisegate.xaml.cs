/*
 * Code-behind for the noise gate control; it only loads the XAML-defined components.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// noisegate.xaml 的互動邏輯
    /// </summary>
    public partial class NoiseGate : UserControl
    {
        public NoiseGate()
        {
            InitializeComponent();
        }
    }
}
