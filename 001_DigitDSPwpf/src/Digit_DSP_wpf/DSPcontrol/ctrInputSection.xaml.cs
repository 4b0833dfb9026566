using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DSP.Controls.WindowsUI;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace Digit_DSP_wpf.DSPcontrol
{
    /// <summary>
    /// One input strip of the input page: name, EQ button, phase, mute, gain and level meter of
    /// one input channel.
    /// </summary>
    public partial class ctrInputSection : UserControl
    {
        public delegate void EQopen(kStruct.tag_module_header hdr);
        /// <summary>
        /// Raised by the EQ button with this strip's header; the owner opens the EQ window.
        /// </summary>
        public event EQopen evnEQ;
        public delegate void ctrDataChange(kStruct.tag_module_header hdr, int[] chl, kStruct.MODULE_TYPE modType);
        /// <summary>
        /// Raised with this strip's header and its linked channels after a change was sent, so
        /// the owner refreshes the linked strips.
        /// </summary>
        public event ctrDataChange evnDataChange;

        private kStruct.tag_module_header modData;
        private int[] chLink = new int[0];
        /// <summary>
        /// Fader moves are sent once per FloodTime, as PicoRackEditor sends its gain.
        /// </summary>
        private DispatcherTimer tmrGain = new DispatcherTimer();

        public ctrInputSection(kStruct.tag_module_header hdr, int chindex)
        {
            InitializeComponent();
            modData = hdr;
            modData.chindex = chindex;
            modData.IOside = IOside.INPUT;
            chLink = ManageDSP.GetChannelLink(modData);

            ctrGain.InitialModule(modData);
            ctrGain.UpdateLink(chLink);
            ctrGain.evnGainChange += ctrGain_evnGainChange;
            tmrGain.Tick += SendGain;
            tmrGain.Interval = ConfigService.FloodTime;
            ctrMute.InitialModule(modData);
            ctrMute.evnMuteChange += ctrModule_evnChange;
            ctrPhase.InitialModule(modData);
            ctrPhase.evnPhaseChange += ctrModule_evnChange;
            txtCH.Text = "IN " + (chindex + 1).ToString();
        }

        /// <summary>
        /// Makes one strip per input of hdr's device (or group) and adds them to panel; each strip
        /// reports to eq and dataChange. The progress bar moves one step per strip.
        /// </summary>
        public static ctrInputSection[] CreateStrips(kStruct.tag_module_header hdr, Panel panel, EQopen eq, ctrDataChange dataChange)
        {
            ctrInputSection[] strips = new ctrInputSection[DSPdata.GetInputPort(hdr)];
            for (int i = 0; i < strips.Length; i++)
            {
                strips[i] = new ctrInputSection(hdr, i);
                strips[i].evnEQ += eq;
                strips[i].evnDataChange += dataChange;
                panel.Children.Add(strips[i]);
                ProcBar.INCtab();
            }
            return strips;
        }

        /// <summary>
        /// Refreshes the strips of the channels in chl; channels beyond the strip count are skipped.
        /// </summary>
        public static void UpdateStrips(ctrInputSection[] strips, int[] chl, kStruct.MODULE_TYPE modType)
        {
            for (int i = 0; i < chl.Length; i++)
            {
                if (chl[i] < strips.Length)
                {
                    strips[chl[i]].UpdateModeule(modType);
                }
            }
        }

        /// <summary>
        /// A device reply on the input side: every strip redraws modType, and for an EQ reply the
        /// open input EQ windows redraw too.
        /// </summary>
        public static void UpdateStrips(ctrInputSection[] strips, frmEQ[] windows, kStruct.MODULE_TYPE modType)
        {
            for (int i = 0; i < strips.Length; i++)
            {
                strips[i].UpdateModeule(modType);
                if (modType == MODULE_TYPE.EQ) windows[i]?.UpdateEQ();
            }
        }

        /// <summary>
        /// An input EQ window's file Load/Save as the tools command that loads or saves its EQ.
        /// </summary>
        public static frmEQ.SaveEQdata EQfile(ToolsCommand tools)
        {
            return (h, c) => tools(h, MODULE_TYPE.EQ_PARA, c == EQ_CMD.Load ? kCOMMAND.TOOL_LOAD : kCOMMAND.TOOL_SAVE);
        }

        /// <summary>
        /// Opens the input EQ window of hdr's channel in windows (or brings it forward); its
        /// tools and file commands go to tools, its band changes to bandChange.
        /// </summary>
        public static void OpenEQ(frmEQ[] windows, kStruct.tag_module_header hdr, Window owner, ToolsCommand tools, frmEQ.EQbandChange bandChange)
        {
            int ch = hdr.chindex;
            if (windows[ch] != null)
            {
                windows[ch].Focus();
                return;
            }
            windows[ch] = new frmEQ(hdr);
            windows[ch].Owner = owner;
            windows[ch].Closed += delegate { windows[ch] = null; };
            windows[ch].EvnChangeEQvalue += bandChange;
            windows[ch].evnTools += tools;
            windows[ch].evnEQFile += EQfile(tools);
            windows[ch].UpdateLink();
            windows[ch].Show();
        }

        /// <summary>
        /// Redraws band in the open EQ windows of the channels in chl.
        /// </summary>
        public static void UpdateEQwindows(frmEQ[] windows, int[] chl, int band)
        {
            for (int i = 0; i < chl.Length; i++)
            {
                if (chl[i] < windows.Length && windows[chl[i]] != null)
                {
                    windows[chl[i]].UpdateEQ(band);
                }
            }
        }

        public void UpdateModeule(kStruct.MODULE_TYPE modType)
        {
            if (modType == MODULE_TYPE.GAIN)
            {
                ctrGain.UpdateGain();
            }
            else if (modType == MODULE_TYPE.MUTE || modType == MODULE_TYPE.PHASE)
            {
                ctrMute.UpdateData(chLink);
                ctrPhase.UpdateData(chLink);
            }
            else if (modType == MODULE_TYPE.NAMEDATA)
            {
                UpdateName();
            }
            else if (modType == MODULE_TYPE.EQ_LINK)
            {
                UpdateLink();
            }
            else
            {
                // ATTNAPAN and every other kind refresh the whole strip.
                UpdateLink();
                UpdateName();
                ctrGain.UpdateGain();
                ctrMute.UpdateData(chLink);
                ctrPhase.UpdateData(chLink);
            }
        }

        /// <summary>
        /// Shows the channel's input level from the last level reply.
        /// </summary>
        public void LoadVU()
        {
            if (modData.GroupID > 0)
                return;
            ctrVU.posvalue = ctrVU.UpdateVisuals(DSPdata.arrDevice[modData.DeviceID].DSPlevel.INPUT_AFLlevel[modData.chindex]);
        }

        private void UpdateLink()
        {
            chLink = ManageDSP.GetChannelLink(modData);
            ctrGain.UpdateLink(chLink);
            ctrMute.chLink = chLink;
            ctrPhase.chLink = chLink;
        }

        private void UpdateName()
        {
            if (modData.GroupID > 0)
                txtName.Text = kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].name));
            else
                txtName.Text = DSPdata.arrDetail[modData.DeviceID].Input_name[modData.chindex].Name_String;
        }

        private void cmdEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnEQ != null)
            {
                evnEQ(modData);
            }
        }

        private void ctrGain_evnGainChange(int[] link, kStruct.MODULE_TYPE modType)
        {
            tmrGain.Start();
        }

        private void SendGain(object sender, EventArgs e)
        {
            tmrGain.Stop();
            ManageDSP.GAIN_SEND(modData);
            ctrModule_evnChange(chLink, MODULE_TYPE.GAIN);
        }

        private void ctrModule_evnChange(int[] link, kStruct.MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(modData, chLink, modType);
            }
        }
    }
}
