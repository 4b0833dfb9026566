/*
 * Shows one table at a time, of devices, groups or PC entries, in a WPF user control: a header row
 * in stkHeader and data rows in stkRow. UpdateHeader fills ColHeader labels and the ColWidth array
 * for the current CurrentTableType. The UpdateTable overloads then build ctrGridRow rows that
 * share that width array, and the UpdateRowData overloads refresh those same rows. UpdateRowData()
 * instead builds plain label-and-button rows through DeviceRowData and GroupRowData. Clicks from
 * either kind of row are forwarded as int-carrying events (evnCmdEdit, evnCmdEditParameter,
 * evnCmdMute), and changing a dependency property redraws the header.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrGrid.xaml
    /// </summary>
    public partial class ctrGrid : UserControl
    {
        public int devCount = 0;
        public int groupCount = 0;
        /// <summary>
        /// Encodes which row's Edit button is highlighted. A value from 1001 to 1999 marks device
        /// row EditStatus-1000, and a value above 2000 marks group row EditStatus-2000. For
        /// example, 1003 highlights device row index 3, which is displayed as "4". The values 1000
        /// and 2000 highlight nothing.
        /// </summary>
        public int EditStatus = 0;
        /// <summary>
        /// Ten header labels, recreated by LoadDeviceTableHeader or LoadGroupTableHeader. The
        /// device table shows the first nine and the group table shows all ten.
        /// </summary>
        private readonly Label[] ColHeader = new Label[10];
        /// <summary>
        /// Per-column pixel widths. This one array instance is handed to every ctrGridRow, and
        /// DeviceRowData and GroupRowData read its first nine entries for their cells.
        /// </summary>
        private readonly int[] ColWidth= new int[10];
        public kStruct.tag_Device[]                         DeviceData  = new kStruct.tag_Device[0];                   
        public kStruct.tag_Group[]                          GroupData = new kStruct.tag_Group[0];                     
        public ConnPC.tag_pcData[]                          PCdata = new ConnPC.tag_pcData[0];

        /// <summary>
        /// Grows when a larger RowCount arrives but never shrinks, so slots past the current
        /// RowCount can still hold rows from an earlier, longer table.
        /// </summary>
        private ctrGridRow[] rowStack = new ctrGridRow[0];

        /// <summary>
        /// These brush pairs are single instances shared by every row that DeviceRowData and
        /// GroupRowData build, giving the online, offline, mute, edit-highlight and default looks.
        /// </summary>
        private Brush BrushOnline = new SolidColorBrush(Colors.LightGreen);
        private Brush ForeOnline = new SolidColorBrush(Colors.White);
        private Brush BrushOffline = new SolidColorBrush(Colors.OrangeRed);
        private Brush ForeOffline = new SolidColorBrush(Colors.Black);
        private Brush BrushMute = new SolidColorBrush(Colors.Red);
        private Brush ForeMute = new SolidColorBrush(Colors.White);
        private Brush BrushEdit = new SolidColorBrush(Colors.Yellow);
        private Brush ForeEdit = new SolidColorBrush(Colors.Black);
        private Brush BrushDefault = new SolidColorBrush(Colors.Gray);
        private Brush ForeDefault = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Raised with a row index or an id. What the id means depends on the table type and on
        /// which cell raised it; see the click handlers below.
        /// </summary>
        public event ValueLink evnCmdEdit;
        public event ValueLink evnCmdMute;
        public event ValueLink evnCmdEditParameter;

        public ctrGrid()
        {
            // Must come before UpdateHeader, because UpdateHeader resolves the "GridHeaderColor"
            // and "GridHeaderForeground" resources and fills stkHeader, both of which come from
            // the loaded XAML. The default table type, DeviceTable, makes this first call create
            // all ten header labels.
            InitializeComponent();
            UpdateHeader();
            this.DataContext = this;
            
        }

        public void Redraw() {

            // Requests a new render pass and then rebuilds the header for the current table type.
            // The data rows in stkRow are left as they are.
            this.InvalidateVisual();
            UpdateHeader();

        }


        /// <summary>
        /// Defaults to DeviceTable. Because of AffectsRender, a change also invalidates rendering,
        /// and the callback additionally rebuilds the header.
        /// </summary>
        private static DependencyProperty TableProperty = DependencyProperty.Register("CurrentTableType", typeof(kStruct.TableType), typeof(ctrGrid),
            new FrameworkPropertyMetadata(kStruct.TableType.DeviceTable,
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(TableTypeChange)));

        [System.ComponentModel.Category("TableProperty")]
        public kStruct.TableType CurrentTableType
        {
            get { return (kStruct.TableType)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }

        private static void TableTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            
            ctrGrid ctrTable = obj as ctrGrid;
            if (ctrTable != null)
            {
               
                // Writes back the value that was just set, so the property is unchanged and no
                // further change notification follows. The real work is the Redraw call.
                ctrTable.CurrentTableType = (kStruct.TableType)args.NewValue;

                ctrTable.Redraw();
            }
        }

        //-------------- Row Num -------------

        private static DependencyProperty RowNumberProperty = DependencyProperty.Register("RowNumber", typeof(int), typeof(ctrGrid),
            new FrameworkPropertyMetadata(1,
            FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(UpdateRow)));

        [System.ComponentModel.Category("TableProperty")]
        public int RowNumber
        {
            get { return (int)GetValue(RowNumberProperty); }
            set { SetValue(RowNumberProperty, value); }
        }

        public static void UpdateRow(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrGrid ctrTable = obj as ctrGrid;
            if (ctrTable != null)
            {

                // Writing back the new value changes nothing. The Redraw call rebuilds the header,
                // while the rows themselves depend on what the UpdateTable overloads place in
                // stkRow.
                ctrTable.RowNumber = (int)args.NewValue;

                ctrTable.Redraw();
            }
        }

        //----------------------------------

        private static DependencyProperty TableBorderThicknessProperty = DependencyProperty.Register("TableBorderThickness", typeof(int), typeof(ctrGrid),
            new FrameworkPropertyMetadata(1,
            FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(UpdateThickness)));

        [System.ComponentModel.Category("TableProperty")]
        public int TableBorderThickness {
            get { return (int)GetValue(TableBorderThicknessProperty); }
            set { SetValue(TableBorderThicknessProperty, value); }
        }


        public static void UpdateThickness(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrGrid ctrTable = obj as ctrGrid;
            if (ctrTable != null )
            {

                // A new thickness reaches the header labels only because Redraw recreates them
                // through the Load...Header methods. Existing rows keep the thickness they were
                // built with.
                ctrTable.TableBorderThickness = (int)args.NewValue;

                ctrTable.Redraw();
            }

        }

        //--------------- Language ------------------

        private static readonly DependencyProperty LangProperty =
            DependencyProperty.Register("Lang", typeof(LangType), typeof(ctrGrid),
            new FrameworkPropertyMetadata(ConfigService.SWlang,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(onLangChange)));

        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }

        /// <summary>
        /// A language change only rebuilds the header. Only the group table header has Thai labels;
        /// the device headers are fixed English text.
        /// </summary>
        private static void onLangChange(DependencyObject obj,DependencyPropertyChangedEventArgs args)
        {
            ctrGrid ctrLang = obj as ctrGrid;
            if (ctrLang != null)
            {
                ctrLang.Lang = (LangType)args.NewValue;
                ctrLang.UpdateHeader();
            }
        }
        
        

        private void UpdateLang()
        {
        }

        //-------------- End Dependency Property -------------


        public void UpdateTable(int RowCount, kStruct.tag_Device[] Data) {


            // RowCount must not exceed Data.Length, because each index below RowCount is read from
            // DeviceData.
            RowNumber = RowCount;
            DeviceData = Data;

            
            // The array is replaced only when it is too short. A shorter table reuses the existing
            // array and overwrites only its first RowCount slots.
            if (rowStack.Length < RowCount) {
                rowStack = new ctrGridRow[RowCount];
            }

            // Removes every previous row from the panel before the new rows are added, so the
            // panel holds exactly RowCount rows afterwards.
            stkRow.Children.Clear();


            for (int c = 0; c < RowCount; c++)
            {

                rowStack[c] = new ctrGridRow();
                rowStack[c].rowNum = c;
                rowStack[c].evnEdit += new ctrGridRow.ValueSend(CreateEditDeviceEVN);
                rowStack[c].evnEditParameter += new ctrGridRow.ValueSend(CreateEditDeviceParameterEVN);
                rowStack[c].evnMute += new ctrGridRow.ValueSend(CreateMuteEVN);
                // Passes the shared width array by reference, so each row sees the widths most
                // recently written by UpdateHeader.
                rowStack[c].Colwidth = ColWidth;
                rowStack[c].rowData = DeviceData[c];

                stkRow.Children.Add(rowStack[c]);
            }

            
            

        }

        public void UpdateTable(int RowCount, kStruct.tag_Group[] Data)
        {
            
            RowNumber = RowCount;
            GroupData = Data;


            if (rowStack.Length < RowCount)
            {
                rowStack = new ctrGridRow[RowCount];
            }

            stkRow.Children.Clear();

            int Count = 0;

            for (int c = 0; c < RowCount; c++)
            {
                // Index 0 is never shown, and only groups whose status is GROUP_PAIR get a row.
                // For statuses [x, PAIR, other, PAIR], rows are built for c=1 (rowNum 0,
                // GroupRowID 1) and c=3 (rowNum 1, GroupRowID 3), and slot 2 keeps its earlier
                // content.
                if (c> 0)
                {
                    if (GroupData[c].Status == kStruct.GROUP_STATUS.GROUP_PAIR)
                    {
                        rowStack[c] = new ctrGridRow();
                        // rowNum counts only the displayed rows, while GroupRowID keeps the
                        // group's index in GroupData. Both are needed to map a visible row back to
                        // its group.
                        rowStack[c].rowNum = Count;
                        rowStack[c].evnEdit += new ctrGridRow.ValueSend(CreateEditDeviceEVN);
                        rowStack[c].evnEditParameter += new ctrGridRow.ValueSend(CreateEditDeviceParameterEVN);
                        rowStack[c].evnMute += new ctrGridRow.ValueSend(CreateMuteEVN);
                        rowStack[c].TableType = kStruct.TableType.GroupTable;
                        rowStack[c].GroupRowID = c;
                        rowStack[c].Colwidth = ColWidth;

                        stkRow.Children.Add(rowStack[c]);
                        Count++;
                    }
                }
            }


        }
         

        public void UpdateTable(int RowCount,ConnPC.tag_pcData[] data) {

            
            RowNumber = RowCount;
            PCdata = data;
            
           
            if (rowStack.Length < RowCount) {
                rowStack = new ctrGridRow[RowCount];
            }

            stkRow.Children.Clear();
            
            for (int c = 0; c < RowCount; c++)
            {

                // PC rows are created without any event subscriptions and without a TableType, so
                // clicks in them raise none of this control's events.
                rowStack[c] = new ctrGridRow();
                rowStack[c].rowNum = c;
                rowStack[c].rowData = data[c];
                rowStack[c].Colwidth = ColWidth;

                stkRow.Children.Add(rowStack[c]);
            }

        }

        public void UpdateRowData(kStruct.tag_Device[] data)
        {
            // Visits every slot of rowStack, not just RowNumber of them. Every slot must therefore
            // hold a row, and data must be at least rowStack.Length long.
            for (int c = 0; c < rowStack.Length; c++) {
                    rowStack[c].rowData = data[c];
                }

           

        }

        public void UpdateRowData(kStruct.tag_Group[] data)
        {
            for (int c = 0; c < rowStack.Length; c++)
            {
                // Skips empty slots, which the group UpdateTable leaves for index 0 and for
                // non-paired groups. data is indexed by the group's original position, matching
                // the GroupRowID assigned earlier.
                if (rowStack[c] != null)
                {
                    rowStack[c].rowData = data[c];
                }
            }



        }

        public void UpdateRowData(ConnPC.tag_pcData[] data)
        {
            for (int c = 0; c < rowStack.Length; c++)
            {
                rowStack[c].rowData = data[c];
            }



        }


        public void UpdateRowData()
        {

            for (int r = 0; r < RowNumber; r++)
            {

                switch (CurrentTableType)
                {
                    case kStruct.TableType.DeviceTable:

                        break;

                    case kStruct.TableType.GroupTable:
                        break;

                    case kStruct.TableType.SettingTable:
                        break;
                }

            }
            

            // Builds the rows as plain StackPanels through DeviceRowData or GroupRowData,
            // replacing whatever was in stkRow. DeviceData or GroupData must have at least
            // RowNumber entries.
            StackPanel[] stkRows = new StackPanel[RowNumber];
            stkRow.Children.Clear();

            for (int c = 0; c < RowNumber; c++)
            {
                stkRows[c] = new StackPanel();

                if (CurrentTableType == kStruct.TableType.DeviceTable)
                {
                    stkRows[c] = DeviceRowData(c, DeviceData[c]);
                    stkRows[c].Orientation = Orientation.Horizontal;
                    stkRow.Children.Add(stkRows[c]);
                }
                else if (CurrentTableType == kStruct.TableType.GroupTable)
                {
                    // Skips index 0 just as the group UpdateTable does. Unlike that overload, it
                    // shows every later group regardless of its status.
                    if (c > 0) {

                        stkRows[c] = GroupRowData(c, GroupData[c]);
                        stkRows[c].Orientation = Orientation.Horizontal;
                        stkRow.Children.Add(stkRows[c]);
                    }
                    
                }
            }

            

        }

        

        public void UpdateHeader()
        {
            // Each branch leaves ColWidth and the header row consistent with one table type. The
            // SettingTable branch and the final else branch reuse labels made by an earlier
            // Load...Header call, which the constructor guarantees has happened.
            if (CurrentTableType == kStruct.TableType.DeviceTable)
            {
                LoadDeviceTableHeader();
                // The device table defines only nine columns, so the tenth label is created but
                // not shown.
                ShowHeaderLabels(9);
            }
            else if (CurrentTableType == kStruct.TableType.GroupTable)
            {
                LoadGroupTableHeader();
                ShowHeaderLabels(ColHeader.Length);
            }
            else if (CurrentTableType == kStruct.TableType.SettingTable)
            {
                ColWidth[0] = 40;
                ColWidth[1] = 180;

                // Only labels 0 and 1 are recoloured here, yet stkHeader receives a SettingHeader
                // row instead of these labels.
                ColHeader[0].Background = new SolidColorBrush((Color)FindResource("GridHeaderColor"));
                ColHeader[0].Foreground = new SolidColorBrush((Color)FindResource("GridHeaderForeground"));

                ColHeader[1].Background = new SolidColorBrush((Color)FindResource("GridHeaderColor"));
                ColHeader[1].Foreground = new SolidColorBrush((Color)FindResource("GridHeaderForeground"));

                ColWidth[2] = 0;
                ColWidth[3] = 0;
                ColWidth[4] = 0;
                ColWidth[5] = 0;
                ColWidth[6] = 0;
                ColWidth[7] = 1;
                ColWidth[8] = 2;

                // For the settings table, the header is drawn by a ctrGridRow in SettingHeader
                // mode rather than by labels. The widths written above reach it only through rows
                // that share ColWidth.
                ctrGridRow temp = new ctrGridRow();
                temp.TableType = kStruct.TableType.SettingHeader;

                stkHeader.Children.Clear();
                stkHeader.Children.Add(temp);
                
            }
            else {
                ShowHeaderLabels(ColHeader.Length);
            }

            
        }

        /// <summary>
        /// Puts the first count label headers in the header row, in place of what it held.
        /// </summary>
        private void ShowHeaderLabels(int count)
        {
            // Clearing first matters because the same Label objects may already be children of
            // stkHeader, and WPF refuses to add an element that already has a parent.
            stkHeader.Children.Clear();
            for (int c = 0; c < count; c++)
            {
                // count must be at most ColHeader.Length, and every label up to count must already
                // exist.
                stkHeader.Children.Add(ColHeader[c]);
            }
        }

        private void LoadDeviceTableHeader() {

            

            // ColWidth[9] is not set here, so it keeps 0 or a width from an earlier group header.
            // The tenth label is not shown in the device table.
            ColWidth[0] = 40;
            ColWidth[1] = 200;
            ColWidth[2] = 100;
            ColWidth[3] = 120;
            ColWidth[4] = 120;
            ColWidth[5] = 100;
            ColWidth[6] = 100;
            ColWidth[7] = 75;
            ColWidth[8] = 75;

            for (int c = 0; c < ColHeader.Length; c++)
            {

                // New labels are created on every call, which discards the old ones and picks up
                // the current TableBorderThickness and resource colours.
                ColHeader[c] = new Label();
                ColHeader[c].Background = new SolidColorBrush((Color)FindResource("GridHeaderColor"));
                ColHeader[c].Foreground = new SolidColorBrush((Color)FindResource("GridHeaderForeground"));
                ColHeader[c].BorderBrush = Brushes.White;
                ColHeader[c].BorderThickness = new Thickness(TableBorderThickness);
                ColHeader[c].FontSize = 10;
                ColHeader[c].FontWeight = FontWeights.UltraBold;
                // Each label takes its width from the column width set above, so the header
                // columns line up with row cells that read the same ColWidth entries.
                ColHeader[c].Width = ColWidth[c];
            }

            ColHeader[0].Content = "NO.";
            ColHeader[1].Content = "Device Name";
            ColHeader[2].Content = "IP";
            ColHeader[3].Content = "MAC";
            ColHeader[4].Content = "Group";
            ColHeader[5].Content = "Model";
            ColHeader[6].Content = "Status";
            ColHeader[7].Content = "Edit";
            ColHeader[8].Content = "Mute";


        }

        private void LoadGroupTableHeader()
        {



            ColWidth[0] = 40;
            ColWidth[1] = 100;
            ColWidth[2] = 140;
            ColWidth[3] = 175;
            ColWidth[4] = 175;
            ColWidth[5] = 100;
            ColWidth[6] = 100;
            ColWidth[7] = 100;
            ColWidth[8] = 80;
            ColWidth[9] = 100;

            for (int c = 0; c < ColHeader.Length; c++)
            {

                ColHeader[c] = new Label();
                ColHeader[c].Background = new SolidColorBrush((Color)FindResource("GridHeaderColor"));
                ColHeader[c].Foreground = new SolidColorBrush((Color)FindResource("GridHeaderForeground"));
                ColHeader[c].BorderBrush = Brushes.White;
                ColHeader[c].BorderThickness = new Thickness(TableBorderThickness);
                ColHeader[c].FontSize = 10;
                ColHeader[c].FontWeight = FontWeights.UltraBold;
                ColHeader[c].Width = ColWidth[c];
            }


            // Only the group header depends on Lang. Any value other than Thai falls back to the
            // English captions.
            if (Lang == LangType.Thai)
            {
                ColHeader[0].Content = "";
                ColHeader[1].Content = "เลขที่กลุ่ม";
                ColHeader[2].Content = "ชื่อกลุ่ม";
                ColHeader[3].Content = "รายละเอียด";
                ColHeader[4].Content = "ประเภท";
                ColHeader[5].Content = "ชื่อรุ่น ";
                ColHeader[6].Content = "จำนวนอุปกรณ์";
                ColHeader[7].Content = "สถานะ";
                ColHeader[8].Content = "แก้ไข";
                ColHeader[9].Content = "ปิดเสียง กลุ่ม";
            }
            else {
                ColHeader[0].Content = "";
                ColHeader[1].Content = "Group ID";
                ColHeader[2].Content = "Group Name";
                ColHeader[3].Content = "Group Detail";
                ColHeader[4].Content = "Group Type";
                ColHeader[5].Content = "Group Model";
                ColHeader[6].Content = "Member Count";
                ColHeader[7].Content = "Status";
                ColHeader[8].Content = "Edit";
                ColHeader[9].Content = "Mute Group";
            }

        }

        /// <summary>
        /// Builds one device row as nine cells in the column order of the device header, using
        /// ColWidth[0] to ColWidth[8]. The Uid on the clickable cells carries the 0-based row
        /// index, which the click handlers parse back.
        /// </summary>
        private StackPanel DeviceRowData(int row, kStruct.tag_Device Data)
        {
            Thickness th = new Thickness(TableBorderThickness);
            Brush brushBorder = new SolidColorBrush(Color.FromArgb(255, 200, 200,200));
            Brush brushBackground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));


            StackPanel stkRow = new StackPanel(); 

            Label cellNum = new Label();
            Label cellName = new Label();
            Label cellIP = new Label();
            Label cellMAC = new Label();
            Label cellGroup = new Label();
            Label cellModel = new Label();
            Label cellAlive = new Label();
            Button cellEdit = new Button();
            Button cellMute = new Button();

            // The displayed number is 1-based, while the Uid values below stay 0-based. Row 0
            // shows "1".
            int GridNum = row + 1;
            cellNum.Content = GridNum.ToString();
            
            // The version text is built from the device's character array and trimmed by
            // kStruct.trimChartoString, then appended to the name, as in "Name (V<ver>)".
            string iVer = kStruct.trimChartoString(new string(Data.DeviceDetail.ver));
            cellName.Content = Data.devName + " (V" + iVer +")";
            cellIP.Content = Data.devIPstring;
            cellMAC.Content = Data.devMACstring;
            cellGroup.Content = Data.devGroupName;
            cellModel.Content = Data.ModelData.ModelName;

            //----------------
            cellEdit.Content = "EDIT";
            cellMute.Content = "MUTE";
            //----------------

            cellGroup.Name = "Combo" + row.ToString(); 
            cellEdit.Name = "cmdEdit"+ row.ToString();
            cellMute.Name = "cmdMute" + row.ToString();

            // Group, model and status cells get no Uid and no click handler, so they never raise
            // events.
            cellNum.Uid = row.ToString();
            cellName.Uid = row.ToString();
            cellIP.Uid = row.ToString();
            cellMAC.Uid = row.ToString();
            cellEdit.Uid = row.ToString();
            cellMute.Uid = row.ToString();



            //---------- Tagtype
            cellNum.Tag = "Device";
            cellName.Tag = "Device";
            cellIP.Tag = "Device";
            cellMAC.Tag = "Device";
            cellEdit.Tag = "Device";
            cellMute.Tag = "Device";
            //--------------------

            //--- Action --------
            cellNum.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditParameter_Click);
            // A MouseDoubleClick event can use a handler that takes RoutedEventArgs, because
            // MouseButtonEventArgs derives from it. Double-clicking these cells therefore goes
            // through EditParameter_Click.
            cellName.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditParameter_Click);
            cellIP.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditParameter_Click);
            cellMAC.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditParameter_Click);

            cellEdit.Click += new System.Windows.RoutedEventHandler(EditDevice_Click);
            cellMute.Click += new System.Windows.RoutedEventHandler(MuteDevice_Click);
            //----------------


            cellNum.HorizontalContentAlignment = HorizontalAlignment.Center;
            cellNum.Width = ColWidth[0];
            cellName.Width = ColWidth[1];
            cellIP.Width = ColWidth[2];
            cellMAC.Width = ColWidth[3];
            cellGroup.Width = ColWidth[4];
            cellModel.Width = ColWidth[5];
            cellAlive.Width = ColWidth[6];
            cellEdit.Width = ColWidth[7];
            cellMute.Width = ColWidth[8];

            cellNum.BorderThickness = th;
            cellName.BorderThickness = th;
            cellIP.BorderThickness = th;
            cellMAC.BorderThickness = th;
            cellGroup.BorderThickness = th;
            cellModel.BorderThickness = th;
            cellAlive.BorderThickness = th;
            cellEdit.BorderThickness = th;
            cellMute.BorderThickness = th;

            cellNum.BorderBrush = brushBorder;
            cellName.BorderBrush = brushBorder;
            cellIP.BorderBrush = brushBorder;
            cellMAC.BorderBrush = brushBorder;
            cellGroup.BorderBrush = brushBorder;
            cellModel.BorderBrush = brushBorder;
            cellAlive.BorderBrush = brushBorder;
            cellEdit.BorderBrush = brushBorder;
            cellMute.BorderBrush = brushBorder;

            cellNum.Background = brushBackground;
            cellName.Background = brushBackground;
            cellIP.Background = brushBackground;
            cellMAC.Background = brushBackground;
            cellGroup.Background = brushBackground;
            cellModel.Background = brushBackground;

            // A dev_Mode below 1 counts as online. For example, dev_Mode 0 with AliveCount 5 shows
            // "ONLINE (5)" on green with Edit enabled, and any other mode shows "OFF LINE" with
            // Edit disabled.
            if ((int)Data.dev_Mode < 1)
            {
                cellAlive.Background = BrushOnline;
                cellAlive.Foreground = ForeOnline;
                cellAlive.Content = ("ONLINE ("+ Data.AliveCount.ToString()+")");
                cellEdit.IsEnabled = true;
            }
            else {
                cellAlive.Background = BrushOffline;
                cellAlive.Foreground = ForeOffline;
                cellAlive.Content = "OFF LINE";
                cellEdit.IsEnabled = false;
            }
            
            // Highlights this row's Edit button only when EditStatus is between 1001 and 1999 and
            // EditStatus-1000 equals the 0-based row index.
            if (EditStatus > 1000 && EditStatus < 2000)
            {
                int eStat = EditStatus - 1000;
                if (row == eStat)
                {
                    cellEdit.Background = BrushEdit;
                    cellEdit.Foreground = ForeEdit;
                }
                else {
                    cellEdit.Background = BrushDefault;
                    cellEdit.Foreground = ForeDefault;
                }
            }
            else {

                cellEdit.Background = BrushDefault;
                cellEdit.Foreground = ForeDefault;
            }

            // The mute button gets BrushMute and ForeMute when sys_mute equals MUTE_OFF, and the
            // default colours for any other value.
            if (Data.DSPstatus.sys_mute == kMUTE.MUTE_OFF)
            {
                cellMute.Background = BrushMute;
                cellMute.Foreground = ForeMute;
            }
            else {
                cellMute.Background = BrushDefault;
                cellMute.Foreground = ForeDefault;
            }

            

            // The order in which cells are added is the column order, and it must match the device
            // header labels.
            stkRow.Children.Add(cellNum);
            stkRow.Children.Add(cellName);
            stkRow.Children.Add(cellIP);
            stkRow.Children.Add(cellMAC);
            stkRow.Children.Add(cellGroup);
            stkRow.Children.Add(cellModel);
            stkRow.Children.Add(cellAlive);
            stkRow.Children.Add(cellEdit);
            stkRow.Children.Add(cellMute);


            return stkRow;

        }

        /// <summary>
        /// Builds one group row as nine cells that use ColWidth[0] to ColWidth[8], although the
        /// group header shows ten labels. The status cell always reads "ONLINE".
        /// </summary>
        private StackPanel GroupRowData(int row, kStruct.tag_Group Data)
        {
            Thickness th = new Thickness(TableBorderThickness);
            Brush brushBorder = new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
            Brush brushBackground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));


            StackPanel stkRow = new StackPanel();

            Label cellNum = new Label();
            Label cellID = new Label();
            Label cellName = new Label();
            Label cellDetail = new Label();
            Label cellModel = new Label();
            Label cellMember = new Label();
            Label cellAlive = new Label();
            Button cellEdit = new Button();
            Button cellMute = new Button();

            int GridNum = row + 1;
            cellNum.Content = GridNum.ToString();
            cellID.Content = Data.ID.ToString();
            cellName.Content = Data.Name;
            cellDetail.Content = Data.Detail;
            cellModel.Content = Data.ModelData.ModelName;
            cellMember.Content = Data.MemberCount;

            //----------------
            cellAlive.Content = "ONLINE";
            cellEdit.Content = "EDIT";
            cellMute.Content = "MUTE";
            //----------------

            cellAlive.Name = "cmdOnline" + row.ToString();
            cellEdit.Name = "cmdEdit" + row.ToString();
            cellMute.Name = "cmdMute" + row.ToString();

            // The text cells carry the 0-based row index as their Uid, but the Edit and Mute
            // buttons carry the group's ID. The events they raise therefore carry different kinds
            // of number.
            cellNum.Uid = row.ToString();
            cellID.Uid = row.ToString();
            cellName.Uid = row.ToString();
            cellDetail.Uid = row.ToString();
            cellEdit.Uid = Data.ID.ToString();
            cellMute.Uid = Data.ID.ToString();

            //---------- Tagtype
            cellEdit.Tag = "Group";
            cellMute.Tag = "Group";
            //--------------------

            
            //--- Action --------
            cellNum.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditDevice_Click);
            // In group rows the wiring is crossed compared with device rows. Double-clicking a
            // text cell raises evnCmdEdit with the row index, and the Edit button raises
            // evnCmdEditParameter with the group ID.
            cellID.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditDevice_Click);
            cellName.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditDevice_Click);
            cellDetail.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(EditDevice_Click);

            cellEdit.Click += new System.Windows.RoutedEventHandler(EditParameter_Click);
            cellMute.Click += new System.Windows.RoutedEventHandler(MuteDevice_Click);
            //----------------

            cellNum.HorizontalContentAlignment = HorizontalAlignment.Center;
            cellNum.Width = ColWidth[0];
            cellID.Width = ColWidth[1];
            cellName.Width = ColWidth[2];
            cellDetail.Width = ColWidth[3];
            cellModel.Width = ColWidth[4];
            cellMember.Width = ColWidth[5];
            cellAlive.Width = ColWidth[6];
            cellEdit.Width = ColWidth[7];
            cellMute.Width = ColWidth[8];

            cellNum.BorderThickness = th;
            cellID.BorderThickness = th;
            cellName.BorderThickness = th;
            cellDetail.BorderThickness = th;
            cellModel.BorderThickness = th;
            cellMember.BorderThickness = th;
            cellAlive.BorderThickness = th;
            cellEdit.BorderThickness = th;
            cellMute.BorderThickness = th;

            cellNum.BorderBrush = brushBorder;
            cellID.BorderBrush = brushBorder;
            cellName.BorderBrush = brushBorder;
            cellDetail.BorderBrush = brushBorder;
            cellModel.BorderBrush = brushBorder;
            cellMember.BorderBrush = brushBorder;
            cellAlive.BorderBrush = brushBorder;
            cellEdit.BorderBrush = brushBorder;
            cellMute.BorderBrush = brushBorder;

            cellNum.Background = brushBackground;
            cellID.Background = brushBackground;
            cellName.Background = brushBackground;
            cellDetail.Background = brushBackground;
            cellModel.Background = brushBackground;
            cellMember.Background = brushBackground;
            cellAlive.Background = brushBackground;

            // Highlights the Edit button when EditStatus is above 2000 and EditStatus-2000 equals
            // this row's index. For example, 2002 marks row index 2.
            if (EditStatus > 2000)
            {
                int eStat = EditStatus - 2000;
                if (row == eStat)
                {
                    cellEdit.Background = BrushEdit;
                    cellEdit.Foreground = ForeEdit;
                }
                else {
                    cellEdit.Background = BrushDefault;
                    cellEdit.Foreground = ForeDefault;


                }
            }
            else {


                cellEdit.Background = BrushDefault;
                cellEdit.Foreground = ForeDefault;
            }

            

            stkRow.Children.Add(cellNum);
            stkRow.Children.Add(cellID);
            stkRow.Children.Add(cellName);
            stkRow.Children.Add(cellDetail);
            stkRow.Children.Add(cellModel);
            stkRow.Children.Add(cellMember);
            stkRow.Children.Add(cellAlive);
            stkRow.Children.Add(cellEdit);
            stkRow.Children.Add(cellMute);


            return stkRow;

        }

        /// <summary>
        /// Forwards a ctrGridRow event outward without its sender. With no subscribers, the
        /// null-conditional call does nothing.
        /// </summary>
        private void CreateEditDeviceEVN(object sender, int id) {
            evnCmdEdit?.Invoke(id);


        }

        private void CreateEditDeviceParameterEVN(object sender, int id)
        {
            evnCmdEditParameter?.Invoke(id);


        }

        private void CreateMuteEVN(object sender, int id)
        {
            evnCmdMute?.Invoke(id);


        }

        private void EditDevice_Click(object sender, RoutedEventArgs e)
        {
            // Int32.Parse throws on an empty Uid, so this handler must only be attached to
            // elements whose Uid was set, as done in the row builders.
            Int32 eID = Int32.Parse(((FrameworkElement)sender).Uid);
            String btnType = ((FrameworkElement)sender).Tag?.ToString();


            // In the device table the Uid is a DeviceData index, and the event fires only for
            // online devices (dev_Mode < 1). In the group table it fires unconditionally. In any
            // other table type nothing is raised.
            if (CurrentTableType == kStruct.TableType.DeviceTable)
            {
                if ((int)DeviceData[eID].dev_Mode < 1)
                {
                    evnCmdEdit?.Invoke(eID);
                }
            }

            else if (CurrentTableType == kStruct.TableType.GroupTable)
            {
                evnCmdEdit?.Invoke(eID);
            }
        }

        private void EditParameter_Click(object sender, RoutedEventArgs e) {

            // Uses the same Uid rules as EditDevice_Click. The number passed on is a device row
            // index, or a group ID when the sender is a group Edit button.
            int eID = Int32.Parse(((FrameworkElement)sender).Uid);

            if (CurrentTableType == kStruct.TableType.DeviceTable)
            {
                if ((int)DeviceData[eID].dev_Mode < 1)
                {
                    evnCmdEditParameter?.Invoke(eID);
                }
            }

            else if (CurrentTableType == kStruct.TableType.GroupTable)
            {
                evnCmdEditParameter?.Invoke(eID);
            }


        }

        private void MuteDevice_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the sender to be a Button, and Tag must be non-null. Both row
            // builders attach this handler only to Mute buttons that were given a Tag.
            Int32 eID = Int32.Parse(((System.Windows.Controls.Button)sender).Uid);
            String btnType = ((System.Windows.Controls.Button)sender).Tag.ToString();

            evnCmdMute?.Invoke(eID);

        }

        /// <summary>
        /// Signature for this control's outgoing events, carrying a row index or an ID.
        /// </summary>
        public delegate void ValueLink(int id);

    }



}
