/*
 * One band of a graphic EQ as a WPF control, with a gain slider and text boxes for gain, frequency
 * and Q, all backed by one GEQ_Section_DATA object. User input (wheel, arrow keys, Enter, the
 * knob, the type menu) changes Section_DATA, then UpdateData redraws the affected boxes, then
 * evnEQvalueChange reports the band number and the kind of change to the owner. The owner can also
 * push values in through SendQ, SendF and SendG, or reload from the device with GetDSPdata.
 * Section_DATA stays null until the two-argument constructor or CreateGEQband runs, so one of them
 * must come before any handler or public method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using DSP.Controls.Knob;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;



namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for GEQband.xaml
    /// </summary>
    public partial class GEQband : UserControl
    {
        /// <summary>
        /// Index of this band; passed back in every evnEQvalueChange call so one handler can serve
        /// many bands.
        /// </summary>
        public int BandNumber;       
        tag_module_header modData = new tag_module_header(0x00);
        ContextMenu EQtypeMenu = new ContextMenu();
        public SyvoRio.lib.ViewModels.GEQ_Section_DATA Section_DATA = null;
        /// <summary>
        /// Raised after a local edit has already been written into Section_DATA; the cmd tells the
        /// subscriber which parameter changed.
        /// </summary>
        public delegate void EQdataChange(int band, EQ_CMD cmd);
        public event EQdataChange evnEQvalueChange;

        /// <summary>
        /// Background colour per EQ type, indexed by the type number; built by CreateBrush with ten
        /// entries.
        /// </summary>
        Color[] SourceLineBrush;
        private const byte ColorAlpha = 0xFF;

        public GEQband()
        {
            InitializeComponent();            
            CreateBrush();            
        }

        /// <summary>
        /// Builds the band and attaches a context menu on txtQ with one item per entry in
        /// EQconstaint.EQtype. Each item's colour comes from SourceLineBrush, so EQtype may hold at
        /// most ten entries.
        /// </summary>
        public GEQband(tag_module_header hdr, int Band)
        {
            InitializeComponent();
            CreateBrush();
            this.modData = hdr;
            this.BandNumber = Band;
            Section_DATA = new SyvoRio.lib.ViewModels.GEQ_Section_DATA(modData, BandNumber);
            for (int a = 0; a < EQconstaint.EQtype.Length; a++)
            {
                MenuItem typeItem = new MenuItem();
                typeItem.Header = EQconstaint.EQtype[a];
                // The Tag holds the type index that Type_Click reads back.
                typeItem.Tag = a;                
                typeItem.Foreground = new SolidColorBrush(Colors.White);
                typeItem.Background = new SolidColorBrush(SourceLineBrush[a]);
                typeItem.Click += new RoutedEventHandler(Type_Click);
                EQtypeMenu.Items.Add(typeItem);
            }
            this.txtQ.ContextMenu = EQtypeMenu;
            
        }
        /// <summary>
        /// Does the same setup as the two-argument constructor, for a control made with the
        /// parameterless constructor.
        /// </summary>
        public void CreateGEQband(tag_module_header hdr, int Band)
        {
            CreateBrush();
            this.modData = hdr;
            this.BandNumber = Band;
            Section_DATA = new SyvoRio.lib.ViewModels.GEQ_Section_DATA(modData, BandNumber);
            for (int a = 0; a < EQconstaint.EQtype.Length; a++)
            {
                MenuItem typeItem = new MenuItem();
                typeItem.Header = EQconstaint.EQtype[a];
                typeItem.Tag = a;
                typeItem.Foreground = new SolidColorBrush(Colors.White);
                typeItem.Background = new SolidColorBrush(SourceLineBrush[a]);
                typeItem.Click += new RoutedEventHandler(Type_Click);
                EQtypeMenu.Items.Add(typeItem);
            }
            this.txtQ.ContextMenu = EQtypeMenu;
        }


        /// <summary>
        /// Index 0 to 9 matches the EQ type number. UpdateData and the menu both read it, so any
        /// EQtype value from Section_DATA must stay below 10.
        /// </summary>
        private void CreateBrush()
        {
            SourceLineBrush = new Color[10];
            SourceLineBrush[0] = Color.FromArgb(ColorAlpha, 100, 000, 000);   //darkred
            SourceLineBrush[1] = Color.FromArgb(ColorAlpha, 000, 000, 100);
            SourceLineBrush[2] = Color.FromArgb(ColorAlpha, 000, 100, 000);
            SourceLineBrush[3] = Color.FromArgb(ColorAlpha, 050, 000, 050);
            SourceLineBrush[4] = Color.FromArgb(ColorAlpha, 050, 050, 000);
            SourceLineBrush[5] = Color.FromArgb(ColorAlpha, 000, 050, 050);
            SourceLineBrush[6] = Color.FromArgb(ColorAlpha, 200, 050, 050);
            SourceLineBrush[7] = Color.FromArgb(ColorAlpha, 050, 200, 050);   //Green
            SourceLineBrush[8] = Color.FromArgb(ColorAlpha, 050, 050, 200);   //Blue
            SourceLineBrush[9] = Color.FromArgb(ColorAlpha, 100, 050, 100);
        }
        /// <summary>
        /// Loads the band from Section_DATA.GetDSPdata and redraws every field. UpdateData(ALL)
        /// also sets the gain, so the two lines before it repeat that step.
        /// </summary>
        public void GetDSPdata()
        {
            Section_DATA.GetDSPdata();

            sldGain.sldValue = Section_DATA.gain_db;
            this.txtGain.Text = Section_DATA.gain_db.ToString("0.0");

            UpdateData(EQ_CMD.ALL);
        }
        /// <summary>
        /// Hands the linked-channel list to Section_DATA. This control does not read it.
        /// </summary>
        public void UpdateLink(int[] chl)
        {
            Section_DATA.chLink = chl;
        }
        /// <summary>
        /// Copies values from Section_DATA into the visible controls without raising any event.
        /// GAIN, Q, FREQ and TYPE each refresh only their own part; any other command, such as ALL
        /// or All_FREQ, falls to the last branch and refreshes everything.
        /// </summary>
        public void UpdateData(EQ_CMD cmd)
        {
            if (cmd == EQ_CMD.GAIN)
            {
                sldGain.sldValue = Section_DATA.gain_db;
                this.txtGain.Text = Section_DATA.gain_db.ToString("0.0");
            }
            else if (cmd == EQ_CMD.Q)
            {
                this.txtQ.Text = Section_DATA.q_str;
            }
            else if (cmd == EQ_CMD.FREQ)
            {
                this.txtFreq.Text = Section_DATA.freq_str;
            }
            else if (cmd == EQ_CMD.TYPE)
            {
                this.txtQ.Background = new SolidColorBrush(SourceLineBrush[Section_DATA.EQtype]);
            }
            else
            {
                sldGain.sldValue = Section_DATA.gain_db;
                this.txtGain.Text = Section_DATA.gain_db.ToString("0.0");
                this.txtFreq.Text = Section_DATA.freq_str;
                this.txtQ.Text = Section_DATA.q_str;
                this.txtQ.Background = new SolidColorBrush(SourceLineBrush[Section_DATA.EQtype]);
            }
        }
        /// <summary>
        /// Sets Q from an index into QVFactorTable, stored in hundredths: a table value of 0.5
        /// becomes 50. It returns true only when the stored value changed and does not raise
        /// evnEQvalueChange.
        /// </summary>
        public bool  SendQ(int qInd)
        {
            ushort qReal = (ushort)(EQconstaint.QVFactorTable[qInd] * 100);

            if (Section_DATA.q != qReal)
            {
                Section_DATA.q = qReal;
                UpdateData(EQ_CMD.Q);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stores the frequency as an index, not in hertz; UpdateData shows it through freq_str. It
        /// returns true only on a change.
        /// </summary>
        public bool SendF(ushort fInd)
        {
            if (Section_DATA.freq != fInd)
            {
                Section_DATA.freq = fInd;
                UpdateData(EQ_CMD.FREQ);                
                return true;
            }
            return false;    
        }
        /// <summary>
        /// Gain is stored in hundredths of a dB as a signed value: a table entry of -3.5 becomes
        /// -350. It returns true only on a change and raises no event.
        /// </summary>
        public bool  SendG(int gainIND)
        {
            short gReal = (short)(EQconstaint.EqGain[gainIND] * 100);
            if (Section_DATA.gain != gReal)
            {
                Section_DATA.gain = gReal;
                UpdateData(EQ_CMD.GAIN);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Has Section_DATA send the given parameter itself. The UI code here never calls it.
        /// </summary>
        public void SelfSendEQdata(EQ_CMD EQcmd)
        {
            Section_DATA.SendData(EQcmd);
        }
        /// <summary>
        /// The Tag set in the constructor is an int. It is turned into a byte through its text.
        /// Picking the type already in use does nothing.
        /// </summary>
        private void Type_Click(object sender, RoutedEventArgs e)
        {
            byte _type = byte.Parse(((MenuItem)sender).Tag.ToString());
            if (Section_DATA.EQtype != _type)
            {
                Section_DATA.EQtype = _type;
                UpdateData(EQ_CMD.TYPE);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.TYPE);
            }
        }

        /// <summary>
        /// Handler for the gain knob. The knob has already moved, so only the text and the data are
        /// updated. An unchanged value raises no event.
        /// </summary>
        private void knobEQgainSlider_evnValueChange(double dbValue)
        {
            if (dbValue != Section_DATA.gain_db)
            {
                Section_DATA.gain_db = dbValue;
                this.txtGain.Text = dbValue.ToString("0.0");
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.GAIN);
            }
        }

        /// <summary>
        /// Changes no data; it only signals All_FREQ for this band to the owner.
        /// </summary>
        private void txtFreq_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.evnEQvalueChange != null)
                this.evnEQvalueChange(this.BandNumber, EQ_CMD.All_FREQ);
        }

        /// <summary>
        /// Selects the whole text of whichever TextBox raised the event, so typing replaces the old
        /// value.
        /// </summary>
        void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }
        /// <summary>
        /// Rejects any typed text containing characters other than digits, '.' or '-'. The order of
        /// these characters is not checked here; the parse in the KeyUp handlers deals with badly
        /// formed numbers.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Takes the first click on an unfocused box: it focuses the box and swallows the click, so
        /// the caret isn't placed and a select-all on focus survives.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null && !tb.IsKeyboardFocusWithin)
            {
                // If the text box is not yet focussed, give it the focus and
                // stop further processing of this click event.
                e.Handled = true;
                tb.Focus();
            }
        }

        /// <summary>
        /// Each notch of the wheel steps the gain one step up or down through Section_DATA. The
        /// size of the step and its limits are set there.
        /// </summary>
        private void txtGain_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)//increase db
            {
                    Section_DATA.INC(EQ_CMD.GAIN);
                    UpdateData(EQ_CMD.GAIN);
                    if (this.evnEQvalueChange != null)
                        this.evnEQvalueChange(this.BandNumber, EQ_CMD.GAIN);
            }
            else if (e.Delta < 0)
            {
                    Section_DATA.DEC(EQ_CMD.GAIN);
                    UpdateData(EQ_CMD.GAIN);
                    if (this.evnEQvalueChange != null)
                       this.evnEQvalueChange(this.BandNumber, EQ_CMD.GAIN);
            }
        }
        private void txtGain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Enter commits typed gain. The value is clamped to ±18 dB and snapped to the nearest
        /// allowed step: "25" becomes 18 before snapping. Text that won't parse counts as 0 dB.
        /// </summary>
        private void txtGain_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                double value = 0;
                try
                {
                    value = double.Parse(txtGain.Text);
                    value = value > 18 ? 18 : value;
                    value = value < -18 ? -18 : value;
                }
                catch (System.Exception)
                {                
                    value = 0;
                }
                // Compared before snapping, so a value that snaps back to the current gain still
                // rewrites the display and raises the event.
                if (value != Section_DATA.gain_db)
                {
                    // The returned index picks the table value, so the slider, the data and the
                    // text all show the same stepped gain.
                    int gainIND = GetIndex(value, EQconstaint.EqGain);
                    value = EQconstaint.EqGain[gainIND];
                    sldGain.sldValue = value;
                    Section_DATA.gain_db = value;
                    txtGain.Text = value.ToString("0.0");
                    if (this.evnEQvalueChange != null)
                        this.evnEQvalueChange(this.BandNumber, EQ_CMD.GAIN);
                }
            }
        }

        /// <summary>
        /// Up/Down step the gain and Left/Right step the frequency. Gain and frequency can both be
        /// moved from the gain box.
        /// </summary>
        private void txtGain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Up)
            {
                Section_DATA.INC(EQ_CMD.GAIN);
                UpdateData(EQ_CMD.GAIN);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.GAIN);
            }
            else if(e.Key == Key.Down)
            {
                Section_DATA.DEC(EQ_CMD.GAIN);
                UpdateData(EQ_CMD.GAIN);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.GAIN);
            }
            else if (e.Key == Key.Left)
            {
                Section_DATA.DEC(EQ_CMD.FREQ);
                UpdateData(EQ_CMD.FREQ);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
            }
            else if (e.Key == Key.Right)
            {
                    Section_DATA.INC(EQ_CMD.FREQ);
                    UpdateData(EQ_CMD.FREQ);
                    if (this.evnEQvalueChange != null)
                        this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
            }
        }
        /// <summary>
        /// Enter commits a typed frequency. If it won't parse, the box is refilled from the current
        /// data and nothing is sent.
        /// </summary>
        private void txtFreq_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter )
            {
                e.Handled = true;
                double fValue;
                if (!double.TryParse(txtFreq.Text, out fValue))
                {
                    UpdateData(EQ_CMD.FREQ);
                    return;
                }
                // The typed number is matched to an entry in FreqTable, and the index is what gets
                // stored. Unlike the gain path, there is no check for an unchanged value, so the
                // event is raised even if the frequency stays the same.
                int fInd = GetIndex(fValue, EQconstaint.FreqTable);
                Section_DATA.freq = (ushort)fInd;
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
                // The box then shows the table frequency actually chosen, not what was typed.
                txtFreq.Text = EQconstaint.FreqTable[fInd].ToString();
           }
        }
        private void txtFreq_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                Section_DATA.INC(EQ_CMD.FREQ);
                    UpdateData(EQ_CMD.FREQ);
                    if (this.evnEQvalueChange != null)
                        this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
            }
            else if(e.Delta < 0)
            {
                Section_DATA.DEC(EQ_CMD.FREQ);
                    UpdateData(EQ_CMD.FREQ);
                    if (this.evnEQvalueChange != null)
                        this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
            }
        }
        /// <summary>
        /// Here all four arrow keys work on frequency: Up/Right raise it and Down/Left lower it.
        /// </summary>
        private void txtFreq_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up ||e.Key == Key.Right)
            {
                Section_DATA.INC(EQ_CMD.FREQ);
                UpdateData(EQ_CMD.FREQ);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
            }
            else if (e.Key == Key.Down || e.Key == Key.Left)
            {
                Section_DATA.DEC(EQ_CMD.FREQ);
                UpdateData(EQ_CMD.FREQ);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.FREQ);
            }
        }

        /// <summary>
        /// Each notch of the wheel steps Q up or down. The step and its limits come from
        /// Section_DATA.
        /// </summary>
        private void txtQ_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                Section_DATA.INC(EQ_CMD.Q);
                    UpdateData(EQ_CMD.Q);
                    if (this.evnEQvalueChange != null)
                        this.evnEQvalueChange(this.BandNumber, EQ_CMD.Q);
            }
            else if (e.Delta < 0)
            {
                Section_DATA.DEC(EQ_CMD.Q);
                UpdateData(EQ_CMD.Q);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.Q);
            }
        }

        /// <summary>
        /// Enter commits a typed Q. Bad text restores the stored Q. Otherwise the value is snapped
        /// to QVFactorTable, stored in hundredths as SendQ does, and shown as the snapped table
        /// value. The event is raised even when Q is unchanged.
        /// </summary>
        private void txtQ_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                double qValue;
                if (!double.TryParse(txtQ.Text, out qValue))
                {
                    UpdateData(EQ_CMD.Q);
                    return;
                }
                int qInd = GetIndex(qValue, EQconstaint.QVFactorTable);
                double qReal = EQconstaint.QVFactorTable[qInd];
                Section_DATA.q = (ushort)(qReal * 100);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.Q);
                txtQ.Text = qReal.ToString();
            }
        }

        /// <summary>
        /// Like the frequency box, double-clicking Q only signals All_FREQ and changes no data.
        /// </summary>
        private void txtQ_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.evnEQvalueChange != null)
                this.evnEQvalueChange(this.BandNumber, EQ_CMD.All_FREQ);
        }


        /// <summary>
        /// Arrow keys move Q: Up/Right raise it and Down/Left lower it, each raising a Q change.
        /// </summary>
        private void txtQ_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Right)
            {
                Section_DATA.INC(EQ_CMD.Q);
                UpdateData(EQ_CMD.Q);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.Q);
            }
            else if (e.Key == Key.Down || e.Key == Key.Left)
            {
                Section_DATA.DEC(EQ_CMD.Q);
                UpdateData(EQ_CMD.Q);
                if (this.evnEQvalueChange != null)
                    this.evnEQvalueChange(this.BandNumber, EQ_CMD.Q);
            }
        }




    }
}
