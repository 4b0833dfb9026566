/*
 * Displays one row of a device table as a set of labels and two buttons, and raises edit,
 * parameter-edit and mute events carrying a device or group ID. The row kind comes from TableType,
 * which is set directly or through rowData, and UpdateData chooses the matching draw method: a
 * device header, a control header, a DSP device, a PC, or a group. Each draw method writes
 * content, colors, visibility and widths straight onto the named labels. The draws read fields
 * such as rowNum, DeviceData, GroupData and PCdata, so those fields must be set before the draw.
 * Setting Colwidth or ColContent overwrites the label sizes or texts, so those setters should run
 * after the row type is set.
 */
using System;
using System.ComponentModel;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib;
using static SyvoRio.lib.ConnPC;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Thickness = System.Windows.Thickness;
namespace DSP.Controls;

/// <summary>
/// UserControl ที่ใช้แสดงข้อมูลในตาราง (Grid View) ของ Devices
/// รองรับการแสดงผลข้อมูล DSP Device, PC, และ Group พร้อม interactive controls
/// </summary>
public partial class ctrGridRow : UserControl
{
    #region Properties
    
    /// <summary>
    /// DependencyProperty สำหรับกำหนดประเภทของตาราง
    /// </summary>
    private static DependencyProperty TableProperty =
        DependencyProperty.Register("TableType",
            typeof(TableType),
            typeof(ctrGridRow),
            new FrameworkPropertyMetadata(TableType.Device,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(TableTypeChange)));
    
    /// <summary>
    /// ประเภทของตาราง (Header, Device, PC, Group, SystemLog, Control)
    /// เมื่อถูกตั้งค่า จะเรียก UpdateData() และเมื่อค่าเปลี่ยนจะเรียก Redraw()
    /// </summary>
    [Category("RowProperty")]
    public TableType TableType
    {
        // Returns the stored dependency-property value, so a value set from markup or by a binding
        // is read the same way as one set in code.
        get { return (TableType)GetValue(TableProperty); }
        // Setting a new value here runs UpdateData three times. SetValue fires TableTypeChange,
        // which calls this setter again (one draw) and then Redraw (a second draw). This line then
        // draws a third time. The nested SetValue stores an equal value, so it raises no further
        // change.
        set { SetValue(TableProperty, value); UpdateData(); }
    }
    
