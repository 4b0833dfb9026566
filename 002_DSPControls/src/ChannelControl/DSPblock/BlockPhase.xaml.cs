/*
 * A phase button block. UpdateData shows a phase state by setting the button's Tag, and a click
 * raises evnButtonTick and then evnValueChanged with the stored module header. The click itself
 * never changes the shown state; only UpdateData does.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// Interaktionslogik für BlockPhase.xaml
    /// </summary>
    public partial class BlockPhase : UserControl
    {
        public delegate void ValueChanged(tag_module_header hdr, MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;

        // Ereignisdefinition hinzufügen
        public delegate void ButtonTick(); // Delegate definieren
        public event ButtonTick evnButtonTick; // Ereignis definieren

        private tag_module_header modData;

        public BlockPhase()
        {
            InitializeComponent();
        }

        public void UpdateData(kPHASE phase)
        {
            // Only kPHASE.Normal selects "phase_nor"; every other kPHASE value selects
            // "phase_inv".
            if (phase == kPHASE.Normal)
            {
                cmdPhase.Tag = "phase_nor";
            }
            else
            {
                cmdPhase.Tag = "phase_inv";
            }
        }

        private void cmdPhase_Click(object sender, RoutedEventArgs e)
        {
            if (evnButtonTick != null)
            {
                evnButtonTick(); // Ereignis auslösen
            }
            // This runs after the tick event, and it passes MODULE_TYPE.Trim as the module type.
            if (evnValueChanged != null) { evnValueChanged(modData, MODULE_TYPE.Trim); }
        }
    }
}
