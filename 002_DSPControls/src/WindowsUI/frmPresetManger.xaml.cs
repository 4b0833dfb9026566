/*
 * Runs a preset manager window for one DSP device. The window lists the device's own memory slots,
 * library speaker presets that can be written to one output channel, and library presets for the
 * whole device. For an online user whose user type is 4 or higher, it also lets that user edit and
 * upload presets for their own manufacturer. The header passed in (moddata) and the model derived
 * from it (devModel) drive every lookup in the static SyvoRio.lib tables. The combos are filled by
 * GetSpeakerPreset, and every server preset reply runs it again. The device slot and channel
 * combos are only filled once UpdateData has been called. Load and save actions reach the host
 * through the evnTools, evnPresetRES and evnPresetLoaded events.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DSP.Controls.FormsData;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.WindowsUI;

public partial class frmPresetManger : Window, System.ComponentModel.INotifyPropertyChanged
{
    #region PropertyChange

    /// <summary>
    /// Most bound values are plain auto-properties, so a changed value only reaches the view when
    /// OnPropertyChanged is raised by hand after the assignment.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the caller's name when no argument is given, but the methods here
    /// pass nameof(...) explicitly.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion PropertyChange


    #region NEW variable

    /// <summary>
    /// Raised after a speaker preset has been sent, or after a library device preset has been sent
    /// successfully.
    /// </summary>
    public event PresetLoad? evnPresetLoaded;

    /// <summary>
    /// Raised before a preset file is loaded and before a device memory slot is recalled.
    /// </summary>
    public event PresetLoad? evnPresetRES;

    /// <summary>
    /// The host receives the device header, a module type and a command, and carries out the preset
    /// file load or save or the FIR_TEST step.
    /// </summary>
    public event ToolsCommand? evnTools;

    /// <summary>
    /// The device this window works on; its DeviceID and GroupID index the static device, detail
    /// and group tables throughout.
    /// </summary>
    private SyvoRio.lib.kStruct.tag_module_header moddata;

    /// <summary>
    /// Derived from moddata through GETmodelData. It supplies the output, GEQ, FIR and limiter
    /// capabilities, the preset count and the device type.
    /// </summary>
    private SyvoRio.lib.kStruct.Device_Model devModel;

    /// <summary>
    /// Style tag for the speaker preset load button, switched between "eq_on" and "eq_off" by
    /// CheckLoadPresetReady.
    /// </summary>
    public string bContextLoadPreset { get; set; } = "eq_off";

    //------------Preset Device---------------
    public string bTagLoadDevicePreset { get; set; } = "fir_off";

    #endregion NEW variable

    /// <summary>
    /// This constructor neither sets moddata nor subscribes to server replies, so lookups run
    /// against the default header.
    /// </summary>
    public frmPresetManger()
    {
        this.InitializeComponent();
        DataContext = this;
        // Because moddata is still default here, its DeviceID of 0 is used for the model filters.
        GetSpeakerPreset();
    }

    public frmPresetManger(kStruct.tag_module_header hdr)
    {
        this.InitializeComponent();
        // Each server preset reply rebuilds all preset lists through ServPresetRES.
        ConnServer.evnPresetRES += new SyvoRio.lib.kStruct.TrigEVN(ServPresetRES);
        // Removing a new delegate works because delegate equality compares the target and the
        // method. Without this, the static ConnServer event would keep a reference to the closed
        // window and keep calling into it.
        Closed += (s, e) => ConnServer.evnPresetRES -= new SyvoRio.lib.kStruct.TrigEVN(ServPresetRES);
        DataContext = this;
        moddata = hdr;
        // devModel is needed here for the transducer check, and later by Window_Loaded and the
        // load handlers.
        devModel = SyvoRio.lib.DSPdata.GETmodelData(moddata);
        // Transducer devices get no speaker preset panel.
        if (devModel.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.transducer)
            bShowSpeakerPreset = false;
        else
            bShowSpeakerPreset = true;

        GetSpeakerPreset();

        // bShowSpeakerPreset is an auto-property, so the view only sees the new value after this
        // notification.
        OnPropertyChanged(nameof(bShowSpeakerPreset));
    }

    #region Load Preview

    /// <summary>
    /// The reply state is ignored, so any reply, failed or not, rebuilds the lists.
    /// </summary>
    private void ServPresetRES(kSTATE res)
    {
        GetSpeakerPreset();
    }

    #endregion Load Preview

    /// <summary>
    /// Bound tab index. It is only notified in Window_Loaded.
    /// </summary>
    public int tabPresetSelected { get; set; }

    /// <summary>
    /// Runs after construction. Transducers are switched to tab 1 because their speaker preset
    /// panel is hidden.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (devModel.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.transducer)
            tabPresetSelected = 1;

        OnPropertyChanged(nameof(tabPresetSelected));
    }

    public string bPresetDatabaseVer { get; set; }

    public bool bManagePreset { get; set; }

    /// <summary>
    /// Fills the device preset combo from the device's stored preset names. After a new-format
    /// name reply (PARAM_NAME_NEW) the slots run from 1 to PresetNum; otherwise they start at
    /// startPreset. For example, with PresetNum 8 and startPreset 0 the slots are 0..7, while a
    /// new-format reply gives 1..8.
    /// </summary>
    private void UpdateDevicePresetName()
    {
        // Clearing first keeps repeated calls from UpdateData from stacking duplicate entries.
        DevicePresetData.Clear();

        // Exclusive upper bound of the slot loop; it is raised by one for new-format replies so
        // that slot PresetNum is included.
        int i = devModel.PresetNum;
        if (SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].ReciveData == kStruct.RECIVE_DATA.PARAM_NAME_NEW)
        {
            // startPreset begins at 0 and is only ever set to 1 here, so once a new-format reply
            // has been seen, later calls also start at 1.
            startPreset = 1;
            i++;
        }

        for (int p = startPreset; p < i; p++)
        {
            string rep = "";
            // Names of one character or none are treated as empty.
            if (SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[p].Name_String.Length > 1)
                rep = SyvoRio.lib.DSPdata.arrDetail[moddata.DeviceID].Preset_name[p].Name_String;

            string rep2 = "";
            // The first two characters of a stored name are dropped. A two-character name passes
            // the check above but still ends up empty here.
            if (rep.Length > 2)
                rep2 = rep.Remove(0, 2);

            // Slot 3 with stored text "xxMain" gives Name "03 : Main" and RealName "Main". The "00
            // : " format pads to two digits and keeps " : " as literal text.
            DevicePresetData.Add(new cboPresetList
            {
                ID = p,
                Name = p.ToString("00 : ") + rep2,
                RealName = rep2
            });
        }
    }

    /// <summary>
    /// Public refresh entry point. It sets the device, then rebuilds the device slot list, the
    /// admin state and the output channel list. The constructors do not fill the slot and channel
    /// combos, so this must be called for them to show anything.
    /// </summary>
    public void UpdateData(kStruct.tag_module_header hdr)
    {
        moddata = hdr;
        devModel = SyvoRio.lib.DSPdata.GETmodelData(moddata);

        // One channel entry is added per DSP output.
        int out_ch = devModel.Output_DSP;

        UpdateDevicePresetName();

        // Admin mode needs both OnlineRDY and a user type of 4 or higher. Both edit blocks start
        // locked until Add or a row edit unlocks them.
        if (OnlineRDY && (int)ConfigService.GetUserData().user_type >= 4)
        {
            bManagePreset = true;
            EnableBlockPresetEdit(false);
            EnableBlockDevicePresetEdit(false);
        }
        else
            bManagePreset = false;

        OnPropertyChanged(nameof(bManagePreset));

        // Clearing first keeps repeated UpdateData calls from duplicating channels.
        DeviceChannelData.Clear();
        for (int i = 0; i < out_ch; i++)
        {
            string tmpstr = "";
            // Grouped devices (GroupID above 0) take channel names from the group table rather
            // than the device table.
            if (moddata.GroupID > 0)
                tmpstr = kStruct.trimChartoString(SyvoRio.lib
                    .ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[i].name);
            else
                tmpstr = kStruct.trimChartoString(SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].OutputData[i].name);
            // IDs are 0-based for the DSP, while labels are 1-based: output 0 named "Left" shows
            // as "(1) Left".
            DeviceChannelData.Add(new cboPresetList
            {
                ID = i,
                Name = "(" + (i + 1).ToString() + ") " + tmpstr,
                RealName = tmpstr
            });
        }


        txtTargetDevice.Text = devModel.ModelName;
        tbxHeader.Text = "Preset Manager (" + devModel.ModelName + ")";
    }

    /// <summary>
    /// Lets the borderless window be dragged by its grid with the left mouse button.
    /// </summary>
    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed) DragMove();
    }

    #region Vent Form

    private void FormHeader_evnExit()
    {
        Close();
    }

    /// <summary>
    /// Only sends the request. The reply arrives through ConnServer.evnPresetRES, which rebuilds
    /// the lists in ServPresetRES.
    /// </summary>
    private void cmdUpdate_Click(object sender, RoutedEventArgs e)
    {
        ConnServer.GET_SERV_PresetData();
    }

    /// <summary>
    /// evnPresetRES is raised before the host is asked to load a preset file; Focus then returns to
    /// this window.
    /// </summary>
    private void cmdLoadPresetFile_Click(object sender, RoutedEventArgs e)
    {
        if (evnPresetRES != null) evnPresetRES.Invoke();
        if (evnTools != null)
            evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.presetfile, SyvoRio.lib.kCOMMAND.LOAD);

        Focus();
    }

    private void cmdSavePresetFile_Click(object sender, RoutedEventArgs e)
    {
        if (evnTools != null)
            evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.presetfile, SyvoRio.lib.kCOMMAND.SAVE);
    }

    #endregion Vent Form

    #region Device Preset

    /// <summary>
    /// ObservableCollection raises its own change events, so Clear and Add on DevicePresetData
    /// reach the combo without a property notification.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<cboPresetList> DevicePresetList => DevicePresetData;

    private System.Collections.ObjectModel.ObservableCollection<cboPresetList> DevicePresetData =
        new System.Collections.ObjectModel.ObservableCollection<cboPresetList>();

    /// <summary>
    /// First device slot listed by UpdateDevicePresetName.
    /// </summary>
    private int startPreset;

    /// <summary>
    /// Stays 0 until a slot is chosen; the load and save handlers reject 0 and below.
    /// </summary>
    private int SelDevicePresetID;

    private string SelDevicePresetName = "";
    private string SelDevicePresetRealName = "";

    /// <summary>
    /// Set-only binding target. A null from a cleared combo is ignored, so the last chosen slot is
    /// kept.
    /// </summary>
    public cboPresetList SelDevicePreset
    {
        set
        {
            if (value != null)
            {
                SelDevicePresetID = value.ID;
                SelDevicePresetName = value.Name;
                SelDevicePresetRealName = value.RealName;
            }
        }
    }

    /// <summary>
    /// Recalls a stored slot on the device: evnPresetRES is raised first, then the slot is loaded,
    /// then the host gets FIR_TEST for the preset module.
    /// </summary>
    private void cmdLoadDevicePreset_Click(object sender, RoutedEventArgs e)
    {
        if (SelDevicePresetID <= 0) return;
        if (evnPresetRES != null) evnPresetRES.Invoke();
        SyvoRio.lib.ConnDSP.LoadPreset(moddata, SelDevicePresetID);

        if (evnTools != null)
            evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.preset,
                SyvoRio.lib.kCOMMAND.FIR_TEST);
    }

    private void cmdSaveDevicePreset_Click(object sender, RoutedEventArgs e)
    {
        if (SelDevicePresetID <= 0) return;

        // The rename dialog opens with the slot's current plain name.
        frmInputBox frm = new frmInputBox(SelDevicePresetRealName);
        frm.ShowDialog();
        if (frm.ResultType)
        {
            SelDevicePresetName = frm.ResultText;
            // An empty name falls back to a numbered one: slot 5 becomes "Preset 05".
            if (SelDevicePresetName == "" || SelDevicePresetName == null)
                SelDevicePresetName = "Preset " + SelDevicePresetID.ToString("00");

            // Stores the current settings into the slot, then asks the device for its names again
            // so the slot list can pick up the new name. The window closes after the confirmation.
            ManageDSP.SaveCurrentDatatoPRESET(moddata.DeviceID, SelDevicePresetID, SelDevicePresetName);
            SyvoRio.lib.DSPdata.DeviceAr[moddata.DeviceID]
                .GetAbility(SyvoRio.lib.kDetail.NAME); //Update preset name
            frmMessageBox frmb = new frmMessageBox();
            frmb.showMessage(typeMessage.Preset_Save);
            frmb.ShowDialog();
            Close();
        }
    }

    #endregion Device Preset

    #region Speaker Preset

    /// <summary>
    /// Admin row controls for speaker presets, resized to fit the matching rows on each rebuild.
    /// </summary>
    private DSP.Controls.FormsData.PresetRow[] presetRows = new FormsData.PresetRow[0];


    //-------------Manage----------------
    public string bManagePresetID { get; set; } = "";

    /// <summary>
    /// Bound comment field of the device preset admin block.
    /// </summary>
    public string bManagePresetComment { get; set; } = "";

    /// <summary>
    /// Bound name field of the device preset admin block. An empty name blocks the upload.
    /// </summary>
    public string bManagePresetName { get; set; } = "";

    /// <summary>
    /// Version of the chosen speaker preset, set by LoadPresetDetail.
    /// </summary>
    public string bPresetVersion { get; set; }

    public string bPresetComment { get; set; }

    public bool bShowSpeakerPreset { get; set; }

    /// <summary>
    /// Sentinel entry with ID 0. Both preset filters treat manufacturer 0 as "no filter".
    /// </summary>
    private cboPresetList AllManu = new cboPresetList
    {
        ID = 0,
        Name = "All Manufacturer"
    };

    public System.Collections.ObjectModel.ObservableCollection<cboPresetList> PresetList => PresetData;

    private System.Collections.ObjectModel.ObservableCollection<cboPresetList> PresetData =
        new System.Collections.ObjectModel.ObservableCollection<cboPresetList>();

    /// <summary>
    /// A plain List raises no change events, which is why GetSpeakerPreset refreshes the combo
    /// items by hand.
    /// </summary>
    public System.Collections.Generic.List<cboPresetList> ManufactureList => ManufactureData;

    /// <summary>
    /// The getter always returns AllManu, while the setter filters the speaker preset list by the
    /// chosen manufacturer.
    /// </summary>
    public cboPresetList SelManufacture
    {
        get => AllManu;
        set
        {
            SelManufacturID = value.ID;
            UpdateSpeakerPreset(SelManufacturID);
        }
    }

    private System.Collections.Generic.List<cboPresetList> ManufactureData =
        new System.Collections.Generic.List<cboPresetList>();

    /// <summary>
    /// Bound selected index of the channel combo; it is never set here.
    /// </summary>
    public int DeviceChannelDataSelectedIndex { get; set; }

    public System.Collections.ObjectModel.ObservableCollection<cboPresetList> DeviceChannelList =>
        DeviceChannelData;

    /// <summary>
    /// A new channel re-evaluates whether the speaker preset load button is enabled.
    /// </summary>
    public cboPresetList SelDeviceChannel
    {
        set
        {
            if (value != null)
            {
                SelDeviceChannelID = value.ID;
                CheckLoadPresetReady();
            }
        }
    }

    private System.Collections.ObjectModel.ObservableCollection<cboPresetList> DeviceChannelData =
        new System.Collections.ObjectModel.ObservableCollection<cboPresetList>();

    /// <summary>
    /// Bound online flag. It is only set to true here, never back to false.
    /// </summary>
    public bool bOnlineRDY { get; set; }

    private int SelManufacturID;
    private int SelDeviceChannelID;

    /// <summary>
    /// Rebuilds the manufacturer list, both preset lists, the admin rows and the version text. A
    /// manufacturer is listed only if it is visible, has a PresetCount above 0 and appears in both
    /// the speaker and the device preset tables.
    /// </summary>
    private void GetSpeakerPreset()
    {
        ManufactureData.Clear();
        ManufactureData.Add(AllManu);
        for (int i = 0; i < SyvoRio.lib.kStruct.Manufacturer.Length; i++)
        {
            if (SyvoRio.lib.kStruct.Manufacturer[i].Visible == SyvoRio.lib.kSTATE.VISIBLE &&
                SyvoRio.lib.kStruct.Manufacturer[i].PresetCount > 0 &&
                CheckSpeakerPresetManu(SyvoRio.lib.kStruct.Manufacturer[i].id) &&
                CheckDevicePresetManu(SyvoRio.lib.kStruct.Manufacturer[i].id))
                ManufactureData.Add(new cboPresetList
                {
                    ID = SyvoRio.lib.kStruct.Manufacturer[i].id,
                    Name = SyvoRio.lib.kStruct.Manufacturer[i].PresentName
                });
        }

        // Both manufacturer combos share ManufactureData, and neither sees List changes without a
        // refresh.
        cboManufacture.Items.Refresh();
        cboDevicePresetManufacture.Items.Refresh();

        // Both preset lists are reset to the unfiltered view.
        UpdateSpeakerPreset(0);
        UpdateDevicePreset(0);

        // Admin users trigger a request for their manufacturer data, and their editable rows are
        // rebuilt.
        if ((int)ConfigService.GetUserData().user_type >= 4)
        {
            SyvoRio.lib.ConnServer.GET_SERV_UserMFdata();
            UpdateCreaterSpeakerPreset();
            UpdateCreaterDevicePreset();
        }

        // The database version is shown only once server data has arrived.
        if (ConnServer.ServResData)
        {
            bPresetDatabaseVer = SyvoRio.lib.kStruct.SPKmodelVer;
            OnPropertyChanged(nameof(bPresetDatabaseVer));
        }

        ClearAddNEW();

        // bOnlineRDY is notified either way, but it is only ever raised to true.
        if (OnlineRDY)
            bOnlineRDY = true;
        OnPropertyChanged(nameof(bOnlineRDY));
    }

    /// <summary>
    /// Returns the Visible state of the first manufacturer with this id, or NONE when there is
    /// none. As a result, the unfiltered lists leave out presets whose manufacturer is unknown.
    /// </summary>
    private SyvoRio.lib.kSTATE getManufacturerVisible(int manu_ID)
    {
        int iii = SyvoRio.lib.kStruct.Manufacturer.Length;
        for (int e = 0; e < iii; e++)
        {
            if (SyvoRio.lib.kStruct.Manufacturer[e].id == manu_ID)
                return SyvoRio.lib.kStruct.Manufacturer[e].Visible;
        }

        return kSTATE.NONE;
    }

    /// <summary>
    /// True when at least one speaker preset belongs to the manufacturer.
    /// </summary>
    private bool CheckSpeakerPresetManu(int mfID)
    {
        for (int e = 0; e < SyvoRio.lib.kStruct.SpeakerPreset.Length; e++)
        {
            if (SyvoRio.lib.kStruct.SpeakerPreset[e].MenufacturerID == mfID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the speaker preset combo from presets with Status 1 that target the current model.
    /// The unfiltered mode (0) also needs a visible manufacturer, while a filtered mode matches the
    /// manufacturer id and skips the visibility check.
    /// </summary>
    private void UpdateSpeakerPreset(int mfID)
    {
        PresetData.Clear();

        if (mfID == 0)
        {
            for (int e = 0; e < SyvoRio.lib.kStruct.SpeakerPreset.Length; e++)
            {
                if (SyvoRio.lib.kStruct.SpeakerPreset[e].Status == 1 &&
                    SyvoRio.lib.kStruct.SpeakerPreset[e].dspID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID &&
                    getManufacturerVisible(SyvoRio.lib.kStruct.SpeakerPreset[e].MenufacturerID) ==
                    kSTATE.VISIBLE)
                    PresetData.Add(new cboPresetList
                    {
                        ID = SyvoRio.lib.kStruct.SpeakerPreset[e].PresetID,
                        Name = SyvoRio.lib.kStruct.SpeakerPreset[e].PresetName
                    });
            }
        }
        else
        {
            for (int e = 0; e < SyvoRio.lib.kStruct.SpeakerPreset.Length; e++)
            {
                if (SyvoRio.lib.kStruct.SpeakerPreset[e].Status == 1 &&
                    SyvoRio.lib.kStruct.SpeakerPreset[e].MenufacturerID == mfID &&
                    SyvoRio.lib.kStruct.SpeakerPreset[e].dspID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID)
                    PresetData.Add(new cboPresetList
                    {
                        ID = SyvoRio.lib.kStruct.SpeakerPreset[e].PresetID,
                        Name = SyvoRio.lib.kStruct.SpeakerPreset[e].PresetName
                    });
            }
        }

        OnPropertyChanged(nameof(PresetList));
    }

    /// <summary>
    /// Set-only binding target. Choosing a preset stores its ID and shows its version and comment;
    /// null is ignored.
    /// </summary>
    public cboPresetList SelPreset
    {
        set
        {
            if (value != null)
            {
                SelPresetID = value.ID;
                LoadPresetDetail();
            }
        }
    }

    int _SelPresetID;

    /// <summary>
    /// Every assignment, including the reset to 0, re-evaluates the load button.
    /// </summary>
    private int SelPresetID
    {
        get => _SelPresetID;
        set
        {
            _SelPresetID = value;
            CheckLoadPresetReady();
        }
    }

    /// <summary>
    /// Copies the version and comment of the first preset with a matching ID. With no match, the
    /// previous text stays.
    /// </summary>
    private void LoadPresetDetail()
    {
        for (int i = 0; i < SyvoRio.lib.kStruct.SpeakerPreset.Length; i++)
        {
            if (SyvoRio.lib.kStruct.SpeakerPreset[i].PresetID == SelPresetID)
            {
                bPresetVersion = SyvoRio.lib.kStruct.SpeakerPreset[i].PresetVer.ToString();
                bPresetComment = SyvoRio.lib.kStruct.SpeakerPreset[i].Comment;
                OnPropertyChanged(nameof(bPresetVersion));
                OnPropertyChanged(nameof(bPresetComment));
                return;
            }
        }
    }

    /// <summary>
    /// Ready when a preset is chosen (ID above 0) and the channel ID is at least 0. Because
    /// SelDeviceChannelID starts at 0, the channel half holds before any channel is picked.
    /// </summary>
    private bool CheckLoadPresetReady()
    {
        bool bres = false;
        if ((SelPresetID > 0) && (SelDeviceChannelID > -1))
        {
            bres = true;
            bContextLoadPreset = "eq_on";
        }
        else
            bContextLoadPreset = "eq_off";

        OnPropertyChanged(nameof(bContextLoadPreset));


        return bres;
    }

    /// <summary>
    /// Choosing the first entry (All Manufacturer) rebuilds the unfiltered list. Resetting the
    /// preset ID to 0 disables the load button until a preset is picked again.
    /// </summary>
    private void cboManufacture_DropDownClosed(object sender, EventArgs e)
    {
        if (cboManufacture.SelectedIndex == 0)
            UpdateSpeakerPreset(0);
        SelPresetID = 0;
    }

    /// <summary>
    /// Writes the chosen speaker preset into one output channel. It sends the output data, then
    /// GEQ, FIR and limiter data as far as the model supports each, then raises evnPresetLoaded and
    /// confirms. An ID that matches no preset does nothing.
    /// </summary>
    private void cmdLoadSpkPreset_Click(object sender, RoutedEventArgs e)
    {
        if (CheckLoadPresetReady() == false) return;
        for (int i = 0; i < SyvoRio.lib.kStruct.SpeakerPreset.Length; i++)
        {
            if (SelPresetID == SyvoRio.lib.kStruct.SpeakerPreset[i].PresetID)
            {
                // The header addresses output channel SelDeviceChannelID of this device, so the
                // preset only touches that channel.
                SyvoRio.lib.kStruct.tag_module_header tHdr = new SyvoRio.lib.kStruct.tag_module_header(moddata.DeviceID,
                    SelDeviceChannelID, 0, SyvoRio.lib.kStruct.IOside.OUTPUT);
                ManageDSP.ImportDeviceOutputData(tHdr, SyvoRio.lib.kStruct.SpeakerPreset[i].OutputData, false);
                // GEQ data is sent only to models with output GEQ.
                if (devModel.Output_GEQ > 0)
                    ManageDSP.TAG_GEQ_SEND(tHdr, SyvoRio.lib.kStruct.SpeakerPreset[i].GEQoutpuData);
                // The first Output_FIR coefficients of the preset are copied into a fresh tag_fir
                // before sending; with Output_FIR at 0 the FIR step is skipped.
                if (devModel.Output_FIR > 0)
                {
                    SyvoRio.lib.DataStruct.tag_fir tFIR = new SyvoRio.lib.DataStruct.tag_fir(0);
                    for (int j = 0; j < devModel.Output_FIR; j++)
                    {
                        tFIR.fir_coefs[j] = SyvoRio.lib.kStruct.SpeakerPreset[i].FIRoutputData.fir_coefs[j];
                        tFIR.bypass = (byte)SyvoRio.lib.kStruct.SpeakerPreset[i].FIRoutputData.bypass;
                    }

                    ManageDSP.TAG_FIR_SEND(tHdr, tFIR, true);
                }

                // The RMS and peak limiter settings are each sent only when the model's limiter
                // format is Programable.
                if (devModel.Output_limit_rms == SyvoRio.lib.kStruct.LimiterFormat.Programable)
                    ManageDSP.TAG_DYNAMIC_EXP_SEND(tHdr, SyvoRio.lib.kStruct.SpeakerPreset[i].OutputLimitRMS,
                        SyvoRio.lib.LimiterType.rms);
                if (devModel.Output_limit_peak == SyvoRio.lib.kStruct.LimiterFormat.Programable)
                    ManageDSP.TAG_DYNAMIC_EXP_SEND(tHdr, SyvoRio.lib.kStruct.SpeakerPreset[i].OutputLimitPEAK,
                        SyvoRio.lib.LimiterType.peak);
                if (evnPresetLoaded != null) evnPresetLoaded.Invoke();
                frmMessageBox frm = new frmMessageBox();
                frm.showMessage("Preset Loaded", "Load Preset Complete");
                frm.ShowDialog();
                return;
            }
        }
    }

    #endregion Speaker Preset

    #region "---- Device State ----"

    /// <summary>
    /// Same reset pattern as the speaker side: the first entry restores the unfiltered list, and
    /// the device preset selection is cleared.
    /// </summary>
    private void cboDevicePresetManufacture_DropDownClosed(object sender, EventArgs e)
    {
        if (cboDevicePresetManufacture.SelectedIndex == 0)
            UpdateDevicePreset(0);
        SelPresetDeviceID = 0;
    }

    private int SelManufactureDeviceID;

    /// <summary>
    /// Setting this filters the device preset list by manufacturer; the getter always returns
    /// AllManu.
    /// </summary>
    public cboPresetList SelManufactureDeivce
    {
        get => AllManu;
        set
        {
            SelManufactureDeviceID = value.ID;
            UpdateDevicePreset(SelManufactureDeviceID);
        }
    }

    public System.Collections.ObjectModel.ObservableCollection<cboPresetList> PresetListDevice =>
        PresetDataDevice;

    int _SelPresetDeviceID;

    /// <summary>
    /// True when at least one device preset belongs to the manufacturer.
    /// </summary>
    private bool CheckDevicePresetManu(int mfID)
    {
        for (int e = 0; e < SyvoRio.lib.kStruct.DevicePreset.Length; e++)
        {
            if (SyvoRio.lib.kStruct.DevicePreset[e].Manufacturer_id == mfID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the device preset combo from VISIBLE presets for the current model. The unfiltered
    /// mode (0) also needs a visible manufacturer, while a filtered mode matches the manufacturer
    /// id instead.
    /// </summary>
    private void UpdateDevicePreset(int mfID)
    {
        PresetDataDevice.Clear();

        if (mfID == 0)
        {
            int iii = SyvoRio.lib.kStruct.DevicePreset.Length;
            for (int e = 0; e < iii; e++)
            {
                if (SyvoRio.lib.kStruct.DevicePreset[e].Preset_status == kSTATE.VISIBLE &&
                    SyvoRio.lib.kStruct.DevicePreset[e].ModelID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID &&
                    getManufacturerVisible(SyvoRio.lib.kStruct.DevicePreset[e].Manufacturer_id) == kSTATE.VISIBLE)
                {
                    PresetDataDevice.Add(new cboPresetList
                    {
                        ID = SyvoRio.lib.kStruct.DevicePreset[e].ID,
                        Name = SyvoRio.lib.kStruct.DevicePreset[e].Preset_name
                    });
                }
            }
        }
        else
        {
            int iii = SyvoRio.lib.kStruct.DevicePreset.Length;
            for (int e = 0; e < iii; e++)
            {
                if (SyvoRio.lib.kStruct.DevicePreset[e].Preset_status == kSTATE.VISIBLE &&
                    SyvoRio.lib.kStruct.DevicePreset[e].Manufacturer_id == mfID &&
                    SyvoRio.lib.kStruct.DevicePreset[e].ModelID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID)
                    PresetDataDevice.Add(new cboPresetList
                    {
                        ID = SyvoRio.lib.kStruct.DevicePreset[e].ID,
                        Name = SyvoRio.lib.kStruct.DevicePreset[e].Preset_name
                    });
            }
        }

        OnPropertyChanged(nameof(PresetDataDevice));
    }

    //------------- Preset ---------------
    public string bPresetDeviceVersion { get; set; }

    public string bPresetDeviceComment { get; set; }

    /// <summary>
    /// Set-only binding target. Choosing a preset stores its ID and fills its version and comment;
    /// null is ignored.
    /// </summary>
    public cboPresetList SelPresetDevice
    {
        set
        {
            if (value != null)
            {
                SelPresetDeviceID = value.ID;
                LoadDevicePresetData();
            }
        }
    }

    /// <summary>
    /// A positive ID enables the load button tag. Zero or less disables it and blanks the version
    /// and comment. All three values are notified on every assignment.
    /// </summary>
    private int SelPresetDeviceID
    {
        get => _SelPresetDeviceID;
        set
        {
            _SelPresetDeviceID = value;
            if (value > 0)
                bTagLoadDevicePreset = "fir_on";
            else
            {
                bTagLoadDevicePreset = "fir_off";
                bPresetDeviceVersion = "";
                bPresetDeviceComment = "";
            }

            OnPropertyChanged(nameof(bPresetDeviceVersion));
            OnPropertyChanged(nameof(bPresetDeviceComment));
            OnPropertyChanged(nameof(bTagLoadDevicePreset));
        }
    }

    /// <summary>
    /// Fills the version and comment from the first preset with a matching ID.
    /// </summary>
    private void LoadDevicePresetData()
    {
        for (int i = 0; i < SyvoRio.lib.kStruct.DevicePreset.Length; i++)
        {
            if (SyvoRio.lib.kStruct.DevicePreset[i].ID == SelPresetDeviceID)
            {
                bPresetDeviceVersion = SyvoRio.lib.kStruct.DevicePreset[i].Preset_ver.ToString();
                bPresetDeviceComment = SyvoRio.lib.kStruct.DevicePreset[i].comment;
                OnPropertyChanged(nameof(bPresetDeviceVersion));
                OnPropertyChanged(nameof(bPresetDeviceComment));
                return;
            }
        }
    }

    /// <summary>
    /// Sends a whole library preset to the device. The progress bar starts first, the host gets
    /// FIR_TEST for the DEVICE module, then the data is awaited. evnPresetLoaded fires only on
    /// Success, while the progress bar is finished and a result message shown in either case.
    /// </summary>
    private async void cmdLoadDevicePreset(object sender, RoutedEventArgs e)
    {
        for (int i = 0; i < SyvoRio.lib.kStruct.DevicePreset.Length; i++)
        {
            if (SyvoRio.lib.kStruct.DevicePreset[i].ID == SelPresetDeviceID)
            {
                // The progress bar is started with a step count chosen by model ID.
                if (devModel.ID == 104)
                    SyvoRio.lib.kStruct.ProcBar.StartWithTabNumber(220);
                else if (devModel.ID == 108)
                    SyvoRio.lib.kStruct.ProcBar.StartWithTabNumber(144);
                else
                    SyvoRio.lib.kStruct.ProcBar.StartWithTabNumber(300);

                if (evnTools != null)
                    evnTools(moddata, SyvoRio.lib.kStruct.MODULE_TYPE.DEVICE, SyvoRio.lib.kCOMMAND.FIR_TEST);
                SyvoRio.lib.kStruct.ProcBar.Header = "Sending Data To DSP";
                SyvoRio.lib.kStruct.ProcBar.Content = "Sending Data To DSP";

                // Awaiting keeps the UI thread free while the data is sent; async void means no
                // caller observes a failure.
                kSTATE res = await SyvoRio.lib.DSPdata.setDeviceData(moddata, SyvoRio.lib.kStruct.DevicePreset[i].cPreset_data);

                if (res == kSTATE.Success && evnPresetLoaded != null) evnPresetLoaded.Invoke();
                SyvoRio.lib.kStruct.ProcBar.Finish();
                frmMessageBox frm = new frmMessageBox();
                if (res == kSTATE.Success) frm.showMessage("Preset Loaded", "Load Preset Complete");
                else frm.showMessage(typeMessage.LoadPresetFail);
                frm.ShowDialog();
                return;
            }
        }
    }

    #endregion "---- Device State ----"

    #region "-------------Admin Panle---------------"

    /// <summary>
    /// Admin row controls for device presets, resized to fit the matching rows on each rebuild.
    /// </summary>
    private DSP.Controls.FormsData.PresetRow[] DevicePresetRows = new FormsData.PresetRow[0];

    /// <summary>
    /// Backing collection of PresetListDevice, rebuilt by UpdateDevicePreset.
    /// </summary>
    System.Collections.ObjectModel.ObservableCollection<cboPresetList> PresetDataDevice =
        new System.Collections.ObjectModel.ObservableCollection<cboPresetList>();


    //----------- Manage Preset ---------
    public cboPresetList SelManageDeviceChannel
    {
        // Chooses the output channel whose current data is uploaded as a speaker preset; null is
        // ignored.
        set
        {
            if (value != null)
                SelManageDeviceChannelID = value.ID;
        }
    }

    /// <summary>
    /// Notified by ClearAddNEW so the view re-reads its bound channel index.
    /// </summary>
    public int SelManageDeviceChannelIndex { get; set; }

    private int SelManageDeviceChannelID;

    //---------- Speaker Preset ------------
    private void UpdateCreaterSpeakerPreset()
    {
        // Lists the speaker presets of the user's manufacturer for the current model as editable
        // rows. The first pass counts the matches so presetRows can be sized exactly, and the
        // second pass builds and attaches them.
        if (OnlineRDY && (int)ConfigService.GetUserData().user_type >= 4)
        {
            stkPreset.Children.Clear();
            int rowData = SyvoRio.lib.kStruct.SpeakerPreset.Length;
            int i = 0;
            int ii;
            for (int ia = 0; ia < rowData; ia++)
            {
                if (SyvoRio.lib.kStruct.SpeakerPreset[ia].MenufacturerID ==
                    SyvoRio.lib.kStruct.UserManufacturer.id &&
                    SyvoRio.lib.kStruct.SpeakerPreset[ia].dspID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID)
                {
                    i++;
                }
            }

            Array.Resize(ref presetRows, i);

            ii = 0;
            for (int ia = 0; ia < rowData; ia++)
            {
                if (SyvoRio.lib.kStruct.SpeakerPreset[ia].MenufacturerID ==
                    SyvoRio.lib.kStruct.UserManufacturer.id &&
                    SyvoRio.lib.kStruct.SpeakerPreset[ia].dspID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID)
                {
                    // Each row carries its index ia into SpeakerPreset, which is how PresetEdit
                    // reads that argument.
                    presetRows[ii] = new FormsData.PresetRow(SyvoRio.lib.kStruct.SpeakerPreset[ia], ia);
                    presetRows[ii].evnCMD += new PresetRow.CMDid(PresetEdit);
                    stkPreset.Children.Add(presetRows[ii]);
                    ii++;
                }
            }
        }
    }

    /// <summary>
    /// PresetID is used as an index into SpeakerPreset, and cmd is not used. The preset is copied
    /// into the edit fields and editing is unlocked.
    /// </summary>
    private void PresetEdit(int PresetID, SyvoRio.lib.kCOMMAND cmd)
    {
        tbxModelID.Text = SyvoRio.lib.kStruct.SpeakerPreset[PresetID].PresetID.ToString();
        txtModelName.Text = SyvoRio.lib.kStruct.SpeakerPreset[PresetID].PresetName;
        txtComment.Text = SyvoRio.lib.kStruct.SpeakerPreset[PresetID].Comment;
        // Status maps straight onto the status combo index.
        cboStatus.SelectedIndex = (int)SyvoRio.lib.kStruct.SpeakerPreset[PresetID].Status;
        EnableBlockPresetEdit(true);
    }

    /// <summary>
    /// "Add New" in the ID box marks a new preset; that text is what gets sent as the ID on save.
    /// </summary>
    private void ClearAddNEW()
    {
        tbxModelID.Text = "Add New";
        txtModelName.Text = "";
        txtComment.Text = "";
        OnPropertyChanged(nameof(SelManageDeviceChannelIndex));
    }

    public bool bAddNewPreset { get; set; }

    private void cmdAddNewPreset_Click(object sender, RoutedEventArgs e)
    {
        ClearAddNEW();
        EnableBlockPresetEdit(true);
    }

    /// <summary>
    /// true unlocks editing: the overlay goes to 0.2 opacity, the Add tag turns off and the Save
    /// tag turns on. false hides the overlay and swaps the tags back.
    /// </summary>
    private void EnableBlockPresetEdit(bool enable)
    {
        bAddNewPreset = enable;
        OnPropertyChanged(nameof(bAddNewPreset));
        if (enable)
        {
            blkSaveSpeakerPreset.Opacity = 0.2;
            cmdAddNewPreset.Tag = "eq_off";
            cmdSaveSpeakerModel.Tag = "phantom_save";
        }
        else
        {
            blkSaveSpeakerPreset.Opacity = 0;
            cmdAddNewPreset.Tag = "phantom_save";
            cmdSaveSpeakerModel.Tag = "eq_off";
        }
    }

    /// <summary>
    /// The Save button is styled "cmd" only when the ID box has text.
    /// </summary>
    private bool CheckSaveSpeakerModelReady()
    {
        bool bres = false;
        if ((tbxModelID.Text != "") && (tbxModelID.Text != ""))
        {
            bres = true;
            cmdSaveSpeakerModel.Tag = "cmd";
        }
        else
            cmdSaveSpeakerModel.Tag = "eq_off";

        return bres;
    }

    /// <summary>
    /// Uploads the current data of the managed output channel as a speaker preset under the ID box
    /// value, then clears the form, rebuilds the rows and lists, and locks editing.
    /// </summary>
    private void cmdSaveSpeakerModel_Click(object sender, RoutedEventArgs e)
    {
        if (CheckSaveSpeakerModelReady() == false) return;
        frmMessageBox frm = new frmMessageBox();
        if (txtModelName.Text == "")
        {
            frm.showMessage("Save Preset", "Please Insert Preset Name");
            frm.ShowDialog();
            return;
        }

        // The raw channel data is compressed with TConvert.DataCompress before upload.
        byte[] SpeakerPresetData = SyvoRio.lib.DSPdata.getChannelData(new SyvoRio.lib.kStruct.tag_module_header(
            moddata.DeviceID, SelManageDeviceChannelID, 0, SyvoRio.lib.kStruct.IOside.OUTPUT));
        ConnServer.SaveSpeakerModel(tbxModelID.Text, txtModelName.Text,
            (int)SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID,
            cboStatus.SelectedIndex,
            txtComment.Text, TConvert.DataCompress(SpeakerPresetData));

        frm.showMessage("Save Complete", "Save Speaker Name Complete");
        frm.ShowDialog();
        tbxModelID.Text = "";
        txtModelName.Text = "";
        txtComment.Text = "";
        UpdateCreaterSpeakerPreset();
        GetSpeakerPreset();
        EnableBlockPresetEdit(false);
    }

    //--------- Device Preset --------
    public bool bAddNewDevicePreset { get; set; }

    /// <summary>
    /// Opacity of the device preset edit overlay: 0.15 when unlocked, 0 when locked.
    /// </summary>
    public double bDevicePresetOpacity { get; set; } = 0.15;

    public string bAddNewDevicePresetTag { get; set; } = "eq_off";

    public string bSaveDevicePresetTag { get; set; } = "eq_off";

    /// <summary>
    /// Same two-pass build as UpdateCreaterSpeakerPreset, but for device presets, filtered by the
    /// user's manufacturer and the current model.
    /// </summary>
    private void UpdateCreaterDevicePreset()
    {
        if (OnlineRDY && (int)ConfigService.GetUserData().user_type >= 4)
        {
            stkDevicePreset.Children.Clear();
            int rowData = SyvoRio.lib.kStruct.DevicePreset.Length;
            int i = 0;
            int ii;
            for (int ia = 0; ia < rowData; ia++)
            {
                if (SyvoRio.lib.kStruct.DevicePreset[ia].Manufacturer_id ==
                    SyvoRio.lib.kStruct.UserManufacturer.id &&
                    SyvoRio.lib.kStruct.DevicePreset[ia].ModelID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID)
                {
                    i++;
                }
            }

            Array.Resize(ref DevicePresetRows, i);

            ii = 0;
            for (int ia = 0; ia < rowData; ia++)
            {
                if (SyvoRio.lib.kStruct.DevicePreset[ia].Manufacturer_id ==
                    SyvoRio.lib.kStruct.UserManufacturer.id &&
                    SyvoRio.lib.kStruct.DevicePreset[ia].ModelID ==
                    SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.ID)
                {
                    // Each row carries its DevicePreset index for DevicePresetEdit.
                    DevicePresetRows[ii] = new FormsData.PresetRow(SyvoRio.lib.kStruct.DevicePreset[ia], ia);
                    DevicePresetRows[ii].evnCMD += new PresetRow.CMDid(DevicePresetEdit);
                    stkDevicePreset.Children.Add(DevicePresetRows[ii]);
                    ii++;
                }
            }
        }
    }

    /// <summary>
    /// Same lock and unlock scheme as EnableBlockPresetEdit, but driven through bound properties,
    /// so each one is notified.
    /// </summary>
    private void EnableBlockDevicePresetEdit(bool enable)
    {
        bAddNewDevicePreset = enable;

        if (enable)
        {
            bAddNewDevicePresetTag = "eq_off";
            bSaveDevicePresetTag = "phantom_save";
            bDevicePresetOpacity = 0.15;
        }
        else
        {
            bAddNewDevicePresetTag = "phantom_save";
            bSaveDevicePresetTag = "eq_off";
            bDevicePresetOpacity = 0;
        }

        OnPropertyChanged(nameof(bAddNewDevicePreset));
        OnPropertyChanged(nameof(bAddNewDevicePresetTag));
        OnPropertyChanged(nameof(bSaveDevicePresetTag));
        OnPropertyChanged(nameof(bDevicePresetOpacity));
    }

    /// <summary>
    /// Starts a new device preset: the ID becomes "Add New", the text fields are blanked and
    /// editing is unlocked.
    /// </summary>
    private void cmdAddDevicePreset_Click(object sender, RoutedEventArgs e)
    {
        bManagePresetID = "Add New";
        OnPropertyChanged(nameof(bManagePresetID));
        bManagePresetName = "";
        OnPropertyChanged(nameof(bManagePresetName));
        bManagePresetComment = "";
        OnPropertyChanged(bManagePresetComment);
        EnableBlockDevicePresetEdit(true);
    }

    /// <summary>
    /// Requires a name, then uploads under bManagePresetID with the state combo index as a byte.
    /// Afterwards the rows are rebuilt and editing is locked.
    /// </summary>
    private void cmdSaveOnlineDevicePreset_Click(object sender, RoutedEventArgs e)
    {
        frmMessageBox frm = new frmMessageBox();
        if (bManagePresetName == "")
        {
            frm.showMessage("Save Preset", "Please Insert Preset Name");
            frm.ShowDialog();
            return;
        }

        ConnServer.UploadDevicePreset(moddata, bManagePresetID, bManagePresetName,
            (byte)cboDevicePresetState.SelectedIndex, bManagePresetComment);

        frm.showMessage("Save Complete", "Save Speaker Name Complete");
        frm.ShowDialog();
        UpdateCreaterDevicePreset();
        EnableBlockDevicePresetEdit(false);
    }

    /// <summary>
    /// PresetID is an index into DevicePreset. State maps VISIBLE to 1, HIDDEN to 0 and NONE to 2;
    /// any other state leaves the combo unchanged.
    /// </summary>
    private void DevicePresetEdit(int PresetID, SyvoRio.lib.kCOMMAND cmd)
    {
        bManagePresetID = SyvoRio.lib.kStruct.DevicePreset[PresetID].ID.ToString();
        bManagePresetName = SyvoRio.lib.kStruct.DevicePreset[PresetID].Preset_name;
        bManagePresetComment = SyvoRio.lib.kStruct.DevicePreset[PresetID].comment;
        OnPropertyChanged(nameof(bManagePresetID));
        OnPropertyChanged(nameof(bManagePresetName));
        OnPropertyChanged(nameof(bManagePresetComment));

        kSTATE L = SyvoRio.lib.kStruct.DevicePreset[PresetID].Preset_status;

        if (L == kSTATE.VISIBLE)
            cboDevicePresetState.SelectedIndex = 1;
        else if (L == kSTATE.HIDDEN)
            cboDevicePresetState.SelectedIndex = 0;
        else if (L == kSTATE.NONE)
            cboDevicePresetState.SelectedIndex = 2;
    }

    #endregion "-------------Admin Panle---------------"

    /// <summary>
    /// Parameterless callback type for evnPresetLoaded and evnPresetRES.
    /// </summary>
    public delegate void PresetLoad();
}
