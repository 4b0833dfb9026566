/*
 * Hosts an equalizer panel for one DSP module. It builds one EQband child control per band, feeds
 * the band and crossover parameters into an EQ curve display, and turns knob or curve-drag edits
 * into change events. CreateEQ must run first: it reads the module header, sizes the band arrays
 * and starts the send timer that every later method relies on. Curve drags arrive in
 * onfftDrawMouseMove and pass through SendData, which counts pending changes per kind. The timer
 * callback tmrTick then raises at most one change event per tick, so a fast drag becomes a few
 * device messages instead of one per mouse move.
 */
using System;
using DSP.Controls.EQfft;
using DSP.Controls.WindowsUI;
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using Application = System.Windows.Application;


namespace DSP.Controls.EQ
{
    /// <summary>
    /// ChannelEQknob.xaml 的互動邏輯
    /// </summary>
    public partial class ChannelEQknob8 : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One child control per band, sized to BandNumber in CreateEQ; methods that index it
        /// assume CreateEQ has already run.
        /// </summary>
        private EQband[] knobBand = new EQband[0];
        public delegate void EQbandRedraw(int band);
        public event EQbandRedraw EvnRedrawEQband;
        private int[] _chL = new int[0];
        public int[] chLink 
        {
            get => _chL;
            set => _chL = value;
        }
        private DataParameter EQdataParam = new DataParameter();
        /// <summary>
        /// While true, echoes from child bands (knobBandChange) are ignored, so reloading values
        /// from DSP data does not send them back out as edits.
        /// </summary>
        bool RESupdate = false;

        SyvoRio.lib.kStruct.tag_module_header moddata;

        public delegate void EQbandChange(int evnBand, EQ_CMD paraChange);
        public event EQbandChange EvnChangeEQvalue;
        public event EQbandChange evnChangeXoverValue;
        public event EQbandChange evnChangeEQlink;
        /// <summary>
        /// Default of 4 is replaced by the module's band count in CreateEQ.
        /// </summary>
        public int BandNumber = 4;
        private EQ_Master_DATA eqView;
        private XOVER_Master_DATA XoverData;
        EQfftGenerator EQfftGen;
        public SyvoRio.lib.EQbandParam[] EQbandData = new SyvoRio.lib.EQbandParam[0];

        /// <summary>
        /// Band index of the most recent edit, shared by SendData and tmrTick; the timer sends
        /// pending changes for this band only, so a burst of edits across bands is reported against
        /// the last one.
        /// </summary>
        int tmpPK = 0;

        /// <summary>
        /// SelfDraw true makes DrawFFT redraw on the calling thread; isDrawing stays true until the
        /// redraw finishes, and knobBandChange skips redraws while it is set.
        /// </summary>
        bool SelfDraw = false;
        bool isDrawing = false;

        /// <summary>
        /// Throttles outgoing change events; tmrTick disposes it after a long idle stretch and
        /// SendData creates a new one.
        /// </summary>
        private System.Threading.Timer TickTimmer;

        /// <summary>
        /// Per-kind guards that stop a send from re-entering while the previous event handler for
        /// the same kind is still running.
        /// </summary>
        bool SendingFreq = false;
        bool SendingGain = false;
        bool SendingQ = false;
        bool SendingHPF = false;
        bool SendingLPF = false;
        bool SendingSelfHPF = false;
        bool SendingSelfLPF = false;

        /// <summary>
        /// Counts of edits not yet sent; any nonzero value only means at least one change is
        /// pending, and tmrTick resets it to zero when it sends.
        /// </summary>
        int SelfSendHPF = 0;
        int SelfSendLPF = 0;
        int FreqCount = 0;
        int GainCount = 0;
        int Qcount = 0;
        int HPFcount = 0;
        int LPFcount = 0;
        /// <summary>
        /// 0 means no timer is running; otherwise it counts idle ticks since the last send,
        /// starting at 1.
        /// </summary>
        int tmrCount = 0;



        public static readonly DependencyProperty EQheaderProperty =
            DependencyProperty.Register("EQheader", typeof(string), typeof(ChannelEQknob8), 
                new FrameworkPropertyMetadata("EQ", FrameworkPropertyMetadataOptions.AffectsRender, onEQheaderChange));

