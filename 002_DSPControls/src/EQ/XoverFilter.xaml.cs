/*
 * Edits one crossover filter section of a DSP module, either high-pass or low-pass as selected by
 * xOverType, covering its frequency, slope type and bypass. CreateXover builds an XoverView from a
 * module header. GetDSPdata or UpdateDSPdata then copies the chosen side into the EQbandDSP
 * working copy and pushes it to the knob, combo box and text box. Edits from the knob, combo box,
 * text box, arrow keys or mouse wheel are written back into the matching HPF or LPF fields of the
 * XoverView. Each edit then raises events carrying an EQ_CMD. The RESupdate flag stops the combo
 * box handler from echoing changes that the control makes itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.EQ
{
    public partial class XoverFilter : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true; a change goes through onBatchChange, whose only visible effect is a
        /// PropertyChanged("Batch") notification for bindings.
        /// </summary>
        private static readonly DependencyProperty BatchProperty = DependencyProperty.Register("Batch", typeof(bool), typeof(XoverFilter)
                                                                                                , new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, onBatchChange));
        /// <summary>
        /// Compared against EQ_Index.HPF and EQ_Index.LPF throughout; defaults to 0, and a change
        /// calls UpdateContent to swap the header text.
        /// </summary>
        private static readonly DependencyProperty xOverTypeProperty = DependencyProperty.Register("xOverType", typeof(int), typeof(XoverFilter)
                                                                                                , new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender, onTypeChange));

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event ToolsCommand evnTools;
        public delegate void ValueChangedEventHandler(int type);
        public event ValueChangedEventHandler evnBypass;
        public event ValueChangedEventHandler evnTypeChange;
        public event ValueChangedEventHandler evnEQfreqChange;
        /// <summary>
        /// evnXover carries only the command, while evnXoverChange also carries the current
        /// XoverData. Type, bypass and frequency edits raise both, in that order.
        /// </summary>
        public delegate void XoverDataChange(kStruct.EQ_CMD cmd, DataStruct.tag_crossover data);
        public event XoverDataChange evnXoverChange;
        public delegate void XoverChange(kStruct.EQ_CMD cmd);
        public event XoverChange evnXover;


        /// <summary>
        /// Working copy of whichever side xOverType selects; it stays null until CreateXover runs,
        /// so the update and edit methods need that call first.
        /// </summary>
        public EQbandDSP XoverParam;
        /// <summary>
        /// Cached bypass state that UpdateContent turns into the ON or OFF label.
        /// </summary>
        private kBYPASS isBypass;

        public SyvoRio.lib.ViewModels.XoverView xovData { get; set; } = null;
        public string bHeaderContent { get; set; } = "HPF";
        public string bBypassContent { get; set; } = "ON";

        /// <summary>
        /// Default labels; ThemeChange replaces all four with strings from the current theme's
        /// resources.
        /// </summary>
        private string bON = "ON";
        private string bOFF = "OFF";
        private string bLPFheader = "LPF";
        private string bHPFheader = "HPF";

        public bool Batch
        {
            get { return (bool)GetValue(BatchProperty); }
            set { SetValue(BatchProperty, value); }
        }

        /// <summary>
        /// Writing back the value the property already holds does not re-trigger this callback in
        /// WPF, so the visible effect is the Batch notification.
        /// </summary>
        private static void onBatchChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)  {
            if (obj is XoverFilter view) {
                view.Batch = (bool)args.NewValue;
                view.SetBatchType();
            }
        }

        private static void onTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is XoverFilter view)
            {
                view.xOverType = (int)args.NewValue;
                view.UpdateContent();
            }
        }

        public int xOverType
        {
            get { return (int)GetValue(xOverTypeProperty); }
            set { SetValue(xOverTypeProperty, value); }
        }

        /// <summary>
        /// Header handed back unchanged with every evnTools command so the receiver knows which
        /// module is meant.
        /// </summary>
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// Copied into xovData by GetDSPdata and UpdateDSPdata, so it must be assigned before those
        /// calls to take effect.
        /// </summary>
        public int[] chLink = new int[0];
        /// <summary>
        /// Lookup table GetIndex searches to turn a typed frequency into a table index.
        /// </summary>
        private double[] Dtable = FFTConstaint.FreqTable;

        public XoverFilter()
        {
            InitializeComponent();
            // The knob works in table indices, not hertz, so its range is 0 to the last index of
            // FreqTable.
            knbFreq.MaxValue = FFTConstaint.FreqTable.Length - 1;
            for (int j = 0; j < EQconstaint.XoverType.Length; j++)
            {
                cboType.Items.Add(EQconstaint.XoverType[j]);
            }
            // RESupdate starts as true, so the selection change raised here returns early and
            // sends no events.
            cboType.SelectedIndex = 0;
        }

        /// <summary>
        /// Same setup as the default constructor, then CreateXover loads data for the given header.
        /// </summary>
        public XoverFilter(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            knbFreq.MaxValue = FFTConstaint.FreqTable.Length - 1;
            for (int j = 0; j < EQconstaint.XoverType.Length; j++)
            {
                cboType.Items.Add(EQconstaint.XoverType[j]);
            }
            cboType.SelectedIndex = 0;
            CreateXover(hdr);
        }

        /// <summary>
        /// Any bypass value other than OFF shows the ON text; any xOverType other than LPF shows
        /// the HPF header. Both properties are plain, so PropertyChanged must be raised by hand.
        /// </summary>
        private void UpdateContent()
        {
            if (isBypass == kBYPASS.OFF)
            {
                bBypassContent = bOFF;
            }
            else { 
                bBypassContent = bON;
            }

            if (xOverType == (int)EQ_Index.LPF)
            {
                bHeaderContent = bLPFheader;
            }
            else
            {
                bHeaderContent = bHPFheader;
            }
            OnPropertyChanged("bHeaderContent");
            OnPropertyChanged("bBypassContent");
        }

        /// <summary>
        /// xOverType is read here as a byte for the XoverView, so it must already be set.
        /// GetDSPdata needs both XoverParam and xovData, which is why it runs after they are
        /// created.
        /// </summary>
        public void CreateXover(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            XoverParam = new EQbandDSP();
            xovData = new SyvoRio.lib.ViewModels.XoverView(modData, (byte)xOverType);

            this.DataContext = this;
            GetDSPdata();
            Resources.Clear();
            this.Resources.MergedDictionaries.Add(DSP.Controls.Themes.ThemeControl.CurrentTheme);
        }

        /// <summary>
        /// FindResource throws if a key is absent from the merged theme; a non-string resource
        /// becomes null through the as cast.
        /// </summary>
        public void ThemeChange()
        {
            Resources.Clear();
            this.Resources.MergedDictionaries.Add(DSP.Controls.Themes.ThemeControl.CurrentTheme);
            bON = this.FindResource("eqON") as string;
            bOFF = this.FindResource("eqOFF") as string;
            bLPFheader = this.FindResource("xovLPFheader") as string;
            bHPFheader = this.FindResource("xovHPFheader") as string;
            UpdateContent();
        }


        public void SetBatchType()  {
            OnPropertyChanged("Batch");
        }


        /// <summary>
        /// Fills XoverParam from xovData, shows it on the widgets, then refreshes labels;
        /// UpdateDSPdata does the same after first calling xovData.UpdateContext.
        /// </summary>
        public void GetDSPdata()
        {
            xovData.chLink = chLink;
            isBypass = xovData.xovBypass;
            UpdateEQband();
            UpdateBand();

            UpdateContent();
        }

        public void UpdateDSPdata(kStruct.tag_module_header hdr)
        {
            xovData.chLink = chLink;
            isBypass = xovData.xovBypass;
            xovData.UpdateContext();
            UpdateEQband();
            UpdateBand();

            UpdateContent();
        }


        /// <summary>
        /// xOverType equal to HPF copies the HPF fields; every other value copies the LPF fields.
        /// </summary>
        private void UpdateEQband()
        {
            if (xOverType == (int)EQ_Index.HPF) {
                XoverParam.Freq_DSP = xovData.HPFfreq;
                XoverParam.Xover_Type_DSP = xovData.HPFtype;
                XoverParam.Bypass_DSP = xovData.HPFbypass;
            }
            else {
                XoverParam.Freq_DSP = xovData.LPFfreq;
                XoverParam.Xover_Type_DSP = xovData.LPFtype;
                XoverParam.Bypass_DSP = xovData.LPFbypass;
            }
        }

        /// <summary>
        /// True while the control is setting its own widgets, so cboType_SelectionChanged does not
        /// treat that as a user edit.
        /// </summary>
        private bool RESupdate = true;
        /// <summary>
        /// Pushes the frequency index to the knob and the type to the combo box under the RESupdate
        /// guard, then refreshes the frequency text.
        /// </summary>
        public void UpdateBand()
        {
            RESupdate = true;

            knbFreq.Value = XoverParam.param.FreqIndex;
            cboType.SelectedIndex = XoverParam.Xover_Type_DSP;
            xovData.UpdateContext();
            displayTxt(XoverParam.param.FreqIndex);
            RESupdate = false;
        }

        /// <summary>
        /// Replaces the band parameters with received data, then redraws through the parameterless
        /// overload.
        /// </summary>
        public void UpdateBand(EQbandParam reciveData) {
            RESupdate = true;

            XoverParam.param = reciveData;
            UpdateBand();
            RESupdate = false;
        }

        /// <summary>
        /// Moves XoverParam to the given table index and mirrors it on the knob and text without
        /// raising events.
        /// </summary>
        public void UpdateFreq(int index)
        {
            RESupdate = true;
            XoverParam.SetFind(index);
            knbFreq.Value = index;
            displayTxt(XoverParam.param.FreqIndex);
            RESupdate = false;
        }


        /// <summary>
        /// User type change: stores the new index in both XoverParam and the selected side of
        /// xovData, then raises evnTypeChange, evnXover and evnXoverChange.
        /// </summary>
        private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RESupdate) return;
            XoverParam.param.TypeIndex = (byte)cboType.SelectedIndex;
            if (evnTypeChange != null) evnTypeChange(xOverType);
            if (xOverType == (int)EQ_Index.HPF) {
                xovData.HPFtype = (byte)cboType.SelectedIndex;
                if (evnXover != null) evnXover(kStruct.EQ_CMD.HPF_TYPE);
                if (evnXoverChange != null) evnXoverChange(kStruct.EQ_CMD.HPF_TYPE, xovData.XoverData);
            }
            else {
                xovData.LPFtype = (byte)cboType.SelectedIndex;
                if (evnXover != null) evnXover(kStruct.EQ_CMD.LPF_TYPE);
                if (evnXoverChange != null) evnXoverChange(kStruct.EQ_CMD.LPF_TYPE, xovData.XoverData);
            }

        }

        /// <summary>
        /// The text comes from XoverParam.param.Freq formatted by TConvert.KiloFormat.
        /// </summary>
        private void displayTxt(double value)
        {
            double Index = XoverParam.param.Freq;
            txtFreq.Text = TConvert.KiloFormat(Index);
        }

        /// <summary>
        /// UpdateEQband runs first so the toggle starts from the state stored in xovData. The value
        /// read back from Fbypass after assigning TOGGLE decides the new state.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            UpdateEQband();
            XoverParam.Fbypass = kBYPASS.TOGGLE;

            isBypass = XoverParam.Fbypass;
            if (evnBypass != null) evnBypass(xOverType);

            // Any result other than OFF is stored as ON, so only two states reach xovData.
            if (xOverType == (int)EQ_Index.HPF) {
                if(XoverParam.Fbypass == kBYPASS.OFF)
                    xovData.HPFbypass = (byte)kBYPASS.OFF;
                else
                    xovData.HPFbypass = (byte)kBYPASS.ON;
                if (evnXover != null) evnXover(kStruct.EQ_CMD.HPF_BYPASS);
                if (evnXoverChange != null) evnXoverChange(kStruct.EQ_CMD.HPF_BYPASS, xovData.XoverData);
            }
            else {
                if(XoverParam.Fbypass == kBYPASS.OFF)
                    xovData.LPFbypass = (byte)kBYPASS.OFF;
                else
                    xovData.LPFbypass = (byte)kBYPASS.ON;
                if (evnXover != null) evnXover(kStruct.EQ_CMD.LPF_BYPASS);
                if (evnXoverChange != null) evnXoverChange(kStruct.EQ_CMD.LPF_BYPASS, xovData.XoverData);
            }
            UpdateContent();
        }

        /// <summary>
        /// The knob value is truncated to an int, so 12.7 becomes index 12. Negative indices and
        /// indices at or above EQconstaint.FreqTableLength are ignored without any event.
        /// </summary>
        private void knbFreq_evnValueChange(int DID, double Value)
        {
            int index = (int)knbFreq.Value;
            if (index < 0) return;
            if (index < EQconstaint.FreqTableLength)
            {
                XoverParam.param.FreqIndex = index;
                displayTxt(XoverParam.param.FreqIndex);
                if (evnEQfreqChange != null) evnEQfreqChange(xOverType);
                SendFreq();
            }
        }

        /// <summary>
        /// Copies the DSP frequency value into the selected side of xovData and raises the matching
        /// FREQ command.
        /// </summary>
        private void SendFreq()
        {
            if (xOverType == (int)EQ_Index.HPF)
            {
                xovData.HPFfreq = XoverParam.Freq_DSP;
                if (evnXover != null) evnXover(kStruct.EQ_CMD.HPF_FREQ);
                if (evnXoverChange != null) evnXoverChange(kStruct.EQ_CMD.HPF_FREQ, xovData.XoverData);
            }
            else {
                xovData.LPFfreq = XoverParam.Freq_DSP;
                if (evnXover != null) evnXover(kStruct.EQ_CMD.LPF_FREQ);
                if (evnXoverChange != null) evnXoverChange(kStruct.EQ_CMD.LPF_FREQ, xovData.XoverData);
            }
        }

        /// <summary>
        /// Only the six crossover commands reach xovData.SendDataToDSP; any other command is
        /// ignored.
        /// </summary>
        public void SendDataToDSP(kStruct.EQ_CMD cmd) {
            if(cmd == kStruct.EQ_CMD.HPF_FREQ || cmd == kStruct.EQ_CMD.LPF_FREQ
                || cmd == kStruct.EQ_CMD.HPF_BYPASS || cmd == kStruct.EQ_CMD.LPF_BYPASS
                || cmd == kStruct.EQ_CMD.LPF_TYPE || cmd == kStruct.EQ_CMD.HPF_TYPE)  {
                xovData.SendDataToDSP(cmd);
            }
        }
        /// <summary>
        /// SELECT ALL
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb?.SelectAll();
        }

        /// <summary>
        /// Rejects typed input containing any character other than digits, '.' or '-'.
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }


        /// <summary>
        /// The first click on an unfocused box only focuses it, so the click does not place the
        /// caret.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox == null) return;
            if (!textbox.IsKeyboardFocusWithin)  {
                e.Handled = true;
                textbox.Focus();
            }
        }


        /// <summary>
        /// Returns the first index whose table entry is at least the value, or the last index if
        /// none is. For a table {20, 25, 31.5}, 24 gives 1 and 40 gives 2.
        /// </summary>
        private int GetIndex(double Sindex)
        {
            int ret = Dtable.Length - 1;
            for (int i = 0; i < Dtable.Length; i++)
            {
                if (Dtable[i] >= Sindex)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Enter splits on '-' and parses the last piece. If there is more than one piece, freq -
        /// freq*2 negates it, so "-500" yields -500. Unparsable text restores the current frequency
        /// and sends nothing.
        /// </summary>
        private void txtFreq_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.Enter) {
                e.Handled = true;
                string[] sp = txtFreq.Text.Split('-');

                double freq;
                if (!double.TryParse(sp[sp.Length-1], out freq)) {
                    displayTxt(XoverParam.param.FreqIndex);
                    return;
                }
                if (sp.Length > 1)
                    freq = freq - (freq*2);
                XoverParam.SetFind(GetIndex(freq));
                displayTxt(XoverParam.param.FreqIndex);
                if (evnEQfreqChange != null) evnEQfreqChange(xOverType);
                SendFreq();
            }
        }

        /// <summary>
        /// Up calls INC and Down calls DEC on XoverParam; UpdateFreq re-syncs the knob and text
        /// before the change is sent.
        /// </summary>
        private void txtFreq_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Up)  {
                XoverParam.INC(EQcmdType.MANUAL);
                UpdateFreq(XoverParam.param.FreqIndex);
                if (evnEQfreqChange != null) evnEQfreqChange(xOverType);
                SendFreq();
            }
            else if(e.Key == Key.Down) {
                XoverParam.DEC(EQcmdType.MANUAL);
                UpdateFreq(XoverParam.param.FreqIndex);
                if (evnEQfreqChange != null) evnEQfreqChange(xOverType);
                SendFreq();
            }
        }
        /// <summary>
        /// Leaving the box without pressing Enter discards the typed text and shows the stored
        /// frequency again.
        /// </summary>
        private void txtFreq_LostFocus(object sender, RoutedEventArgs e)
        {
            displayTxt(XoverParam.param.FreqIndex);
        }

        /// <summary>
        /// Steps like the arrow keys, and marks the event handled even when Delta is zero so the
        /// wheel does not scroll a parent.
        /// </summary>
        private void txtFreq_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(e.Delta > 0) {
                XoverParam.INC(EQcmdType.MANUAL);
                UpdateFreq(XoverParam.param.FreqIndex);
                if (evnEQfreqChange != null) evnEQfreqChange(xOverType);
                SendFreq();
            }
            else if(e.Delta < 0) {
                XoverParam.DEC(EQcmdType.MANUAL);
                UpdateFreq(XoverParam.param.FreqIndex);
                if (evnEQfreqChange != null) evnEQfreqChange(xOverType);
                SendFreq();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Tools commands name the LPF module when xOverType is LPF and the HPF module otherwise,
        /// always together with modData.
        /// </summary>
        private void cmdBatchControl_Click(object sender, RoutedEventArgs e)
        {
            kStruct.MODULE_TYPE module;
            if (xOverType == (int)EQ_Index.LPF)
                module = kStruct.MODULE_TYPE.LPF;
            else
                module = kStruct.MODULE_TYPE.HPF;
            evnTools?.Invoke(modData, module, kCOMMAND.BATCH_CONTROL);
        }


        private void cmdCopy_Click(object sender, RoutedEventArgs e)
        {
            kStruct.MODULE_TYPE module;
            if (xOverType == (int)EQ_Index.LPF)
                module = kStruct.MODULE_TYPE.LPF;
            else
                module = kStruct.MODULE_TYPE.HPF;
            evnTools?.Invoke(modData, module, kCOMMAND.COPY);
        }
        public bool bShowPaste { get; set; }
        /// <summary>
        /// Enables Paste only when ManageDSP.tmp_DSP_Param reports stored data for this control's
        /// side.
        /// </summary>
        private void cm_Opened(object sender, RoutedEventArgs e)
        {
            if(xOverType == (int)EQ_Index.LPF)
                bShowPaste = ManageDSP.tmp_DSP_Param.LPF_enable;
            else
                bShowPaste = ManageDSP.tmp_DSP_Param.HPF_enable;
            mniPaste.IsEnabled = bShowPaste;
        }

        private void cmdPaste_Click(object sender, RoutedEventArgs e)
        {
            kStruct.MODULE_TYPE module;
            if (xOverType == (int)EQ_Index.LPF)
                module = kStruct.MODULE_TYPE.LPF;
            else
                module = kStruct.MODULE_TYPE.HPF;
            evnTools?.Invoke(modData, module, kCOMMAND.PASTE);
        }

        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            kStruct.MODULE_TYPE module;
            if (xOverType == (int)EQ_Index.LPF)
                module = kStruct.MODULE_TYPE.LPF;
            else
                module = kStruct.MODULE_TYPE.HPF;
            evnTools?.Invoke(modData, module, kCOMMAND.SAVE);
        }

        private void cmdLoad_Click(object sender, RoutedEventArgs e)
        {
            kStruct.MODULE_TYPE module;
            if (xOverType == (int)EQ_Index.LPF)
                module = kStruct.MODULE_TYPE.LPF;
            else
                module = kStruct.MODULE_TYPE.HPF;
            evnTools?.Invoke(modData, module, kCOMMAND.LOAD);
        }

    }
}
