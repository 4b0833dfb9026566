/*
 * A mute button block. UpdateData shows a mute state by setting the button's Tag, and a click
 * raises evnButtonTick and then evnValueChanged with the stored module header and
 * MODULE_TYPE.MUTE. The click itself never changes the shown state; only UpdateData does.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// Interaktionslogik für BlockMute.xaml
    /// </summary>
    public partial class BlockMute : UserControl
    {
        public delegate void ValueChanged(tag_module_header hdr, MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;

        // Ereignisdefinition hinzufügen
        public delegate void ButtonTick(); // Delegate definieren
        public event ButtonTick evnButtonTick; // Ereignis definieren

        private tag_module_header modData;

        public BlockMute()
        {
            InitializeComponent();
        }

        public void UpdateData(kMUTE mute)
        {
            // Only kMUTE.Unmute selects "mute"; every other kMUTE value selects "un_mute".
            if (mute == kMUTE.Unmute)
            {
                cmdMute.Tag = "mute";
            }
            else
            {
                cmdMute.Tag = "un_mute";
            }
        }

        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            if (evnButtonTick != null)
            {
                evnButtonTick(); // Ereignis auslösen
            }
            // This runs after the tick event, so tick handlers always see the click first.
            if (evnValueChanged != null) { evnValueChanged(modData, MODULE_TYPE.MUTE); }
        }
    }
}
