/*
 * Hosts an input and an output EQH editor for one device and relays their edits to the DSP.
 * CtrSetup derives the input and output headers from one header. It builds only the editors the
 * device model has, wires their change events to ManageDSP.SEND_EQ and shows a loading overlay. A
 * one-second DispatcherTimer then polls the device's SceneLoad response; once that is above zero,
 * it refreshes the editors and hides the overlay. File buttons raise events for the owner to
 * handle, then refresh the matching editor.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Timers;
using System.Net.Sockets;
using DSP.Controls;
using SyvoRio;
using SyvoRio.lib;
using SyvoRio.lib.Helpers;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;

namespace DSP.Controls.WindowsUI
{
    public partial class frmDSPicoEQH : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Used for the ID and IP boxes and the file and scene commands. With the parameterless
        /// constructor it stays 0 unless the caller sets it before CtrSetup, while DeviceModel
        /// reads the DeviceID of the header.
        /// </summary>
        public int DeviceID = 0;
        /// <summary>
        /// Handlers receive the device ID and the side to act on, which the buttons below pass as
        /// OUTPUTEQH or INPUTEQH.
        /// </summary>
        public delegate void SaveEQdata(int DeviceID, IOside IOside);
        public event SaveEQdata evnSaveFile;
        public event SaveEQdata evnLoadFile;
        public event SaveEQdata evnSaveCloud;
        public event SaveEQdata evnLoadCloud;
        /// <summary>
        /// modData addresses the output EQH and modDataInput the input EQH of the same device;
        /// both are set from one header in CtrSetup.
        /// </summary>
        tag_module_header modData = new tag_module_header(0);
        tag_module_header modDataInput = new tag_module_header(0);
        /// <summary>
        /// Looked up again on each access, so it follows whatever DeviceID modData holds at that
        /// moment.
        /// </summary>
        Device_Model DeviceModel { get => DSPdata.arrDevice[this.modData.DeviceID].ModelData; }
        /// <summary>
        /// Auto-properties raise no change notification by themselves, so CtrSetup has to announce
        /// these after setting them.
        /// </summary>
        public bool bButtonSaveFile { get; set; }
        public bool bButtonLoadFile { get; set; }
        public bool bButtonSaveCloud { get; set; }
        public bool bButtonLoadCloud { get; set; }
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so its handler can touch controls directly.
        /// StartTimmer starts it, and only SceneLoadtmr stops it.
        /// </summary>
        DispatcherTimer TmrSceneLoad = new DispatcherTimer();


        public frmDSPicoEQH()
        {
            InitializeComponent();
            this.DataContext = this;
            TmrSceneLoad.Tick += SceneLoadtmr;
            TmrSceneLoad.Interval = new TimeSpan(0, 0, 0, 1, 0);
        }

        /// <summary>
        /// Takes DeviceID from the header before CtrSetup runs, so the ID and IP boxes show the
        /// header's device.
        /// </summary>
        public frmDSPicoEQH(tag_module_header hdr)
        {
            InitializeComponent();
            this.DataContext = this;
            TmrSceneLoad.Tick += SceneLoadtmr;
            TmrSceneLoad.Interval = new TimeSpan(0, 0, 0, 1, 0);
            this.DeviceID = hdr.DeviceID;
            this.CtrSetup(hdr);
        }

        /// <summary>
        /// Polls once per second. Until SceneLoad turns positive, the overlay stays and the timer
        /// keeps ticking. A value left above zero by an earlier load ends the wait on the first
        /// tick.
        /// </summary>
        private void SceneLoadtmr(object sender, EventArgs e)
        {
            if (DSPdata.DeviceAr[modData.DeviceID].Response.SceneLoad > 0)
            {
                TmrSceneLoad.Stop();
                this.UpdateEQ();
                borLoading.Visibility = Visibility.Hidden;
            }
        }

        public void CtrSetup(tag_module_header hdr)
        {
            modData = hdr;
            modData.IOside = IOside.EQH;
            modDataInput = hdr;
            modDataInput.IOside = IOside.EQHin;
            bButtonSaveFile = true;
            bButtonLoadFile = true;
            // Only a model with a positive Input_EQH gets an input editor. Otherwise the editor is
            // never created, gets no handler and is hidden along with its grid.
            if (DeviceModel.Input_EQH > 0)
            {
                inEQH.EQH = true;
                inEQH.HPF = false;
                inEQH.LPF = false;
                inEQH.TypeFilter = true;
                // Each call to CtrSetup attaches this handler again, so after a second call every
                // change is forwarded twice; the same holds for the output handler.
                inEQH.EvnChangeEQvalue += InEQH_EvnChangeEQvalue;
                inEQH.CreateEQ(modDataInput);
                grdInput.Visibility = Visibility.Visible;
            }
            else
            {
                grdInput.Visibility = Visibility.Hidden;
                inEQH.Visibility = Visibility.Hidden;
            }

            if (DeviceModel.Output_EQH > 0)
            {
                outEQH.EQH = true;
                outEQH.HPF = false;
                outEQH.LPF = false;
                outEQH.TypeFilter = true;
                outEQH.EvnChangeEQvalue += outEQH_EvnChangeEQvalue;
                outEQH.CreateEQ(modData);
                grdOutput.Visibility = Visibility.Visible;
            }
            else
            {
                grdOutput.Visibility = Visibility.Hidden;
                outEQH.Visibility = Visibility.Hidden;
            }

            this.txtID.Text = this.DeviceID.ToString();
            this.txtDeviceIP.Text = DSPdata.arrDevice[this.DeviceID].devIPstring;

            // The editors exist at this point, but their values are read only when the scene-load
            // poll sees a response.
            StartTimmer();
            this.OnPropertyChanged("bButtonSaveFile");
            this.OnPropertyChanged("bButtonLoadFile");
            this.OnPropertyChanged("bButtonSaveCloud");
            this.OnPropertyChanged("bButtonLoadCloud");
        }

        void StartTimmer()
        {
            borLoading.Visibility = Visibility.Visible;
            TmrSceneLoad.Start();
        }

        /// <summary>
        /// Touches only the editors that CtrSetup created, by testing the same model counts.
        /// </summary>
        public void UpdateEQ()
        {
            if (DeviceModel.Input_EQH > 0)
            {
                inEQH.UpdateEQ();
            }
            if (DeviceModel.Output_EQH > 0)
            {
                outEQH.UpdateEQ();
            }
        }

        /// <summary>
        /// Changes from the input editor go out with modDataInput, so they address the input EQH
        /// and not the output one.
        /// </summary>
        private void InEQH_EvnChangeEQvalue(int evnBand, EQ_CMD paraChange)
        {
            ManageDSP.SEND_EQ(modDataInput, evnBand, paraChange);
        }

        private void outEQH_EvnChangeEQvalue(int evnBand, EQ_CMD paraChange)
        {
            ManageDSP.SEND_EQ(modData, evnBand, paraChange);
        }

        private void UpdateEQ_Click(object sender, RoutedEventArgs e)
        {
            UpdateEQ();
            if (DeviceModel.Input_EQH > 0)
            {
            }
            if (DeviceModel.Output_EQH > 0)
            {
            }
        }

        private void UpdateScene_Click(object sender, RoutedEventArgs e)
        {
            // Clearing SceneLoad first makes the poll wait for the answer to this request rather
            // than end on an older response.
            DSPdata.DeviceAr[DeviceID].Response.SceneLoad = 0;
            ConnDSP.LoadScene(DeviceID);
            StartTimmer();
        }

        /// <summary>
        /// Raises the load event synchronously, then refreshes the output editor so it shows what
        /// the handler loaded. The refresh happens even when no handler is attached.
        /// </summary>
        private void cmdLoadFile_Click(object sender, RoutedEventArgs e)
        {
            if (evnLoadFile != null)
            {
                evnLoadFile(this.DeviceID, IOside.OUTPUTEQH);
            }
            this.outEQH.UpdateEQ();
        }

        private void cmdSaveFile_Click(object sender, RoutedEventArgs e)
        {
            if (evnSaveFile != null)
            {
                evnSaveFile(this.DeviceID, IOside.OUTPUTEQH);
            }
        }

        private void cmdSaveFileInput_Click(object sender, RoutedEventArgs e)
        {
            if (evnSaveFile != null)
            {
                evnSaveFile(this.DeviceID, IOside.INPUTEQH);
            }
        }

        private void cmdLoadFileInput_Click(object sender, RoutedEventArgs e)
        {
            if (evnLoadFile != null)
            {
                evnLoadFile(this.DeviceID, IOside.INPUTEQH);
            }
            this.inEQH.UpdateEQ();
        }

        private void FormHeader_evnExit()
        {
            this.Close();
        }

        /// <summary>
        /// DragMove needs the left button to be down, hence the check.
        /// </summary>
        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

        }

        private void cmdSaveCloud_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cmdLoadCloud_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cmdSaveCloudInput_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cmdLoadCloudInput_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
