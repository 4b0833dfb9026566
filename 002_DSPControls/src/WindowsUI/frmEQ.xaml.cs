/*
 * Edits one channel's parametric EQ and sends each change to the DSP through ManageDSP.SEND_EQ,
 * also raising EvnChangeEQvalue with the channel link. The constructor reads the band count and
 * link from EQ_Master_DATA, builds the header text and starts a thread-pool timer. Window_Loaded
 * then creates one EQparametric per band and reads their values. Band edits reach SendData, which
 * sends type, bypass and master changes at once but only counts frequency, gain and Q changes.
 * tmrTick later sends at most one counted kind per tick. Idle ticks carry out a queued focus or
 * close request and stop the timer after a while; the next counted change restarts it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SyvoRio.lib.ViewModels;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.Helpers;
using static SyvoRio.lib.Helpers.EuMath;
using DSP.Controls.EQ;

namespace DSP.Controls.WindowsUI
{
    public partial class frmEQ : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public string bHeaderWay { get; set; }
        public string bHeaderCH { get; set; }
        public string bHeader { get; set; }
        tag_module_header modData;
        DataParameter EQdataParam = new DataParameter();
        /// <summary>
        /// Channel link passed with every EvnChangeEQvalue. It is set in the constructor, and
        /// UpdateLink replaces it.
        /// </summary>
        int[] chLink;
        /// <summary>
        /// Band count taken from EQ_Master_DATA; it sets the size of EQband.
        /// </summary>
        int BandNumber;
        EQparametric[] EQband;

        public delegate void EQbandChange(tag_module_header hdr, int[] chl, int band, EQ_CMD paraChange);
        public event EQbandChange EvnChangeEQvalue;

        public ObservableCollection<EQ.EQparametric> _EQparametricList { get; set; } = new ObservableCollection<EQ.EQparametric>();
        bool SelfDraw;
        /// <summary>
        /// Request stored by cmdUpdate and carried out on the next idle tick.
        /// </summary>
        MODULE_TYPE ResModule;
        /// <summary>
        /// Index of the band changed last. Every send, immediate or timed, refers to this band, so
        /// a pending count is sent for whichever band was touched most recently.
        /// </summary>
        int tmpPK;

        /// <summary>
        /// Null while stopped; SendData creates it again when a counted change arrives.
        /// </summary>
        System.Threading.Timer TickTimmer;
        /// <summary>
        /// Timer callbacks run on thread-pool threads; tickBusy makes a tick that starts while
        /// another is still running return at once.
        /// </summary>
        bool SendingFreq, SendingGain, SendingQ, SendingHPF, SendingLPF;
        /// <summary>
        /// FreqCount, GainCount and Qcount hold changes not yet sent. SendData raises them and
        /// tmrTick clears them from another thread, hence the Interlocked calls. tmrCount counts
        /// idle ticks.
        /// </summary>
        int FreqCount, GainCount, Qcount, HPFcount, LPFcount, tmrCount, tickBusy;
        EQ_Master_DATA eqView;

        public delegate void SaveEQdata(tag_module_header hdr, EQ_CMD cmd);
        public event SaveEQdata evnEQFile;
        public frmEQ(tag_module_header hdr)
        {
            InitializeComponent();
            this.DataContext = this;
            modData = hdr;

            eqView = new EQ_Master_DATA(modData);
            this.chLink = eqView.chLink;
            BandNumber = eqView.eqBandNum;
            // Any other IOside leaves bHeaderWay null, which concatenates as empty and gives a
            // header such as "EQ  CH 3". For INPUT with chindex 0 the header reads "EQ INPUT CH
            // 1".
            switch (modData.IOside)
            {
                case IOside.INPUT:
                    bHeaderWay = "INPUT";
                    break;
                case IOside.OUTPUT:
                    bHeaderWay = "OUTPUT";
                    break;
                case IOside.PRESET:
                    bHeaderWay = "PRE";
                    break;
            }

            bHeaderCH = (modData.chindex + 1).ToString();
            bHeader = "EQ " + bHeaderWay + " CH " + bHeaderCH;
            this.OnPropertyChanged("bHeaderWay");
            this.OnPropertyChanged("bHeaderCH");
            this.OnPropertyChanged("bHeader");
            // A due time of 0 starts ticking at once on a pool thread, before the window has
            // loaded; the period comes from configuration.
            TickTimmer = new System.Threading.Timer(tmrTick, null, 0, ConfigService.GetInt(ConfigKey.EQ_updatetime));

        }




        /// <summary>
        /// The bands must exist before UpdateEQ runs, because it indexes EQband for each of the
        /// BandNumber bands.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CreateEQCollection();
            UpdateEQ();
        }

        /// <summary>
        /// Each call builds new band objects and subscribes them to knobBandChange. Array.Resize
        /// creates the array while EQband is still null.
        /// </summary>
        private void CreateEQCollection()
        {
            _EQparametricList.Clear();
            Array.Resize(ref EQband, BandNumber);
            for (int i = 0; i < BandNumber; i++)
            {
                EQband[i] = new DSP.Controls.EQ.EQparametric(modData, i);
                EQband[i].evnEQvalueChange += knobBandChange;

                _EQparametricList.Add(EQband[i]);
            }
            this.OnPropertyChanged("_EQparametricList");
        }


        void CreateEQband()
        {
            Array.Resize(ref EQband, BandNumber);
            for (int i = 0; i < BandNumber; i++)
            {
                EQband[i] = new DSP.Controls.EQ.EQparametric(modData, i);
                EQband[i].evnEQvalueChange += knobBandChange;
                this.stkBand.Children.Add(EQband[i]);

                if (EQband[i].Section_DATA.bypass == 0)
                {
                    EQband[i].Section_DATA.bypass = 1;
                    SendData(EQ_CMD.EQ_CMD_BYPASS);
                }
            }
        }

        /// <summary>
        /// Expands a full parametric change into five sends. Type and bypass go out at once, while
        /// gain, frequency and Q only raise counters. With no other activity, the next three ticks
        /// then send FREQ, GAIN and Q in that order, whatever the call order here.
        /// </summary>
        private void knobBandChange(int Band, EQ_CMD cmd)
        {
            tmpPK = Band;
            if (cmd == EQ_CMD.EQ_CMD_PARAMETRIC)
            {
                SendData(EQ_CMD.EQ_CMD_TYPE);
                SendData(EQ_CMD.EQ_CMD_GAIN);
                SendData(EQ_CMD.EQ_CMD_FREQ);
                SendData(EQ_CMD.EQ_CMD_Q);
                SendData(EQ_CMD.EQ_CMD_BYPASS);
            }
            else
            {
                SendData(cmd);

            }
            SelfDrawEQ();
        }

        void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e)
        {
            ConnDSP.FeedBackEnableCount = 0;
            if (qindex > 67) { qindex = 68;}
        }
        private void SelfDrawEQ()
        {
            DrawFFT();
        }

        private void SelfDrawEQ(int band)
        {
            DrawFFT();
        }

        void DrawFFT()
        {
            if (!this.SelfDraw)
            {
                Thread rThread = new Thread(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        return;
                    });
                    return;
                });
                rThread.Start();
            }
            this.SelfDraw = false;
        }

        /// <summary>
        /// EQ_CMD_UPDATE matches no branch in SendData, so it only restarts a stopped timer, which
        /// lets an idle tick act on ResModule.
        /// </summary>
        public void cmdUpdate(MODULE_TYPE cmd)
        {
            this.ResModule = cmd;
            SendData(EQ_CMD.EQ_CMD_UPDATE);
        }

        /// <summary>
        /// Later events carry the refreshed link.
        /// </summary>
        public void UpdateLink()
        {
            chLink = ManageDSP.GetChannelLink(modData);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the refresh synchronously on the UI thread, so the method can be
        /// called from the timer or from other threads. It needs EQband from CreateEQCollection.
        /// </summary>
        public void UpdateEQ()
        {
            this.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < BandNumber; i++)
                {
                    EQband[i].GetDSPdata();
                }
                UpdateBypass();
                SelfDrawEQ();
                return;
            });
        }

        /// <summary>
        /// A band index at or above BandNumber refreshes no band but still updates the bypass icon
        /// and the drawing.
        /// </summary>
        public void UpdateEQ(int band)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (band < BandNumber)
                {
                    EQband[band].GetDSPdata();
                }
                UpdateBypass();
                SelfDrawEQ();
                return;
            });
        }

        void UpdateBypass()
        {
            // Only EQ_ON gives eq_on_small; every other MasterBypass value shows eq_off_small.
            if ((kBYPASS)eqView.MasterBypass == kBYPASS.EQ_ON)
            {
                cmdMasterBypass.Tag = "eq_on_small";
            }
            else
            {
                cmdMasterBypass.Tag = "eq_off_small";
            }
        }

        /// <summary>
        /// Splits commands into immediate sends and counted ones. Counted commands leave updateEQ
        /// true, so a stopped timer is restarted. Immediate ones set it false because the timer has
        /// nothing left to send for them.
        /// </summary>
        public void SendData(EQ_CMD cmd)
        {
            bool updateEQ = true;
            if (cmd == EQ_CMD.EQ_CMD_FREQ)
            {
                Interlocked.Increment(ref FreqCount);
            }
            else if (cmd == EQ_CMD.EQ_CMD_GAIN)
            {
                Interlocked.Increment(ref GainCount);
            }
            else if (cmd == EQ_CMD.EQ_CMD_Q)
            {
                Interlocked.Increment(ref Qcount);
            }
            else if (cmd == EQ_CMD.EQ_CMD_HPF)
            {
                HPFcount++;
            }
            else if (cmd == EQ_CMD.EQ_CMD_LPF)
            {
                LPFcount++;
            }
            else if (cmd == EQ_CMD.EQ_CMD_TYPE)
            {
                ManageDSP.SEND_EQ(modData, tmpPK, EQ_CMD.EQ_CMD_TYPE);
                if (EvnChangeEQvalue != null) { EvnChangeEQvalue(modData, chLink, tmpPK, EQ_CMD.EQ_CMD_TYPE); }
                updateEQ = false;

            }
            else if (cmd == EQ_CMD.EQ_CMD_BYPASS)
            {
                ManageDSP.SEND_EQ(modData, tmpPK, EQ_CMD.EQ_CMD_BYPASS);
                if (EvnChangeEQvalue != null) { EvnChangeEQvalue(modData, chLink, tmpPK, EQ_CMD.EQ_CMD_BYPASS); }
                updateEQ = false;
            }
            else if (cmd == EQ_CMD.EQ_CMD_MASTER)
            {
                // The local master bypass is flipped before the send, then UpdateEQ re-reads the
                // bands and the icon. tmpPK is passed unchanged and is 0 if no band has changed
                // yet.
                eqView.FlipMasterBypass();
                ManageDSP.SEND_EQ(modData, tmpPK, EQ_CMD.EQ_CMD_MASTER);
                UpdateEQ();
                if (EvnChangeEQvalue != null) { EvnChangeEQvalue(modData, chLink, tmpPK, EQ_CMD.EQ_CMD_MASTER); }
                updateEQ = false;
            }
            // TickTimmer is null once the timer has stopped itself. A new timer with due time 0
            // then sends at once. While the timer runs, it picks the counter up.
            if (TickTimmer == null & updateEQ)
            {
                TickTimmer?.Dispose();
                TickTimmer = new System.Threading.Timer(tmrTick, null, 0, ConfigService.GetInt(ConfigKey.EQ_updatetime));
            }
        }
        /// <summary>
        /// Runs on a pool thread. It checks the counters in a fixed order (frequency, gain, Q, HPF,
        /// LPF) and handles only the first non-zero one. ResModule and the stop count are reached
        /// only when all counters are zero. Every exit resets tickBusy.
        /// </summary>
        private void tmrTick(object timState)
        {
            if (Interlocked.CompareExchange(ref tickBusy, 1, 0) != 0) return;
            if (FreqCount > 0)
            {
                if (!SendingFreq)
                {
                    SendingFreq = true;
                    // The counter is zeroed before the send, so changes that arrive during the
                    // send are counted again and go out on a later tick.
                    Interlocked.Exchange(ref FreqCount, 0);
                    ManageDSP.SEND_EQ(modData, tmpPK, EQ_CMD.EQ_CMD_FREQ);
                    if (EvnChangeEQvalue != null) EvnChangeEQvalue(modData, chLink, tmpPK, EQ_CMD.EQ_CMD_FREQ);
                    SendingFreq = false;
                }
            }
            else if (GainCount > 0)
            {
                if (!SendingGain)
                {
                    SendingGain = true;
                    Interlocked.Exchange(ref GainCount, 0);
                    ManageDSP.SEND_EQ(modData, tmpPK, EQ_CMD.EQ_CMD_GAIN);
                    if (EvnChangeEQvalue != null) EvnChangeEQvalue(modData, chLink, tmpPK, EQ_CMD.EQ_CMD_GAIN);
                    SendingGain = false;
                }
            }
            else if (Qcount > 0)
            {
                if (!SendingQ)
                {
                    SendingQ = true;
                    Interlocked.Exchange(ref Qcount, 0);
                    ManageDSP.SEND_EQ(modData, tmpPK, EQ_CMD.EQ_CMD_Q);
                    if (EvnChangeEQvalue != null) EvnChangeEQvalue(modData, chLink, tmpPK, EQ_CMD.EQ_CMD_Q);
                    SendingQ = false;
                }
            }
            else if (HPFcount > 0)
            {
                if (!SendingHPF)
                {
                    SendingHPF = true;
                    SendingHPF = false;
                    HPFcount = 0;
                }
            }
            else if (LPFcount > 0)
            {
                if (!SendingLPF)
                {
                    SendingLPF = true;
                    SendingLPF = false;
                    LPFcount = 0;
                }
            }
            else
            {
                // Focus and Close go through the dispatcher because the window belongs to the UI
                // thread. These returns skip the idle count.
                if (ResModule == MODULE_TYPE.MODULE_EDIDT_WINDOW)
                {
                    ResModule = MODULE_TYPE.MODULE_NULL;
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Focus();
                    });
                    tickBusy = 0;
                    return;
                }
                else if (ResModule == MODULE_TYPE.MODULE_CLOSE_WINDOW)
                {
                    ResModule = MODULE_TYPE.MODULE_NULL;
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Close();
                    });
                    tickBusy = 0;
                    return;
                }

                // The timer stops itself on the 302nd idle tick since it started, about 6 s at a
                // 20 ms period. Setting TickTimmer to null lets the next SendData start a new timer.
                if (tmrCount > 300)
                {
                    TickTimmer.Dispose();
                    tmrCount = 0;
                    TickTimmer = null;
                    tickBusy = 0;
                    return;
                }
                // tmrCount is not reset when a send happens, so busy ticks between idle ones do
                // not delay the stop.
                tmrCount++;
            }
            tickBusy = 0;
        }

        private void frmHeader_evnExit()
        {
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void frmHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }

        private void cmdMasterBypass_Click(object sender, RoutedEventArgs e)
        {
            SendData(EQ_CMD.EQ_CMD_MASTER);
        }

        public event ToolsCommand evnTools;
        /// <summary>
        /// The reset itself is left to the evnTools handler, which runs synchronously. UpdateEQ
        /// then reads the values back, whether or not a handler is attached.
        /// </summary>
        private void cmdResetEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools(modData, MODULE_TYPE.EQ, kCOMMAND.TOOL_RESET);
            }
            UpdateEQ();
        }

        /// <summary>
        /// The file handler runs first, then the bands are re-read so the window shows the loaded
        /// values.
        /// </summary>
        private void cmdLoadEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnEQFile != null)
            {
                evnEQFile(this.modData, EQ_CMD.Load);
            }
            UpdateEQ();
        }

        /// <summary>
        /// Saving changes no band values here, so no refresh follows.
        /// </summary>
        private void cmdSaveEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnEQFile != null)
            {
                evnEQFile(this.modData, EQ_CMD.Save);
            }

        }
    }
}
