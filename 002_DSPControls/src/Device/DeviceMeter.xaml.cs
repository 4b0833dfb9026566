/*
 * Builds and refreshes the meter panel for the one device selected by modData.DeviceID. It reads
 * model, status and extension data live from DSPdata.arrDevice on every access. UpdateData sizes
 * the input/output VU strips, the protection status strip and the GPIO rows to the device's
 * current counts, recreating child controls only when a count changes. It then refreshes states
 * and labels through updateStatus and updateContent. UpdateVU pushes level values into the VU
 * controls that UpdateData created. Clicks on mute and GPO controls go to ManageDSP and then
 * refresh this panel right away.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Timers;

using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device {
    public partial class DeviceMeter : UserControl, System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Selects the device; the three properties below read DSPdata.arrDevice[modData.DeviceID]
        /// afresh on every access, so a change to DeviceID switches all of them at once.
        /// </summary>
        public kStruct.tag_module_header modData;
        private kStruct.Device_Model devModel {
            get {
                return DSPdata.arrDevice[modData.DeviceID].ModelData;
            }
        }
        private DataStruct.tag_status devStatus {
            get {
                return DSPdata.arrDevice[modData.DeviceID].DSPstatus;
            }
        }
        private kStruct.EXTmodel devModule {
            get {
                return DSPdata.arrDevice[modData.DeviceID].EXTmodule;
            }
        }
        /// <summary>
        /// The GPIO strip needs one row per pin on the larger side, for example GPI 4 and GPO 8
        /// give 8 rows.
        /// </summary>
        private int gpioNum {
            get {
                if (devModel.GPI > devModel.GPO)
                    return devModel.GPI;
                else
                    return devModel.GPO;
            }
        }
        /// <summary>
        /// Start empty so that the length comparisons in CreateVU and UpdateData treat the first
        /// call as a size change.
        /// </summary>
        private ctrVUstatus[] inputVU = new ctrVUstatus[0];
        private ctrVUstatus[] outputVU = new ctrVUstatus[0];
        private ctrStatus[] outputStatus = new ctrStatus[0];
        private ctrGPIO[] GPIO = new ctrGPIO[0];

        private kStruct.DstackModel subModel;
        private int inputNum;
        private int outputNum;
        /// <summary>
        /// True for HBE, IP300 and MCA models; it picks UpdateDbVU over UpdateLogVU for every
        /// channel.
        /// </summary>
        private Boolean vuDBtype;
        private Boolean inVUenable;
        private Boolean outVUenable;
        /// <summary>
        /// UpdateData compares these with the port counts it has just read and only calls CreateVU
        /// when either one differs.
        /// </summary>
        public int tmpInputNum;
        public int tmpOutputNum;
        /// <summary>
        /// False while strips are being rebuilt or refreshed, and true once UpdateData has
        /// finished.
        /// </summary>
        public Boolean BlockReady;

        public DeviceMeter() {
            InitializeComponent();
            this.DataContext = this;
        }
        /// <summary>
        /// Shows a strip only when the model reports a VU of either kind and the port count is
        /// above zero. It rebuilds the child controls only when the count differs from the current
        /// array length, so repeated calls with the same count keep the existing controls and their
        /// mute handlers.
        /// </summary>
        private void CreateVU() {
            BlockReady = false;
            inVUenable = false;
            if ((devModel.Input_VU > 0) || (devModel.Input_VU_afl > 0)) {
                if (inputNum > 0) {
                    inVUenable = true;
                }
            }
            if (inVUenable == false) {
                borInputLable.Visibility = Visibility.Collapsed;
                borInputVU.Visibility = Visibility.Collapsed;
            }
            else {
                borInputLable.Visibility = Visibility.Visible;
                borInputVU.Visibility = Visibility.Visible;
                if (inputNum != inputVU.Length) {
                    this.stkInputVU.Children.Clear();
                    // Array.Resize keeps the old elements, but the stack was just cleared and
                    // every slot is reassigned below, so only new controls are shown.
                    Array.Resize(ref inputVU, inputNum);
                    for (int i = 0; i < inputNum; i++) {
                        // Channel names are char arrays in the device data; trimChartoString turns
                        // them into the label text.
                        String sContent = new String(DSPdata.arrDevice[modData.DeviceID].InputData[i].name);
                        inputVU[i] = new ctrVUstatus();
                        inputVU[i].vuChannel = i;
                        inputVU[i].chContent = kStruct.trimChartoString(sContent);
                        inputVU[i].evnMute += new ctrVUstatus.muteChannel(inputMute);
                        this.stkInputVU.Children.Add(inputVU[i]);
                    }
                }
            }
            outVUenable = false;
            if ((devModel.Output_VU > 0) || (devModel.Output_VU_afl > 0)) {
                if (outputNum > 0) {
                    outVUenable = true;
                }
            }
            if (outVUenable == false) {
                borOutputVU.Visibility = Visibility.Collapsed;
            }
            else {
                borOutputVU.Visibility = Visibility.Visible;
                if (outputNum != outputVU.Length) {
                    this.stkOutputVU.Children.Clear();
                    // The output strip gets a fresh array instead of a resize; the result is the
                    // same because every slot is filled below.
                    outputVU = new ctrVUstatus[outputNum];
                    for (int i = 0; i < outputNum; i++) {
                        String sContent = new String(DSPdata.arrDevice[modData.DeviceID].OutputData[i].name);
                        outputVU[i] = new ctrVUstatus();
                        outputVU[i].vuChannel = i;
                        outputVU[i].chContent = kStruct.trimChartoString(sContent) + "TT";
                        outputVU[i].evnMute += new ctrVUstatus.muteChannel(outpuMute);
                        this.stkOutputVU.Children.Add(outputVU[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the port counts must be read before CreateVU, and all strips must exist
        /// before updateStatus and updateContent index into them. The method always returns 1.
        /// </summary>
        public byte UpdateData() {
            BlockReady = false;
            if (devModel.DeviceTYPE == kStruct.Device_TYPE.HBE || devModel.DeviceTYPE == kStruct.Device_TYPE.IP300 || devModel.DeviceTYPE == kStruct.Device_TYPE.MCA)
                vuDBtype = true;
            else
                vuDBtype = false;
            inputNum = DSPdata.GetInputPort(modData);
            outputNum = DSPdata.GetOutputPort(modData);

            if ((tmpInputNum != inputNum) || (tmpOutputNum != outputNum)) {
                CreateVU();
            }

            if (devModule.protecModule > 0) {
                grdStatus.Visibility = Visibility.Visible;
                // The protection strip is rebuilt only when the channel count differs from the
                // existing array; updateStatus then indexes the status arrays up to this length.
                if (devModule.protecChannel != outputStatus.Length) {
                    this.stkStatus.Children.Clear();
                    outputStatus = new ctrStatus[devModule.protecChannel];
                    for (int i = 0; i < devModule.protecChannel; i++) {
                        outputStatus[i] = new ctrStatus();
                        this.stkStatus.Children.Add(outputStatus[i]);
                    }
                }
                // The power-button table is indexed by the module number; only an entry of 1 shows
                // cmdON.
                if (kStruct.ProtecModelPower[devModule.protecModule] == 1) {
                    cmdON.Visibility = Visibility.Visible;
                } else {
                    cmdON.Visibility = Visibility.Collapsed;
                }
            }
            else {
                grdStatus.Visibility = Visibility.Collapsed;
                cmdON.Visibility = Visibility.Collapsed;
            }

            if (gpioNum > 0) {
                grdGPIO.Visibility = Visibility.Visible;
                grdCMDgpio.Visibility = Visibility.Visible;
                if (gpioNum != GPIO.Length) {
                    this.stkgpio.Children.Clear();
                    GPIO = new ctrGPIO[gpioNum];
                    for (int i = 0; i < gpioNum; i++) {
                        GPIO[i] = new ctrGPIO();
                        GPIO[i].GPIONUM = i;
                        // Labels use three digits, for example pin 7 becomes "GPI 007" and "GPO
                        // 007".
                        GPIO[i].gpiName = "GPI " + i.ToString("000");
                        GPIO[i].gpoName = "GPO " + i.ToString("000");
                        GPIO[i].evnGPO += new ctrGPIO.GPOtrig(gpoTick);
                        this.stkgpio.Children.Add(GPIO[i]);
                    }
                }
            } else {
                grdGPIO.Visibility = Visibility.Collapsed;
                grdCMDgpio.Visibility = Visibility.Collapsed;
            }

            this.updateStatus();
            this.updateContent();
            BlockReady = true;
            return 1;
        }


        public string bDeviceName {
            get;
            set;
        }
        public string bIP {
            get;
            set;
        }
        public string bModel {
            get;
            set;
        }
        public string bGroup {
            get;
            set;
        }
        /// <summary>
        /// Device name, address, model and group are bound auto-properties, so each needs its own
        /// notification. The group name is looked up in ManageGroup.arrGroupDevice by GroupID, and
        /// GroupID 0 is used as an index too.
        /// </summary>
        public void updateContent() {
            bDeviceName = DSPdata.arrDevice[modData.DeviceID].devName;
            bIP = DSPdata.arrDevice[modData.DeviceID].devIPstring;
            bModel = DSPdata.arrDevice[modData.DeviceID].ModelData.ModelName;
            bGroup = ManageGroup.arrGroupDevice[DSPdata.arrDevice[modData.DeviceID].Parameter.GroupID].Name;
            OnPropertyChanged("bDeviceName");
            OnPropertyChanged("bIP");
            OnPropertyChanged("bModel");
            OnPropertyChanged("bGroup");

            // The enable flags guard these loops so that they only run when CreateVU has built a
            // control for every port.
            if (inVUenable == true) {
                for (int i = 0; i < inputNum; i++) {
                    String sContent = new String(DSPdata.arrDevice[modData.DeviceID].InputData[i].name);
                    inputVU[i].chContent = kStruct.trimChartoString(sContent);
                }
            }
            if (outVUenable == true) {
                for (int i = 0; i < outputNum; i++) {
                    String sContent = new String(DSPdata.arrDevice[modData.DeviceID].OutputData[i].name);
                    outputVU[i].chContent = kStruct.trimChartoString(sContent);
                }
            }
        }

        /// <summary>
        /// Copies mute, GPIO, protection and supply values into controls that already exist. It is
        /// called after every local mute or GPO action, so the panel shows the new state without
        /// waiting for another UpdateData.
        /// </summary>
        public void updateStatus() {
            if (DSPdata.arrDevice[modData.DeviceID].DSPstatus.sys_mute == kMUTE.FALSE) {
                cmdSYSmute.Tag = "mute";
            } else {
                cmdSYSmute.Tag = "un_mute";
            }

            if ((inputNum > 0) && (inVUenable == true)) {
                for (int i = 0; i < inputNum; i++) {
                    inputVU[i].Mute = DSPdata.arrDevice[modData.DeviceID].DSPstatus.inMute[i];
                }
            }
            if ((outputNum > 0) && (outVUenable == true)) {
                for (int i = 0; i < outputNum; i++) {
                    outputVU[i].Mute = DSPdata.arrDevice[modData.DeviceID].DSPstatus.outMute[i];
                }
            }

            if (gpioNum > 0) {
                for (int i = 0; i < GPIO.Length; i++) {
                    GPIO[i].gpiData = DSPdata.arrDevice[modData.DeviceID].GPI[i];
                    GPIO[i].gpoData = DSPdata.arrDevice[modData.DeviceID].GPO[i];
                }
            }

            if (devModule.protecModule > 0) {
                for (int i = 0; i < outputStatus.Length; i++) {
                    outputStatus[i].clip = devStatus.clip[i];
                    outputStatus[i].prot = devStatus.protec[i];
                    outputStatus[i].temp = devStatus.temp[i];
                }
            }

            // Supply readings get a unit suffix, for example 230 becomes "230VAC".
            txtVac.Text = DSPdata.arrDevice[modData.DeviceID].DSPstatus.vac + "VAC";
            txtVdc.Text = DSPdata.arrDevice[modData.DeviceID].DSPstatus.vdc + "VDC";

        }

        /// <summary>
        /// Input meters read HAlevel when the model has a plain input VU and fall back to
        /// INPUT_AFLlevel when it has only the AFL kind. Outputs always read OUTPUT_AFLlevel. Each
        /// value is a signed byte passed to the dB or log display chosen by vuDBtype.
        /// </summary>
        public void UpdateVU() {
            if (inVUenable == true) {
                for (int i = 0; i < inputNum; i++) {
                    sbyte sData;
                    if (devModel.Input_VU > 0) {
                        sData = DSPdata.arrDevice[modData.DeviceID].DSPlevel.HAlevel[i];
                    }
                    else {
                        sData = DSPdata.arrDevice[modData.DeviceID].DSPlevel.INPUT_AFLlevel[i];
                    }
                    if (vuDBtype == true) {
                        inputVU[i].UpdateDbVU(sData);
                    }
                    else {
                        inputVU[i].UpdateLogVU(sData);
                    }
                }
            }
            if (outVUenable == true) {
                for (int i = 0; i < outputNum; i++) {
                    if (vuDBtype == true) {
                        outputVU[i].UpdateDbVU(DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[i]);
                    }
                    else {
                        outputVU[i].UpdateLogVU(DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The input channel index from the VU control is sent as a toggle for this device; the
        /// status is refreshed immediately afterwards.
        /// </summary>
        private void inputMute(int ch) {
            ManageDSP.INPUT_MUTE(new kStruct.tag_module_header(modData.DeviceID, ch, 0, IOside.INPUT), kMUTE.TOGGLE);
            this.updateStatus();
        }
        private void outpuMute(int ch) {
            ManageDSP.OUTPUT_MUTE(new kStruct.tag_module_header() { DeviceID = modData.DeviceID, IOside = IOside.OUTPUT, chindex = ch, GroupID = 0 }, kMUTE.TOGGLE);
            this.updateStatus();
        }
        /// <summary>
        /// Flips the chosen GPO byte in the shared device data between 0 and 0xff before asking
        /// ManageDSP to send GPO for the device, so the value sent is the new one.
        /// </summary>
        private void gpoTick(int gpoNum, byte data) {
            if (DSPdata.arrDevice[modData.DeviceID].GPO[gpoNum] == 0) {
                DSPdata.arrDevice[modData.DeviceID].GPO[gpoNum] = 0xff;
            }
            else {
                DSPdata.arrDevice[modData.DeviceID].GPO[gpoNum] = 0;
            }
            ManageDSP.SYS_SEND_GPO(modData.DeviceID, 0);
            this.updateStatus();
        }

        private void cmdSYSmute_Click(object sender, RoutedEventArgs e) {
            ManageDSP.SYS_MUTE(modData.DeviceID);
            this.updateStatus();
        }

        /// <summary>
        /// These button pairs only swap which of the two buttons is visible, so exactly one of each
        /// pair shows at a time.
        /// </summary>
        private void cmdGPIOClose_Click(object sender, RoutedEventArgs e) {
            cmdGPIOopen.Visibility = Visibility.Visible;
            cmdGPIOClose.Visibility = Visibility.Collapsed;
        }

        private void cmdGPIOopen_Click(object sender, RoutedEventArgs e) {
            cmdGPIOClose.Visibility = Visibility.Visible;
            cmdGPIOopen.Visibility = Visibility.Collapsed;
        }

        private void cmdStatusOpen_Click(object sender, RoutedEventArgs e) {
            cmdStatusClose.Visibility = Visibility.Visible;
            cmdStatusOpen.Visibility = Visibility.Collapsed;
        }

        private void cmdStatusClose_Click(object sender, RoutedEventArgs e) {
            cmdStatusOpen.Visibility = Visibility.Visible;
            cmdStatusClose.Visibility = Visibility.Collapsed;
        }

    }
}
