/*
 * A WPF user control for one input channel of a device. It holds the master, AUX and Bluetooth
 * gains, mute and phase toggles, an EQ, a battery gauge, stereo level meters and a preset list.
 * CreateChannel must run first: it stores the module header, builds the HA_DATA view models, wires
 * the child controls and applies theme and language. After that the host pushes device changes
 * through UpdateData, chosen by module type, and calls UpdateVU to refresh the meters, the status
 * LED and the preset list. Gain edits wait on a timer before going out through
 * ManageDSP.GAIN_SEND, and tool commands reach the host through evnTools, always stamped with this
 * control's header.
 */
using DSP.Controls.DSPmodule;
using DSP.Controls.EQ;
using DSP.Controls.Meter;
using DSP.Controls.WindowsUI;
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Interaction logic for BlueArtInputEditor.xaml
    /// </summary>
    public partial class BlueArtInputEditor : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name. The control is its own DataContext, so
        /// raising this refreshes XAML bindings to its string properties.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public delegate void MousePos(object sender, MouseButtonEventArgs e);
        public event MousePos MousePosChanged;

        /// <summary>
        /// SendGain raises this with chLink and the gain module type. CheckBox_Click raises it with
        /// a one-element array holding 1 or 0 and MODULE_TYPE.MONO, so receivers must read the
        /// array according to modType.
        /// </summary>
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public event ctrDataChange evnDataChange;

        /// <summary>
        /// Raised by ctrEQ_EvnChangeEQvalue with chLink, the band and the changed parameter.
        /// </summary>
        public delegate void ctrEQdataChange(int[] link, int Band, EQ_CMD paraChange);
        public event ctrEQdataChange evnEQchange;

        /// <summary>
        /// evnExit and evnMinisize pass header-button clicks on to the host.
        /// </summary>
        public delegate void frmCmd();
        public event frmCmd evnExit;
        public event frmCmd evnMinisize;

        public string SubModelName { get; set; }
        public string DeviceName { get; set; }

        /// <summary>
        /// A copy of the header given to CreateChannel, with IOside forced to 0. Nearly every
        /// method indexes the DSPdata tables with its DeviceID, so nothing here works before
        /// CreateChannel.
        /// </summary>
        SyvoRio.lib.kStruct.tag_module_header moddata;
        /// <summary>
        /// A GroupID above 0 takes the model from the group device table; 0 takes it from the
        /// device array by DeviceID.
        /// </summary>
        SyvoRio.lib.kStruct.Device_Model DeviceModel { get { if (moddata.GroupID > 0) return SyvoRio.lib.ManageGroup.arrGroupDevice[moddata.GroupID].ModelData; else return SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData; } }

        /// <summary>
        /// Defaults to Visible and affects render; its change callback shows or collapses the
        /// header button panel.
        /// </summary>
        private static readonly DependencyProperty HeaderButtonProperty =
     DependencyProperty.Register("HeaderButton",
     typeof(CMDButtonType), typeof(BlueArtInputEditor),
 new FrameworkPropertyMetadata(
 CMDButtonType.Visible,
 FrameworkPropertyMetadataOptions.AffectsRender,
 new PropertyChangedCallback(HeaderButtonChange)));
        public CMDButtonType HeaderButton
        {
            get { return (CMDButtonType)GetValue(HeaderButtonProperty); }
            set { SetValue(HeaderButtonProperty, value); }
        }
        private const CMDButtonType DefaultHeaderButton = CMDButtonType.Visible;

        /// <summary>
        /// Writes the new value back and then updates the panel visibility.
        /// </summary>
        private static void HeaderButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if ((obj as BlueArtInputEditor) is BlueArtInputEditor ctl)
            {
                ctl.HeaderButton = (CMDButtonType)args.NewValue;
                ctl.UpdateWindowsButton();
            }
        }
        /// <summary>
        /// Only Hidden collapses the panel; every other value shows it.
        /// </summary>
        private void UpdateWindowsButton()
        {
            if (HeaderButton == CMDButtonType.Hidden)
                stkHeaderButton.Visibility = Visibility.Collapsed;
            else
                stkHeaderButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The linked channel list from ManageDSP.GetChannelLink, sent with gain and EQ events. It
        /// stays null until CreateChannel runs, and SendGain raises no event when it is empty.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Set true while CreateChannel and UpdateData load device state into the controls. It is
        /// cleared at the end of CreateChannel and after the mute/phase refresh.
        /// </summary>
        bool RESupdate = false;
        /// <summary>
        /// Localized labels filled by UpdateLang. The mute and phase strings are not announced
        /// through PropertyChanged; UpdateButton copies them into button Content instead.
        /// </summary>
        public string bMuteCMD { set; get; }
        public string bUn_MuteCMD { set; get; }
        public string bPhaseCMD { set; get; }
        public string bOut_PhaseCMD { set; get; }
        public string bON { get; set; }
        public string bOFF { get; set; }

        public string bInphase { get; set; }
        public string bOutPhase { get; set; }
        public string bInputSignal { get; set; }
        public string bGain { get; set; }
        public string bAuxIN { get; set; }
        public string bBTin { get; set; }
        public string bCompany { get; set; }

        /// <summary>
        /// FindResource searches this control's resources and then its ancestors. The 'as string'
        /// cast yields null for a resource that is not a string. UpdateButton runs last, so the
        /// buttons take the new strings.
        /// </summary>
        private void UpdateLang()
        {
            bMuteCMD = this.FindResource("mutMute") as string;
            bUn_MuteCMD = this.FindResource("mutUN_Mute") as string;
            bPhaseCMD = this.FindResource("phaNormal") as string;
            bOut_PhaseCMD = this.FindResource("phaInvert") as string;
            bON = this.FindResource("on") as string;
            bOFF = this.FindResource("off") as string;

            bInphase = this.FindResource("pha_Small_Normal") as string;
            bOutPhase = this.FindResource("pha_Small_Invert") as string;


            bInputSignal = this.FindResource("strHinput") as string;
            bGain = this.FindResource("pdeGAIN") as string;
            bAuxIN = this.FindResource("ba_Aux") as string;
            bBTin = this.FindResource("ba_Bluetooth") as string;
            bCompany = this.FindResource("ba_Company") as string;
            OnPropertyChanged("bInputSignal");
            OnPropertyChanged("bGain");
            OnPropertyChanged("bAuxIN");
            OnPropertyChanged("bBTin");
            OnPropertyChanged("bCompany");
            OnPropertyChanged("SubModelName");
            UpdateButton();
        }

        /// <summary>
        /// One view model per input side: AUX on IOside.H3, Bluetooth on H5, master on the default
        /// side. The click handlers assign Toggle to Mute or Phase, and UpdateButton reads the
        /// resulting state back.
        /// </summary>
        SyvoRio.lib.ViewModels.HA_DATA HA_aux;
        SyvoRio.lib.ViewModels.HA_DATA HA_bt;
        SyvoRio.lib.ViewModels.HA_DATA HA_master;
        /// <summary>
        /// tmrGain delays sending a gain change by ConfigService.FloodTime, and SendGain stops it,
        /// so a drag sends at most once per interval. tmrGainUpdate likewise delays the full
        /// master-gain redraw requested by UpdateData.
        /// </summary>
        DispatcherTimer tmrGain = new DispatcherTimer();
        DispatcherTimer tmrGainUpdate = new DispatcherTimer();
       
        /// <summary>
        /// The last seen RES_count of DSP_Detail_State[2]. Starting at -1 makes the first UpdateVU
        /// rebuild the preset list unless the counter also reads -1.
        /// </summary>
        short tmpNameResCount = -1;
        /// <summary>
        /// Both timers are wired here but only started by gain events or UpdateData.
        /// </summary>
        public BlueArtInputEditor()
        {
            InitializeComponent();
            this.DataContext = this;
            tmrGain.Tick += SendGain;
            tmrGain.Interval = SyvoRio.lib.ConfigService.FloodTime;
            tmrGainUpdate.Tick += UpdateGainVal;
            tmrGainUpdate.Interval = SyvoRio.lib.ConfigService.FloodTime;
        }

        /// <summary>
        /// The order matters. The header and chLink are set first because the battery gauge, view
        /// models, gain controls and EQ all take moddata. The theme is merged before UpdateLang so
        /// the string lookups see the current dictionary, and UpdateLang's UpdateButton needs the
        /// HA_DATA objects created above.
        /// </summary>
        public void CreateChannel(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            RESupdate = true;
            moddata = hdr;
            // Forcing IOside to 0 makes moddata address the master side; the AUX and Bluetooth
            // headers below set H3 and H5 explicitly.
            moddata.IOside = 0;
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(moddata);
            ctrBattery.moddata = moddata;
            ctrBattery.HighVolt = SyvoRio.lib.DSPdata.GetDstackHighVoltage(moddata);
            ctrBattery.LowVolt = SyvoRio.lib.DSPdata.GetDstackLowVoltage(moddata);
            ctrBattery.Volt = 1.11;
            HA_aux = new SyvoRio.lib.ViewModels.HA_DATA(moddata, IOside.H3);
            HA_bt = new SyvoRio.lib.ViewModels.HA_DATA(moddata, IOside.H5);
            HA_master = new SyvoRio.lib.ViewModels.HA_DATA(moddata);
            gaAUX.InitialModule(new SyvoRio.lib.kStruct.tag_module_header(moddata.DeviceID, moddata.chindex, moddata.GroupID, IOside.H3));
            gaBT.InitialModule(new SyvoRio.lib.kStruct.tag_module_header(moddata.DeviceID, moddata.chindex, moddata.GroupID, IOside.H5));
            ctrGain.InitialModule(moddata);
            ctrGain.evnGainChange += ctrGain_evnGainChange;
            // The AUX and Bluetooth gain events are relabelled H3 and H5, whatever modType they
            // carry, so that SendGain builds the header for the right side.
            gaAUX.evnGainChange += (link, modType) => ctrGain_evnGainChange(link, MODULE_TYPE.H3);
            gaBT.evnGainChange += (link, modType) => ctrGain_evnGainChange(link, MODULE_TYPE.H5);
            // The EQ options are set before CreateEQ builds the bands: no high-pass or low-pass,
            // filter type enabled.
            ctrEQ.HPF = false;
            ctrEQ.LPF = false;
            ctrEQ.TypeFilter = true;
            ctrEQ.CreateEQ(moddata);
            ctrEQ.evnTools += ctrEQ_evnTools;
            ctrEQ.SelfSendEQdata = true;
            DeviceName = SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].devName;
            OnPropertyChanged("DeviceName");
            RESupdate = false;
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            UpdateLang();
        }

        /// <summary>
        /// Swaps in the current theme, passes the change on to the four child controls, then
        /// reloads the strings so button texts follow the theme.
        /// </summary>
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            ctrEQ.ThemeChange();
            ctrGain.ThemeChange();
            gaAUX.ThemeChange();
            gaBT.ThemeChange();
            UpdateLang();
        }

        /// <summary>
        /// The list length is the smaller of the device detail's PresetNum and the model's
        /// PresetNum. Names shorter than two characters count as empty; otherwise the first two
        /// characters are dropped. Slot 0 holds the current name, and slots 1 to maxPreset-1 become
        /// items at index slot-1. For example, with maxPreset 4 the items are "01 : a", "02 : b"
        /// and "03 : c"; if slot 2's name equals slot 0's, index 1 is selected. The last match
        /// wins, and an empty current name matches any unnamed slot.
        /// </summary>
        public void CreatePreset()
        {
            int maxPreset = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].PresetNum;
            if (DeviceModel.PresetNum <= maxPreset)
                maxPreset = DeviceModel.PresetNum;
            cboPreset.Items.Clear();
            string curName = "";

            int curIndex = 0;
            if (SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[0].Name_String.Length > 1)
                curName = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[0].Name_String.Remove(0, 2);
            for (int i = 1; i < maxPreset; i++)
            {
                string tmpName = "";
                if (SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[i].Name_String.Length > 1)
                    tmpName = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[i].Name_String.Remove(0, 2);
                if (curName == tmpName)
                    curIndex = i - 1;
                ComboBoxItem ctrPeak = new ComboBoxItem();
                ctrPeak.Content = i.ToString("00 : ") + tmpName;
                ctrPeak.TabIndex = i;
                cboPreset.Items.Add(ctrPeak);
            }
            // When maxPreset is 1 or less the list is empty and no selection is made.
            if (curIndex < cboPreset.Items.Count)
                cboPreset.SelectedIndex = curIndex;

        }
        /// <summary>
        /// A one-shot timer: it stops itself before redrawing the master gain control.
        /// </summary>
        private void UpdateGainVal(object? sender, EventArgs e)
        {
            tmrGainUpdate.Stop();
            ctrGain.UpdateGain();
        }

        /// <summary>
        /// Refreshes only the part named by mtype. GAIN updates its label at once but delays the
        /// control redraw through tmrGainUpdate, which is started only if it is idle, so a burst of
        /// updates gives one redraw.
        /// </summary>
        public void UpdateData(SyvoRio.lib.kStruct.MODULE_TYPE mtype)
        {
            RESupdate = true;
            switch (mtype)
            {
                case SyvoRio.lib.kStruct.MODULE_TYPE.__TYPE_EQ:
                    ctrEQ.UpdateEQ();
                    break;
                case MODULE_TYPE.GAIN:
                    if (!tmrGainUpdate.IsEnabled)
                        tmrGainUpdate.Start();
                    ctrGain.UpdateGainLabel();
                    break;
                case MODULE_TYPE.H3:
                    gaAUX.UpdateGain();
                    gaAUX.UpdateGainLabel();
                    break;
                case MODULE_TYPE.H5:
                    gaBT.UpdateGain();
                    gaBT.UpdateGainLabel();
                    break;
                // A full refresh. ProcBar.INCtab is called after each of the first five stages.
                case MODULE_TYPE.__NONE:
                    ctrGain.UpdateGain();
                    SyvoRio.lib.kStruct.ProcBar.INCtab();
                    gaAUX.UpdateGain();
                    SyvoRio.lib.kStruct.ProcBar.INCtab();
                    gaBT.UpdateGain();
                    SyvoRio.lib.kStruct.ProcBar.INCtab();
                    ctrEQ.UpdateEQ();
                    SyvoRio.lib.kStruct.ProcBar.INCtab();
                    UpdateButton();
                    SyvoRio.lib.kStruct.ProcBar.INCtab();
                    // A nonzero Link on output 0 unchecks Mono and zero checks it; the MONO case
                    // below uses the same mapping.
                    if (SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[0].Link != (byte)0)
                    {
                        chkMono.IsChecked = false;
                    }
                    else
                    {
                        chkMono.IsChecked = true;
                    }
                    ctrGain.UpdateGainLabel();
                    gaAUX.UpdateGainLabel();
                    gaBT.UpdateGainLabel();
                    OnPropertyChanged("SubModelName");
                    ctrBattery.Volt = SyvoRio.lib.DSPdata.GetDstackVoltate(moddata);
                    break;
                case MODULE_TYPE.BATTERY:
                    ctrBattery.Volt = SyvoRio.lib.DSPdata.GetDstackVoltate(moddata);
                    break;
                case MODULE_TYPE.MUTE:
                case MODULE_TYPE.PHASE:
                case MODULE_TYPE.H3PHASE:
                case MODULE_TYPE.H5PHASE:
                    UpdateButton();
                    RESupdate = false;
                    break;
                case MODULE_TYPE.__PRESET:
                    CreatePreset();
                    break;
                case MODULE_TYPE.MONO:
                    if (SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[0].Link != (byte)0)
                    {
                        chkMono.IsChecked = false;
                    }
                    else
                    {
                        chkMono.IsChecked = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the levels stored in the device table. Only standalone channels (GroupID 0) update
        /// the meters, taking chindex as left and chindex+1 as right. The meter writes go through
        /// Dispatcher.Invoke. The preset list is rebuilt whenever the name-response counter has
        /// moved.
        /// </summary>
        public void UpdateVU()
        {
            int HAval, HAvalR;
            StateBlink();
            if (moddata.GroupID == 0)
            {
                HAval = SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.HAlevel[moddata.chindex];
                HAvalR = SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].DSPlevel.HAlevel[moddata.chindex + 1];
                Dispatcher.Invoke(() =>
                {
                    ctrVUin.posvalue = ctrVUin.UpdateVisuals(HAval);
                    ctrVUinR.posvalue = ctrVUinR.UpdateVisuals(HAvalR);
                });
            }
            // check preset state 
            if (tmpNameResCount != SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].DSP_Detail_State[2].RES_count)
            {
                tmpNameResCount = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].DSP_Detail_State[2].RES_count;
                CreatePreset();
            }
        }
        /// <summary>
        /// Same as the parameterless overload, but the levels come from the given snapshot instead
        /// of the device table.
        /// </summary>
        public void UpdateVU(tag_dsp_level level)
        {
            int HAval, HAvalR;
            StateBlink();
            if (moddata.GroupID == 0)
            {
                HAval = level.HAlevel[moddata.chindex];
                HAvalR = level.HAlevel[moddata.chindex + 1];
                Dispatcher.Invoke(() =>
                {
                    ctrVUin.posvalue = ctrVUin.UpdateVisuals(HAval);
                    ctrVUinR.posvalue = ctrVUinR.UpdateVisuals(HAvalR);
                });
            }
            // check preset state 
            if (tmpNameResCount != SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].DSP_Detail_State[2].RES_count)
            {
                tmpNameResCount = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].DSP_Detail_State[2].RES_count;
                CreatePreset();
            }
            
        }

        /// <summary>
        /// The LED state last painted. StateBlink repaints and rereads the battery only when the
        /// state changes.
        /// </summary>
        SyvoRio.lib.BlinkState tmpBlink;
        /// <summary>
        /// In Run mode, ledState 0 gives None (transparent) and any other value gives High (light
        /// green); any other device mode gives Low (red). The battery voltage is pushed in the same
        /// change step, and an exception from SetVolt is shown in a message box instead of being
        /// thrown.
        /// </summary>
        private void StateBlink()
        {
            SyvoRio.lib.BlinkState tmpState;
            if (SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].dev_Mode == DEV_MODE.Run)
            {
                if (SyvoRio.lib.kStruct.ledState == 0) tmpState = SyvoRio.lib.BlinkState.None;
                else tmpState = SyvoRio.lib.BlinkState.High;
            }
            else tmpState = SyvoRio.lib.BlinkState.Low;
            if (tmpBlink != tmpState)
            {
                tmpBlink = tmpState;
                if (tmpBlink == SyvoRio.lib.BlinkState.None) ellStatus.Fill = Brushes.Transparent;
                else if (tmpBlink == SyvoRio.lib.BlinkState.High) ellStatus.Fill = Brushes.LightGreen;
                else if (tmpBlink == SyvoRio.lib.BlinkState.Low) ellStatus.Fill = Brushes.Red;
                double Batt = SyvoRio.lib.DSPdata.GetDstackVoltate(moddata);
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ctrBattery.SetVolt(Batt);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("blue art input " + ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Maps each view model's Mute and Phase to a button's Content and Tag. For AUX and
        /// Bluetooth, a Mute of _Off shows the bOFF label with Tag "un_mute", and any other value
        /// shows bON with "eq_on_small". It needs UpdateLang's strings and the HA_DATA objects from
        /// CreateChannel.
        /// </summary>
        private void UpdateButton()
        {
            // mute master 
            if (HA_master.Mute == SyvoRio.lib.kStruct.kMUTE._Off)
            {
                cmdMuteMaster.Content = bMuteCMD;
                cmdMuteMaster.Tag = "mute";
            }
            else
            {
                cmdMuteMaster.Content = bUn_MuteCMD;
                cmdMuteMaster.Tag = "un_mute";
            }
            // phase master 
            if (HA_master.Phase == SyvoRio.lib.kStruct.kPHASE.Normal)
            {
                cmdPhaseMaster.Content = bPhaseCMD;
                cmdPhaseMaster.Tag = "phase_nor";
            }
            else
            {
                cmdPhaseMaster.Content = bOut_PhaseCMD;
                cmdPhaseMaster.Tag = "phase_inv";
            }
            // mute aux 
            if (HA_aux.Mute == SyvoRio.lib.kStruct.kMUTE._Off)
            {
                cmdMuteAUX.Content = bOFF;
                cmdMuteAUX.Tag = "un_mute";
            }
            else
            {
                cmdMuteAUX.Content = bON;
                cmdMuteAUX.Tag = "eq_on_small";
            }
            // mute bt 
            if (HA_bt.Mute == SyvoRio.lib.kStruct.kMUTE._Off)
            {
                cmdMuteBT.Content = bOFF;
                cmdMuteBT.Tag = "un_mute";
            }
            else
            {
                cmdMuteBT.Content = bON;
                cmdMuteBT.Tag = "eq_on_small";
            }

            // phase aux 
            if (HA_aux.Phase == SyvoRio.lib.kStruct.kPHASE.Normal)
            {
                cmdPhaseAUX.Content = bInphase;
                cmdPhaseAUX.Tag = "phase_nor";
            }
            else
            {
                cmdPhaseAUX.Content = bOutPhase;
                cmdPhaseAUX.Tag = "phase_inv";
            }
            // phase bt 
            if (HA_bt.Phase == SyvoRio.lib.kStruct.kPHASE.Normal)
            {
                cmdPhaseBT.Content = bInphase;
                cmdPhaseBT.Tag = "phase_nor";
            }
            else
            {
                cmdPhaseBT.Content = bOutPhase;
                cmdPhaseBT.Tag = "phase_inv";
            }
        }

        /// <summary>
        /// Each mute or phase click assigns Toggle to one side's view model and then redraws every
        /// button from the resulting state.
        /// </summary>
        private void cmdPhaseMaster_Click(object sender, RoutedEventArgs e)
        {
            HA_master.Phase = kPHASE.Toggle;
            UpdateButton();
        }

        private void cmdPhaseAUX_Click(object sender, RoutedEventArgs e)
        {
            HA_aux.Phase = kPHASE.Toggle;
            UpdateButton();
        }

        private void cmdPhaseBT_Click(object sender, RoutedEventArgs e)
        {
            HA_bt.Phase = kPHASE.Toggle;
            UpdateButton();
        }

        private void cmdMuteMaster_Click(object sender, RoutedEventArgs e)
        {
            HA_master.Mute = kMUTE.Toggle;
            UpdateButton();
        }

        private void cmdMuteAUX_Click(object sender, RoutedEventArgs e)
        {
            HA_aux.Mute = kMUTE.Toggle;
            UpdateButton();
        }

        private void cmdMuteBT_Click(object sender, RoutedEventArgs e)
        {
            HA_bt.Mute = kMUTE.Toggle;
            UpdateButton();
        }
        /// <summary>
        /// The module type from the most recent gain event; it chooses the header SendGain uses.
        /// </summary>
        MODULE_TYPE gainModule;
        /// <summary>
        /// One-shot: it stops the timer, then sends one gain message. GAIN uses the master side,
        /// while H3 and H5 use those sides. All three headers pass 0 as GroupID rather than
        /// moddata.GroupID. Any other type sends nothing, but the host event is still raised with
        /// gainModule when chLink is not empty.
        /// </summary>
        private void SendGain(object? sender, EventArgs e)
        {
            tmrGain.Stop();
            if (gainModule == MODULE_TYPE.GAIN)
                SyvoRio.lib.ManageDSP.GAIN_SEND(new kStruct.tag_module_header(moddata.DeviceID, moddata.chindex, 0));
            else if (gainModule == MODULE_TYPE.H3)
                SyvoRio.lib.ManageDSP.GAIN_SEND(new kStruct.tag_module_header(moddata.DeviceID, moddata.chindex, 0, IOside.H3));
            else if (gainModule == MODULE_TYPE.H5)
                SyvoRio.lib.ManageDSP.GAIN_SEND(new kStruct.tag_module_header(moddata.DeviceID, moddata.chindex, 0, IOside.H5));
            if (chLink.Length == 0) return;
            if (evnDataChange != null)
                evnDataChange(chLink, gainModule);
        }
        /// <summary>
        /// Runs for master, AUX and Bluetooth changes alike. It records the type, refreshes the
        /// master gain label and starts the send timer; the latest type recorded before the tick
        /// decides what is sent.
        /// </summary>
        private void ctrGain_evnGainChange(int[] link, MODULE_TYPE modType)
        {
            gainModule = modType;
            ctrGain.UpdateGainLabel();
            tmrGain.Start();
        }

        /// <summary>
        /// Forwards an EQ change together with this channel's link list.
        /// </summary>
        private void ctrEQ_EvnChangeEQvalue(int evnBand, EQ_CMD paraChange)
        {
            if (evnEQchange != null)
            {
                evnEQchange(chLink, evnBand, paraChange);
            }
        }

        /// <summary>
        /// Passes mouse-down on the border on to the host, with the original sender and arguments.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MousePosChanged != null)
            {
                MousePosChanged(sender, e);
            }
        }

        private void FormHeader_evnExit()
        {
            if (evnExit != null)
            {
                evnExit();
            }
        }

        private void FormHeader_evnMinisize()
        {
            if (evnMinisize != null)
            {
                evnMinisize();
            }
        }

        /// <summary>
        /// Tool commands from the EQ and the preset dialogs go out here. ctrEQ_evnTools replaces
        /// the header it receives with moddata.
        /// </summary>
        public event ToolsCommand evnTools;
        private void ctrEQ_evnTools(tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }

        }

        /// <summary>
        /// With either Ctrl key held, it loads the device's scene. Otherwise the preset number is
        /// SelectedIndex+1, because item 0 is slot 1; with no selection, -1 becomes 0 and nothing
        /// loads. Either way the host first gets the off-line dispatch command, and after a preset
        /// load the preset names are requested again.
        /// </summary>
        private void LoadPreset_Click(object sender, RoutedEventArgs e)
        {
            // load scene
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                //Send to Off line mode
                if (evnTools != null)
                {
                    evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.__TYPE_DISPATCH_OFF_LINE, SyvoRio.lib.kCOMMAND.SET_DISPTCH_DATA);
                }
                SyvoRio.lib.ConnDSP.LoadScene(moddata.DeviceID);
            }
            else
            {
                int tmpPresetID = (int)cboPreset.SelectedIndex + 1;
                if (tmpPresetID > 0)
                {
                    // load preset
                    //Send to Off line mode
                    if (evnTools != null)
                    {
                        evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.__TYPE_DISPATCH_OFF_LINE, SyvoRio.lib.kCOMMAND.SET_DISPTCH_DATA);
                    }
                    SyvoRio.lib.ConnDSP.LoadPreset(moddata, tmpPresetID);
                    SyvoRio.lib.DSPdata.DeviceAr[moddata.DeviceID].GetAbility(kDetail.NAME);
                }
            }
        }

        /// <summary>
        /// Uses the same index-to-slot rule as loading. The input box opens with the slot's name
        /// minus its two-character prefix. Only a confirmed dialog saves the current data to that
        /// slot and requests the names again.
        /// </summary>
        private void SavePreset_Click(object sender, RoutedEventArgs e)
        {
            int tmpPresetID = (int)cboPreset.SelectedIndex + 1;
            string curName = "";
            if (SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[tmpPresetID].Name_String.Length > 1)
                curName = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[tmpPresetID].Name_String.Remove(0, 2);
            if (tmpPresetID > 0)
            {
                frmInputBox frmname = new frmInputBox(curName);
                frmname.ShowDialog();
                if (frmname.ResultType)
                {
                    curName = frmname.ResultText;
                    SyvoRio.lib.ManageDSP.SaveCurrentDatatoPRESET(moddata.DeviceID, tmpPresetID, curName);
                    // reload name 
                    SyvoRio.lib.DSPdata.DeviceAr[moddata.DeviceID].GetAbility(kDetail.NAME);
                }
            }
        }

        /// <summary>
        /// File loading and saving are left to the host, which receives the off-line dispatch type
        /// and a file command.
        /// </summary>
        private void LoadPresetFile_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.__TYPE_DISPATCH_OFF_LINE, SyvoRio.lib.kCOMMAND.LOAD_PRESET_FILE);
            }
        }
        private void SavePresetFile_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.__TYPE_DISPATCH_OFF_LINE, SyvoRio.lib.kCOMMAND.SAVE_PRESET_FILE);
            }
        }
        /// <summary>
        /// Asks the host for the system state once the preset manager reports a preset loaded.
        /// </summary>
        private void SendUpdateFRM()
        {
            if (evnTools != null)
            {
                evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.__TYPE_DISPATCH_OFF_LINE, SyvoRio.lib.kCOMMAND.__GET_SYSTEM_STATE);
            }
        }

        /// <summary>
        /// Opens the modal preset manager. Its tool commands go through ctrEQ_evnTools, so they
        /// carry this control's header.
        /// </summary>
        private void cmdPreset_Click(object sender, RoutedEventArgs e)
        {
            frmPresetManger frm = new frmPresetManger(moddata);
            frm.UpdateData(moddata);
            frm.evnPresetLoaded += SendUpdateFRM;
            frm.evnTools += ctrEQ_evnTools;
            frm.ShowDialog();
        }
        /// <summary>
        /// Sends 1 when Mono is checked and 0 otherwise. When the device reports back, Link zero on
        /// output 0 is what checks the box in UpdateData.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            int[] para;
            if (chkMono.IsChecked == true)
                para = new int[] { 1 };
            else
                para = new int[] { 0 };
            if (evnDataChange != null)
            {
                evnDataChange(para, MODULE_TYPE.MONO);
            }
        }
    }
}