    /// <summary>
    /// Runs only when the stored value actually changes. It writes the value back through the CLR
    /// setter so that the setter's UpdateData side effect also runs.
    /// </summary>
    private static void TableTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is ctrGridRow help_p)
        {
            help_p.TableType = (TableType)args.NewValue;
            help_p.Redraw();
        }

    }
    
    /// <summary>
    /// DependencyProperty สำหรับกำหนดภาษา
    /// </summary>
    private static readonly DependencyProperty LangProperty =
        DependencyProperty.Register("Lang",
        typeof(LangType),
        typeof(ctrGridRow),
        new FrameworkPropertyMetadata(ConfigService.SWlang,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(onLangChange)));

    /// <summary>
    /// ภาษาที่ใช้แสดงผล
    /// เมื่อถูกตั้งค่า จะเรียก UpdateLang() อัตโนมัติ
    /// </summary>
    public LangType Lang
    {
        get { return (LangType)GetValue(LangProperty); }
        set { SetValue(LangProperty, value); UpdateLang(); }
    }
    private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is ctrGridRow help_p)
        {
            help_p.Lang = (LangType)args.NewValue;
            help_p.UpdateLang();
        }
    }

    /// <summary>
    /// Called from both the Lang setter and onLangChange. It is the only place a language change
    /// reaches the row's labels.
    /// </summary>
    private  void UpdateLang()
    {

    }
    
    #endregion

    #region Fields
    
    /// <summary>หมายเลขแถว</summary>
    public int rowNum;
    
    /// <summary>ID ของ Group</summary>
    private int GroupID;
    
    /// <summary>ข้อมูล DSP Device</summary>
    private kStruct.tag_Device DeviceData;
    
    /// <summary>ข้อมูล Group</summary>
    private kStruct.tag_Group GroupData;
    
    #endregion

    #region Events
    
    /// <summary>
    /// Event Delegate สำหรับเรียกใช้งานเมื่อมีการแก้ไขข้อมูล
    /// </summary>
    /// <param name="sender">Object ที่ส่ง Event</param>
    /// <param name="id">ID ของอุปกรณ์หรือ Group</param>
    public delegate void ValueSend(object sender, int id);
    
    /// <summary>
    /// Event สำหรับเมื่อผู้ใช้ดับเบิลคลิกที่แถว เพื่อเปิดหน้าต่างแก้ไข
    /// </summary>
    public event ValueSend evnEdit;
    
    /// <summary>
    /// Event สำหรับเมื่อผู้ใช้คลิกปุ่ม sys MUTE สลับ Mute Mode
    /// </summary>
    public event ValueSend evnMute;
    
    /// <summary>
    /// Event สำหรับเมื่อผู้ใช้คลิกปุ่ม Edit สำหรับ Parameter Editing
    /// </summary>
    public event ValueSend evnEditParameter;
    
    #endregion
    /// <summary>
    /// Holds nine column widths: indices 0–6 map to the seven labels, index 7 to cmdMute and index
    /// 8 to cmdEdit (see SetColWidth).
    /// </summary>
    private int[] ColWidthData = new int[9];
    public int GroupRowID
    {
        // GroupID must be a valid index into ManageGroup.arrGroupDevice. This setter copies the
        // group and draws it through the parameterless UpdateGroup, but it does not change
        // TableType.
        set { GroupID = value; GroupData = ManageGroup.arrGroupDevice[GroupID]; UpdateGroup(); }

    }
    public object rowData
    {

        set
        {
            // value must not be null, because GetType is called on it. The match is on the exact
            // runtime type, so any type other than the three listed leaves TableType unchanged and
            // only redraws the current data.
            Type type = value.GetType();

            if (type.Equals(typeof(kStruct.tag_Device)))
            {
                // TableType is assigned before DeviceData. The draws this assignment triggers
                // therefore show the previous device, and the UpdateData at the end redraws with
                // the new one.
                TableType = TableType.Device;
                DeviceData = (kStruct.tag_Device)value;
            }
            else if (type.Equals(typeof(kStruct.tag_Group)))
            {
                // The final refresh draws the group through UpdateData. Group rows can also be
                // filled through GroupRowID, which reads ManageGroup.arrGroupDevice.
                TableType = TableType.Group;
                GroupData = (kStruct.tag_Group)value;
            }
            else if (type.Equals(typeof(tag_pcData)))
            {
                // Same order as the device case: the PC draws triggered by this assignment use the
                // old PCdata until the final UpdateData.
                TableType = TableType.PC;
                PCdata = (tag_pcData)value;

            }



            // The final draw with the newly stored data. rowNum must already be set, because every
            // data draw shows rowNum + 1.
            UpdateData();
        }
    }

    public int[] Colwidth
    {
        set
        {
            // The array needs at least nine entries, or SetColWidth throws
            // IndexOutOfRangeException.
            ColWidthData = value;
            SetColWidth();
        }
    }
    private string[] ColContentData = new string[9];
    public string[] ColContent
    {
        set
        {
            // The array needs at least nine entries. Index 7 becomes the cmdEdit text and index 8
            // the cmdMute text, while the widths use the opposite indices for these two buttons.
            ColContentData = value;
            SetColContent();
        }
    }

    /// <summary>
    /// Shared status brushes. The online pair gives a light green background with white text, and
    /// the offline pair gives orange-red with black text, for PC names and device status.
    /// </summary>
    Brush BrushOnline = new SolidColorBrush(Colors.LightGreen);
    Brush ForeOnline = new SolidColorBrush(Colors.White);
    Brush BrushOffline = new SolidColorBrush(Colors.OrangeRed);
    Brush ForeOffline = new SolidColorBrush(Colors.Black);
    Brush BrushMute = new SolidColorBrush(Colors.Red);
    Brush ForeMute = new SolidColorBrush(Colors.White);
    Brush BrushEdit = new SolidColorBrush(Colors.Yellow);
    Brush ForeEdit = new SolidColorBrush(Colors.Black);
    Brush BrushDefault = new SolidColorBrush(Colors.Gray);
    Brush ForeDefault = new SolidColorBrush(Colors.Black);
    /// <summary>
    /// Holds the PC record drawn by UpdatePC until rowData supplies a tag_pcData value.
    /// </summary>
    tag_pcData PCdata = new tag_pcData(1);
    public ctrGridRow()
    {
        InitializeComponent();
        // Bindings in the markup that have no explicit source resolve against this control's own
        // properties.
        DataContext = this;


    }
    public void Redraw()
    {
        // InvalidateVisual only requests a new render pass. UpdateData is what rewrites the label
        // content for the current TableType.
        InvalidateVisual();
        UpdateData();


    }
    private void SetColWidth()
    {
        labNo.Width = ColWidthData[0];
        labName.Width = ColWidthData[1];
        labIP.Width = ColWidthData[2];
        labMAC.Width = ColWidthData[3];
        labGroup.Width = ColWidthData[4];
        labModel.Width = ColWidthData[5];
        labStatus.Width = ColWidthData[6];
        // Button widths are applied only for Device and Group rows. Other row kinds keep the
        // widths their draw method set, often 0, so TableType must be set before Colwidth.
        // Example: ColWidthData[8] = 75 gives cmdEdit a width of 74.
        if ((TableType == TableType.Device) || (TableType == TableType.Group))
        {

            cmdEdit.Width = ColWidthData[8] - 1;
            // cmdMute takes index 7 minus 2. Example: 75 gives 73.
            cmdMute.Width = ColWidthData[7] - 2;

        }
    }
    private void SetColContent()
    {
        labNo.Content = ColContentData[0];
        labName.Content = ColContentData[1];
        labIP.Content = ColContentData[2];
        labMAC.Content = ColContentData[3];
        labGroup.Content = ColContentData[4];
        labModel.Content = ColContentData[5];
        labStatus.Content = ColContentData[6];
        cmdEdit.Content = ColContentData[7];
        cmdMute.Content = ColContentData[8];

    }
    private void UpdateData()
    {
        // SystemLog and any other unlisted value reach default and leave the row as it is. Group
        // rows draw from the GroupData copy, not from ManageGroup.arrGroupDevice.
        switch (TableType)
        {
            case TableType.Header:
                CreateDeviceHeader();
                break;
            case TableType.Device:
                UpdateDevice(DeviceData);
                break;
            case TableType.PC:
                UpdatePC(PCdata);
                break;
            case TableType.Group:
                UpdateGroup(GroupData);
                break;
            case TableType.Control:
                CreateControlHeader();
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// สร้าง Header row สำหรับ Group Table
    /// </summary>
    private void CreateGroupHeader()
    {
        // For LangType.SW the number header uses Thai text and the name header is blank; any other
        // language gets English headers.
        if (Lang == LangType.SW)
        {
            labNo.Content = "เลขที่";
            labName.Content = "";
        }
        else
        {
            labNo.Content = "NO.";
            labName.Content = "Device Name";
        }



    }

    /// <summary>
    /// สร้าง Header row สำหรับ Control/Log Tables
    /// </summary>
    private void CreateControlHeader()
    {
        labNo.Content = "NO.";
        labName.Content = "PC Name";
        // Hidden still reserves layout space, so the widths below are set to 0 as well. Only the
        // number and name columns then take up room. labType is hidden but keeps its width.
        labIP.Visibility = Visibility.Hidden;
        labMAC.Visibility = Visibility.Hidden;
        labGroup.Visibility = Visibility.Hidden;
        labType.Visibility = Visibility.Hidden;
        labModel.Visibility = Visibility.Hidden;
        labStatus.Visibility = Visibility.Hidden;
        cmdEdit.Visibility = Visibility.Hidden;
        cmdMute.Visibility = Visibility.Hidden;
        labIP.Width = 0;
        labMAC.Width = 0;
        labGroup.Width = 0;
        labModel.Width = 0;
        labStatus.Width = 0;
        cmdEdit.Width = 0;
        cmdMute.Width = 0;
        // FindResource throws when the key is missing, so "GridHeaderColor" and
        // "GridHeaderForeground" must exist in the resources this control can reach.
        labNo.Background = new SolidColorBrush((Color)FindResource("GridHeaderColor"));
        labNo.Foreground = new SolidColorBrush((Color)FindResource("GridHeaderForeground"));
        labNo.BorderBrush = Brushes.White;
        labNo.BorderThickness = new Thickness(1);
        labNo.FontSize = 10;
        labNo.FontWeight = FontWeights.UltraBold;
        labName.Background = new SolidColorBrush((Color)FindResource("GridHeaderColor"));
        labName.Foreground = new SolidColorBrush((Color)FindResource("GridHeaderForeground"));
        labName.BorderBrush = Brushes.White;
        labName.BorderThickness = new Thickness(1);
        labName.FontSize = 10;
        labName.FontWeight = FontWeights.UltraBold;
        labName.Width = 180;

    }

    /// <summary>
    /// สร้าง Header row สำหรับ Device Table
    /// </summary>
    private void CreateDeviceHeader()
    {
        Label LabFrom = new Label();
        LabFrom.Background = new SolidColorBrush(Colors.Gray);
        LabFrom.Foreground = Brushes.White;
        LabFrom.BorderBrush = Brushes.White;
        LabFrom.BorderThickness = new Thickness(1);
        LabFrom.FontSize = 10;
        LabFrom.FontWeight = FontWeights.UltraBold;
        // LabFrom only holds the header style, which is copied onto each of the seven label fields.
        foreach (Label lab in new Label[] { this.labNo, this.labName, this.labIP, this.labMAC, this.labGroup, this.labModel, this.labStatus })
        {
            lab.Background = LabFrom.Background;
            lab.Foreground = LabFrom.Foreground;
            lab.BorderBrush = LabFrom.BorderBrush;
            lab.BorderThickness = LabFrom.BorderThickness;
            lab.FontSize = LabFrom.FontSize;
            lab.FontWeight = LabFrom.FontWeight;
        }
        // Both header buttons take the header background and are disabled, so clicks on the header
        // row raise no edit or mute events.
        this.cmdEdit.Background=this.cmdMute.Background = LabFrom.Background;
        this.cmdEdit.IsEnabled = this.cmdMute.IsEnabled= false;
        this.labNo.Content = "NO.";
        this.labName.Content = "Device Name" ;
        this.labIP.Content = "IP";
        this.labMAC.Content = "MAC";
        this.labGroup.Content = "Group";
        // labType is not styled above, so it keeps its XAML look.
        this.labType.Content = "Group Type";   
        this. labModel.Content = "Model";
        this.labStatus.Content = "Status";
        this.cmdEdit.Content = "Edit";
        this.cmdMute.Content = "sys MUTE";
       // The number column is narrow; each other column gets its own width.
       this.labNo.Width = 40;
       // The fixed header widths sum to 40+200+100+120+120+120+100+100+75+75 = 1050 units. Data
       // rows need matching widths through Colwidth for their columns to line up.
       this.labName.Width= 200;
        this.labIP.Width= 100;
        this.labMAC .Width= 120;
        this.labGroup.Width=120;
        this.labType.Width = 120;
        this.labModel.Width = 100;
        this.labStatus.Width = 100;
        this.cmdEdit.Width= 75;
        this.cmdMute.Width = 75;

    }
    
    /// <summary>
    /// อัปเดตข้อมูลตาราง PC
    /// โดยจะแสดงชื่อ, IP Address, MAC Address และสถานะ การเชื่อมต่อ
    /// รวมถึงการตรวจสอบโหมด Edit ของ PC
    /// </summary>
    /// <param name="data">ข้อมูล PC ที่จะแสดง</param>
    private void UpdatePC(tag_pcData data)
    {
        string editMode;
        int editID = 0;
        string editIP = "";
        // A positive GroupID means the PC is editing a group. Otherwise an IOside other than 128
        // means no edit. Only IOside equal to 128 is shown as a device edit. Example: GroupID 3
        // gives "Group", ID 3 and an empty IP.
        if (data.CurrentEditData.ModData.GroupID > 0)
        {
            editMode = "Group";
            editID = data.CurrentEditData.ModData.GroupID;
        }
        else if ((int)data.CurrentEditData.ModData.IOside != 128) editMode = "NOT Edit";
        else
        {
            editMode = "DSP Device";
            editID = data.CurrentEditData.ModData.DeviceID;
            // DeviceID must be a valid index into DSPdata.arrDevice, or this lookup throws.
            editIP = DSPdata.arrDevice[data.CurrentEditData.ModData.DeviceID].devIPstring;
        }
        // The row number shown is one-based: rowNum 0 is displayed as "1".
        labNo.Content = (rowNum + 1).ToString();
        labName.ToolTip = "IP      : " + data.ipString + "\n" +
            "MAC : " + data.MACstring + "\n" +
            "EDIT TYPE  : "+editMode+"\n" +
            "EDIT ID      : " +editID+"\n" +
            "EDIT IP      : " +editIP ;

        

        if (data.pcMode != kStruct.PC_MODE.off)
        {
            labName.Background = BrushOnline;
            labName.Foreground = ForeOnline;
            // This PC is recognised only by an exact match on the IP string. Its row gets a
            // DodgerBlue background and "(MY PC)" instead of the alive count.
            if (data.ipString == ConnPC.MyPCdata.ipString)
            {
                labName.Content = data.Name + " (MY PC)";
                labName.Background = Brushes.DodgerBlue;
            }
            else
            {
                labName.Background = BrushOnline;
                labName.Content = data.Name + " (" + data.AliveCount.ToString() + ")";
            }



        }
        else
        {

            labName.Background = BrushOffline;
            labName.Foreground = ForeOffline;
            labName.Content = data.Name + " (OFFLINE)";

        }
        // A PC row shows only the number and name columns. All other cells are hidden and
        // zero-width, the same layout as CreateControlHeader.
        labIP.Visibility = Visibility.Hidden;
        labMAC.Visibility = Visibility.Hidden;
        labGroup.Visibility = Visibility.Hidden;
        labType.Visibility = Visibility.Hidden;
        labModel.Visibility = Visibility.Hidden;
        labStatus.Visibility = Visibility.Hidden;
        cmdEdit.Visibility = Visibility.Hidden;
        cmdMute.Visibility = Visibility.Hidden;
        labIP.Width = 0;
        labMAC.Width = 0;
        labGroup.Width = 0;
        labModel.Width = 0;
        labStatus.Width = 0;

        cmdEdit.Width = 0;
        cmdMute.Width = 0;


    }

    /// <summary>
    /// อัปเดตข้อมูลตาราง DSP Device
    /// โดยจะแสดงชื่ออุปกรณ์, IP Address, MAC Address, Group และสถานะ การเชื่อมต่อ
    /// รวมถึงการตรวจสอบ Clipping status และ Device mode
    /// </summary>
    /// <param name="data">ข้อมูล DSP Device ที่จะแสดง</param>
    private void UpdateDevice(kStruct.tag_Device data)
    {

        // The version is stored as a character array, so it is built into a string and trimmed
        // before being shown as "(V…)" after the device name.
        string tempVersion = kStruct.trimChartoString(new string(data.DeviceDetail.ver));
        labNo.Content = (rowNum + 1).ToString();
        labName.Content = data.devName + " (V" + tempVersion + ")";
        labIP.Content = data.devIPstring;
        labMAC.Content = data.devMACstring;
        labGroup.Content = data.devGroupName;
        labModel.Content = data.ModelData.ModelName;
        labType.Visibility = Visibility.Hidden;



        // cmdMute.Tag carries the mute state as a string: "mute_small" when sys_mute is OFF,
        // otherwise "un_mute_small".
        if (data.DSPstatus.sys_mute == kMUTE.OFF)
        {
            cmdMute.Tag = "mute_small";
        }
        else
        {
            cmdMute.Tag = "un_mute_small";
        }



        // A custom row color applies only when enable is 255; otherwise the number cell is white
        // with black text.
        if (data.devColor.enable == 255)
        {
            byte r = data.devColor.R;
            byte g = data.devColor.G;
            byte b = data.devColor.B;
            byte foreColor = 255;
            // The byte sum is promoted to int, so it ranges from 0 to 765 without overflow.
            // Example: (200,200,150) sums to 550, above 500, so the text is black; (255,0,0) sums
            // to 255, so the text is white.
            if ((r + g + b) > 500) foreColor = 0;
            labNo.Background = new SolidColorBrush(Color.FromRgb(r, g, b));
            labNo.Foreground = new SolidColorBrush(Color.FromRgb(foreColor, foreColor, foreColor));
        }
        else
        {
            labNo.Background = Brushes.White;
            labNo.Foreground = Brushes.Black;
        }
        // Only modes ordered below OFFLINE count as reachable. Everything else takes the OFF LINE
        // branch and returns early, so the mode checks further down only ever see reachable modes.
        if (data.dev_Mode < kStruct.DEV_MODE.OFFLINE)
        {

            bool s_clip = false;
            // Four clip entries are checked, and any one equal to DataStruct.kClip turns the
            // status into CLIP with the alive count.
            for (byte c = 0; c < 4; c++)
            {
                if (data.DSPstatus.clip[c] == DataStruct.kClip) s_clip = true;
            }

            if (s_clip)
            {
                labStatus.Background = new SolidColorBrush((Color)FindResource("buttonOffline"));
                labStatus.Foreground = ForeOffline;
                labStatus.Content = "CLIP (" + data.AliveCount.ToString() + ")";

            }
            else
            {
                labStatus.Background = new SolidColorBrush((Color)FindResource("buttonOnline"));
                labStatus.Foreground = new SolidColorBrush((Color)FindResource("buttonOnlineForeground"));
                labStatus.Content = "ONLINE (" + data.AliveCount.ToString() + ")";
            }

            // Parameter editing is enabled only for a device whose Parameter.GroupID is 0. A
            // device in a group gets a disabled Edit button.
            if (data.Parameter.GroupID == 0)
            {
                cmdEdit.Tag = "edit";
                cmdEdit.IsEnabled = true;
            }
            else
            {
                cmdEdit.Tag = "mute_small";
                cmdEdit.IsEnabled = false;
            }


        }
        else
        {
            labStatus.Background = BrushOffline;
            labStatus.Foreground = ForeOffline;
            labStatus.Content = "OFF LINE";
            cmdEdit.Tag = "mute_small";
            cmdEdit.IsEnabled = false;
            return;
        }

        // These checks run after the online block so they can override its status text and its
        // Edit enabling for special modes.
        if (data.dev_Mode == kStruct.DEV_MODE.BOOT)
        {
            labStatus.Background = new SolidColorBrush((Color)FindResource("CL5ButtonOrange"));
            labStatus.Foreground = ForeOffline;
            labStatus.Content = "BOOT MODE";
            cmdEdit.Tag = "mute_small";
            cmdEdit.IsEnabled = false;
        }
        else if (data.dev_Mode == kStruct.DEV_MODE.LOCK)
        {
            labStatus.Background = new SolidColorBrush((Color)FindResource("buttonOffline"));
            labStatus.Foreground = ForeOffline;
            labStatus.Content = "LOCK";
            cmdEdit.Tag = "mute_small";
            cmdEdit.IsEnabled = false;
        }
        else if (data.dev_Mode == kStruct.DEV_MODE.DEV_LOCK)
        {
            labStatus.Background = new SolidColorBrush((Color)FindResource("buttonOffline"));
            labStatus.Foreground = ForeOffline;
            labStatus.Content = "DEV LOCK";
            cmdEdit.Tag = "mute_small";
            cmdEdit.IsEnabled = false;
        }
        else if (data.dev_Mode == kStruct.DEV_MODE.NOT_REGIST)
        {
            labStatus.Background = new SolidColorBrush((Color)FindResource("ButtonUnBypass"));
            labStatus.Foreground = ForeOnline;
            labStatus.Content = "NOT_REGISTER";
            // For NOT_REGIST the Edit button is disabled only when VUrateRDY is not 24. Otherwise
            // it keeps the state set from Parameter.GroupID above.
            if (kStruct.VUrateRDY != 24)
            {
                cmdEdit.Tag = "mute_small";
                cmdEdit.IsEnabled = false;

            }
        }



    }
    /// <summary>
    /// อัปเดตข้อมูลตาราง Group (overload version)
    /// </summary>
    /// <param name="data">ข้อมูล Group ที่จะแสดง</param>
    private void UpdateGroup(kStruct.tag_Group data)
    {

        // Group rows reuse the device columns: labName shows the group ID, labIP the name, labMAC
        // the detail, labGroup the type and labModel the member count.
        labNo.Content = (rowNum + 1).ToString();
        labName.Content = data.ID.ToString();
        labIP.Content = data.Name;
        labMAC.Content = data.Detail;
        labGroup.Content = data.gType;
        // The model name and model ID are joined with "ID" and no spaces. Example: model name "A"
        // and ID 5 give "AID5".
        labType.Content = data.ModelData.ModelName +"ID"+ data.ModelData.ID.ToString();
        labModel.Content = data.MemberCount.ToString();
        // Edit is always enabled for groups; no mode check applies as it does for devices.
        cmdEdit.IsEnabled = true;
        if (data.Parameter.sys_mute == kMUTE.OFF)
        {
            cmdMute.Tag = "mute_small";
        }
        else
        {
            cmdMute.Tag = "un_mute_small";
        }






    }

    /// <summary>
    /// อัปเดตข้อมูล Group โดยใช้ GroupID
    /// </summary>
    private void UpdateGroup()
    {

        labNo.Content = (rowNum + 1).ToString();
        // Reads ManageGroup.arrGroupDevice at GroupID on each access instead of the GroupData
        // copy, so it shows the array's current entry. The type column shows ProductName rather
        // than the model name and ID.
        labName.Content = ManageGroup.arrGroupDevice[GroupID].ID.ToString();
        labIP.Content = ManageGroup.arrGroupDevice[GroupID].Name;
        labMAC.Content = ManageGroup.arrGroupDevice[GroupID].Detail;
        labGroup.Content = ManageGroup.arrGroupDevice[GroupID].gType;
        labType.Content = ManageGroup.arrGroupDevice[GroupID].ModelData.ProductName;
        labModel.Content = ManageGroup.arrGroupDevice[GroupID].MemberCount.ToString();
        cmdEdit.IsEnabled = true;
        if (ManageGroup.arrGroupDevice[GroupID].Parameter.sys_mute == kMUTE.OFF)
        {
            cmdMute.Tag = "mute_small";
        }
        else
        {
            cmdMute.Tag = "un_mute_small";
        }

        


    }
    /// <summary>
    /// ส่ง Event สำหรับเปิดหน้าต่างแก้ไข
    /// </summary>
    private void SendEditObject()
    {
        // Group rows send the GroupID field, which only GroupRowID sets; a group given through
        // rowData keeps whatever GroupID was there before. PC and header rows raise nothing.
        if (TableType == TableType.Group)
        {
            // The null check skips the call when no handler is subscribed; invoking a null event
            // would throw.
            if (evnEdit != null)
                evnEdit(this, this.GroupID);
        }
        else if (TableType == TableType.Device)
        {
            // Double-clicking a locked device raises no edit event. Other modes, including
            // offline, still send the device ID.
            if (DeviceData.dev_Mode == kStruct.DEV_MODE.LOCK)
            {

                return;
            }
            if (evnEdit != null)
                evnEdit(this, DeviceData.devID);
        }
        

    }  

    /// <summary>
    /// รับการคลิกปุ่ม Edit และส่ง Event ไปยัง Parent
    /// </summary>
    private void cmdEdit_Click(object sender, RoutedEventArgs e)
    {
        // This handler checks no device mode. It relies on UpdateDevice having disabled cmdEdit
        // for offline, boot, lock and grouped devices.
        if (TableType == TableType.Group)
        {
            if (evnEditParameter != null)
                evnEditParameter(this, this.GroupID);
        }
        else if (TableType == TableType.Device)
        {
            if (evnEditParameter != null)
                evnEditParameter(this, DeviceData.devID);
        }
    }

    /// <summary>
    /// รับการคลิกปุ่ม sys MUTE และส่ง Event ไปยัง Parent
    /// </summary>
    private void cmdMute_Click(object sender, RoutedEventArgs e)
    {
        if (TableType == TableType.Group)
        {
            // Group mute sends GroupData.ID, whereas the edit events send the GroupID field, so
            // the two ID sources must agree for a group row.
            if (evnMute != null)
                evnMute(this, GroupData.ID);
        }
        else if (TableType == TableType.Device)
        {
            // Locked devices raise no mute event, although the mute button stays enabled.
            if (DeviceData.dev_Mode == kStruct.DEV_MODE.LOCK)
            {

                return;
            }
            if (evnMute != null)
                evnMute(this, DeviceData.devID);
        }
        
    }

    /// <summary>
    /// รับ MouseDoubleClick event จาก Label Name
    /// </summary>
    private void labName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Every data cell's double-click goes through SendEditObject, so the same type and lock
        // rules apply whichever cell is clicked.
        SendEditObject();
    }

    /// <summary>
    /// รับ MouseDoubleClick event จาก Label IP
    /// </summary>
    private void labIP_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        SendEditObject();
    }

    /// <summary>
    /// รับ MouseDoubleClick event จาก Label MAC
    /// </summary>
    private void labMAC_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        SendEditObject();

    }

    /// <summary>
    /// รับ MouseDoubleClick event จาก Label Model และ Label Type
    /// </summary>
    private void labModel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        SendEditObject();

    }

    /// <summary>
    /// รับ MouseDoubleClick event จาก Label Status
    /// </summary>
    private void labStatus_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-clicking the status cell also raises evnEdit. For a locked device SendEditObject
        // returns without raising it.
        SendEditObject();

    }
}
