/*
 * Slides a compact panel-EQ view up from the bottom edge when an EQ command arrives for a device,
 * and slides it back down after a few idle seconds when isAutoHide is set. UpdateEQ(tag_EQ_cmd) is
 * the entry point. A new device ID or a changed scene leads to a full rebuild or reload of the
 * EQbandMini controls and the plot, while a later command for the same device and scene refreshes
 * and redraws only the addressed band. Command band numbers are shifted down by EQHnum to index
 * the panel bands.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DSP.Controls.EQfft;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for ctrPanelEQ.xaml
    /// </summary>
    public partial class ctrPanelEQ 
    {
        public bool isAutoHide = false;
        private bool isShow = false;
        public tag_module_header moddata;
        private DispatcherTimer tmrPOP = new DispatcherTimer();

        private EQbandMini[] eqBand = new EQbandMini[0];

        private EQfftGenerator EQfftGen;
        /// <summary>
        /// Both counts come from the device's model data and are 0 while no device is selected,
        /// that is, while DeviceID is below 0.
        /// </summary>
        private byte EQHnum { get { return moddata.DeviceID < 0 ? (byte)0 : DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_EQH; } }
        private byte PanelEQnum { get { return moddata.DeviceID < 0 ? (byte)0 : DSPdata.arrDevice[moddata.DeviceID].ModelData.Panel_EQ; } }
        /// <summary>
        /// Seconds counted by tmrPOP since the panel finished showing; each new show request resets
        /// it.
        /// </summary>
        private byte tmrCount;
        /// <summary>
        /// True from the start of the slide-up until the slide-down completes, so repeated show
        /// requests do not restart the animation.
        /// </summary>
        private bool showing = false;
        public bool Updateting = false;
        /// <summary>
        /// False until all bands have been loaded for the current device and scene; while it is
        /// false, any command triggers a full reload.
        /// </summary>
        private bool FirstUpdate=false;
        /// <summary>
        /// SceneLoad value recorded when the device was set up; each command compares against it to
        /// detect a scene change.
        /// </summary>
        int tmpScene = 0;
        public ctrPanelEQ()
        {
            InitializeComponent();
            // Starts with no device, so the first command is always handled as a new device.
            moddata.DeviceID = -1;
            // Pushes the panel below its bottom edge; ActualHeight is still 0 before layout, so
            // Loaded repeats this with the real height.
            Margin = new Thickness(0, 0, 0, -ActualHeight);
            tmrPOP.Tick += tmrPOP_Tick;
            tmrPOP.Interval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// With auto-hide on, the panel hides on the fourth tick after showing: the counts 0, 1 and
        /// 2 pass, and the tick that finds 3 starts the slide-down, about four seconds at the
        /// one-second interval.
        /// </summary>
        private void tmrPOP_Tick(object? sender, EventArgs e)
        {
            if (isAutoHide)
            {
                if (tmrCount > 2)
                {
                    popup_hide();
                    tmrPOP.Stop();
                }
                tmrCount++;
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Margin = new Thickness(0, 0, 0, -ActualHeight);
            Visibility = Visibility.Visible;
        }

        private void popup_show()
        {
            // A show request while the panel is up or sliding only restarts the hide countdown.
            if (showing )
            {
                tmrCount = 0;
                return;
            }
            showing = true;
            ThicknessAnimation slideup = new ThicknessAnimation()
            {
                From = new Thickness(0, 0, 0, -ActualHeight),
                To = new Thickness(0, 0, 0, 0),
                Duration = TimeSpan.FromSeconds(0.2)
            };
            slideup.Completed += popup_show_Completed; ;
            this.BeginAnimation(MarginProperty, slideup);
        }
        private void popup_hide()
        {
            ThicknessAnimation slideDown = new ThicknessAnimation()
            {
                From = new Thickness(0, 0, 0, 0),
                To = new Thickness(0, 0, 0, -ActualHeight),
                Duration = TimeSpan.FromSeconds(500 / 1000.0)
            };
            slideDown.Completed += popup_hide_Completed; ;
            this.BeginAnimation(MarginProperty, slideDown);
        }
        private void popup_show_Completed(object? sender, EventArgs e)
        {
            isShow = true;
            tmrCount = 0;
            tmrPOP.Start();
        }
        private void popup_hide_Completed(object? sender, EventArgs e)
        {
            isShow = false;
            showing = false;

        }

        public void UpdateEQ(kStruct.tag_EQ_cmd updateCMD)
        {
            Updateting = true;
            //New device
            if (moddata.DeviceID != updateCMD.DeviceID)
            {
                FirstUpdate = false;
                moddata.DeviceID = updateCMD.DeviceID;
                moddata.IOside = IOside.EQ_TONE;
                CreateNewDevice();
                UpdateEQ();
                
            }
            else
            {
                // A scene change since setup calls ProcBar.Finish and forces a full reload.
                if (tmpScene!= DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad)
                {
                    kStruct.ProcBar.Finish();
                    FirstUpdate = false;
                }
                // Example: with EQHnum 4, command band 5 maps to panel band 1; a result outside 0
                // to PanelEQnum-1 returns without showing the panel.
                int band = updateCMD.band - EQHnum;
                if (band < 0 || band >= PanelEQnum)
                    return;
                if (FirstUpdate)
                {
                    eqBand[band].UpdateData(updateCMD.cmd);
                    SelfDrawEQ(band);
                }
                else
                    UpdateEQ();
            }
                popup_show();
            Updateting = false;
        }
        /// <summary>
        /// Loads a scene if none is loaded yet, then builds one EQbandMini per panel band, labelled
        /// LOW, MID, HIGH and then BAND n counted from one (index 3 gives BAND 4), and sizes the
        /// plot and the generator to that count.
        /// </summary>
        private void CreateNewDevice()
        {
            if (DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad == 0)
            {
                 ConnDSP.LoadScene(moddata.DeviceID);
            }
            tmpScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
            Array.Resize(ref eqBand, (int)PanelEQnum);
            stkBand.Children.Clear();
            for (int i = 0; i < PanelEQnum; i++)
            {
                eqBand[i] = new EQbandMini(moddata, (byte)i);
                if (i == 0) eqBand[i].BandLabel = "LOW";
                else if (i == 1) eqBand[i].BandLabel = "MID";
                else if (i == 2) eqBand[i].BandLabel = "HIGH";
                else eqBand[i].BandLabel = "BAND " + (i + 1).ToString();
                stkBand.Children.Add(eqBand[i]);
            }
            EQfft.BandNumber = PanelEQnum;
            EQfft.DrawHighResGline = false;
            EQfft.DrawFblock = false;
            EQfft.DrawQblock = false;
            EQfftGen = new EQfftGenerator(PanelEQnum);
            txtModel.Text = DSPdata.arrDevice[moddata.DeviceID].ModelData.ModelName;
            txtName.Text = DSPdata.arrDevice[moddata.DeviceID].devName;
        }
        /// <summary>
        /// Reloads each existing band from device data and redraws the whole curve; bands beyond
        /// the array or still null are skipped.
        /// </summary>
        private void UpdateEQ()
        {
            for (int i = 0; i < PanelEQnum; i++)
            {
                if (i >= eqBand.Length) break;
                if (eqBand[i] != null)
                {
                    eqBand[i].GetDSPdata();
                    eqBand[i].UpdateData(EQ_CMD.EQ_B_CLEAR_DATA);
                }
            }
            FirstUpdate = true;
            SelfDrawEQ();
        }
        private void SelfDrawEQ(int band)
        {
            EQfftGen.setEQParam(eqBand[band].Section_DATA.EQbandData.param, band, EQfft);
            DrawFFT();
        }
        private void SelfDrawEQ()
        {
            for (int i = 0; i < PanelEQnum; i++)
            {
                EQfftGen.setEQParam(eqBand[i].Section_DATA.EQbandData.param, i, EQfft);
            }
            DrawFFT();
        }
        /// <summary>
        /// Queues the redraw on the plot's UI thread from a task, so callers return before the plot
        /// is redrawn.
        /// </summary>
        private void DrawFFT()
        {
            EQfftGen.setFFTAdapter(EQfft);
            Task.Run(() =>
            {
                EQfft.Dispatcher.Invoke(() =>
                {
                    EQfft.Redraw();
                });
            });
        }
    }
}
