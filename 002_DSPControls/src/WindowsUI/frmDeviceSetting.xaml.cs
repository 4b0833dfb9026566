/*
 * Runs a WPF settings dialog for one device, picked by DeviceID from the shared DSPdata arrays
 * (arrDevice, arrDetail, DeviceAr). The devID constructor builds the combo lists before the window
 * loads. Window_Loaded then fills the controls from device and model data and starts a 500 ms
 * timer that polls DeviceAr response counters for Wi-Fi scan results and brightness changes. Some
 * controls send to the device at once (brightness slider, digital filter, LED type, Wi-Fi
 * buttons), while CmdSave_Click gathers the rest through SaveBlueArt or the sub-model call,
 * SaveGroup and SaveDevice, then closes. Firmware updates, the panel EQ and group edits go to the
 * owner through events. The b-prefixed auto-properties reach the view only when OnPropertyChanged
 * is raised with their name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Net;

using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using DSP.Controls.FormsData;
using JALRENOR.Controls.WindowsUI;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// frmDeviceSetting.xaml 的互動邏輯
    /// </summary>
    public partial class frmDeviceSetting : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Parallel arrays behind the group combo: combo position n shows cboGroupName[n] and
        /// stands for group ID cboGroupIndex[n], so SaveGroup turns a SelectedIndex into a group ID
        /// by indexing cboGroupIndex.
        /// </summary>
        public int[] cboGroupIndex = new int[ManageGroup.groupCount + 1];
        public string[] cboGroupName = new string[ManageGroup.groupCount + 1];

        /// <summary>
        /// PrepareFrmData fills this list with every entry disabled, and LoadBlueArt then enables
        /// entries by list position.
        /// </summary>
        private List<cboListModelType> dstackModelTypes = new List<cboListModelType>();
        private List<cboListModelType> batteryTypes = new List<cboListModelType>();
        /// <summary>
        /// Holds string counts 3 to 7, so combo index = count - 3 (3 strings is index 0, 7 is index
        /// 4).
        /// </summary>
        private List<cboListModelType> batteryString = new List<cboListModelType>();


        /// <summary>
        /// Raised by SaveGroup after the group change has been applied through ManageGroup, with
        /// the device, its new group ID and the transfer type used.
        /// </summary>
        public event ValueGroupEdit evnGroupEdit;
        public delegate void ValueGroupEdit(int DeviceID, int newGroupID, Transfer_TYPE TransType);

        public delegate void ValueID(int dspID);

        /// <summary>
        /// Raised by FWfileUpdate_Click with the device IP, the chosen file path and the device's
        /// devID; the dialog closes only when a handler is attached.
        /// </summary>
        public event ValuePath evnUpdate;
        public delegate void ValuePath(string ip, string firmwarepath, int dspID);

        /// <summary>
        /// Raised by UpdateFWfromList_Click with the device, the selected list position and that
        /// entry's firmware id.
        /// </summary>
        public event FwFirmwareList evnUpdateList;
        public delegate void FwFirmwareList(int DeviceID,int ListIDX,int FwID);

        /// <summary>
        /// Raised by cmdPanelEQ_Click with modData, whose DeviceID is set in Window_Loaded.
        /// </summary>
        public event ShowSubFrm evnShowPanelEQ;
        public delegate void ShowSubFrm(tag_module_header hdr);

        /// <summary>
        /// Started in Window_Loaded and stopped when the window closes.
        /// </summary>
        private DispatcherTimer tmrRefUpdate = new DispatcherTimer();

        /// <summary>
        /// Last response counters seen by DeviceSetting_res; starting at -1 makes the first tick
        /// treat any real counter value as a change.
        /// </summary>
        private int tmpStatusRes = -1;
        private int tmpBrightRes=-1;
        private int tmpColorRes = -1;
        /// <summary>
        /// True while code itself writes sldBright, so sldBright_ValueChanged does not send that
        /// value back to the device.
        /// </summary>
        private bool RESupdate = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers in this class pass the property name explicitly, because the auto-properties
        /// never call this themselves.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Transfer mode for a group change: SaveGroup sets it directly, and frmGroupTransfer can
        /// replace it through GetTransType.
        /// </summary>
        private Transfer_TYPE TransType;
        private Color selColor;

        #region WINDOW UI EVENT
        /// <summary>
        /// DeviceID stays at its default 0 here, so the title reads "Device Setting  1#". No lists
        /// are prepared and no theme is merged.
        /// </summary>
        public frmDeviceSetting()
        {
            InitializeComponent();
            this.DataContext = this;
            bTitle = "Device Setting  " + (DeviceID + 1).ToString() + "#";
            OnPropertyChanged("bTitle");
        }

        /// <summary>
        /// DeviceID must be set before PrepareFrmData, which reads arrDetail[DeviceID]. The theme
        /// dictionary is merged before FindResource("dsHeader"), so the header text comes from the
        /// current theme. For devID 2 the title is the header text followed by "  3#".
        /// </summary>
        public frmDeviceSetting(int devID)
        {
            InitializeComponent();
            this.DataContext = this;

            DeviceID = devID;
            PrepareFrmData();

            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);

            this.bTitle = this.FindResource("dsHeader") as string + "  " + (DeviceID + 1).ToString() + "#";
            OnPropertyChanged("bTitle");
            CreateListFirmware();

        }

        public int DeviceID;
        private Device_Model Modeldata;
        private tag_module_header modData=new tag_module_header();
        /// <summary>
        /// modData.DeviceID is set first because the TAG_* requests below and later handlers send
        /// through modData. LoadDeviceData must run before the other loaders, since it assigns
        /// Modeldata, which they all read.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            modData.DeviceID = DeviceID;
            cmdPanelEQ.Visibility = Visibility.Hidden;
            LoadDeviceData();

            LoadBlueArt();
            if (Modeldata.DeviceTYPE != Device_TYPE.TRP) { bDfilter = false; OnPropertyChanged("bDfilter"); }

            GetVolumeType();
            GetWifiData();
            GetPanelBright();

            ManageDSP.TAG_COLOR_GET(modData);
            ManageDSP.TAG_BRIGHT_GET(modData);

            // An IPv4 string gives four bytes, one per edit box.
            byte[] ip = IPAddress.Parse(DSPdata.arrDevice[DeviceID].devIPstring).GetAddressBytes();

            int intID = 0;
            this.ip0.Text = ip[0].ToString();
            this.ip1.Text = ip[1].ToString();
            this.ip2.Text = ip[2].ToString();
            this.ip3.Text = ip[3].ToString();
            int i, n;
            n = 0;
            // Keeps each used group whose model ID matches this device's model, plus group 0
            // whenever it is used. Example: group 0 used, group 1 used with another model, group 2
            // used with the same model gives combo entries group 0 at index 0 and group 2 at index
            // 1.
            for (i = 0; i < ManageGroup.groupCount; i++)
                if(ManageGroup.arrGroupDevice[i].Status == GROUP_STATUS.GP_USED)
                    if((DSPdata.arrDevice[DeviceID].ModelData.ID == ManageGroup.arrGroupDevice[i].ModelData.ID) || (i==0))
                    {
                        this.cboGroupIndex[n] = ManageGroup.arrGroupDevice[i].ID;
                        this.cboGroupName[n] = ManageGroup.arrGroupDevice[i].Name;
                        n++;
                    }
            // TabIndex also carries the group ID. intID ends on the combo position whose ID equals
            // the device's current GroupID and stays 0 when none match.
            for (i = 0; i < n; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = cboGroupName[i];
                item.TabIndex = cboGroupIndex[i];
                this.cboGroup.Items.Add(item);
                if (cboGroupIndex[i] == Convert.ToInt32(DSPdata.arrDevice[DeviceID].Parameter.GroupID))
                    intID = i;
            }
            this.cboGroup.SelectedIndex = intID;

            // The combo index is the stored filter value minus 16: a stored 20 selects index 4,
            // and anything below 16 selects index 18. Saving adds 16 back, so index 18 is written
            // as 34.
            if ((DSPdata.arrDevice[DeviceID].Parameter.digitalFilter - 16) < 0)
                this.cboDfilter.SelectedIndex = 18;
            else
                this.cboDfilter.SelectedIndex = DSPdata.arrDevice[DeviceID].Parameter.digitalFilter-16;

            // The IP boxes can be edited only in static mode; rdoDHCP_Checked and
            // rdoStatic_Checked keep them in step after this.
            if (DSPdata.arrDevice[DeviceID].DeviceDetail.iptype == kIP_STATE.IP_STATIC)
            {
                this.rdoStatic.IsChecked = true;
                txtIPEnable(true);
            }
            else
            {
                rdoDHCP.IsChecked = true;
                txtIPEnable(false);
            }
            // 0xff means the color is enabled and any other value means disabled. SaveDevice
            // writes back either 0xff or 0, and the colour from selColor.
            selColor = Color.FromRgb(DSPdata.arrDevice[DeviceID].devColor.R, DSPdata.arrDevice[DeviceID].devColor.G, DSPdata.arrDevice[DeviceID].devColor.B);
            if (DSPdata.arrDevice[DeviceID].devColor.enable == 0xff)
            {
                this.chkColor.IsChecked = true;
            }
            else
            {
                this.chkColor.IsChecked = false;
            }
            // A DispatcherTimer ticks on the UI thread. Stopping it on Closed ends the polling of
            // DSPdata once the window is gone.
            tmrRefUpdate.Interval = TimeSpan.FromMilliseconds(500);
            tmrRefUpdate.Tick += TmrRefUpdate_Tick;
            tmrRefUpdate.Start();
            Closed += (s, e) => tmrRefUpdate.Stop();
        }
        /// <summary>
        /// Any exception from a poll is swallowed, so one bad read does not end the dialog, and the
        /// next tick tries again.
        /// </summary>
        private void TmrRefUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                WifiUpdate();
                DeviceSetting_res();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Brightness is re-read only when StatusRes has moved and BrightnessRes has also changed.
        /// Example: StatusRes going 5 to 6 with the same BrightnessRes does nothing, and a new
        /// BrightnessRes alone waits until StatusRes moves. bShowBright is set here without a
        /// change notification.
        /// </summary>
        private void DeviceSetting_res()
        {
            if (DSPdata.DeviceAr[DeviceID].Response.StatusRes != tmpStatusRes)
            {
                tmpStatusRes = DSPdata.DeviceAr[DeviceID].Response.StatusRes;
                if (tmpBrightRes != DSPdata.DeviceAr[DeviceID].Response.BrightnessRes)
                {
                    tmpBrightRes = DSPdata.DeviceAr[DeviceID].Response.BrightnessRes;
                    if (Modeldata.Panel_LED > 0)
                    {
                        bShowBright = true;
                        RESupdate = true;
                        // RESupdate brackets the write so the slider's ValueChanged handler skips
                        // sending this value back to the device.
                        base.Dispatcher.Invoke(() =>
                        {
                            sldBright.Value = DSPdata.DeviceAr[DeviceID].Brightness;
                        });
                        RESupdate = false;
                    }
                }
            }
        }
        /// <summary>
        /// Also copies the current WifiSSIDlist counter into ssidResponse, so WifiUpdate reacts
        /// only to scan answers that arrive later.
        /// </summary>
        private void LoadDeviceData()
        {
            this.txtDeviceName.Text = kStruct.trimChartoString(DSPdata.arrDevice[DeviceID].DeviceDetail.deviceName);
            this.txtMac.Text = DSPdata.arrDevice[DeviceID].devMACstring;
            this.ssidResponse = DSPdata.DeviceAr[DeviceID].Response.WifiSSIDlist;

            Modeldata = DSPdata.arrDevice[DeviceID].ModelData;
            // Only model ID 104 shows the serial number and MAC rows.
            if (Modeldata.ID == 104)
            {
                bLsn = true;
                bLmac = true;
                this.txtSN.Text = DSPdata.arrDevice[DeviceID].DSPsn;
                this.txtMC.Text = DSPdata.arrDevice[DeviceID].devMACstring;
            }
            else
            {
                bLsn = false;
                bLmac = false;
            }
            // Wi-Fi host settings appear only for models with a WIFI_Client capability.
            if (Modeldata.WIFI_Client > 0)
            {
                bShowWifiHost = true;
                // If detail state slot 10 is already Success, the Wi-Fi list is built now instead
                // of waiting for a timer tick.
                if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[10].state == kSTATE.Success)
                    resWIFI(kSTATE.FINISH);
            }
            else
                bShowWifiHost = false;
            OnPropertyChanged("bShowWifiHost");

            this.txtModel.Text = Modeldata.ModelName;
            // Each capability below follows one pattern: a value above 0 shows its row with that
            // value as the limit, and 0 hides the row.
            if(Modeldata.Input_Delay>0)
            {
                bLinputDelay = true;
                txtMaxINdelay.Text = Modeldata.Input_Delay.ToString();
            }
            else
                bLinputDelay = false;

            if (Modeldata.Output_Delay > 0)
            {
                bLoutputDelay = true;
                txtMaxOUTdelay.Text = Modeldata.Output_Delay.ToString();
            }
            else
                bLoutputDelay = false;

            if (Modeldata.Input_EQ > 0)
            {
                bLinputEQband = true;
                txtEQinputBand.Text = Modeldata.Input_EQ.ToString();

            }
            else
                bLinputEQband = false;

            if (Modeldata.Output_EQ > 0)
            {
                bLoutputEQband = true;
                txtEQoutputBand.Text = Modeldata.Output_EQ.ToString();
            }
            else
                bLoutputEQband = false;

            if (Modeldata.Output_FIR > 0)
            {
                bLfir = true;
                txtFirTabs.Text = Modeldata.Output_FIR.ToString();
            }
            else
                bLfir = false;

            // SFOD devices hide both the reset button and the IP-type section.
            if (Modeldata.DeviceTYPE == Device_TYPE.SFOD)
            {
                cmdRESET.Visibility = Visibility.Hidden;
                bIPtype = false;
            }
            else
                bIPtype = true;

            if (Modeldata.group_device > 0)
                bShowGroup = true;
            else
                bShowGroup = false;

            // The sub-model combo needs both Show_Submodel and SubModelEnable above 0. With
            // Show_Submodel set but SubModelEnable at 0, bShowSubModel keeps its default false.
            if (Modeldata.Show_Submodel > 0)
            {
                if (Modeldata.SubModelEnable > 0)//使用 SubModel
                {
                    bShowSubModel = true;
                    CreateSubmodelList();
                    // The raw stored SubModel is used as the selection. SaveDevice writes
                    // cboSubmodel.SelectedIndex back unchanged, with no offset.
                    this.bSubModel = DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                    OnPropertyChanged("bSubModel");

                }
            }
            else
                bShowSubModel = false;
            OnPropertyChanged("bShowSubModel");
            OnPropertyChanged("bShowGroup");
            OnPropertyChanged("bIPtype");

            OnPropertyChanged("bLinputDelay");
            OnPropertyChanged("bLoutputDelay");
            OnPropertyChanged("bLinputEQband");
            OnPropertyChanged("bLoutputEQband");
            OnPropertyChanged("bLfir");

            this.bColor = false;
            OnPropertyChanged("bColor");

            OnPropertyChanged("bLsn");
            OnPropertyChanged("bLmac");
        }
        public List<cboListModelType> DstackModelList
        {
            get { return (this.dstackModelTypes); }
        }
        public List<cboListModelType> batteryList
        {
            get { return (this.batteryTypes); }
        }
        public List<cboListModelType> batteryStringList
        {
            get { return (this.batteryString); }
        }
        
        private List<cboListModelType> subModelTypes = new List<cboListModelType>();
        public List<cboListModelType> SubModelList
        {
            get { return (this.subModelTypes); }
        }
        /// <summary>
        /// Appends each DeviceSubModelLIB entry whose ModelID equals this device's model, in
        /// library order; the list is not cleared first.
        /// </summary>
        private void CreateSubmodelList()
        {
            int intMAX = DeviceSubModelLIB.Length;
            int i;
            for (i = 0; i < intMAX; i++)
            {
                if (DeviceSubModelLIB[i].ModelID == Modeldata.ID)
                {
                    
                    this.subModelTypes.Add(new cboListModelType()
                    {
                        ID = (byte)DeviceSubModelLIB[i].SubModelID,
                        Name = DeviceSubModelLIB[i].SubModelName,
                        Enable = true
                    });
                }
            }
        }
        public string bTitle { get; set; }
        /// <summary>
        /// Runs only for VBRICK4MD. Hardware model 8 is treated as 3. The loop enables position
        /// intHardModel - 1, the switch adds more, and positions 3, 5 and 6 are always enabled.
        /// Examples: hardware 1 enables 0, 3, 4, 5, 6; hardware 2 enables 1, 3, 5, 6; hardware 3 or
        /// 8 enables 2, 3, 4, 5, 6.
        /// </summary>
        private void LoadBlueArt()
        {
            if(Modeldata.DeviceTYPE == Device_TYPE.VBRICK4MD)
            {
                byte intHardModel = DSPdata.arrDetail[DeviceID].HardwareModel;
                if (intHardModel == 8) intHardModel = 3;
                int i;
                for (i = 1; i < dstackModelTypes.Count; i++)
                {
                    if (intHardModel == i) dstackModelTypes[i - 1].Enable = true;
                }
                switch (intHardModel)
                {
                    case 1:
                        dstackModelTypes[4].Enable = true;
                        break;
                    case 2:
                        break;
                    case 3:
                        dstackModelTypes[4].Enable = true;
                        dstackModelTypes[5].Enable = true;
                        break;
                    default:

                        break;
                }
                dstackModelTypes[3].Enable = true;

                dstackModelTypes[5].Enable = true;
                dstackModelTypes[6].Enable = true;
                bShowBlueArt = true;

                // Stored values are turned into combo indices with fixed offsets (sub-model - 1,
                // battery type - 1, string count - 3), and SaveBlueArt adds them back. A stored 0
                // wraps to 255 in the byte cast.
                this.bDstackSubModel = (byte)(DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel - 1);
                OnPropertyChanged("bDstackSubModel");
                this.bBatteryType = (byte)(DSPdata.arrDetail[DeviceID].Battery[0] - 1);
                OnPropertyChanged("bBatteryType");
                this.bBatteryString = (byte)(DSPdata.arrDetail[DeviceID].Battery[1] - 3);
                OnPropertyChanged("bBatteryString");

                // The panel EQ button is also gated by the UseC6EQ configuration flag.
                if (ConfigService.GetBool(ConfigKey.UseC6EQ))
                {
                    cmdPanelEQ.Visibility = Visibility.Visible;
                }
            }
            else
            {
                bShowBlueArt = false;
                cmdPanelEQ.Visibility = Visibility.Hidden;
            }
            OnPropertyChanged("bShowBlueArt");
        }
        /// <summary>
        /// Hardware model 8 takes its names from DstackModelNameExt1 and other models from
        /// DstackModelName. Both loops skip name index 0, so list position p holds ID p + 1, which
        /// matches the +1 offset in SaveBlueArt. ModelSelectable is always sized from
        /// DstackModelName.
        /// </summary>
        private void PrepareFrmData()
        {
            if(DSPdata.arrDetail[DeviceID].HardwareModel==8)
            { 
                for (int i = 1; i < DstackModelNameExt1.Length; i++)
                {
                    dstackModelTypes.Add(new cboListModelType()
                    {
                        ID = (byte)i,
                        Name = DstackModelNameExt1[i],
                        Enable = false
                    });
                }
            }
            else
            { 
                for (int i = 1; i < DstackModelName.Length; i++)
                {
                    dstackModelTypes.Add(new cboListModelType()
                    {
                        ID = (byte)i,
                        Name = DstackModelName[i],
                        Enable = false
                    });
                }
            }

            this.ModelSelectable = new bool[DstackModelName.Length];

            // Battery types keep the name array index as ID, starting from 0.
            for (int i = 0; i < DstackBatteryName.Length; i++)
            {
                batteryTypes.Add(new cboListModelType()
                {
                    ID = (byte)i,
                    Name = DstackBatteryName[i]
                });
            }
            for (int i = 3; i < 8; i++)
            {
                batteryString.Add(new cboListModelType()
                {
                    ID = (byte)i,
                    Name = i.ToString()
                });
            }
        }
        public byte bSubModel { get; set; }
        public byte bDstackSubModel { get; set; }
        public byte bBatteryType { get; set; }
        public byte bBatteryString { get; set; }
        public bool[] ModelSelectable { get; set; }
        public bool bShowBlueArt { get; set; }
        //////////////////////////
        //無線功能
        //////////////////////////
        #region WIFI
        private int ssidResponse = 0;
        public bool wifiListRES = false;
        private List<Wifi_SSID_item> wifi_ssid_list = new List<Wifi_SSID_item>();
        public List<Wifi_SSID_item> wifi_LIST
        {
            get { return (this.wifi_ssid_list); }
        }

        /// <summary>
        /// On a new scan answer, rebuilds the network list and removes the wait overlay that
        /// cmdSearchWIFI_Click put up.
        /// </summary>
        private void WifiUpdate() 
        {
            if(ssidResponse != DSPdata.DeviceAr[DeviceID].Response.WifiSSIDlist)
            {
                ssidResponse = DSPdata.DeviceAr[DeviceID].Response.WifiSSIDlist;
                wifiListRES = true;
                resWIFI(kSTATE.FINISH);
                WaitBlock(false);
            }
        }
        private ctrWait objWait = new ctrWait();
        /// <summary>
        /// Showing adds the shared ctrWait to grdWait; hiding clears every child of grdWait.
        /// </summary>
        private void WaitBlock(bool show)
        {
            if (show)
            {
                this.grdWait.Children.Add(objWait);
            }
            else
            {
                this.grdWait.Children.Clear();
            }
        }
        /// <summary>
        /// Scans all 128 Wi-Fi slots of the device detail and lists those with status 1, choosing
        /// an icon by strength: above -55 is Wifi4, -55 to above -67 is Wifi3, -67 to above -70 is
        /// Wifi2, -70 to above -80 is Wifi1, and -80 or lower is Wifi0. Example: -60 gives Wifi3.
        /// The icon images are looked up as window resources by those names.
        /// </summary>
        private void resWIFI(kSTATE stat)
        {
            wifi_LIST.Clear();
           
            bool useSearch = false;
            for (int i = 0; i < 128; i++)
            {
                if (DSPdata.arrDetail[DeviceID].Wifi_List[i].status == 1)
                {
                   
                    useSearch = true;
                    string imgName = "Wifi0";
                    if (DSPdata.arrDetail[DeviceID].Wifi_List[i].strength > -55)
                        imgName = "Wifi4";
                    else if ((DSPdata.arrDetail[DeviceID].Wifi_List[i].strength <= -55) && (DSPdata.arrDetail[DeviceID].Wifi_List[i].strength > -67))
                        imgName = "Wifi3";
                    else if ((DSPdata.arrDetail[DeviceID].Wifi_List[i].strength <= -67) && (DSPdata.arrDetail[DeviceID].Wifi_List[i].strength > -70))
                        imgName = "Wifi2";
                    else if ((DSPdata.arrDetail[DeviceID].Wifi_List[i].strength <= -70) && (DSPdata.arrDetail[DeviceID].Wifi_List[i].strength > -80))
                        imgName = "Wifi1";
                    string strName = "";
                    ImageSource ImgSource = this.FindResource(imgName) as ImageSource;
                    wifi_LIST.Add(new Wifi_SSID_item
                    {
                        ID = DSPdata.arrDetail[DeviceID].Wifi_List[i].ID,
                        Name = DSPdata.arrDetail[DeviceID].Wifi_List[i].Name_String,
                        Singal = strName,
                        SignalIMG = imgName,
                        imgSource = ImgSource,
                        Encrypt = DSPdata.arrDetail[DeviceID].Wifi_List[i].Encryp_String
                    });
                }
            }
            // Manual mode wins even when the scan found networks. Because ManualWifiHost starts
            // true, the scanned list is only shown after the Search button clears it.
            if (ManualWifiHost) useSearch = false;
            if (useSearch)
            {
                bShowWifiHostManual = false;
                OnPropertyChanged("bShowWifiHostManual");
                OnPropertyChanged("wifi_LIST");
                
                // The source is set to null and then back, so the combo re-reads the list; a
                // List<T> raises no change notifications of its own.
                base.Dispatcher.Invoke(() =>
                {
                    cboWifiList.ItemsSource = null;
                    cboWifiList.ItemsSource = wifi_LIST;
                });
            }
            else
            {
                bShowWifiHostManual = true;
                OnPropertyChanged("bShowWifiHostManual");
            }
        }
        private bool ManualWifiHost = true;
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            resWIFI(kSTATE.FINISH);
        }
        private void ComboBox_Drop(object sender, DragEventArgs e)
        {

        }

        private void cboWifiList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboWifiList.SelectedIndex < 0) return;
            int intIDX = cboWifiList.SelectedIndex;
            int intMax = wifi_LIST.Count();

        }
        public bool bShowWifi { get; set; }
        public bool bShowWifiPass { get; set; }
        public bool bShowWifiHost { get; set; }
        public bool bShowWifiHostManual { get; set; }
        /// <summary>
        /// Wi-Fi controls need WIFI_Enable == 1. The Wi-Fi row also needs an Ethernet capability,
        /// and the on/off radios reflect whether WifiEnable is READY.
        /// </summary>
        private void GetWifiData()
        {
            if (Modeldata.WIFI_Enable == 1)
            {
                if (Modeldata.Ethernet > 0)
                    bShowWifi = true;
                bShowWifiPass = true;
                if (DSPdata.DeviceAr[DeviceID].WifiEnable == kSTATE.READY)
                {
                    this.rdoWIFIon.IsChecked = true;
                    this.rdoWIFIoff.IsChecked = false;
                }
                else
                {
                    this.rdoWIFIon.IsChecked = false;
                    this.rdoWIFIoff.IsChecked = true;
                }
            }
            else
            {
                bShowWifi = false;
                bShowWifiPass = false;
            }
            OnPropertyChanged("bShowWifi");
            OnPropertyChanged("bShowWifiPass");
        }
        private void cmdManualWifiHost_Click(object sender, RoutedEventArgs e)
        {
            ManualWifiHost = true;
            resWIFI(kSTATE.FINISH);
        }

        /// <summary>
        /// The counter is copied before the request, so the next change WifiUpdate sees belongs to
        /// this scan. The wait overlay stays up until that change arrives.
        /// </summary>
        private void cmdSearchWIFI_Click(object sender, RoutedEventArgs e)
        {
            ManualWifiHost = false;
            ssidResponse = DSPdata.DeviceAr[DeviceID].Response.WifiSSIDlist;
            DSPdata.DeviceAr[modData.DeviceID].GetAbility(kDetail.WIFI_LIST);
            WaitBlock(true);
        }
        /// <summary>
        /// The password needs at least 8 characters and a confirmation; shorter text is silently
        /// ignored here, and txtAPpass_LostFocus warns about it instead.
        /// </summary>
        private void cmdSaveAP_Click(object sender, RoutedEventArgs e)
        {
            if (Modeldata.WIFI_Enable == 1)
                if (this.txtAPpass.Text.Length > 7)
                {
                    frmMessageBox msg = new frmMessageBox();
                    msg.showMessage(typeMessage.DSP_WifiPassword);
                    msg.ShowDialog();
                    if (msg.result == msgResult.MBR_OK)
                    {
                        ManageDSP.SetWifiPassword(DeviceID, this.txtAPpass.Text);
                    }
                }
        }
        /// <summary>
        /// A command is sent only when the chosen radio differs from the current state: READY with
        /// Off selected sends 0, NOT_READY with On selected sends 1, and any other state sends
        /// nothing.
        /// </summary>
        private void cmdSaveWifiEnable_Click(object sender, RoutedEventArgs e)
        {
            if (DSPdata.DeviceAr[DeviceID].WifiEnable == kSTATE.READY)
            {
                if (this.rdoWIFIoff.IsChecked.GetValueOrDefault())
                {
                    ManageDSP.SetWifiStatus(DeviceID, 0);
                }
            }
            else if (DSPdata.DeviceAr[DeviceID].WifiEnable == kSTATE.NOT_READY)
            {
                if (this.rdoWIFIon.IsChecked.GetValueOrDefault())
                {
                    ManageDSP.SetWifiStatus(DeviceID, 1);
                }
            }
        }

        /// <summary>
        /// In manual mode both SSID and password need at least 8 characters. In list mode the SSID
        /// comes from the selected scan entry and needs only more than 1 character, as does the
        /// password.
        /// </summary>
        private void cmdSaveHost_Click(object sender, RoutedEventArgs e)
        {
            if (this.bShowWifiHostManual)
            {
                if (this.txtHostSSID.Text.Length > 7)
                    if (this.txtHostPass.Text.Length > 7)
                    {
                        frmMessageBox msg = new frmMessageBox();
                        msg.showMessage(typeMessage.DSP_WifiAP);
                        msg.ShowDialog();
                        if (msg.result == msgResult.MBR_OK)
                        {
                            ManageDSP.SetWifiAP(DeviceID, this.txtHostSSID.Text, this.txtHostPass.Text);
                        }
                    }
            }
            else
            {
                if (cboWifiList.SelectedIndex >= 0)
                    if (cboWifiList.SelectedIndex < wifi_LIST.Count())
                    {
                        string strSSID = this.wifi_LIST[cboWifiList.SelectedIndex].Name;
                        if (strSSID.Length > 1)
                            if (this.txtHostPass.Text.Length > 1)
                            {
                                frmMessageBox msg = new frmMessageBox();
                                msg.showMessage(typeMessage.DSP_WifiAP);
                                msg.ShowDialog();
                                if (msg.result == msgResult.MBR_OK)
                                {
                                    ManageDSP.SetWifiAP(DeviceID, strSSID, this.txtHostPass.Text);
                                }
                            }
                    }
            }
        }
        #endregion
        public bool bIPtype { get; set; }
        public bool bShowSubModel { get; set; }
        public bool bVolumeType { get; set; }
        public bool bShowBright { get; set; }
        public bool bDfilter { get; set; }
        public bool bColor { get; set; }
        public bool bShowGroup { get; set; }
        public bool bLinputDelay { get; set; }
        public bool bLoutputDelay { get; set; }
        public bool bLinputEQband { get; set; }
        public bool bLoutputEQband { get; set; }
        public bool bLfir { get; set; }
        public bool bShowPanelColor { get; set; }
        public bool bLsn { get; set; }
        public bool bLmac { get; set; }
        
        /// <summary>
        /// Stored volume type 0 selects hardware, 1 software and 4 software-first. Type 2 hides the
        /// radios and shows a text instead, and both save paths leave a type 2 device unchanged.
        /// Other values leave the radios as loaded.
        /// </summary>
        private void GetVolumeType()
        {
            if (Modeldata.Panel_volume == 1)
            {
                bVolumeType = true;
                if (DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType == 0)
                {
                    this.rdoVolumeHW.IsChecked = true;
                    this.rdoVolumeSW.IsChecked = false;
                    this.rdoVolumeSWfirst.IsChecked = false;
                    grdVolrdo.Visibility = Visibility.Visible;
                    tbxVolumetype.Visibility = Visibility.Hidden;
                }
                else if (DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType == 1)
                {
                    this.rdoVolumeHW.IsChecked = false;
                    this.rdoVolumeSW.IsChecked = true;
                    this.rdoVolumeSWfirst.IsChecked = false;
                    grdVolrdo.Visibility = Visibility.Visible;
                    tbxVolumetype.Visibility = Visibility.Hidden;
                }
                else if (DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType == 2)
                {
                    grdVolrdo.Visibility = Visibility.Hidden;
                    tbxVolumetype.Visibility = Visibility.Visible;
                }
                else if (DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType == 4)
                {
                    this.rdoVolumeHW.IsChecked = false;
                    this.rdoVolumeSW.IsChecked = false;
                    this.rdoVolumeSWfirst.IsChecked = true;
                    grdVolrdo.Visibility = Visibility.Visible;
                    tbxVolumetype.Visibility = Visibility.Hidden;
                }
            }
            else
                bVolumeType = false;

            OnPropertyChanged("bVolumeType");
        }
        /// <summary>
        /// RESupdate brackets the initial slider write so loading does not send a brightness
        /// command. The cmdAeq button appears only for VBRICK4MD when VUrateRDY is 24.
        /// </summary>
        private void GetPanelBright()
        {
            if (Modeldata.Panel_LED > 0)
            {
                bShowBright = true;
                RESupdate = true;
                this.sldBright.Value = DSPdata.DeviceAr[DeviceID].Brightness;
                RESupdate = false;
            }
            else
                bShowBright = false;
            OnPropertyChanged("bShowBright");
            if (Modeldata.DeviceTYPE == Device_TYPE.VBRICK4MD)
            {
                if (VUrateRDY == 24)
                {
                    cmdAeq.Visibility = Visibility.Visible;
                }
                
            }
        }
        /// <summary>
        /// Each user move of the slider sends at once, with the value truncated to a byte.
        /// </summary>
        private void sldBright_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RESupdate) return;
            byte bytBrigh = (byte)this.sldBright.Value;
            ManageDSP.SET_PANEL_Bright(DeviceID, bytBrigh);
        }
        /// <summary>
        /// Sends the filter as a live preview whenever the selection changes, including when
        /// Window_Loaded sets the first index. CmdCancel_Click sends the stored value again, and
        /// SaveDevice stores the new one.
        /// </summary>
        private void cboDfilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                ManageDSP.OUTPUT_D_FILETER(DSPdata.arrDevice[DeviceID].devIPstring, false, Convert.ToByte(this.cboDfilter.SelectedIndex + 16), modData);
        }
        #region IP Edit
        private void txtIPEnable(bool enable)
        {
                this.ip0.IsEnabled = enable;
                this.ip1.IsEnabled = enable;
                this.ip2.IsEnabled = enable;
                this.ip3.IsEnabled = enable;
        }
        #endregion
        private void rdoDHCP_Checked(object sender, RoutedEventArgs e)
        {
            txtIPEnable(false);
        }
        private void rdoStatic_Checked(object sender, RoutedEventArgs e)
        {
            txtIPEnable(true);
        }
        #region Color Form Control

        private void cmdSelColor_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// The cast throws InvalidCastException for any brush that is not a SolidColorBrush.
        /// </summary>
        private Color getColor(Brush br)
        {
            return ((SolidColorBrush)br).Color;
        }
        /// <summary>
        /// The new brush is fully opaque, because only R, G and B are copied.
        /// </summary>
        private Brush getBrush(Color col)
        {
            return new SolidColorBrush(Color.FromRgb(col.R, col.G, col.B));
        }
     
        #endregion

        private void chkColor_Click(object sender, RoutedEventArgs e)
        {

        }

        #region Page Event
        /// <summary>
        /// Handler for frmGroupTransfer.evnTransValue; it runs while SaveGroup waits on that modal
        /// dialog.
        /// </summary>
        private void GetTransType(Transfer_TYPE value)
        {
            TransType = value;
        }
        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        #endregion
        /// <summary>
        /// A sub-model change is sent and also written to the local device record. Battery settings
        /// are sent when either combo differs from the stored values, with the string count as the
        /// first argument and the type second; the local Battery array is not changed here.
        /// </summary>
        void SaveBlueArt()
        {
            if (DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel - 1 != this.cboDstackSubModel.SelectedIndex)
            {
                ManageDSP.SetSubModel(DeviceID, (byte)(this.cboDstackSubModel.SelectedIndex + 1));
                DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel = (byte)(this.cboDstackSubModel.SelectedIndex + 1);
            }
            if ((DSPdata.arrDetail[DeviceID].Battery[0] - 1 != this.cboBatteryType.SelectedIndex)
                || (DSPdata.arrDetail[DeviceID].Battery[1] - 3 != this.cboBattery.SelectedIndex))
            {
                ManageDSP.SET_Battery_config(DeviceID, Convert.ToByte(this.cboBattery.SelectedIndex + 3), Convert.ToByte(this.cboBatteryType.SelectedIndex + 1));
            }
        }
        /// <summary>
        /// Acts only when the selected group ID differs from the current one. A nonzero target
        /// opens frmGroupTransfer modally, starting from Tag_String_Addr_Input and letting the
        /// dialog replace it. Group 0 always uses tag_Move. The device is then moved by its MAC,
        /// and the owner is told through evnGroupEdit.
        /// </summary>
        void SaveGroup()
        {
            if (cboGroupIndex[this.cboGroup.SelectedIndex] != Convert.ToInt32(DSPdata.arrDevice[DeviceID].Parameter.GroupID))
            {
                if (cboGroupIndex[this.cboGroup.SelectedIndex] != 0)
                {
                    TransType = Transfer_TYPE.Tag_String_Addr_Input;
                    frmGroupTransfer frmGT = new frmGroupTransfer();
                    frmGT.Title = "";
                    frmGT.Owner = this;
                    frmGT.evnTransValue += GetTransType;
                    frmGT.ShowDialog();
                }
                if (cboGroupIndex[this.cboGroup.SelectedIndex] == 0)
                    TransType = Transfer_TYPE.tag_Move;
                ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[DeviceID].devMACstring, cboGroupIndex[this.cboGroup.SelectedIndex], TransType);
                if (evnGroupEdit != null)
                    evnGroupEdit(DeviceID, cboGroupIndex[this.cboGroup.SelectedIndex], TransType);
            }
        }
        /// <summary>
        /// Builds the new device detail from the controls, with the filter as index + 16 and the IP
        /// from the four boxes, and sends it with ManageDSP.editDevice. It then updates the local
        /// colour, detail, name and IP, so later reads of DSPdata show the saved values.
        /// </summary>
        void SaveDevice()
        {
            
            tag_Device devTMP = new tag_Device();
            devTMP = DSPdata.arrDevice[DeviceID];
            devTMP.Parameter.digitalFilter = Convert.ToByte(this.cboDfilter.SelectedIndex + 16);
            if (this.rdoStatic.IsChecked.GetValueOrDefault())
                devTMP.DeviceDetail.iptype = kIP_STATE.IP_STATIC;
            else if (this.rdoDHCP.IsChecked.GetValueOrDefault())
                devTMP.DeviceDetail.iptype = kIP_STATE.IP_DHCP;
            devTMP.DeviceDetail.deviceName = kStruct.trimStringtoChar(this.txtDeviceName.Text);
            devTMP.DeviceDetail.modelName = kStruct.trimStringtoChar(this.txtModel.Text, 8);
            
            string newIP = ip0.Text + ".";
            newIP += ip1.Text + ".";
            newIP += ip2.Text + ".";
            newIP += ip3.Text;
            // CmdSave_Click has already checked that the joined text parses.
            byte[] ipbyte = IPAddress.Parse(newIP).GetAddressBytes();
            devTMP.DeviceDetail.ipaddr = ipbyte;
            devTMP.devIPstring = newIP;
            devTMP.DeviceDetail.modelID = (byte)DSPdata.arrDevice[DeviceID].ModelData.ID;
            if (DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType != 2)
            {
                if (this.rdoVolumeHW.IsChecked.GetValueOrDefault()) devTMP.DeviceDetail.VolumeType = 0;
                if (this.rdoVolumeSW.IsChecked.GetValueOrDefault()) devTMP.DeviceDetail.VolumeType = 1;
                if (this.rdoVolumeSWfirst.IsChecked.GetValueOrDefault()) devTMP.DeviceDetail.VolumeType = 4;
            }
            if (Modeldata.Show_Submodel > 0)
            {
                if (Modeldata.SubModelEnable > 0)//使用 SubModel
                    devTMP.DeviceDetail.SubModel = (byte)this.cboSubmodel.SelectedIndex;
            }
            ManageDSP.editDevice(DeviceID, devTMP);
            // In online mode the sub-model and LED type also go to the server; each stays 0 when
            // the model lacks that feature.
            if (kStruct.OnlineRDY)
            {
                byte bytLED = 0;
                byte bytSubMODE = 0;
                if (Modeldata.SubModelEnable > 0)
                    bytSubMODE = (byte)this.cboSubmodel.SelectedIndex;
                if (Modeldata.Panel_LED > 0)
                    bytLED = (byte)this.cboLEDtype.SelectedIndex;
                ConnServer.SaveOnlineCFG(modData.DeviceID, bytSubMODE, bytLED);
            }
            DSPdata.arrDevice[DeviceID].devColor.R = selColor.R;
            DSPdata.arrDevice[DeviceID].devColor.G = selColor.G;
            DSPdata.arrDevice[DeviceID].devColor.B = selColor.B;
            if (this.chkColor.IsChecked.Value)
                DSPdata.arrDevice[DeviceID].devColor.enable = 0xff;
            else
                DSPdata.arrDevice[DeviceID].devColor.enable = 0;
            DSPdata.arrDevice[DeviceID].DeviceDetail = devTMP.DeviceDetail;
            
            DSPdata.arrDevice[DeviceID].devName = txtDeviceName.Text;
            DSPdata.arrDevice[DeviceID].devIPstring = newIP;
        }

        /// <summary>
        /// Any empty IP box ends the save silently and leaves the window open. The order is
        /// device-specific settings, group, device record, volume type, a battery config request,
        /// then close. For VBRICK4MD an exception from SaveBlueArt is shown in a message box and
        /// the save continues.
        /// </summary>
        private void CmdSave_Click(object sender, RoutedEventArgs e)
        {
            if (ip0.Text == "")
                return;
            if (ip1.Text == "")
                return;
            if (ip2.Text == "")
                return;
            if (ip3.Text == "")
                return;
            // An address that does not parse also aborts the save before anything is sent.
            if (!IPAddress.TryParse(ip0.Text + "." + ip1.Text + "." + ip2.Text + "." + ip3.Text, out _))
                return;

            if (Modeldata.DeviceTYPE == Device_TYPE.VBRICK4MD)
            {
                /////////////////////////////////////////
                //存設置 BlueArt
                /////////////////////////////////////////
                try
                {
                    SaveBlueArt();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // For other device types the sub-model is sent only when its combo is shown and
                // the selection differs from the stored value.
                if (bShowSubModel)
                    if (DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel != this.cboSubmodel.SelectedIndex)
                        ManageDSP.SetSubModel(DeviceID, (byte)this.cboSubmodel.SelectedIndex);

            }

            // A group change needs a group-capable model and a selected group.
            if ((Modeldata.group_device > 0) && (this.cboGroup.SelectedIndex >= 0))
            {
                SaveGroup();
            } //同系列合併

            //儲存設置
            SaveDevice();
            // Volume type is mapped again into arrDevice here because SetVolumeType sends the
            // value read from arrDevice.
            if (DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType != 2)
            {
                if (this.rdoVolumeHW.IsChecked.GetValueOrDefault()) DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType = 0;
                if (this.rdoVolumeSW.IsChecked.GetValueOrDefault()) DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType = 1;
                if (this.rdoVolumeSWfirst.IsChecked.GetValueOrDefault()) DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType = 4;
            }

            ManageDSP.SetVolumeType(DeviceID, Convert.ToInt32(DSPdata.arrDevice[DeviceID].DeviceDetail.VolumeType));

          
            ConnDSP.GET_Battery_config(DeviceID);
            
            ProcBar.Finish();

            this.Close();
        }

        /// <summary>
        /// Sends the stored filter again to undo any preview sent by cboDfilter_SelectionChanged,
        /// then closes without saving.
        /// </summary>
        private void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            ManageDSP.OUTPUT_D_FILETER(DSPdata.arrDevice[DeviceID].devIPstring, false, DSPdata.arrDevice[DeviceID].Parameter.digitalFilter, modData);
            DSPdata.arrDevice[DeviceID].Parameter.digitalFilter = DSPdata.arrDevice[DeviceID].Parameter.digitalFilter;
            ProcBar.Finish();
            this.Close();
        }
        #endregion

        /// <summary>
        /// An empty box is accepted; 1 to 7 characters only shows a warning, and the text is left
        /// as typed.
        /// </summary>
        private void txtAPpass_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtAPpass.Text.Length == 0) return;
            if (txtAPpass.Text.Length < 8)
            {
                frmMessageBox msg = new frmMessageBox();
                msg.showMessage(typeMessage.DSP__CHKPassword);
                msg.ShowDialog();
            }

        }

        private void cmdPanelEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnShowPanelEQ != null)
                evnShowPanelEQ(modData);
        }

        /// <summary>
        /// The selected LED type travels in the A byte of the colour, with R, G and B fixed at 255;
        /// no selection sends nothing.
        /// </summary>
        private void cboLEDtype_DropDownClosed(object sender, EventArgs e)
        {
            if (cboLEDtype.SelectedIndex < 0) return;
            DataStruct.tag_color usecolor = new DataStruct.tag_color
            {
                A = (byte)cboLEDtype.SelectedIndex,
                R = 255,
                G = 255,
                B = 255
            };
            ManageDSP.TAG_COLOR_SEND(modData, usecolor);
        }

        #region 韌體列表更新
        public bool bShowFWlist { get; set; }
        public bool bShowFirmware { get; set; }
        public string bFirmwareVersion { get; set; }
        /// <summary>
        /// The firmware version always shows, but the firmware list shows only when DeviceAr has
        /// entries. Each item's TabIndex holds its list position.
        /// </summary>
        private void CreateListFirmware()
        {
            bShowFirmware = true;
            OnPropertyChanged("bShowFirmware");
            bFirmwareVersion = kStruct.trimChartoString(DSPdata.arrDevice[DeviceID].DeviceDetail.ver);
            OnPropertyChanged("bFirmwareVersion");
            cboFirmwareList.Items.Clear();
            if (DSPdata.DeviceAr[DeviceID].DeviceFirmwareList.Length == 0) return;
            bShowFWlist = true;
            OnPropertyChanged("bShowFWlist");
            for (int i=0; i< DSPdata.DeviceAr[DeviceID].DeviceFirmwareList.Length;i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = DSPdata.DeviceAr[DeviceID].DeviceFirmwareList[i].FirmwareVer;
                item.TabIndex = i;
                this.cboFirmwareList.Items.Add(item);
            }
        }
        private void cboFirmwareList_DropDownClosed(object sender, EventArgs e)
        {
            int intIDX=cboFirmwareList.SelectedIndex;
            
        }
        /// <summary>
        /// Passes both the list position and that entry's id, then closes even when no handler is
        /// attached.
        /// </summary>
        private void UpdateFWfromList_Click(object sender, RoutedEventArgs e)
        {
            if (cboFirmwareList.SelectedIndex < 0) return;
            if (evnUpdateList != null)
                evnUpdateList(DeviceID ,cboFirmwareList.SelectedIndex, DSPdata.DeviceAr[DeviceID].DeviceFirmwareList[cboFirmwareList.SelectedIndex].id);
            this.Close();

        }
        /// <summary>
        /// If the file dialog is cancelled, or no handler is attached, the window stays open.
        /// </summary>
        private void FWfileUpdate_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();//要找的檔名
            openDialog.Filter = kStruct.FirmwareFileDialogFilter;
            if (openDialog.ShowDialog() == true)
            {
                if (evnUpdate != null)
                {
                    evnUpdate(DSPdata.arrDevice[DeviceID].devIPstring, openDialog.FileName, DSPdata.arrDevice[DeviceID].devID);
                    this.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Resets and closes only after confirmation; ProcBar.Finish runs in either case.
        /// </summary>
        private void cmdRESET_Click(object sender, RoutedEventArgs e)
        {
            frmMessageBox msg = new frmMessageBox();
            msg.showMessage(typeMessage.DSP_Reboot);
            msg.ShowDialog();
            if (msg.result == msgResult.MBR_OK)
            {
                ManageDSP.SYS_RESET(DeviceID);
                this.Close();
            }
            ProcBar.Finish();
        }
    }
}
