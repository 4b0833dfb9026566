/*
 * Draws and edits an equalizer curve for one module. CreateEQ builds one EQ_Section_DATA per band
 * plus a Xover_DATA for the high- and low-pass filters, then pushes every band's parameters into
 * an EQfftGenerator that renders into the EQtable drawer. Mouse drags on the drawer come back
 * through EQtable_onFFTMouseMoveEvent, which writes new indices into the hit section and redraws
 * only that slot.
 */
using DSP.Controls.EQfft;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for EQblock.xaml
    /// </summary>
    public partial class EQblock : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both filters default to off. These flags decide whether slots HPFband and LPFband are
        /// drawn and accept mouse edits.
        /// </summary>
        public static readonly DependencyProperty HPFproperty = DependencyProperty.Register( "HPF", typeof(bool), typeof(EQblock), new PropertyMetadata(DefaultHPF));
        public static readonly DependencyProperty LPFproperty = DependencyProperty.Register( "LPF", typeof(bool), typeof(EQblock), new PropertyMetadata(DefaultLPF));

        public bool HPF
        {
            get { return (bool)GetValue(HPFproperty); }
            set { SetValue(HPFproperty, value); }
        }

        public bool LPF
        {
            get { return (bool)GetValue(LPFproperty); }
            set { SetValue(LPFproperty, value); }
        }

        public string bON { get; set; } = "eq_on_small";
        public const bool DefaultHPF = false;
        public const bool DefaultLPF = false;

        private tag_module_header moddata;
        private Xover_DATA XoverSection;
        public int EQbandNum = 0;
        public int[] chLink = new int[0];
        private EQ_Master_DATA eqView;
        private EQdrawer EQcontrol = new EQdrawer();
        private EQfftGenerator fftGen = new EQfftGenerator(33);
        private EQ_Section_DATA[] EQsection = new EQ_Section_DATA[0];
        private int SelEQband = 0;
        /// <summary>
        /// The filter slots sit at the fixed indices 31 and 32, not directly after the last EQ
        /// band.
        /// </summary>
        private int HPFband = 31;
        private int LPFband = 32;


        public EQblock()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        

        /// <summary>
        /// Must run before any update or draw call, because it creates the band sections and the
        /// crossover data. The band count comes from EQ_Master_DATA, and the section array is
        /// resized to that count.
        /// </summary>
        public void CreateEQ(tag_module_header hdr)
        {
            moddata = hdr;
            eqView = new EQ_Master_DATA(moddata);

            this.EQbandNum = eqView.eqBandNum;
            fftGen.setBandNum(EQbandNum);
            // Clears the drawer's filter flag only when both filters are off; nothing here ever
            // sets it.
            if ((HPF == false) && (LPF == false)) 
            {
                    EQtable.isHasHLPF = false;
            }
            // Replaces the drawer created by the field initializer, so all later drawing goes to
            // the XAML EQtable.
            this.EQcontrol = EQtable;
            EQcontrol.BandNumber = EQbandNum;
            Array.Resize(ref EQsection, EQbandNum);
            for (int a = 0; a < EQbandNum; a++) 
            {
                EQsection[a] = new EQ_Section_DATA(moddata, a);
            }
            XoverSection = new Xover_DATA(moddata);
            DrawEQ();
        }

        public void UpdateEQ()
        {
            for (int a = 0; a < EQbandNum; a++)
            {
                EQsection[a].UpdateEQband();
            }
            DrawEQ();
        }

        /// <summary>
        /// Band must be an EQ band below EQbandNum; the filter slots are refreshed through
        /// UpdateXover.
        /// </summary>
        public void UpdateEQ(int Band) 
        {
            EQsection[Band].UpdateEQband();
            DrawEQ(Band);
        }

        public void UpdateXover()
        {
            // Refreshes only the crossover data and redraws nothing; Button_Click follows it with
            // UpdateEQ, which draws.
            XoverSection.UpdateXoverParam();
        }

        /// <summary>
        /// Applies a mouse drag from the drawer. A pkindex at or above EQbandNum is ignored unless
        /// it is slot 31 or 32 and at least one filter is on. With 8 bands, pkindex 10 returns,
        /// while 32 passes when only HPF is on.
        /// </summary>
        private void EQtable_onFFTMouseMoveEvent(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e)
        {
            // Caps Q at index 68, so an incoming 90 becomes 68 while 67 stays 67.
            if (qindex > 67) 
            {
                qindex = 68;
            }
            if (pkindex >= EQbandNum)
            {
                if ((HPF == false) && (LPF == false))
                {
                    return;
                }               
                
                if ((pkindex != HPFband) && (pkindex != LPFband))
                {                   
                    return;
                }
               
            }

            // A negative pkindex changes nothing and draws nothing.
            if (pkindex >= 0) 
            {
                SelEQband = pkindex;
                // freqindex -101 with a qindex other than -100 changes only the Q of an EQ band; qindex -100 with
                // another freqindex changes gain and frequency, or the cutoff on a filter slot.
                // Other pairs change nothing but still redraw.
                if ((freqindex == -101) && (qindex != -100))
                {
                    if (pkindex < EQbandNum)
                    {
                        EQsection[pkindex].q_idx = qindex;
                    }
                }
                else if ((freqindex != -101) && (qindex == -100))
                {
                    if (pkindex < EQbandNum)
                    {
                        EQsection[pkindex].gain_idx = gaindex;
                        EQsection[pkindex].freq_idx = (ushort)freqindex;
                    }
                    else if (pkindex == HPFband)
                    {
                        XoverSection.HPFfreq = (ushort)freqindex;
                    }
                    else if (pkindex == LPFband)
                    {
                        XoverSection.LPFfreq = (ushort)freqindex;
                    }
                }
                // Only the touched slot is pushed again; for a filter slot, both enabled filters
                // are pushed.
                DrawEQ(SelEQband);
            }
        }


        #region private utility
        /// <summary>
        /// Full rebuild: every band's parameters, then the enabled filters, then one render.
        /// </summary>
        private void DrawEQ() 
        { 
            for (int a=  0; a < EQbandNum; a++) 
            {
                fftGen.setEQParam(EQsection[a].EQbandData.param, a, EQcontrol);
            }
            DrawFilter();
            DrawFFT();
        }

        private void DrawEQ(int Band) 
        { 
            if ((Band == HPFband) || (Band == LPFband)) 
            {
                DrawFilter();

            }
            else
            {
                fftGen.setEQParam(EQsection[Band].EQbandData.param,Band, EQcontrol);
            }
            DrawFFT();
        }

        /// <summary>
        /// The adapter is set on the caller's thread. The redraw goes to a worker that invokes
        /// Redraw on the drawer's dispatcher, so this method returns before the curve is repainted.
        /// </summary>
        private void DrawFFT() 
        {
            fftGen.setFFTAdapter(EQcontrol);
            System.Threading.Tasks.Task.Run(() =>
            {
                EQcontrol.Dispatcher.Invoke(() =>
                {
                    EQcontrol.Redraw();
                });
            });
        }

        /// <summary>
        /// Sends each enabled filter into its fixed slot and skips a disabled one.
        /// </summary>
        private void DrawFilter() 
        { 
            if (HPF == true)             
            {
                fftGen.setEQParam(XoverSection.HPFparam.param, HPFband, EQcontrol);
            }
            if (LPF == true) 
            {
                fftGen.setEQParam(XoverSection.LPFparam.param, LPFband, EQcontrol);
            }
        }
        #endregion

        #region Command control
        private void cmdON_Click(object sender, RoutedEventArgs e)
        {

        }

        private void cmdReset_Click(object sender, RoutedEventArgs e)
        {
                  
        }

        /// <summary>
        /// Refreshes the crossover data first, so the single full redraw in UpdateEQ includes the
        /// new filter settings.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpdateXover();
            UpdateEQ();
        }
        #endregion Command control
    }
}
