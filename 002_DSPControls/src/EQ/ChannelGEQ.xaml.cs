/*
 * Hosts a graphic equalizer for one DSP module: a row of GEQband controls, a frequency-response
 * plot (EQfft) and, when EnableXover is set, high- and low-pass crossover filters. Edits come from
 * band knobs (knobBandChange), from dragging on the plot (onfftDrawMouseMove) or from the
 * crossover (XoverChange). Each edit is sent to the DSP through its band or crossover object,
 * redrawn, and announced through evnSectionValueChanged so that other views can follow. Those
 * views call UpdateEQ(band, cmd) to reload and redraw. After an edit, a thread-pool timer waits
 * for edits to stop, then redraws every band and raises FFTUpdate. CreateGEQ must run with a
 * module header before any update or draw method, since those use the band array, generator and
 * master data it builds.
 */
using System;
using System.Threading;
using System.Reflection.Metadata.Ecma335;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.EQfft;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for ChannelGEQ.xaml
    /// </summary>
    public partial class ChannelGEQ : UserControl
    {        
        /// <summary>
        /// Header of the module this control edits; it is passed to every band, master and
        /// crossover object and sent with each evnSectionValueChanged.
        /// </summary>
        private tag_module_header modData;
        private GEQ_Master_DATA GEQ_Master;
        private XOVER_Master_DATA XOVER_Master;
        private EQfftGenerator EQfftGenerator;
        /// <summary>
        /// One GEQband control per band, indexed the same way as the plot's band slots;
        /// CreateEQband rebuilds it whenever GEQband changes.
        /// </summary>
        private GEQband[] GEQbands;

        public event SectionValueChanged evnSectionValueChanged;
        public delegate void SectionValueChanged(tag_module_header hdr,EQ_CMD cmd,int Section);
        public event EQbandChange evnChangeXoverValue;
        public delegate void EQbandChange(int evnBand, EQ_CMD paraChange);

        private static int DefaultGEQband = 15;
        public int GEQband
        {
            get { return (int)GetValue(GEQbandProperty); }
            set { SetValue(GEQbandProperty, value); }
        }
        public static readonly DependencyProperty GEQbandProperty =
        DependencyProperty.Register("GEQband", typeof(int), typeof(ChannelGEQ),
            new FrameworkPropertyMetadata(DefaultGEQband,FrameworkPropertyMetadataOptions.AffectsRender, onEQbandChange));
        /// <summary>
        /// Runs when GEQband takes a new value. Assigning the same value back raises no further
        /// callback, so the real effect is CreateEQband rebuilding the band controls for the new
        /// count.
        /// </summary>
        private static void onEQbandChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelGEQ ctrl = d as ChannelGEQ;
            if (ctrl != null)
            {
                ctrl.GEQband = (int)e.NewValue;
                ctrl.CreateEQband();
            }
        }

        public bool EnableXover
        {
            get { return (bool)GetValue(EnableXoverProperty); }
            set { SetValue(EnableXoverProperty, value); }
        }
        public static readonly DependencyProperty EnableXoverProperty =
        DependencyProperty.Register("EnableXover", typeof(bool), typeof(ChannelGEQ), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));


        #region Language String
        string contON = "";
        string contOFF = "";
        /// <summary>
        /// Loads the ON and OFF button captions from the current resources before refreshing the
        /// bypass button, which displays them; eqOF is read whenever eqON is found.
        /// </summary>
        private void UpdateLang()
        {
            if (FindResource("eqON") != null)
            {
                contON = FindResource("eqON").ToString();
                contOFF = FindResource("eqOF").ToString();
            }
            UpdateBypass();
        }

        /// <summary>
        /// Replaces all local resources with the current theme dictionary, so captions and images
        /// looked up afterwards come from that theme, then reloads the language strings.
        /// </summary>
        public void ThemeChange()
        {
            Resources.Clear();
            Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            UpdateLang();
        }
        #endregion

        public ChannelGEQ()
        {
            InitializeComponent();
        }
        public ChannelGEQ(tag_module_header hdr)
        {
            InitializeComponent();
            modData = hdr;
            // GEQ_Master is still null here, so the bypass update inside ThemeChange changes
            // nothing; the button is set later by UpdateEQ, UpdateBypass or a bypass click.
            ThemeChange();
            CreateGEQ();
        }
        public ChannelGEQ(tag_module_header hdr, bool isXover)
        {
            InitializeComponent();
            modData = hdr;
            ThemeChange();
            // Set before CreateGEQ because CreateGEQ reads EnableXover to decide whether to turn
            // on the filter plot and create XOVER_Master.
            this.EnableXover = isXover;
            CreateGEQ();
        }

        /// <summary>
        /// Binds the control to another module header and rebuilds everything from it.
        /// </summary>
        public void CreateGEQ(tag_module_header hdr, bool isXover)
        {
            modData = hdr;
            this.EnableXover = isXover;
            CreateGEQ();
        }
        /// <summary>
        /// Reads the master data for modData, sizes the band row to its band count, creates a plot
        /// generator for that many bands and hooks the plot's mouse events.
        /// </summary>
        public void CreateGEQ()
        {
            GEQ_Master = new GEQ_Master_DATA(modData);
            bool sameCount = this.GEQband == GEQ_Master.GEQbandNum;
            this.GEQband = GEQ_Master.GEQbandNum;
            // When the count equals the current GEQband, such as 15 on a new control, setting
            // GEQband raises no change callback, so the bands are built here instead; any other
            // count is built by onEQbandChange.
            if (sameCount)
                CreateEQband();

            // Created after GEQband is final, so the generator and the plot are sized to the band
            // count read from the module.
            EQfftGenerator = new EQfftGenerator(GEQband);
            EQfft.BandNumber = GEQband;
            EQfft.DrawQblock = false;
            EQfft.onFFTMouseMoveEvent +=onfftDrawMouseMove;
            EQfft.onFFTMouseUpEvent += onfftMouseUP;

            // XOVER_Master exists only when EnableXover is true; onfftDrawMouseMove uses it
            // without checking that flag.
            if (EnableXover)
            {
                EQfft.isHasHLPF = true;
                XOVER_Master = new XOVER_Master_DATA(modData);
            }
        }
        /// <summary>
        /// Discards the old band controls and creates GEQband new ones, each bound to modData and
        /// its index, with knob changes routed to knobBandChange.
        /// </summary>
        private void CreateEQband()
        {
            GEQbands = new GEQband[GEQband];
            stkBand.Children.Clear();
            for (int i = 0; i < GEQband; i++)
            {
                GEQbands[i] = new GEQband(modData, i);
                GEQbands[i].evnEQvalueChange += knobBandChange;
                stkBand.Children.Add(GEQbands[i]);
            }
        }

        /// <summary>
        /// Shows the on or off style and caption according to the master bypass; does nothing
        /// before CreateGEQ has built GEQ_Master.
        /// </summary>
        public void UpdateBypass()
        {
            if (GEQ_Master == null) return;

            if (GEQ_Master.MasterBypass == kBYPASS.ON)
            {
                cmdBypass.Tag = "eq_on_small";
                cmdBypass.Content = contON;
            }
            else
            {
                cmdBypass.Tag = "eq_off_small";
                cmdBypass.Content = contOFF;
            }
        }
        /// <summary>
        /// Passes the channel link array to the master, to each band and, with the crossover
        /// enabled, to the crossover data.
        /// </summary>
        public void UpdateLink(int[] chl)
        {
            GEQ_Master.chLink = chl;
            for (int i=0;i<GEQband;i++)
            {
                GEQbands[i].UpdateLink(chl);
            }
            if (EnableXover)
            XOVER_Master.chLink = chl;
        }

        /// <summary>
        /// Update when the Device change scene
        /// </summary>
        public void UpdateEQ()
        {
            // Reloads every band and the crossover from device data, then recomputes the whole
            // curve.
            UpdateBypass();
            for (int i = 0; i < GEQband; i++)
            {
                GEQbands[i].GetDSPdata();
            }
            
            if (EnableXover)
            XOVER_Master.GetDSPdata();            
            DrawEQ();
        }
        /// <summary>
        /// Update when the Other control change eq
        /// </summary>
        public void UpdateEQ(int band, EQ_CMD cmd)
        {
            // Commands are tested in this order: reset reloads everything, bypass only restyles
            // the button, FFTUpdate only redraws, filter type and slope reload the crossover and
            // redraw all bands, other crossover commands redraw with the given band selected, and
            // any remaining command reloads that one band.
            if (cmd == EQ_CMD.RESET)
            {
                UpdateEQ();
                return;
            }
            if (cmd == EQ_CMD.MASTER_BYPASS)
            {
                UpdateBypass();
                return;
            }
            if (cmd == EQ_CMD.FFTUpdate)
            {
                DrawEQ();
                return;
            }
            if (cmd == EQ_CMD.HPF_TYPE || cmd == EQ_CMD.LPF_TYPE
                || cmd == EQ_CMD.HPF_SLOPE || cmd == EQ_CMD.LPF_SLOPE)
            {
                if (EnableXover)
                XOVER_Master.GetDSPdata();
                DrawEQ();
                return;
            }
            // Relies on the numeric order of EQ_CMD: every value from HPF_ON to LPF_FREQ counts as
            // a crossover command, while type and slope were already handled above.
            if (cmd >= EQ_CMD.HPF_ON && cmd <= EQ_CMD.LPF_FREQ)
            {
                if (EnableXover)
                XOVER_Master.GetDSPdata();
                DrawEQ(band);
                return;
            }

            // A band index at or beyond the band count, such as a filter slot, skips the band
            // reload and falls through to a full redraw.
            if (band < GEQband)
            {
                GEQbands[band].GetDSPdata();
                DrawEQ(band);
                return;
            }
            DrawEQ();
        }
        public void XoverChange(EQ_CMD cmd)
        {
            if (!EnableXover) return;
            XOVER_Master.GetDSPdata();
            XOVER_Master.SendDataToDSP(cmd);
            // Band stays 0 for any command other than HPF_FREQ or LPF_FREQ, which gives a full
            // redraw; a frequency change instead selects the plot's filter band and starts the
            // delayed full redraw.
            int band = 0;
            if (cmd == EQ_CMD.HPF_FREQ) band = EQfft.HPFband;
            else if (cmd == EQ_CMD.LPF_FREQ) band = EQfft.LPFband;
            if (band == 0)
                DrawEQ();
            else {
                DrawEQ(band);
                TimmerCheck();
            }
            if (evnSectionValueChanged != null)
                evnSectionValueChanged(modData, cmd, band);
        }

        /// <summary>
        /// Releasing the mouse on the plot tells listeners to redraw their own curves.
        /// </summary>
        private void onfftMouseUP(Point px, MouseButtonEventArgs e)
        {
            if (evnSectionValueChanged != null)
                evnSectionValueChanged(modData, EQ_CMD.FFTUpdate, 0);
        }
        /// <summary>
        /// Applies a drag on the plot to band pkindex. One call handles either a Q change or a
        /// frequency-and-gain change; when both or neither value is a sentinel nothing is sent, but
        /// the band is still redrawn.
        /// </summary>
        private void onfftDrawMouseMove(int freqindex, int gaindex, int qindex,int pkindex, MouseEventArgs e)
        {
            // Q indexes above 67 are pinned to 68; for example, 75 becomes 68 before it is sent.
            if (qindex > 67)
                qindex = 68;

            if (pkindex< 0) return;
            //Freq and gain will ignore when they were set to -101
            //Qvalue will ignore when it was set to -100
            if ((freqindex == -101) && (qindex != -100))
            {
                if (GEQbands[pkindex].SendQ(qindex))
                {
                    GEQbands[pkindex].SelfSendEQdata(EQ_CMD.Q_INDEX);
                    if (evnSectionValueChanged != null)
                        evnSectionValueChanged(modData, EQ_CMD.Q_INDEX, pkindex);
                }
            } else if ((freqindex != -101) && (qindex == -100))
            {
                // The plot's HPF and LPF slots are checked before pkindex is used as a GEQ band
                // index, so a drag on a filter handle changes only that crossover frequency and
                // ignores gaindex.
                if (pkindex == EQfft.HPFband)
                {
                    XOVER_Master.HPFfreq = (ushort)freqindex;
                    XOVER_Master.SendDataToDSP(EQ_CMD.HPF_FREQ);
                    if (evnSectionValueChanged != null)
                        evnSectionValueChanged(modData, EQ_CMD.HPF_FREQ, pkindex);
                } else if (pkindex == EQfft.LPFband)
                {
                    XOVER_Master.LPFfreq = (ushort)freqindex;
                    XOVER_Master.SendDataToDSP(EQ_CMD.LPF_FREQ);
                    if (evnSectionValueChanged != null)
                        evnSectionValueChanged(modData, EQ_CMD.LPF_FREQ, pkindex);
                } else
                {
                    // Frequency and gain each decide their own DSP send and event, so one can go
                    // out while the other does not.
                    if (GEQbands[pkindex].SendF((ushort)freqindex))
                    {
                        GEQbands[pkindex].SelfSendEQdata(EQ_CMD.FREQ);
                        if (evnSectionValueChanged != null)
                            evnSectionValueChanged(modData, EQ_CMD.FREQ, pkindex);
                    }
                    if (GEQbands[pkindex].SendG(gaindex))
                    {
                        GEQbands[pkindex].SelfSendEQdata(EQ_CMD.GAIN);
                        if (evnSectionValueChanged != null)
                            evnSectionValueChanged(modData, EQ_CMD.GAIN, pkindex);
                    }
                }
            }
            // Marks the next draw as local so that DrawFFT redraws synchronously.
            SelfDraw = true;
            DrawEQ(pkindex);
        }

        private void DrawEQ()
        {
            for (int i = 0; i < GEQband; i++)
            {
                EQfftGenerator.setEQParam(GEQbands[i].Section_DATA.EQbandData.param, i, EQfft);
            }
            DrawFFT();
        }
        /// <summary>
        /// Loads parameters only for a GEQ band; a filter slot index is just selected for drawing.
        /// </summary>
        private void DrawEQ(int band)
        {
            if (band < GEQband)
                EQfftGenerator.setEQParam(GEQbands[band].Section_DATA.EQbandData.param, band, EQfft);
            EQfft.selBandDraw = (byte)band;
            DrawFFT();
        }
        private void DrawXover()
        {
            // Filter curves are written to plot slots 31 and 32.
            EQfftGenerator.setEQParam(XOVER_Master.HPFband.param, 31, EQfft);
            EQfftGenerator.setEQParam(XOVER_Master.LPFband.param, 32, EQfft);
        }
        /// <summary>
        /// Adds the crossover curves when enabled, hands the generator's result to the plot and
        /// redraws.
        /// </summary>
        private void DrawFFT()
        {
            if (EnableXover)
            DrawXover();

            EQfftGenerator.setFFTAdapter(EQfft);
            // A local edit redraws synchronously on the caller's thread. Otherwise a new thread
            // marshals the redraw back through the Dispatcher, so this method returns before the
            // plot is redrawn. SelfDraw is cleared afterwards, so only the draw that directly
            // follows a local edit is synchronous.
            if (SelfDraw)
                EQfft.Redraw();
            else
            {
                Thread t = new Thread(() => { Dispatcher.Invoke(() => { EQfft.Redraw(); }); });
                t.Start();
                
            }
            SelfDraw = false;
        }

        private bool SelfDraw = false;
        /// <summary>
        /// For RESET, restores the band's default frequency and Q index 42. The frequency comes
        /// from the 31-band table when GEQband is above 15 and from the 15-band table otherwise,
        /// and each value is sent and announced only when its Send call returns true. Any other
        /// command is sent unchanged.
        /// </summary>
        private void knobBandChange(int band, EQ_CMD cmd)
        {
            if (cmd == EQ_CMD.RESET)
            {
                ushort freq = 0;
                if (GEQband > 15)
                    freq = EQconstaint.DefaultGEQfreq31[band];
                else
                    freq = EQconstaint.DefaultGEQfreq15[band];
                if (GEQbands[band].SendF(freq))
                {
                    GEQbands[band].SelfSendEQdata(EQ_CMD.FREQ);
                    if (evnSectionValueChanged != null)
                        evnSectionValueChanged(modData, EQ_CMD.FREQ, band);
                }
                if (GEQbands[band].SendQ(42))
                {
                    GEQbands[band].SelfSendEQdata(EQ_CMD.Q_INDEX);
                    if (evnSectionValueChanged != null)
                        evnSectionValueChanged(modData, EQ_CMD.Q_INDEX, band);
                }
            }
            else {
                GEQbands[band].SelfSendEQdata(cmd);
            }            
            SelfDraw = true;
            DrawEQ(band);
            TimmerCheck();
            // Listeners receive the original command after any FREQ and Q_INDEX events that a
            // reset produced.
            if (evnSectionValueChanged != null)
                evnSectionValueChanged(modData, cmd, band);
        }

        /// <summary>
        /// Timmer control
        /// </summary>
        int tmrCount = 0;
        /// <summary>
        /// Thread-pool timer that delays a full redraw until edits stop; tmrCount is 0 while no
        /// timer runs and otherwise counts ticks since the last edit.
        /// </summary>
        private System.Threading.Timer RenderTimer;
        /// <summary>
        /// The first edit starts the timer with no delay and the configured PLAYBACK_TIMER period,
        /// and later edits only reset the count to 1. Trace: after an edit the count is 1 and each
        /// tick adds 1, so the tick that finds 16 fires the full redraw, roughly 15 to 16 periods
        /// after the last edit.
        /// </summary>
        private void TimmerCheck()
        {
            if (tmrCount == 0)
            {
                RenderTimer = new System.Threading.Timer(new System.Threading.TimerCallback(tmrTick), null, 0, ConfigService.GetInt(ConfigKey.PLAYBACK_TIMER));
                tmrCount++;
            }
            else
            {
                tmrCount = 1;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the redraw and the FFTUpdate event are marshalled to
        /// the UI thread through Dispatcher.Invoke; disposing the timer and zeroing the count lets
        /// the next edit start a new timer.
        /// </summary>
        private void tmrTick(object timState)
        {
            if (tmrCount > 15)
            {
                RenderTimer.Dispose();
                tmrCount = 0;
                Dispatcher.Invoke(() =>
                {
                    DrawEQ();
                    if (evnSectionValueChanged != null)
                        evnSectionValueChanged(modData, EQ_CMD.FFTUpdate, 0);
                });
            }
            else
                tmrCount++;
        }

        /// <summary>
        /// Flips the master bypass, restyles the button and tells listeners.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            GEQ_Master.FlipMasterBypass(true);
            UpdateBypass();
            if (evnSectionValueChanged != null)
                evnSectionValueChanged(modData, EQ_CMD.MASTER_BYPASS, 0);
        }

        public event SyvoRio.lib.ToolsCommand evnTools;
        /// <summary>
        /// Asks for confirmation in a modal box, and only result 0 goes on. The evnTools handler
        /// carries out the reset, then the bands are reloaded from device data and listeners
        /// receive RESET.
        /// </summary>
        private void cmdReset_Click(object sender, RoutedEventArgs e)
        {
            WindowsUI.frmMessageBox frm = new WindowsUI.frmMessageBox();
            frm.showMessage(WindowsUI.typeMessage.Reset);
            frm.ShowDialog();
            if (frm.result == 0)
            {
                if (evnTools != null)
                    evnTools.Invoke(modData, MODULE_TYPE.GEQ, kCOMMAND.RESET);
                UpdateEQ();
                if (evnSectionValueChanged != null)
                    evnSectionValueChanged(modData, EQ_CMD.RESET, 0);
            }
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
                evnTools.Invoke(modData, MODULE_TYPE.GEQ, kCOMMAND.COPY);
        }

        private void mnuPast_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
                evnTools.Invoke(modData, MODULE_TYPE.GEQ, kCOMMAND.PAST);
            // The bands are reloaded whether or not a paste handler is attached.
            UpdateEQ();
        }
        public bool bShowPaste { get; set; }
        /// <summary>
        /// Enables Paste according to ManageDSP.tmp_DSP_Param.GEQ_enable and labels the phase item
        /// to match the plot's current phase mode.
        /// </summary>
        private void cm_Opened(object sender, RoutedEventArgs e)
        {
            bShowPaste = ManageDSP.tmp_DSP_Param.GEQ_enable;
            mnuPaste.IsEnabled = bShowPaste;
            if (EQfft.isPhase)
                mnuShowPhase.Header = "Hide Phase Response";
            else
                mnuShowPhase.Header = "Show Phase Response";
        }

        private void mnuShowPhase_Click(object sender, RoutedEventArgs e)
        {
            EQfft.isPhase = !EQfft.isPhase;
            DrawEQ();
        }

        private bool showEQ = true;
        /// <summary>
        /// Toggles the EQ column between zero width and one star, swapping the expand and collapse
        /// icons.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (showEQ)
            {
                imgShowEQ.Source = (System.Windows.Media.ImageSource)FindResource("icnExpand");
                colEQ.Width = new GridLength(0);
                showEQ = false;
            }
            else
            {
                imgShowEQ.Source = (System.Windows.Media.ImageSource)FindResource("icnCollapse");
                colEQ.Width = new GridLength(1, GridUnitType.Star);
                showEQ = true;
            }
        }
    }
}
