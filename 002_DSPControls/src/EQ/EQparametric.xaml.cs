/*
 * Implements a WPF user control for one band of a parametric equaliser: it holds an
 * EQ_Section_DATA built from a module header and band number, shows its Q, frequency and gain in
 * three spinners and its type in a combo box, and turns user input into changes on that data. Most
 * input handlers first change Section_DATA, then refresh the matching UI field, then raise events.
 * evnEQvalueChange reports the band number and which parameter changed so a host can forward it.
 * Outside code pushes values in through GetDSPdata and SendQ, SendF and SendG, which refresh the
 * display without raising any event.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using static DSP.Controls.EQ.EQparametric;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for EQparametric.xaml
    /// </summary>
    public partial class EQparametric : UserControl, INotifyPropertyChanged
    {

        #region Events Defined....

        /// <summary>
        /// Signature of evnEQvalueChange: band is this control's BandNumber, and cmd names what
        /// changed (FREQ, GAIN, Q, EQ_TYPE, BYPASS or RESET in this file).
        /// </summary>
        public delegate void EQdataChange(int band, EQ_CMD cmd);
        /// <summary>
        /// Signature of the per-parameter events; Sender is this control, so handlers read the new
        /// value from its Section_DATA.
        /// </summary>
        public delegate void ValueChangedEventHandler(object Sender);

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged; when called without an argument the compiler supplies the
        /// calling member's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EQparametric.ValueChangedEventHandler? evnBypass;
        public event EQparametric.ValueChangedEventHandler? evnTypeChange;
        public event EQparametric.ValueChangedEventHandler? evnEQgainChange;
        public event EQparametric.ValueChangedEventHandler? evnEQfreqChange;
        public event EQparametric.ValueChangedEventHandler? evnEQqChange;
        public event EQparametric.ValueChangedEventHandler? evnEQreset;
        public event EQparametric.EQdataChange? evnEQvalueChange;

        #endregion

        #region Dependency Property Defination

        /// <summary>
        /// Shared default brush for GridBackground, used by every instance whose property is not
        /// set.
        /// </summary>
        private static SolidColorBrush DefaultBackGround = Brushes.Gray;

        /// <summary>
        /// Registered under the name GridBackground; AffectsRender makes WPF re-render on change,
        /// and onBackGround copies the brush onto the bor element.
        /// </summary>
        public static readonly DependencyProperty GridBrushProperty =
            DependencyProperty.Register("GridBackground",
                                        typeof(SolidColorBrush),
                                        typeof(EQparametric),
                                        new FrameworkPropertyMetadata(DefaultBackGround,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      new PropertyChangedCallback(onBackGround)));

        public SolidColorBrush GridBackground
        {
            get { return (SolidColorBrush)GetValue(GridBrushProperty); }
            set { SetValue(GridBrushProperty, value); }
        }

        /// <summary>
        /// The as-cast plus null check skips any object that is not an EQparametric.
        /// </summary>
        private static void onBackGround(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var graph = obj as EQparametric;
            if (graph != null)
            {
                graph.GridBackground = (SolidColorBrush)args.NewValue;
                graph.bor.Background = graph.GridBackground;
            }
        }

        #endregion

        #region data realted for custom control

        /// <summary>
        /// Indexes DefaultEQfreq in the reset handlers and is sent with every evnEQvalueChange, so
        /// it must be a valid index into DefaultEQfreq.
        /// </summary>
        public int BandNumber;

        #endregion


        /// <summary>
        /// Holds a header built with 0 until the two-argument constructor or GetDSPdata(hdr)
        /// replaces it.
        /// </summary>
        private tag_module_header modData = new tag_module_header(0);
        public Brush BGborder = new SolidColorBrush();

        /// <summary>
        /// Parameterless constructor for XAML use: Section_DATA stays null, so GetDSPdata, the Send
        /// methods and every input handler need it assigned first.
        /// </summary>
        public EQparametric()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// Section_DATA must be built before GetDSPdata, which reads it to load the band and fill
        /// all four UI fields.
        /// </summary>
        public EQparametric(tag_module_header hdr, int BandNum)
        {
            InitializeComponent();
            this.DataContext = this;
            modData = hdr;
            BandNumber = BandNum;
            Section_DATA = new EQ_Section_DATA(modData, BandNumber);
            this.GetDSPdata();
        }

      
        /// <summary>
        /// Reloads the active band into Section_DATA and refreshes every field; raises no events.
        /// </summary>
        public void GetDSPdata()
        {
            Section_DATA.UpdateEQband();// get Active EQ band 
            UpdateData(EQ_CMD.ALL); //update EQ band UI with all parameter 
        }
        // if SyvoRio is update the whole data , This will called 
        public void GetDSPdata(tag_module_header hdr)
        {
            // Only modData is replaced; Section_DATA keeps the object it was created with.
            modData = hdr;
            Section_DATA.UpdateEQband();
            UpdateData(EQ_CMD.ALL);
        }

        /// <summary>
        /// FREQ, GAIN, Q and EQ_TYPE refresh one field; any other command, such as ALL, BYPASS or
        /// RESET, falls to default and refreshes all four.
        /// </summary>
        public void UpdateData(EQ_CMD cmd)
        {
            switch (cmd)
            {
                case EQ_CMD.FREQ:
                    UpdateFreq(); break;
                case EQ_CMD.GAIN:
                    UpdateGain(); break;
                case EQ_CMD.Q:
                    UpdateQ(); break;
                case EQ_CMD.EQ_TYPE:
                    UpdateType(); break;
                default:
                    UpdateFreq(); UpdateGain(); UpdateQ(); UpdateType();
                    break;
            }
        }

        /// <summary>
        /// Assigned only in the two-argument constructor in this file; its *_str values feed the
        /// spinner text and its setters receive the user's edits.
        /// </summary>
        public EQ_Section_DATA Section_DATA; // write and to SyvoRio data structure 

        public string bQtxt { get; set; }

        #region Fuctions use 

        /// <summary>
        /// Each Update method copies one formatted value from Section_DATA into its control and
        /// never writes back.
        /// </summary>
        private void UpdateQ()
        {
            spinQ.txt = Section_DATA.q_str; // UI Data update 

        }
        private void UpdateFreq()
        {
            spinFreq.txt = Section_DATA.freq_str;

        }
        private void UpdateGain()
        {
            spinGain.txt = Section_DATA.gain_str;
        }
        private void UpdateType()
        {
            // SelectedIndex equals EQtype, so the combo box item order must match the EQtype
            // numbering; CboType_DropDownClosed writes back the same way.
            cboType.SelectedIndex = Section_DATA.EQtype;
        }
        /// <summary>
        /// Scales the table entry by 100 and truncates to ushort before comparing with the stored
        /// q; a table entry of 1.5 gives 150, and if q is already 150 nothing changes and false is
        /// returned.
        /// </summary>
        public bool SendQ(int qInd)
        {
            ushort Qv = (ushort)(FFTConstaint.QVFactorTable[qInd] * 100);
            if (Section_DATA.q != Qv)
            {
                Section_DATA.q_idx = qInd;
                UpdateData(EQ_CMD.Q);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Compares fInd directly with Section_DATA.freq, without the table scaling SendQ and SendG
        /// use; on a difference it sets freq_idx and refreshes the frequency field.
        /// </summary>
        public bool SendF(ushort fInd)
        {
            if (Section_DATA.freq != fInd)
            {
                Section_DATA.freq_idx = fInd;
                UpdateData(EQ_CMD.FREQ);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scales the gain table entry by 100 into a signed short, so negative gains survive: an
        /// entry of -2.5 gives -250, compared against the stored gain.
        /// </summary>
        public bool SendG(int gainIND)
        {
            short GV = (short)(FFTConstaint.EqGain[gainIND] * 100);
            if (Section_DATA.gain != GV)
            {
                Section_DATA.gain_idx = gainIND;
                UpdateData(EQ_CMD.GAIN);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spinner decrement: steps the parameter down, refreshes its field and notifies; EQ_TYPE
        /// and any other command are ignored and raise no event.
        /// </summary>
        private void SpinnerEQ_evnDEC(EQ_CMD cmd)
        {
            switch (cmd)
            {
                case EQ_CMD.FREQ:

                    Section_DATA.DEC(EQ_CMD.FREQ);
                    UpdateFreq();
                    evnEQvalueChange?.Invoke(BandNumber,cmd);
                    break;
                case EQ_CMD.GAIN:

                    Section_DATA.DEC(EQ_CMD.GAIN);
                    UpdateGain();
                    evnEQvalueChange?.Invoke(BandNumber,cmd);
                    break;
                case EQ_CMD.Q:

                    Section_DATA.DEC(EQ_CMD.Q);
                    UpdateQ();
                    evnEQvalueChange?.Invoke(BandNumber,cmd);
                    break;

                default:
                    break;
            }
        }

      

        /// <summary>
        /// Spinner increment, mirroring SpinnerEQ_evnDEC with INC.
        /// </summary>
        private void SpinnerEQ_evnINC(EQ_CMD cmd)
        {
            switch (cmd)
            {
                case EQ_CMD.FREQ:

                    Section_DATA.INC(EQ_CMD.FREQ);
                    UpdateFreq();
                    evnEQvalueChange?.Invoke(BandNumber, cmd);
                    break;
                case EQ_CMD.GAIN:
                    Section_DATA.INC(EQ_CMD.GAIN);
                    UpdateGain();
                    evnEQvalueChange?.Invoke(BandNumber, cmd);
                    break;
                case EQ_CMD.Q:
                    Section_DATA.INC(EQ_CMD.Q);
                    UpdateQ();
                    evnEQvalueChange?.Invoke(BandNumber, cmd);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same refresh as UpdateData(EQ_CMD.ALL) in a different order; raises no events.
        /// </summary>
        public void updateBand()
        {
            UpdateQ();
            UpdateFreq();
            UpdateGain();
            UpdateType();
        }


        #endregion

        #region Mouse  event 

        /// <summary>
        /// Toggles bypass in Section_DATA before raising evnBypass and then evnEQvalueChange with
        /// BYPASS; no UI field is refreshed here.
        /// </summary>
        private void CmdBypass_Click(object sender, RoutedEventArgs e)
        {
            Section_DATA.FlipBandBypass();
            evnBypass?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.BYPASS);
        }

        /// <summary>
        /// A right click on the bypass button resets the whole band.
        /// </summary>
        private void CmdBypass_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetEQ();

        }

        /// <summary>
        /// Unlike CmdBypass_Click, leaves Section_DATA unchanged and only raises the two bypass
        /// events.
        /// </summary>
        private void chkBypass_Click(object sender, RoutedEventArgs e)
        {
            evnBypass?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.BYPASS);
        }
        private void chkBypass_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetEQ();
        }

        /// <summary>
        /// Writes the default values and this band's default frequency index, and refreshes every
        /// field before raising evnEQreset and evnEQvalueChange with RESET, so handlers read the
        /// new values.
        /// </summary>
        public void ResetEQ()
        {
            Section_DATA.SetEQdata(300, DefaultEQfreq[BandNumber], 0, 0); //set defaule EQ value for Q , Freq , gain 
            updateBand();
            evnEQreset?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.RESET);
        }

        /// <summary>
        /// Stores the chosen index as the EQtype byte and reports EQ_TYPE; for index 1 or 2 it then
        /// sets q to 70 and raises the Q events, so listeners receive EQ_TYPE before Q.
        /// </summary>
        private void CboType_DropDownClosed(object sender, EventArgs e)
        {
            Section_DATA.EQtype = (byte)cboType.SelectedIndex;
            evnTypeChange?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.EQ_TYPE);
            if ((cboType.SelectedIndex == 1) || (cboType.SelectedIndex == 2))  // hipass  // lopass
            {
                Section_DATA.q = 70;
                evnEQqChange?.Invoke(this);
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.Q);
            }

        }

        /// <summary>
        /// Right click on the Q spinner sets q directly to 300, refreshes the field and raises both
        /// Q events.
        /// </summary>
        private void SpQ_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Section_DATA.q = 300;
            UpdateQ();
            evnEQqChange?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.Q);
        }
        /// <summary>
        /// Right click on the frequency spinner restores this band's default frequency index from
        /// DefaultEQfreq.
        /// </summary>
        private void SpF_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            Section_DATA.freq_idx = DefaultEQfreq[BandNumber];
            UpdateFreq();
            evnEQfreqChange?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.FREQ);
        }

        /// <summary>
        /// Right click on the gain spinner sets gain directly to 0.
        /// </summary>
        private void SpG_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            Section_DATA.gain = 0;
            UpdateGain();
            evnEQgainChange?.Invoke(this);
            evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.GAIN);
        }

        #endregion
        #region Mouse wheel event 
        /// <summary>
        /// A positive Delta steps up; a zero or negative Delta steps down, one step and one event
        /// per wheel event.
        /// </summary>
        private void spinQ_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {

                Section_DATA.INC(EQ_CMD.Q);
                UpdateQ();
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.Q);
            }
            else
            {
                Section_DATA.DEC(EQ_CMD.Q);
                UpdateQ();
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.Q);
            }
        }

        /// <summary>
        /// Same wheel rule as spinQ_MouseWheel, applied to frequency.
        /// </summary>
        private void spinFreq_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {

                Section_DATA.INC(EQ_CMD.FREQ);
                UpdateFreq();
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.FREQ);
            }
            else
            {
                Section_DATA.DEC(EQ_CMD.FREQ);
                UpdateFreq();
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.FREQ);
            }
            
        }

        /// <summary>
        /// Same wheel rule, applied to gain.
        /// </summary>
        private void spinGain_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {

                Section_DATA.INC(EQ_CMD.GAIN);
                UpdateGain();
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.GAIN);
            }
            else
            {
                Section_DATA.DEC(EQ_CMD.GAIN);
                UpdateGain();
                evnEQvalueChange?.Invoke(BandNumber, EQ_CMD.GAIN);
            }
        }

        #endregion
    }
}
