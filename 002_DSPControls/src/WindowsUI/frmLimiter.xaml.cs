/*
 * Edits the limiter of one output channel in a WPF window, built from a module header that it
 * shares with its peak, RMS and calculator child controls. Peak and RMS changes are raised again
 * through evnDataChange, with this window's header and linked channels. Calculator changes only
 * refresh the window through UpdateLimit. The bypass state is read and written in either the group
 * array or the device array, chosen by GroupID. UpdateLink refreshes the linked channel list after
 * the channel linkage changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    public partial class frmLimiter : Window
    {
        private SyvoRio.lib.kStruct.tag_module_header modData;
        public int[] chLink;

        public frmLimiter(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            modData = hdr;
            // chLink holds the channels linked to this one, and it goes to the child controls and
            // to listeners so that edits reach all of them.
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(hdr);
            ctrPeak.evnDataChange += this.LimitChange;
            ctrRMS.evnDataChange += this.LimitChange;
            // Calculator changes are routed to UpdateLimit instead of evnDataChange, so they only
            // refresh this window's display.
            ctrcalc.evnDataChange += UpdateLimit;

            ctrPeak.modData = modData;
            ctrRMS.modData = modData;
            ctrcalc.modData = modData;
            ctrcalc.chLink = chLink;

            vuLimit.ReverseVU = true;
            this.Title = "Limiter CH " + (modData.chindex + 1);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtCh.Text = (modData.chindex + 1).ToString();
            // chlimit_info refreshes the bypass button and both the peak and RMS controls in one
            // call.
            UpdateLimit(SyvoRio.lib.kStruct.Limiter_Param_Type.chlimit_info);
        }

        private byte LimitBypass
        {
            get
            {
                // A GroupID above zero selects the group's copy of the data, and zero or below
                // falls back to the device array indexed by DeviceID.
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass = value;

                // The linked channels get the same bypass byte, and with an empty link array only
                // this channel changes.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.bypass = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.bypass = value;
                    }
                }
            }
        }

        public void UpdateVU()
        {
            // The meters are updated only for device-backed modules, so for a group module this
            // method does nothing.
            if (modData.GroupID <= 0)
            {
                vuLimit.isEnable = this.LimitBypass;
                // The limit meter moves only when the bypass byte is 1, and otherwise keeps its
                // last position.
                if (this.LimitBypass == 1)
                {
                    // The raw level is shifted by dBdisplay.ValueMin before it is converted to a
                    // VU position.
                    vuLimit.posvalue = (sbyte)SyvoRio.lib.TConvert.Value2VU(SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.OutputLimit[modData.chindex] + SyvoRio.lib.kStruct.dBdisplay.ValueMin, SyvoRio.lib.kStruct.dBdisplay);
                }
                vuOutput.posvalue = (sbyte)SyvoRio.lib.TConvert.Value2VU(SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[modData.chindex] + SyvoRio.lib.kStruct.dBdisplay.ValueMin, SyvoRio.lib.kStruct.dBdisplay);
            }
        }

        public void UpdateLink()
        {
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(modData);
            ctrcalc.chLink = chLink;
        }

        public void UpdateLimit(SyvoRio.lib.kStruct.Limiter_Param_Type limitType)
        {
            // Only bypass and chlimit_info change the button tag, and every type is passed on to
            // the peak and RMS controls.
            if (limitType == SyvoRio.lib.kStruct.Limiter_Param_Type.bypass || limitType == SyvoRio.lib.kStruct.Limiter_Param_Type.chlimit_info)
            {
                if (this.LimitBypass == 0)
                    cmdBypass.Tag = "eq_off_small";
                else
                    cmdBypass.Tag = "eq_on_small";
            }
            ctrPeak.UpdateLimit(chLink, limitType);
            ctrRMS.UpdateLimit(chLink, limitType);
        }

        // -------------------------------
        // Events
        // -------------------------------
        public delegate void LimitEvent(SyvoRio.lib.kStruct.tag_module_header hdr, int[] chl, SyvoRio.lib.kStruct.Limiter_Param_Type limitType);
        public event LimitEvent evnDataChange;

        /// <summary>
        /// The child's chl argument is ignored and the window's current chLink is sent instead.
        /// </summary>
        private void LimitChange(int[] chl, SyvoRio.lib.kStruct.Limiter_Param_Type limitType)
        {
            if (evnDataChange != null)
                evnDataChange(modData, chLink, limitType);
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // The order is: apply the limiter through OUTPUT_LIMIT, redraw the button from
            // LimitBypass, then notify the listeners.
            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.bypass);
            this.UpdateLimit(SyvoRio.lib.kStruct.Limiter_Param_Type.bypass);
            if (evnDataChange != null)
                evnDataChange(modData, chLink, SyvoRio.lib.kStruct.Limiter_Param_Type.bypass);
        }

        private void calcOpen_Click(object sender, RoutedEventArgs e)
        {
            // The open and close buttons swap visibility, so only one of them shows at a time.
            calcClose.Visibility = Visibility.Visible;
            calcOpen.Visibility = Visibility.Hidden;
        }

        private void calcClose_Click(object sender, RoutedEventArgs e)
        {
            calcOpen.Visibility = Visibility.Visible;
            calcClose.Visibility = Visibility.Hidden;
        }

        private void cmdHeader_evnExit()
        {
            this.Close();
        }

        private void cmdHeader_evnMinisize()
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