        private static void onEQheaderChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public string EQheader
        {
            get { return (string)GetValue(EQheaderProperty); }
            set { SetValue(EQheaderProperty, value); }
        }


        public static readonly DependencyProperty EQshelvProperty =
            DependencyProperty.Register("EQshelv", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onEQshelvChange));

        private static void onEQshelvChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Shows the low and high shelf checkboxes only when shelving is enabled.
            ChannelEQknob8? crossknob = obj as ChannelEQknob8;
            if (crossknob != default(ChannelEQknob8))
            {
                crossknob.EQshelv = (bool)args.NewValue;
                if (crossknob.EQshelv == true)
                {
                    crossknob.chkLsh.Visibility = Visibility.Visible;
                    crossknob.chkHsh.Visibility = Visibility.Visible;
                }
                else
                {
                    crossknob.chkLsh.Visibility = Visibility.Collapsed;
                    crossknob.chkHsh.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool EQshelv
        {
            get { return (bool)GetValue(EQshelvProperty); }
            set { SetValue(EQshelvProperty, value); }
        }

        public static readonly DependencyProperty SelfSendEQdataProperty =
            DependencyProperty.Register("SelfSendEQdata", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onSelfSendEQdataChange));

        private static void onSelfSendEQdataChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ChannelEQknob8? crossknob = obj as ChannelEQknob8;
            if (crossknob != default(ChannelEQknob8))
            {
                crossknob.SelfSendEQdata = (bool)args.NewValue;
            }
        }

        public bool SelfSendEQdata
        {
            get { return (bool)GetValue(SelfSendEQdataProperty); }
            set { SetValue(SelfSendEQdataProperty, value); }
        }


        public static readonly DependencyProperty EQHproperty =
            DependencyProperty.Register("EQH", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onEQHChange));

        private static void onEQHChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ChannelEQknob8? crossknob = obj as ChannelEQknob8;
            if (crossknob != default(ChannelEQknob8))
            {
                crossknob.EQH = (bool)args.NewValue;
            }
        }


        public bool EQH
        {
            get { return (bool)GetValue(EQHproperty); }
            set { SetValue(EQHproperty, value); }
        }
        

        public static readonly DependencyProperty MasterBypassProperty =
            DependencyProperty.Register("MasterBypass", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, onMasterBypassChange));

        private static void onMasterBypassChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ChannelEQknob8? EQknob = obj as ChannelEQknob8;

            if (EQknob != default(ChannelEQknob8))
            {
                EQknob.MasterBypass = (bool)args.NewValue;
                // Turning MasterBypass off hides the enable button by setting bEnableEQ to
                // "Collapsed" directly; UpdateBypass applies the same rule later.
                if(EQknob.MasterBypass == false)
                {
                    EQknob.bEnableEQ = "Collapsed";
                    EQknob.OnPropertyChanged("MasterBypass");
                }
            }
        }


        public bool MasterBypass
        {
            get { return (bool)GetValue(MasterBypassProperty); }
            set 
            { 
                SetValue(MasterBypassProperty, value);
            }
        }

        public string bBypassEQcontent { get; set; } = "ON";
        public string bEnableEQ { get; set; } = "eq_off_small";

        public static readonly DependencyProperty TypeFilterProperty =
            DependencyProperty.Register("TYPEfilter", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.AffectsRender, onTypeFilterChange));

        private static void onTypeFilterChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }


        public bool TypeFilter
        {
            get { return (bool)GetValue(TypeFilterProperty); }
            set { SetValue(TypeFilterProperty, value); }
        }
        public static readonly DependencyProperty EnableGainProperty =
            DependencyProperty.Register("EnableGain", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, onEnableGainChange));

        private static void onEnableGainChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public bool EnableGain
        {
            get { return (bool)GetValue(EnableGainProperty); }
            set { SetValue(EnableGainProperty, value); }
        }



        public static readonly DependencyProperty HPFproperty =
            DependencyProperty.Register("HPF", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.AffectsRender, onHPFChange));

        private static void onHPFChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ChannelEQknob8? HPFchangeEvn = obj as ChannelEQknob8;
            if (HPFchangeEvn != default(ChannelEQknob8))
            {
                HPFchangeEvn.HPF = (bool)args.NewValue;
            }

        }


        public static readonly DependencyProperty LPFproperty =
            DependencyProperty.Register("LPF", typeof(bool), typeof(ChannelEQknob8),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.AffectsRender, onLPFChange));

        private static void onLPFChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ChannelEQknob8? LPFchangeEvn = obj as ChannelEQknob8;
            if (LPFchangeEvn != default(ChannelEQknob8))
            {
                LPFchangeEvn.LPF = (bool)args.NewValue;
            }

        }



        public bool HPF
        {
            get { return (bool)GetValue(HPFproperty); }
            set
            {
                SetValue(HPFproperty, value);
            }
        }

        public bool LPF
        {
            get { return (bool)GetValue(LPFproperty); }
            set { SetValue(LPFproperty, value); }
        }



        bool firstDraw = true;
        string bON= "ON";
        string bOFF= "ON";
        /// <summary>
        /// Binding to this instance exposes bBypassEQcontent, bEnableEQ and bShowPaste to the XAML.
        /// </summary>
        public ChannelEQknob8()
        {
            InitializeComponent();

            DataContext = this;
        }

        /// <summary>
        /// Replaces all local resources with the current theme, reloads the ON/OFF captions and
        /// pushes the theme to every band; requires knobBand to be filled by CreateEQ.
        /// </summary>
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            bON = this.FindResource("eqON") as string;
            bOFF = this.FindResource("eqOFF") as string;
            UpdateBypass();
            for (int i = 0; i < BandNumber; i++)
            {
                knobBand[i].ThemeChange();
            }
        }
        /// <summary>
        /// Runs from CreateEQ; it loads the XAML again, hooks curve dragging to onfftDrawMouseMove
        /// and loads the theme captions.
        /// </summary>
        private void initComp()
        {
            InitializeComponent();
            DataContext = this;

            this.EQfft.onFFTMouseMoveEvent += onfftDrawMouseMove;

            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            bON = this.FindResource("eqON") as string;
            bOFF = this.FindResource("eqOFF") as string;
        }

        /// <summary>
        /// Builds the panel for one module. EQH, HPF, LPF, EnableGain and TypeFilter are read here,
        /// so they must be set before this call.
        /// </summary>
        public void CreateEQ(kStruct.tag_module_header hdr)
        {
            initComp();

            moddata = hdr;
            eqView = new EQ_Master_DATA(moddata);
            _chL = eqView.chLink;

            XoverData = new XOVER_Master_DATA(moddata);

            eqView.EQH = this.EQH;
            // The band count comes from the module's EQ data, not from the default field value.
            this.BandNumber = eqView.eqBandNum;

            this.EQfftGen = new EQfftGenerator(BandNumber);

            this.EQfft.BandNumber = BandNumber;

            // Panels with 4 bands or fewer turn off the high-resolution grid lines.
            if (BandNumber < 5)
            {
                this.EQfft.DrawHighResGline = false;
            }


            if ( (!HPF) && (!LPF) )
            {
                EQfft.isHasHLPF = false;
            }

            Array.Resize(ref knobBand, BandNumber);
            Array.Resize(ref EQbandData, BandNumber);

            for (int i = 0; i < BandNumber; i++)
            {
                knobBand[i] = new EQband(moddata, i);
                knobBand[i].EnableGain = EnableGain;
                knobBand[i].evnEQvalueChange += knobBandChange;

                knobBand[i].EQtype = TypeFilter;

                stkEQband.Children.Add(knobBand[i]);
                // Advances a shared progress bar once per band built.
                kStruct.ProcBar.INCtab();
            }

            // Starts ticking at once with a 25 ms period; tmrCount is still 0, so the first
            // SendData replaces this timer with one using the configured command interval.
            TickTimmer = new System.Threading.Timer(tmrTick, null, 0, 25);
        }

        /// <summary>
        /// Applies a channel-link set to EQ data, crossover data and each band, with RESupdate set
        /// so the bands' resulting change notifications are not re-sent.
        /// </summary>
        public void UpdateLink(int[] chl)
        {
            chLink = chl; 
            eqView.chLink = chLink;
            XoverData.chLink = chLink;
            RESupdate = true;
            for (int i = 0; i < BandNumber; i++)
            {
                knobBand[i].UpdateLink(chLink);
            }
            RESupdate= false;
        }

        /// <summary>
        /// Chooses the enable-button state: "Collapsed" when MasterBypass is false, otherwise
        /// "eq_on_small" if the module's master bypass is play and "eq_off_small" if not. The
        /// caption always follows the module state, and the change is raised always for the caption
        /// but for the button state only when it actually changes.
        /// </summary>
        public void UpdateBypass()
        {
            string nextEnable = "eq_off_small";


            if (MasterBypass == false)
                nextEnable = "Collapsed";
            else
            {
                if ((kBYPASS)eqView.MasterBypass == kBYPASS.play)
                {
                    nextEnable = "eq_on_small";
                }
            }

            if ((kBYPASS)eqView.MasterBypass == kBYPASS.play)
            {
                bBypassEQcontent = bON;
            }
            else
            {
                bBypassEQcontent = bOFF;
            }

            OnPropertyChanged("bBypassEQcontent");

            if (bEnableEQ != nextEnable)
            {
                bEnableEQ = nextEnable;
                OnPropertyChanged("bEnableEQ");
            }
        }

        /// <summary>
        /// Reloads every band from DSP data and redraws the whole curve, with echoes suppressed.
        /// </summary>
        public void UpdateEQ()
        {
            RESupdate = true;

            UpdateBypass();


            for (int i = 0; i < BandNumber; i++)
            {
                knobBand[i].GetDSPdata();
            }
            DrawEQ();
            RESupdate = false;
        }

        /// <summary>
        /// Sets every band whose bypass is 0 to 1 and raises a BYPASS event for each band changed,
        /// so bands already at 1 send nothing.
        /// </summary>
        public void CheckPanelEQ()
        {
            for (int i = 0; i < BandNumber; i++)
            {
                if (knobBand[i].Section_DATA.bypass == 0)
                {
                    knobBand[i].Section_DATA.bypass = 1;
                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(i, EQ_CMD.BYPASS);
                    }
                }
            }
        }

        /// <summary>
        /// Single-band reload; a Band of BandNumber or more skips the band read but still redraws
        /// the crossover curves.
        /// </summary>
        public void UpdateEQ(int Band)
        {
            RESupdate = true;
            UpdateBypass();
            if (Band < BandNumber)
            {
                knobBand[Band].GetDSPdata();
            }
            DrawEQ(Band);
            RESupdate= false; 
        }

        /// <summary>
        /// Handles edits made on a band's own knobs. They are sent and, unless a redraw is already
        /// running, redrawn at once on this thread.
        /// </summary>
        void knobBandChange(int band, EQ_CMD cmd)
        {
            if (RESupdate == true)
            { return; }

            SendData(cmd, band);
            if (isDrawing == false)
            {
                SelfDraw = true;
                DrawEQ(band);
            }
        }


        /// <summary>
        /// Handles a drag on the curve display. freqindex -101 with a real qindex is a Q-only drag;
        /// qindex -100 with a real freqindex is a frequency/gain drag. pkindex names the band, and
        /// 31 and 32 stand for the high-pass and low-pass crossover.
        /// </summary>
        void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e)
        {
            // Resets a shared feedback counter on every drag event.
            ConnDSP.FeedBackEnableCount = 0;
            // Q indexes above 67 are clamped to 68, so 67 passes and 90 becomes 68.
            if (qindex > 67)
                qindex = 68;
            if (pkindex < 0)
            {
                return;
            }

            tmpPK = pkindex;

            if ((freqindex == -101) && (qindex != -100))
            {
                // The band's Send methods return true only when the value changed, so unchanged
                // positions queue nothing.
                if ((pkindex < BandNumber) && (knobBand[pkindex].SendQ(qindex)))
                {
                    SendData(EQ_CMD.Q);
                }
            }
            else if ((freqindex != -101) && (qindex == -100))
            {

                if ((pkindex < BandNumber) && (knobBand[pkindex].SendF((ushort)freqindex)))
                {
                    SendData(EQ_CMD.FREQ);
                }

                // The crossover branches run only when this test fails. For example, with 8 bands
                // pkindex 31 fails pkindex < BandNumber and reaches the HPF branch, where the
                // frequency is stored and the crossover listeners get index 8.
                if((pkindex < BandNumber) &&(EnableGain==true))
                {
                    if (knobBand[pkindex].SendG(gaindex))
                    {
                        SendData(EQ_CMD.GAIN);
                    }
                }
                else if (pkindex == 31) // HPF
                {
                    if (XoverData.HPFfreq != (ushort)freqindex)
                    {
                        XoverData.HPFfreq = (ushort)freqindex;
                        if (evnChangeXoverValue != default(EQbandChange))
                        {
                            evnChangeXoverValue(8, EQ_CMD.HPFfreq);
                        }
                        SendData(EQ_CMD.HPF);
                    }
                }
                else if( pkindex == 32) // LPF
                {
                    if (XoverData.LPFfreq != (ushort)freqindex)
                    {
                        XoverData.LPFfreq = (ushort)freqindex;
                        if (evnChangeXoverValue != default(EQbandChange))
                        {
                            evnChangeXoverValue(9, EQ_CMD.LPFfreq);
                        }
                        SendData(EQ_CMD.LPF);
                    }
                }
            }
            // The redraw covers the dragged band; for 31 or 32, DrawEQ(band) updates only the
            // crossover curves.
            SelfDraw = true;
            DrawEQ(pkindex);
        }

        /// <summary>
        /// Full redraw. Band and crossover parameters are pushed into the generator only when the
        /// display is not in multi-line mode; the -1 passed to EvnRedrawEQband means all bands.
        /// </summary>
        void DrawEQ()
        {
            isDrawing = true;

            if(this.EQfft.isSupportMutiLine == false)  // WPF
            {
                for (int i = 0; i < BandNumber; i++)
                {
                    EQfftGen.setEQParam(knobBand[i].Section_DATA.EQbandData.param, i, EQfft);
                    EQbandData[i] = knobBand[i].Section_DATA.EQbandData.param;
                }
                DrawHLPF();
            }

            DrawFFT();

            if (EvnRedrawEQband != null)
                EvnRedrawEQband(-1);
        }


        void DrawEQ(int band)
        {
            isDrawing = true;
            // The first single-band request is turned into one full redraw, so the generator
            // starts with every band's parameters.
            if (firstDraw == true)
            {
                DrawEQ();

                firstDraw= false;
                return;
            }
            if(band < BandNumber)
            {
                EQfftGen.setEQParam(knobBand[band].Section_DATA.EQbandData.param, band, EQfft);
                EQbandData[band] = knobBand[band].Section_DATA.EQbandData.param;
            }
            DrawHLPF();
            DrawFFT();

            if (EvnRedrawEQband != null)
                EvnRedrawEQband(band);
        }

        /// <summary>
        /// The display's crossover flag follows HPF/LPF. Crossover values are reread from DSP data
        /// and drawn in slots 31 and 32, the same indexes the drag handler uses.
        /// </summary>
        private void DrawHLPF()
        {
            if ((HPF == false) && (LPF == false))
            {
                EQfft.isHasHLPF = false;
            }
            else
            {
                EQfft.isHasHLPF = true;
            }


            if (HPF == true)
            {
                XoverData.GetDSPdata();
                EQfftGen.setEQParam(XoverData.HPFband.param, 31, EQfft);
            }
            if (LPF == true)
            {
                XoverData.GetDSPdata();
                EQfftGen.setEQParam(XoverData.LPFband.param, 32, EQfft);
            }
        }
        /// <summary>
        /// Draws on the caller's thread when SelfDraw is set. Otherwise a new thread marshals the
        /// redraw back onto the UI thread through the Dispatcher. SelfDraw is cleared afterwards,
        /// so each request must set it again.
        /// </summary>
        private void DrawFFT()
        {
            EQfftGen.setFFTAdapter(EQfft);

            if (SelfDraw == true)
            {
                EQfft.Redraw();
                isDrawing = false;
            }
            else
            {
                System.Threading.Thread t1 = new System.Threading.Thread(() =>
                {// 线程
                    base.Dispatcher.Invoke(() =>
                    {
                        EQfft.Redraw();
                        isDrawing = false;
                    });// 到UI主线程中执行
                });
                t1.Start();
            }

            SelfDraw = false;
        }

        /// <summary>
        /// Restores every band to defaults: Q 300, gain 0, type 0 and bypass 1. Frequencies come
        /// from DefaultEQfreq for more than 4 bands and from DefaultEQfreq4 otherwise. A DEALLOCATE
        /// event comes first, then Q, FREQ, GAIN and (only with TypeFilter) TYPE per band, with a
        /// pause of the configured command interval after each send.
        /// </summary>
        private void ResetEQ()
        {
            int DeviceCmdSleep = ConfigService.GetInt(ConfigKey.DeviceCmdSleep);
            bool SlowMsg = true;

            tag_eq eqTmp = eqView.eqData;

            if (EvnChangeEQvalue != null)
            {
                EvnChangeEQvalue(0, EQ_CMD.DEALLOCATE);
                if (SlowMsg)
                    System.Threading.Thread.Sleep(DeviceCmdSleep);
            }

            for (int i = 0; i < BandNumber; i++)
            {
                eqTmp.eqSection[i].q = 300;
                if (BandNumber > 4)
                {
                    eqTmp.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq[i];
                }
                else
                {
                    eqTmp.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq4[i];
                }

                eqTmp.eqSection[i].gain = 0;
                eqTmp.eqSection[i].type = 0;
                eqTmp.eqSection[i].bypass = 1;
                // The edited copy is written back after every band, then UpdateEQ reloads and
                // redraws the panel.
                eqView.eqData = eqTmp;

                if (EvnChangeEQvalue != null)
                {
                    EvnChangeEQvalue(i, EQ_CMD.Q);
                    if (SlowMsg)
                        System.Threading.Thread.Sleep(DeviceCmdSleep);

                    EvnChangeEQvalue(i, EQ_CMD.FREQ);
                    if (SlowMsg)
                        System.Threading.Thread.Sleep(DeviceCmdSleep);

                    EvnChangeEQvalue(i, EQ_CMD.GAIN);
                    if (SlowMsg)
                        System.Threading.Thread.Sleep(DeviceCmdSleep);

                    if (TypeFilter)
                    {
                        EvnChangeEQvalue(i, EQ_CMD.TYPE);
                    }
                    if (SlowMsg)
                        System.Threading.Thread.Sleep(DeviceCmdSleep);
                }

                UpdateEQ();
            }
        }


        /// <summary>
        /// Records the target band before queuing, because tmrTick reads it when it sends.
        /// </summary>
        private void SendData(EQ_CMD cmd, int band)
        {
            tmpPK = band;


            SendData(cmd);

        }

        /// <summary>
        /// In normal mode, FREQ/GAIN/Q/HPF/LPF are only counted for the timer to send, while TYPE
        /// is sent at once. In self-send mode, HPF/LPF are counted for the timer's crossover path,
        /// and every other command goes straight through the band's own sender and the change
        /// event.
        /// </summary>
        private void SendData(EQ_CMD cmd)
        {
            if (SelfSendEQdata == false)
            {
                if (cmd == EQ_CMD.FREQ)
                {
                    FreqCount++;
                }
                else if (cmd == EQ_CMD.GAIN)
                {
                    GainCount++;
                }
                else if (cmd == EQ_CMD.Q)
                {
                    Qcount++;
                }
                else if (cmd == EQ_CMD.HPF)
                {
                    HPFcount++;
                }
                else if (cmd == EQ_CMD.LPF)
                {
                    LPFcount++;
                }
                else if (cmd == EQ_CMD.TYPE)
                {
                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(tmpPK, EQ_CMD.TYPE);
                    }
                }

                // Creates a timer only when none is running; its period is the configured command
                // interval.
                if (tmrCount == 0)
                {
                    tmrCount = 1;
                    TickTimmer = new System.Threading.Timer(tmrTick, null, 0, ConfigService.GetInt(ConfigKey.DeviceCmdSleep));
                }

            }
            else // self send , Self send by eqband , eqband use this send module
            {
                if (cmd == EQ_CMD.HPF)
                {
                    SelfSendHPF++;
                }
                else if (cmd == EQ_CMD.LPF)
                {
                    SelfSendLPF++;
                }
                else
                {
                    knobBand[tmpPK].SelfSendEQdata(cmd);
                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(tmpPK, cmd);
                    }
                }
                if (tmrCount == 0)
                {
                    tmrCount = 1;
                    TickTimmer = new System.Threading.Timer(tmrTick, null, 0, ConfigService.GetInt(ConfigKey.DeviceCmdSleep));
                }
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread, so change handlers may be invoked off the UI thread. Each
        /// tick sends at most one kind, in priority order: frequency, gain, Q, HPF, LPF, then the
        /// self-send crossovers. If a drag changes frequency and gain, tick 1 sends FREQ and a
        /// later tick sends GAIN; gain keeps waiting while new frequency edits arrive.
        /// </summary>
        private void tmrTick(object timState)
        {
            if (FreqCount != 0)
            {
                if (SendingFreq == false)
                {
                    SendingFreq= true;
                    FreqCount = 0;
                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(tmpPK, EQ_CMD.FREQ);
                    }
                    SendingFreq= false;
                }
            }
            else if (GainCount != 0)
            {
                if (SendingGain == false)
                {
                    SendingGain = true;
                    GainCount = 0;

                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(tmpPK, EQ_CMD.GAIN);
                    }
                    SendingGain= false;
                }
            }
            else if (Qcount != 0)
            {
                if (SendingQ == false)
                {
                    SendingQ = true;
                    Qcount = 0;

                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(tmpPK, EQ_CMD.Q);
                    }
                    SendingQ= false;
                }
            }
            else if (HPFcount != 0)
            {
                if (SendingHPF == false)
                {
                    SendingHPF = true;
                    HPFcount = 0;

                    if (EvnChangeEQvalue != null)
                    {
                        // Crossover sends use band indexes 8 (high-pass) and 9 (low-pass), not the
                        // display slots 31/32.
                        EvnChangeEQvalue(8, EQ_CMD.HPFfreq);
                    }
                    SendingHPF = false;
                }
            }
            else if (LPFcount != 0)
            {
                if (SendingLPF == false)
                {
                    SendingLPF = true;
                    LPFcount = 0;

                    if (EvnChangeEQvalue != null)
                    {
                        EvnChangeEQvalue(9, EQ_CMD.LPFfreq);
                    }
                    SendingLPF = false;
                }
            }
            else if (SelfSendHPF != 0)
            {
                if (SendingSelfHPF == false)
                {
                    SendingSelfHPF = true;
                    SelfSendHPF = 0;
                    // Self-sent crossover changes are written to the device only for output-side
                    // modules; for other modules the count is just cleared.
                    if (moddata.IOside== IOside.Output)
                    {
                        ManageDSP.OUTPUT_XOVER(moddata, EQ_CMD.HPFfreq);
                    }
                    SendingSelfHPF = false;
                }
            }
            else if (SelfSendLPF != 0)
            {
                if (SendingSelfLPF == false)
                {
                    SendingSelfLPF = true;
                    SelfSendLPF = 0;
                    if (moddata.IOside == IOside.Output)
                    {
                        ManageDSP.OUTPUT_XOVER(moddata, EQ_CMD.LPFfreq);
                    }
                    SendingSelfLPF = false;
                }
            }
            else
            {
                // Once more than 300 ticks pass with nothing pending, the timer is disposed and
                // tmrCount is set back to 0 so SendData will create a new one. At the initial 25
                // ms period that is about 301 × 25 = 7.5 s of idle time.
                if (tmrCount > 300)
                {
                    TickTimmer.Dispose();
                    tmrCount = 0;
                }
                else
                    tmrCount++;
            }

        }

        /// <summary>
        /// Forces the high-pass filter to bypass and tells crossover listeners, using index 8.
        /// </summary>
        public void SetHPFbypass()
        {
            XoverData.HPFbypass = kBYPASS.bypass;
            if (evnChangeXoverValue != default(EQbandChange))
            {
                evnChangeXoverValue(8, EQ_CMD.HPFbypass);
            }
        }

        public void SetXover(EQ_CMD cmd, tag_crossover setData)
        {
            SetXover(cmd);
        }

        /// <summary>
        /// Rereads the crossover from DSP data and maps the command to display slot 31 (HPF), 32
        /// (LPF) or 0 (other commands). Frequency commands go through the throttled SendData path;
        /// bypass and slope go out at once. Crossover listeners are always told, then the whole
        /// curve is redrawn.
        /// </summary>
        public void SetXover(EQ_CMD cmd)
        {
            XoverData.GetDSPdata();

            int band = 0;
            if((cmd == EQ_CMD.HPFfreq) || (cmd == EQ_CMD.HPFbypass) || (cmd == EQ_CMD.HPFslop))
                band = 31;
            else if ((cmd == EQ_CMD.LPFfreq) || (cmd == EQ_CMD.LPFbypass) || (cmd == EQ_CMD.LPFslop))
                band = 32;
            if (cmd == EQ_CMD.HPFfreq)
            {
                SendData(EQ_CMD.HPF);
            }
            else if(cmd == EQ_CMD.LPFfreq)
            {
                SendData(EQ_CMD.LPF);
            }
            else
            {
                if (EvnChangeEQvalue != default(EQbandChange))
                {
                    EvnChangeEQvalue(band, cmd);
                }
            }

            if (evnChangeXoverValue != default(EQbandChange))
            {
                evnChangeXoverValue(band, cmd);
            }
            DrawEQ();
        }



        /// <summary>
        /// Flips the module's master bypass, refreshes the panel, then reports MASTER_BYPASS
        /// against band 0.
        /// </summary>
        private void cmdEnableEQ_Click(object sender, RoutedEventArgs e)
        {
            eqView.FlipMasterBypass(true);
            UpdateEQ();

            if (EvnChangeEQvalue != null)
            {
                EvnChangeEQvalue(0, EQ_CMD.MASTER_BYPASS);
            }
        }

        /// <summary>
        /// Only after the user confirms does it ask the tool handler to reset, then it reloads so
        /// the panel shows the result.
        /// </summary>
        private void cmdReset_Click(object sender, RoutedEventArgs e)
        {


            frmMessageBox frm = new frmMessageBox();
            frm.showMessage(typeMessage.resetEQ);
            frm.ShowDialog();
            if (frm.result == returnValue.OK)
            {
                if (evnTools != null)
                {
                    evnTools(moddata, MODULE_TYPE.EQ, kCOMMAND.RESET);
                }
                UpdateEQ();
            }
        }

        private void chkHsh_Click(object sender, RoutedEventArgs e)
        {

        }

        private void chkLsh_Click(object sender, RoutedEventArgs e)
        {

        }

        public event ToolsCommand evnTools;

        private void SaveEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.EQ, kCOMMAND.SAVE_SINGLE_FILE);
            }
        }

        private void LoadEQ_Click(object sender, RoutedEventArgs e)            
        {
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.EQ, kCOMMAND.LOAD_SINGLE_FILE);
            }
            // The panel reloads even when no tool handler is attached.
            UpdateEQ();
        }


        private void EQcopy(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.EQ, kCOMMAND.COPY);
            }
        }

        private void EQpaste(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.EQ, kCOMMAND.PASTE);
            }
        }

        public bool bShowPaste { get; set; }


        /// <summary>
        /// Paste is offered based on a shared DSP parameter flag, and the phase menu caption
        /// follows the current phase display state.
        /// </summary>
        private void cm_Opened(object sender, RoutedEventArgs e)
        {
            bShowPaste = ManageDSP.tmp_DSP_Param.EQ_enable;
            OnPropertyChanged("bShowPaste");
            if (EQfft.isPhase == true)
            {
                mnuShowPhase.Header = "Hide Phase Response";
            }
            else
            {
                mnuShowPhase.Header = "Show Phase Response";
            }
        }
        /// <summary>
        /// Only the display mode changes, so it redraws with the stored parameters; SelfDraw is
        /// false here, so the redraw goes through the background-thread path.
        /// </summary>
        private void mnuShowPhase_Click(object sender, RoutedEventArgs e)
        {
            EQfft.isPhase = !EQfft.isPhase;
            DrawFFT();
        }
    }
}
