/*
 * Main window of the DSP control program. It runs a staged startup from a 33 ms timer. After that
 * it keeps the screen in step with the shared static state of the library classes (ConnDSP,
 * ConnPC, DSPdata, ManageGroup) by polling their response fields from several DispatcherTimers and
 * clearing each field once it has been handled. Device tiles, meter rows, PC rows and group rows
 * are added as the library's counts grow. Per-device editor windows sit in arrays indexed by
 * device ID, and most types are opened on their own STA threads with their own dispatchers. Tool
 * commands from tiles, editors and dialogs meet in CMDtools, which copies, pastes, resets, saves
 * or loads EQ, channel, device and group data through ManageDSP, DSPdata and TConvert, while
 * settings edits go into kStruct.pgmConfig and are saved with mwBundle.SaveConfig.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text.RegularExpressions;

using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.kStruct;
using DSP.Controls;
using DSP.Controls.Themes;
using DSP.Controls.WindowsUI;
using DSP.Controls.DSPmodule;
using DSP.Controls.ChannelControl;
using DSP.Controls.Device;
using DSP.Controls.DeviceGroup;
using Digit_DSP_wpf.DSPcontrol;
using DSP.Controls.ControlBlock;
using Digit_DSP_wpf.PGMcontrol;
// frmGroupManage stands in both PGMcontrol and DSP.Controls.WindowsUI; the WindowsUI copy is the fuller one.
using frmGroupManage = DSP.Controls.WindowsUI.frmGroupManage;

namespace Digit_DSP_wpf
{

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public static int SavePresetRet_no;
        public static string CoeffsIP;
        public static string[] CoeffsGroupIP;
        public static int CoeffsChannel;
        public static int CoeffsCounter;
        public bool AliveBool;
        public static string SceneServerIP;
        /// <summary>
        /// IP string of the PC most recently sent group data by GroupSetting; each pass of that
        /// loop overwrites it.
        /// </summary>
        public static string tmpIPfeedback;
        public static int FeedBackWait;
        /// <summary>
        /// Target address for a single-device search. SearchIPdsp reads it after the IP dialog
        /// closes and searches only when it is neither null nor empty.
        /// </summary>
        public static string SearchIP;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bindings. Most properties here are plain auto-properties
        /// that raise nothing on set, so the code calls this with an explicit name after assigning
        /// them. With no argument, CallerMemberName supplies the calling member's name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string oemTag { get; set; } = "";
        /// <summary>
        /// These plain properties don't notify on set; each writer assigns the value and then calls
        /// OnPropertyChanged with the property's name, as StartProc3 does for the version strings.
        /// </summary>
        public string bServerDBversion { get; set; } = "";
        public string bFileDBversion { get; set; } = "";
        public string bSoftwareVersion { get; set; } = "";
        public double bLogoEffect { get; set; } = 0.5;
        /// <summary>
        /// Text of the feedback lag. UpdateDSPAlive fills it with FeedBackLAG plus " ms" while
        /// bShowLagTime is set.
        /// </summary>
        public string bPClagTime { get; set; } = "0 ms";

        /// <summary>
        /// Passes straight through to DSPdata.MainModData, the header of the device or group being
        /// edited in block view, so reads here and writes through DSPdata see one shared value.
        /// </summary>
        private kStruct.tag_module_header MainModData
        {
            get { return DSPdata.MainModData; }
            set { DSPdata.MainModData = value; }
        }
        /// <summary>
        /// Owns loading and saving of the program configuration. StartProc1 loads it before any
        /// pgmConfig field is read, and every settings handler below saves through it.
        /// </summary>
        public EXTbundle mwBundle = new EXTbundle();
        public string tmpDebugString { get; set; } = "";
        /// <summary>
        /// Polling timers, all on the UI dispatcher. UpdateCtrRes drains the DSP, control,
        /// parameter and form response fields, and UpdatePCRes the multi-PC responses. UpdateCtrVU
        /// refreshes meters at VUrate, UpdateAlive runs the one-second heartbeat, and startupTimmer
        /// steps through startup. StartProc2 sets their handlers and intervals, and StartControl
        /// starts three of them.
        /// </summary>
        private readonly DispatcherTimer UpdateCtrRes = new DispatcherTimer();
        private readonly DispatcherTimer UpdatePCRes = new DispatcherTimer();
        private readonly DispatcherTimer UpdateCtrVU = new DispatcherTimer();
        private readonly DispatcherTimer UpdateAlive = new DispatcherTimer();
        private readonly DispatcherTimer startupTimmer = new DispatcherTimer();
        /// <summary>
        /// Per-device arrays indexed by device ID. UpdateDeviceList grows DevModule and the four
        /// editor arrays together to DSPdata.devCount. An editor slot is null while no window is
        /// open for that device, and the window's Closed handler sets it back to null.
        /// </summary>
        private DSPmodule[] DevModule = Array.Empty<DSPmodule>();
        private frmPicoRACK[] frmPicoRackEdit = Array.Empty<frmPicoRACK>();
        private frmSAMcomtrol[] frmSamControl = Array.Empty<frmSAMcomtrol>();
        private frmPicoRACK[] frmPicoRackGroupEdit = Array.Empty<frmPicoRACK>();
        private frmBlueArt[] frmBlueArtEdit = Array.Empty<frmBlueArt>();
        private frmAudioInterface[] frmAudioInterfaceEdit = Array.Empty<frmAudioInterface>();
        /// <summary>
        /// Meter rows for the VU tab, indexed by display row rather than device ID; row n shows
        /// device arrArrange order as set in ShowDeviceMeter.
        /// </summary>
        private DeviceMeter[] DeviceMeter = Array.Empty<DeviceMeter>();
        private DeviceColumn[] ctrDeviceCol = Array.Empty<DeviceColumn>();
        /// <summary>
        /// One row per known PC. UpdatePCtable only appends to it, and tmpPCcount tracks how many
        /// exist.
        /// </summary>
        private pcColumn[] ctrPCdata = Array.Empty<pcColumn>();
        /// <summary>
        /// Group auto-save path under the user's roaming AppData folder. StartProc1 replaces it
        /// with an edition-specific name, so the DSP and DSPico editions keep separate auto-save
        /// files.
        /// </summary>
        private string pgmDataFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/AutoSaveData.dgt";
        /// <summary>
        /// True until StartUIsuccess. While it is set, the first FrmPSB_Tick shows the splash
        /// screen instead of a progress dialog and then clears it.
        /// </summary>
        private bool ShowSplash = true;
        public static int ProgressCancel = 0;
        /// <summary>
        /// Static so the static ShowFrmPSB can start it from anywhere; its Tick handler is the
        /// instance method FrmPSB_Tick, attached in StartProc2. The 1 ms interval only defers the
        /// dialog to the next dispatcher turn, because the handler stops the timer at once.
        /// </summary>
        private static DispatcherTimer FrmPSBshow = new DispatcherTimer();


        /// <summary>
        /// The window starts fully transparent and is faded in by step 10 of startUPProc. The
        /// progress bar is primed with 66 tabs before the XAML loads, so the splash can show
        /// progress from the first step.
        /// </summary>
        public MainWindow()
        {
            DataContext = this;
            Title = "Zentavex";
            this.Opacity = 0;
            ProcBar.StartWithTabNumber(66);
            InitializeComponent();
        }

        #region <<<<< Start up >>>>
        private int mainOpacity;
        /// <summary>
        /// Fade-in accumulator, raised by 0.1 per startup tick.
        /// </summary>
        private double tmpOpacity = 0;
        /// <summary>
        /// The startup sequence is armed only on the first Loaded event, since ProcessScreenShow is
        /// raised from 0 here. startUPProc then does nothing until ProcessScreenShow reaches 5;
        /// this window itself only raises it to 1.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            startupTimmer.Tick += startUPProc;
            startupTimmer.Interval = new TimeSpan(0, 0, 0, 0, 33);
            ThemeControl.CurrentTheme = this.Resources;
            if (ProcBar.ProcessScreenShow == 0)
            {
                ProcBar.ProcessScreenShow++;
                ShowSplashFrm();
                startupTimmer.Start();
                ProcBar.INCtab();
            }
        }
        /// <summary>
        /// Set by LoadingCounter when a single-PC setup finds more than one PC. The next startup
        /// tick then closes the window.
        /// </summary>
        private bool StartupFalse = false;
        /// <summary>
        /// Startup step counter: even values run a step, odd values wait.
        /// </summary>
        private byte StartProcVal = 0;
        /// <summary>
        /// Each even StartProcVal selects a step. The branch bumps it to the next odd value before
        /// the call, and the step bumps it again at its own end, so the following tick runs the
        /// next step. Trace: 0→1, StartProc1 sets 2; 2→3, StartProc2 sets 4; … 8→9, StartProc5
        /// starts a thread whose LoadingCounter sets 10 when done. If a step throws before its own
        /// increment, the counter stays odd and no later step runs.
        /// </summary>
        private void startUPProc(object sender, EventArgs e)
        {
            // The window is closed, but this tick carries on through the step checks below.
            if (StartupFalse)
            {
                this.Close();
            }
            if (ProcBar.ProcessScreenShow >= 5)
            {
                ProcBar.INCtab();
                    if (StartProcVal == 0)
                    {
                        StartProcVal++;
                        try
                        {
                            StartProc1();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Error StartProc1 " + ex.Message);
                        }

                    }
                    else if (StartProcVal == 2)
                    {
                        StartProcVal++;
                        try
                        {
                            StartProc2();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Error StartProc2 " + ex.Message);
                        }
                    }
                    else if (StartProcVal == 4)
                    {
                        StartProcVal++;
                        try
                        {
                            StartProc3();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Error StartProc3 " + ex.Message);
                        }
                    }
                    else if (StartProcVal == 6)
                    {
                        StartProcVal++;
                        try
                        {
                            StartProc4();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Error StartProc4 " + ex.Message);
                        }
                    }
                    else if (StartProcVal == 8)
                    {
                        StartProcVal++;
                        try
                        {
                            StartProc5();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Error StartProc5 " + ex.Message);
                        }
                    }
                    else if (StartProcVal == 10)
                    {
                        // Opacity grows by 0.1 per 33 ms tick. Ten additions of 0.1 sum to just
                        // under 1.0 in floating point, so on the eleventh tick the total passes 1,
                        // the counter moves to step 11 and the method returns without assigning.
                        // The fade takes about 11 ticks, roughly 360 ms, and StartUIsuccess sets
                        // the final opacity of 1.
                        tmpOpacity = tmpOpacity + 0.1;
                        if (tmpOpacity > 1)
                        {
                            StartProcVal++;
                            return;
                        }
                        this.Opacity = tmpOpacity;
                    }
                    else if (StartProcVal == 11)
                    {
                        // Runs once. ProcBar.Finish marks the bar finished before StartUIsuccess
                        // checks FinishState.
                        StartProcVal++;
                        ProcBar.Finish();
                        StartUIsuccess();
                    }
            }
        }

        /// <summary>
        /// Completes startup: stops the startup timer, shows the window fully, fills txtIP, starts
        /// the VU timer if idle and subscribes the device response handlers. It does nothing unless
        /// ProcBar reports finished; step 11 calls Finish just before it.
        /// </summary>
        private void StartUIsuccess()
        {
            if (!ProcBar.FinishState)
                return;
            startupTimmer.Stop();
            this.Opacity = 1;
            ShowSplash = false;
            txtIP.Text = ConnDSP.NetworkIP[0].ToString() + '.' + ConnDSP.NetworkIP[1] + '.' + ConnDSP.NetworkIP[2] + '.' + ConnDSP.NetworkIP[3];
            this.Activate();
            kStruct.StartUIsuccess();
            if (!(UpdateCtrVU.IsEnabled))
                UpdateCtrVU.Start();
            // The device response handlers are attached only here, after the steps that build the
            // UI have run.
            DSPresponse.evnDeviceEQresponse += DeviceEQres;
            ConnDSP.evnDEVresponse += DeviceRES;
            DeviceRes.evnDeviceRESchData += DeviceRESchData;

        }


        /// <summary>
        /// Call from Form Menu tools
        /// </summary>
        public void ChangeWindowTheme()
        {
            ThemeControl.CurrentTheme = (App.Current as App).ChangeTheme(kStruct.OEMid, kStruct.Language.ch);
        }

        /// <summary>
        /// First Step
        /// Load Program configulation and CPU ID
        /// </summary>
        private void StartProc1()
        {

            // GetMachineID returns the system product UUID; the processor ID it also reads is
            // discarded. strToByte turns that string into the byte form kept in CPUID.
            kStruct.CPUID_string = GetMachineID();
            kStruct.CPUID = kStruct.strToByte(kStruct.CPUID_string);

            ProcBar.INCtab();
            // Selects the edition's auto-save file. Any other SWtype keeps the default name set at
            // construction.
            if (kStruct.SWtype == kStruct.SoftwareType.DSP)
            {
                pgmDataFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/DSPAutoSaveData.dgt";
            }
            else if (kStruct.SWtype == kStruct.SoftwareType.DSPICO)
            {
                pgmDataFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/PICOAutoSaveData.dgt";
            }
            ProcBar.INCtab();
            // Loads pgmConfig. The reads of Spare[82] and Lang below, and the later startup steps,
            // depend on it having run first.
            mwBundle.LoadConfig();
            // The network map (Dnet) follows the Setting tab's checkbox, kept in Spare[82].
            DanteEnable = kStruct.pgmConfig.Spare[82] == 1;
            // Initial multi-PC permission from the config. ShowUserLogon later recomputes
            // MultiDevice from the same check.
            kStruct.MultiDevice = ConnPC.CheckPCconfig(PGMconfigType.MULTI_PC);
            ProcBar.Detail = "Start DLL Lib";

            ProcBar.INCtab();
            // StartDLLlib loads the local data files, then starts the server check
            // (ConnServer.FileCheckDataAsync ends in ServCheckData).
            StartDLLlib(SoftwareType.DSPICO);

            ProcBar.INCtab();
            ProcBar.Detail = "Start DLL Events";
            ProcBar.INCtab();
            // Library events are wired after StartDLLlib. DSPstatus refreshes a meter row,
            // UpdateHeartBeat sets the LED state, evnPcResWakeup speeds up PC polling, and
            // ActivateCodeRes shows unlock results.
            ConnDSP.evnStatus += DSPstatus;
            ConnDSP.evnAliveTick += UpdateHeartBeat;
            ConnPC.evnPCResWakeup += evnPcResWakeup;
            ConnServer.evnActivateCode += ActivateCodeRes;
            ProcBar.Detail = "Loading Config";
            ProcBar.INCtab();
            // Every language, English too, goes through changLANG, which loads the theme and
            // language dictionaries and saves the config only once StartupRDY is valid.
            {
                changLANG((int)kStruct.pgmConfig.Lang);
            }

            ProcBar.Detail = "InitializeComponent";

            ProcBar.INCtab();
            // Moves to the next even value, so the next startup tick runs StartProc2. Because it
            // comes last, a throw anywhere above skips it and halts the sequence.
            StartProcVal++;
        }



        /// <summary>
        /// Second Step
        /// Set Time and Show splash Screen
        /// </summary>
        private void StartProc2()
        {
            ProcBar.Detail = "Setting Lang & Start Timmer";

            ProcBar.INCtab();
            // Handlers and intervals are set here, but none of these timers is started.
            // StartControl starts the alive, response and PC timers; the VU timer starts from
            // StartUIsuccess or when devices appear.
            FrmPSBshow.Tick += FrmPSB_Tick;
            FrmPSBshow.Interval = new TimeSpan(0, 0, 0, 0, 1);

            UpdateCtrVU.Tick += updateVU_Tick;
            // VU refresh period in milliseconds from pgmConfig.VUrate; for example 35 gives about
            // 28 refreshes a second. This is the only place the interval is set, so a VU rate
            // edited on the Setting tab applies from the next start.
            UpdateCtrVU.Interval = new TimeSpan(0, 0, 0, 0, kStruct.pgmConfig.VUrate);

            UpdateAlive.Tick += updateAlive_Tick;
            UpdateAlive.Interval = new TimeSpan(0, 0, 1);

            UpdateCtrRes.Tick += UpdateResData_Tick;
            // A 1 ms interval makes the response poll run as often as the dispatcher can service
            // it, so a response field set by the library is handled almost at once.
            UpdateCtrRes.Interval = new TimeSpan(0, 0, 0, 0, 1);

            UpdatePCRes.Tick += UpdatePCRes_TICK;
            // Starts at 5 ms. UpdatePCRes_TICK slows it to 33 ms after a long quiet spell, and
            // evnPcResWakeup sets it to 1 ms.
            UpdatePCRes.Interval = new TimeSpan(0, 0, 0, 0, 5);

            StartProcVal++;
        }
        /// <summary>
        /// step 3
        ///  Load UI
        /// </summary>
        private void StartProc3()
        {
            // Titles, tab visibility and bTabDeviceManage are set first, so the later config
            // display and network steps find the right tabs.
            SetFormContent();
            ProcBar.Detail = "Window Loaded";
            ProcBar.INCtab();
            // The server database version is shown only when DSPserialType is set.
            if (DSPserialType)
            {
                bServerDBversion = kStruct.dspDBheader.ver.ToString();
                OnPropertyChanged("bServerDBversion");
            }
            ProcBar.Detail = "Window ShowConfig";
            ProcBar.INCtab();
            ShowConfig();
            // File database version and the number of device models; for example version 12 with
            // 40 models shows as "12.40".
            bFileDBversion = kStruct.dspDBheaderFile.ver.ToString() + '.' + kStruct.DeviceModelLIB.Length.ToString();
            OnPropertyChanged("bFileDBversion");
            bSoftwareVersion = kStruct.CoreVersion;
            OnPropertyChanged("bSoftwareVersion");
            // ShowCboNetworkInterface fills this list in StartProc4 and selects the same index
            // again.
            cboInterface.SelectedIndex = (int)kStruct.SelectedNetworkInterface;
            StartProcVal++;
        }

        private void StartProc4()
        {
            // Without a ready network the step holds the UI thread for about 3 s (100 steps of 30
            // ms) while the bar advances. It then marks DLL_StartupSuccess and skips StartControl,
            // so the alive, response and PC timers stay stopped.
            if(!kStruct.NetworkRDY)
            {
                ProcBar.Detail = "Network NOT Ready !";
                for(int n = 0; n < 100; n++)
                {
                    ProcBar.INCtab();
                    System.Threading.Thread.Sleep(30);
                }
                DLL_StartupSuccess = true;
            }
            else
            {
                ProcBar.Detail = "Network Ready Waiting For Response";
                ProcBar.INCtab();
                // VUtype 0 is the dBFS scale written by radSettingdbfs_Checked; any other value
                // selects the VU radio.
                if (kStruct.pgmConfig.VUtype == 0)
                {
                    radSettingdbfs.IsChecked = true;
                }
                else
                {
                    radSettingdbVU.IsChecked = true;
                }
                ProcBar.Detail = "Window StartControl";
                ProcBar.INCtab();
                // Starts the alive, response and PC timers and fills the interface list;
                // ShowUserLogon then sets up the account panel.
                StartControl();
                ShowUserLogon();
            }
            
            ProcBar.INCtab();
            tabDeviceDiscovery.Focus();

            StartProcVal++;
        }
        private void StartProc5()
        {
            // PC discovery in LoadingCounter runs on its own thread. StartProcVal stays at 9
            // meanwhile, so startup ticks do nothing until that thread raises it to 10.
            Thread StartPC = new Thread(LoadingCounter);
            StartPC.Start();
        }
        /// <summary>
        /// Discovers PCs, enforces the single-PC rule, loads the group auto-save on a master PC and
        /// queues a group refresh. It runs on a worker thread (from StartProc5 or SearchPC), so its
        /// UI work is either marshalled through the dispatcher or left to the response timer.
        /// </summary>
        private void LoadingCounter()
        {
            ConnPC.InitialPCdata();
            // Without the multi-PC permission, seeing more than one PC shows an error through the
            // UI dispatcher and flags StartupFalse so the startup timer closes the window. Invoke
            // waits until the dialog closes.
            if (!kStruct.MultiDevice)
            {
                if (ConnPC.PCCount > 1)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        frmMessageBox frmP = new frmMessageBox();
                        frmP.showMessage(typeMessage.Error_nonMulti_pc);
                        frmP.ShowDialog();
                    }));
                    StartupFalse = true;
                }
            }
            // Only the master PC reads the group auto-save file; LoadDataFile then pushes the data
            // to the other PCs.
            if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER)
            {
                LoadGroupDataFile();
            }
            // Makes the response timer run ShowGroup, UpdateDeviceList and SaveGroupDataFile on
            // the UI thread, which is how this worker thread gets the group lists redrawn.
            ConnDSP.frmRes = Frm_Responce.U_GROUP;

            // During startup, 9 becomes 10 and the fade-in begins. When reached from SearchPC
            // after startup, the new value matches no step and has no effect.
            StartProcVal++;
        }


        /// <summary>
        /// Sets the window icon from OEMid. Only two OEM values have icon files here; every other
        /// value keeps the current icon.
        /// </summary>
        private void ICOsetter()
        {
            if (kStruct.OEMid != OEMname.Assassin)
            {
                if (kStruct.OEMid == OEMname.SOLLAZA)
                {
                    Uri iconUri = new Uri("Image/sollazaIcon.ico", UriKind.RelativeOrAbsolute);
                    this.Icon = BitmapFrame.Create(iconUri);
                }
                else if (kStruct.OEMid == OEMname.MIROVIA)
                {
                    Uri iconUri = new Uri("Image/mirovia.ico", UriKind.RelativeOrAbsolute);
                    this.Icon = BitmapFrame.Create(iconUri);
                }

            }


        }
        /// <summary>
        /// Shows the splash screen modelessly, owned by this window so it stays above it. The
        /// Closed handler only drops the local reference.
        /// </summary>
        private void ShowSplashFrm()
        {
            kStruct.ProcBar.Content = "Startup Process";
            frmSplashScreen ctrSPL = new frmSplashScreen();
            ctrSPL.Owner = this;
            ctrSPL.Closed += delegate (object sen, EventArgs args)
            {
                ctrSPL = null;
            };
            ctrSPL.Show();

        }

        /// <summary>
        /// Queries WMI twice. The first loop keeps the last processor's ProcessorID, but id is then
        /// emptied and replaced by the UUID of the last Win32_ComputerSystemProduct instance. The
        /// result is that UUID, an empty string when the second query returns nothing, or null when
        /// the UUID is null.
        /// </summary>
        private string GetMachineID()
        {
            ManagementObjectCollection mbsList = null;
            string id = string.Empty;
            ManagementObjectSearcher mbs = new ManagementObjectSearcher("Select ProcessorID From Win32_processor");
            mbsList = mbs.Get();
            foreach (ManagementObject mo in mbsList)
            {
                id = (string)mo["ProcessorID"];
            }
            ManagementObjectCollection mbsList2 = null;
            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
            mbsList2 = query.Get();
            id = string.Empty;
            foreach (ManagementObject queryObj in mbsList2)
            {
                id = queryObj["UUID"] as string;
            }
            return id;
        }

        /// <summary>
        /// Applies the edition to the window. The DSP edition shows the input and output tabs,
        /// hides device discovery and clears the input page; DSPico does the opposite. Other SWtype
        /// values leave the tabs as designed, but the binding notice and version text are still
        /// set.
        /// </summary>
        private void SetFormContent()
        {
            if (kStruct.SWtype == SoftwareType.DSP)
            {
                txtLogo.Text = "Digit DSP";
                this.Title = "Digit DSP";
                txtLogo.FontSize = 40;
                this.txtLogo.FontFamily = new System.Windows.Media.FontFamily("MV Boli");
                bTabDeviceManage = true;
                this.tabDeviceDiscovery.Visibility = Visibility.Collapsed;
                this.tabInput.Visibility = Visibility.Visible;
                this.tabOutput.Visibility = Visibility.Visible;
                stkInputPage.Children.Clear();
            }
            else if (kStruct.SWtype == SoftwareType.DSPICO)
            {
                txtLogo.Text = "Digit DSPico";
                this.Title = "Digit DSPico";
                txtLogo.FontSize = 40;
                this.txtLogo.FontFamily = new System.Windows.Media.FontFamily("MV Boli");
                bTabDeviceManage = false;
                this.tabDeviceDiscovery.Visibility = Visibility.Visible;
                this.tabInput.Visibility = Visibility.Collapsed;
                this.tabOutput.Visibility = Visibility.Collapsed;
            }
            OnPropertyChanged("bTabDeviceManage");
            tbxVersion.Text = "Version " + kStruct.CoreVersion;
        }
     

        /// <summary>
        /// Starts the timers that need a working network: the alive timer drives UpdateDSPAlive,
        /// the response timer the library responses, and the PC timer the multi-PC responses.
        /// </summary>
        private void StartControl()
        {
            UpdateAlive.Start();
            UpdateCtrRes.Start();
            UpdatePCRes.Start();
            wrpVU.Children.Clear();
            ShowCboNetworkInterface();
        }


        /// <summary>
        /// Number of pcColumn rows already built in stkPC.
        /// </summary>
        private int tmpPCcount;
        public byte curTheme;

        /// <summary>
        /// Shows the master/slave letter only when more than one PC is known. Rows are appended
        /// when the count grows and are never removed. Each row then refreshes with its zero-based
        /// index and one-based number; with 3 PCs that is UpdateData(0,1), (1,2) and (2,3).
        /// </summary>
        private void UpdatePCtable()
        {
            if (ConnPC.PCCount > 1)
            {
                grdPCstatus.Visibility = Visibility.Visible;
                if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER)
                {
                    txtPCstatus.Text = "M";
                }
                else
                {
                    txtPCstatus.Text = "S";
                }
            }

            if (tmpPCcount < ConnPC.PCCount)
            {
                int tmpVal = tmpPCcount;
                tmpPCcount = ConnPC.PCCount;
                Array.Resize(ref ctrPCdata, tmpPCcount);
                for (int n = tmpVal; n < tmpPCcount; n++)
                {
                    ctrPCdata[n] = new pcColumn();

                    stkPC.Children.Add(ctrPCdata[n]);
                }
            }
            for (int n = 0; n < tmpPCcount; n++)
            {
                ctrPCdata[n].UpdateData(n, n + 1);
            }
        }
        /// <summary>
        /// Shutdown order: the library is closed, open editors get the CLOSE command, and the
        /// selected tab is stored as LastTab. Then the config is saved, the group auto-save is
        /// written when allowed, and the preset box is closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {

            CloseDLLlib();
            CloseFrm();
            int tabIndex = tabWorkSpaces.SelectedIndex;
            kStruct.pgmConfig.LastTab = (byte)tabIndex;
            mwBundle.SaveConfig();
            SaveGroupDataFile();
            if (PresetBox != null)
            {
                PresetBox.Close();
            }

        }

        #endregion Start up

        #region <<<<< Closing >>>>>
        /// <summary>
        /// Sends MODULE_TYPE.CLOSE to every open PicoRack, BlueArt, group PicoRack and audio
        /// interface editor. SAM windows are not in these lists.
        /// </summary>
        private void CloseFrm()
        {
            for (int n = 0; n < frmPicoRackEdit.Length; n++)
            {
                if (frmPicoRackEdit[n] != null)
                {
                    frmPicoRackEdit[n].cmdUpdate(MODULE_TYPE.CLOSE);
                }
            }
            for (int n = 0; n < frmBlueArtEdit.Length; n++)
            {
                if (frmBlueArtEdit[n] != null)
                {
                    frmBlueArtEdit[n].cmdUpdate(MODULE_TYPE.CLOSE);
                }
            }
            for (int n = 0; n < frmPicoRackGroupEdit.Length; n++)
            {
                if (frmPicoRackGroupEdit[n] != null)
                {
                    frmPicoRackGroupEdit[n].cmdUpdate(MODULE_TYPE.CLOSE);
                }
            }
            for (int n = 0; n < frmAudioInterfaceEdit.Length; n++)
            {
                if (frmAudioInterfaceEdit[n] != null)
                {
                    frmAudioInterfaceEdit[n].cmdUpdate(MODULE_TYPE.CLOSE);
                }
            }
        }

        /// <summary>
        /// Works only in block view: closes every open input EQ window and returns the output panel
        /// to BLOCKview. EditGroupParameter calls it before switching MainModData, while the header
        /// still describes the block those windows belong to.
        /// </summary>
        private void CloseSubFrm()
        {
            if (MainModData.IOside != SyvoRio.lib.kStruct.IOside.BLOCK)
                return;
            for (int n = 0; n < inputEQfrm.Length; n++)
            {
                if (inputEQfrm[n] != null)
                {
                    inputEQfrm[n].Close();
                }
            }
            panelOutput.UpdateBlockModule(MODULE_TYPE.BLOCKview);
        }

        #endregion Closeing

        #region Binding

        public bool bTabRounting { get; set; }

        public bool bTabDeviceManage { get; set; }


        #endregion Binding
        #region <<<<< Set Language >>>>>
        /// <summary>
        /// Reloads the theme and language dictionaries for the OEM and pgmConfig.Lang; changLANG
        /// calls it after changing Lang.
        /// </summary>
        private void SetLang()
        {
            ThemeControl.CurrentTheme = (App.Current as App).ChangeTheme(kStruct.OEMid, kStruct.pgmConfig.Lang);
        }
        #endregion


        #region <<<<< Update UI >>>>>

        /// <summary>
        /// Last ProcBar state written to txtStatus, so the text is set only when the state changes.
        /// </summary>
        private ProcessState tmpStatus;
        /// <summary>
        /// Gate for popup_tick; the popup EQ is updated on VU ticks only while it is true.
        /// </summary>
        private bool ShowPopup;

        #region DSP alive
        /// <summary>
        /// LED state string for the bindings. UpdateHeartBeat only assigns it. UpdateVUdata raises
        /// the change when it differs from tmpLedState, so the LED redraws on the next VU tick, on
        /// the UI thread.
        /// </summary>
        public string ledStatusUid { get; set; }
        /// <summary>
        /// Heartbeat from the library: 0 means no heartbeat, and any other value means online,
        /// split by kStruct.OnlineRDY into "online" and "online_nonserv".
        /// </summary>
        private void UpdateHeartBeat(byte Lstate)
        {


            switch (Lstate)
            {
                case 0:
                    ledStatusUid = "off";
                    break;
                default:
                    if (kStruct.OnlineRDY)
                    {
                        ledStatusUid = "online";
                    }
                    else
                    {
                        ledStatusUid = "online_nonserv";
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs every second once StartControl starts it. The Dnet tab appears as soon as
        /// Dnet.DAPdeviceCount is positive and is not hidden again here.
        /// </summary>
        private void updateAlive_Tick(object sender, EventArgs e)
        {

            UpdateAliveFrm();
            if (tabDnet.Visibility != Visibility.Visible)
            {
                if (Dnet.DAPdeviceCount > 0)
                {
                    tabDnet.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Heartbeat bookkeeping. Device tiles refresh only while online and while no UDP task is
        /// busy; the PC table also needs the Setting tab. The feedback counter then drives
        /// FeedBackEnable. A FeedBackLAG above 5 is reset and, with no response pending in block
        /// view, triggers an ATT/PAN refresh.
        /// </summary>
        private void UpdateAliveFrm()
        {
            if (!DSPdata.DSPtask.UDPbusy && kStruct.pcMode == DEV_MODE.ONLINE)
            {
                UpdateDSPAlive();
                if (tabSetting.IsSelected && kStruct.ProcBar.State == ProcessState.Completed && ConnPC.PCRes == PC_Responce.NONE && ConnPC.PCCount >= 1)
                {
                    UpdatePCtable();
                }
            }
            // FeedBackEnableCount rises by one per second. Trace from 0: the ticks at 0, 1 and 2
            // leave feedback off, and at 3 and 4 it is on. At 5, FeedBackResOnce is cleared and
            // the count drops to 3, so from then on feedback stays on and FeedBackResOnce is
            // cleared every two seconds.
            if (ConnDSP.FeedBackEnableCount == 5)
            {
                ConnDSP.FeedBackResOnce = "";
                ConnDSP.FeedBackEnableCount = 3;
            }
            if (ConnDSP.FeedBackEnableCount > 2)
            {
                ConnDSP.FeedBackEnable = true;
            }
            else
            {
                ConnDSP.FeedBackEnable = false;
            }
            ConnDSP.FeedBackEnableCount++;
            // The ATT/PAN refresh happens only when no parameter or control response is queued, so
            // it doesn't redraw while a reply for the same controls is still waiting.
            if (ConnDSP.FeedBackLAG > 5)
            {
                ConnDSP.FeedBackLAG = 0;
                if (ConnDSP.paramRES == Ctr_Responce.NONE && ConnDSP.CtrRES == Ctr_Responce.NONE && MainModData.IOside == SyvoRio.lib.kStruct.IOside.BLOCK)
                {
                    UpdateCtrlCurrentData();
                }
            }
        }

        /// <summary>
        /// Refreshes attenuation/pan on each input section and on the output panel. It indexes
        /// ctrInputSec up to DSPdata.GetInputPort(MainModData), so it relies on loadInputSection
        /// having built at least that many sections.
        /// </summary>
        private void UpdateCtrlCurrentData()
        {
            int nInput = DSPdata.GetInputPort(MainModData);
            for (int n = 0; n < nInput; n++)
            {
                ctrInputSec[n].UpdateModeule(MODULE_TYPE.ATTNAPAN);
            }
            panelOutput.UpdateBlockModule(MODULE_TYPE.ATTNAPAN);
        }

        /// <summary>
        /// Turned on by updateCurrentHeader when a block is opened; UpdateDSPAlive then shows the
        /// feedback lag.
        /// </summary>
        public bool bShowLagTime { get; set; }
        /// <summary>
        /// Per-heartbeat refresh: the lag text, the one-shot DSPtask.StartupSuccess, the Dnet map
        /// when its tab is open, and each device tile once CreateDeviceModule is set.
        /// </summary>
        private void UpdateDSPAlive()
        {

            if (bShowLagTime)
            {
                bPClagTime = ConnDSP.FeedBackLAG.ToString() + " ms";
                OnPropertyChanged("bPClagTime");
            }
            // DLL_StartupSuccess is consumed once, on the first heartbeat after it is set.
            if (DLL_StartupSuccess)
            {
                DLL_StartupSuccess = false;
                DSPdata.DSPtask.StartupSuccess();

            }
            if (tabDnet.IsSelected)
            {
                mapDnet.UpdateBlockData();
            }
            // tmpDevCount equals DevModule's length after UpdateDeviceList, so n stays in range. A
            // device in OTA update mode gets only its status redrawn; the others get a full data
            // refresh.
            if (tmpDevCount > 0 && ConnDSP.CreateDeviceModule)
            {
                for (int n = 0; n < tmpDevCount; n++)
                {
                    if (DSPdata.arrDevice[n].dev_Mode == DEV_MODE.PGMUpdateOTA)
                    {
                        DevModule[n].UpdateStatus();
                    }
                    else
                    {
                        DevModule[n].UpdateData(n);
                    }
                }

            }
        }

        #endregion DSP alive
        public bool bShowDebug { get; set; }
        /// <summary>
        /// VU-rate tick. It keeps txtStatus in step with ProcBar.State even when ClosedStart stops
        /// the rest, then refreshes meters once progress is complete and device tiles exist.
        /// </summary>
        private void updateVU_Tick(object sender, EventArgs e)
        {

            if (kStruct.ProcBar.State != tmpStatus)
            {
                tmpStatus = kStruct.ProcBar.State;
                txtStatus.Text = kStruct.ProcBar.State.ToString();
            }
            if (ClosedStart)
                return;
            if (ProcBar.State == ProcessState.Completed && ConnDSP.CreateDeviceModule)
                UpdateVUdata();

            // popup_tick goes to the thread pool and marshals its UI work back itself.
            if (ShowPopup)
                Task.Run(() => { popup_tick(); });

        }

        /// <summary>
        /// Meter refresh on the UI thread. The LED change is announced first; if the task has VU
        /// disabled, nothing else runs. Otherwise only the visible tab is fed: the VU tab meters,
        /// the discovery tiles (each awaited in turn) or the Dnet map. The first two are skipped
        /// while VUupdate is false, during UpdateDeviceList's rebuild.
        /// </summary>
        private async void UpdateVUdata()
        {
            if (ledStatusUid != tmpLedState)
            {
                tmpLedState = ledStatusUid;
                OnPropertyChanged("ledStatusUid");
            }
            if (!DSPdata.DSPtask.VUenable)
                return;
            // The SAM windows run on this thread and take the levels at the VU rate.
            for (int n = 0; n < frmSamControl.Length; n++)
            {
                frmSamControl[n]?.UPdateVU();
            }
            if (tabVU.IsSelected && VUupdate)
            {
                int num = DeviceMeter.Length;
                for (int n = 0; n < num; n++)
                {
                    DeviceMeter[n].UpdateVU();
                }
            }
            else if (tabDeviceDiscovery.IsSelected && VUupdate)
            {
                for (int n = 0; n < tmpDevCount; n++)
                {
                    await UpdateDevModuleVU(n);
                }
            }
            else if (tabDnet.IsSelected)
            {
                mapDnet.UpdateVU();
            }
        }
        /// <summary>
        /// Runs the tile's UpdateVU on the thread pool and awaits it. Any exception is caught and
        /// dropped, and the result is true either way.
        /// </summary>
        private async Task<bool> UpdateDevModuleVU(int devID)
        {
            try
            {
                await Task.Run(() =>
                {
                    DevModule[devID].UpdateVU(devID);
                });
            }
            catch (Exception)
            {
               
            }
            return true;
        }

        /// <summary>
        /// Waits about 10 s (101 steps of 100 ms) while moving the progress bar to 100, ends the
        /// firmware-update state and shows the restore progress. It then re-sends every backed-up
        /// scene to the updated device, from the highest index down; with PresetNum 3 it sends
        /// BackupParam[3], [2], [1] and [0] as scenes 3 to 0. It blocks the thread that calls it.
        /// </summary>
        private void WattingLoop()
        {
            for (int n = 0; n < 101; n++)
            {
                kStruct.ProcBar.Value = n;
                System.Threading.Thread.Sleep(100);
            }
            ConnDSP.FirmwareUpdate = false;
            ShowFrmPSB("Restoring DSP Parameter");
            ConnDSP.RestoreBackupData = true;
            for (int n = DSPdata.arrDevice[ConnDSP.FirmwareUpdateDEVid].ModelData.PresetNum+1; n > 0; n--)
            {
                ConnDSP.SendSceneDataCue(ConnDSP.SendFirmwareIP, ConnDSP.FirmwareUpdateDEVid, ConnDSP.BackupParam[n-1], (n - 1));
            }
        }

        /// <summary>
        /// Tiles first, then meter rows. The VU timer is started once at least one device exists.
        /// </summary>
        private void UpdateDevice()
        {
            UpdateDeviceList();
            ShowDeviceMeter();
            if (DSPdata.devCount > 0 && !UpdateCtrVU.IsEnabled)
                UpdateCtrVU.Start();
        }

        #endregion Update UI

        #region <<<<< Event >>>>>
        /// <summary>
        /// Raised by the library when PC traffic resumes; leaves the slow 33 ms mode. PCnonres
        /// keeps the value it was given when polling slowed, so unless a real response arrives, the
        /// next quiet tick slows it again.
        /// </summary>
        private void evnPcResWakeup()
        {
            PCresSleep = false;
            UpdatePCRes.Interval = new TimeSpan(0, 0, 0, 0, 1);
        }
        /// <summary>
        /// Stopping and starting the DispatcherTimer restarts its one-second countdown. After
        /// FeedBackEnable is cleared here, the next alive tick, which recomputes it from
        /// FeedBackEnableCount, is a full second away.
        /// </summary>
        public void StopFeedBack()
        {
            UpdateAlive.Stop();
            ConnDSP.FeedBackEnable = false;
            UpdateAlive.Start();
        }
        #endregion Event


        #region <<<<< Response >>>>>
        /// <summary>
        /// Only tone-EQ replies are handled. An open frmPanelEQ takes them directly; otherwise the
        /// reply is stored for the popup panel, which popup_tick shows.
        /// </summary>
        private void DeviceEQres(int devID, SyvoRio.lib.kStruct.IOside side, DataStruct.PeqCmd eqCMD, byte band)
        {
            if (side == SyvoRio.lib.kStruct.IOside.EQ_TONE)
            {
                if(panelEQ!=null)
                {
                    panelEQ.eqRES(devID, side, eqCMD, band);
                }else
                    PopUpPanelEQ(devID, side, eqCMD, band);
            }
        }
        /// <summary>
        /// A control-list reply makes every open editor redraw its ports; BlueArt editors get
        /// RESTART instead.
        /// </summary>
        private void DeviceRES(int devID, kDetail DetailRES, kSTATE stat)
        {
            
            if (DetailRES == kDetail.CONTROLLIST)
            {

                UpdatePicoFrmContent();
            }
        }
        /// <summary>
        /// The target is found by scanning device slots in order, not by devID. The first slot with
        /// a PicoRack editor receives the update if its StartingUP is true, and a BlueArt editor
        /// found first ends the scan with nothing sent.
        /// </summary>
        private void DeviceRESchData(DataStruct.tag_Channel_Data_type typ,int devID,SyvoRio.lib.kStruct.IOside side,int chindex)
        {
            for(int n=0;n< tmpDevCount;n++)
            {
                if(frmPicoRackEdit[n]!=null)
                {
                    if (!frmPicoRackEdit[n].StartingUP)
                        break;
                    frmPicoRackEdit[n].UpdateRES(typ, side, chindex);
                    break;
                }
                else if(frmBlueArtEdit[n]!=null)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// Read-through to ConnDSP.DSP_Param_RES; every use reads the library's current value.
        /// </summary>
        private SyvoRio.lib.kStruct.tag_Param_RES Param_RES
        {
            get { return ConnDSP.DSP_Param_RES; }
        }
        #region Responce Timmer

        /// <summary>
        /// Handles at most one kind of response per tick, in priority order: DSP, control,
        /// parameter, then form. Each handler clears its field once done, so a lower-priority
        /// response waits for a later tick.
        /// </summary>
        private async void UpdateResData_Tick(object sender, EventArgs e)
        {
            tag_Param_RES tmpParamRes;
            if (ConnDSP.DSPres != DSP_Responce.NONE)
            {
                UpdateDSP_Res(ConnDSP.DSP_Param_RES.modData.chindex);
            }
            else if (ConnDSP.CtrRES != Ctr_Responce.NONE)
            {
                UpdateCTR_Res(ConnDSP.DSP_Param_RES.modData.chindex);
            }
            else if (ConnDSP.paramRES != Ctr_Responce.NONE)
            {
                // While a reset's bulk send is under way (BreakResponse), the pending parameter
                // reply is dropped instead of redrawing each band.
                if (BreakResponse)
                {
                    ConnDSP.paramRES = Ctr_Responce.NONE;
                    return;
                }
                // The reply is taken into tmpParamRes together with the queued command.
                // UpdateParam_Status runs on the thread pool and reaches the UI through
                // Dispatcher.Invoke. After the await, the editor for the reply's device gets it (a
                // PicoRack editor before a BlueArt one), then the audio interface and SAM windows.
                tmpParamRes = Param_RES;
                tmpParamRes.cmdRes = ConnDSP.paramRES;
                await Task.Run(() =>
                {
                    UpdateParam_Status(tmpParamRes);
                });
                bool tmpPico = false;
                if (frmPicoRackEdit.Length > Param_RES.modData.DeviceID)
                {
                    if (frmPicoRackEdit[Param_RES.modData.DeviceID] != null)
                    {
                        tmpPico = true;
                        PicoUpdateParam_Res(tmpParamRes);
                    }
                }
                if (!tmpPico)
                {
                    if (frmBlueArtEdit.Length > Param_RES.modData.DeviceID)
                        if (frmBlueArtEdit[Param_RES.modData.DeviceID] != null)
                            BlueArtUpdateParam_Res(tmpParamRes);
                }
                OtherUpdateParam_Res(tmpParamRes);
                ConnDSP.paramRES = Ctr_Responce.NONE;
            }
            else if (ConnDSP.frmRes != Frm_Responce.NONE)
            {
                UpdateFRM_Res(ConnDSP.frmRes_Channel);
            }
      
        }

        /// <summary>
        /// The response is read and cleared before any dialog opens. A new one set by the library
        /// while a message box is up is therefore kept for a later tick rather than wiped.
        /// </summary>
        private void UpdateDSP_Res(int chindex)
        {
            DSP_Responce tmpDSPres = ConnDSP.DSPres;
            ConnDSP.DSPres = DSP_Responce.NONE;

            switch (tmpDSPres)
            {
                case DSP_Responce.SCENE_Load:
                    ShowFrmPSB("Load Scene From Device");
                    break;
                case DSP_Responce.LOAD_SCENE_FILE:
                    ProcBar.Finish();
                    break;
                // Only FirmwareUpdateBackupParam 2 leads on to the restore with the booting
                // progress; any other value shows RestoreFirmwareFail. Either way the value
                // returns to 0.
                case DSP_Responce.REStore_BACKUP:
                    if (ConnDSP.FirmwareUpdateBackupParam == 2)
                    {
                        ConnDSP.FirmwareUpdateBackupParam = 0;
                        ConnDSP.RestoreBackupData = true;
                        ShowFrmPSB("Booting DSP  ............");
                    }
                    else
                    {
                        ShowMessageBox(typeMessage.RestoreFirmwareFail);
                        ConnDSP.FirmwareUpdateBackupParam = 0;
                    }
                    break;
                case DSP_Responce.PasswordOK:
                    ShowMessageBox(typeMessage.PasswordCorrect);
                    break;
                case DSP_Responce.BootModeOK:
                    UpdateFirmwareStart();
                    break;
                case DSP_Responce.BootModeFail:
                    // A failed boot-mode entry asks the user: Yes starts the firmware update
                    // anyway, and any other answer leaves it.
                    if (ShowMessageBox(typeMessage.BootModeFail) == ResultMessage.Yes)
                    {
                        UpdateFirmwareStart();
                    }
                    break;
                case DSP_Responce.INVAILD_Firmware:
                    ShowMessageBox(typeMessage.InvaildFirmware);
                    break;
                case DSP_Responce.FIRMWARE_UPDATE_SUCCESS:
                    ShowMessageBox(typeMessage.UpdateFirmwareSuccess);
                    break;
                case DSP_Responce.FIRMWARE_UPDATE_FALSE:
                    ShowMessageBox(typeMessage.UpdateFirmwareFail);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Control responses, read and cleared first as in UpdateDSP_Res. Device creation rebuilds
        /// tiles and meters, and discovery responses rebuild the tile list. Status and content
        /// responses refresh meter rows, and data responses refresh input ATT/PAN.
        /// </summary>
        private void UpdateCTR_Res(int chindex)
        {
            Ctr_Responce tmpCTRres = ConnDSP.CtrRES;
            ConnDSP.CtrRES = Ctr_Responce.NONE;

            switch (tmpCTRres)
            {
                case Ctr_Responce.DEVICE_CREATED:
                    UpdateDevice();
                    break;
                case Ctr_Responce.NewDevice:
                case Ctr_Responce.DeviceFound_Searchip:
                case Ctr_Responce.REFRESH_NEW_DEVICE:
                    UpdateDeviceList();
                    break;
                case Ctr_Responce.DEVICE_STATUS:
                    ShowDeviceMeter();
                    break;
                case Ctr_Responce.DSP_DATA_SUCCESS:
                    int nInput = DSPdata.GetInputPort(MainModData);
                    int nOutput = DSPdata.GetOutputPort(MainModData);
                    for (int n = 0; n < nInput; n++)
                    {
                        ctrInputSec[n].UpdateModeule(MODULE_TYPE.ATTNAPAN);
                    }
                    break;
                // Both row updates refresh the input section at chindex, the channel taken from
                // DSP_Param_RES.
                case Ctr_Responce.DSP_UPDATE_INPUT_ROW:
                case Ctr_Responce.DSP_UPDATE_OUTPUT_ROW:
                    ctrInputSec[chindex].UpdateModeule(MODULE_TYPE.ATTNAPAN);
                    break;
                case Ctr_Responce.DEVICE_STATUS_CONTENT:
                    UpdateDeviceMeterContent(ConnDSP.devID_return_name);
                    break;
                case Ctr_Responce.DSP_UPDATE_MODEL_ID_SUCCESS:
                    bFileDBversion = kStruct.dspDBheaderFile.ver.ToString() + '.' + kStruct.DeviceModelLIB.Length.ToString();
                    OnPropertyChanged("bFileDBversion");
                    break;
                case Ctr_Responce.BACKUP_FOR_RESTORE:
                    kStruct.ProcBar.Content = "Starting Send Data to DSP";
                    break;
                case Ctr_Responce.UPDATE_Success:
                    System.Windows.Forms.MessageBox.Show("DSP Responce   UPDATE Success !!!!!!!", "Update DSP Firmware");
                    break;
                // A failed program update is announced to every open PicoRack editor.
                case Ctr_Responce.DSP_PGMupdateFail:
                    for (int n = 0; n < frmPicoRackEdit.Length; n++)
                    {
                        if (frmPicoRackEdit[n] != null)
                        {
                            frmPicoRackEdit[n].cmdUpdate(MODULE_TYPE.FIRMWAREpgmUPDATE);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Form-level responses, again read and cleared before acting. LoadingCounter and
        /// LoadPgmData set U_GROUP so that the group and device lists are redrawn, and the
        /// auto-save written, on the UI thread.
        /// </summary>
        private void UpdateFRM_Res(int chindex)
        {
            Frm_Responce tmpFRMres = ConnDSP.frmRes;
            ConnDSP.frmRes = Frm_Responce.NONE;
            switch (tmpFRMres)
            {
                case Frm_Responce.U_DEVICE:
                    UpdateDevice();
                    break;
                case Frm_Responce.CURRENT_DATA:
                    if (MainModData.IOside == IOside.BLOCK)
                    {
                        int nInput = DSPdata.GetInputPort(MainModData);
                        int nOutput = DSPdata.GetOutputPort(MainModData);
                        for (int n = 0; n < nInput; n++)
                        {
                            ctrInputSec[n].UpdateModeule(MODULE_TYPE.ATTNAPAN);
                            if (inputEQfrm[n] != null)
                            {
                                inputEQfrm[n].UpdateEQ();
                            }
                        }
                    }
                    break;
                case Frm_Responce.U_GROUP:
                    ShowGroup();
                    UpdateDeviceList();
                    SaveGroupDataFile();
                    break;
                case Frm_Responce.U_device_all:
                case Frm_Responce.UPDATE_FRM_METER:
                    UpdateDeviceMeterStatus();
                    break;
                case Frm_Responce.UPDATE_USER_DATA:
                case Frm_Responce.User_Login:
                    ShowUserLogon();
                    break;
                case Frm_Responce.User_Logout:
                    ShowUserLogon();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from UpdateResData_Tick, so anything that touches controls
        /// goes through Dispatcher.Invoke, either here or in the meter helpers it calls.
        /// </summary>
        private void UpdateParam_Status(tag_Param_RES ParamRES)
        {
            int n;
            Ctr_Responce tmpRes = ParamRES.cmdRes;
            switch (tmpRes)
            {
                case Ctr_Responce.GROUP_DEVICE_ENABLE:
                    for(n=0;n< DSPdata.devCount;n++)
                    {
                        if (n < DevModule.Length)
                        {
                            // Invoke is synchronous, so the lambda reads n before the loop moves
                            // on.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                DevModule[n].UpdateData();
                            }));
                        }
                    }
                    UpdateDeviceMeterStatus();
                    break;
                case Ctr_Responce.CH_NAME:
                case Ctr_Responce.DEVICE_NAME:
                case Ctr_Responce.METER_STATUS:
                case Ctr_Responce.INPUT_MUTE:
                case Ctr_Responce.OUTPUT_MUTE:
                    UpdateDeviceMeterStatus(Param_RES.modData.DeviceID);
                    break;
                case Ctr_Responce.CH_NAME_OUT:
                case Ctr_Responce.DEVICE_NAME_OUT:
                    UpdateDeviceMeterContent(MainModData.DeviceID);
                    break;
                case Ctr_Responce.UPDATE_PANELEQ:
                    UpdateDeviceMeterContent();
                    break;
                case Ctr_Responce.RESPONCE_PANELEQ:
                    if (panelEQ != null)
                    {
                        panelEQ.ResponseUpdateEQ();
                    } 
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the reply to a side and a module. NONE means the reply has no editor section, and
        /// nothing is sent. The call goes through this window's dispatcher.
        /// </summary>
        private void BlueArtUpdateParam_Res(tag_Param_RES ParamRES)
        {
            SyvoRio.lib.kStruct.IOside tmpSide = kStruct.IOsideModuleConverter(ParamRES.cmdRes);
            MODULE_TYPE tmpModule = kStruct.ModuleTypeConverter(ParamRES.cmdRes);
            if (tmpModule != MODULE_TYPE.NONE)
            {
                Dispatcher.Invoke(new Action(() =>
                frmBlueArtEdit[ParamRES.modData.DeviceID].cmdUpdate(tmpModule, tmpSide)));
            }

            
        }
        /// <summary>
        /// The audio interface and SAM windows take a reply as the PicoRack window does.
        /// </summary>
        private void OtherUpdateParam_Res(tag_Param_RES ParamRES)
        {
            int id = ParamRES.modData.DeviceID;
            MODULE_TYPE tmpModule = kStruct.ModuleTypeConverter(ParamRES.cmdRes);
            if (tmpModule == MODULE_TYPE.NONE)
                return;
            if (frmAudioInterfaceEdit.Length > id && frmAudioInterfaceEdit[id] != null)
                frmAudioInterfaceEdit[id].cmdUpdate(tmpModule, kStruct.IOsideModuleConverter(ParamRES.cmdRes));
            if (frmSamControl.Length > id && frmSamControl[id] != null)
                frmSamControl[id].UpdateFrm(tmpModule);
        }
        /// <summary>
        /// Called from UpdateResData_Tick on the UI thread after its await, once it has found an
        /// open PicoRack editor for the reply's device.
        /// </summary>
        private void PicoUpdateParam_Res(tag_Param_RES ParamRES)
        {
            SyvoRio.lib.kStruct.IOside tmpSide = kStruct.IOsideModuleConverter(ParamRES.cmdRes);
            MODULE_TYPE tmpModule = kStruct.ModuleTypeConverter(ParamRES.cmdRes);
            if (tmpModule != MODULE_TYPE.NONE)
            {
                frmPicoRackEdit[ParamRES.modData.DeviceID].cmdUpdate(tmpModule, tmpSide);
            }
        }

        /// <summary>
        /// Multi-PC responses. Quiet ticks are counted in PCnonres; after more than sleepTimmer
        /// (300) of them the timer slows to 33 ms and PCnonres jumps to 600 so it stays slow. Any
        /// response resets the count to 0 but keeps the interval; only evnPcResWakeup brings back 1
        /// ms.
        /// </summary>
        private void UpdatePCRes_TICK(object sender, EventArgs e)
        {
            PC_Responce tmpPCres = ConnPC.PCRes;
            if (tmpPCres == PC_Responce.NONE)
            {
                if (PCnonres > sleepTimmer)
                {
                    if (!PCresSleep)
                    {
                        PCresSleep = true;
                        UpdatePCRes.Interval = new TimeSpan(0, 0, 0, 0, 33);
                        PCnonres = sleepTimmer + sleepTimmer;
                    }
                }
                else
                {
                    PCnonres++;
                }
            }
            else
            {
                // The response is cleared before the switch acts on the local copy, so a case may
                // queue a new one, as GROUP_DELETED does.
                PCnonres = 0;

                ConnPC.PCRes = PC_Responce.NONE;
            }
            switch (tmpPCres)
            {
                case PC_Responce.DEVICEcount:
                    UpdatePCtable();
                    break;
                case PC_Responce.RECIVE_SCENE_COMPLETE:
                    ShowFrmPSB("Recive Scene From " + ConnPC.PCdata[ConnPC.tmpPCid].Name);
                    break;
                case PC_Responce.GROUP_DISPLAY:
                case PC_Responce.LOAD_GROUP_SUCCESS:
                case PC_Responce.SEND_GROUP_DATA:
                    ShowGroup();
                    UpdateDeviceList();
                    break;
                case PC_Responce.GROUP_LINK_DSP:
                    UpdateDeviceList();
                    ShowDeviceMeter();
                    break;
                case PC_Responce.DSP_DISPLAY:
                case PC_Responce.UPDATE_DEVICE_STATUS:
                    UpdateDeviceList();
                    ShowDeviceMeter();
                    UpdateDeviceMeterContent();
                    break;
                case PC_Responce.ADD_PC_DATA:
                case PC_Responce.PC_GRID_UPDATE_DATA:
                case PC_Responce.UPDATE_PC_DATA:
                    UpdatePCtable();
                    break;
                // Group deletion re-checks the device groups, then queues SEND_GROUP_DATA. The
                // next tick handles that like a group display: ShowGroup and UpdateDeviceList.
                case PC_Responce.GROUP_DELETED:
                    ManageGroup.CheckDSPgroup(false);
                    ConnPC.PCRes = PC_Responce.SEND_GROUP_DATA;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Raised by the library for one device. The row refresh is queued on the UI dispatcher
        /// without waiting.
        /// </summary>
        private void DSPstatus(string DSPip, int id)
        {
            UpdateStatusDEVid = id;
            Dispatcher.BeginInvoke(new Action(() => UpdateDeviceMeterStatus(id)));
        }

        #endregion
        #endregion Response
        #region <<<<<<<<<CMD>>>>>>>>>>>



        /// <summary>
        /// PC polling idle state: PCresSleep marks slow mode, PCnonres counts quiet ticks, and
        /// sleepTimmer is the quiet-tick threshold.
        /// </summary>
        bool PCresSleep = false;
        int PCnonres = 0;
        private int sleepTimmer = 300;
        private int UpdateStatusDEVid;

        /// <summary>
        /// True only while a reset sends all EQ or GEQ bands; UpdateResData_Tick drops any
        /// parameter reply it sees while the flag is set.
        /// </summary>
        private bool BreakResponse = false;
        /// <summary>
        /// Group rows. Index 0 stays empty, because the group loops in ShowGroupRow start at 1.
        /// </summary>
        DSP.Controls.DeviceGroup.GroupColumn[] ctrGroupCol = new DSP.Controls.DeviceGroup.GroupColumn[0];
        /// <summary>
        /// Device tiles built so far. UpdateDeviceList grows it to DSPdata.devCount, and the
        /// broadcast search resets it to 0.
        /// </summary>
        int tmpDevCount = 0;
        /// <summary>
        /// Meter rows built so far, grown by ShowDeviceMeter.
        /// </summary>
        int tmpStatusTabDevCount = 0;
        #endregion CMD

        #region Popup EQ

        bool cboPresetRES = false;

        /// <summary>
        /// Popup panel EQ, created once by CreatePopupEQ the first time a device with a panel EQ
        /// appears.
        /// </summary>
        DSP.Controls.EQ.ctrPanelEQ PanelEQpop;

        bool PanelEQadded = false;

        /// <summary>
        /// The open panel-EQ dialog, or null. DeviceEQres sends tone-EQ replies here while it is
        /// open.
        /// </summary>
        private frmPanelEQ panelEQ;

        #endregion
        /// <summary>
        /// Common handler for the tool commands raised by tiles, editors and dialogs. It is
        /// attached to editors that live on their own threads. A C# event handler runs on the
        /// raising thread, so when such an editor raises it from its thread, the dialogs and file
        /// pickers below open on that thread.
        /// </summary>
        private void CMDtools(kStruct.tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            // Copy only stores the module's parameters in ManageDSP; nothing is sent, whatever the
            // module.
            if (cmd == kCOMMAND.TOOL_COPY)
            {
                ManageDSP.CopyParam(hdr, mod);

                switch (mod)
                {
                    case MODULE_TYPE.EQ_PARA:
                        break;
                    case MODULE_TYPE.XOVER:
                        break;
                    case MODULE_TYPE.XOVER_HP:
                        break;
                    case MODULE_TYPE.LIRMIT:
                        break;
                    case MODULE_TYPE.GATEcomp:
                        break;
                    default:
                        break;
                }
            }
            else if (cmd == kCOMMAND.TOOL_PASTE)
            {
                // EQ paste stores the copied bands, then sends the whole EQ with the progress bar
                // up.
                if (mod == MODULE_TYPE.EQ_PARA)
                {
                    StatusBarShow("Paste EQ", "Save EQ data to DSP");
                    ManageDSP.PasteParam(hdr, MODULE_TYPE.EQ_PARA);
                    ManageDSP.SEND_EQ_ALL(hdr);
                }
                else  if (mod == MODULE_TYPE.LPF)
                {
                    // Crossover paste (XoverFilter raises HPF or LPF) sends type, frequency and
                    // bypass in that order, with ResWaitLoop between the sends.
                    ManageDSP.PasteParam(hdr, mod);
                    ManageDSP.OUTPUT_XOVER(hdr, EQ_CMD.LP_TYPE);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.OUTPUT_XOVER(hdr, EQ_CMD.LP_FREQ);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.OUTPUT_XOVER(hdr, EQ_CMD.LP_BYPASS);
                }
                else  if (mod == MODULE_TYPE.HPF)
                {
                    ManageDSP.PasteParam(hdr, mod);
                    ManageDSP.OUTPUT_XOVER(hdr, EQ_CMD.HP_TYPE);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.OUTPUT_XOVER(hdr, EQ_CMD.HP_FREQ);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.OUTPUT_XOVER(hdr, EQ_CMD.HP_BYPASS);
                }
                else
                switch (mod)
                {
                    case MODULE_TYPE.LIRMIT:
                        break;
                    case MODULE_TYPE.GATEcomp:
                        break;
                    case MODULE_TYPE.GEQ_PARA:
                        ManageDSP.PasteParam(hdr, mod);
                        ManageDSP.TAG_GEQ_SEND(hdr);
                        break;
                    default:
                        break;
                }
            }
            else if (cmd == kCOMMAND.TOOL_SAVE)
            {
                // Save and load: EQ uses a raw EQ file, presetfile and DeviceSelect a whole-device
                // file, and CHMixSEL a channel file. Other modules do nothing.
                if (mod == MODULE_TYPE.EQ_PARA)
                {
                    SaveEQFile(hdr);
                }
                else
                {
                    switch (mod)
                    {
                        case MODULE_TYPE.XOVER:
                            break;
                        case MODULE_TYPE.XOVER_HP:
                            break;
                        case MODULE_TYPE.LIRMIT:
                            break;
                        case MODULE_TYPE.GATEcomp:
                            break;
                        case MODULE_TYPE.presetfile:
                        case MODULE_TYPE.DeviceSelect:
                            SaveDSPfile(hdr);
                            break;
                        case MODULE_TYPE.CHMixSEL:
                            SaveChannelFile(hdr);
                            break;
                        default:
                            break;
                    }

                }
            }
            else if (cmd == kCOMMAND.TOOL_LOAD)
            {
                if (mod == MODULE_TYPE.EQ_PARA)
                {
                    LoadEQFile(hdr);
                    ManageDSP.SEND_EQ_ALL(hdr);
                }
                else
                {
                    switch (mod)
                    {
                        case MODULE_TYPE.XOVER:
                            break;
                        case MODULE_TYPE.XOVER_HP:
                            break;
                        case MODULE_TYPE.LIRMIT:
                            break;
                        case MODULE_TYPE.GATEcomp:
                            break;
                        case MODULE_TYPE.presetfile:
                        case MODULE_TYPE.DeviceSelect:
                            LoadDSPfile(hdr);
                            break;
                        case MODULE_TYPE.CHMixSEL:
                            LoadChannelFile(hdr);
                            break;
                        default:
                            break;
                    }

                }
            }
            else if (cmd == kCOMMAND.TOOL_RESET)
            {
                // Reset rebuilds the defaults, then sends every band with BreakResponse set.
                // Parameter replies the response timer sees meanwhile are dropped instead of being
                // redrawn one by one.
                if (mod == MODULE_TYPE.EQ_PARA)
                {
                    ResetEQ(hdr);
                    BreakResponse = true;
                    ManageDSP.SEND_EQ_ALL(hdr);
                    BreakResponse = false;
                }
                else if (mod == MODULE_TYPE.GEQ_PARA)
                {
                    ResetGEQ(hdr);
                    BreakResponse = true;
                    ManageDSP.SEND_GEQ_ALL(hdr);
                    BreakResponse = false;
                }
                else
                {
                    switch (mod)
                    {
                        case MODULE_TYPE.XOVER:
                            break;
                        case MODULE_TYPE.XOVER_HP:
                            break;
                        case MODULE_TYPE.LIRMIT:
                            break;
                        case MODULE_TYPE.GATEcomp:
                            break;
                        default:
                            break;
                    }
                }
            }else if(cmd==kCOMMAND.TOOL_PLAY)
            {
                StatusBarShow(100);
            }else if(cmd==kCOMMAND.TOOL_REQuest)
            {
                // Device settings and the preset manager open only for a plain device (GroupID 0);
                // grouped headers are ignored.
                if(mod==MODULE_TYPE.DeviceTYPE)
                {
                    if(hdr.GroupID==0)
                    {
                        NewSettingDevice(hdr.DeviceID);
                    }
                }else if(mod==MODULE_TYPE.DeviceBundle)
                {
                    if (hdr.GroupID == 0)
                    {
                        NewPresetDevice(hdr);
                    }
                }
                else if(mod == MODULE_TYPE.INPUT_ROW)
                {
                    StatusBarShow("Loading Port Data","Loading Port Data", 20);
                }
                else if (mod == MODULE_TYPE.OUTPUT_ROW)
                {
                    StatusBarShow("Loading Routing Data", "Loading Routing Data",40);
                }
            }else if(cmd==kCOMMAND.TOOL_LOAD_DEVICE)
            {
                if (mod == MODULE_TYPE.DeviceSelect)
                {
                    ConnDSP.LoadScene(hdr.DeviceID);
                }
            }else if(cmd==kCOMMAND.REFRESH_FIR)
            {
                // For a group (GroupID above 0), the group auto-save is written as well.
                if (mod == MODULE_TYPE.FIR_OUT)
                {
                    StatusBarShow("Sending FIR Data", "Sending FIR Data");
                    if (hdr.GroupID > 0)
                    {
                        SaveGroupDataFile();
                    }
                }
            }else if(cmd == kCOMMAND.TOOL_CLOSE)
            {
                mwBundle.SaveConfig();
            }else if (cmd == kCOMMAND.MADI_MASTER )
            {
                if(mod== MODULE_TYPE.MADI)
                {
                    SaveGroupDataFile();
                }
            }
        }


        /// <summary>
        /// Resets every band to flat defaults: Q 300, gain 0, type 0, bypass 1. Frequencies come
        /// from DefaultEQfreq when there are more than 4 bands and from DefaultEQfreq4 otherwise.
        /// The bands are edited on tmpData and handed back through eqData at the end; CMDtools then
        /// sends them.
        /// </summary>
        private void ResetEQ(tag_module_header hdr)
        {
            EQ_Master_DATA tmpMaster = new EQ_Master_DATA(hdr);
            SyvoRio.lib.DataStruct.tag_eq tmpData = tmpMaster.eqData;
            int state = 100;
            // Progress tab count by band count: 2→11, 4→21, 7→36, 8→41, and any other count 100.
            if (tmpMaster.eqBandNum == 2)
            {
                state = 11;
            }
            else if (tmpMaster.eqBandNum == 4)
            {
                state = 21;
            }
            else if (tmpMaster.eqBandNum == 7)
            {
                state = 36;
            }
            else if (tmpMaster.eqBandNum == 8)
            {
                state = 41;
            }
            StatusBarShow("Reset EQ", "Resetting EQ Parameter", state);
            for (int n = 0; n < tmpMaster.eqBandNum; n++)
            {
                tmpData.eqSection[n].q = 300;
                if (tmpMaster.eqBandNum > 4)
                {
                    tmpData.eqSection[n].freq = (ushort)kStruct.DefaultEQfreq[n];
                }
                else
                {
                    tmpData.eqSection[n].freq = (ushort)kStruct.DefaultEQfreq4[n];
                }
                tmpData.eqSection[n].gain = 0;
                tmpData.eqSection[n].type = 0;
                tmpData.eqSection[n].bypass = 1;
            }
            tmpMaster.eqData = tmpData;
        }


        private void ResetGEQ(tag_module_header hdr)
        {
            GEQ_Master_DATA tmpMaster = new GEQ_Master_DATA(hdr);

            GEQ_Section_DATA[] tmpGEQsec = new GEQ_Section_DATA[tmpMaster.GEQbandNum];
            // Progress tabs: 124 for a 31-band GEQ, 79 otherwise.
            int state = 79;
            if (tmpMaster.GEQbandNum == 31)
            {
                state = 124;
            }
            StatusBarShow("Reset GEQ", "Resetting GEQ Parameter", state);
            ushort tmpQ31 = 431;
            ushort tmpQ15 = 214;
            for (int n = 0; n < tmpMaster.GEQbandNum; n++)
            {
                tmpGEQsec[n] = new GEQ_Section_DATA(hdr, n);
                // More than 15 bands uses the 31-band frequency table with Q 431; otherwise the
                // 15-band table with Q 214 is used. Gain and type go to 0, and CMDtools sends the
                // result with SEND_GEQ_ALL.
                if (tmpMaster.GEQbandNum > 15)
                {
                    tmpGEQsec[n].freq = EQconstaint.DefaultGEQfreq31[n];
                    tmpGEQsec[n].q = tmpQ31;
                }
                else
                {
                    tmpGEQsec[n].freq = EQconstaint.DefaultGEQfreq15[n];
                    tmpGEQsec[n].q = tmpQ15;
                }
                tmpGEQsec[n].gain = 0;
                tmpGEQsec[n].EQtype = 0;
            }
        }
        /// <summary>
        /// Loads a raw tag_eq from a file into a channel's EQ; a cancelled dialog returns with
        /// nothing changed. For an ungrouped target the current bypass is kept and everything else
        /// comes from the file. Input and output EQs are stored for the channel and its linked
        /// channels, and CMDtools sends them afterwards.
        /// </summary>
        private void LoadEQFile(tag_module_header hdr)
        {
            int DeviceID = hdr.DeviceID;
            int chindex = hdr.chindex;
            int mGroupID = hdr.GroupID;
            IOside side = hdr.IOside;

            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.Filter = kStruct.EQfileFilter;
            string nfile;
            //returns value 
            if (opf.ShowDialog() == true)
            {
                nfile = opf.FileName;
            }
            else
            {
                return;
            }
            StatusBarShow("Load EQ File", "Send EQ data to DSP");

            byte tmpByp = 0;
            // For a group target tmpByp stays 0, so the loaded EQ is stored with bypass 0. The EQH
            // sides read channel 0's bypass.
            if (mGroupID <= 0)
            {
                if (side == SyvoRio.lib.kStruct.IOside.INPUT)
                {
                    tmpByp = DSPdata.arrDevice[DeviceID].InputData[chindex].EQ.bypass;
                }
                else if (side == SyvoRio.lib.kStruct.IOside.OUTPUT)
                {
                    tmpByp = DSPdata.arrDevice[DeviceID].OutputData[chindex].EQ.bypass;
                }
                else if (side == SyvoRio.lib.kStruct.IOside.OUTPUTEQH)
                {
                    tmpByp = DSPdata.arrDevice[DeviceID].OutputData[0].EQH.bypass;
                }
                else if (side == SyvoRio.lib.kStruct.IOside.INPUTEQH)
                {
                    tmpByp = DSPdata.arrDevice[DeviceID].InputData[0].EQH.bypass;
                }
            }

            // The whole file is read and parsed from offset 0; ReadAllBytes replaces the buffer
            // allocated here.
            byte[] b = new byte[Marshal.SizeOf(typeof(DataStruct.tag_eq))];

            b = System.IO.File.ReadAllBytes(nfile);
            DataStruct.tag_eq tmpData = (SyvoRio.lib.DataStruct.tag_eq)TConvert.BytesToStuct(b, 0, typeof(DataStruct.tag_eq));
            tmpData.bypass = tmpByp;
            if (mGroupID > 0)
            {
                if (side == SyvoRio.lib.kStruct.IOside.INPUT)
                {
                    // GetChannelLink lists the channels linked to this one, and each gets the same
                    // EQ, bypass included.
                    int[] tmpCHlink = ManageDSP.GetChannelLink(hdr);
                    ManageGroup.arrGroupDevice[mGroupID].InputData[chindex].EQ = tmpData;
                    if (tmpCHlink.Length > 0)
                    {
                        for (int n = 0; n < tmpCHlink.Length; n++)
                        {
                            ManageGroup.arrGroupDevice[mGroupID].InputData[tmpCHlink[n]].EQ = tmpData;
                        }
                    }
                }
                else if (side == SyvoRio.lib.kStruct.IOside.OUTPUT)
                {
                    int[] tmpCHlink = ManageDSP.GetChannelLink(hdr);
                    ManageGroup.arrGroupDevice[mGroupID].OutputData[chindex].EQ = tmpData;
                    if (tmpCHlink.Length > 0)
                    {
                        for (int n = 0; n < tmpCHlink.Length; n++)
                        {
                            ManageGroup.arrGroupDevice[mGroupID].OutputData[tmpCHlink[n]].EQ = tmpData;
                        }
                    }
                }
            }
            else
            {
                if (side == SyvoRio.lib.kStruct.IOside.INPUT)
                {
                    int[] tmpCHlink = ManageDSP.GetChannelLink(hdr);
                    DSPdata.arrDevice[DeviceID].InputData[chindex].EQ = tmpData;
                    if (tmpCHlink.Length > 0)
                    {
                        for (int n = 0; n < tmpCHlink.Length; n++)
                        {
                            DSPdata.arrDevice[DeviceID].InputData[tmpCHlink[n]].EQ = tmpData;
                        }
                    }
                }
                else if (side == SyvoRio.lib.kStruct.IOside.OUTPUT)
                {
                    int[] tmpCHlink = ManageDSP.GetChannelLink(hdr);
                    DSPdata.arrDevice[DeviceID].OutputData[chindex].EQ = tmpData;
                    if (tmpCHlink.Length > 0)
                    {
                        for (int n = 0; n < tmpCHlink.Length; n++)
                        {
                            DSPdata.arrDevice[DeviceID].OutputData[tmpCHlink[n]].EQ = tmpData;
                        }
                    }
                }
                else if (side == SyvoRio.lib.kStruct.IOside.OUTPUTEQH)
                {
                    // The EQH sides are sent straight to the device here rather than stored. A
                    // group header with an EQH side falls through both group branches, and nothing
                    // is written.
                    ManageDSP.SEND_EQH(DeviceID,tmpData,false);
                }
                else if (side == SyvoRio.lib.kStruct.IOside.INPUTEQH)
                {
                    ManageDSP.SEND_EQHin(DeviceID,tmpData,true);
                }
               
            }
        }
        
        /// <summary>
        /// Writes the channel's EQ as raw struct bytes, the layout LoadEQFile parses. Input and
        /// output take the group's copy when GroupID is above 0, EQH always comes from the device's
        /// channel 0, and any other side writes a default tag_eq.
        /// </summary>
        private void SaveEQFile(tag_module_header hdr)
        {
            int DeviceID = hdr.DeviceID;
            int chindex = hdr.chindex;
            IOside side = hdr.IOside;

            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            opf.Filter = kStruct.EQfileFilter;
            string nfile;
            //returns value 
            if (opf.ShowDialog() == true)
            {
                nfile = opf.FileName;
            }
            else
            {
                return;
            }

            DataStruct.tag_eq tmpData = new DataStruct.tag_eq();
            if (side == SyvoRio.lib.kStruct.IOside.INPUT)
            {
                tmpData = hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].InputData[chindex].EQ : DSPdata.arrDevice[DeviceID].InputData[chindex].EQ;

            }
            else if (side == SyvoRio.lib.kStruct.IOside.OUTPUT)
            {
                tmpData = hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chindex].EQ : DSPdata.arrDevice[DeviceID].OutputData[chindex].EQ;

            }
            else if (side == SyvoRio.lib.kStruct.IOside.OUTPUTEQH)
            {
                tmpData = DSPdata.arrDevice[DeviceID].OutputData[0].EQH;

            }
            else if (side == SyvoRio.lib.kStruct.IOside.INPUTEQH)
            {
                tmpData = DSPdata.arrDevice[DeviceID].InputData[0].EQH;

            }

            // StructToBytes produces the buffer that is written; the sized allocation is replaced.
            byte[] b = new byte[Marshal.SizeOf(tmpData)];
            b = TConvert.StructToBytes(tmpData);
            System.IO.File.WriteAllBytes(nfile, b);
        }

        /// <summary>
        /// Loads a whole-device file into the device. Progress runs with 220 tabs while
        /// setDeviceData is awaited. INVAILD_DATA shows the failure message. VAILD_DATA reloads the
        /// scene, refreshes the editor open for that device type and shows success. Any other
        /// result shows nothing, and the bar is finished in every case.
        /// </summary>
        private async void LoadDSPfile(tag_module_header hdr)
        {
            string nfile;
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.Filter = kStruct.DSPfileFilter;
            //returns value 
            if (opf.ShowDialog() == true)
            {
                nfile = opf.FileName;
            }
            else
            {
                return;
            }
            StatusBarShow("Save Data to DSP ...........","",220);
            byte[] tmpByte= System.IO.File.ReadAllBytes(nfile);

            
            kSTATE tmpErr = await DSPdata.setDeviceData(hdr, tmpByte);
            if (tmpErr == kSTATE.INVAILD_DATA)
            {
                ShowMessageBox(typeMessage.LoadPresetFail);
            }
            else if(tmpErr== kSTATE.VAILD_DATA)
            {
                ConnDSP.LoadScene(hdr.DeviceID);
                // Editor refresh by device type. SAM and BlueArt windows also get SceneLoaded
                // raised by one.
                switch (DSPdata.arrDevice[hdr.DeviceID].ModelData.DeviceTYPE)
                {
                    case Device_TYPE.PICORACK_CAP:
                    case Device_TYPE.PICORACK_MIC:
                    case Device_TYPE.PICORACK_HDMI:
                    case Device_TYPE.PICORACK_NOIT:
                        if (frmPicoRackEdit[hdr.DeviceID] != null)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                frmPicoRackEdit[hdr.DeviceID].cmdUpdate(MODULE_TYPE.NewSceneUpdateMatrix);
                            }));
                            ProcBar.Finish();
                        }
                        break;
                    case Device_TYPE.PICORACK_AMPRACK:
                        if (frmSamControl[hdr.DeviceID] != null)
                        {
                            frmSamControl[hdr.DeviceID].SceneLoaded++;
                            frmSamControl[hdr.DeviceID].UpdateFrm(MODULE_TYPE.UPDATE_ALL);
                        }
                        break;
                    case Device_TYPE.PICORACK_BLUEART:
                        if (frmBlueArtEdit[hdr.DeviceID] != null)
                        {
                            frmBlueArtEdit[hdr.DeviceID].SceneLoaded++;
                            frmBlueArtEdit[hdr.DeviceID].cmdUpdate(MODULE_TYPE.NewSceneUpdateMatrix);
                        }
                        break;
                    default:
                        break;
                }
                ShowMessageBox(typeMessage.LoadpresetSuccess);
            }
            kStruct.ProcBar.Finish();
        }    
        
        /// <summary>
        /// Saves a whole device, compressed with DataCompress. With FIR outputs, all FIR data is
        /// fetched first so the snapshot includes it. The snapshot is taken before the dialog
        /// opens, so cancelling discards it.
        /// </summary>
        private async void SaveDSPfile(tag_module_header hdr)
        {
            
            if (DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_FIR > 0)
            {
               await ConnDSP.GET_ALL_FIR_DATA(hdr.DeviceID, SyvoRio.lib.kStruct.IOside.OUTPUT);
            }
                byte[] b = DSPdata.getDeviceData(hdr,0);
            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            opf.Filter = kStruct.DSPfileFilter;
            //returns value 
            string nfile;
            if (opf.ShowDialog() == true)
            {
                nfile = opf.FileName;
            }
            else
            {
                return;
            }
            System.IO.File.WriteAllBytes(nfile, TConvert.DataCompress(b));
        }


        /// <summary>
        /// Saves one channel, compressed with DataCompress, the form LoadChannelFile reads back for
        /// .dci and .dco. For an ungrouped device with FIR on either side, that channel's FIR data
        /// is awaited first.
        /// </summary>
        private async void SaveChannelFile(tag_module_header hdr)
        {
            if (hdr.GroupID == 0)
            {
                if (DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_FIR > 0 || DSPdata.arrDevice[hdr.DeviceID].ModelData.Input_FIR > 0)
                {
                    await ConnDSP.GET_FIR_DATA_Await(hdr.DeviceID,hdr.IOside, hdr.chindex);
                }
            }
            byte[] b = DSPdata.getChannelData(hdr);
            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            if (hdr.IOside == SyvoRio.lib.kStruct.IOside.INPUT)
            {
                opf.Filter = kStruct.InputFileFilter;
            }
            else
            {
                opf.Filter = kStruct.OutputFileFilter;
            }
            //returns value 
            string nfile;
            if (opf.ShowDialog() == true)
            {
                nfile = opf.FileName;
            }
            else
            {
                return;
            }

            System.IO.File.WriteAllBytes(nfile, TConvert.DataCompress(b));
        }

        /// <summary>
        /// Output channels use an inline filter for .dpo and .dco files; inputs use
        /// InputFileFilter.
        /// </summary>
        private void LoadChannelFile(tag_module_header hdr)
        {
            string nfile;
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            if (hdr.IOside == SyvoRio.lib.kStruct.IOside.INPUT)
            {
                opf.Filter = kStruct.InputFileFilter;
            }
            else
            {
                string tmpInputFilter = "ZentaVex Output Channel File (*.dpo,*.dco)|*.dpo;*.dco";
                opf.Filter = tmpInputFilter;
            }
            //returns value 
            if (opf.ShowDialog() == true)
            {
                nfile = opf.FileName;
            }
            else
            {
                return;
            }
            // .dci and .dco hold compressed data from SaveChannelFile and go through
            // setChannelData. .dpi and .dpo are passed raw to ConvertFileCHdata, and a return of 0
            // (loaded) shows the restart notice. The comparison is case-sensitive, so ".DCO" matches
            // neither branch and nothing is loaded.
            string fileExt = Path.GetExtension(nfile);
            if (fileExt == ".dci" || fileExt == ".dco")
            {
                byte[] tmpByte = TConvert.DataDeCompress(System.IO.File.ReadAllBytes(nfile));

                kSTATE tmpErr = DSPdata.setChannelData(hdr, tmpByte);
                if (tmpErr == kSTATE.VAILD_DATA)
                {
                    ConnDSP.LoadScene(hdr.DeviceID);
                }
            }
            else if (fileExt == ".dpo" || fileExt == ".dpi")
            {
                byte[] tmpPicoFile = System.IO.File.ReadAllBytes(nfile);
                StatusBarShow("Sending DSP data ...........", "", 100);

                byte tmpBool = TConvert.ConvertFileCHdata(hdr, tmpPicoFile);
                kStruct.ProcBar.Finish();
                if(tmpBool==0)
                {
                    frmMessageBox frm =  new frmMessageBox();
                    frm.showMessage(typeMessage.LoadcompleteProcessing_restart);
                    frm.ShowDialog();
                }
            }
        }


        /// <summary>
        /// Writes the channel in the format built by TConvert.ConvertCHdataFile; PicoRack editors
        /// raise it through evnSaveFile. A side other than INPUT or OUTPUT opens the dialog without
        /// a filter.
        /// </summary>
        private void SaveCHdata(tag_module_header hdr)
        {
            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            if (hdr.IOside == SyvoRio.lib.kStruct.IOside.INPUT)
            {
                opf.Filter = kStruct.InputChannelfileFilter;
            }
            else if (hdr.IOside == SyvoRio.lib.kStruct.IOside.OUTPUT)
            {
                opf.Filter = kStruct.OutputChannelFileFilter;
            }
            //returns value 
            if (opf.ShowDialog() == false)
            {
                return;
            }
            System.IO.File.WriteAllBytes(opf.FileName, TConvert.ConvertCHdataFile(hdr));
        }
        /// <summary>
        /// Reads a channel file and applies it through ConvertFileCHdata; a return of 0 shows the
        /// restart notice. The progress bar uses 100 tabs, or 38 for an input on the model with ID
        /// 104.
        /// </summary>
        private void LoadCHdata(tag_module_header hdr)
        {
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            int tmpWait = 100;
            if (hdr.IOside == SyvoRio.lib.kStruct.IOside.INPUT)
            {
                if (DSPdata.arrDevice[hdr.DeviceID].ModelData.ID == 104)
                {
                    tmpWait = 38;
                }
                opf.Filter = kStruct.InputChannelfileFilter;
            }
            else if (hdr.IOside == SyvoRio.lib.kStruct.IOside.OUTPUT)
            {
                opf.Filter = kStruct.OutputChannelFileFilter;
            }
            //returns value 
            if (opf.ShowDialog() == false)
            {
                return;
            }
            StatusBarShow("Sending DSP data ...........", "",tmpWait);
            byte tmpBool = TConvert.ConvertFileCHdata(hdr, System.IO.File.ReadAllBytes(opf.FileName));
            kStruct.ProcBar.Finish();
            if (tmpBool == 0)
            {
                frmMessageBox frm = new frmMessageBox();
                frm.showMessage(typeMessage.LoadcompleteProcessing_restart);
                frm.ShowDialog();
            }
        }

        #region New Device edite
        private void NewSettingDevice(int devID)
        {
            // If the device's details are not yet valid they are requested, with a 30 ms pause
            // before the scene load.
            if (DSPdata.arrDetail[devID].Detail_State != kSTATE.VAILD_DATA)
            {
                DSPdata.DSPtask.GetDeviceDetail(devID, true);
                System.Threading.Thread.Sleep(30);
            }
            ConnDSP.LoadScene(devID);
            frmDeviceSetting setting = new frmDeviceSetting(devID);
            setting.evnGroupEdit += editDeviceGroupSelect;
            setting.evnUpdate += UpdateFirmwarePreStart;
            setting.evnShowPanelEQ += ShowPanelEQ;
            // Modal. Once it closes, groups, tiles and the auto-save are refreshed, whatever was
            // done in it.
            setting.ShowDialog();
            ShowGroup();
            UpdateDeviceList();
            SaveGroupDataFile();
        }
        /// <summary>
        /// Modal preset manager for one device. Its tool commands come back through CMDtools, and a
        /// loaded preset through PresetLoadedCMD.
        /// </summary>
        private void NewPresetDevice(tag_module_header hdr)
        {
            frmPresetManger tmpWin = new frmPresetManger(hdr);
            tmpWin.UpdateData(hdr);
            tmpWin.evnPresetLoaded += PresetLoadedCMD;
            tmpWin.evnTools += CMDtools;
            tmpWin.ShowDialog();
        }

        /// <summary>
        /// After a preset load in block view, each open input EQ window redraws its link and bands.
        /// </summary>
        private void PresetLoadedCMD()
        {
            if (DSPdata.MainModData.IOside == IOside.BLOCK)
            {
                for (int n = 0; n < ctrInputSec.Length; n++)
                {
                    ctrInputFrmUpdate(n, MODULE_TYPE.EQ_PARA);
                }
            }
        }



        #endregion New Device edite
        /// <summary>
        /// Group 0 is the ungrouped state used throughout this window; only a change with a group
        /// above 0 writes the auto-save.
        /// </summary>
        private void DeviceGroupChange(int DeviceID, int GroupID)
        {
            if (GroupID == 0)
            {
                return;
            }

            SaveGroupDataFile();
        }


        #region <<<<< Tab Control >>>>>

        private void tabDeviceDiscovery_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Each tab's focus handler records the selected tab index as LastTab, and Window_Closed
        /// stores it again on exit.
        /// </summary>
        private void tabInput_GotFocus(object sender, RoutedEventArgs e)
        {
            kStruct.pgmConfig.LastTab = (byte)tabWorkSpaces.SelectedIndex;
        }
        private void tabOutput_GotFocus(object sender, RoutedEventArgs e)
        {
            kStruct.pgmConfig.LastTab = (byte)tabWorkSpaces.SelectedIndex;
        }
        /// <summary>
        /// The VU tab also refreshes every meter row's status and content on entry.
        /// </summary>
        private void tabVU_GotFocus(object sender, RoutedEventArgs e)
        {
            kStruct.pgmConfig.LastTab = (byte)tabWorkSpaces.SelectedIndex;
            UpdateDeviceMeterStatus();
            UpdateDeviceMeterContent();
        }
        private void tabTools_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tabWorkSpaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #endregion Tab Control

        #region <<<<< Update >>>>>



        /// <summary>
        /// Port refresh for every open editor after a control-list reply.
        /// </summary>
        private void UpdatePicoFrmContent()
        {
            for (int n = 0; n < frmPicoRackEdit.Length; n++)
            {
                if (frmPicoRackEdit[n] != null)
                {
                    frmPicoRackEdit[n].cmdUpdate(MODULE_TYPE.PORT);
                }
            }
            for (int n = 0; n < frmBlueArtEdit.Length; n++)
            {
                if (frmBlueArtEdit[n] != null)
                {
                    frmBlueArtEdit[n].cmdUpdate(MODULE_TYPE.RESTART);
                }
            }
            for (int n = 0; n < frmAudioInterfaceEdit.Length; n++)
            {
                if (frmAudioInterfaceEdit[n] != null)
                {
                    frmAudioInterfaceEdit[n].cmdUpdate(MODULE_TYPE.PORT);
                }
            }
        }
        #endregion Update
        #region <<<<< Update Pico Module List>>>>>

        /// <summary>
        /// Refreshes the status of every meter row. It can be called from a worker thread
        /// (UpdateParam_Status), so each row is updated through Dispatcher.Invoke, which waits for
        /// the UI thread.
        /// </summary>
        private void UpdateDeviceMeterStatus()
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    if (tabVU.IsSelected)
                    {
                    }
                }));
            // With no tiles built there is nothing to refresh yet.
            if (tmpDevCount == 0)
                return;
            int num = DeviceMeter.Length;
            for (int n = 0; n < num; n++)
            {
                if (DeviceMeter[n] != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            DeviceMeter[n].updateStatus();
                        }));
                }
            }
        }
        /// <summary>
        /// Same as above for one device. It may run off the UI thread, so each matching row is
        /// updated through a waiting Invoke.
        /// </summary>
        private void UpdateDeviceMeterStatus(int devID)
        {
            // Row n shows device arrDeviceArrange[n], so the row is found by its DeviceID.
            for (int n = 0; n < DeviceMeter.Length; n++)
            {
                if (DeviceMeter[n] != null && DeviceMeter[n].modData.DeviceID == devID)
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            DeviceMeter[n].updateStatus();
                        }));
                }
            }
        }

        /// <summary>
        /// Redraws the content of every meter row through the UI dispatcher.
        /// </summary>
        private void UpdateDeviceMeterContent()
        {

            if (DeviceMeter != null)
            {
                for (int n = 0; n < DeviceMeter.Length; n++)
                {
                    if (DeviceMeter[n] != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            DeviceMeter[n].updateContent();
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the status overload, this indexes DeviceMeter directly by devID, and only when
        /// there are at least DSPdata.devCount rows.
        /// </summary>
        private void UpdateDeviceMeterContent(int devID)
        {
            if (DeviceMeter != null)
            {
                if (DeviceMeter.Length >= DSPdata.devCount)
                {
                    if (DeviceMeter.Length > 0)
                        if (DeviceMeter[devID] != null)
                        {

                            Dispatcher.Invoke(new Action(() =>
                            {
                                DeviceMeter[devID].updateContent();
                            }));

                        }
                }
            }
        }

        #endregion Update

        /// <summary>
        /// VU is disabled before the search, so no meter refresh reaches tiles that are about to be
        /// removed.
        /// </summary>
        private void cmdLeftSearchDSP_Click(object sender, RoutedEventArgs e)
        {
            DSPdata.DSPtask.DisableVU();
            SearchDeviceBoardCast();
        }
        /// <summary>
        /// Restarts discovery from nothing. Editors are closed, tile, meter and map state is
        /// dropped and the counts reset to 0, then a broadcast search is sent. Tiles come back as
        /// DEVICE_CREATED and NewDevice responses reach UpdateCTR_Res.
        /// </summary>
        private void SearchDeviceBoardCast()
        {
            ShowFrmPSB("Search Device.......");
            Dispatcher.Invoke(new Action(() =>
            {
                wrpVU.Children.Clear();
            }));
            CloseFrm();
            mapDnet.ClearDevice();
            tmpStatusTabDevCount = 0;
            tmpDevCount = 0;
            // Responses are handled by timers on the UI thread. When this runs on that thread, as
            // from its click handlers, none can be processed between the search and the resets
            // below.
            ConnDSP.SearchDevice();
            ctrDeviceCol = new DeviceColumn[0];
            DevModule = new DSPmodule[0];
            DeviceMeter = new DeviceMeter[0];
            Dispatcher.Invoke(new Action(() =>
            {
                stkDeviceList.Children.Clear();
                wrpDeviceDiscovery.Children.Clear();
            }));
            tmpDevCount = 0;
        }

        private void cmdLeftSearchipDSP_Click(object sender, RoutedEventArgs e)
        {
            SearchIPdsp();
        }
        /// <summary>
        /// Modal IP dialog. A non-empty SearchIP afterwards sends a search to that one address;
        /// otherwise nothing is searched.
        /// </summary>
        private void SearchIPdsp()
        {
            frmIPSearch DSPipSearch = new frmIPSearch();
            DSPipSearch.Title = "Search Device By IP";
            DSPipSearch.Owner = this;
            DSPipSearch.ShowDialog();
            if (SearchIP != "" && SearchIP != null)
            {
                ConnDSP.SearchDevice(SearchIP);
            }
        }
        private void cmdLeftSearchPC_Click(object sender, RoutedEventArgs e)
        {
            SearchPC();
        }
        /// <summary>
        /// Re-runs PC discovery on a new thread with the progress dialog up; LoadingCounter also
        /// queues the group refresh.
        /// </summary>
        private void SearchPC()
        {
            ShowFrmPSB("Starting Up .............");
            kStruct.ProcBar.Content = "Waiting For Network";
            Thread StartPC = new Thread(LoadingCounter);
            StartPC.Start();
        }


        #region << Message Box Functionl >>
        /// <summary>
        /// The ShowMessageBox overloads and ShowMsgBOX all open a modal frmMessageBox and return
        /// its result after it closes. A caller on the UI thread waits there while the dispatcher
        /// timers keep ticking in the nested loop.
        /// </summary>
        private ResultMessage ShowMessageBox(typeMessage typ)
        {
            frmMessageBox frm = new frmMessageBox();
            frm.showMessage(typ);
            frm.ShowDialog();
            return frm.result;
        }
        private ResultMessage ShowMessageBox(string Header, string content)
        {
            frmMessageBox frm = new frmMessageBox();
            frm.showMessage(Header, content);
            frm.ShowDialog();
            return frm.result;
        }
        private ResultMessage ShowMessageBox(string Header, string content, bool YesNo)
        {
            frmMessageBox frm = new frmMessageBox();
            frm.showMessage(Header, content, YesNo);
            frm.ShowDialog();
            return frm.result;
        }
        /// <summary>
        /// Show Message Box Caller From Pgm directory
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public ResultMessage ShowMsgBOX(typeMessage msg)
        {
            frmMessageBox tmpMsg = new frmMessageBox();
            tmpMsg.showMessage(msg);
            tmpMsg.ShowDialog();
            return tmpMsg.result;
        }
        #endregion

        #region << Status bar function >>
        public static bool[] FIRchannelUpdate = new bool[4];

        /// <summary>
        /// Sets up the shared ProcBar (tab count, header, text), advances it once and opens
        /// frmProgress on a new STA thread. The dialog runs its own message loop there, so the
        /// calling thread goes on with the work the bar reports on.
        /// </summary>
        private void StatusBarShow(string Header, string sTitle, int tabNum)
        {
            kStruct.ProcBar.StartWithTabNumber(tabNum);
            kStruct.ProcBar.Header = Header;
            kStruct.ProcBar.Content = sTitle;
            ProcBar.INCtab();
            Thread Statusbar = new Thread(StatusBarShow);
            Statusbar.SetApartmentState(ApartmentState.STA);
            Statusbar.Start();
        }
        /// <summary>
        /// As above with 100 tabs, starting the bar explicitly.
        /// </summary>
        private void StatusBarShow(string Header, string sTitle)
        {
            kStruct.ProcBar.StartWithTabNumber(100);
            kStruct.ProcBar.Start();
            kStruct.ProcBar.Header = Header;
            kStruct.ProcBar.Content = sTitle;
            ProcBar.INCtab();
            Thread Statusbar = new Thread(StatusBarShow);
            Statusbar.SetApartmentState(ApartmentState.STA);
            Statusbar.Start();
        }
        /// <summary>
        /// Starts the bar with its current settings and opens the progress dialog on a new STA
        /// thread.
        /// </summary>
        private void StatusBarShow(int tabNum)
        {
            kStruct.ProcBar.Start();
            ProcBar.INCtab();

            Thread Statusbar = new Thread(StatusBarShow);
            Statusbar.SetApartmentState(ApartmentState.STA);
            Statusbar.Start();
        }
        /// <summary>
        /// Thread body for the progress dialog. ShowDialog blocks this thread until the dialog
        /// closes, which then ends the thread. The dialog is not owned by the main window, which
        /// lives on another thread; Topmost keeps it in front.
        /// </summary>
        private void StatusBarShow()
        {
            frmProgress frmStatus = new frmProgress();
            frmStatus.Title = ProcBar.Header;
            frmStatus.Topmost = true;
            frmStatus.Closed += delegate (object sen, EventArgs args)
            {
                frmStatus = null;
            };
            frmStatus.ShowDialog();
        }
        /// <summary>
        /// Static entry for a progress dialog on the UI thread. It sets the header and ShowPSB and
        /// starts FrmPSBshow, whose tick opens the dialog. The dialog appears only once StartProc2
        /// has attached FrmPSB_Tick.
        /// </summary>
        public static void ShowFrmPSB(string PSBtitle)
        {
            ProcBar.Start();
            kStruct.ProcBar.Header = PSBtitle;
            kStruct.ShowPSB = true;
            FrmPSBshow.Start();
        }

        private void FrmPSB_Tick(object sender, EventArgs e)
        {
            // Stopped first, so one call of ShowFrmPSB opens one dialog.
            FrmPSBshow.Stop();
            // Before startup completes, the first request shows the splash instead and returns.
            if (ShowSplash)
            {
                frmSplashScreen ctrSPL = new frmSplashScreen();
                ctrSPL.Owner = this;
                ctrSPL.Closed += delegate (object sen, EventArgs args)
                {
                    ctrSPL = null;
                };
                ctrSPL.Show();
                ShowSplash = false;
                return;
            }
            frmProgress frmStatus = new frmProgress();
            frmStatus.Title = ProcBar.Header;
            frmStatus.Owner = this;
            frmStatus.evnCancel += ProcessFrmCancel;
            frmStatus.Closed += delegate (object sen, EventArgs args)
            {
                frmStatus = null;
            };
            // Modal on the UI thread. WPF runs a nested dispatcher loop, so the response, VU and
            // alive timers keep ticking while it is up. Cancel clears ConnDSP.FirmwareUpdate
            // through ProcessFrmCancel.
            frmStatus.ShowDialog();
            frmStatus = null;
            this.Focus();
        }
        private void ProcessFrmCancel(int cancel)
        {
            ConnDSP.FirmwareUpdate = false;
        }
        #endregion

        #region Process Dialog Open Device Setting frame       

        /// <summary>
        /// Runs on the dedicated STA thread started by DSPicoDeviceEdit, so the editor belongs to
        /// that thread. Its Closed handler shuts that thread's dispatcher down, which ends the
        /// Dispatcher.Run loop and the thread, and then frees the slot.
        /// </summary>
        private bool PicorackFRM(int DeviceID)
        {
            frmPicoRackEdit[DeviceID] = new frmPicoRACK(new tag_module_header(DeviceID, 0));

            frmPicoRackEdit[DeviceID].evnLoadFile += LoadCHdata;
            frmPicoRackEdit[DeviceID].evnSaveFile += SaveCHdata;
            frmPicoRackEdit[DeviceID].evnTools += CMDtools;

            frmPicoRackEdit[DeviceID].Closed += delegate (object sen, EventArgs args)
            {
                frmPicoRackEdit[DeviceID].Dispatcher.InvokeShutdown();
                frmPicoRackEdit[DeviceID] = null;
            };

            frmPicoRackEdit[DeviceID].Show();
            return true;
        }
        /// <summary>
        /// BlueArt editor on its own thread, like PicorackFRM. An exception while creating or
        /// showing it is caught and dropped.
        /// </summary>
        private void BlueArtFRM(int DeviceID)
        {
            try
            {
                frmBlueArtEdit[DeviceID] = new frmBlueArt(DeviceID);
                frmBlueArtEdit[DeviceID].evnTools += CMDtools;
                frmBlueArtEdit[DeviceID].Closed += delegate (object sen, EventArgs args)
                {
                    if (frmBlueArtEdit[DeviceID] != null)
                    {
                        frmBlueArtEdit[DeviceID].Dispatcher.InvokeShutdown();
                        frmBlueArtEdit[DeviceID] = null;
                    }
                };

                frmBlueArtEdit[DeviceID].Show();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Audio interface editor on its own thread, torn down on close like PicorackFRM.
        /// </summary>
        private void AudioInterfaceFRM(int DeviceID)
        {


            frmAudioInterfaceEdit[DeviceID] = new frmAudioInterface(new tag_module_header(DeviceID, 0));
            frmAudioInterfaceEdit[DeviceID].evnTools += CMDtools;

            frmAudioInterfaceEdit[DeviceID].Closed += delegate (object sen, EventArgs args)
            {
                frmAudioInterfaceEdit[DeviceID].Dispatcher.InvokeShutdown();
                frmAudioInterfaceEdit[DeviceID] = null;
            };

            frmAudioInterfaceEdit[DeviceID].Show();
        }
        /// <summary>
        /// Opens the editor for a device type, or brings an open one forward; nothing happens until
        /// device tiles exist (CreateDeviceModule). PicoRack, BlueArt and audio interface editors
        /// are built on new STA threads that run their own dispatchers, with the progress bar sized
        /// by the model's tab_status_count. A SAM window is built on the calling thread.
        /// </summary>
        private void DSPicoDeviceEdit(int DeviceID)
        {

            if (!ConnDSP.CreateDeviceModule)
            {
                return;
            }

            switch (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE)
            {
                case Device_TYPE.PICORACK_BLUEART:
                    if (frmBlueArtEdit[DeviceID] == null)
                    {
                        StatusBarShow("Loading DSP data ...........", "", (int)DSPdata.arrDevice[DeviceID].ModelData.tab_status_count);
                        Thread PicorackopenThread = new Thread(new ThreadStart(delegate ()
                        {
                            BlueArtFRM(DeviceID);
                            // Inside MainWindow, Dispatcher.Run is the static call. It runs this
                            // new thread's own message loop until the editor's Closed handler
                            // shuts it down.
                            Dispatcher.Run();
                        }));
                        PicorackopenThread.SetApartmentState(ApartmentState.STA);
                        PicorackopenThread.Start();
                    }
                    else
                    {
                        frmBlueArtEdit[DeviceID].cmdUpdate(MODULE_TYPE.ACTIVATE);
                    }


                    break;
                case Device_TYPE.PICORACK_CAP:
                case Device_TYPE.PICORACK_MIC:
                case Device_TYPE.PICORACK_HDMI:
                case Device_TYPE.PICORACK_NOIT:
                case Device_TYPE.PICORACK_DANTE:
                    if (frmPicoRackEdit[DeviceID] == null)
                    {
                        try
                        {
                            StatusBarShow("Loading DSP data ...........", "", (int)DSPdata.arrDevice[DeviceID].ModelData.tab_status_count);
                            Thread Picorackthread = new Thread(new ThreadStart(delegate ()
                            {
                                PicorackFRM(DeviceID);
                                Dispatcher.Run();
                            }));
                            Picorackthread.SetApartmentState(ApartmentState.STA);
                            // Marked as background, so this editor thread does not keep the
                            // process alive after the main window exits.
                            Picorackthread.IsBackground = true;
                            Picorackthread.Start();
                        }
                        catch (Exception)
                        {

                            ProcBar.Finish();
                        }
                    }
                    else
                    {
                        frmPicoRackEdit[DeviceID].cmdUpdate(MODULE_TYPE.ViewPUTSHOW);
                    }
                    break;
                case Device_TYPE.PICORACK_AudioIF:
                    try
                    {
                        if (frmAudioInterfaceEdit[DeviceID] == null)
                        {
                            StatusBarShow("Loading DSP data ...........", "", (int)DSPdata.arrDevice[DeviceID].ModelData.tab_status_count);
                            Thread PicorackopenThread = new Thread(new ThreadStart(delegate ()
                            {
                                AudioInterfaceFRM(DeviceID);
                                Dispatcher.Run();
                            }));
                            PicorackopenThread.SetApartmentState(ApartmentState.STA);
                            PicorackopenThread.Start();
                        }
                        else
                        {
                            frmAudioInterfaceEdit[DeviceID].cmdUpdate(MODULE_TYPE.ViewPUTSHOW);
                        }
                    }
                    catch (Exception)
                    {


                    }
                    break;
                case Device_TYPE.PICORACK_AMPRACK:
                    if (frmSamControl[DeviceID] == null)
                    {
                        // The SAM window is made after loading the device's scene. It is set to
                        // the output side at chindex 10 and to the configured language; a second
                        // request only focuses it.
                        ConnDSP.LoadScene(DeviceID);
                        frmSamControl[DeviceID] = new frmSAMcomtrol();
                        frmSamControl[DeviceID].modData.DeviceID = DeviceID;
                        frmSamControl[DeviceID].modData.chindex = 10;
                        frmSamControl[DeviceID].modData.IOside = SyvoRio.lib.kStruct.IOside.OUTPUT;
                        frmSamControl[DeviceID].Lang =(LangType)kStruct.pgmConfig.Lang;

                        frmSamControl[DeviceID].Closed += delegate (object sen, EventArgs args)
                        {
                            frmSamControl[DeviceID] = null;
                        };

                        frmSamControl[DeviceID].Show();
                    }
                    else
                    {
                        frmSamControl[DeviceID].Focus();
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion Process Dialog Open Device Setting frame  

        #region Group Edit
        /// <summary>
        /// Runs on the thread started by EditGroupParameter. The editor array is sized to
        /// groupCount+1 so that a group ID indexes it directly. The editor's header is the current
        /// device with channel 0 and the group ID.
        /// </summary>
        private void CreateGroupFrm_new(int id)
        {
            Array.Resize(ref frmPicoRackGroupEdit, ManageGroup.groupCount + 1);
            if (frmPicoRackGroupEdit[id] == null)
            {
                StatusBarShow("Loading Group data ...........", "", (int)ManageGroup.arrGroupDevice[id].ModelData.tab_status_count);

                frmPicoRackGroupEdit[id] = new frmPicoRACK(new tag_module_header(MainModData.DeviceID, 0, id));

                frmPicoRackGroupEdit[id].evnLoadFile += LoadCHdata;
                frmPicoRackGroupEdit[id].evnSaveFile += SaveCHdata;
                frmPicoRackGroupEdit[id].evnTools += CMDtools;

                frmPicoRackGroupEdit[id].Closed += delegate (object sen, EventArgs args)
                {
                    frmPicoRackGroupEdit[id] = null;
                };

                frmPicoRackGroupEdit[id].Show();

            }
            else
            {
                // The open editor belongs to the thread that made it, so it is brought forward
                // through cmdUpdate, as the device editors are.
                frmPicoRackGroupEdit[id].cmdUpdate(MODULE_TYPE.ViewPUTSHOW);
            }
        }
        /// <summary>
        /// Opens a group for editing. In DSPico, PicoRack-family groups get the group editor on a
        /// new STA thread, and other group types do nothing. In the DSP edition, the main window
        /// switches to block view of the group.
        /// </summary>
        private void EditGroupParameter(int id)
        {
            if (kStruct.SWtype == SoftwareType.DSPICO)
            {
                if (ManageGroup.arrGroupDevice[id].ModelData.DeviceTYPE == Device_TYPE.PICORACK_CAP ||
                ManageGroup.arrGroupDevice[id].ModelData.DeviceTYPE == Device_TYPE.PICORACK_MIC ||
                ManageGroup.arrGroupDevice[id].ModelData.DeviceTYPE == Device_TYPE.PICORACK_HDMI ||
                ManageGroup.arrGroupDevice[id].ModelData.DeviceTYPE == Device_TYPE.PICORACK_NOIT ||
                ManageGroup.arrGroupDevice[id].ModelData.DeviceTYPE == Device_TYPE.PICORACK_DANTE)
                {
                    try
                    {
                        StatusBarShow("Loading DSP data ...........", "", (int)ManageGroup.arrGroupDevice[id].ModelData.tab_status_count);
                        Thread PicorackopenThread = new Thread(new ThreadStart(delegate ()
                        {
                            CreateGroupFrm_new(id);
                            Dispatcher.Run();
                        }));
                        PicorackopenThread.SetApartmentState(ApartmentState.STA);
                        PicorackopenThread.IsBackground = true;
                        PicorackopenThread.Start();
                    }
                    catch (Exception)
                    {
                        ProcBar.Finish();
                    }
                }
                else
                {
                    switch (ManageGroup.arrGroupDevice[id].ModelData.DeviceTYPE)
                    {
                        case Device_TYPE.PICORACK_CAP:
                            break;
                        case Device_TYPE.PICORACK_MIC:
                            break;
                        case Device_TYPE.PICORACK_HDMI:
                            break;
                        case Device_TYPE.PICORACK_NOIT:
                            break;
                        case Device_TYPE.PICORACK_DANTE:
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {

                // Open input EQ windows are closed while MainModData still names the old block.
                // Then the header moves to the group, other PCs are told what is being edited, and
                // the input and output panels are rebuilt with the group's port counts.
                CloseSubFrm();
                DSPdata.MainModData.GroupID = id;
                DSPdata.MainModData.IOside = SyvoRio.lib.kStruct.IOside.BLOCK;
                kStruct.ProcBar.Value = 10;
                int nInput = ManageGroup.arrGroupDevice[id].ModelData.Input_port;
                int nOutput = ManageGroup.arrGroupDevice[id].ModelData.Output_port;
                updateCurrentHeader(MainModData);
                ConnPC.SendCurEdittoPC();
                loadInputSection(nInput);
                loadOutputSection(nOutput);
                UpdateCtrVU.Start();
                tabInput.Focus();
                kStruct.ProcBar.Start();
            }
        }
        #endregion Group Edit

        #region << Input Out put UI >>
        private void updateCurrentHeader(kStruct.tag_module_header hdr)
        {

            ctrEditHeader.UpdateData(hdr);
            // Taken off first, so a block opened again leaves one handler.
            ctrEditHeader.evnTools -= CMDtools;
            ctrEditHeader.evnTools += CMDtools;
            bShowLagTime = true;
            OnPropertyChanged("bShowLagTime");
        }
        #endregion


        #region <<<Group Edit >>>>
        /// <summary>
        /// groupID 0 opens the dialog for a new group. The lists and the auto-save are refreshed
        /// after it closes, whatever the outcome.
        /// </summary>
        private void CmdAddGroup_Click(object sender, RoutedEventArgs e)
        {
            frmGroupManage tmpFrame = new frmGroupManage();
            tmpFrame.Title = "Add New Group";
            tmpFrame.groupID = 0;
            tmpFrame.Owner = this;
            tmpFrame.ShowDialog();
            ShowGroup();
            UpdateDeviceList();
            SaveGroupDataFile();
        }
        /// <summary>
        /// Raised by the group dialog after a group is deleted.
        /// </summary>
        private void DeleteGroup(object sender, int GroupID)
        {
            UpdateDeviceList();
            SaveGroupDataFile();
        }

        /// <summary>
        /// Edits one group in a modal dialog, then redraws groups and tiles, sends the group to the
        /// other PCs and writes the auto-save.
        /// </summary>
        private void GroupSetting(int id)
        {
            frmGroupManage tmpFrame = new frmGroupManage();
            tmpFrame.Title = "Edit Group";
            tmpFrame.groupID = id;
            tmpFrame.Owner = this;
            tmpFrame.TAGgroup = ManageGroup.arrGroupDevice[id];
            tmpFrame.evnDelete += DeleteGroup;
            tmpFrame.ShowDialog();
            ShowGroup();
            UpdateDeviceList();
            // The edited group is sent to every PC from index 1 on, 10 ms apart.
            for (int n = 1; n < ConnPC.PCCount; n++)
            {
                tmpIPfeedback = ConnPC.PCdata[n].ipString;
                ConnPC.SendGroupDataToPC(tmpIPfeedback, id);
                System.Threading.Thread.Sleep(10);
            }
            SaveGroupDataFile();
        }
        /// <summary>
        /// Reacts only when block view shows this same ungrouped device. A data transfer refreshes
        /// each input's ATT/PAN and open EQ window. In every case the input meters reload and the
        /// group rows redraw.
        /// </summary>
        private void editDeviceGroupSelect(int DevID, int groupID, Transfer_TYPE TransType)
        {

            if (DSPdata.MainModData.IOside != SyvoRio.lib.kStruct.IOside.BLOCK)
                return;
            if (DSPdata.MainModData.GroupID > 0)
                return;
            if (DSPdata.MainModData.DeviceID != DevID)
                return;
            int nInput = DSPdata.GetInputPort(MainModData);
            int nOutput = DSPdata.GetOutputPort(MainModData);
            if (TransType == Transfer_TYPE.DATA_TRANFER)
            {
                for (int n = 0; n < nInput; n++)
                {
                    ctrInputSec[n].UpdateModeule(MODULE_TYPE.ATTNAPAN);
                }

                for (int n = 0; n < nInput; n++)
                {
                    if (inputEQfrm[n] != null)
                    {
                        inputEQfrm[n].UpdateEQ();
                    }
                }
            }

            for (int n = 0; n < nInput; n++)
            {
                ctrInputSec[n].LoadVU();
            }
            ShowGroupRow();
        }


        /// <summary>
        /// In DSPico, each built tile refreshes its group display, bounded by both tmpDevCount and
        /// DevModule's length. The group rows are redrawn in either edition.
        /// </summary>
        public void ShowGroup()
        {
            if (kStruct.SWtype == SoftwareType.DSPICO)
            {
                if (tmpDevCount > 0)
                {
                    for (int n = 0; n < tmpDevCount; n++)
                    {
                        if (n > DevModule.Length - 1)
                            break;
                        if (DevModule[n] != null)
                        {
                            DevModule[n].UpdateGroup();
                        }
                    }
                }
            }
            ShowGroupRow();
        }
        /// <summary>
        /// Group rows built, counting the unused slot 0. Starting at 1 matches the group loops,
        /// which begin at index 1.
        /// </summary>
        int tmpGroupCount = 1;
        /// <summary>
        /// Keeps one row per group slot and fills the ready groups into rows 1, 2, … in order. With
        /// groups 1, 2 and 3 where only 1 and 3 are READY, group 1 goes to row 1 and group 3 to row
        /// 2, and row 3 is built but left without data.
        /// </summary>
        private void ShowGroupRow()
        {
            if (tmpGroupCount < ManageGroup.groupCount)
            {
                int tmpVal = tmpGroupCount;
                tmpGroupCount = ManageGroup.groupCount;
                Array.Resize(ref ctrGroupCol, tmpGroupCount);
                for (int n = tmpVal; n < tmpGroupCount; n++)
                {
                    ctrGroupCol[n] = new GroupColumn();
                    ctrGroupCol[n].evnEDIT += EditGroupParameter;
                    ctrGroupCol[n].evnSetting += GroupSetting;
                    stkGroup.Children.Add(ctrGroupCol[n]);
                }
            }
            else if (ManageGroup.groupCount <= tmpGroupCount)
            {
                // When the count has not grown, stkGroup is cleared and every row is recreated, so
                // a smaller group count also drops rows.
                tmpGroupCount = ManageGroup.groupCount;
                Array.Resize(ref ctrGroupCol, tmpGroupCount);
                stkGroup.Children.Clear();
                for (int n = 1; n < tmpGroupCount; n++)
                {

                    ctrGroupCol[n] = new GroupColumn();
                    ctrGroupCol[n].evnEDIT += EditGroupParameter;
                    ctrGroupCol[n].evnSetting += GroupSetting;
                    stkGroup.Children.Add(ctrGroupCol[n]);
                }
            }
            // rowID counts only READY groups, keeping the rows packed. It never passes groupCount
            // − 1, the last index of ctrGroupCol.
            int rowID = 0;
            for (int n = 1; n < ManageGroup.groupCount; n++)
            {

                if (ManageGroup.arrGroupDevice[n].Status == kStruct.GROUP_STATUS.READY)
                {

                    rowID++;
                    ctrGroupCol[rowID].RowIND(rowID);
                    ctrGroupCol[rowID].UpdateData(n);
                }
                if (rowID >= tmpGroupCount)
                    break;
            }
        }
        #endregion Group Edit

        #region <<Stack Panel Device List Edit>>

        /// <summary>
        /// Builds tiles for newly found devices, then re-points every tile to its display slot.
        /// DevModule and all four editor arrays grow to devCount together, so a device ID is a
        /// valid index into each. On a master PC each new device's control list is requested; a
        /// model with a panel EQ loads its scene, and the popup panel is created once.
        /// </summary>
        private async void UpdateDeviceList()
        {
            if (tmpDevCount < DSPdata.devCount)
            {
                int tmpVal = tmpDevCount;
                tmpDevCount = DSPdata.devCount;
                Array.Resize(ref DevModule, tmpDevCount);
                Array.Resize(ref frmPicoRackEdit, tmpDevCount);
                Array.Resize(ref frmBlueArtEdit, tmpDevCount);
                Array.Resize(ref frmSamControl, tmpDevCount);
                Array.Resize(ref frmAudioInterfaceEdit, tmpDevCount);
                for (int n = tmpVal; n < tmpDevCount; n++)
                {
                    DevModule[n] = new DSPmodule(n);

                    DevModule[n].evnDeviceEdit += DSPicoDeviceEdit;
                    DevModule[n].evnEQHSaveFile += SaveEQFile;
                    DevModule[n].evnEQHLoadFile += LoadEQFile;
                    DevModule[n].evnGroupChange += DeviceGroupChange;
                    DevModule[n].evnUpdate += UpdateFirmwarePreStart;
                    DevModule[n].evnDeviceSetting += ShowPanelEQ;
                    DevModule[n].evnUpdateList += UpdateFirmwareDeviceList;
                    DevModule[n].evnTools += CMDtools;
                    wrpDeviceDiscovery.Children.Add(DevModule[n]);

                    if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER)
                    {
                        DSPdata.DSPtask.GetDeviceDetail(n, kDetail.CONTROLLIST);
                    }
                    if (DSPdata.arrDevice[n].ModelData.Panel_EQ > 0)
                    {
                        ConnDSP.LoadScene(n);
                        CreatePopupEQ();
                    }
                }
            }
            // VU refresh of meters and tiles pauses while the tiles update. Each update runs
            // through Invoke from a pool task and is awaited, so the UI stays responsive between
            // tiles and n is read before the loop advances.
            VUupdate = false;
            for (int n = 0; n < tmpDevCount; n++)
            {
                if (DevModule[n] != null)
                {

                    await Task.Run(() => {
                        Dispatcher.Invoke(new Action(() => {

                            DevModule[n].UpdateDevice(DSPdata.arrDeviceArrange[n]);
                        }));
                    });

                }
            }
            VUupdate = true;
            // Tiles now exist; this unlocks DSPicoDeviceEdit, tile VU and the per-heartbeat tile
            // refresh.
            ConnDSP.CreateDeviceModule = true;
        }
        /// <summary>
        /// Last LED state announced to the bindings; see UpdateVUdata.
        /// </summary>
        string tmpLedState = "";
        /// <summary>
        /// False while UpdateDeviceList updates tiles; UpdateVUdata skips meters and tiles during
        /// that time.
        /// </summary>
        private bool VUupdate = true;
        /// <summary>
        /// Builds meter rows for new devices. Every row is re-pointed to
        /// DSPdata.arrDeviceArrange[n] on each call, so a new device order shows without
        /// rebuilding.
        /// </summary>
        private void ShowDeviceMeter()
        {
            if (tmpStatusTabDevCount < DSPdata.devCount)
            {
                int tmpVal = tmpStatusTabDevCount;
                tmpStatusTabDevCount = DSPdata.devCount;
                Array.Resize(ref DeviceMeter, tmpStatusTabDevCount);
                for (int n = tmpVal; n < tmpStatusTabDevCount; n++)
                {
                    DeviceMeter[n] = new DeviceMeter();
                    DeviceMeter[n].Margin = new Thickness(2);
                    DeviceMeter[n].modData.DeviceID = DSPdata.arrDeviceArrange[n];
                    wrpVU.Children.Add(DeviceMeter[n]);
                }
            }
            for (int n = 0; n < tmpStatusTabDevCount; n++)
            {
                DeviceMeter[n].modData.DeviceID = DSPdata.arrDeviceArrange[n];
                DeviceMeter[n].UpdateData();
            }
            if (!UpdateCtrVU.IsEnabled)
                UpdateCtrVU.Start();
        }
        #endregion

        #region << DSP Data Save/load >>
        #region << DSPico 26/may/2018>>

        private void SaveDSPicoData(tag_module_header hdr)
        {
            SaveDSPicoData(hdr.DeviceID, hdr.GroupID, hdr.chindex);
        }
        /// <summary>
        /// Writes one output channel as raw tag_new_output bytes, taken from the group's copy when
        /// GroupID is above 0 and otherwise from the device.
        /// </summary>
        private void SaveDSPicoData(int DeviceID, int GroupID, int chindex)
        {
            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            opf.Filter = kStruct.OutputChannelFileFilter;
            //returns value 
            if (opf.ShowDialog() == false)
            {
                return;
            }
            DataStruct.tag_new_output tmpOut = new DataStruct.tag_new_output();
            if (GroupID > 0)
            {
                tmpOut = ManageGroup.arrGroupDevice[GroupID].OutputData[chindex];
            }
            else
            {
                tmpOut = DSPdata.arrDevice[DeviceID].OutputData[chindex];
            }
            byte[] b = new byte[Marshal.SizeOf(tmpOut)];
            b = TConvert.StructToBytes(tmpOut);
            System.IO.File.WriteAllBytes(opf.FileName, b);
        }
        private void LoadDSPicoData(tag_module_header hdr)
        {
            LoadDSPicoData(hdr.DeviceID, hdr.GroupID, hdr.chindex);
        }
        private void LoadDSPicoData(int DeviceID, int GroupID, int chindex)
        {
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.Filter = kStruct.OutputChannelFileFilter;
            //returns value 
            if (opf.ShowDialog() == false)
            {
                return;
            }
            DataStruct.tag_new_output tmpOut = new DataStruct.tag_new_output();
            byte[] b = new byte[Marshal.SizeOf(typeof(DataStruct.tag_new_output))];
            tmpOut = (DataStruct.tag_new_output)TConvert.BytesToStuct(System.IO.File.ReadAllBytes(opf.FileName), 0, typeof(DataStruct.tag_new_output));
            // The file is parsed as one tag_new_output from offset 0 and imported on the OUTPUT
            // side of the given device or group.
            ManageDSP.ImportDeviceOutputData(new tag_module_header()
            {
                DeviceID = DeviceID,
                GroupID = GroupID,
                chindex = chindex,
                IOside = SyvoRio.lib.kStruct.IOside.OUTPUT
            }, tmpOut);
        }
        #endregion


        #region << DSP data save/load >>
        private void cmdSaveDSPfile_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentEditData();
        }
        /// <summary>
        /// Block view only: writes DSPdata.SaveParamData for the block being edited to the chosen
        /// file.
        /// </summary>
        private void SaveCurrentEditData()
        {
            if (DSPdata.MainModData.IOside == SyvoRio.lib.kStruct.IOside.BLOCK)
            {
                Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
                opf.Filter = kStruct.DataFileDialogFilter;
                //returns value 
                if (opf.ShowDialog() == true)
                {
                    byte[] b = DSPdata.SaveParamData(MainModData);
                    System.IO.File.WriteAllBytes(opf.FileName, b);
                }

            }
        }

        #endregion

        #region << DSP Data Save Load >>
        private void cmdLoadDSPfile_Click(object sender, RoutedEventArgs e)
        {
            if (DSPdata.MainModData.IOside == SyvoRio.lib.kStruct.IOside.BLOCK)
            {
                LoadCurrentEditData();
            }
        }
        private void LoadCurrentEditData()
        {
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.Filter = kStruct.DataFileDialogFilter;
            //returns value 
            if (opf.ShowDialog() == true)
            {
                LoadCurrentEditData(opf.FileName);

            }

        }
        /// <summary>
        /// Checks block view itself as well, so nothing is loaded outside block view whichever
        /// entry calls it. The file's bytes go to DSPdata.LoadParamData unchanged.
        /// </summary>
        private void LoadCurrentEditData(string path)
        {
            if (DSPdata.MainModData.IOside != SyvoRio.lib.kStruct.IOside.BLOCK)
                return;

            byte[] b = new byte[Marshal.SizeOf((typeof(kStruct.tag_Device)))];
            b = System.IO.File.ReadAllBytes(path);


            DSPdata.LoadParamData(MainModData, b);

        }
        #endregion
        #endregion Group Save

        #region << DSP Group Save/Load >>
        private void SaveGroupDataFile()
        {
            // Auto-save runs only while it is on and with at most one PC; otherwise nothing is
            // written.
            if (ConnPC.PCCount > 1 || kStruct.pgmConfig.AutoSaveGroup == 0)
                return;
            SaveDataFile(pgmDataFile);
        }
        private void CmdSaveFile_Click(object sender, RoutedEventArgs e)
        {
            SavePgmData();
        }
        private void CmdSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SavePgmData();
        }
        /// <summary>
        /// Manual save of all group data to a chosen file, in the same format as the auto-save.
        /// </summary>
        private void SavePgmData()
        {
            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            opf.Filter = kStruct.MainFileDialogFilter;
            //returns value 
            if (opf.ShowDialog() == true)
            {
                SaveDataFile(opf.FileName);
            }
        }
        /// <summary>
        /// Serialises every group with ManageGroup.SaveGroupData. Any failure, the write included,
        /// ends in a message box and is not rethrown.
        /// </summary>
        private void SaveDataFile(string SavePath)
        {
            try
            {
                byte[] b;
                b = ManageGroup.SaveGroupData();
                System.IO.File.WriteAllBytes(SavePath, b);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("pgmError", "ERR : G3451");
            }

        }
        /// <summary>
        /// Loads the edition's auto-save file if it exists. Errors are shown only when
        /// kStruct.ShowErr is set.
        /// </summary>
        private void LoadGroupDataFile()
        {
            if (System.IO.File.Exists(pgmDataFile))
            {
                try
                {
                    LoadDataFile(pgmDataFile);
                }
                catch (Exception ex)
                {
                    if (kStruct.ShowErr)
                        System.Windows.Forms.MessageBox.Show(ex.ToString(), "ERR : G3450");
                }
            }
        }
        /// <summary>
        /// Replaces the group data, then pushes it to each other PC (indices from 1). Exceptions
        /// reach the caller: LoadGroupDataFile catches them, LoadPgmData does not.
        /// </summary>
        private void LoadDataFile(string Path)
        {
            ManageGroup.LoadGroupData(System.IO.File.ReadAllBytes(Path));
            for (int n = 1; n < ConnPC.PCCount; n++)
            {
                ConnPC.SendGroupDataToPC(ConnPC.PCdata[n].ipString);
            }
        }

        private void CmdLoadFile_Click(object sender, RoutedEventArgs e)
        {
            LoadPgmData();
        }
        private void CmdLoad_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LoadPgmData();
        }
        /// <summary>
        /// Manual load. U_GROUP then lets the response timer redraw groups and tiles and rewrite
        /// the auto-save.
        /// </summary>
        private void LoadPgmData()
        {
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.Filter = kStruct.MainFileDialogFilter;
            //returns value 
            if (opf.ShowDialog() == true)
            {
                LoadDataFile(opf.FileName);
                ConnDSP.frmRes = Frm_Responce.U_GROUP;
            }
        }
        #endregion Saveload

        #region <<Preset save/load>>

        /// <summary>
        /// One preset box is made with the window and reused. After it closes the field is null,
        /// and the next click makes a new one.
        /// </summary>
        DSP.Controls.WindowsUI.frmPresetBox PresetBox = new DSP.Controls.WindowsUI.frmPresetBox();
        /// <summary>
        /// Load and save differ only in the header side handed to the box: OUTPUT here, INPUT for
        /// save.
        /// </summary>
        private void cmdLoadPreset_Click(object sender, RoutedEventArgs e)
        {
            if (DSPdata.MainModData.IOside == IOside.BLOCK)
            {
                tag_module_header tmpHdr = new tag_module_header();
                tmpHdr.DeviceID = DSPdata.MainModData.DeviceID;
                tmpHdr.IOside = SyvoRio.lib.kStruct.IOside.OUTPUT;
                if (PresetBox == null)
                {
                    PresetBox = new DSP.Controls.WindowsUI.frmPresetBox();
                }
                PresetBox.UpdateData(tmpHdr);
                PresetBox.Closed += delegate (object sen, EventArgs args)
                {
                    PresetBox = null;
                };
                PresetBox.ShowDialog();
            }
        }
        private void cmdSavePreset_Click(object sender, RoutedEventArgs e)
        {
            if (DSPdata.MainModData.IOside == IOside.BLOCK)
            {
                tag_module_header tmpHdr = new tag_module_header();
                tmpHdr.DeviceID = DSPdata.MainModData.DeviceID;
                tmpHdr.IOside = SyvoRio.lib.kStruct.IOside.INPUT;
                if (PresetBox == null)
                {
                    PresetBox = new DSP.Controls.WindowsUI.frmPresetBox();
                }
                PresetBox.UpdateData(tmpHdr);
                PresetBox.Closed += delegate (object sen, EventArgs args)
                {
                    PresetBox = null;
                };
                PresetBox.ShowDialog();
            }
        }
        #endregion


        #region <<Popup EQ form>>
        /// <summary>
        /// Latest tone-EQ reply waiting for the popup panel. popup_tick ignores it while DeviceID
        /// is negative and replaces it after each update.
        /// </summary>
        tag_EQ_cmd tmpPOPeqCMD = new tag_EQ_cmd(0);
        /// <summary>
        /// Adds the hidden, auto-hiding popup panel EQ to grdPopup once; later calls do nothing.
        /// </summary>
        private void CreatePopupEQ()
        {
            
            if (!PanelEQadded)
            {
                PanelEQadded = true;
                PanelEQpop = new DSP.Controls.EQ.ctrPanelEQ();
                PanelEQpop.HorizontalAlignment = HorizontalAlignment.Center;
                PanelEQpop.VerticalAlignment = VerticalAlignment.Bottom;
                PanelEQpop.Visibility = Visibility.Hidden;
                PanelEQpop.isAutoHide = true;
                grdPopup.Children.Add(PanelEQpop);
            }
        }
        /// <summary>
        /// Runs on the thread pool from updateVU_Tick. While the panel reports Updateting, ticks
        /// skip. Otherwise the panel is updated through Invoke and the pending command is then
        /// replaced.
        /// </summary>
        async void popup_tick()
        {

            if (!PanelEQadded)
                return;
            if (tmpPOPeqCMD.DeviceID < 0)
                return;
            if (PanelEQpop.Updateting)
                return;
            PanelEQpop.Updateting = true;
            await Task.Run(() => {
                Dispatcher.Invoke(new Action(() =>
                {
                    PanelEQpop.UpdateEQ(tmpPOPeqCMD);
                }));
                tmpPOPeqCMD = new tag_EQ_cmd(0);
            });
        }
        /// <summary>
        /// Stores only the latest reply, so several replies between VU ticks leave just the last
        /// one for the popup.
        /// </summary>
        private void PopUpPanelEQ(int devID, SyvoRio.lib.kStruct.IOside side, DataStruct.PeqCmd eqCMD, byte band)
        {
            if (!PanelEQadded)
                return;
            tmpPOPeqCMD.DeviceID = devID;
            tmpPOPeqCMD.side = side;
            tmpPOPeqCMD.cmd = TConvert.EQcmdConvert(eqCMD);
            tmpPOPeqCMD.band = band;
        }

        #endregion


        #region DSP EQ POP
        /// <summary>
        /// Panel EQ for a device, using channel 0 of the plain device header.
        /// </summary>
        private void ShowPanelEQ(int devID)
        {
            kStruct.tag_module_header tmpD = new tag_module_header(devID, 0);
            ShowPanelEQ(tmpD);
        }
        /// <summary>
        /// Modal. While it is open, panelEQ is set and tone-EQ replies go to it rather than to the
        /// popup.
        /// </summary>
        private void ShowPanelEQ(tag_module_header hdr)
        {
            panelEQ = new frmPanelEQ(hdr);
            panelEQ.Closed += delegate (object sen, EventArgs args)
            {
                panelEQ = null;
            };
            panelEQ.ShowDialog();
        }
        #endregion DSP EQ POP

        #region >>Switch Page<<

        /// <summary>
        /// Input section controls and their EQ windows, both indexed by channel and resized
        /// together by loadInputSection. An EQ slot is null while its window is closed.
        /// </summary>
        Digit_DSP_wpf.DSPcontrol.ctrInputSection[] ctrInputSec = new Digit_DSP_wpf.DSPcontrol.ctrInputSection[0];
        frmEQ[] inputEQfrm = new frmEQ[0];
        /// <summary>
        /// Backing fields for the account bindings below; each setter raises its own change.
        /// </summary>
        private bool _bLoginPass;
        private string _bLoginCMDcontext;
        private bool _bManufacture;
        private bool _bCPUid;
        private bool _bAccount;
        private bool _bLockCode;
        private string _bMFid;
        private string _bMFname;
        private string _bMFpresent;
        private bool _bCodeAssets;
        private bool _bPanelEQassets;
        private bool _bDstackEQH;
        private bool _bMultiPC;

        /// <summary>
        /// Rebuilds the input page for inputChannel channels of the current header. The ATT/PAN
        /// refresh runs as a second pass, once every section exists and is on the page.
        /// </summary>
        private void loadInputSection(int inputChannel)
        {
            Array.Resize(ref ctrInputSec, inputChannel);
            Array.Resize(ref inputEQfrm, inputChannel);
            stkInputPage.Children.Clear();
            for (int nIn = 0; nIn < inputChannel; nIn++)
            {
                ctrInputSec[nIn] = new Digit_DSP_wpf.DSPcontrol.ctrInputSection(MainModData, nIn);

                ctrInputSec[nIn].evnEQ += ctrInputEQ;
                ctrInputSec[nIn].evnDataChange += ctrInputDataChange;

                stkInputPage.Children.Add(ctrInputSec[nIn]);
            }
            for (int nIn = 0; nIn < inputChannel; nIn++)
            {
                ctrInputSec[nIn].UpdateModeule(MODULE_TYPE.ATTNAPAN);
            }
        }
        /// <summary>
        /// Passes a change on to the channels in chl, skipping any index beyond the built sections
        /// or null. For SPstudio and EQ_LINK changes, the open EQ windows of the source channel and
        /// of each listed channel also redraw.
        /// </summary>
        private void ctrInputDataChange(kStruct.tag_module_header hdr, int[] chl, kStruct.MODULE_TYPE modType)
        {
            int tmpNum = chl.Length;
            int tmpCtrCh = ctrInputSec.Length;
            for (int n = 0; n < tmpNum; n++)
            {
                if (chl[n] < tmpCtrCh)
                    if (ctrInputSec[chl[n]] != null)
                    {
                        ctrInputSec[chl[n]].UpdateModeule(modType);
                    }

            }
            if (modType == MODULE_TYPE.SPstudio||modType==MODULE_TYPE.EQ_LINK)
            {

                ctrInputFrmUpdate(hdr.chindex, MODULE_TYPE.EQ_PARA);
                for (int n = 0; n < tmpNum; n++)
                {
                    ctrInputFrmUpdate(chl[n], MODULE_TYPE.EQ_PARA);
                }
            }
        }
        /// <summary>
        /// Only EQ_PARA updates do anything; a channel without an open EQ window is skipped.
        /// </summary>
        private void ctrInputFrmUpdate(int chindex, MODULE_TYPE modType)
        {
            if (modType == MODULE_TYPE.EQ_PARA)
                if (inputEQfrm.Length > chindex)
                    if (inputEQfrm[chindex] != null)
                    {
                        inputEQfrm[chindex].UpdateLink();
                        inputEQfrm[chindex].UpdateEQ();
                    }
        }
        /// <summary>
        /// One EQ window per input channel. The first request creates and shows it with its
        /// handlers, and later ones focus it; closing it frees the slot.
        /// </summary>
        private void ctrInputEQ(kStruct.tag_module_header hdr)
        {
            if (inputEQfrm[hdr.chindex] == null)
            {
                inputEQfrm[hdr.chindex] = new frmEQ(hdr);

                inputEQfrm[hdr.chindex].Closed += delegate (object sen, EventArgs args)
                {
                    inputEQfrm[hdr.chindex] = null;
                };
                inputEQfrm[hdr.chindex].EvnChangeEQvalue += InputEQchange;
                inputEQfrm[hdr.chindex].evnTools += CMDtools;
                // The file handler comes from ctrInputSection.EQfile, built around CMDtools.
                inputEQfrm[hdr.chindex].evnEQFile += ctrInputSection.EQfile(CMDtools);
                inputEQfrm[hdr.chindex].UpdateLink();
                inputEQfrm[hdr.chindex].Show();
            }
            else
            {
                inputEQfrm[hdr.chindex].Focus();
            }
        }
        /// <summary>
        /// On a link change, the source and linked sections redraw their link state. Then each
        /// linked channel's open EQ window redraws the changed band; the source channel is not in
        /// chl, so its window is not redrawn here.
        /// </summary>
        private void InputEQchange(kStruct.tag_module_header hdr, int[] chl, int band, kStruct.EQ_CMD paraChange)
        {
            if (paraChange == EQ_CMD.LINK_CH)
            {
                ctrInputSec[hdr.chindex].UpdateModeule(MODULE_TYPE.EQ_LINK);
                for (int n = 0; n < chl.Length; n++)
                {
                    ctrInputSec[chl[n]].UpdateModeule(MODULE_TYPE.EQ_LINK);
                }
            }
            for (int n = 0; n < chl.Length; n++)
            {
                if (inputEQfrm[chl[n]] != null)
                {
                    inputEQfrm[chl[n]].UpdateEQ(band);
                }
            }
        }

        /// <summary>
        /// DEVICE LOAD OUTPUT QGRED
        /// </summary>
        /// <param name="outputChannel"></param>
        private void loadOutputSection(int outputChannel)
        {
            // The output panel is built from the current device and group on the OUTPUT side.
            panelOutput.SetDevicePanel(new kStruct.tag_module_header(MainModData.DeviceID, 0, MainModData.GroupID, SyvoRio.lib.kStruct.IOside.OUTPUT));
        }

        #endregion <<Switch Page>>

        #region <<Configulation Saving>>

        /// <summary>
        /// Setting-tab values shown by the bindings; ShowConfig fills them from pgmConfig.
        /// </summary>
        public string floodTime { get; set; }
        public string vuRefreshRate { get; set; }
        public bool DnetEnable { get; set; }

        public byte SelectLang { get; set; }

        /// <summary>
        /// Copies pgmConfig into the bound setting fields, raising each change. A byte flag equal
        /// to 1 becomes true and any other value false.
        /// </summary>
        private void ShowConfig()
        {
            if (kStruct.pgmConfig.AutoSaveGroup == 1)
                AutoSaveGroup = true;
            else
                AutoSaveGroup = false;
            OnPropertyChanged("AutoSaveGroup");
            if (kStruct.pgmConfig.AutoInsertGroupDevice == 1)
                AutoAddGroup = true;
            else
                AutoAddGroup = false;
            OnPropertyChanged("AutoAddGroup");

            if (kStruct.pgmConfig.Spare[82] == 1)
                DnetEnable = true;
            else
                DnetEnable = false;
            OnPropertyChanged("DnetEnable");

            // The whole flood time in milliseconds, as the box stores it (1500 ms shows as 1500).
            floodTime = ((int)kStruct.pgmConfig.FloodTime.TotalMilliseconds).ToString();
            OnPropertyChanged("floodTime");

            // VU refresh period in milliseconds, as UpdateCtrVU uses it.
            vuRefreshRate = kStruct.pgmConfig.VUrate.ToString();
            OnPropertyChanged("vuRefreshRate");

            SelectLang = (byte)kStruct.pgmConfig.Lang;
            OnPropertyChanged("SelectLang");
        }

        private void cmdDelAutoSave_Click(object sender, RoutedEventArgs e)
        {
            // Deletes this edition's group auto-save file; closing the program writes it again
            // while auto-save is on.
            if (System.IO.File.Exists(pgmDataFile))
            {
                System.IO.File.Delete(pgmDataFile);
            }
        }

        /// <summary>
        /// Stores the map switch in Spare[82] and saves. The flag StartProc1 derives from it is
        /// read only at startup, so the Dnet map follows a change from the next start.
        /// </summary>
        private void chkDnetEnable_Click(object sender, RoutedEventArgs e)
        {
            if (chkDnetEnable.IsChecked == true)
            {
                kStruct.pgmConfig.Spare[82] = 1;
            }
            else
            {
                kStruct.pgmConfig.Spare[82] = 0;
            }
            mwBundle.SaveConfig();
        }

        /// <summary>
        /// Enter commits the flood time in milliseconds. An empty box becomes 20, and text that is
        /// not an integer is ignored; for example "1500" stores 1.5 s.
        /// </summary>
        private void txtFloodTime_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (txtFloodTime.Text == "")
                {
                    txtFloodTime.Text = "20";

                }
                if (!int.TryParse(txtFloodTime.Text, out int tmpVal))
                    return;
                kStruct.pgmConfig.FloodTime = new TimeSpan(0, 0, 0, 0, tmpVal);
                mwBundle.SaveConfig();
            }
        }
        public bool AutoSaveGroup { get; set; } = true;
        public bool AutoAddGroup { get; set; } = true;
        private void chkAutoAddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (chkAutoAddGroup.IsChecked == true)
            {
                kStruct.pgmConfig.AutoInsertGroupDevice = 1;
            }
            else
            {
                kStruct.pgmConfig.AutoInsertGroupDevice = 0;
            }
            mwBundle.SaveConfig();
        }
        /// <summary>
        /// Same commit as Enter, when the box loses focus.
        /// </summary>
        private void txtFloodTime_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtFloodTime.Text == "")
            {
                txtFloodTime.Text = "20";

            }
            if (!int.TryParse(txtFloodTime.Text, out int tmpVal))
                return;
            kStruct.pgmConfig.FloodTime = new TimeSpan(0, 0, 0, 0, tmpVal);
            mwBundle.SaveConfig();
        }
        /// <summary>
        /// Enter commits the VU rate. An empty box becomes 35, and non-integers are ignored. The
        /// (byte) cast keeps the low 8 bits in the default unchecked context, so 300 is stored as
        /// 44. The timer takes the new rate at the next start.
        /// </summary>
        private void txtVUrefreshRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (txtVUrefreshRate.Text == "")
                {
                    txtVUrefreshRate.Text = "35";

                }
                if (!int.TryParse(txtVUrefreshRate.Text, out int tmpVal))
                    return;
                kStruct.pgmConfig.VUrate = (byte)tmpVal;
                mwBundle.SaveConfig();
            }
        }
        /// <summary>
        /// Same commit as Enter, when the box loses focus.
        /// </summary>
        private void txtVUrefreshRate_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtVUrefreshRate.Text == "")
            {
                txtVUrefreshRate.Text = "35";

            }
            if (!int.TryParse(txtVUrefreshRate.Text, out int tmpVal))
                return;
            kStruct.pgmConfig.VUrate = (byte)tmpVal;
            mwBundle.SaveConfig();
        }
        /// <summary>
        /// Language changes are accepted only after startup has marked StartupRDY valid.
        /// </summary>
        private void cboLang_DropDownClosed(object sender, EventArgs e)
        {
            if (DSPdata.DSPtask.StartupRDY != SyvoRio.lib.kSTATE.VAILD_DATA)
                return;
            changLANG(cboLang.SelectedIndex);
        }

        /// <summary>
        /// Index 0 selects English and 1 Chinese. Any other index keeps the current language but
        /// still reloads the theme and dictionaries. The config is saved only once startup is
        /// ready.
        /// </summary>
        private void changLANG(int lang)
        {
            switch (lang)
            {
                case 0:
                    kStruct.pgmConfig.Lang = SyvoRio.lib.kStruct.Language.eng;
                    break;
                case 1:
                    kStruct.pgmConfig.Lang = SyvoRio.lib.kStruct.Language.ch;
                    break;
                default:
                    break;
            }
            SetLang();
            if (DSPdata.DSPtask.StartupRDY == SyvoRio.lib.kSTATE.VAILD_DATA)
            {
                mwBundle.SaveConfig();
            }
        }

        private void chkAutoSaveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (chkAutoSaveGroup.IsChecked == true)
            {
                kStruct.pgmConfig.AutoSaveGroup = 1;
            }
            else
            {
                kStruct.pgmConfig.AutoSaveGroup = 0;
            }
            mwBundle.SaveConfig();
        }




        /// <summary>
        /// Lists every adapter as its name plus a type tag in brackets; a type not listed here gets
        /// no tag. With no adapters the list is left as it was.
        /// </summary>
        private void ShowCboNetworkInterface()
        {
            if (kStruct.InterfaceCount > 0)
            {
                cboInterface.Items.Clear();
                for (int n = 0; n < kStruct.InterfaceCount; n++)
                {
                    string tmpType = "";
                    switch (kStruct.InterfaceList[n].iType)
                    {
                        case Interface_Type.LAN:
                            tmpType = "(LAN)";
                            break;
                        case Interface_Type.GbpsLAN:
                            tmpType = "(Gbps LAN)";
                            break;
                        case Interface_Type.Wireless:
                            tmpType = "(Wireless)";
                            break;
                        case Interface_Type.Loopback:
                            tmpType = "(Loopback)";
                            break;
                        case Interface_Type.Tunnel:
                            tmpType = "(Tunnel)";
                            break;
                        default:
                            break;
                    }
                    cboInterface.Items.Add(kStruct.InterfaceList[n].AdapterName + " " + tmpType);
                }
                // The adapter in use (ManageNetwork chose it by the saved InterfaceMAC) is selected.
                int InterfaceID = kStruct.SelectedNetworkInterface;
                cboInterface.SelectedIndex = InterfaceID;
            }
        }
        public string bInterfaceName { get; set; }
        public string bIPaddress { get; set; }
        public string bMacAddress { get; set; }
        public string bInterfaceDes { get; set; }
        public string bInterfaceSpeed { get; set; }

        /// <summary>
        /// Shows the details of the selected adapter. Speed is in bits per second: 1,000,000,000
        /// shows as "1Gbps", 10,000,000,000 as "10Gbps" and 100,000,000 as "100Mbps".
        /// </summary>
        private void cboInterface_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bInterfaceName = kStruct.InterfaceList[cboInterface.SelectedIndex].AdapterName;
            bIPaddress = kStruct.InterfaceList[cboInterface.SelectedIndex].ipString;
            bMacAddress = kStruct.InterfaceList[cboInterface.SelectedIndex].MACstring;
            bInterfaceDes = kStruct.InterfaceList[cboInterface.SelectedIndex].AdapterDescription;
            double Speed = kStruct.InterfaceList[cboInterface.SelectedIndex].Speed;
            if (Speed >= 1000000000)
            {
                bInterfaceSpeed = (Speed / 1000000000).ToString()+"Gbps";
            }
            else
            {
                bInterfaceSpeed = (Speed / 1000000).ToString() + "Mbps";
            }

            OnPropertyChanged("bInterfaceName");
            OnPropertyChanged("bIPaddress");
            OnPropertyChanged("bMacAddress");
            OnPropertyChanged("bInterfaceDes");
            OnPropertyChanged("bInterfaceSpeed");
        }
        /// <summary>
        /// Shows the interface notice, stores the chosen adapter's MAC as InterfaceMAC, saves, and
        /// closes the main window, so the new adapter applies from the next start.
        /// </summary>
        private void cmdSaveInterface_Click(object sender, RoutedEventArgs e)
        {
            ShowMsgBOX(typeMessage.interfaceSetting);

            byte id = (byte)cboInterface.SelectedIndex;

            kStruct.pgmConfig.InterfaceMAC = kStruct.InterfaceList[(int)id].MACstring;

            mwBundle.SaveConfig();
            this.Close();
        }
        #endregion Configulation

        #region Device Color
        /// <summary>
        /// Turns off the custom colour of every device and sends each change, then redraws the
        /// tiles and meter rows.
        /// </summary>
        private void cmdResetColor_Click(object sender, RoutedEventArgs e)
        {
            for (int n = 0; n < DSPdata.devCount; n++)
            {
                DSPdata.arrDevice[n].devColor.enable = 0;
                ManageDSP.SET_DSP_COLOR(n);
            }
            UpdateDeviceList();
            UpdateDeviceMeterContent();
        }
        #endregion Device Color

        #region << Import and update>>

        /// <summary>
        /// Login works only online and only for a NON_AUTH user; CheckUserlogin returning 1 means
        /// success. The fields are then cleared, the account panel redrawn and the config saved.
        /// </summary>
        private async void cmdLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!kStruct.OnlineRDY)
                return;
            if (kStruct.pgmConfig.UserData.user_type == USER_TYPE.NON_AUTH)
            {

                if (await ConnServer.CheckUserlogin(txtPGMUsername.Text, txtPGMPassword.Password) == 1)
                {
                    txtPGMUsername.Text = "";
                    txtPGMPassword.Password = "";
                    ShowUserLogon();
                    mwBundle.SaveConfig();
                }
                else
                {
                    frmMessageBox frm = new frmMessageBox();
                    frm.showMessage(typeMessage.PasswordFail);
                    frm.ShowDialog();
                }
            }
        }
        private void cmdLogout_Click(object sender, RoutedEventArgs e)
        {
            ConnServer.UserLogout();
            txtPGMUsername.Text = "";
            txtPGMPassword.Password = "";
            mwBundle.SaveConfig();
            ShowUserLogon();
        }

        /// <summary>
        /// Enter in the password box toggles: a NON_AUTH user tries to log in, and any other user
        /// logs out. The config is saved either way, but the account panel is not redrawn here.
        /// </summary>
        private async void txtPGMPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (kStruct.pgmConfig.UserData.user_type == USER_TYPE.NON_AUTH)
                {
                    if (await ConnServer.CheckUserlogin(txtPGMUsername.Text, txtPGMPassword.Password) == 1)
                    {
                        txtPGMUsername.Text = "";
                        txtPGMPassword.Password = "";
                    }
                }
                else
                {
                    ConnServer.UserLogout();
                    txtPGMUsername.Text = "";
                    txtPGMPassword.Password = "";
                }
                mwBundle.SaveConfig();
            }
        }
        /// <summary>
        /// Sends the typed unlock code; the server's answer arrives through ActivateCodeRes.
        /// </summary>
        private void cmdUnlockCode_Click(object sender, RoutedEventArgs e)
        {
            ConnServer.ActivateUnlockCode(txtInsertUnlockCode.Text, ServResponse.HARDCODEcheck);
        }
        /// <summary>
        /// Maps the server's answer (HARDCODEcheck, ACTIVE_OK, DSEQH_check, UNLINK, DISABLE) to a
        /// message; other answers show nothing. The account panel is redrawn in every case.
        /// </summary>
        private void ActivateCodeRes(string code, ServResponse res)
        {
            if (res == ServResponse.HARDCODEcheck)
            {
                ShowMsgBOX(typeMessage.HardcodeUnlocked);
            }
            else if (res == ServResponse.ACTIVE_OK)
            {
                ShowMsgBOX(typeMessage.HardcodeActivated);
            }
            else if (res == ServResponse.DSEQH_check)
            {
                ShowMsgBOX(typeMessage.HardcodeWrong);
            }
            else if (res == ServResponse.UNLINK)
            {
                ShowMsgBOX(typeMessage.UnlockCodeUsed);
            }
            else if (res == ServResponse.DISABLE)
            {
                ShowMsgBOX(typeMessage.UnlockCodeCanceled);
            }
            ShowUserLogon();
        }

        /// <summary>
        /// bLoginFrm is the inverse of bLoginPass. The bLoginPass setter raises both, so the login
        /// form and the account panel swap together.
        /// </summary>
        public bool bLoginFrm { get { return !_bLoginPass; } }
        public bool bLoginPass { get { return _bLoginPass; } set { _bLoginPass = value; OnPropertyChanged("bLoginPass"); OnPropertyChanged("bLoginFrm"); } }

        public string bLoginCMDcontext { get { return _bLoginCMDcontext; } set { _bLoginCMDcontext = value; OnPropertyChanged("bLoginCMDcontext"); } }
        public bool bManufacture { get { return _bManufacture; } set { _bManufacture = value; OnPropertyChanged("bManufacture"); } }
        public bool bCPUid { get { return _bCPUid; } set { _bCPUid = value; OnPropertyChanged("bCPUid"); } }
        public bool bAccount { get { return _bAccount; } set { _bAccount = value; OnPropertyChanged("bAccount"); } }
        public bool bLockCode { get { return _bLockCode; } set { _bLockCode = value; OnPropertyChanged("bLockCode"); } }

        public string bLoginUserName { get { return kStruct.pgmConfig.UserData.user_name; } }
        public string bLoginUserType { get { return kStruct.pgmConfig.UserData.user_type.ToString(); } }
        public string bMFid { get { return _bMFid; } set { _bMFid = value; OnPropertyChanged("bMFid"); } }
        public string bMFname { get { return _bMFname; } set { _bMFname = value; OnPropertyChanged("bMFname"); } }
        public string bMFpresent { get { return _bMFpresent; } set { _bMFpresent = value; OnPropertyChanged("bMFpresent"); } }
        public bool bCodeAssets { get { return _bCodeAssets; } set { _bCodeAssets = value; OnPropertyChanged("bCodeAssets"); } }
        public bool bPanelEQassets { get { return _bPanelEQassets; } set { _bPanelEQassets = value; OnPropertyChanged("bPanelEQassets"); } }
        public bool bDstackEQH { get { return _bDstackEQH; } set { _bDstackEQH = value; OnPropertyChanged("bDstackEQH"); } }
        public bool bMultiPC { get { return _bMultiPC; } set { _bMultiPC = value; OnPropertyChanged("bMultiPC"); } }




        /// <summary>
        /// Redraws the account panel from pgmConfig.UserData, where any user_type above 0 counts as
        /// logged in. Online users get the lock-code area and the three code buttons, manufacturer
        /// or fully activated users their manufacturer details, and the listed types the client ID;
        /// the asset flags come from the config. A logged-out user gets the login form, and the
        /// other flags keep their values.
        /// </summary>
        private void ShowUserLogon()
        {
            bAccount = true;
            bMultiPC = kStruct.MultiDevice;



            if (((int)kStruct.pgmConfig.UserData.user_type) > 0)
            {
                bLoginPass = true;
                OnPropertyChanged("bLoginUserName");
                OnPropertyChanged("bLoginUserType");
                bLoginCMDcontext = "eq_sec_off";

                if (kStruct.OnlineRDY)
                {
                    bLockCode = true;
                    (cmdPanelEQRevoke).Visibility = Visibility.Visible;
                    (cmdDSeqh).Visibility = Visibility.Visible;
                    (cmdMultiPCEnable).Visibility = Visibility.Visible;

                    if (kStruct.pgmConfig.UserData.user_type == USER_TYPE.MANUFACTURER || kStruct.pgmConfig.UserData.user_type == USER_TYPE.FULLACTIVATE)
                    {
                        bManufacture = true;
                        // The manufacturer list is scanned whole, so with duplicate IDs the last
                        // match is shown; with no match the fields keep their earlier values.
                        for (int n = 0; n < kStruct.Manufacturer.Length; n++)
                        {
                            if (kStruct.Manufacturer[n].id == kStruct.pgmConfig.UserData.ManufacturerID)
                            {
                                bMFid = kStruct.Manufacturer[n].id.ToString();
                                bMFname = kStruct.Manufacturer[n].FullName;
                                bMFpresent = kStruct.Manufacturer[n].PresentName;
                            }
                        }
                    }
                }
                else
                {

                    (cmdPanelEQRevoke).Visibility = Visibility.Collapsed;
                    (cmdDSeqh).Visibility = Visibility.Collapsed;
                    (cmdMultiPCEnable).Visibility = Visibility.Collapsed;
                }
                if (kStruct.pgmConfig.UserData.user_type == USER_TYPE.BASIC
                || kStruct.pgmConfig.UserData.user_type == USER_TYPE.MANUFACTURER
                || kStruct.pgmConfig.UserData.user_type == USER_TYPE.FULLACTIVATE
                || kStruct.pgmConfig.UserData.user_type == USER_TYPE.BASIC_LOGIN
                || kStruct.pgmConfig.UserData.user_type == USER_TYPE.PanelEQASSETS)
                {
                    txtClientID.Text = kStruct.CPUID_string;
                    bCPUid = true;
                }

                // The three asset permissions come from the PC config. bCodeAssets is true when
                // any of them is granted, and MultiDevice follows the multi-PC one.
                bPanelEQassets = ConnPC.CheckPCconfig(PGMconfigType.PanelEQ);
                bDstackEQH = ConnPC.CheckPCconfig(PGMconfigType.DstackEQH);
                bMultiPC = ConnPC.CheckPCconfig(PGMconfigType.MULTI_PC);
                kStruct.MultiDevice = bMultiPC;
                if (bPanelEQassets || bDstackEQH || bMultiPC)
                {
                    bCodeAssets = true;
                }
                else
                {
                    bCodeAssets = false;
                }
            }
            else
            {

                bLoginPass = false;
                bManufacture = false;
                bLoginCMDcontext = "edit";

            }
        }
        #endregion Import And update

        #region << Firmware Update >>
        /// <summary>
        /// Asks for confirmation, then tells the device to update to list entry 0 with FwID.
        /// </summary>
        private void UpdateFirmwareListStart(int DevID, int FwID)
        {
            if (ShowMessageBox("FIRMWARE UPDATE ", "Update Firmware TO Version " + DSPdata.DeviceAr[DevID].GETfwVersion(FwID) + "\n" +
                "  Warning! preset data in device will be lost ", true) == ResultMessage.Yes)
            {
                DSPdata.DeviceAr[DevID].cmdUpdateFirmware(0, FwID, false);
            }
        }

        void UpdateFirmwarePreStart(string ip, string firmwarepath, int dspID)
        {
            // The whole file is read and checked by InitialFirmware first. A file for another
            // model or of the wrong size stops the update before any prompt.
            kSTATE tmpState = ConnDSP.InitialFirmware(File.ReadAllBytes(firmwarepath), dspID);
            if (tmpState == kSTATE.Model_not_match)
            {
                frmMessageBox frm = new frmMessageBox();
                frm.showMessage(typeMessage.InvaildFirmwareMAC);
                frm.ShowDialog();
                return;
            }
            else if (tmpState == kSTATE.File_Size_not_match)
            {
                frmMessageBox frm = new frmMessageBox();
                frm.showMessage(typeMessage.InvaildFirmware);
                frm.ShowDialog();
                return;
            }
            ResultMessage tmpResult = ShowMessageBox("FIRMWARE UPDATE", "Update Firmware TO Version " + ConnDSP.FirmwareUpdateVersion + "\n" +
                "  Warning! preset data in device will be lost ", true);
            // Yes updates with OTA allowed, Compact updates with OTA disabled, and any other
            // answer cancels.
            if (tmpResult == ResultMessage.Yes)
            {
                DisableOTAupdate = false;
                UpdateFirmwareStart();
            }
            else if (tmpResult == ResultMessage.Compact)
            {
                DisableOTAupdate = true;
                UpdateFirmwareStart();
            }
        }

        /// <summary>
        /// Set by UpdateFirmwarePreStart. UpdateFirmwareStart reads it for the models it overrides,
        /// including when a boot-mode response starts the update again.
        /// </summary>
        bool DisableOTAupdate = false;
        /// <summary>
        /// Chooses between an OTA and a boot-mode update for ConnDSP.FirmwareUpdateDEVid. The
        /// device's own OTA ability decides, except for model IDs 104 and 108, where
        /// DisableOTAupdate decides. Both paths set the tile mode and queue REFRESH_NEW_DEVICE so
        /// the response timer rebuilds the tile list.
        /// </summary>
        private void UpdateFirmwareStart()
        {
            DSPdata.DSPtask.SetWork(WorkType.UpdateFirmware, ConnDSP.FirmwareUpdateDEVid);
            kSTATE tmpOTA = DSPdata.arrDetail[ConnDSP.FirmwareUpdateDEVid].Device_Ability.OTA_Update;
            if (DSPdata.arrDevice[ConnDSP.FirmwareUpdateDEVid].ModelData.ID == 104 || DSPdata.arrDevice[ConnDSP.FirmwareUpdateDEVid].ModelData.ID == 108)
            {
                if (DisableOTAupdate)
                {
                    tmpOTA = kSTATE.UNKNOW;
                }
                else
                {
                    tmpOTA = kSTATE.READY;
                }
            }
            // OTA: the tile switches to status-only refresh in UpdateDSPAlive while the progress
            // dialog shows and the OTA transfer starts. Otherwise the device is asked to enter
            // boot mode first.
            if (tmpOTA == kSTATE.READY)
            {
                DSPdata.arrDevice[ConnDSP.FirmwareUpdateDEVid].dev_Mode = DEV_MODE.PGMUpdateOTA;
                ConnDSP.CtrRES = Ctr_Responce.REFRESH_NEW_DEVICE;
                kStruct.ProcBar.Content = "Starting BOOTMODE";
                ShowFrmPSB("UPDATE DSP Firmware to Version " + ConnDSP.FirmwareUpdateVersion);
                ConnDSP.UpdateFirmwareOTA();
            }
            else
            {
                DSPdata.arrDevice[ConnDSP.FirmwareUpdateDEVid].dev_Mode = DEV_MODE.NORMAL;
                ConnDSP.CtrRES = Ctr_Responce.REFRESH_NEW_DEVICE;
                kStruct.ProcBar.Content = "Starting Bootmode";
                ConnDSP.StartBootMode();
                ShowFrmPSB("Update DSP Firmware to Version " + ConnDSP.FirmwareUpdateVersion);
            }
        }

        /// <summary>
        /// Asks for confirmation, shows progress with the chosen version and starts the update from
        /// the device's firmware list entry.
        /// </summary>
        private void UpdateFirmwareDeviceList(int DevID, int ListIDX, int FwID)
        {
            if (ShowMessageBox("FIRMWARE UPDATE ", "Update Firmware TO Version " + DSPdata.DeviceAr[DevID].GETfwVersion(FwID) + "\n" +
                "  Warning! preset data in device will be lost ", true) == ResultMessage.Yes)
            {
                StatusBarShow("Update DSP Firmware to Version " + DSPdata.DeviceAr[DevID].DeviceFirmwareList[ListIDX].FirmwareVer.ToString(), "Firmware Update");
                DSPdata.DeviceAr[DevID].cmdUpdateFirmware(ListIDX, FwID, true);
            }
        }
        #endregion << Firmware Update >>

        #region Debug
        private void chkfwPass_Click(object sender, RoutedEventArgs e)
        {

        }

        private void chkfwFirm_Click(object sender, RoutedEventArgs e)
        {

        }


        #region << DSP data >>
        /// <summary>
        /// Refreshes the program data from the server. ThreadProc fills the progress bar on its own
        /// thread over about 5 s, independent of the server requests, which run here one after
        /// another. Every known device then re-reads its firmware list.
        /// </summary>
        private void cmdDBupdate_Click(object sender, RoutedEventArgs e)
        {

            ShowFrmPSB("Update Program Data");
            Thread WaitingThread = new Thread(ThreadProc);
            WaitingThread.Start();
            ConnServer.ServDataCheck();
            ConnServer.SendDSPsearchFile(true);
            bFileDBversion = kStruct.dspDBheaderFile.ver.ToString() + '.' + kStruct.DeviceModelLIB.Length.ToString();
            OnPropertyChanged("bFileDBversion");
            ConnServer.REQ_DSP_MAC();
            ConnServer.REQ_CFG_MAC();
            FirmwareManage.REQ_LIS_FIRMWARE();
            if (DSPdata.devCount > 0)
            {
                for (int n = 0; n < DSPdata.devCount; n++)
                {
                    DSPdata.DeviceAr[n].FirmwareInitial();
                }
            }
        }
        /// <summary>
        /// Raises ProcBar.Value 100 times in 50 ms steps from wherever it stands, then finishes the
        /// bar.
        /// </summary>
        public static void ThreadProc()
        {
            for (int n = 0; n < 100; n++)
            {
                kStruct.ProcBar.Value++;
                System.Threading.Thread.Sleep(50);
            }
            kStruct.ProcBar.Finish();
        }

        #endregion << DSP data >>

        private void BtnOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            btnOpenMenu.Visibility = Visibility.Collapsed;
            btnCloseMenu.Visibility = Visibility.Visible;
        }

        private void BtnCloseMenu_Click(object sender, RoutedEventArgs e)
        {
            btnOpenMenu.Visibility = Visibility.Visible;
            btnCloseMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the window be dragged from any point. DragMove throws unless the left button is
        /// down, hence the check.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void cmdLoadBinary_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.Filter = kStruct.FirmwareFileDialogFilter;
            if (opf.ShowDialog() == false)
            {
                return;
            }
            txtBinaryPath.Text = opf.FileName;
            // The firmware type is the device model; the list follows DeviceModelLIB order.
            cboFirmwareType.Items.Clear();
            for (int n = 0; n < kStruct.DeviceModelLIB.Length; n++)
            {
                cboFirmwareType.Items.Add(kStruct.DeviceModelLIB[n].ID.ToString() + " " + kStruct.DeviceModelLIB[n].ProductName);
            }
        }

        /// <summary>
        /// Writes the binary as one tag_Firmware, the struct-sized form FirmwareUpdate.initialData
        /// and ConnDSP.InitialFirmware read: model, version ("version.build", at most 7
        /// characters), image size and the image in the data field.
        /// </summary>
        private void cmdSaveDGF_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written without an existing binary and a chosen model, or when the binary
            // exceeds FirmwareDataSize.
            if (!System.IO.File.Exists(txtBinaryPath.Text) || cboFirmwareType.SelectedIndex < 0)
            {
                return;
            }
            byte[] bin = System.IO.File.ReadAllBytes(txtBinaryPath.Text);
            if (bin.Length > kStruct.FirmwareDataSize)
            {
                return;
            }
            // Version and build are joined with a dot, so "1.2" and "3" give "1.2.3"; an empty
            // build leaves the version as it is.
            string tmpVer = txtFirmwareVersion.Text.Trim();
            if (txtFirmwareBuild.Text.Trim() != "")
            {
                tmpVer = tmpVer + "." + txtFirmwareBuild.Text.Trim();
            }
            kStruct.tag_Firmware fw = new kStruct.tag_Firmware();
            fw.ModelType = kStruct.DeviceModelLIB[cboFirmwareType.SelectedIndex].ID;
            fw.ver = kStruct.trimStringtoChar(tmpVer, 8);
            fw.binSize = bin.Length;
            // The image is copied into a FirmwareDataSize buffer, zero-filled after binSize bytes,
            // and encoded. The whole serialised struct is encoded again when written.
            fw.data = new byte[kStruct.FirmwareDataSize];
            Array.Copy(bin, fw.data, bin.Length);
            fw.data = kStruct.enCodeFileByte(fw.data);

            Microsoft.Win32.SaveFileDialog opf = new Microsoft.Win32.SaveFileDialog();
            opf.Filter = kStruct.FirmwareFileDialogFilter;
            if (opf.ShowDialog() == false)
            {
                return;
            }
            System.IO.File.WriteAllBytes(opf.FileName, kStruct.enCodeFileByte(TConvert.StructToBytes(fw)));
            txtSaveFirmwarePath.Text = opf.FileName;
        }

        #region << Form set default data >>
        /// <summary>
        /// Rejects typed text that contains anything other than digits, '.' or '-'.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtCurPreset_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        #endregion << Form set default data >>
        #endregion Debug

        /// <summary>
        /// Saves the VU scale choice and switches kStruct.dBdisplay to the matching constants: dBFS
        /// here, VU in radSettingdbVU_Checked.
        /// </summary>
        private void radSettingdbfs_Checked(object sender, RoutedEventArgs e)
        {
            kStruct.pgmConfig.VUtype = 0;
            mwBundle.SaveConfig();
            kStruct.dBdisplay = TConvert.dbfsConst();
        }
        private void radSettingdbVU_Checked(object sender, RoutedEventArgs e)
        {
            kStruct.pgmConfig.VUtype = 1;
            mwBundle.SaveConfig();
            kStruct.dBdisplay = TConvert.dbVUConst();
        }
        private void cmdSignIN_Click(object sender, RoutedEventArgs e)
        {

        }

        private void chkSyncColor_Click(object sender, RoutedEventArgs e)
        {
            // Asks every device for its stored colour; each reply replaces devColor and the tiles
            // redraw from it.
            if (chkSyncColor.IsChecked != true)
                return;
            for (int n = 0; n < DSPdata.devCount; n++)
            {
                ManageDSP.GET_DSP_COLOR(DSPdata.arrDevice[n].devIPstring);
            }
        }

        /// <summary>
        /// Each of these three buttons sends its fixed code with DSEQH_check, and ActivateCodeRes
        /// shows the answer.
        /// </summary>
        private void cmdDSeqh_Click(object sender, RoutedEventArgs e)
        {
            ConnServer.ActivateUnlockCode("2", ServResponse.DSEQH_check);
        }

        private void cmdPanelEQRevoke_Click(object sender, RoutedEventArgs e)
        {
            ConnServer.ActivateUnlockCode("1", ServResponse.DSEQH_check);
        }
        private void cmdMultiPCEnable_Click(object sender, RoutedEventArgs e)
        {
            ConnServer.ActivateUnlockCode("3", ServResponse.DSEQH_check);
        }

        #region << Create Code >>
        public List<string> ulc
        {
            get;
            set;
        }
        private void cmdCreateLockCode_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SendToServer_Click(object sender, RoutedEventArgs e)
        {

        }


        private void SaveToFile_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion






        private void cmdFrmHeader_evnExit()
        {
            this.Close();
        }

        /// <summary>
        /// Toggles between maximised and normal; a minimised window is left alone.
        /// </summary>
        private void cmdFrmHeader_evnMaximize()
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void cmdFrmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }



        /// <summary>
        /// A search starts only while no progress operation is running.
        /// </summary>
        private void cmdFrmHeader_evnSearchDevice()
        {
            if (kStruct.ProcBar.State == ProcessState.Completed)
            {
                SearchDeviceBoardCast();
            }
        }


        #region <<<<<<Custom Object>>>>>

        /// <summary>
        /// Test slider readouts: the linear and log values are shown, and the labelled slider
        /// follows the log value.
        /// </summary>
        private void ctrSlider_evnSldChange(double sldValue, double logValue)
        {
            txtsli.Text = sldValue.ToString();
            txtslilog.Text = logValue.ToString();
            sliLabel.dbValue = logValue;
        }

        private void sliLabel_evnSldChange(double sldValue, double logValue)
        {
            txtsli.Text = sldValue.ToString();
            txtslilog.Text = logValue.ToString();
        }

        /// <summary>
        /// Test meters. Negative slider values are clamped to 0 and then offset by each scale's
        /// ValueMin, so slider 0 maps to the ValueMin of both the dBFS and VU scales.
        /// </summary>
        private void SldTest_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int tmpVal = (int)sldTest.Value;
            if (tmpVal < 0)
                tmpVal = 0;
            txttestvalue.Text = sldTest.Value.ToString();
            psbDBFS.Value = TConvert.Value2VU((tmpVal + kStruct.dbfsConst.ValueMin), kStruct.dbfsConst);
            txttestDBFS.Text = ((int)(psbDBFS.Value)).ToString() + "dBfs";
            psbDBVU.Value = TConvert.Value2VU((tmpVal + kStruct.dbvuConst.ValueMin), kStruct.dbvuConst);
            txttestDBVU.Text = ((int)(psbDBVU.Value)).ToString() + "dbVU";
            ctrVUtest.posvalue = (int)sldTest.Value;
        }
        #endregion


        private void cmdSaveUsername_Click(object sender, RoutedEventArgs e)
        {

        }
        private delegate void SetTextCallback(string text);

        private delegate void levelCallback(int level);

        public static ConnPC.tag_pcData tmpPCdata = new ConnPC.tag_pcData();
        public static byte kParametric = 0;
        public static bool EditComplete = false;
        /// <summary>
        /// Theme test buttons: the first applies the current OEM with Chinese, the second the
        /// default OEM with English.
        /// </summary>
        private void Test_Button_Click(object sender, RoutedEventArgs e)
        {
            ThemeControl.CurrentTheme = (App.Current as App).ChangeTheme(kStruct.OEMid, kStruct.Language.ch);
        }

        private void Test2_Button_Click(object sender, RoutedEventArgs e)
        {
            ThemeControl.CurrentTheme = (App.Current as App).ChangeTheme(OEMname.DEFAULT, kStruct.Language.eng);
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
