/*
 * Drives the editor window for one Blue Art device. The constructor builds either a Pro or a
 * standard input editor, chosen by the device's sub-type. A DispatcherTimer tick then walks a
 * start-up state machine: wait for scene data, create the input channels, create the output
 * editors one at a time, fade in, and do a first full refresh. After FINISH, each tick compares
 * the scene, name, gain and response counters in DSPdata with cached copies, refreshes only the
 * editors that changed, and pushes meter levels. cmdUpdate and ThemeChange only record pending
 * work, which UpdateRes applies on the next tick and then resets. A mono/stereo toggle sends link
 * commands to output pairs, clears the outputs and rebuilds them through the same wait stage as
 * start-up.
 */
using DSP.Controls.Device;
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Represents a window for controlling Blue Art audio devices, providing input, output, and device-specific controls with integrated theming and real-time status updates.
    /// </summary>
    /// <remarks>The frmBlueArt class encapsulates the user interface and logic for interacting with Blue Art
    /// audio hardware. It supports multiple device models and sub-models, dynamically manages input and output channels,
    /// and reflects device status and metering information through the window's controls. This class is designed for use
    /// in audio control panels where real-time feedback and device configuration are required. All updates and user
    /// interactions are handled on the UI thread, and updates are timed for responsive monitoring. The window is
    /// suitable for integration into larger Blue Art control applications.</remarks>
    public partial class frmBlueArt : Window
    {
        /// <summary>
        /// Read from the device table on every access, so it reflects the device's current
        /// sub-model byte rather than a value captured at construction.
        /// </summary>
        private byte DstackModule => DSPdata.arrDevice[moddata.DeviceID].DeviceDetail.SubModel;
        /// <summary>
        /// Identifies the device this window edits; the int constructor fills DeviceID and zeroes
        /// chindex and GroupID, and the same header is handed to every output editor.
        /// </summary>
        private SyvoRio.lib.kStruct.tag_module_header moddata;
        /// <summary>
        /// Fires every ConfigService.FloodTime and carries both the start-up sequence and the live
        /// refresh, so all work in this window is paced by this one timer.
        /// </summary>
        private DispatcherTimer UpdateCtrVU = new DispatcherTimer();
        public int SceneLoaded = 0;
        private bool frmLoaded = false;
        /// <summary>
        /// Starts as an empty array rather than null, so the Length loops in UpdateFRM and the
        /// theme branch do nothing before outputs exist; only this array or ctrProOutput is ever
        /// filled, depending on dev_type_sub.
        /// </summary>
        private BlueArtOutputEditor[] ctrOutput = new BlueArtOutputEditor[] { };
        private SyvoRio.lib.kStruct.DstackModel subModel;
        private SyvoRio.lib.kStruct.Device_SubModel devSubModel;
        /// <summary>
        /// The int constructor creates exactly one of ctrInput and ctrProInput and leaves the other
        /// null, which is why every use is behind a dev_type_sub check.
        /// </summary>
        private BlueArtInputEditor ctrInput;
        private BlueArtProInputEditor ctrProInput;
        private SyvoRio.lib.kStruct.Device_TYPE_sub dev_type_sub;
        private BlueArtProOutputEditor[] ctrProOutput = new BlueArtProOutputEditor[] { };
        private SyvoRio.lib.tag_Device_RES device_RES = new tag_Device_RES(0);

        /// <summary>
        /// Occurs when a tool-related command is issued.
        /// </summary>
        public event ToolsCommand? evnTools;
        /// <summary>
        /// Represents the possible sequence stages during the start-up process.
        /// </summary>
        /// <remarks>Use this enumeration to track and manage the progression of operations when
        /// initializing input and output components, updating display states, and finalizing the start-up sequence. Each
        /// value indicates a specific phase in the process, enabling distinct handling or monitoring of each
        /// stage.</remarks>
        private enum StartSEQ : byte
        {
            /// <summary>
            /// Represents the initial state or starting point of a process.
            /// </summary>
            INIT,
            /// <summary>
            /// Represents the state in which the system is in the process of creating an input device.
            /// </summary>
            CreateINPUT,
            /// <summary>
            /// Set at the start of the CreateINPUT step, which then moves on to CreateOUTPUT within
            /// the same tick, so the tick never handles this state.
            /// </summary>
            CreateINPUT_wait,
            CreateOUTPUT,
            /// <summary>
            /// Left only through the CreateOutputCount setter, once the last output editor has been
            /// counted.
            /// </summary>
            CREATEOUTPUT_wait,
            CreateOutput_Success,
            /// <summary>
            /// Represents a state in which the user interface display status is set or updated.
            /// </summary>
            UpdateFRM,
            /// <summary>
            /// Left only when the fade-in animation started in CreateOutput_Success completes.
            /// </summary>
            UpdateFRM_wait,
            FINISH
        }
        /// <summary>
        /// Changed only by the timer tick, the CreateOutputCount setter, the fade-in completion and
        /// the mono rebuild.
        /// </summary>
        private StartSEQ SEQ = StartSEQ.INIT;
        /// <summary>
        /// Last SceneLoad counter seen; a larger value on the device gates start-up steps, and any
        /// difference after FINISH triggers a full refresh.
        /// </summary>
        int CurrentScene = 0;
        /// <summary>
        /// Last NameRes counter seen; a change makes the input editor rebuild its preset outline.
        /// </summary>
        int CurrentName = 0;

        /// <summary>
        /// Initializes a new instance of the frmBlueArt class.
        /// </summary>
        public frmBlueArt()
        {
            InitializeComponent();
        }

        private long tmpStartupTime;
        /// <summary>
        /// These three hold the pending command recorded by cmdUpdate or ThemeChange; UpdateRes
        /// acts on DSP_MODULE and then resets all three.
        /// </summary>
        private IOside DSP_IOSIDE;
        private MODULE_TYPE DSP_MODULE = MODULE_TYPE.NONE;
        private DSP_Responce DSP_RES = DSP_Responce.UPDATE;
        /// <summary>
        /// Last seen response counters; a mismatch with the values in DSPdata means the device sent
        /// new data since the previous tick.
        /// </summary>
        private int tmpDeviceRES = 0;
        private int tmpInputGainRES = 0;
        /// <summary>
        /// Last seen connection mode, used to detect a change of mode and a return from OFFLINE.
        /// </summary>
        private DEV_MODE tmpDeviceMode;
        /// <summary>
        /// Number of output editors to build, either StereoPort or OutputPort; it also bounds the
        /// meter, routing and response loops.
        /// </summary>
        private int targetOutput;
        /// <summary>
        /// True when one editor exists per output port; UpdateData then uses the response channel
        /// directly as an array index.
        /// </summary>
        private bool MonoMode;
        /// <summary>
        /// Off until the start-up sequence reaches FINISH; editors can switch it through the VU
        /// enable and disable tool commands.
        /// </summary>
        private bool EnableVU;
        /// <summary>
        /// Initializes a new instance of the frmBlueArt class using the specified module header.
        /// </summary>
        /// <param name="hdr">The module header to initialize the instance with.</param>
        public frmBlueArt(tag_module_header hdr)
        {
            // This overload builds no input editor and never starts the timer, so the start-up
            // sequence does not run for a window created this way.
            tmpStartupTime = LoopCount;
            InitializeComponent();
            moddata = hdr;
        }

        /// <summary>
        /// Initializes a new instance of the frmBlueArt class and configures the user interface for the specified device.
        /// </summary>
        /// <param name="deviceID">The unique identifier of the device to control. Must correspond to a valid connected device.</param>
        public frmBlueArt(int deviceID)
        {
            tmpStartupTime = LoopCount;
            InitializeComponent();
            // Keeps the window invisible until the fade-in in the CreateOutput_Success step.
            this.Opacity = 0;
            moddata.DeviceID = deviceID;
            moddata.chindex = 0;
            moddata.GroupID = 0;

            // With SceneLoad 0, CurrentScene is cached as 0 and a scene load is requested, so INIT
            // waits for the counter to reach 1. With SceneLoad already 3, CurrentScene stays 0 and
            // INIT advances on the first tick.
            if (DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad < 1)
            {
                CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
                ConnDSP.LoadSceneAsync(moddata.DeviceID);
            }
            Title = DSPdata.arrDevice[moddata.DeviceID].devName;

            // Supplies port counts and model names for standard devices; Pro devices take their
            // counts from devSubModel instead.
            subModel = new SyvoRio.lib.kStruct.DstackModel(DstackModule);
            dev_type_sub = DSPdata.arrDevice[moddata.DeviceID].ModelData.DeviceTYPE_sub;

            if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)//PRO
            {
                // Per-sub-model data for Pro devices; its input and DSP output counts size the
                // ports and output editors built later.
                devSubModel = DSPdata.GETsubModelData(moddata);
                ctrProInput = new BlueArtProInputEditor();
                ctrProInput.devSubModel = devSubModel.SubModelName;
                // Mouse, exit and minimise events from the input editor's header are routed to the
                // window's own drag, close and minimise handlers.
                ctrProInput.MousePosChanged += Grid_MouseDown;
                ctrProInput.evnExit += FormHeader_evnExit;
                ctrProInput.evnMinisize += FormHeader_evnMinisize;
                ctrProInput.evnDataChange += cmd_evnDataChange;
                ctrProInput.evnTools += cmd_evnTools;
                grdInput.Children.Add(ctrProInput);
            }
            else//Other
            {
                ctrInput = new BlueArtInputEditor();
                ctrInput.MousePosChanged += Grid_MouseDown;
                ctrInput.evnExit += FormHeader_evnExit;
                ctrInput.evnMinisize += FormHeader_evnMinisize;
                ctrInput.evnTools += cmd_evnTools;
                ctrInput.evnDataChange += cmd_evnDataChange;
                grdInput.Children.Add(ctrInput);
            }

            UpdateCtrVU.Tick += updateVU_Tick;
            UpdateCtrVU.Interval = ConfigService.FloodTime;

            // Clearing first leaves the current theme dictionary as the only merged resource set;
            // later theme changes repeat these two steps in UpdateRes.
            Resources.Clear();
            Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);

            // This is a static event, so the window stays referenced until OnClosed detaches the
            // handler.
            Themes.ThemeControl.evnThemeChangeX += ThemeChange;
            UpdateCtrVU.Start();
        }
        /// <summary>
        /// Only records the change; the resources are swapped and the editors refreshed in
        /// UpdateRes on the next timer tick.
        /// </summary>
        void ThemeChange(ResourceDictionary theme)
        {
            DSP_MODULE = MODULE_TYPE.THEME;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // UpdateFRM returns immediately until this is set, so refreshes requested before the
            // window has loaded do nothing and do not finish the progress bar.
            frmLoaded = true;
        }

        /// <summary>
        /// Each tick runs exactly one branch, chosen by SEQ. Every start-up stage except the two
        /// waits is handled here, and FINISH does the live refresh.
        /// </summary>
        private void updateVU_Tick(object? sender, EventArgs e)
        {
            //ต้องเช็คก่อน
            if (ClosedStart)
            {
                Close();
            }

            if (SEQ == StartSEQ.FINISH)
            {
                try
                {
                    // A scene change takes priority and returns early, so that tick skips meters
                    // and responses. A name change is checked next and also returns.
                    if (CurrentScene != DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad)
                    {
                        CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
                        UpdateFRM();
                        return;
                    }
                    else if (CurrentName != DSPdata.DeviceAr[moddata.DeviceID].Response.NameRes)
                    {
                        CurrentName = DSPdata.DeviceAr[moddata.DeviceID].Response.NameRes;
                        if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                        {
                            ctrProInput.UpdateData(MODULE_TYPE.PresetOutline);
                        }
                        else
                        {
                            ctrInput.UpdateData(MODULE_TYPE.PresetOutline);
                        }
                        return;
                    }

                    UpdateVU();
                    UpdateRes();
                }
                catch (Exception ex)
                {
                    // The timer keeps running after the message, so the next tick tries the
                    // refresh again.
                    MessageBox.Show("frm Blue Art " + ex.Message);
                }
            }
            else if (SEQ == StartSEQ.INIT)
            {
                ProcBar.INCtab();
                // The device's scene counter must exceed the cached one before any editors are
                // built, so channel creation works on loaded scene data.
                if (DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad > CurrentScene)
                {
                    SEQ = StartSEQ.CreateINPUT;
                }
            }
            else if (SEQ == StartSEQ.CreateINPUT)
            {
                // The whole input build happens within this tick, so the wait state marks only the
                // step in progress.
                SEQ = StartSEQ.CreateINPUT_wait;
                ProcBar.INCtab();
                //Create CONTROL_Input Component
                var N = LoopCount;
                if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                {
                    ctrProInput.CreateChannel(moddata);
                    // The Pro input editor gets one port per analog plus digital input; for
                    // example, 4 analog and 2 digital give 6 ports.
                    ctrProInput.CreatePort(devSubModel.Port_Input_Analog + devSubModel.Port_Input_Digital);
                }
                else
                {
                    ctrInput.CreateChannel(moddata);
                    ctrInput.CreatePreset();
                }
                SEQ = StartSEQ.CreateOUTPUT;
            }
            else if (SEQ == StartSEQ.CreateOUTPUT)
            {
                //Update Value FRM
                ProcBar.INCtab();

                //Create CONTROL_Output Component
                SEQ = StartSEQ.CREATEOUTPUT_wait;
                // SEQ moves to the wait state before the call, so later ticks do not start a
                // second build; CreateOutputCtr returns at its first await while the editors are
                // still being created.
                CreateOutputCtr();
            }
            else if (SEQ == StartSEQ.CreateOutput_Success)
            {
                // Setting the wait state first lets ticks during the one-second fade do nothing,
                // until the animation's Completed handler moves on to UpdateFRM.
                SEQ = StartSEQ.UpdateFRM_wait;

                //Update Value FRM
                ProcBar.INCtab();

                DoubleAnimation fadeInAnimation = new DoubleAnimation();
                fadeInAnimation.From = 0;
                fadeInAnimation.To = 1;
                fadeInAnimation.Duration = TimeSpan.FromSeconds(1);
                fadeInAnimation.Completed += (s, i) =>
                {
                    SEQ = StartSEQ.UpdateFRM;
                };
                this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            }
            else if (SEQ == StartSEQ.UpdateFRM)
            {
                // Proceeds only while the device's scene counter is ahead of the cached one. After
                // a mono rebuild, CurrentScene is 0, so any loaded scene passes.
                if (CurrentScene < DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad)
                {
                    SEQ = StartSEQ.FINISH;
                    //Update Value FRM
                    ProcBar.INCtab();
                    CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
                    // The full refresh comes before the meters are enabled, so level updates start
                    // only after the editors hold current data.
                    UpdateFRM();
                    CenterScreen();
                    EnableVU = true;
                }
            }
        }

        /// <summary>
        /// On a 1080-pixel-high, 1920-pixel-wide screen with a 1200-pixel-wide window, Height
        /// becomes 1026, Left becomes 360, and Top is 0.
        /// </summary>
        private void CenterScreen()
        {
            this.Height = SystemParameters.PrimaryScreenHeight * 0.95;
            this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            this.Top = 0;
        }

        #region DataProcessing
        /// <summary>
        /// Three stages per tick: track the connection mode, then read one changed response counter
        /// when no command is pending, then apply the pending command and reset it.
        /// </summary>
        private void UpdateRes()
        {
            if (tmpDeviceMode != DSPdata.arrDevice[moddata.DeviceID].dev_Mode)
            {
                bool reConnect = false;
                // Only a return from OFFLINE triggers the restart and scene reload; a change from
                // any other non-enabled mode to ENABLE just hides the overlay.
                if (tmpDeviceMode == DEV_MODE.OFFLINE)
                {
                    reConnect = true;
                }

                tmpDeviceMode = DSPdata.arrDevice[moddata.DeviceID].dev_Mode;

                if (tmpDeviceMode != DEV_MODE.ENABLE)
                {
                    // Any mode other than ENABLE shows the offline overlay.
                    borOffline.Visibility = Visibility.Visible;
                }
                else
                {
                    borOffline.Visibility = Visibility.Collapsed;
                    if (reConnect)
                    {
                        evnTools?.Invoke(moddata, MODULE_TYPE.TABS_NAV, kCOMMAND.RESTART);
                        // This call is synchronous, unlike the LoadSceneAsync call in the
                        // constructor, so the tick waits for it.
                        ConnDSP.LoadScene(moddata.DeviceID);
                    }

                }
            }

            if (DSP_MODULE == MODULE_TYPE.NONE)
            {
                // The input gain is checked before the general counter, and each early return
                // handles at most one response per tick; the other counter is picked up on a later
                // tick.
                if (DSPdata.DeviceAr[moddata.DeviceID].Response.InputGain != tmpInputGainRES)
                {
                    tmpInputGainRES = DSPdata.DeviceAr[moddata.DeviceID].Response.InputGain;
                    UpdateData(IOside.INPUT, MODULE_TYPE.GAIN);

                    return;
                }
                else if (DSPdata.DeviceAr[moddata.DeviceID].Response.RESupdate != tmpDeviceRES)
                {
                    tmpDeviceRES = DSPdata.DeviceAr[moddata.DeviceID].Response.RESupdate;
                    // The command carried by the response is converted to a module type, RESside
                    // picks the input or output editors, and SetResponse then clears the device's
                    // response.
                    var modtype = SyvoRio.lib.kStruct.ModuleTypeConverter(DSPdata.DeviceAr[moddata.DeviceID].REScmd);
                    UpdateData(DSPdata.DeviceAr[moddata.DeviceID].Response.RESside, modtype);
                    DSPdata.DeviceAr[moddata.DeviceID].SetResponse(Ctr_Responce.NONE);
                    return;
                }
            }

            if (DSP_MODULE == MODULE_TYPE.CLOSE)
            {
                UpdateCtrVU.Stop();
                Close();
            }
            else if (DSP_MODULE == MODULE_TYPE.RESTART)
            {
                UpdateFRM();
            }
            else if (DSP_MODULE == MODULE_TYPE.ACTIVATE)
            {
                Activate();
            }
            else if (DSP_MODULE == MODULE_TYPE.PresetOutline)
            {
                // Only the standard input editor rebuilds its preset list here; Pro devices ignore
                // this command.
                if (dev_type_sub != Device_TYPE_sub.BlueArtPRO)
                {
                    ctrInput.CreatePreset();
                }
            }
            else if (DSP_MODULE == MODULE_TYPE.THEME)
            {
                Resources.Clear();
                Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
                if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                {
                    ctrProInput.ThemeChange();
                }
                else
                {
                    // The standard editor's model name follows the software language, so a theme
                    // change also refreshes the name.
                    if (ConfigService.SWlang == LangType.TH)
                    {
                        ctrInput.SubModelName = subModel.ModelNameTH;
                    }
                    else
                    {
                        ctrInput.SubModelName = subModel.ModelName;
                    }
                    ctrInput.ThemeChange();
                    for (byte i=0; i<ctrOutput.Length; i++)
                    {
                        ctrOutput[i].ThemeChange();
                    }
                }
            }

            // Resetting after each pass means a recorded command acts once; DSP_RES and DSP_IOSIDE
            // return to their defaults whether or not they were used.
            DSP_RES = DSP_Responce.UPDATE;
            DSP_IOSIDE = IOside.CHANNEL;
            DSP_MODULE = MODULE_TYPE.NONE;
        }
        #endregion

        /// <summary>
        /// The cmdUpdate overloads only record what to do; nothing happens until UpdateRes runs on
        /// the next timer tick.
        /// </summary>
        public void cmdUpdate(MODULE_TYPE modType)
        {
            DSP_MODULE = modType;
        }

        public void cmdUpdate(MODULE_TYPE modType, IOside IO)
        {
            DSP_IOSIDE = IO;
            DSP_MODULE = modType;
        }

        public void cmdUpdate(DSP_Responce res)
        {
            DSP_RES = res;
            DSP_MODULE = MODULE_TYPE.DEV_RES;
        }

        /// <summary>
        /// Number of output editors finished in the current build; the setter ends
        /// CREATEOUTPUT_wait.
        /// </summary>
        int _CreateOutputCount = 0;
        private int CreateOutputCount
        {
            get { return _CreateOutputCount; }
            // Reaching targetOutput is the only way the startup sequence leaves CREATEOUTPUT_wait.
            // A link rebuild (Mono) also waits in CREATEOUTPUT_wait, so it replays the fade-in
            // stages from CreateOutput_Success.
            set
            {
                _CreateOutputCount = value;
                // With targetOutput 8, the eighth increment moves SEQ to CreateOutput_Success and
                // sets the progress bar to 80.
                if (_CreateOutputCount == targetOutput)
                {
                    SEQ = StartSEQ.CreateOutput_Success;
                    ProcBar.Value = 80f;
                }
            }
        }

        /// <summary>
        /// Chooses port counts by sub-type, decides the stereo layout, sizes the editor array, and
        /// creates one editor per await, so each starts only after the previous one has been added.
        /// </summary>
        private async void CreateOutputCtr()
        {
            // Writes the backing field rather than the property, so the reset does not run the
            // completion check against the previous targetOutput.
            _CreateOutputCount = 0;

            int StereoPort = 0;
            int OutputPort = 0;
            if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
            {
                StereoPort = devSubModel.Output_DSP_Stereo;
                OutputPort = devSubModel.Output_DSP;
            }
            else
            {
                StereoPort = subModel.StereoPort;
                OutputPort = subModel.OutputPort;
            }

            ProcBar.TabValue = (StereoPort / 60) * 100;

            bool stereo = false;
            // A stereo layout is used only for standard devices whose first output has a nonzero
            // Link. For example, with OutputPort 8 and StereoPort 4, a linked device gets 4 stereo
            // editors and an unlinked one gets 8. Pro devices always get one editor per DSP
            // output.
            if (DSPdata.arrDevice[moddata.DeviceID].OutputData[0].Link != 0 && dev_type_sub != Device_TYPE_sub.BlueArtPRO)
            {
                MonoMode = false;
                targetOutput = StereoPort;
                stereo = true;
            }
            else
            {
                MonoMode = true;
                targetOutput = OutputPort;
            }

            if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
            {
                // The array is sized to targetOutput before creation, so every index i used by the
                // create calls and by later loops is in range.
                Array.Resize(ref ctrProOutput, (int)targetOutput);
                for (byte i = 0; i < targetOutput; i++)
                {
                    await CreateProOutput(i, stereo);
                }
            }
            else
            {
                Array.Resize(ref ctrOutput, (int)targetOutput);
                for (byte i = 0; i < targetOutput; i++)
                {
                    await CreateOutput(i, stereo);
                }
            }
        }

        /// <summary>
        /// The editor is built and added to stkOutput on the UI thread through Dispatcher.Invoke.
        /// The count and progress increments then run on the thread-pool thread, so the setter can
        /// change SEQ from there.
        /// </summary>
        private async Task<bool> CreateProOutput(byte i, bool stereo)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(new System.Action(() =>
                {
                    ctrProOutput[i] = new BlueArtProOutputEditor(moddata, i, DstackModule);
                    ctrProOutput[i].evnTools += cmd_evnTools;
                    // Channel-mode changes reported by a Pro output editor come back through
                    // evnOutputRouting to refresh that editor.
                    ctrProOutput[i].evnChannelModeType += evnOutputRouting;
                    stkOutput.Children.Add(ctrProOutput[i]);
                }));
                CreateOutputCount++;
                ProcBar.INCtab();
            });
            return true;
        }

        private async Task<bool> CreateOutput(byte i, bool stereo)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(new System.Action(() =>
                {
                    // Standard editors receive the stereo flag, which decides whether each one
                    // stands for a linked pair.
                    ctrOutput[i] = new BlueArtOutputEditor(moddata, i, DstackModule, stereo);
                    ctrOutput[i].evnTools += cmd_evnTools;
                    stkOutput.Children.Add(ctrOutput[i]);
                }));
                CreateOutputCount++;
                ProcBar.INCtab();
            });
            return true;
        }

        /// <summary>
        /// Ignores indices at or beyond targetOutput and slots not yet filled, since routing events
        /// can arrive while the outputs are still being built.
        /// </summary>
        private void evnOutputRouting(int chindex, bool isStereo)
        {
            if (chindex < targetOutput)
            {
                if (ctrProOutput[chindex] != null)
                {
                    ctrProOutput[chindex].UpdateCHmode();
                }
            }
        }
        /// <summary>
        /// Input-side sides, including gain, phantom power and the port kinds, go to the input
        /// editor. OUTPUT goes to the editor for the device's response channel RESch. Any other
        /// side is ignored.
        /// </summary>
        private void UpdateData(IOside IO, MODULE_TYPE modType)
        {
            if (IO == IOside.INPUT || IO == IOside.GAIN || IO == IOside.PhantomPower
                || IO == IOside.PORT_ANA_INPUT || IO == IOside.PORT_ANA_OUTPUT || IO == IOside.PORT_DIGITAL_INPUT || IO == IOside.PORT_DIGITAL_OUTPUT)
            {
                if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                {
                    ctrProInput.UpdateData(modType);
                }
                else
                {
                    ctrInput.UpdateData(modType);
                }

            }
            else if (IO == IOside.OUTPUT)
            {
                if (MonoMode)
                {
                    // In mono layout there is one editor per port, so RESch is used directly as
                    // the array index after a bounds check.
                    if (DSPdata.DeviceAr[moddata.DeviceID].Response.RESch < targetOutput)
                    {
                        if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                        {
                            ctrProOutput[DSPdata.DeviceAr[moddata.DeviceID].Response.RESch].UpdateData(modType);
                        }
                        else
                        {
                            ctrOutput[DSPdata.DeviceAr[moddata.DeviceID].Response.RESch].UpdateData(modType);
                        }
                    }
                }
                else
                {
                    // In stereo layout, standard editors are matched by their CHidx rather than by
                    // position; the first match is updated and the search ends.
                    for (int i = 0; i < targetOutput; i++)
                    {
                        if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                        {
                            if (i == DSPdata.DeviceAr[moddata.DeviceID].Response.RESch)
                            {
                                ctrProOutput[i].UpdateData(modType);
                                return;
                            }
                        }
                        else
                        {
                            if (ctrOutput[i].CHidx == DSPdata.DeviceAr[moddata.DeviceID].Response.RESch)
                            {
                                ctrOutput[i].UpdateData(modType);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every editor with MODULE_TYPE.ALL and advances the progress bar once per
        /// editor, then finishes the bar.
        /// </summary>
        private void UpdateFRM()
        {
            if (!frmLoaded)
                return;
            if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
            {
                ctrProInput.UpdateData(MODULE_TYPE.ALL);
                ProcBar.INCtab();

                for (byte i = 0; i < ctrProOutput.Length; i++)
                {
                    ctrProOutput[i].UpdateData(MODULE_TYPE.ALL);
                    ProcBar.INCtab();
                }
            }
            else
            {
                if (ConfigService.SWlang == LangType.TH)
                {
                    ctrInput.SubModelName = subModel.ModelNameTH;
                }
                else
                {
                    ctrInput.SubModelName = subModel.ModelName;
                }
                ctrInput.UpdateData(MODULE_TYPE.ALL);
                ProcBar.INCtab();

                for (byte i = 0; i < ctrOutput.Length; i++)
                {
                    ctrOutput[i].UpdateData(MODULE_TYPE.ALL);
                    ProcBar.INCtab();
                }
            }
            ProcBar.Finish();
        }

        /// <summary>
        /// One level snapshot from the device is passed to the input editor and to every output
        /// editor up to targetOutput.
        /// </summary>
        private void UpdateVU()
        {
            if (!EnableVU)
                return;
            if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
            {
                var tag_dsp_level = DSPdata.arrDevice[moddata.DeviceID].DSPlevel;
                ctrProInput.UpdateVU(tag_dsp_level);

                for (byte i = 0; i < targetOutput; i++)
                {
                    ctrProOutput[i].UpdateVU(tag_dsp_level);
                }
            }
            else
            {
                var tag_dsp_level = DSPdata.arrDevice[moddata.DeviceID].DSPlevel;
                ctrInput.UpdateVU(tag_dsp_level);

                for (byte i = 0; i < targetOutput; i++)
                {
                    ctrOutput[i].UpdateVU(tag_dsp_level);
                }
            }
        }

        #region Header
        private void FormHeader_evnExit()
        {
            this.Close();
        }

        private void FormHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }
        #endregion

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove runs only while the left button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// The VU toggles are handled here and not forwarded. Every other command is passed up
        /// through evnTools, and then solo changes or a scene selection also refresh the local
        /// editors.
        /// </summary>
        private void cmd_evnTools(tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (cmd == kCOMMAND.CONTROL_VU_Enabled)
            {
                EnableVU = true;
                return;
            }
            if (cmd == kCOMMAND.CONTROL_VU_Disabled)
            {
                EnableVU = false;
                return;
            }
            evnTools?.Invoke(hdr, mod, cmd);


            if (cmd == kCOMMAND.SOLO_Enabled || cmd == kCOMMAND.SOLO_Disabled)
            {
                if (hdr.IOside == IOside.INPUT)
                {
                    // Input solo goes through UpdateData, which sends it to whichever input editor
                    // exists.
                    UpdateData(IOside.INPUT, mod);
                }
                else if (hdr.IOside == IOside.OUTPUT)
                {
                    if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                    {
                        // Solo on the output side uses hdr.chindex directly as the output editor
                        // index.
                        ctrProOutput[hdr.chindex].UpdateData(mod);
                    }
                    else
                    {
                        ctrOutput[hdr.chindex].UpdateData(mod);
                    }
                }
            }
            else if (cmd == kCOMMAND.SELECT_SCENE)
            {
                // Refreshes at once from the data already held; a later SceneLoad change still
                // triggers another full refresh on a tick.
                UpdateFRM();
            }
        }

        private void cmd_evnDataChange(int[] link, MODULE_TYPE mod)
        {
            if (mod == MODULE_TYPE.MONO)
            {
                // link[0] of 0 pairs up the outputs; any other value unlinks every output.
                if (link[0] == 0)
                {
                    if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                    {
                        var linkHdr = new tag_module_header(moddata.DeviceID, 0, 0, IOside.OUTPUT);
                        byte linkID = 0;
                        // Each adjacent pair gets the next link ID, starting at 1. With 8 ports,
                        // (0,1) gets 1, (2,3) gets 2, (4,5) gets 3 and (6,7) gets 4. With 7 ports,
                        // port 6 has no partner and the loop stops.
                        for (byte x = 0; x < devSubModel.Output_DSP; x += 2)
                        {
                            if (x + 1 >= devSubModel.Output_DSP)
                                break;
                            linkID++;
                            linkHdr.chindex = x;
                            ManageDSP.LINK_SEND(linkHdr, linkID);
                            // Each send is followed by a 100 ms pause on the calling thread, so 8
                            // ports take about 800 ms.
                            Thread.Sleep(100);
                            linkHdr.chindex = x + 1;
                            ManageDSP.LINK_SEND(linkHdr, linkID);
                            Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        var linkHdr = new tag_module_header(moddata.DeviceID, 0, 0, IOside.OUTPUT);
                        byte linkID = 0;
                        for (byte x = 0; x < subModel.OutputPort; x += 2)
                        {
                            if (x + 1 >= subModel.OutputPort)
                                break;
                            linkID++;
                            linkHdr.chindex = x;
                            ManageDSP.LINK_SEND(linkHdr, linkID);
                            Thread.Sleep(100);
                            linkHdr.chindex = x + 1;
                            ManageDSP.LINK_SEND(linkHdr, linkID);
                            Thread.Sleep(100);
                        }
                    }
                }
                else
                {
                    if (dev_type_sub == Device_TYPE_sub.BlueArtPRO)
                    {
                        var linkHdr = new tag_module_header(moddata.DeviceID, 0, 0, IOside.OUTPUT);
                        for (byte x = 0; x < devSubModel.Output_DSP; x++)
                        {
                            linkHdr.chindex = x;
                            // Link ID 0 is sent to every output port in turn, with a 30 ms pause
                            // after each send.
                            ManageDSP.LINK_SEND(linkHdr, 0);
                            Thread.Sleep(30);
                        }
                    }
                    else
                    {
                        var linkHdr = new tag_module_header(moddata.DeviceID, 0, 0, IOside.OUTPUT);
                        for (byte x = 0; x < subModel.OutputPort; x++)
                        {
                            linkHdr.chindex = x;
                            ManageDSP.LINK_SEND(linkHdr, 0);
                            Thread.Sleep(30);
                        }
                    }
                }
                // Removes the old editors before the rebuild; CreateOutputCtr then reads
                // OutputData[0].Link again to choose the new layout.
                stkOutput.Children.Clear();
                // The rebuild waits in CREATEOUTPUT_wait as the start-up does, so the tick leaves
                // the new outputs alone until they exist. Resetting the scene makes the UpdateFRM
                // step take the current scene and refresh every editor.
                CurrentScene = 0;
                SEQ = StartSEQ.CREATEOUTPUT_wait;
                CreateOutputCtr();
            }
        }
        #region Scrools
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

        }
        #endregion

        protected override void OnClosed(EventArgs e)
        {
            // Every way out (header exit, CLOSE, ClosedStart) ends here, as in frmPicoRACK: the
            // timer stops and the static theme event lets go of the closed window.
            UpdateCtrVU.Stop();
            Themes.ThemeControl.evnThemeChangeX -= ThemeChange;
            base.OnClosed(e);
        }
    }
}
