/*
 * View model for one device, reading name, version, IP, MAC, model and panel settings from the
 * shared DSPdata arrays at the header's DeviceID. The header constructor caches the model, marks
 * the instance loaded, starts a 500 ms timer and fills the picker lists; the Dstack lists are
 * built only for a BLUE_ART device with no sub-type. Most getters return placeholder values while
 * not loaded, but VolumeType, bPanelVolume, the Wi-Fi state flags and PanelBright always index the
 * arrays. The timer watches the brightness response and raises PanelBright; UnloadDevice clears
 * the loaded flag and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SyvoRio.lib.ViewModels
{
    public class Device_DATA : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// While not loaded this returns a freshly constructed Device_Model, so the bShow* flags
        /// below test that default instance rather than the cached model.
        /// </summary>
        public kStruct.Device_Model DSPmodel
        {
            get
            {
                if (!isLoaded)
                {
                    kStruct.Device_Model fd = new kStruct.Device_Model();
                    return fd;
                }
                else
                    return _DSPmodel;
            }

        }
        /// <summary>
        /// Set once by the header constructor from GETmodelData and not refreshed afterwards.
        /// </summary>
        private kStruct.Device_Model _DSPmodel;
        /// <summary>
        /// The setter writes into the shared arrDevice entry, so every reader of that entry sees
        /// the new name; it does nothing while not loaded.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (!isLoaded)
                    return "No Device";
                else
                    return DSPdata.arrDevice[modData.DeviceID].devName;
            }
            set
            {
                if (!isLoaded)
                    return;
                DSPdata.arrDevice[modData.DeviceID].devName = value;
                _DeviceName = value;
                OnPropertyChanged();
            }
        }
        public string DeviceVersion
        {
            get
            {
                if (!isLoaded)
                    return "No Device";
                else
                    return kStruct.trimChartoString(new string(DSPdata.arrDevice[modData.DeviceID].DeviceDetail.ver));
            }
        }
        public string DeviceIP
        {
            get
            {
                if (!isLoaded)
                    return "0.0.0.0";
                else
                    return DSPdata.arrDevice[modData.DeviceID].devIPstring;
            }
        }
        public string DeviceModelName
        {
            get
            {
                if (!isLoaded)
                    return "No Device";
                else
                    return DSPdata.arrDevice[modData.DeviceID].ModelData.ModelName;
            }
        }
        public string DeviceMAC
        {
            get
            {
                if (!isLoaded)
                    return "No Device";
                else
                    return DSPdata.arrDevice[modData.DeviceID].devMACstring;
            }
        }
        public bool isDstack { get; set; }
        public kStruct.Device_Model DeviceModel
        {
            get
            {
                if (!isLoaded)
                    return new kStruct.Device_Model();
                else
                    return DSPdata.arrDevice[modData.DeviceID].ModelData;
            }
        }
        /// <summary>
        /// Unlike the properties above, this has no isLoaded guard and always indexes arrDevice
        /// with the current header's DeviceID.
        /// </summary>
        public byte VolumeType
        {
            get
            {
                return DSPdata.arrDevice[modData.DeviceID].DeviceDetail.VolumeType;
            }
            set
            {
                DSPdata.arrDevice[modData.DeviceID].DeviceDetail.VolumeType = value;
            }
        }
        /// <summary>
        /// Identifies the device; it holds the tag_module_header(0) value until the header
        /// constructor replaces it.
        /// </summary>
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        private string _DeviceName = "No Device";
        /// <summary>
        /// The preset and Wi-Fi lists are observable because they are cleared and refilled in
        /// place; the Dstack lists are plain lists filled once by CreateDstackModel.
        /// </summary>
        private ObservableCollection<PickerList_cls> _PresetList = new ObservableCollection<PickerList_cls>();
        private ObservableCollection<PickerList_cls> _WifiAPlist = new ObservableCollection<PickerList_cls>();
        private List<PickerList_cls> _DstackModelList = new List<PickerList_cls>();
        private List<PickerList_cls> _DstackBatteryList = new List<PickerList_cls>();
        private List<PickerList_cls> _DstackBatteryString = new List<PickerList_cls>();
        private List<PickerList_cls> _Panel_Volume = new List<PickerList_cls>();
        public ObservableCollection<PickerList_cls> PresetList
        {
            get { return _PresetList; }
        }

        public ObservableCollection<PickerList_cls> WifiAPlist
        {
            get { return _WifiAPlist; }
        }
        public List<PickerList_cls> DstackModelList
        {
            get { return _DstackModelList; }
        }
        public List<PickerList_cls> DstackBatteryList
        {
            get { return _DstackBatteryList; }
        }
        public List<PickerList_cls> DstackBatteryString
        {
            get { return _DstackBatteryString; }
        }
        public List<PickerList_cls> Panel_Volume
        {
            get { return _Panel_Volume; }

        }

        public bool bShowWifi
        {
            get
            {
                // True only when WIFI_Enable is exactly 1; any other value hides Wi-Fi.
                if (DSPmodel.WIFI_Enable == 1)
                    return true;
                else
                    return false;
            }
        }
        public bool bShowWifiEnable
        {
            get
            {
                // Also requires Ethernet > 0, so a Wi-Fi-only model (Ethernet 0) shows Wi-Fi but
                // not the enable switch.
                if (DSPmodel.WIFI_Enable == 1 && DSPmodel.Ethernet > 0)
                    return true;
                else
                    return false;
            }
        }
        public bool bWifiEnable
        {
            get
            {
                // bWifiEnable and bWifiDisable are exact opposites; any WifiEnable state other
                // than kSTATE.Enable counts as disabled.
                if (DSPdata.DeviceAr[modData.DeviceID].WifiEnable == kSTATE.Enable)
                    return true;
                else
                    return false;
            }
        }
        public bool bWifiDisable
        {
            get
            {
                if (DSPdata.DeviceAr[modData.DeviceID].WifiEnable == kSTATE.Enable)
                    return false;
                else
                    return true;
            }
        }
        public bool bShowPanelBright
        {
            get
            {
                if (DSPmodel.Panel_LED > 0)
                    return true;
                else
                    return false;
            }
        }
        public bool bShowPanelVolume
        {
            get
            {
                if (DSPmodel.Panel_volume > 0)
                    return true;
                else
                    return false;
            }
        }
        public byte bPanelVolume
        {
            // Reads the same DeviceDetail.VolumeType byte as VolumeType; the constructor raises
            // its change after filling Panel_Volume.
            get { return DSPdata.arrDevice[modData.DeviceID].DeviceDetail.VolumeType; }
            set
            {
            }
        }
        public string bWifiAPpass { get; set; } = "";
        public int bSelectAP { get; set; } = -1;
        public string bWifiClientPass { get; set; } = "";

        public byte bDstackSubModel { get; set; }
        public byte bBatteryType { get; set; }
        public byte bBatteryString { get; set; }

        public int CurrentPresetNum { get; set; }

        /// <summary>
        /// Get returns the stored Brightness. Set first records the value in sldBright, then sends
        /// only when it differs from the stored value. Example: stored 40, set 40 gives no send;
        /// set 55 sends 55. The byte cast wraps, so 300 would send 44.
        /// </summary>
        public int PanelBright
        {
            get
            {
                return DSPdata.DeviceAr[modData.DeviceID].Brightness;
            }
            set
            {
                sldBright = value;
                if (value == DSPdata.DeviceAr[modData.DeviceID].Brightness)
                    return;
                ManageDSP.SET_PANEL_Bright(modData.DeviceID, (byte)value);
            }

        }
        /// <summary>
        /// Last value the UI set, -1 until the first set; the timer skips notifications when the
        /// stored brightness equals it.
        /// </summary>
        int sldBright = -1;

        /// <summary>
        /// Last BrightnessRes value seen; a change in it marks a new brightness response.
        /// </summary>
        int tmpBright = -1;
        private bool isLoaded = false;

        public Device_DATA()
        {

        }
        public Device_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            _DSPmodel = DSPdata.GETmodelData(modData);
            // isLoaded must be true before DSPmodel and DeviceModel are read below, otherwise they
            // would return default models and every branch would be skipped.
            isLoaded = true;
            // Due time 0 runs the first tick at once; System.Threading.Timer callbacks run on
            // thread-pool threads, so PropertyChanged can be raised off the UI thread.
            TickTimmer = new Timer(tmrTick, null, 0, 500);
            if (DeviceModel.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART && DeviceModel.DeviceTYPE_sub == kStruct.Device_TYPE_sub.NONE)
            {
                isDstack = true;
                CreateDstackModel();
                UpdateDstackModel();
            }
            else isDstack = false;
            // These are called after isLoaded is set and before the preset name is parsed.
            UpdatePresetList();
            UpdateWifiAPList();
            UpdateWifiState();
            if (bShowPanelBright)
            {
                UpdatePanelLED();
            }
            if (bShowPanelVolume)
            {
                UpdatePanelVolume();
                OnPropertyChanged("bPanelVolume");
            }
            // Slot 0's first two characters give the current preset number. Example: "05Living"
            // parses to 5, so CurrentPresetNum is 4. A null or one-character name returns early,
            // and a non-numeric prefix leaves the number at 0.
            string strPresetName = DSPdata.arrDetail[modData.DeviceID].Preset_name[0].Name_String;
            if (strPresetName == null || strPresetName.Length < 2)
                return;
            int n;
            if (Int32.TryParse(strPresetName.Remove(2), out n))
                CurrentPresetNum = n - 1;
        }
        /// <summary>
        /// The model list starts at DstackModelName index 1, so entry k has ID k+1, and every entry
        /// starts disabled. The battery list starts at index 0 with every entry enabled. The string
        /// list holds IDs 3 to 7, five entries.
        /// </summary>
        private void CreateDstackModel()
        {
            for (int i = 1; i < kStruct.DstackModelName.Length; i++)
            {
                _DstackModelList.Add(new PickerList_cls { ID = (byte)i, Name = kStruct.DstackModelName[i], Enable = false });
            }
            for (int i = 0; i < kStruct.DstackBatteryName.Length; i++)
            {
                _DstackBatteryList.Add(new PickerList_cls { ID = (byte)i, Name = kStruct.DstackBatteryName[i], Enable = true });
            }
            for (int i = 3; i < 8; i++)
            {
                _DstackBatteryString.Add(new PickerList_cls { ID = (byte)i, Name = i.ToString(), Enable = true });
            }
        }
        private void UpdateDstackModel()
        {
            // When HardwareModel equals i, entry i-1 (ID i) is enabled; i runs from 1 to Count-1.
            for (int i = 1; i < _DstackModelList.Count; i++)
            {
                if (DSPdata.arrDetail[modData.DeviceID].HardwareModel == (byte)i)
                    _DstackModelList[i - 1].Enable = true;
            }
            // HardwareModel 3 also enables position 4 (ID 5). Positions 3, 5 and 6 (IDs 4, 6, 7)
            // are enabled for every model, which needs at least seven entries, so DstackModelName
            // must have at least eight names.
            if (DSPdata.arrDetail[modData.DeviceID].HardwareModel == 3)
                _DstackModelList[4].Enable = true;
            _DstackModelList[3].Enable = true;
            _DstackModelList[5].Enable = true;
            _DstackModelList[6].Enable = true;
            // Device values become list positions: SubModel minus 1 because the model list starts
            // at ID 1, and Battery[1] minus 3 because the string list starts at 3 (Battery[1] = 5
            // gives position 2, the "5" entry). A value below the offset wraps through the byte
            // cast, so 0 - 1 gives 255.
            bDstackSubModel = (byte)(DSPdata.arrDevice[modData.DeviceID].DeviceDetail.SubModel - 1);
            OnPropertyChanged("bDstackSubModel");
            bBatteryType = (byte)(DSPdata.arrDetail[modData.DeviceID].Battery[0] - 1);
            OnPropertyChanged("bBatteryType");
            bBatteryString = (byte)(DSPdata.arrDetail[modData.DeviceID].Battery[1]-3);
            OnPropertyChanged("bBatteryString");
        }
        /// <summary>
        /// Lists slots 1 to PresetNum-1; slot 0 is left out here. A null name becomes "00Default".
        /// A name longer than two characters loses its two-character prefix, so slot 3 named
        /// "07Stage" shows "03 : Stage"; names of two characters or fewer are kept whole.
        /// </summary>
        public void UpdatePresetList()
        {
            PresetList.Clear();
            for (byte i = 1; i < DSPmodel.PresetNum; i++)
            {
                string strPresetName = DSPdata.arrDetail[modData.DeviceID].Preset_name[i].Name_String;
                if (strPresetName == null)
                    strPresetName = "00Default";
                if (strPresetName.Length > 2)
                    strPresetName = strPresetName.Remove(0, 2);
                PresetList.Add(new PickerList_cls { ID = i, Name = $"{i:00} : {strPresetName}" });
            }
        }
        /// <summary>
        /// IDs run 0, 1, 2, 4, so an entry's ID is not always its position: the fourth entry has ID
        /// 4.
        /// </summary>
        public void UpdatePanelVolume()
        {
            Panel_Volume.Clear();
            Panel_Volume.Add(new PickerList_cls { ID = 0, Name = "Hardware > Software", Enable = true });
            Panel_Volume.Add(new PickerList_cls { ID = 1, Name = "Software Only", Enable = true });
            Panel_Volume.Add(new PickerList_cls { ID = 2, Name = "Hardware Only", Enable = true });
            Panel_Volume.Add(new PickerList_cls { ID = 4, Name = "Software > Hardware", Enable = true });
        }

        /// <summary>
        /// Scans a fixed 128 slots of Wi_Fi_List, so the list must hold at least 128 entries. Only
        /// slots with status 0x01 are added, each using the slot's own ID and name.
        /// </summary>
        public void UpdateWifiAPList()
        {
            WifiAPlist.Clear();
            for (int i = 0; i < 128; i++)
            {
                if (DSPdata.arrDetail[modData.DeviceID].Wifi_List[i].status == 0x01)
                {
                    WifiAPlist.Add(new PickerList_cls { ID = DSPdata.arrDetail[modData.DeviceID].Wifi_List[i].ID, Name = DSPdata.arrDetail[modData.DeviceID].Wifi_List[i].Name_String, Enable = true });
                }
            }
        }
        public void UpdateWifiState()
        {
        }
        public void UpdatePanelLED()
        {
            // The current response is recorded before the request is sent, so the timer sees a
            // change once a different response value arrives.
            tmpBright = DSPdata.DeviceAr[modData.DeviceID].Response.BrightnessRes;
            ManageDSP.TAG_BRIGHT_GET(modData); 
            OnPropertyChanged("PanelBright");
        }
        /// <summary>
        /// isLoaded is cleared first so the getters fall back to placeholders. A tick already
        /// running when Dispose is called can still complete.
        /// </summary>
        public void UnloadDevice()
        {
            isLoaded = false;
            TickTimmer.Dispose();
        }
        System.Threading.Timer TickTimmer;
        /// <summary>
        /// Fires every 500 ms. A changed BrightnessRes updates tmpBright. PanelBright is raised
        /// only when the stored brightness differs from the UI's last value. Example: slider set to
        /// 60 and stored 60, no notification; stored becomes 30, notification.
        /// </summary>
        private void tmrTick(object? timState)
        {
            if (tmpBright != DSPdata.DeviceAr[modData.DeviceID].Response.BrightnessRes)
            {
                tmpBright = DSPdata.DeviceAr[modData.DeviceID].Response.BrightnessRes;
                if (DSPdata.DeviceAr[modData.DeviceID].Brightness != sldBright)
                    OnPropertyChanged("PanelBright");
            }
        }
    }
}
