/*
 * Hosts the channel EQ layout defined in XAML; the code only initialises it and exposes chLink, an
 * integer array that starts empty.
 */
using SyvoRio.lib;
using System.Windows.Controls;
using static SyvoRio.lib.FFTConstaint;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for ChannelEQknob.xaml
    /// </summary>
    public partial class ChannelEQknob : UserControl
    {
        public int[] chLink = new int[0];
        public ChannelEQknob()
        {
            InitializeComponent();
        }
    }
}
