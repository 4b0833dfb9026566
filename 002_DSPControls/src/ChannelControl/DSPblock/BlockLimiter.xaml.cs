/*
 * Shows a limiter block button backed by a Limiter_DATA built in InitialData, with the Tag set to
 * limiter_off or limiter_on from its LimiterBypass value. A left click raises evnShowFrm. A
 * right-button press assigns REVERSE to LimiterBypass, refreshes the tag from the value read back
 * and raises evnValueChanged with LIMITER. UpdateButton and UpdateLink do nothing until
 * InitialData has run.
 */
using SyvoRio.lib;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockLimiter.xaml 的互動邏輯
    /// </summary>
    public partial class BlockLimiter : UserControl
    {
        public BlockLimiter()
        {
            InitializeComponent();
        }
        public delegate void ValueChanged(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;
        kStruct.tag_module_header modData;
        private SyvoRio.lib.ViewModels.Limiter_DATA LimitData;
        public delegate void ButtonTick();
        public event ButtonTick evnButtonTick;
        public event ButtonTick evnShowFrm;
        public void InitialData(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            modData = hdr;
            LimitData = new SyvoRio.lib.ViewModels.Limiter_DATA(modData);
        }
        public void UpdateButton()
        {
            if (LimitData is null) return;
            if (LimitData.LimiterBypass == kBYPASS.BYPASS)
            {
                cmdLimit.Tag = "limiter_off";
            }
            else
            {
                cmdLimit.Tag = "limiter_on";
            }
        }
        /// <summary>
        /// Only repaints the button, since this block shows no other limiter value.
        /// </summary>
        public void UpdateData()
        {
            UpdateButton();
        }
        public void UpdateLink(int[] chl)
        {
            if (LimitData is null) return;
            // Stores the linked-channel array on LimitData.
            LimitData.chLink = chl;
        }
        private void cmdLimit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            evnShowFrm?.Invoke();
        }
        private void cmdLimit_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tag is refreshed from whatever LimiterBypass reports after this assignment,
            // before subscribers are notified.
            LimitData.LimiterBypass = kBYPASS.REVERSE;
            UpdateButton();
            evnValueChanged?.Invoke(modData, kStruct.MODULE_TYPE.LIMITER);
        }
    }
}
