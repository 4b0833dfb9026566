/*
 * A WPF user control that edits one output channel of a DSP device or of a device group, with its
 * crossover, EQ, delay, gain, limiter, mute, phase, FIR, source and link settings. CreateChannel
 * stores the module header, resolves the linked channels and builds only the sub-editors that the
 * device model declares. The private properties read the group table when GroupID is above zero
 * and the device table otherwise. User edits are sent through ManageDSP and then reported to the
 * host through evnDataChange, evnEQchange or evnTools, carrying the link array. Host updates come
 * back through UpdateData, which dispatches on the module type to refresh the matching
 * sub-editors. CreateChannel must run before UpdateData or any click handler, because all of them
 * read moddata and DeviceModel.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DSP.Controls.DSPmodule;
using DSP.Controls.EQ;
using DSP.Controls.Themes;
using DSP.Controls.WindowsUI;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.DSPdata;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device
{
    //-----------------------------------------------------------------------------------
    // EVENT
    public partial class PicoRackEditor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for the b* properties that the XAML binds to, since DataContext is this control
        /// and the properties are plain auto-properties.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Every call in this class passes the name explicitly with nameof, so the CallerMemberName
        /// default is not relied on here.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this,
      new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Signature used to report a change: the channel indices the change applies to, plus which
        /// module changed.
        /// </summary>
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public delegate void ctrEQdataChange(int[] link, int Band, EQ_CMD paraChange);
        public delegate void CtrFileSaveLoad(tag_module_header hdr);
        public delegate void EQfile(tag_module_header hdr, EQ_CMD cmd);
        public event ctrEQdataChange evnEQchange;
        public event CtrFileSaveLoad evnSave;
        public event CtrFileSaveLoad evnLoad;
        public event EQfile evnEQfile;
        /// <summary>
        /// Raised after a change has been sent, so the host can refresh the listed channels. It
        /// normally carries chLink, but carries every output index after a link change.
        /// </summary>
        public event ctrDataChange evnDataChange;
        /// <summary>
        /// Raised for save/load buttons and re-raised from child editors. It always carries this
        /// control's moddata in place of the child's header.
        /// </summary>
        public event ToolsCommand evnTools;
        #region " objectInitial "

        #endregion
        #region " Property "

        /// <summary>
        /// Set by UpdateLang from the language and channel index. Because this is an auto-property,
        /// the view learns of changes only through the explicit OnPropertyChanged calls.
        /// </summary>
        public string bCHlabel { get; set; }

        //---------------------------------------

        public bool borLimit { get; set; }

        /// <summary>
        /// Starts true; CreateChannel sets it false on models with an output FIR, so the FIR button
        /// takes the place of save/load.
        /// </summary>
        public bool bSaveLoadButton { get; set; } = true;
        public bool bPresetMask { get; set; }

        // FIR
        public bool bFIRbutton { get; set; }
        /// <summary>
        /// Tag string for the FIR button, "fir_off" or "fir_on", set by UpdateFIRbypass from the
        /// stored FIR bypass byte.
        /// </summary>
        public string bFIRbypass { get; set; } = "fir_off";

        // SHOW module

        public bool bShowFIR { get; set; }
        public bool bShowLimiter { get; set; }
        public bool bShowVU { get; set; }
        public bool bShowCHname { get; set; }
        public bool bShowSourceSelect { get; set; }
        public bool bShowLink { get; set; }
        public bool bShowSingleLink { get; set; }
        public bool bShowMultiLink { get; set; }
        /// <summary>
        /// Set true only for a single device (GroupID 0), which matches UpdateVU returning early
        /// for groups.
        /// </summary>
        public bool bVU { get; set; }

        // Button
        public string bInputSourceStr { get; set; }
        public string bLinkStr { get; set; }
        /// <summary>
        /// Either "delay_on" or "delay_off", chosen by UpdateLINK when the single link toggle is
        /// shown.
        /// </summary>
        public string bSingleLinkTag { get; set; }
        #endregion
        #region "Innitial"
        /// <summary>
        /// Header passed to CreateChannel, with IOside set to OUTPUT. GroupID, DeviceID and chindex
        /// select the table rows that every property below reads.
        /// </summary>
        private SyvoRio.lib.kStruct.tag_module_header moddata;
        /// <summary>
        /// Indices of the channels linked with this one, from ManageDSP.GetChannelLink. It is
        /// recomputed in UpdateLINK, pushed to the sub-editors and sent with most events.
        /// </summary>
        public int[] chLink;
        public bool isFocus;
        /// <summary>
        /// The RMS and peak graph limiters exist only for NEW_FORMAT limiter models; blkLimit
        /// exists only for the single peak limiter case. All three stay null when the model has no
        /// limiter.
        /// </summary>
        private DSP.Controls.Dynamics.GraphLimiter blkLimitRMS;
        private DSP.Controls.Dynamics.GraphLimiter blkLimitPeak;
        private bool blkRMSVU;
        private bool blkPeakVU;
        private ChannelEQknob8 ctrEQ;
        private ChannelGEQ ctrGEQ;
        private DelayKnob chDelay;
        private DSP.Controls.Dynamics.DynamicBlock blkLimit;
        private FIRmodule BlockFIR;
        /// <summary>
        /// Model data for this channel's owner: the group entry indexed by GroupID when GroupID is
        /// above zero, otherwise the device entry indexed by DeviceID.
        /// </summary>
        private SyvoRio.lib.kStruct.Device_Model DeviceModel
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].ModelData;
                }
                else
                {
                    return SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData;
                }
            }
        }
        /// <summary>
        /// Stored link value for this output. Zero means unlinked; a value n from 1 to
        /// HalfOutputNum highlights link button n-1 in UpdateLINK.
        /// </summary>
        private byte LinkData
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].Link;
                }
                else
                {
                    return SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].Link;
                }
            }
        }
        /// <summary>
        /// Group names are stored as a char array and trimmed into a string; device names come from
        /// the detail table's output name entry.
        /// </summary>
        private string chName
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return SyvoRio.lib.kStruct.trimChartoString(new string(SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].name));
                }
                else
                {
                    return SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Output_name[moddata.chindex].Name_String;
                }
            }
        }
        /// <summary>
        /// Raw FIR bypass byte; UpdateFIRbypass shows 0 as "fir_off" and any other value as
        /// "fir_on".
        /// </summary>
        private byte FIRbypass
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].FirBypass;
                }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].FirBypass; }
            }

        }

        /// <summary>
        /// Builds the input-source, link and channel labels in Thai or English. On stereo-linked
        /// output models, chindex 0, 2 and 4 are labelled L and every other index R, so chindex 3
        /// gives "CH R". Other models number channels from one, so chindex 3 gives "CH 4".
        /// </summary>
        private void UpdateLang()
        {
            if (SyvoRio.lib.ConfigService.SWlang == LangType.TH)
            {
                // Thai text for the same two labels that the English branch sets.
                bInputSourceStr = "ต้นทางช่องสัญญาณ";
                bLinkStr = "เชื่อมช่อง";

                if (DeviceModel.StereoLinkOutput > 0)
                {
                    if (moddata.chindex == 0 || moddata.chindex == 2 || moddata.chindex == 4)
                    {
                        bCHlabel = "ช่อง L";
                    }
                    else
                    {
                        bCHlabel = "ช่อง R";
                    }
                }
                else
                { bCHlabel = "ช่อง " + (moddata.chindex + 1).ToString("0"); }



            }
            else
            {
                bInputSourceStr = "INPUT SOURCE";
                bLinkStr = "LINK";

                if (DeviceModel.StereoLinkOutput > 0)
                {
                    if (moddata.chindex == 0 || moddata.chindex == 2 || moddata.chindex == 4)
                    {
                        bCHlabel = "CH L";
                    }
                    else
                    {
                        bCHlabel = "CH R";
                    }
                }
                else
                { bCHlabel = "CH " + (moddata.chindex + 1).ToString("0"); }


            }

            // The properties are plain auto-properties, so these notifications are what make the
            // bound labels refresh.
            OnPropertyChanged(nameof(bInputSourceStr));
            OnPropertyChanged(nameof(bLinkStr));
            OnPropertyChanged(nameof(bCHlabel));

        }

        /// <summary>
        /// DataContext is set to the control itself so the XAML bindings resolve against the b*
        /// properties.
        /// </summary>
        public PicoRackEditor()
        {
            InitializeComponent();
            this.DataContext = this;
            // The gain timer delays sending: evnGainChange only starts it, and SendGain stops it
            // and sends once after FloodTime. Gain changes made while it is running are covered by
            // that single send.
            tmrGain.Tick += new EventHandler(SendGain);
            tmrGain.Interval = SyvoRio.lib.ConfigService.FloodTime;
            // For the OEMname.MXP build, the save and load buttons get different Tag values.
            if (SyvoRio.lib.kStruct.OEMid == SyvoRio.lib.OEMname.MXP)
            {
                cmdSave.Tag = "phantom_save";
                cmdLoad.Tag = "phantom_load";
            }

        }

        #region SAVE_LOAD
        /// <summary>
        /// Opening the save dialog is left to the host through evnTools, with the HEADER module and
        /// the DIALOG_SAVE command.
        /// </summary>
        private void cmdSaveCH_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.HEADER, SyvoRio.lib.kCOMMAND.DIALOG_SAVE);
            }
        }


        /// <summary>
        /// After the host handles DIALOG_LOAD, this control refreshes everything and asks the
        /// linked channels to reload. UpdateData runs as soon as evnTools returns, so it shows
        /// whatever the handler has stored by then.
        /// </summary>
        private void cmdLoadCH_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.HEADER, SyvoRio.lib.kCOMMAND.DIALOG_LOAD);
            }
            UpdateData(MODULE_TYPE.ALL_DATA);
            //reload module
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.ALL_DATA);
            }
        }
        #endregion
        /// <summary>
        /// Builds the channel editor from a module header. Sub-editors are created only when the
        /// device model reports that feature, and the link and source buttons are generated from
        /// the device's port counts. Labels, visibility flags and the theme are applied at the end.
        /// </summary>
        public void CreateChannel(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            // Channel module
            moddata = hdr;
            moddata.IOside = IOside.OUTPUT;
            // The link set is resolved before any child is built, because the crossovers and later
            // updates read chLink.
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(moddata);
            if (moddata.GroupID == 0)
            {
                bVU = true;
                OnPropertyChanged(nameof(bVU));
            }
            // The crossover editors receive the link array before CreateXover, so their first
            // sends already cover the linked channels.
            xovHPF.chLink = chLink;
            xovLPF.chLink = chLink;

            xovHPF.CreateXover(moddata);
            xovLPF.CreateXover(moddata);
            //-----------------------------------
            if (DeviceModel.Output_EQ > 0)
            {
                ctrEQ = new ChannelEQknob8();
                ctrEQ.HPF = true;
                ctrEQ.LPF = true;
                ctrEQ.TypeFilter = true;
                ctrEQ.EvnChangeEQvalue += new ChannelEQknob8.EQbandChange(ctrEQ_EvnChangeEQvalue);
                ctrEQ.evnChangeXoverValue += new ChannelEQknob8.EQbandChange(ctrEQ_evnChangeXoverValue);
                ctrEQ.evnChangeEQlink += new ChannelEQknob8.EQbandChange(ctrEQ_evnChangeEQlink);
                ctrEQ.evnTools += ctrEQ_evnTools;
                // The filter-type option is shown only for the rN650A_REF device type.
                if (DeviceModel.DeviceTYPE == Device_TYPE.rN650A_REF)
                {
                    ctrEQ.TypeFilter = true;
                }
                else
                {
                    ctrEQ.TypeFilter = false;
                }
                ctrEQ.CreateEQ(moddata);
                grdEQ.Children.Add(ctrEQ);
            }
            if (DeviceModel.Output_GEQ > 0)
            {
                ctrGEQ = new ChannelGEQ(moddata, true);
                ctrGEQ.evnTools += ctrEQ_evnTools;
                ctrGEQ.evnSectionValueChanged += ctrGEQ_evnSectionValueChanged;
                grdEQ.Children.Add(ctrGEQ);
            }

            if (DeviceModel.Output_Delay > 0)
            {
                chDelay = new DelayKnob();
                chDelay.evnDelayChange += chDelay_evnDelayChange;
                chDelay.evnBypassChange += chDelay_evnBypassChange;
                chDelay.Visibility = Visibility.Visible;
                chDelay.InitialModule(moddata);
                grdDelay.Children.Add(chDelay);
            }
            //-----------------------------------
            ctrGain.InitialModule(moddata);
            // Gain changes do not send at once; they go through evnGainChange, which starts the
            // timer.
            ctrGain.evnGainChange += evnGainChange;
            //-----------------------------------
            if (DeviceModel.Matrix == 1) { outputMTX = new Matrix_DATA(moddata); }
            if (DeviceModel.SelInputSource == 1) { sourceDATA = new Device_Source_DATA(moddata); }
            // Three-way limiter choice that CheckLimitBypass repeats. No limiter if both formats
            // are NOLIM. Graph limiters for whichever formats are NEW_FORMAT, one or both.
            // Otherwise one DynamicBlock peak limiter.
            if (DeviceModel.Output_limit_peak == LimiterFormat.NOLIM && DeviceModel.Output_limit_rms == LimiterFormat.NOLIM)
            {
                //no limiter
                bShowLimiter = false;
                bShowVU = false;
            }
            else if (DeviceModel.Output_limit_peak == LimiterFormat.NEW_FORMAT || DeviceModel.Output_limit_rms == LimiterFormat.NEW_FORMAT)
            {
                if (DeviceModel.Output_limit_rms == LimiterFormat.NEW_FORMAT)
                {
                    blkRMSVU = true;
                    blkLimitRMS = new DSP.Controls.Dynamics.GraphLimiter(moddata, LimiterType.LIMIT_RMS);
                    // Both graph limiters and the single block report to PeaklimitChange, which
                    // rechecks the bypass state before notifying the host.
                    blkLimitRMS.evnDataChange += PeaklimitChange;
                    stkLimit.Children.Add(blkLimitRMS);
                }
                if (DeviceModel.Output_limit_peak == LimiterFormat.NEW_FORMAT)
                {
                    blkPeakVU = true;
                    blkLimitPeak = new DSP.Controls.Dynamics.GraphLimiter(moddata, LimiterType.LIMIT_PEAK);
                    blkLimitPeak.evnDataChange += PeaklimitChange;
                    stkLimit.Children.Add(blkLimitPeak);
                }
                bShowLimiter = true;
                bShowVU = true;
            }
            else
            {
                //one peak limiter
                bShowLimiter = true;
                bShowVU = true;
                blkLimit = new DSP.Controls.Dynamics.DynamicBlock();
                blkLimit.evnDataChange += PeaklimitChange;
                blkLimit.CreateLimit(moddata);
                grdLimit.Children.Add(blkLimit);
            }
            //-----------------------------------
            ctrMute.InitialModule(moddata);
            ctrPhase.InitialModule(moddata);
            //-----------------------------------
            //-----------------------------------
            stkInputSource.Children.Clear();
            stkOutputLink.Children.Clear();
            InputNum = SyvoRio.lib.DSPdata.GetInputPort(this.moddata);
            OutputNum = SyvoRio.lib.DSPdata.GetOutputPort(this.moddata);
            // Integer division gives one link button per output pair: 4 outputs give 2 buttons,
            // and 5 outputs also give 2.
            HalfOutputNum = SyvoRio.lib.DSPdata.GetOutputPort(this.moddata) / 2;
            // A stored link that points past the available link buttons is reset to unlinked. For
            // example, with 4 outputs HalfOutputNum is 2, so a stored Link of 3 is cleared.
            if (LinkData > HalfOutputNum)
            {
                SyvoRio.lib.ManageDSP.OUTPUT_LINK(moddata, 0);
            }
            // Devices with inputs get one source button per input (matrix models only) and always
            // get the multi-button link row.
            if (InputNum > 0)
            {
                //-----------------------------------
                bShowCHname = true;

                if (DeviceModel.Matrix == 1)
                {
                    bShowSourceSelect = true;
                    // Uid holds the zero-based index and Content the one-based label. The click
                    // handlers find the index with Array.IndexOf on these arrays, not from Uid.
                    Array.Resize(ref cmdInputSource, InputNum);
                    for (int i = 0; i < InputNum; i++)
                    {
                        cmdInputSource[i] = new System.Windows.Controls.Button();
                        cmdInputSource[i].Uid = i.ToString();
                        cmdInputSource[i].Content = (i + 1).ToString();
                        cmdInputSource[i].Click += InputSource_Click;
                        stkInputSource.Children.Add(cmdInputSource[i]);
                    }
                }
                else
                {
                    bShowSourceSelect = false;
                }


                // OutputLink
                bShowLink = true;
                bShowMultiLink = true;
                Array.Resize(ref cmdOutputLink, HalfOutputNum);
                for (int i = 0; i < HalfOutputNum; i++)
                {
                    cmdOutputLink[i] = new System.Windows.Controls.Button();
                    cmdOutputLink[i].Uid = i.ToString();
                    cmdOutputLink[i].Content = (i + 1).ToString();
                    cmdOutputLink[i].Click += OutputLink_Click;
                    stkOutputLink.Children.Add(cmdOutputLink[i]);
                }
            }
            else
            {
                // Devices without inputs select among the outputs as sources, one button per
                // output.
                if (DeviceModel.SelInputSource == 1)
                {
                    bShowSourceSelect = true;
                    //-----------------------------------
                    // InputSource
                    Array.Resize(ref cmdInputSource, OutputNum);
                    for (int i = 0; i < OutputNum; i++)
                    {
                        cmdInputSource[i] = new System.Windows.Controls.Button();
                        cmdInputSource[i].Uid = i.ToString();
                        cmdInputSource[i].Content = (i + 1).ToString();
                        cmdInputSource[i].Click += InputSource_Click;
                        stkInputSource.Children.Add(cmdInputSource[i]);
                    }

                    // OutputLink
                    bShowLink = true;
                    // With one or fewer output pairs (2 or 3 outputs), a single link toggle is
                    // shown instead of numbered link buttons.
                    if (HalfOutputNum > 1)
                    {
                        bShowMultiLink = true;
                        Array.Resize(ref cmdOutputLink, HalfOutputNum);
                        for (int i = 0; i < HalfOutputNum; i++)
                        {
                            cmdOutputLink[i] = new System.Windows.Controls.Button();
                            cmdOutputLink[i].Uid = i.ToString();
                            cmdOutputLink[i].Content = (i + 1).ToString();
                            cmdOutputLink[i].Click += OutputLink_Click;
                            stkOutputLink.Children.Add(cmdOutputLink[i]);
                        }
                    }
                    else
                    {
                        bShowSingleLink = true;
                    }


                }
                else
                {
                    bShowSourceSelect = false;
                    bShowLink = false;
                }
                //-----------------------------------
                if (OutputNum > 2)
                {
                    bShowCHname = true;
                }
                else
                {
                    bShowCHname = false;
                }
            }
            // Labels are built after moddata and the model are known, since the channel label
            // depends on chindex and the stereo flag.
            UpdateLang();

            //FIR
            if (DeviceModel.Output_FIR > 0)
            {
                bFIRbutton = true;
                bSaveLoadButton = false;
                OnPropertyChanged(nameof(bFIRbutton));
                OnPropertyChanged(nameof(bSaveLoadButton));
            }

            // These flags are auto-properties set above without notification, so the view sees
            // them only after these calls.
            OnPropertyChanged(nameof(bShowFIR));
            OnPropertyChanged(nameof(bShowLimiter));
            OnPropertyChanged(nameof(bShowVU));
            OnPropertyChanged(nameof(bShowCHname));
            OnPropertyChanged(nameof(bShowSourceSelect));
            OnPropertyChanged(nameof(bShowLink));
            OnPropertyChanged(nameof(bShowSingleLink));
            OnPropertyChanged(nameof(bShowMultiLink));

            // Converter=Visibility="{Binding bShowXXXX", Converter={BooleanToVisibilityConverter}}
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }
        /// <summary>
        /// Reapplies the current theme to this control, rebuilds the labels, and asks each existing
        /// sub-editor to restyle itself. Null checks cover the editors that the model may not have
        /// created.
        /// </summary>
        private void ThemeChange()
        {
            //eq, EQlink, Delay, DelayLink Gain, Limit, Phase, Mute ,name
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            UpdateLang();
            if (ctrEQ != null) { ctrEQ.ThemeChange(); }
            if (chDelay != null) { chDelay.ThemeChange(); }
            ctrGain.ThemeChange();
            ctrMute.ThemeChange();
            ctrPhase.ThemeChange();
            if (blkLimit != null) { blkLimit.ThemeChange(); }
            xovHPF.ThemeChange();
            xovLPF.ThemeChange();
        }

        #endregion

        #region " UpdateFromServer  "
        /// <summary>
        /// Handles only the FIR data type. It refreshes the open FIR window's bypass and
        /// coefficients, the FIR block, and the delay editor's FIR-related delay.
        /// </summary>
        public void UpdateData(SyvoRio.lib.DataStruct.tag_Channel_Data_type typ)
        {
            if (typ == SyvoRio.lib.DataStruct.tag_Channel_Data_type.FIR)
            {
                if (chFIR != null)
                {
                    chFIR.UpdateBypass();
                    chFIR.UpdateFIR();
                }
                if (BlockFIR != null)
                {
                    BlockFIR.UpdateData();
                }
                if (chDelay != null)
                {
                    chDelay.UpdateFirDelay();
                }
            }
        }
        /// <summary>
        /// Host entry point after data has changed. It maps the module type to the sub-editors that
        /// show it; types not listed are ignored.
        /// </summary>
        public void UpdateData(MODULE_TYPE mtype)
        {
            if (mtype == MODULE_TYPE.EQ || mtype == MODULE_TYPE.XO_TYPE)
            {
                if (ctrEQ != null) { ctrEQ.UpdateEQ(); }
                if (ctrGEQ != null) { ctrGEQ.UpdateEQ(); }

            }
            else if (mtype == MODULE_TYPE.GRAPHIC_EQ_DATA)
            {
                if (ctrGEQ != null) { ctrGEQ.UpdateEQ(); }
            }
            else if (mtype == MODULE_TYPE.BYPASS_EQ)
            {
                if (ctrEQ != null) { ctrEQ.UpdateBypass(); }
                if (ctrGEQ != null) { ctrGEQ.UpdateBypass(); }
            }
            else if (mtype == MODULE_TYPE.GAIN)
            {
                UpdateGain();
            }
            else if (mtype == MODULE_TYPE.OUTPUT_XHP)
            {
                xovHPF.UpdateDSPdata(moddata);
                // A high-pass crossover change also refreshes band 8 of the knob EQ, and a
                // low-pass change refreshes band 9 below, alongside the graphic EQ.
                if (ctrEQ != null) { ctrEQ.UpdateEQ(8); }
                if (ctrGEQ != null) { ctrGEQ.UpdateEQ(); }
            }
            else if (mtype == MODULE_TYPE.OUTPUT_XLP)
            {
                xovLPF.UpdateDSPdata(moddata);
                if (ctrEQ != null) { ctrEQ.UpdateEQ(9); }
                if (ctrGEQ != null) { ctrGEQ.UpdateEQ(); }
            }
            else if (mtype == MODULE_TYPE.DLYDATA || mtype == MODULE_TYPE.DLYBACK)
            {
                UpdateDelay();
            }
            else if (mtype == MODULE_TYPE.PEAK_LIMITER || mtype == MODULE_TYPE.RMS_LIMIT || mtype == MODULE_TYPE.LIMITER_ONOFF)
            {
                UpdateLimit();
            }
            else if (mtype == MODULE_TYPE.NAMEDATA)
            {
                UpdateName();
            }
            else if (mtype == MODULE_TYPE.PHASE || mtype == MODULE_TYPE.MUTE)
            {
                UpdateButton();
            }
            else if (mtype == MODULE_TYPE.MATRIX)
            {
                UpdateMatrix();
            }
            else if (mtype == MODULE_TYPE.ALL_DATA || mtype == MODULE_TYPE.RELINK)
            {
                // UpdateLINK runs first so the button, limiter and other refreshes that follow use
                // the recomputed chLink. UpdateLang comes last to refresh the labels.
                UpdateLINK();
                UpdateMatrix();
                UpdateName();
                UpdateButton();
                if (ctrEQ != null) { ctrEQ.UpdateEQ(); }
                if (ctrGEQ != null) { ctrGEQ.UpdateEQ(); }
                xovHPF.UpdateDSPdata(moddata);
                xovLPF.UpdateDSPdata(moddata);
                UpdateDelay();
                UpdateGain();
                UpdateLimit();
                UpdateFIRbypass();
                UpdateLang();
            }
            else if (mtype == MODULE_TYPE.DEVICE_HD)
            {
                xovHPF.UpdateDSPdata(moddata);
                xovLPF.UpdateDSPdata(moddata);
            }
            else if (mtype == MODULE_TYPE.THEME_CHANGE)
            {
                ThemeChange();
            }
            else if (mtype == MODULE_TYPE.IR)
            {
                if (BlockFIR != null)
                {
                    BlockFIR.UpdateData();
                }
                if (chDelay != null)
                {
                    chDelay.UpdateFirDelay();
                }
            }
            else if (mtype == MODULE_TYPE.BYPASS_FIR)
            {
                // UpdateIR data all channel
                UpdateFIRbypass();
            }
        }

        /// <summary>
        /// Writes the stored name back into the box. On lost focus this replaces any typed text
        /// that was not confirmed with Enter.
        /// </summary>
        void UpdateName()
        {
            txtChname.Text = chName;

        }
        /// <summary>
        /// Function set Gain
        /// </summary>
        void UpdateGain()
        {

            ctrGain.UpdateGain();
        }

        /// <summary>
        /// Function set Phase and mute
        /// </summary>
        void UpdateButton()
        {
            ctrPhase.UpdateData(chLink);
            ctrMute.UpdateData(chLink);
        }
        /// <summary>
        /// Function set Delay
        /// </summary>
        void UpdateDelay()
        {
            // Returns early when the model has no delay editor.
            if (chDelay == null) { return; }
            if (DeviceModel.Output_Delay > 0)
            {
                chDelay.updateDelayData();
            }
        }
        /// <summary>
        /// Refreshes the EQ displays after a band change. EQ_ALL redraws every band; any other
        /// command redraws only the given band, and the graphic EQ also receives the command.
        /// Crossover commands then refresh the matching crossover graph.
        /// </summary>
        public void UpdateEQ(int Band, EQ_CMD cmd)
        {
            if (ctrEQ != null)
            {
                if (cmd == EQ_CMD.EQ_ALL)
                {
                    ctrEQ.UpdateEQ();
                }
                else
                {
                    ctrEQ.UpdateEQ(Band);
                }

            }
            if (ctrGEQ != null)
            {
                if (cmd == EQ_CMD.EQ_ALL)
                {
                    ctrGEQ.UpdateEQ();
                }
                else
                {
                    ctrGEQ.UpdateEQ(Band, cmd);
                }

            }
            UpdateXoverByCMD(cmd);
        }
        /// <summary>
        /// Recomputes the link set, pushes it to every sub-editor, then redraws the link buttons
        /// from LinkData.
        /// </summary>
        void UpdateLINK()
        {
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(moddata);
            xovHPF.chLink = chLink;
            xovLPF.chLink = chLink;
            if (ctrEQ != null)
            {
                ctrEQ.UpdateLink(chLink);
            }
            if (ctrGEQ != null)
            {
                ctrGEQ.UpdateLink(chLink);
            }
            if (chDelay != null)
            {
                chDelay.UpdateLink(chLink);
            }
            ctrGain.UpdateLink(chLink);
            ctrMute.chLink = chLink;
            ctrPhase.chLink = chLink;

            if (bShowLink)
            {
                if (bShowMultiLink)
                {
                    // Button i is highlighted when LinkData equals i+1. For example, LinkData 2
                    // highlights the second button, and LinkData 0 leaves all gray.
                    for (int i = 0; i < HalfOutputNum; i++)
                    {
                        if (i + 1 == LinkData)
                        {
                            cmdOutputLink[i].Background = Brushes.Yellow;
                        }
                        else
                        {
                            cmdOutputLink[i].Background = Brushes.LightGray;
                        }

                    }
                }
                else if (bShowSingleLink)
                {
                    // The single toggle counts as linked only when the stored value is exactly 1.
                    if (1 == LinkData)
                    {
                        bSingleLinkTag = "delay_on";
                    }
                    else
                    {
                        bSingleLinkTag = "delay_off";
                    }
                    OnPropertyChanged(nameof(bSingleLinkTag));
                }

            }


        }

        /// <summary>
        /// The bypass state is computed first, which may disable the limiter meter. Each existing
        /// limiter then gets the current link set and redraws.
        /// </summary>
        void UpdateLimit()
        {
            CheckLimitBypass();
            if (blkLimit != null)
            {
                blkLimit.chLink = chLink;
                blkLimit.UpdateData();
            }
            if (blkLimitRMS != null)
            {
                blkLimitRMS.chLink = chLink;
                blkLimitRMS.UpdateData();
            }
            if (blkLimitPeak != null)
            {
                blkLimitPeak.chLink = chLink;
                blkLimitPeak.UpdateData();
            }
        }

        /// <summary>
        /// Same as UpdateLimit, except the graph limiters refresh only the given parameter while
        /// the single block still refreshes fully.
        /// </summary>
        void UpdateLimit(SyvoRio.lib.kStruct.Limiter_Param_Type param)
        {
            CheckLimitBypass();
            if (blkLimit != null)
            {
                blkLimit.chLink = chLink;
                blkLimit.UpdateData();
            }
            if (blkLimitRMS != null)
            {
                blkLimitRMS.chLink = chLink;
                blkLimitRMS.UpdateData(param);
            }
            if (blkLimitPeak != null)
            {
                blkLimitPeak.chLink = chLink;
                blkLimitPeak.UpdateData(param);
            }
        }

        /// <summary>
        /// Group editors have no meters and return at once. Dispatcher.Invoke runs the update on
        /// the control's UI thread and blocks the caller until it finishes, so the method can be
        /// called from any thread.
        /// </summary>
        public void UpdateVU()
        {
            if (moddata.GroupID > 0) { return; }
            this.Dispatcher.Invoke(
                  new Action(
                      delegate
                      {
                          ctrVUout.posvalue = ctrVUout.UpdateVisuals(SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_AFLlevel[moddata.chindex]);
                          // The limiter meter moves only when the last CheckLimitBypass result is
                          // ON.
                          if (LimitBypass == kBYPASS.ON)
                          {
                              ctrVULimit.posvalue = ctrVULimit.UpdateVisuals(SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OutputLimit[moddata.chindex]);
                          }
                      }
                  )
           );
        }

        /// <summary>
        /// Same as UpdateVU, but it reads levels from the snapshot passed in instead of the device
        /// table.
        /// </summary>
        public void UpdateVU(SyvoRio.lib.DataStruct.tag_dsp_level level)
        {
            if (moddata.GroupID > 0) { return; }
            this.Dispatcher.Invoke(
                  new Action(
                      delegate
                      {
                          ctrVUout.posvalue = ctrVUout.UpdateVisuals(level.OUTPUT_AFLlevel[moddata.chindex]);
                          if (LimitBypass == kBYPASS.ON)
                          {
                              ctrVULimit.posvalue = ctrVULimit.UpdateVisuals(level.OutputLimit[moddata.chindex]);
                          }
                      }
                  )
           );
        }

        /// <summary>
        /// Highlights the source buttons. On matrix models, every input whose SendTO flag is set is
        /// highlighted, limited to the buttons that exist. On source-select models, only button
        /// SourceSEL-1 is highlighted, so SourceSEL 3 lights the third button and 0 lights none.
        /// </summary>
        void UpdateMatrix()
        {
            if (DeviceModel.Matrix == 1)
            {
                bool[] MTXport = outputMTX.SendTO;
                for (int i = 0; i < MTXport.Length; i++)
                {
                    if (i < cmdInputSource.Length)
                    {
                        if (MTXport[i])
                        {
                            cmdInputSource[i].Background = Brushes.Yellow;
                        }
                        else
                        {
                            cmdInputSource[i].Background = Brushes.LightGray;
                        }
                    }
                }
            }
            else if (DeviceModel.SelInputSource == 1)
            {
                for (int i = 0; i < OutputNum; i++)
                {
                    if (sourceDATA.SourceSEL - 1 == i)
                    {
                        cmdInputSource[i].Background = Brushes.Yellow;
                    }
                    else
                    {
                        cmdInputSource[i].Background = Brushes.LightGray;
                    }
                }
            }


        }
        #endregion
        /// <summary>
        /// Gain send timer, set to ConfigService.FloodTime in the constructor.
        /// </summary>
        private DispatcherTimer tmrGain = new DispatcherTimer();


        #region " EVENT ================================================================= "

        /// <summary>
        /// Port counts fixed in CreateChannel; HalfOutputNum is also the number of link buttons.
        /// </summary>
        int HalfOutputNum;
        int InputNum;
        int OutputNum;
        Matrix_DATA outputMTX;
        Device_Source_DATA sourceDATA;

        /// <summary>
        /// Cached limiter bypass state, written only by CheckLimitBypass and read by the meter
        /// updates.
        /// </summary>
        private SyvoRio.lib.kStruct.kBYPASS LimitBypass;
        /// <summary>
        /// Derives the limiter bypass state for this channel, following the same three cases as
        /// CreateChannel. For NEW_FORMAT models, the RMS value is read first and the peak value
        /// only when that result is OFF. When the final state is OFF, the limiter meter is
        /// disabled.
        /// </summary>
        private void CheckLimitBypass()
        {
            if (DeviceModel.Output_limit_peak == LimiterFormat.NOLIM && DeviceModel.Output_limit_rms == LimiterFormat.NOLIM)
            {
                //no limiter
                LimitBypass = kBYPASS.OFF;
            }
            else if (DeviceModel.Output_limit_peak == LimiterFormat.NEW_FORMAT || DeviceModel.Output_limit_rms == LimiterFormat.NEW_FORMAT)
            {
                LimitBypass = kBYPASS.OFF;
                if (DeviceModel.Output_limit_rms == LimiterFormat.NEW_FORMAT)
                {
                    if (moddata.GroupID > 0)
                    {
                        LimitBypass = (SyvoRio.lib.kStruct.kBYPASS)SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].Output_Dynamic_RMS[moddata.chindex].bypass;
                    }
                    else
                    {
                        LimitBypass = (SyvoRio.lib.kStruct.kBYPASS)SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Output_Dynamic_RMS[moddata.chindex].bypass;
                    }
                }
                if (DeviceModel.Output_limit_peak == LimiterFormat.NEW_FORMAT && LimitBypass == kBYPASS.OFF)
                {
                    if (moddata.GroupID > 0)
                    {
                        LimitBypass = (SyvoRio.lib.kStruct.kBYPASS)SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].Output_Dynamic_Peak[moddata.chindex].bypass;
                    }
                    else
                    {
                        LimitBypass = (SyvoRio.lib.kStruct.kBYPASS)SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Output_Dynamic_Peak[moddata.chindex].bypass;
                    }

                }
            }
            else
            {
                //one peak limiter
                if (moddata.GroupID > 0)
                {
                    LimitBypass = (SyvoRio.lib.kStruct.kBYPASS)SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].peak_limit.bypass;
                }
                else
                {
                    LimitBypass = (SyvoRio.lib.kStruct.kBYPASS)SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].peak_limit.bypass;
                }

            }

            if (LimitBypass == kBYPASS.OFF)
            {
                ctrVULimit.DisableVU();
            }

        }

        /// <summary>
        /// Starts as an empty array so length checks work before CreateChannel fills it.
        /// </summary>
        System.Windows.Controls.Button[] cmdInputSource = new System.Windows.Controls.Button[0];
        /// <summary>
        /// Finds the clicked button's index. Source-select models without analog or digital input
        /// ports store index+1 as the source. Otherwise matrix models flip that send. The host is
        /// then told MATRIX changed and the highlights are redrawn.
        /// </summary>
        private void InputSource_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = e.Source as System.Windows.Controls.Button;
            int ind = Array.IndexOf(cmdInputSource, btn);
            bool isSELexPort = false;
            if (DeviceModel.input_port_analog > 0 || DeviceModel.input_port_digital > 0)
            {
                isSELexPort = true;
            }
            if (DeviceModel.SelInputSource == 1 && isSELexPort == false)
            {
                sourceDATA.SourceSEL = (byte)(ind + 1);
            }
            else if (DeviceModel.Matrix == 1)
            {
                outputMTX.FlipMTX(ind);
            }
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.MATRIX);
            }
            UpdateMatrix();
        }


        System.Windows.Controls.Button[] cmdOutputLink = new System.Windows.Controls.Button[0];
        /// <summary>
        /// The link value is one-based. Clicking the button that matches the current link clears it
        /// to 0; any other button links to its number. For example, with LinkData 2, clicking the
        /// second button gives 0 and clicking the first gives 1.
        /// </summary>
        private void OutputLink_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = e.Source as System.Windows.Controls.Button;
            int ind = Array.IndexOf(cmdOutputLink, btn) + 1;
            byte linkVals = 0;
            if (ind != LinkData)
            {
                linkVals = (byte)ind;
            }
            else
            {
                linkVals = 0;
            }
            SyvoRio.lib.ManageDSP.OUTPUT_LINK_PARAM(moddata, linkVals, false);
            // The event lists every output index, because a link change can alter the stored link
            // on any output.
            int outNum = GetOutputPort(moddata);
            int[] chArr = new int[outNum];
            for (int i = 0; i < outNum; i++)
            {
                chArr[i] = i;
            }
            if (evnDataChange != null)
            {
                evnDataChange(chArr, MODULE_TYPE.RELINK);
            }
        }

        /// <summary>
        /// Toggles the single link: an unlinked channel becomes linked, and any nonzero link is
        /// cleared to 0. All outputs are then reported for relinking.
        /// </summary>
        private void OutputSingleLink_Click(object sender, RoutedEventArgs e)
        {
            if (LinkData == 0)
            {
                // Direction is this channel's index plus one, so this channel becomes the master
                // whose settings are copied; with LinkAll every output stores Link = 1.
                SyvoRio.lib.ManageDSP.OUTPUT_LINK_PARAM(moddata, moddata.chindex + 1, true);
            }
            else
            {
                SyvoRio.lib.ManageDSP.OUTPUT_LINK_PARAM(moddata, 0, true);
            }

            int outNum = GetOutputPort(moddata);
            int[] chArr = new int[outNum];
            for (int i = 0; i < outNum; i++)
            {
                chArr[i] = i;
            }
            if (evnDataChange != null)
            {
                evnDataChange(chArr, MODULE_TYPE.RELINK);
            }
        }
        private void ctrEQ_EvnChangeEQvalue(int evnBand, EQ_CMD paraChange)
        {
            // Crossover commands (HPF_ON through LPF_FREQ, one unbroken run in EQ_CMD) go to
            // OUTPUT_XOVER; all others are sent as EQ bands.
            if (paraChange >= EQ_CMD.HPF_ON && paraChange <= EQ_CMD.LPF_FREQ)
            {
                SyvoRio.lib.ManageDSP.OUTPUT_XOVER(moddata, paraChange);
            }
            else
            {
                SyvoRio.lib.ManageDSP.SEND_EQ(moddata, evnBand, paraChange);
            }

            // Linked channels are reported after the send so the host can redraw them.
            if (evnEQchange != null) { evnEQchange(chLink, evnBand, paraChange); }
        }
        /// <summary>
        /// For bypass, type or slope changes from the knob EQ, redraws the HPF or LPF crossover
        /// graph; other commands change nothing here.
        /// </summary>
        private void ctrEQ_evnChangeXoverValue(int evnBand, EQ_CMD paraChange)
        {
            if (paraChange == EQ_CMD.XOVER_HPF_BYPASS ||
               paraChange == EQ_CMD.XOVER_HPF_TYPE ||
               paraChange == EQ_CMD.XOVER_HPF_SLOPE)
            {
                xovHPF.UpdateDSPdata(moddata);

            }
            else if (paraChange == EQ_CMD.XOVER_LPF_BYPASS ||
                paraChange == EQ_CMD.XOVER_LPF_TYPE ||
                paraChange == EQ_CMD.XOVER_LPF_SLOPE)
            {
                xovLPF.UpdateDSPdata(moddata);
            }


        }
        private void ctrEQ_evnChangeEQlink(int evnBand, EQ_CMD paraChange)
        {

        }

        /// <summary>
        /// A graphic EQ section change redraws the affected crossover graph, then reports the
        /// section to the host as the band.
        /// </summary>
        private void ctrGEQ_evnSectionValueChanged(tag_module_header hdr, EQ_CMD cmd, int Section)
        {
            UpdateXoverByCMD(cmd);
            if (evnEQchange != null) { evnEQchange(chLink, Section, cmd); }
        }

        /// <summary>
        /// Unlike ctrEQ_evnChangeXoverValue, frequency commands also redraw the crossover graph
        /// here.
        /// </summary>
        private void UpdateXoverByCMD(EQ_CMD cmd)
        {
            if (cmd == EQ_CMD.XOVER_HPF_FREQ ||
                cmd == EQ_CMD.XOVER_HPF_TYPE ||
                cmd == EQ_CMD.XOVER_HPF_SLOPE ||
                 cmd == EQ_CMD.XOVER_HPF_BYPASS)
            {
                xovHPF.UpdateDSPdata(moddata);

            }
            else if (cmd == EQ_CMD.XOVER_LPF_FREQ ||
                cmd == EQ_CMD.XOVER_LPF_TYPE ||
                cmd == EQ_CMD.XOVER_LPF_SLOPE ||
                cmd == EQ_CMD.XOVER_LPF_BYPASS)
            {
                xovLPF.UpdateDSPdata(moddata);
            }
        }
        /// <summary>
        /// Pushes a crossover command to whichever EQ displays exist, so they switch the crossover
        /// on or off in their graphs.
        /// </summary>
        private void XoverEVN(EQ_CMD cmd)
        {
            // On/off graph
            if (ctrEQ != null) { ctrEQ.SetXover(cmd); }
            if (ctrGEQ != null) { ctrGEQ.XoverChange(cmd); }

        }

        /// <summary>
        /// The handlers below ignore their arguments and forward this control's chLink with a fixed
        /// module type.
        /// </summary>
        private void chDelay_evnDelayChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.DLYDATA);
            }
        }
        private void chDelay_evnBypassChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.DLYBACK);
            }
        }
        private void ctrPhase_evnPhaseChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.PHASE);
            }
        }

        private void ctrMute_evnMuteChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.MUTE);
            }
        }

        /// <summary>
        /// Timer tick: the timer is stopped first so the gain is sent once per burst. The host is
        /// notified only when the link set is not empty.
        /// </summary>
        private void SendGain(object sender, EventArgs e)
        {
            tmrGain.Stop();
            SyvoRio.lib.ManageDSP.GAIN_SEND(moddata);
            if (chLink.Length == 0)
            {
                return;
            }
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.GAIN);
            }

        }
        private void evnGainChange(int[] link, MODULE_TYPE modType)
        {
            tmrGain.Start();

        }
        /// <summary>
        /// Rechecks the bypass state on every limiter change. A bypass change also refreshes the
        /// graph limiters' bypass display. An empty link set skips the host notification.
        /// </summary>
        private void PeaklimitChange(int[] retCHlink, SyvoRio.lib.kStruct.Limiter_Param_Type limType)
        {
            CheckLimitBypass();
            if (limType == Limiter_Param_Type.BYPASS)
            {
                UpdateLimit(Limiter_Param_Type.BYPASS);
            }
            if (chLink.Length == 0)
            {
                return;
            }
            else if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.PEAK_LIMITER);
            }
        }

        /// <summary>
        /// The open FIR window, if any. Only one can be open per channel; the Closed handler resets
        /// this field so the next click opens a new one.
        /// </summary>
        DSP.Controls.WindowsUI.frmFIR chFIR;
        private void cmdFIR_Click(object sender, RoutedEventArgs e)
        {
            if (chFIR == null)
            {
                chFIR = new DSP.Controls.WindowsUI.frmFIR(moddata);
                chFIR.Owner = Window.GetWindow(this);
                chFIR.evnBypassChange += cmdBypassChange;
                chFIR.Closed += delegate (object sen, EventArgs args)
                {
                    chFIR = null;
                };
                // Groups refresh the FIR display from stored data, while a single device asks the
                // hardware for this output's FIR data.
                if (moddata.GroupID > 0)
                {
                    UpdateData(MODULE_TYPE.IR);
                }
                else
                {
                    SyvoRio.lib.ConnDSP.GET_FIR_DATA(moddata.DeviceID, IOside.OUTPUT, this.moddata.chindex);
                }
                chFIR.Show();

            }
        }
        /// <summary>
        /// Right-click on the FIR button toggles the FIR bypass without opening the window.
        /// </summary>
        private void cmdFIR_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            cmdBypassChange();
        }
        /// <summary>
        /// Sends a toggle of the FIR bypass, then refreshes the button tag, the open window and the
        /// host, and finally the delay editor's FIR delay.
        /// </summary>
        private void cmdBypassChange()
        {
            SyvoRio.lib.ManageDSP.FIR_SEND(moddata, kBYPASS.TOGLE);
            UpdateData(MODULE_TYPE.BYPASS_FIR);

            if (chFIR != null)
            {
                chFIR.UpdateBypass();
            }
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.BYPASS_FIR);
            }
            if (chDelay != null)
            {
                chDelay.UpdateFirDelay();
            }
        }
        /// <summary>
        /// Forwards whatever module type the FIR editor reports, with this control's link set, and
        /// refreshes the FIR delay.
        /// </summary>
        private void FirChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, modType);
            }
            if (chDelay != null)
            {
                chDelay.UpdateFirDelay();
            }
        }

        /// <summary>
        /// Maps the stored bypass byte to the button tag: 0 gives "fir_off" and any other value
        /// gives "fir_on". The delay editor is refreshed because its FIR delay depends on this
        /// state.
        /// </summary>
        void UpdateFIRbypass()
        {
            if (BlockFIR != null)
            {
                BlockFIR.UpdateBypass();
            }

            if (FIRbypass == 0)
            {
                bFIRbypass = "fir_off";
                OnPropertyChanged(nameof(bFIRbypass));
            }
            else
            {
                bFIRbypass = "fir_on";
                OnPropertyChanged(nameof(bFIRbypass));

            }

            if (chDelay != null)
            {
                chDelay.UpdateFirDelay();
            }
        }

        private void txtChname_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateName();
        }
        /// <summary>
        /// Enter sends the typed name, then moves focus to the load button so the box loses focus.
        /// The box then shows the name as stored.
        /// </summary>
        private void txtChname_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SyvoRio.lib.ManageDSP.CHANNEL_STRIP(moddata, txtChname.Text);
                cmdLoad.Focus();
                UpdateName();
            }
        }
        /// <summary>
        /// Names longer than six characters use a smaller font: 22 minus the excess over seven. For
        /// example, 7 characters give 22, 8 give 21 and 10 give 19; six or fewer stay at 22.
        /// </summary>
        private void txtChname_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtChname.Text.Length > 6)
            {
                txtChname.FontSize = 22 - ((txtChname.Text.Length) - 7);
            }
            else
            {
                txtChname.FontSize = 22;
            }
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        public void ControlFocus()
        {

        }
        /// <summary>
        /// Child tool requests are re-raised with this control's moddata in place of the child's
        /// header.
        /// </summary>
        private void xov_evnTools(tag_module_header hdr, MODULE_TYPE mod, SyvoRio.lib.kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }
        }
        private void ctrEQ_evnTools(tag_module_header hdr, MODULE_TYPE mod, SyvoRio.lib.kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }
        }

        private void fir_evnTools(tag_module_header hdr, MODULE_TYPE mod, SyvoRio.lib.kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }
        }

        #endregion
    }
}
