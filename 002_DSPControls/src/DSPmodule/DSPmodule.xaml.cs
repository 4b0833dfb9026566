/*
 * Shows one DSP device as a WPF block. The block has its identity texts, online status, ping or
 * lag, system mute, group picker, an optional logo and battery gauge, and one row per input and
 * output channel with a name and an optional VU meter. All device data is read live from the
 * shared DSPdata arrays at index DeviceID. UpdateDevice must run before meters move: it rebuilds
 * the channel rows through CreateDeviceData and CreateChannel when the device, model or sub-model
 * changes, then refreshes every bound property. The host then calls UpdateVU and UpdateStatus
 * repeatedly, and they push levels and status to the UI through the Dispatcher. Button and mouse
 * handlers either call the library directly or raise the public events for the host to act on.
 */
using DSP.Controls.Meter;
using DSP.Controls.WindowsUI;
using SyvoRio.lib;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Interaction logic for DSPmodule.xaml
    /// </summary>
    public partial class DSPmodule : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Index into DSPdata.arrDevice, DeviceAr and arrDetail; every expression-bodied property
        /// below reads through it, so changing it in UpdateDevice redirects all later reads.
        /// </summary>
        int DeviceID;
        byte SubModelID;
        /// <summary>
        /// Channel row counts chosen in CreateDeviceData; CreateChannel builds exactly this many
        /// rows, and the name-update loops run up to these counts.
        /// </summary>
        int inputPort, outputPort;
        StackPanel[] InputCH, OutputCH;
        FastVUMeter[] InputVU, OutputVU;
        TextBlock[] txtInputName, txtOutputName;
        /// <summary>
        /// tmpOutputVU holds the level picked per output in UpdateVU for channels whose limiter
        /// display is off.
        /// </summary>
        sbyte[] tmpInputVU, tmpOutputVU, tmpOutputLimit;
        SyvoRio.lib.kStruct.DstackModel DstackSubModel;
        SyvoRio.lib.kStruct.Device_SubModel SubModelData;
        SyvoRio.lib.kStruct.tag_module_header moddata;
        /// <summary>
        /// Set in CreateDeviceData; false only when the model reports zero for both its plain and
        /// afl VU counts, in which case rows show names only and UpdateVU skips that side.
        /// </summary>
        bool EnableINPUTvu, EnableOUTPUTvu;
        /// <summary>
        /// False while UpdateDevice works and true once it has rebuilt and refreshed the block.
        /// </summary>
        public bool BlockReady;
        /// <summary>
        /// Gate for UpdateVU; it is set true only as the last step of CreateDeviceData, so no meter
        /// is written while the row arrays are being resized and refilled.
        /// </summary>
        bool CreateDevice;
        /// <summary>
        /// Once set by a finished CreateDeviceData it stays true; UpdateDevice retries the build
        /// while it is still false.
        /// </summary>
        bool CreateSuccess;
        LimiterFormat limitFormat;
        /// <summary>
        /// Number of rows actually built, stored at the end of CreateChannel; UpdateVU and
        /// CheckOutputLimitEnable use them as loop bounds.
        /// </summary>
        byte CreateOutputVUsuccess, CreateInputVUsuccess;
        /// <summary>
        /// Set after the meters have been disabled for an offline device, so DisableVU runs once
        /// per offline spell; cleared again when the device is back online.
        /// </summary>
        bool pauseVU;
        double tmpVolt;
        bool ResUpdate;

        //帶Fastdelegate函式
        public delegate void SaveEQdata(SyvoRio.lib.kStruct.tag_module_header hdr);
        public delegate void DeviceFrmSetting(SyvoRio.lib.kStruct.tag_module_header hdr);
        public delegate void DeviceCMD(int DeviceID);
        public delegate void ValuePath(string ip, string firmwarepath, int dspID);
        public delegate void GroupChange(int DeviceID, int SelGroup);
        public delegate void FwFirmwareList(int DeviceID, int ListIDX, int FwID);
        /// <summary>
        /// Events raised toward the host; this control only raises them and never handles them
        /// itself.
        /// </summary>
        public event DeviceCMD evnDeviceEdit;
        public event SyvoRio.lib.ToolsCommand evnTools;
        public event DeviceFrmSetting evnDeviceSetting;
        public event SaveEQdata evnEQHSaveFile;
        public event SaveEQdata evnEQHLoadFile;
        public event ValuePath evnUpdate;
        public event FwFirmwareList evnUpdateList;
        public event GroupChange evnGroupChange;

        /// <summary>
        /// Each of these reads the shared arrays on every access and caches nothing, so values
        /// follow the current DeviceID and the latest received data.
        /// </summary>
        private SyvoRio.lib.kStruct.Device_Model ModelData => SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData;
        private string DeviceName => SyvoRio.lib.DSPdata.arrDevice[DeviceID].devName;
        private string DeviceIP => SyvoRio.lib.DSPdata.arrDevice[DeviceID].devIPstring;
        private string DeviceMAC => SyvoRio.lib.DSPdata.arrDevice[DeviceID].devMACstring;
        private string DeviceVer => SyvoRio.lib.DSPdata.DeviceAr[DeviceID].strFirmwareVersion;
        private int DeviceGroupID => SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID;
        private int InputVUnum => ModelData.Input_VU;
        private SyvoRio.lib.kStruct.kMUTE sysMute => SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute;
        private SyvoRio.lib.kStruct.DEV_MODE DeviceMode => SyvoRio.lib.DSPdata.arrDevice[DeviceID].dev_Mode;

        public bool bShowBattery { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers in this class pass the property name explicitly, because they raise it from
        /// other methods rather than from the property setters.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Model ID last built for; UpdateDevice compares it with the live model ID to decide
        /// whether the rows must be rebuilt.
        /// </summary>
        int ModelID = -1;
        /// <summary>
        /// Last lag value shown; starting at -1 makes the first UpdatePing publish a value unless
        /// the stored lag itself reads -1.
        /// </summary>
        long tmpLag = -1;
        /// <summary>
        /// Holds "mute" or "un_mute", kept in step with the device's sys_mute by
        /// UpdateStatusButton.
        /// </summary>
        public string bSYSmute { get; set; } = "un_mute";


        /// <summary>
        /// One list instance reused for the life of the control; UpdateGroup clears and refills it,
        /// and bDevGroup exposes it to bindings.
        /// </summary>
        private System.Collections.Generic.List<lstGroup> devGroup = new System.Collections.Generic.List<lstGroup>();

        /// <summary>
        /// Parameterless form: DeviceID stays 0 and UpdateGroup runs at once, so a non-empty group
        /// table is checked against device 0.
        /// </summary>
        public DSPmodule()
        {
            InitializeComponent();

            this.DataContext = this;
            UpdateGroup();

            this.Opacity = 0;
            DoubleAnimation fadeIn = new DoubleAnimation();
            fadeIn.From = 0.0;
            fadeIn.To = 1.0;
            fadeIn.Duration = TimeSpan.FromSeconds(0.5);
            fadeIn.Completed += StartAnima_Completed;
            BeginAnimation(OpacityProperty, fadeIn);

        }
        /// <summary>
        /// Stores the device index but builds no rows; CreateDevice stays false until UpdateDevice
        /// calls CreateDeviceData.
        /// </summary>
        public DSPmodule(int DevID)
        {

            BlockReady = false;
            CreateDevice = false;

            DeviceID = DevID;
            moddata.DeviceID = DevID;
            ModelID = SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData.ID;

            InitializeComponent();

            this.DataContext = this;


            // The control starts fully transparent and fades in to full opacity over half a
            // second; the Completed handler does nothing.
            this.Opacity = 0;
            DoubleAnimation fadeIn = new DoubleAnimation();
            fadeIn.From = 0.0;
            fadeIn.To = 1.0;
            fadeIn.Duration = TimeSpan.FromSeconds(0.5);
            fadeIn.Completed += StartAnima_Completed;
            BeginAnimation(OpacityProperty, fadeIn);

        }
        private void StartAnima_Completed(object? sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns 0x01 on every path. After the DevID constructor with the same id, the first
        /// branch is skipped; if the live sub-model differs from the field's initial 0 the second
        /// branch builds, otherwise CreateSuccess is still false and the third does, so the first
        /// call always builds.
        /// </summary>
        public byte UpdateDevice(int DevID)
        {
            BlockReady = false;
            if (DevID != DeviceID)
            {
                CreateDevice = false;
                DeviceID = DevID;
                moddata.DeviceID = DevID;
                ModelID = SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData.ID;
                CreateDeviceData();
            }
            else if (ModelID != SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData.ID
                || SubModelID != SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel)
            {
                CreateDevice = false;
                ModelID = SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData.ID;
                SubModelID = SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                // Refreshing SubModelID and SubModelData here makes the sub-model check inside
                // CreateDeviceData find them equal and skip the second fetch.
                SubModelData = SyvoRio.lib.DSPdata.GETsubModelData(new SyvoRio.lib.kStruct.tag_module_header(DeviceID));
                CreateDeviceData();
            }
            else if (!CreateSuccess)
            {
                CreateDeviceData();
            }


            // Labels, status and groups are refreshed on every call, including calls that rebuilt
            // nothing.
            UpdateData();
            UpdateGroup();

            BlockReady = true;

            return 0x01;
        }

        public bool bShowGroup { get; set; }
        public bool bShowGPIO { get; set; }
        public bool bShowSetting { get; set; }
        public bool bShowLogo { get; set; }
        /// <summary>
        /// Counters are reset so that the next comparison with the device's response counters
        /// triggers a refresh; this holds unless the device counter still equals the reset value (0
        /// for names and details, -1 for bypass and scene).
        /// </summary>
        private void CreateDeviceData()
        {
            CreateDevice = false;
            NameUpdateCount = 0;
            DeviceUpdateCount = 0;
            tmpDynamicBypassChange = -1;
            tmpDeviceScene = -1;
            if (SubModelID != SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel)
            {
                SubModelID = SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                SubModelData = SyvoRio.lib.DSPdata.GETsubModelData(new SyvoRio.lib.kStruct.tag_module_header(DeviceID));
            }

            // Input meters are shown when either the plain or the afl input VU count is non-zero;
            // the same rule is applied to outputs below.
            if (ModelData.Input_VU == 0 && ModelData.Input_VU_afl == 0)
                EnableINPUTvu = false;
            else
                EnableINPUTvu = true;

            if (ModelData.Output_VU == 0 && ModelData.Output_VU_afl == 0)
                EnableOUTPUTvu = false;
            else
                EnableOUTPUTvu = true;

            // Port counts come from three sources. A wireless system with a Dprocessor sub-type
            // reads them from the sub-model data, any other wireless system builds a DstackModel
            // from SubModelID, and every other device type uses ModelData. Both wireless branches
            // show the battery with the library's high and low thresholds, and its reading starts
            // at 1.11 until UpdateStatus calls SetVolt.
            if (ModelData.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.ireless_system)
            {
                if (ModelData.DeviceTYPE_sub == SyvoRio.lib.kStruct.Device_TYPE_sub.Dprocessor)
                {
                    SubModelID = SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                    SubModelData = SyvoRio.lib.DSPdata.GETsubModelData(new SyvoRio.lib.kStruct.tag_module_header(DeviceID));
                    inputPort = SubModelData.Input_DSP;
                    outputPort = SubModelData.Output_DSP;
                    bShowBattery = true;

                    ctrBattery.moddata = moddata;
                    ctrBattery.HighVolt = SyvoRio.lib.DSPdata.GetDstackHighVoltage(moddata);
                    ctrBattery.LowVolt = SyvoRio.lib.DSPdata.GetDstackLowVoltage(moddata);
                    ctrBattery.Volt = (double)1.11;
                }
                else
                {
                    DstackSubModel = new SyvoRio.lib.kStruct.DstackModel(SubModelID);
                    inputPort = DstackSubModel.InputPort;
                    outputPort = DstackSubModel.OutputPort;
                    bShowBattery = true;
                    ctrBattery.moddata = moddata;
                    ctrBattery.HighVolt = SyvoRio.lib.DSPdata.GetDstackHighVoltage(moddata);
                    ctrBattery.LowVolt = SyvoRio.lib.DSPdata.GetDstackLowVoltage(moddata);
                    ctrBattery.Volt = (double)1.11;
                }
            }
            else
            {
                inputPort = ModelData.Input_DSP;
                outputPort = ModelData.Output_DSP;
                bShowBattery = false;
            }
            // The limiter format is read once per build; CheckOutputLimitEnable relies on it
            // afterwards.
            limitFormat = SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData.Output_limit_peak;

            // Must follow the port-count choice above, since CreateChannel sizes its arrays from
            // inputPort and outputPort.
            CreateChannel();

            UpdateLogo();

            if (ModelData.group_device > 0)
                bShowGroup = true;
            else
                bShowGroup = false;

            OnPropertyChanged("bShowGroup");
            OnPropertyChanged("bShowBattery");

            if (ModelData.GPI > 0 || ModelData.GPO > 0)
                bShowGPIO = true;
            else
                bShowGPIO = false;

            // Both flags are set last, so a failure earlier in the build leaves UpdateVU gated off
            // and lets UpdateDevice retry.
            CreateDevice = true;
            CreateSuccess = true;

        }
        /// <summary>
        /// Chooses at most one logo. When the sub-model feature is on, digital type 1 on either
        /// side wins, then type 2 on either side. For example, input type 2 with output type 1
        /// takes the first image at width 140. Without a match, a wireless Dprocessor gets its own
        /// image; otherwise the logo is hidden.
        /// </summary>
        public void UpdateLogo()
        {
            bool haveLogo = false;
            if (ModelData.SubModelEnable != 0)
            {
                if (SubModelData.Port_Input_Digital_Type == 1 || SubModelData.Port_Output_Digital_Type == 1)
                {
                    haveLogo = true;
                    imgLogo.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                    imgLogo.Width = 140;
                }
                else if (SubModelData.Port_Input_Digital_Type == 2 || SubModelData.Port_Output_Digital_Type == 2)
                {
                    haveLogo = true;
                    imgLogo.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                    imgLogo.Width = 100;
                }
            }
            if (!haveLogo && ModelData.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.ireless_system
                    && ModelData.DeviceTYPE_sub == SyvoRio.lib.kStruct.Device_TYPE_sub.Dprocessor)
            {

                haveLogo = true;
                imgLogo.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/dsppp.png", UriKind.Relative));
                imgLogo.Width = 140;
            }

            bShowLogo = haveLogo;
            OnPropertyChanged("bShowLogo");
        }

        public bool ShowBlockInputVU { get; set; }
        public bool ShowBlockOutputVU { get; set; }
        /// <summary>
        /// Array.Resize creates the array when it is still null and keeps existing slots up to the
        /// new length, but every slot is then replaced by a fresh row. When a port count is 0 its
        /// arrays and panel are left as they were and only the block is hidden. The built counts
        /// are stored last.
        /// </summary>
        private void CreateChannel()
        {
            CreateOutputVUsuccess = 0;
            CreateInputVUsuccess = 0;
            if (inputPort > 0)
            {
                ShowBlockInputVU = true;
                stkInput.Children.Clear();
                System.Array.Resize(ref InputCH, inputPort);
                System.Array.Resize(ref InputVU, inputPort);
                System.Array.Resize(ref tmpInputVU, inputPort);
                System.Array.Resize(ref txtInputName, inputPort);
                for (int i = 0; i < inputPort; i++)
                {
                    CreateInputChannel(i, EnableINPUTvu);
                    stkInput.Children.Add(InputCH[i]);
                }
            }
            else
                ShowBlockInputVU = false;

            if (outputPort > 0)
            {
                ShowBlockOutputVU = true;
                System.Array.Resize(ref OutputCH, outputPort);
                System.Array.Resize(ref OutputVU, outputPort);
                System.Array.Resize(ref txtOutputName, outputPort);
                System.Array.Resize(ref tmpOutputVU, outputPort);
                System.Array.Resize(ref tmpOutputLimit, outputPort);
                stkOutput.Children.Clear();
                for (int i = 0; i < outputPort; i++)
                {
                    CreateOutputChannel(i, EnableOUTPUTvu);
                    stkOutput.Children.Add(OutputCH[i]);
                }
            }
            else
                ShowBlockOutputVU = false;

            OnPropertyChanged("ShowBlockInputVU");
            OnPropertyChanged("ShowBlockOutputVU");

            CreateInputVUsuccess = (byte)inputPort;
            CreateOutputVUsuccess = (byte)outputPort;
        }
        /// <summary>
        /// Each row is a horizontal panel 14 px tall holding the white name text and, when HaveVU
        /// is true, a 100 px meter with 12 blocks and a maximum of 96, matching the 0 to 96 clamp
        /// used when levels are written. The meter object is created even when it is not added.
        /// </summary>
        private void CreateInputChannel(int i, bool HaveVU)
        {
            InputVU[i] = new FastVUMeter();

            InputVU[i].vuOrientation = true;
            InputVU[i].BlockNumber = 12;
            InputVU[i].Maximum = 96;
            InputVU[i].Width = 100;

            txtInputName[i] = new TextBlock();
            txtInputName[i].Foreground = Brushes.White;

            InputCH[i] = new StackPanel();
            InputCH[i].Height = 14;
            InputCH[i].Orientation = Orientation.Horizontal;
            InputCH[i].Children.Clear();
            InputCH[i].Children.Add(txtInputName[i]);
            if (HaveVU)
            {
                InputCH[i].Children.Add(InputVU[i]);
            }
        }
        /// <summary>
        /// Same layout as the input row, filling the output arrays at the same index.
        /// </summary>
        private void CreateOutputChannel(int i, bool HaveVU)
        {
            OutputVU[i] = new FastVUMeter();

            OutputVU[i].vuOrientation = true;
            OutputVU[i].BlockNumber = 12;
            OutputVU[i].Maximum = 96;
            OutputVU[i].Width = 100;

            txtOutputName[i] = new TextBlock();
            txtOutputName[i].Foreground = Brushes.White;

            OutputCH[i] = new StackPanel();
            OutputCH[i].Orientation = Orientation.Horizontal;
            OutputCH[i].Height = 14;
            OutputCH[i].Children.Clear();
            OutputCH[i].Children.Add(txtOutputName[i]);
            if (HaveVU)
            {
                OutputCH[i].Children.Add(OutputVU[i]);
            }
        }

        public string bStatusContext { get; set; }
        public bool bShowGroupCheck { get; set; }
        /// <summary>
        /// Maps the device mode to a status text and to whether editing is allowed; any mode not
        /// listed counts as offline. Each bound property is raised only when its value actually
        /// changes.
        /// </summary>
        public void UpdateStatus()
        {
            SyvoRio.lib.kStruct.DEV_MODE mode = SyvoRio.lib.DSPdata.arrDevice[DeviceID].dev_Mode;
            bool EnEditEnable = false;
            string status = "";
            if (mode == SyvoRio.lib.kStruct.DEV_MODE.DEV_MODE_ONLINE)
            {
                status = "online";
                EnEditEnable = true;
                pauseVU = false;
            }
            else if (mode == SyvoRio.lib.kStruct.DEV_MODE.DEV_MODE_OFFLINE)
            {
                status = "offline";
                EnEditEnable = false;
                // Dispatcher.Invoke blocks until the lambda has run, so the captured loop variable
                // still holds the current index when DisableVU is called.
                if (pauseVU == false)
                {
                    if (EnableINPUTvu)
                    {
                        for (int i = 0; i < inputPort; i++)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                InputVU[i].DisableVU();
                            });
                        }
                    }
                    if (EnableOUTPUTvu)
                    {
                        for (int i = 0; i < outputPort; i++)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                OutputVU[i].DisableVU();
                            });
                        }
                    }
                    pauseVU = true;
                }
            }
            else if (mode == SyvoRio.lib.kStruct.DEV_MODE.DEV_MODE_BOOTLOADER)
            {
                status = "bootmode";
                EnEditEnable = false;
            }
            else if (mode == SyvoRio.lib.kStruct.DEV_MODE.DEV_MODE_UPDATE)
            {
                status = "update";
                EnEditEnable = false;
            }
            else if (mode == SyvoRio.lib.kStruct.DEV_MODE.DEV_MODE_REBOOT)
            {
                status = "reboot";
                EnEditEnable = false;
            }
            else
            {
                status = "offline";
                EnEditEnable = false;
            }


            // Cheap on most passes, because it recomputes only when the device's bypass or scene
            // counters have moved.
            CheckOutputLimitEnable();

            if (this.bStatusContext != status)
            {
                this.bStatusContext = status;
                OnPropertyChanged("bStatusContext");
            }

            if (bEditEnable != EnEditEnable)
            {
                bEditEnable = EnEditEnable;
                OnPropertyChanged("bEditEnable");
            }

            // The setting button is shown only while the PC runs in ADMIN mode.
            if (SyvoRio.lib.ConnPC.MyPCdata.pcMode == SyvoRio.lib.kStruct.PC_MODE.ADMIN)
            {
                if (!bShowSetting)
                {
                    bShowSetting = true;
                    OnPropertyChanged("bShowSetting");
                }
            }
            else
            {
                if (bShowSetting)
                {
                    bShowSetting = false;
                    OnPropertyChanged("bShowSetting");
                }
            }

            UpdateCHname();

            // A GroupCheck that differs from the stored GroupID turns the group-check indicator
            // on; UpdateGroup reruns only when the indicator flips, not on every pass.
            if (SyvoRio.lib.DSPdata.DeviceAr[DeviceID].GroupCheck != SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID)
            {
                if (!bShowGroupCheck)
                {
                    bShowGroupCheck = true;
                    OnPropertyChanged("bShowGroupCheck");
                    UpdateGroup();
                }
            }
            else
            {
                if (bShowGroupCheck)
                {
                    bShowGroupCheck = false;
                    OnPropertyChanged("bShowGroupCheck");
                    UpdateGroup();
                }
            }
            // The voltage is read and set on the UI thread; a failure is written to UserReport
            // with the device index and is not thrown on.
            if (ModelData.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.ireless_system)
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ctrBattery.SetVolt(SyvoRio.lib.DSPdata.GetDstackVoltate(new SyvoRio.lib.kStruct.tag_module_header(DeviceID)));
                    }
                    catch (Exception e)
                    {
                        SyvoRio.lib.kStruct.UserReport = " UpdateStatus Battery Error ID = " + DeviceID.ToString() + " MSG = " + e.Message;
                    }
                });
            }
        }

        public string bID { get; set; }
        public string bModelName { get; set; }
        public string bDevName { get; set; }
        public string bIP { get; set; }
        public string bMAC { get; set; }
        public string bPing { get; set; }
        public string bVer { get; set; }
        public bool bEditEnable { get; set; }
        public string bEditTag { get; set; }
        public bool bShowPanelEQ { get; set; }
        /// <summary>
        /// Refreshes ping, status and the mute button, then channel names through the INPUT module
        /// path.
        /// </summary>
        public void UpdateData(int row)
        {
            UpdatePing();
            UpdateStatus();
            UpdateStatusButton();
            UpdateData(SyvoRio.lib.kStruct.MODULE_TYPE.INPUT);
        }

        /// <summary>
        /// When the sub-model has changed since the last build, the rows are rebuilt and this pass
        /// returns without refreshing the labels; the next call does that.
        /// </summary>
        public void UpdateData()
        {
            if (SubModelID != SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel)
            {
                CreateDevice = false;
                CreateDeviceData();
                return;
            }
            if (this.bID != $"{DeviceID}#")
            {
                this.bID = $"{DeviceID}#";
                OnPropertyChanged("bID");
            }

            string tmpModelName = ModelData.ProductName;
            if (ModelData.Panel_EQ > 0)
            {
                // Only wireless systems with a panel EQ get the sub-model suffix; for example,
                // product "X" with sub-model 3 becomes "X (M3)".
                if (ModelData.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.ireless_system)
                    tmpModelName += " (M" + SyvoRio.lib.DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel + ")";

                // A PanelEQenable that is neither enable nor disable leaves bShowPanelEQ
                // unchanged.
                if (SyvoRio.lib.DSPdata.DeviceAr[DeviceID].PanelEQenable == SyvoRio.lib.kSTATE.enable && !bShowPanelEQ)
                {
                    bShowPanelEQ = true;
                    OnPropertyChanged("bShowPanelEQ");
                }
                else if (SyvoRio.lib.DSPdata.DeviceAr[DeviceID].PanelEQenable == SyvoRio.lib.kSTATE.disable && bShowPanelEQ)
                {
                    bShowPanelEQ = false;
                    OnPropertyChanged("bShowPanelEQ");
                }
            }
            else
            {
                if (bShowPanelEQ)
                {
                    bShowPanelEQ = false;
                    OnPropertyChanged("bShowPanelEQ");
                }
            }

            if (bModelName != tmpModelName)
            {
                bModelName = tmpModelName;
                OnPropertyChanged("bModelName");
            }

            if (bDevName != DeviceName)
            {
                bDevName = DeviceName;
                OnPropertyChanged("bDevName");
            }

            if (bIP != DeviceIP)
            {
                bIP = DeviceIP;
                OnPropertyChanged("bIP");
            }
            if (bMAC != DeviceMAC)
            {
                bMAC = DeviceMAC;
                OnPropertyChanged("bMAC");
            }

            string strVer = "Firmware Version : " + DeviceVer;
            if (bVer != strVer)
            {
                bVer = strVer;
                OnPropertyChanged("bVer");
            }

            UpdatePing();
            UpdateStatus();
            UpdateCHname();
            UpdateStatusButton();

            // The edit tag is "edit" only for a device in no group (GroupID 0) that may be edited;
            // it is raised on every call, even when unchanged.
            if (DeviceGroupID > 0)
                bEditTag = "";
            else if (bEditEnable)
                bEditTag = "edit";
            else
                bEditTag = "";

            OnPropertyChanged("bEditTag");
        }

        /// <summary>
        /// Only INPUT does anything, and it refreshes both input and output names. Each side has
        /// its own catch, so an error on the input names still lets the output names update.
        /// </summary>
        public void UpdateData(SyvoRio.lib.kStruct.MODULE_TYPE mod)
        {
            if (mod == SyvoRio.lib.kStruct.MODULE_TYPE.INPUT)
            {
                try
                {
                    if (inputPort > 0)
                    {
                        UpdateInputCHname();
                    }
                }
                catch (Exception e)
                {

                }
                try
                {
                    if (outputPort > 0)
                    {
                        UpdateOutputCHname();
                    }
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// The GUI_LAG_ONOFF setting picks between the average lag, shown as "LAG n ms", and the
        /// handshake lag, shown as "Ping n ms". Both share tmpLag, and the text is republished only
        /// when the chosen value differs from it.
        /// </summary>
        private void UpdatePing()
        {
            if (ConfigService.GetByte(ConfigKey.GUI_LAG_ONOFF) > 0)
            {
                if (tmpLag != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].DevLagAVG)
                {
                    tmpLag = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].DevLagAVG;
                    bPing = "LAG " + tmpLag.ToString() + " ms";
                    OnPropertyChanged("bPing");
                }
            }
            else
            {
                if (tmpLag != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].HandShakeLag)
                {
                    tmpLag = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].HandShakeLag;
                    bPing = "Ping " + tmpLag.ToString() + " ms";
                    OnPropertyChanged("bPing");
                }
            }

        }

        /// <summary>
        /// Mirrors of the device's NameRes and RESdetail counters; a difference means new name or
        /// detail data has arrived since the last refresh.
        /// </summary>
        int NameUpdateCount = 0, DeviceUpdateCount = 0;

        private void UpdateCHname()
        {
            if (this.NameUpdateCount != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.NameRes)
            {
                this.NameUpdateCount = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.NameRes;
                UpdateData(SyvoRio.lib.kStruct.MODULE_TYPE.INPUT);
            }
        }

        /// <summary>
        /// A missing entry gets a new TextBlock that is not placed in any row. Text is set through
        /// the Dispatcher because callers may run off the UI thread, and trimChartoString turns
        /// each stored channel name into a string.
        /// </summary>
        public void UpdateInputCHname()
        {
            for (int i = 0; i < inputPort; i++)
            {
                if (txtInputName[i] == null)
                {
                    txtInputName[i] = new TextBlock();
                }
                Dispatcher.Invoke(() =>
                {
                    txtInputName[i].Text = SyvoRio.lib.kStruct.trimChartoString(SyvoRio.lib.DSPdata.arrDevice[DeviceID].InputData[i].name);
                });
            }
        }
        /// <summary>
        /// Unlike the input version, it also creates the array, sized to outputPort, when it does
        /// not exist yet.
        /// </summary>
        public void UpdateOutputCHname()
        {
            if (txtOutputName == null)
                txtOutputName = new TextBlock[outputPort];
            for (int i = 0; i < outputPort; i++)
            {
                if (txtOutputName[i] == null)
                    txtOutputName[i] = new TextBlock();
                Dispatcher.Invoke(() =>
                {
                    txtOutputName[i].Text = SyvoRio.lib.kStruct.trimChartoString(SyvoRio.lib.DSPdata.arrDevice[DeviceID].OutputData[i].name);
                });
            }
        }

        /// <summary>
        /// Keeps bSYSmute at "mute" when the device's system mute is enabled and at "un_mute"
        /// otherwise.
        /// </summary>
        public void UpdateStatusButton()
        {
            string sys;
            if (sysMute == SyvoRio.lib.kStruct.kMUTE.enable)
            {
                sys = "mute";
            }
            else
            {
                sys = "un_mute";
            }
            if (this.bSYSmute != sys)
            {
                this.bSYSmute = sys;
                OnPropertyChanged("bSYSmute");
            }
        }

        /// <summary>
        /// Returns the same list instance each time; the PropertyChanged raised in UpdateGroup
        /// tells bindings it was refilled.
        /// </summary>
        public System.Collections.Generic.List<lstGroup> bDevGroup => devGroup;

        /// <summary>
        /// Does nothing when no groups exist. It fills devGroup with every enabled group, rebuilds
        /// the combo box, selects the device's current group, and then sets whether editing is
        /// allowed.
        /// </summary>
        public void UpdateGroup()
        {
            // UI thread

            if (SyvoRio.lib.ManageGroup.groupCount == 0)
                return;
            devGroup.Clear();
            for (int i = 0; i < SyvoRio.lib.ManageGroup.groupCount; i++)
            {
                if (SyvoRio.lib.ManageGroup.arrGroupDevice[i].Status == SyvoRio.lib.kStruct.GROUP_STATUS.enable)
                {
                    lstGroup tmpdata = new lstGroup();
                    tmpdata.ID = SyvoRio.lib.ManageGroup.arrGroupDevice[i].ID;
                    tmpdata.Name = SyvoRio.lib.ManageGroup.arrGroupDevice[i].Name;
                    devGroup.Add(tmpdata);
                }
            }
            OnPropertyChanged("bDevGroup");
            cboGroup.Items.Clear();
            // While ResUpdate is true, cboGroup_DropDownClosed returns at once, so the rebuild
            // below and the stepping through SelectedIndex are not taken as a user picking a
            // group. It is cleared again after the search below.
            ResUpdate = true;

            for (int i = 0; i < SyvoRio.lib.ManageGroup.groupCount; i++)
            {
                if (SyvoRio.lib.ManageGroup.arrGroupDevice[i].Status == SyvoRio.lib.kStruct.GROUP_STATUS.enable)
                {
                    // Offers only enabled groups made for the same model ID as this device, plus
                    // the first group slot, which is offered for every model.
                    if ((SyvoRio.lib.DSPdata.arrDevice[DeviceID].ModelData.ID == SyvoRio.lib.ManageGroup.arrGroupDevice[i].ModelData.ID) || i == 0)
                    {
                        ComboBoxItem cb1 = new ComboBoxItem();
                        cb1.Content = SyvoRio.lib.ManageGroup.arrGroupDevice[i].Name;
                        cb1.DataContext = SyvoRio.lib.ManageGroup.arrGroupDevice[i].ID;
                        cb1.HorizontalAlignment = HorizontalAlignment.Stretch;
                        cb1.HorizontalContentAlignment = HorizontalAlignment.Left;
                        cb1.VerticalAlignment = VerticalAlignment.Stretch;
                        cb1.VerticalContentAlignment = VerticalAlignment.Top;
                        cboGroup.Items.Add(cb1);
                    }
                }
            }
            // Walks SelectedIndex item by item and compares each item's stored group ID with the
            // device's GroupID; FindIndex stays -1 when none matches, which clears the selection
            // below.
            int FindGroupID = 0;
            int FindIndex = -1;
            for (int i = 0; i < cboGroup.Items.Count; i++)
            {
                cboGroup.SelectedIndex = i;
                FindGroupID = (int)((ComboBoxItem)cboGroup.SelectedItem).DataContext;
                if (FindGroupID == SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID)
                {
                    FindIndex = i;
                    break;
                }
            }
            ResUpdate = false;
            cboGroup.SelectedIndex = FindIndex;

            // For example, with the device's group found at index 0 and the device online, editing
            // is allowed; any other index, including -1, disables it.
            if (cboGroup.SelectedIndex == 0)
            {
                if (DeviceMode == SyvoRio.lib.kStruct.DEV_MODE.DEV_MODE_ONLINE)
                    bEditEnable = true;
                else
                    bEditEnable = false;
            }
            else
                bEditEnable = false;

            OnPropertyChanged("bEditEnable");
        }

        /// <summary>
        /// Last seen DynamicBypass and SceneLoad counters; -1 forces a recompute after each build.
        /// </summary>
        int tmpDynamicBypassChange = -1, tmpDeviceScene = -1;
        /// <summary>
        /// 255 slots, enough for every index below CreateOutputVUsuccess, which as a byte is at
        /// most 255.
        /// </summary>
        bool[] OutputLimitEnable = new bool[255];
        /// <summary>
        /// Recomputes, per built output, whether the limiter display is on. Type3 turns it on for a
        /// positive limit level or bypass_ON, Type1 for a positive level or bypass_OFF, and any
        /// other format leaves every channel off. For example, a Type1 channel with level 0 and
        /// bypass_OFF counts as on.
        /// </summary>
        private void CheckOutputLimitEnable()
        {
            if (tmpDynamicBypassChange != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.DynamicBypass || tmpDeviceScene != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.SceneLoad)
            {
                tmpDynamicBypassChange = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.DynamicBypass;
                if (tmpDeviceScene != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.SceneLoad)
                {
                    tmpDeviceScene = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.SceneLoad;
                }
                for (int i = 0; i < CreateOutputVUsuccess; i++)
                {
                    OutputLimitEnable[i] = false;

                    if (limitFormat == LimiterFormat.Type3)
                    {
                        if (SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel.OutputLimit[i] > 0 || SyvoRio.lib.DSPdata.arrDevice[DeviceID].OutputData[i].peak_limit.bypass == (byte)SyvoRio.lib.kSTATE.bypass_ON)
                        {
                            OutputLimitEnable[i] = true;
                        }
                    }
                    else if (limitFormat == LimiterFormat.Type1)
                    {
                        if (SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel.OutputLimit[i] > 0 || SyvoRio.lib.DSPdata.arrDevice[DeviceID].OutputData[i].peak_limit.bypass == (byte)SyvoRio.lib.kSTATE.bypass_OFF)
                        {
                            OutputLimitEnable[i] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns early while closing, before the first build, or while the library is not
        /// creating device modules. The method has no await, so it runs to the end on the calling
        /// thread.
        /// </summary>
        public async void UpdateVU(int devID)
        {
            if (SyvoRio.lib.kStruct.ClosedStart)
                return;
            if (!CreateDevice)
                return;
            if (!SyvoRio.lib.ConnDSP.CreateDeviceModule)
                return;

            // A new detail response refreshes the mute button and channel names here as well,
            // keeping them current between status passes.
            if (DeviceUpdateCount != SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.RESdetail)
            {
                DeviceUpdateCount = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.RESdetail;
                UpdateStatusButton();
                UpdateCHname();
            }

            SyvoRio.lib.DataStruct.tag_dsp_level dspLevel = SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel;
            sbyte valueHAL, valueAFL, valueLimit;
            try
            {
                // Models with a plain input VU count feed the HAlevel array to the meters;
                // otherwise the input AFL levels are used. Both are paired with the input limit
                // levels, and an exception ends only the input side for this tick.
                if (EnableINPUTvu)
                {
                    if (InputVUnum > 0)
                    {
                        for (int i = 0; i < CreateInputVUsuccess; i++)
                        {
                            valueHAL = dspLevel.HAlevel[i];
                            valueLimit = dspLevel.INPUT_Limit[i];
                            UpdateInputVU(i, valueHAL, valueLimit);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < CreateInputVUsuccess; i++)
                        {
                            valueAFL = dspLevel.INPUT_AFLlevel[i];
                            valueLimit = dspLevel.INPUT_Limit[i];
                            UpdateInputVU(i, valueAFL, valueLimit);
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }

            try
            {
                if (EnableOUTPUTvu)
                {
                    for (int i = 0; i < CreateOutputVUsuccess; i++)
                    {
                        // Channels with the limiter display on show their AFL level plus the limit
                        // bar. The others show AFL when the model has afl output VU and PFL
                        // otherwise, stored in tmpOutputVU first.
                        if (OutputLimitEnable[i])
                        {
                            valueAFL = dspLevel.OUTPUT_AFLlevel[i];
                            valueLimit = dspLevel.OutputLimit[i];
                            if (OutputVU[i] != null)
                                UpdateOutputVU(i, valueAFL, valueLimit);
                        }
                        else
                        {
                            if (ModelData.Output_VU_afl > 0)
                                tmpOutputVU[i] = dspLevel.OUTPUT_AFLlevel[i];
                            else
                                tmpOutputVU[i] = dspLevel.OUTPUT_PFLlevel[i];

                            if (OutputVU[i] != null)
                                UpdateOutputVU(i, tmpOutputVU[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Clamps to 0..96 on the UI thread and writes posvalue directly, without going through
        /// UpdateVisuals.
        /// </summary>
        private void UpdateInputVU(int chindex, int drLevel)
        {
            Dispatcher.Invoke(() =>
            {
                if (drLevel > 96)
                    drLevel = 96;
                else if (drLevel < 0)
                    drLevel = 0;

                if (chindex < inputPort)
                    InputVU[chindex].posvalue = drLevel;
            });
        }

        /// <summary>
        /// The drive level is clamped to 0..96 (for example -5 becomes 0 and 120 becomes 96), but
        /// the limit level is passed to UpdateLimitVisuals unclamped. Rows at or beyond inputPort
        /// are ignored.
        /// </summary>
        private void UpdateInputVU(int chindex, int drLevel, int lmLevel)
        {
            if (drLevel > 96)
                drLevel = 96;
            else if (drLevel < 0)
                drLevel = 0;

            if (chindex < inputPort)
            {
                Dispatcher.Invoke(() =>
                {
                    InputVU[chindex].LimitValue = InputVU[chindex].UpdateLimitVisuals(lmLevel);
                    InputVU[chindex].posvalue = InputVU[chindex].UpdateVisuals(drLevel);
                });
            }
        }


        /// <summary>
        /// Returns without drawing when chindex is above the built output count; otherwise it
        /// clamps to 0..96 and draws through UpdateVisuals.
        /// </summary>
        private void UpdateOutputVU(int chindex, int drLevel)
        {
            if (this.CreateOutputVUsuccess < chindex)
                return;
            if (drLevel > 96)
                drLevel = 96;
            else if (drLevel < 0)
                drLevel = 0;

            Dispatcher.Invoke(() =>
            {
                OutputVU[chindex].posvalue = OutputVU[chindex].UpdateVisuals(drLevel);
            });
        }

        /// <summary>
        /// Both the drive and the limit levels are clamped to 0..96 before the meter's visual
        /// updates run.
        /// </summary>
        private void UpdateOutputVU(int chindex, int drLevel, int lmLevel)
        {
            if (drLevel > 96)
                drLevel = 96;
            else if (drLevel < 0)
                drLevel = 0;

            if (lmLevel > 96)
                lmLevel = 96;
            else if (lmLevel < 0)
                lmLevel = 0;

            Dispatcher.Invoke(() =>
            {
                OutputVU[chindex].LimitValue = OutputVU[chindex].UpdateLimitVisuals(lmLevel);
                OutputVU[chindex].posvalue = OutputVU[chindex].UpdateVisuals(drLevel);
            });
        }
        /// <summary>
        /// Runs the Dispatcher.Invoke from a pool thread and awaits it, so the task completes after
        /// the UI write; the result is always true.
        /// </summary>
        private async Task<bool> UpdateInputVUasync(int chindex, int drLevel)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (drLevel > 96)
                        drLevel = 96;
                    else if (drLevel < 0)
                        drLevel = 0;

                    if (chindex < inputPort)
                        InputVU[chindex].posvalue = drLevel;
                });
            });

            return true;
        }

        private async Task<bool> UpdateInputVUasync(int chindex, int drLevel, int lmLevel)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (drLevel > 96)
                        drLevel = 96;
                    else if (drLevel < 0)
                        drLevel = 0;

                    if (chindex < inputPort)
                    {
                        InputVU[chindex].LimitValue = InputVU[chindex].UpdateLimitVisuals(lmLevel);
                        InputVU[chindex].posvalue = InputVU[chindex].UpdateVisuals(drLevel);
                    }
                });
            });

            return true;
        }

        /// <summary>
        /// Returns false without touching the meter when the index is above the built output count;
        /// otherwise it is true once the UI update has run.
        /// </summary>
        private async Task<bool> UpdateOutputVUasync(int chindex, int drLevel)
        {
            if (this.CreateOutputVUsuccess < chindex)
                return false;
            if (drLevel > 96)
                drLevel = 96;
            else if (drLevel < 0)
                drLevel = 0;

            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    OutputVU[chindex].posvalue = OutputVU[chindex].UpdateVisuals(drLevel);
                });
            });

            return true;
        }


        private async Task<bool> UpdateOutputVUasync(int chindex, int drLevel, int lmLevel)
        {
            if (drLevel > 96)
                drLevel = 96;
            else if (drLevel < 0)
                drLevel = 0;

            if (lmLevel > 96)
                lmLevel = 96;
            else if (lmLevel < 0)
                lmLevel = 0;

            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    OutputVU[chindex].LimitValue = OutputVU[chindex].UpdateLimitVisuals(lmLevel);
                    OutputVU[chindex].posvalue = OutputVU[chindex].UpdateVisuals(drLevel);
                });
            });

            return true;
        }

        /// <summary>
        /// Subscribed to the settings form's group edit event; it takes no action.
        /// </summary>
        private void GroupEdit(int DevID, int groupID, Transfer_TYPE TransType)
        {
        }
        Transfer_TYPE TransType;
        /// <summary>
        /// Receives the choice from frmGroupTransfer; cboGroup_DropDownClosed reads TransType after
        /// that dialog's ShowDialog returns.
        /// </summary>
        private void GetTransType(Transfer_TYPE value)
        {
            TransType = value;
        }
        /// <summary>
        /// Loads the device's scene, then opens the settings form modally with its update,
        /// firmware-list and panel EQ events forwarded to this control's events. ShowDialog blocks,
        /// so UpdateData runs after the form closes and sees its changes.
        /// </summary>
        private void ShowSetting()
        {
            SyvoRio.lib.kSTATE detail = SyvoRio.lib.DSPdata.arrDetail[DeviceID].Detail_State;
            SyvoRio.lib.ConnDSP.LoadScene(DeviceID);
            frmDeviceSetting frmSet = new frmDeviceSetting(DeviceID);
            frmSet.evnGroupEdit += GroupEdit;
            frmSet.evnUpdate += UPDate;
            frmSet.evnUpdateList += cmdUpdateFwList;
            frmSet.evnShowPanelEQ += ShowEQ_Panel;
            frmSet.ShowDialog();
            UpdateData();
        }

        /// <summary>
        /// Forwards the panel EQ request only after at least one scene load has been counted for
        /// the device.
        /// </summary>
        private void ShowEQ_Panel(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            if (SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.SceneLoad == 0)
                return;
            evnDeviceSetting?.Invoke(hdr);
        }
        private void cmdUpdateFwList(int devID, int listIDX, int FwID)
        {
            if (evnUpdateList != null)
            {
                evnUpdateList(devID, listIDX, FwID);
            }
        }
        /// <summary>
        /// Loads the scene and opens the EQH form modally; its save and load requests are turned
        /// into module headers and raised as evnEQHSaveFile and evnEQHLoadFile.
        /// </summary>
        private void ShowEQH()
        {
            SyvoRio.lib.ConnDSP.LoadScene(DeviceID);
            frmDSPicoEQH frmEQH = new frmDSPicoEQH();
            frmEQH.DeviceID = DeviceID;
            frmEQH.CtrSetup(new SyvoRio.lib.kStruct.tag_module_header(DeviceID));
            frmEQH.evnSaveFile += SaveEQH;
            frmEQH.evnLoadFile += LoadEQH;
            frmEQH.Closed += (s, args) => frmEQH = null;
            frmEQH.ShowDialog();
        }

        private void SaveEQH(int ID, SyvoRio.lib.kStruct.IOside IOside)
        {
            // The header carries the device index and I/O side, with both middle fields 0.
            evnEQHSaveFile?.Invoke(new SyvoRio.lib.kStruct.tag_module_header(ID, 0, 0, IOside));
        }

        private void LoadEQH(int ID, SyvoRio.lib.kStruct.IOside IOside)
        {
            evnEQHLoadFile?.Invoke(new SyvoRio.lib.kStruct.tag_module_header(ID, 0, 0, IOside));
        }

        /// <summary>
        /// DSP Update
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="firmwarepath"></param>
        /// <param name="dspID"></param>
        private void UPDate(string ip, string firmwarepath, int dspID)
        {
            evnUpdate?.Invoke(ip, firmwarepath, dspID);
        }

        /// <summary>
        /// Button cmdSYSmute Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdSYSmute_Click(object sender, RoutedEventArgs e)
        {
            // Hands the system mute to the library, then rereads sys_mute so the button reflects
            // the new state at once.
            SyvoRio.lib.ManageDSP.SYS_MUTE(DeviceID);
            UpdateStatusButton();
        }

        private void cmdGPIO_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Mouse Pressed == device Identity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void labStatus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Identify runs while the status label is held down; releasing the mouse or leaving
            // the label resets DeviceIdentity to -1 and stops it, so identify does not stay on if
            // the pointer leaves before release.
            SyvoRio.lib.DSPtrigger.IdentityDevice(DeviceID);
        }

        /// <summary>
        /// Mouse up == normal 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void labStatus_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SyvoRio.lib.DSPtrigger.DeviceIdentity = -1;
            SyvoRio.lib.DSPtrigger.IdentStop();
        }

        private void labStatus_MouseLeave(object sender, MouseEventArgs e)
        {
            SyvoRio.lib.DSPtrigger.DeviceIdentity = -1;
            SyvoRio.lib.DSPtrigger.IdentStop();
        }

        /// <summary>
        /// Flips GUI_LAG_ONOFF between 0 and 1, then refreshes so UpdatePing shows the other lag
        /// figure.
        /// </summary>
        private void tbxLag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ConfigService.GetByte(ConfigKey.GUI_LAG_ONOFF) > 0)
            {
                ConfigService.SetValue(ConfigKey.GUI_LAG_ONOFF, 0);
            }
            else
            {
                ConfigService.SetValue(ConfigKey.GUI_LAG_ONOFF, 1);
            }
            UpdateData();
        }
        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            // Editing opens only for a device in no group.
            if (SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID == 0)
            {
                evnDeviceEdit?.Invoke(DeviceID);
            }
        }
        /// <summary>
        /// A Ctrl+click opens EQH directly when VUrateRDY is 24 or DSP_EQH_ONOFF is set. Otherwise,
        /// when EQH is enabled and the PC is online, it asks for a password and checks the login
        /// with the server. It then requires a user type of at least PROGRAMER and a client_id
        /// equal to CPUID_string; each failure shows its own message. A plain click opens the
        /// settings form.
        /// </summary>
        private async void cmdSetting_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (SyvoRio.lib.kStruct.VUrateRDY == 24 || ConfigService.GetByte(ConfigKey.DSP_EQH_ONOFF) > 0)
                {
                    ShowEQH();
                }
                else if (SyvoRio.lib.kStruct.EnableEQH && SyvoRio.lib.kStruct.OnlineRDY)
                {
                    frmMessageBox msgbox = new frmMessageBox();
                    msgbox.showMessage(typeMessage.inputPassword);
                    msgbox.ShowDialog();
                    if (msgbox.result == ResultMessage.ok)
                    {
                        byte resultLogin = await SyvoRio.lib.ConnServer.CheckUserlogin(msgbox.resUsername, msgbox.resPassword);
                        msgbox = null;
                        if (resultLogin > 0 && (int)ConfigService.GetUserData().user_type >= (int)SyvoRio.lib.kClient.PROGRAMER)
                        {
                            if (ConfigService.GetUserData().client_id == SyvoRio.lib.kStruct.CPUID_string)
                            {
                                ShowEQH();
                            }
                            else
                            {
                                frmMessageBox msgbox2 = new frmMessageBox();
                                msgbox2.showMessage("Error", "this device cannot use this function");
                                msgbox2.ShowDialog();
                            }
                        }
                        else
                        {
                            frmMessageBox msgbox2 = new frmMessageBox();
                            msgbox2.showMessage(typeMessage.incorrectpassword);
                            msgbox2.ShowDialog();
                        }
                    }
                }
            }
            else
            {
                ShowSetting();
            }
        }

        private void cmdShowPanelEQ_Click(object sender, RoutedEventArgs e)
        {
            SyvoRio.lib.kStruct.tag_module_header hdr = new SyvoRio.lib.kStruct.tag_module_header(DeviceID, 0, 0, SyvoRio.lib.kStruct.IOside.PanelEQ);
            evnDeviceSetting?.Invoke(hdr);
        }

        /// <summary>
        /// After confirmation, it sends this device's current data to the group held in GroupCheck.
        /// The progress bar opens at 0.2 and evnTools gets SEND_GROUP_DATA. The device data, group
        /// setting and member reset then run on a pool thread, and the bar closes once that work
        /// finishes.
        /// </summary>
        private async void cmdJoinGroup_Click(object sender, RoutedEventArgs e)
        {
            frmMessageBox msgBox = new frmMessageBox();
            msgBox.showMessage(typeMessage.DspSendCurrentToGroup);
            msgBox.ShowDialog();
            if (msgBox.result == ResultMessage.ok)
            {
                SyvoRio.lib.kStruct.tag_module_header tmpHdr = new SyvoRio.lib.kStruct.tag_module_header(DeviceID, 0, SyvoRio.lib.DSPdata.DeviceAr[DeviceID].GroupCheck);
                SyvoRio.lib.kStruct.ProcBar.TabValue = 0.2;
                evnTools?.Invoke(tmpHdr, SyvoRio.lib.kStruct.MODULE_TYPE.SYSTEM, SyvoRio.lib.kCOMMAND.SEND_GROUP_DATA);
                SyvoRio.lib.kStruct.ProcBar.Header = "Join Group";
                SyvoRio.lib.kStruct.ProcBar.Content = "Sending Data to DSP ...";
                await Task.Run(() =>
                {
                    SyvoRio.lib.ManageDSP.SendCurrentDataToDevice(tmpHdr);
                    SyvoRio.lib.ManageDSP.SetDSPgroup(DeviceID, SyvoRio.lib.DSPdata.DeviceAr[DeviceID].GroupCheck);
                    // GroupID must be stored before the next line, which uses it to pick the group
                    // whose members are reset.
                    SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID = (byte)SyvoRio.lib.DSPdata.DeviceAr[DeviceID].GroupCheck;
                    SyvoRio.lib.DSPdata.GroupAr[SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID].GroupMemberReset();

                    // The work runs on a pool thread, so the combo-box rebuild is sent to the UI
                    // thread.
                    Dispatcher.Invoke(() =>
                    {
                        UpdateGroup();
                    });
                });
                SyvoRio.lib.kStruct.ProcBar.Finish();
            }
        }



        private void cboGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Treats a closed drop-down as a user pick, ignoring it while UpdateGroup is rebuilding or
        /// when nothing is selected, and acts only when the group actually changes.
        /// </summary>
        private void cboGroup_DropDownClosed(object? sender, EventArgs e)
        {
            if (ResUpdate)
                return;
            ComboBoxItem cb1 = (ComboBoxItem)cboGroup.SelectedItem;
            if (cb1 == null)
                return;
            int FindGroupID = (int)((ComboBoxItem)cb1).DataContext;

            if (SyvoRio.lib.DSPdata.arrDevice[DeviceID].Parameter.GroupID != FindGroupID)
            {
                // A non-zero group asks how to transfer data through a modal dialog; TransType
                // starts as no, so closing that dialog without a choice keeps no. Group 0 always
                // uses copyGroup and makes the block editable again.
                if (FindGroupID != 0)
                {
                    TransType = Transfer_TYPE.no;
                    frmGroupTransfer frmTrans = new frmGroupTransfer();
                    frmTrans.evnTransValue += GetTransType;
                    frmTrans.ShowDialog();
                    bEditTag = "";
                }
                else
                {
                    TransType = Transfer_TYPE.copyGroup;
                    bEditTag = "edit";
                }

                OnPropertyChanged("bEditTag");
                // The change is keyed by the device's MAC string; the combo box is then rebuilt
                // from the new state before the host is told through evnGroupChange.
                SyvoRio.lib.ManageGroup.editDeviceGroupSelect(SyvoRio.lib.DSPdata.arrDevice[DeviceID].devMACstring, FindGroupID, TransType);

                UpdateGroup();
                evnGroupChange?.Invoke(DeviceID, FindGroupID);
            }
        }
    }

}
