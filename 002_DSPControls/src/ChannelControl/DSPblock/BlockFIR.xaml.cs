/*
 * Shows an FIR block button whose Tag switches between fir_off and fir_on from a bypass value
 * passed in by the caller, because the control keeps no FIR state of its own. A left click raises
 * evnShowFrm. A right-button press raises evnButtonTick and then evnValueChanged with
 * FIR_2_MUTIPLY_BYPASS.
 */
using SyvoRio.lib;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockFIR.xaml 的互動邏輯
    /// </summary>
    public partial class BlockFIR : UserControl
    {
        public BlockFIR()
        {
            InitializeComponent();
        }
        public delegate void ValueChanged(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;
        SyvoRio.lib.kStruct.tag_module_header modData;
        public delegate void ButtonTick();
        public event ButtonTick evnButtonTick;
        public event ButtonTick evnShowFrm;

        public void UpdateData(kBYPASS bypass)
        {
            // Any value other than BYPASS, including REVERSE, shows the fir_on tag.
            if (bypass == kBYPASS.BYPASS)
            {
                cmdFIR.Tag = "fir_off";
            }
            else
            {
                cmdFIR.Tag = "fir_on";
            }
        }

        private void cmdFIR_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            evnShowFrm?.Invoke();
        }
        private void cmdFIR_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // evnButtonTick subscribers run before evnValueChanged subscribers, which receive the
            // modData field as it stands.
            evnButtonTick?.Invoke();
            evnValueChanged?.Invoke(modData, kStruct.MODULE_TYPE.FIR_2_MUTIPLY_BYPASS);
        }
    }
}
