/*
 * Shows one equalizer band as a WPF control with Q, frequency and gain knobs, matching text boxes,
 * a filter-type combo box and a bypass indicator. The values live in Section_DATA as table indices
 * plus display strings. User input writes into Section_DATA and refreshes the bound strings. That
 * input can be a knob drag, mouse wheel, arrow keys, typed text or a right-click reset. Each such
 * edit then raises evnEQvalueChange with the band number and the parameter that changed. The
 * reverse path runs GetDSPdata, UpdateData, and then the Update* helpers, which copy Section_DATA
 * into the knobs and strings without raising that event. SendQ, SendF and SendG let a linked band
 * push a value in the same way.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.kStruct;
using static SyvoRio.lib.FFTConstaint;

namespace DSP.Controls.EQ
{
    public partial class EQband : UserControl, INotifyPropertyChanged
    {
        #region - Events Args
        /// <summary>
        /// Most callers pass the property name explicitly, because the plain auto-properties bound
        /// by the XAML never call this themselves.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// DataContext is the control itself, so bound auto-properties such as bQvalue refresh on
        /// screen only when this event is raised after they are assigned.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        public delegate void EQdataChange(int band, EQ_CMD cmd);
        /// <summary>
        /// Raised by the user-input handlers after Section_DATA has been changed. UpdateData, the
        /// link methods SendQ/SendF/SendG and SelfSendEQdata never raise it.
        /// </summary>
        public event EQdataChange? evnEQvalueChange;
        #endregion


        #region - Element PROPERTY _=_

        /// <summary>
        /// Registered under the name "GridBackground". The change callback copies each new brush
        /// onto borMain.
        /// </summary>
        public static readonly DependencyProperty GridBrushProperty = DependencyProperty.Register("GridBackground", typeof(SolidColorBrush), typeof(EQband),
                new FrameworkPropertyMetadata(DefaultBackGround, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onBackGround)));

        public SolidColorBrush GridBackground
        {
            get { return (SolidColorBrush)GetValue(GridBrushProperty); }
            set { SetValue(GridBrushProperty, value); }
        }

        /// <summary>
        /// Writing the received value back into GridBackground sets the same instance again, which
        /// WPF treats as no change, so the callback does not re-enter.
        /// </summary>
        private static void onBackGround(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EQband? c = obj as EQband;
            if (c != null)
            {
                c.GridBackground = (SolidColorBrush)args.NewValue;

                c.borMain.Background = c.GridBackground;
            }
        }
        private static SolidColorBrush DefaultBackGround = Brushes.Gray;

        /// <summary>
        /// The registered name "TopLabel" differs in case from the wrapper Toplabel. The callback
        /// therefore raises PropertyChanged under the wrapper's name, for bindings that use it.
        /// </summary>
        public static readonly DependencyProperty TopLabelProperty = DependencyProperty.Register("TopLabel", typeof(bool), typeof(EQband),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onToplabelChange)));

        public bool Toplabel
        {
            get { return (bool)GetValue(TopLabelProperty); }
            set { SetValue(TopLabelProperty, value); }
        }
        private static void onToplabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EQband? c = obj as EQband;
            if (c != null)
            {
                c.Toplabel = (bool)args.NewValue;

                c.OnPropertyChanged("Toplabel");
            }
        }
  
        /// <summary>
        /// Registered as "Bottom" while the wrapper is Bottomlabel; the callback raises
        /// PropertyChanged("Bottomlabel") for bindings on the wrapper name.
        /// </summary>
        public static readonly DependencyProperty BottomLabelProperty = DependencyProperty.Register("Bottom", typeof(bool), typeof(EQband),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onBottomlabelChange)));

        public bool Bottomlabel
        {
            get { return (bool)GetValue(BottomLabelProperty); }
            set { SetValue(BottomLabelProperty, value); }
        }
        private static void onBottomlabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EQband? c = obj as EQband;
            if (c != null)
            {
                c.Bottomlabel = (bool)args.NewValue;
                c.OnPropertyChanged("Bottomlabel");
            }
        }

        /// <summary>
        /// Computed once in the parameterized constructor from Toplabel and Bottomlabel as they
        /// stand then. Changing either label later does not recompute it.
        /// </summary>
        public bool bSmallLabel { get; set; }
        public string bLabel { get; set; } = "";

        /// <summary>
        /// Gates UpdateType: only while EQtype is true does the combo box follow
        /// Section_DATA.EQtype on a refresh.
        /// </summary>
        public static readonly DependencyProperty EQtypeProperty = DependencyProperty.Register("EQtype", typeof(bool), typeof(EQband),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onEQtypeChange)));

        public bool EQtype
        {
            get { return (bool)GetValue(EQtypeProperty); }
            set { SetValue(EQtypeProperty, value); }
        }
        private static void onEQtypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EQband? c = obj as EQband;
            if (c != null)
            {
                c.EQtype = (bool)args.NewValue;
                c.OnPropertyChanged("EQtype");
            }
        }

        /// <summary>
        /// Defaults to true. The callback enables or disables the gain knob, and
        /// knbG_evnValueChange also ignores knob moves while this is false.
        /// </summary>
        public static readonly DependencyProperty EnableGainProperty = DependencyProperty.Register("EnableGain", typeof(bool), typeof(EQband),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onEnableGainChange)));

        public bool EnableGain
        {
            get { return (bool)GetValue(EnableGainProperty); }
            set { SetValue(EnableGainProperty, value); }
        }
        private static void onEnableGainChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EQband? c = obj as EQband;
            if (c != null)
            {
                c.knbG.IsEnabled = (bool)args.NewValue;
            }
        }

        /// <summary>
        /// The bypass value last shown. It starts at 1 to match the collapsed indicator set in the
        /// constructor, so UpdateBypass changes visibility only when Section_DATA.bypass differs
        /// from what is displayed.
        /// </summary>
        private byte tBypass = 1;
        #endregion

        // [ DATA VALUE ]
        public int BandNumber = 0;
        /// <summary>
        /// Header passed to the parameterized constructor. UpdateLink uses it again to rebuild
        /// Section_DATA.
        /// </summary>
        private tag_module_header modData = new tag_module_header(0);

        /// <summary>
        /// Assigned only in the parameterized constructor and in UpdateLink. An instance made with
        /// the parameterless constructor has it null, and every handler that touches it needs the
        /// parameterized one.
        /// </summary>
        public EQ_Section_DATA Section_DATA;

        /// <summary>
        /// Set true for the duration of UpdateData, so it marks the time when the controls are
        /// being filled from Section_DATA rather than edited by the user.
        /// </summary>
        private bool RESupdate = false; // add prevent recursive data
        #region - CONSTRUCTORS -
        /// <summary>
        /// Starts at the length of FreqTable. The parameterized constructor raises PropertyChanged
        /// for it so bindings read it.
        /// </summary>
        public int bMaxFreqTable { get; set; } = FreqTable.Length;
        /// <summary>
        /// BandNumber is still 0 here, so the label reads "BAND 0", and Section_DATA is not
        /// created.
        /// </summary>
        public EQband()
        {
            InitializeComponent();
            this.DataContext = this;
            this.bLabel = "BAND " + this.BandNumber.ToString();
            OnPropertyChanged("bLabel");
        }

        /// <summary>
        /// BandNum is 0-based. It is stored before Section_DATA is built, because EQ_Section_DATA
        /// takes the band number.
        /// </summary>
        public EQband(tag_module_header hdr, int BandNum)
        {
            InitializeComponent();
            // For this OEM the knob colors and panel background come from resources. They are
            // looked up before the Resources dictionary is cleared below.
            if(OEMid == OEMname.phantom2device)
            {
                var knbcolor = (Color)this.FindResource("OutputControlButtonColor");
                this.knbQ.KnobColor = knbcolor;
                this.knbF.KnobColor = knbcolor;
                this.knbG.KnobColor = knbcolor;

                var bgColor= (Color)this.FindResource("phantom_EQbackground");
                this.borMain.Background = new SolidColorBrush(bgColor);
            }
            modData = hdr;
            this.DataContext = this;

            this.BandNumber = BandNum;
            Section_DATA = new EQ_Section_DATA(modData, this.BandNumber);

            // Knob values are table indices, not physical values: a table of 31 entries gives a
            // knob range of 0 to 30.
            this.knbQ.MaxValue = QVFactorTable.Length - 1;
            this.knbF.MaxValue = FreqTable.Length - 1;
            this.knbG.MaxValue = EqGain.Length - 1;

            OnPropertyChanged("bMaxFreqTable");

            // Hidden at start, matching tBypass = 1.
            this.bBypass = Visibility.Collapsed;
            this.OnPropertyChanged("bBypass");

            // The shown number is 1-based: BandNum 0 is labelled "BAND 1".
            this.bLabel = "BAND " + (this.BandNumber+1).ToString();
            if (this.Toplabel || this.Bottomlabel)
                this.bSmallLabel = false;
            else
                this.bSmallLabel = true;
            this.OnPropertyChanged("bSmallLabel");


            this.OnPropertyChanged("bLabel");
            // The local resources are replaced by the current theme so that theme lookups come
            // from one merged dictionary. ThemeChange repeats this step.
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
        }

        /// <summary>
        /// Call after the current theme changes; it drops the local resources and merges the new
        /// theme dictionary.
        /// </summary>
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
        }
        #endregion

        #region - DSP VALUE GET/UPDATE -
        /// <summary>
        /// get full section
        /// </summary>
        public void GetDSPdata()
        {
            // Refreshes Section_DATA through UpdateEQband, then copies every parameter into the
            // controls with EQ_ALL.
            Section_DATA.UpdateEQband();
            this.UpdateData(EQ_CMD.EQ_ALL);
        }

        /// <summary>
        /// get section byt 'cmd'
        /// </summary>
        /// <param name="cmd">EQ data type</param>
        public void GetDSPdata(EQ_CMD cmd)
        {
            // Same as the full refresh, but limited to the one parameter named by cmd.
            Section_DATA.UpdateEQband(cmd);
            this.UpdateData(cmd);
        }

        /// <summary>
        /// update NEW data when LINK Events are active
        /// </summary>
        /// <param name="cmd"></param>
        public void UpdateData(EQ_CMD cmd)
        {
            // Raised first and cleared last, so it spans every control write the branches below
            // make.
            RESupdate = true;

            // Single commands refresh one parameter. Any other value, such as EQ_ALL, refreshes Q,
            // frequency, gain and type, and also bypass, which no single command covers.
            if(cmd == EQ_CMD.EQ_FREQ) this.UpdateFreq();
            else if(cmd== EQ_CMD.EQ_GAIN) this.UpdateGain();
            else if(cmd == EQ_CMD.EQ_Q) this.UpdateQ();
            else if(cmd == EQ_CMD.EQ_TYPE) this.UpdateType();
            else
            {
                this.UpdateQ();
                this.UpdateFreq();
                this.UpdateGain();
                this.UpdateType();
                this.UpdateBypass();
            }
            RESupdate = false;
        }


        /// <summary>
        /// Discards the current Section_DATA, builds a fresh one from modData and BandNumber, then
        /// reloads every control from it.
        /// </summary>
        public void UpdateLink(int[] chl)
        {
            Section_DATA = new EQ_Section_DATA(modData, this.BandNumber);
            this.GetDSPdata();
        }

        // [ Q VALUE ] ---------------------------------------------------------------------------

        public string bQvalue { get; set; }
        public double bQknobValue { get; set; }
        /// <summary>
        /// The knob and string are written only when they differ, so an unchanged value causes no
        /// knob assignment and no PropertyChanged.
        /// </summary>
        private void UpdateQ()
        {
            if (knbQ.Value != Section_DATA.q_idx)
                knbQ.Value = Section_DATA.q_idx;

            if (this.bQvalue != Section_DATA.q_str)
            {
                this.bQvalue = Section_DATA.q_str;
               OnPropertyChanged("bQvalue");
            }
        }
        
        // [ FREQUENCY ] -------------------------------------------------------------------------
        public int bFreqVal { get; set; }
        public string bFreqStr { get; set; }

        /// <summary>
        /// Same compare-then-write pattern as UpdateQ, applied to the frequency index and its
        /// display string.
        /// </summary>
        private void UpdateFreq()
        {
            if (knbF.Value != Section_DATA.freq_idx) 
                knbF.Value = Section_DATA.freq_idx;

            if (this.bFreqStr != Section_DATA.freq_str)
            {
                this.bFreqStr = Section_DATA.freq_str;
                OnPropertyChanged("bFreqStr");
            }
        }

        // [ GAIN ] ------------------------------------------------------------------------------

        public string bGainValue { get; set; }
        /// <summary>
        /// Same compare-then-write pattern, applied to the gain index and its display string.
        /// </summary>
        private void UpdateGain()
        {
            if (knbG.Value != Section_DATA.gain_idx)
                knbG.Value = Section_DATA.gain_idx;

            if (this.bGainValue != Section_DATA.gain_str)
            {
                this.bGainValue = Section_DATA.gain_str;
                OnPropertyChanged("bGainValue");
            }
        }

        // [ Type ] ------------------------------------------------------------------------------

        private void UpdateType()
        {
            // When EQtype is false the combo box is left alone during refreshes.
            if (this.EQtype == true)
            {
                cboType.SelectedIndex = (int)Section_DATA.EQtype;
            }
        }

        // [ Bypass ] ----------------------------------------------------------------------------
        public Visibility bBypass { get; set; }
        /// <summary>
        /// A bypass value of 0 shows the indicator, and any other value hides it. PropertyChanged
        /// is raised only on a change.
        /// </summary>
        private void UpdateBypass()
        {
            if (tBypass != Section_DATA.bypass)
            {
                tBypass = Section_DATA.bypass;
                if (tBypass == 0)
                    this.bBypass = Visibility.Visible;
                else
                    this.bBypass = Visibility.Collapsed;

                OnPropertyChanged("bBypass");
            }
        }
        #endregion

        #region - EVENT FUNCTION -

        /// <summary>
        /// The type is committed when the drop-down closes, not on each selection change. The
        /// selected index is stored as a byte.
        /// </summary>
        private void cboType_DropDownClosed(object sender, EventArgs e)
        {
            Section_DATA.EQtype = (byte)cboType.SelectedIndex;

            if (evnEQvalueChange != null)
                evnEQvalueChange(this.BandNumber, EQ_CMD.EQ_TYPE);
        }

        private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion

        //  LINK EVENTS
        public bool SendQ(int qInd)
        {
            // Converts the Q factor at index qInd to hundredths, e.g. 2.5 becomes 250. The new
            // value is stored and the display refreshed only if it differs. The return value says
            // whether anything changed.
            ushort val = (ushort)(QVFactorTable[qInd] * 100);

            if (Section_DATA.q != val)
            {
                Section_DATA.q = val;

                UpdateData(EQ_CMD.EQ_Q);
                return true;
            }
            return false;
        }

        public bool SendF(ushort fInd)
        {
            // fInd is compared with and stored into Section_DATA.freq as given, with no table
            // lookup. It returns true only when the stored value changed.
            if (Section_DATA.freq != fInd)
            {
                Section_DATA.freq = fInd;
                UpdateData(EQ_CMD.EQ_FREQ);
                return true;
            }
            return false;
        }

        public bool SendG(int gainIND)
        {
            // The gain at gainIND is stored in hundredths, e.g. -3.5 becomes -350. It returns true
            // only when the stored value changed.
            short val = (short)(EqGain[gainIND] * 100);

            if (Section_DATA.gain != val)
            {
                Section_DATA.gain = val;

                UpdateData(EQ_CMD.EQ_GAIN);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Sends the chosen parameter through Section_DATA.SendData, then refreshes Section_DATA
        /// for that parameter. The on-screen controls are not updated here.
        /// </summary>
        public void SelfSendEQdata(EQ_CMD EQcmd)
        {
            
            Section_DATA.SendData(EQcmd);

            Section_DATA.UpdateEQband(EQcmd);
        }



        // [ KNOBS - EVENT ] ---------------------------------------------------------------------
        private void knbQ_evnValueChange(int DeviceID, double Value)
        {
            // The knob value is truncated to an index. The knob is the source here, so only the
            // label string is refreshed from q_str.
            Section_DATA.q_idx = (int)Value; 

            if (this.bQvalue != Section_DATA.q_str)
            {
                this.bQvalue = Section_DATA.q_str;
                OnPropertyChanged("bQvalue");
            }
             if (evnEQvalueChange != null)
                 evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
        }

        private void knbF_evnValueChange(int DeviceID, double Value)
        {
            // Truncated to a ushort index. As with Q, only the label string is re-read, since the
            // knob already shows the value.
            Section_DATA.freq_idx = (ushort)Value;

            if (this.bFreqStr != Section_DATA.freq_str)
            {
                this.bFreqStr = Section_DATA.freq_str;
                OnPropertyChanged("bFreqStr");
            }

            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
        }

        private void knbG_evnValueChange(int DeviceID, double val)
        {
            // While gain is disabled, knob moves neither change Section_DATA nor raise
            // evnEQvalueChange.
            if (EnableGain == false) return;

            Section_DATA.gain_idx = (int)(val);
            if (this.bGainValue != Section_DATA.gain_str)
            {
                this.bGainValue = Section_DATA.gain_str;
                OnPropertyChanged("bGainValue");
            }

            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
        }


        // [ Reset value OnMouseRight Button] ---------------------------------------------------
        private void knbQ_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-click resets Q to the index GetIndex returns for the value 3 in QVFactorTable,
            // then refreshes the knob and label and notifies listeners.
            Section_DATA.q_idx = GetIndex(3, QVFactorTable);
            UpdateData(EQ_CMD.EQ_Q);

            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
        }

        private void knbF_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The reset frequency is the per-band default index from DefaultEQfreq, looked up by
            // BandNumber.
            Section_DATA.freq_idx = (ushort)DefaultEQfreq[BandNumber];
            UpdateData(EQ_CMD.EQ_FREQ);
            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
        }

        private void knbG_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The gain resets to the index GetIndex returns for 0 in EqGain.
            Section_DATA.gain_idx = GetIndex(0, EqGain);
            UpdateData(EQ_CMD.EQ_GAIN);
            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
        }


        // [ SCROLL WHEEL ] -------------------------------------------------------------
        #region - MOUSE EVENT-

        private void grdQ_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch steps the index by one through INC or DEC. A Delta of exactly 0
            // does nothing.
            if (e.Delta > 0)
            {
                Section_DATA.INC(EQ_CMD.EQ_Q);
                this.UpdateData(EQ_CMD.EQ_Q);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
            }
            else if (e.Delta < 0)
            {
                Section_DATA.DEC(EQ_CMD.EQ_Q);
                this.UpdateData(EQ_CMD.EQ_Q);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
            }
        }

        private void grdF_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                Section_DATA.INC(EQ_CMD.EQ_FREQ);
                this.UpdateData(EQ_CMD.EQ_FREQ);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
            }
            else if (e.Delta < 0)
            {
                Section_DATA.DEC(EQ_CMD.EQ_FREQ);
                this.UpdateData(EQ_CMD.EQ_FREQ);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
            }
        }

        private void grdG_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                Section_DATA.INC(EQ_CMD.EQ_GAIN);
                this.UpdateData(EQ_CMD.EQ_GAIN);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
            }
            else if (e.Delta < 0)
            {
                Section_DATA.DEC(EQ_CMD.EQ_GAIN);
                this.UpdateData(EQ_CMD.EQ_GAIN);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
            }
        }
        #endregion 




        #region - TEXTBOX -

        // [ TEXTBOX ] ---------------------------------------------------------------------------
        private void txtQ_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter commits. Marking it handled stops the key from being processed further.
            if (e.Key != System.Windows.Input.Key.Enter) return;
  
            e.Handled = true;
            txtQvalue();
        }

        private void txtF_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;

            e.Handled = true;
            txtFvalue();
        }
        private void txtG_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;

            e.Handled = true;
            txtGvalue();
        }
        

        /// <summary>
        /// Leaving the box also commits. A value committed with Enter is applied again, and the
        /// event raised again, when focus leaves.
        /// </summary>
        private void txtQ_LostFocus(object sender, RoutedEventArgs e)
        {
            txtQvalue();
        }

        private void txtF_LostFocus(object sender, RoutedEventArgs e)
        {
            txtFvalue();
        }

        private void txtG_LostFocus(object sender, RoutedEventArgs e)
        {
            txtGvalue();
        }

        private void txtQvalue()
        {
            // If the text does not parse, the current Q factor is used instead. Snapping it back
            // gives the same index and only the label is rewritten, so the typed text is reverted.
            double val=0.0;
            bool iSN = true;
            
            if (double.TryParse(txtQ.Text, out val) == false)
            {
                val = QVFactorTable[Section_DATA.q_idx];
                iSN = false;
            }

            // The parsed number is snapped to an index through GetIndex. Listeners are notified
            // even when the text was reverted.
            Section_DATA.q_idx = GetIndex(val, QVFactorTable);
            if (iSN == true)
                this.UpdateData(EQ_CMD.EQ_Q);
            else
            {
                this.bQvalue = Section_DATA.q_str;
                this.OnPropertyChanged("bQvalue");
            }

            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
        }

        private void txtFvalue()
        {
            // "1.5K" splits into "1.5" and "", and "2KHz" into "2" and "Hz". The leading part is
            // parsed, and a second part multiplies it by 1000, giving 1500 and 2000. A lowercase
            // "1.5k" fails to parse and reverts to the current frequency.
            var tmp = txtF.Text.Split('K');
            var val=100.0;
            bool iSN = true;
            
            if (double.TryParse(tmp[0], out val) == false)
            {
                val = FreqTable[Section_DATA.freq_idx];
                iSN = false;
            }
      
            if (tmp.Length > 1) // K / KHz / .. etc
                val = val * 1000;

            // The hertz value is snapped to an index in FreqTable. On a parse failure the current
            // frequency maps back to its own index and only the label is rewritten.
            Section_DATA.freq_idx = (ushort) GetIndex(val, FreqTable);
            if (iSN == true)
                this.UpdateData(EQ_CMD.EQ_FREQ);
            else
            {
                this.bFreqStr = Section_DATA.freq_str;
                this.OnPropertyChanged("bFreqStr");
            }

            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
        }

        private void txtGvalue()
        {
            // Splitting on '-' makes "-6" become "" and "6", so the last part parses to 6, and the
            // extra part marks it negative. "6" stays positive. Text such as "3-" leaves an empty
            // last part, fails to parse, reverts the label and returns without raising the event.
            var tmp = txtG.Text.Split('-');
            double val;
            if (double.TryParse(tmp[tmp.Length - 1], out val) == false)
            {
                this.bGainValue = Section_DATA.gain_str;
                this.OnPropertyChanged("bGainValue");
                return;
            }
            // val - val*2 equals -val, so 6 becomes -6.
            if (tmp.Length > 1)
                val = val - (val * 2);
            // The signed gain is snapped to an index in EqGain before the knob and label are
            // refreshed.
            Section_DATA.gain_idx = GetIndex(val, EqGain);

            this.UpdateData(EQ_CMD.EQ_GAIN);

            if (evnEQvalueChange != null)
                evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
        }
        #endregion

        #region - TEXT KEYBOARD EVENT -
 
        /// <summary>
        /// Up and Down step the Q index by one, the same as the mouse wheel. Other keys pass
        /// through.
        /// </summary>
        private void txtQ_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {
                Section_DATA.INC(EQ_CMD.EQ_Q);
                this.UpdateData(EQ_CMD.EQ_Q);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);

            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                Section_DATA.DEC(EQ_CMD.EQ_Q);
                this.UpdateData(EQ_CMD.EQ_Q);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
            }
        }

        /// <summary>
        /// Right and Left behave like Up and Down, stepping the frequency index.
        /// </summary>
        private void txtF_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {
                Section_DATA.INC(EQ_CMD.EQ_FREQ);
                this.UpdateData(EQ_CMD.EQ_FREQ);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                Section_DATA.DEC(EQ_CMD.EQ_FREQ);
                this.UpdateData(EQ_CMD.EQ_FREQ);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                Section_DATA.INC(EQ_CMD.EQ_FREQ);
                this.UpdateData(EQ_CMD.EQ_FREQ);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
            }
            else if (e.Key == System.Windows.Input.Key.Left)
            {
                Section_DATA.DEC(EQ_CMD.EQ_FREQ);
                this.UpdateData(EQ_CMD.EQ_FREQ);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
            }
        }
        /// <summary>
        /// Up and Down step gain. Right and Left step frequency. With only Ctrl held, they step Q
        /// instead, in reverse: Ctrl+Right lowers Q and Ctrl+Left raises it. Ctrl together with
        /// another modifier fails the equality test and steps frequency.
        /// </summary>
        private void txtG_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {

                Section_DATA.INC(EQ_CMD.EQ_GAIN);

                this.UpdateData(EQ_CMD.EQ_GAIN);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                Section_DATA.DEC(EQ_CMD.EQ_GAIN);

                this.UpdateData(EQ_CMD.EQ_GAIN);
                if (evnEQvalueChange != null)
                    evnEQvalueChange(BandNumber, EQ_CMD.EQ_GAIN);
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    Section_DATA.DEC(EQ_CMD.EQ_Q);
                    this.UpdateData(EQ_CMD.EQ_Q);
                    if (evnEQvalueChange != null)
                        evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
                }
                else
                {
                    Section_DATA.INC(EQ_CMD.EQ_FREQ);
                    this.UpdateData(EQ_CMD.EQ_FREQ);
                    if (evnEQvalueChange != null)
                        evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
                }
            }
            else if (e.Key == System.Windows.Input.Key.Left)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    Section_DATA.INC(EQ_CMD.EQ_Q);
                    this.UpdateData(EQ_CMD.EQ_Q);
                    if (evnEQvalueChange != null)
                        evnEQvalueChange(BandNumber, EQ_CMD.EQ_Q);
                }
                else
                {
                    Section_DATA.DEC(EQ_CMD.EQ_FREQ);
                    this.UpdateData(EQ_CMD.EQ_FREQ);
                    if (evnEQvalueChange != null)
                        evnEQvalueChange(BandNumber, EQ_CMD.EQ_FREQ);
                }
            }
        }
        #endregion



        #region - textbox number infused
        /// <summary>
        /// Selects the whole text of the sending TextBox so that typing replaces the value.
        /// </summary>
        private void SelectAddress(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing a character other than a digit, '.' or '-'. In a
            // box using this handler, a typed 'K' is refused.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// The first click on an unfocused box is swallowed and focus is set directly. This keeps
        /// the mouse-down from placing a caret and undoing a select-all made on focus.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
            {
                if (!tb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }
        #endregion


    }
}
