using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DSP.Controls.Device;
using DSP.Controls.Themes;
using DSP.Controls.WindowsUI;
using Digit_DSP_wpf.DSPcontrol;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Editor window of one PicoRack device, or of a device group when the header's GroupID is
    /// above 0: one input strip per DSP input and one PicoRackEditor per DSP output. It runs on its
    /// own thread; commands from the main window are left in cmdUpdate and handled on the next
    /// tick of this window's timer.
    /// </summary>
    public partial class frmPicoRACK : Window
    {
        /// <summary>
        /// Raised by an editor's Save and Load buttons; the main window opens the file dialogs.
        /// </summary>
        public event PicoRackEditor.CtrFileSaveLoad evnSaveFile;
        public event PicoRackEditor.CtrFileSaveLoad evnLoadFile;
        public event ToolsCommand evnTools;
        /// <summary>
        /// True once the channel editors exist, so channel data replies can be handed to them.
        /// </summary>
        public bool StartingUP = false;

        private kStruct.tag_module_header moddata;
        private PicoRackEditor[] ctrOutput = new PicoRackEditor[0];
        private ctrInputSection[] ctrInput = new ctrInputSection[0];
        private frmEQ[] inputEQfrm = new frmEQ[0];
        private DispatcherTimer UpdateCtrVU = new DispatcherTimer();
        private MODULE_TYPE DSP_MODULE = MODULE_TYPE.NONE;
        private IOside DSP_IOSIDE = IOside.OUTPUT;
        private int CurrentScene = 0;
        private int tmpInputGainRES = 0;

        public frmPicoRACK(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
            if (moddata.GroupID > 0)
            {
                Title = ManageGroup.arrGroupDevice[moddata.GroupID].Name;
            }
            else
            {
                Title = DSPdata.arrDevice[moddata.DeviceID].devName;
                // The scene is read again so the editors show the device's current values; the
                // reply moves the scene counter, which the timer follows.
                CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
                ConnDSP.LoadSceneAsync(moddata.DeviceID);
            }
            txtDevName.Text = Title;
            frmHeader.evnExit += FormHeader_evnExit;
            frmHeader.evnMinisize += FormHeader_evnMinisize;
            frmHeader.evnMaximize += FormHeader_evnMaximize;

            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            ThemeControl.evnThemeChangeX += ThemeChange;

            UpdateCtrVU.Tick += updateVU_Tick;
            UpdateCtrVU.Interval = ConfigService.FloodTime;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CreateChannel();
            UpdateCtrVU.Start();
        }

        private void CreateChannel()
        {
            ProcBar.INCtab();
            ctrInput = ctrInputSection.CreateStrips(moddata, stkInput, ctrInputEQ, ctrInputDataChange);
            Array.Resize(ref inputEQfrm, ctrInput.Length);
            int outputNum = DSPdata.GetOutputPort(moddata);
            Array.Resize(ref ctrOutput, outputNum);
            for (int i = 0; i < outputNum; i++)
            {
                ctrOutput[i] = new PicoRackEditor();
                ctrOutput[i].CreateChannel(new kStruct.tag_module_header(moddata.DeviceID, i, moddata.GroupID, IOside.OUTPUT));
                ctrOutput[i].evnDataChange += ctrOutputDataChange;
                ctrOutput[i].evnEQchange += ctrOutputEQchange;
                ctrOutput[i].evnTools += cmd_evnTools;
                stkOutput.Children.Add(ctrOutput[i]);
                ProcBar.INCtab();
            }
            UpdateFRM();
            StartingUP = true;
            ProcBar.Finish();
        }

        private void UpdateFRM()
        {
            for (int i = 0; i < ctrInput.Length; i++)
            {
                ctrInput[i].UpdateModeule(MODULE_TYPE.ATTNAPAN);
            }
            for (int i = 0; i < ctrOutput.Length; i++)
            {
                ctrOutput[i].UpdateData(MODULE_TYPE.ALL_DATA);
            }
        }

        private void updateVU_Tick(object sender, EventArgs e)
        {
            if (ClosedStart)
            {
                Close();
                return;
            }
            if (moddata.GroupID == 0)
            {
                // A new scene refreshes every editor; the meters wait for the next tick.
                if (CurrentScene != DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad)
                {
                    CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
                    UpdateFRM();
                    return;
                }
                // An input gain reply only moves the device's InputGain counter.
                if (tmpInputGainRES != DSPdata.DeviceAr[moddata.DeviceID].Response.InputGain)
                {
                    tmpInputGainRES = DSPdata.DeviceAr[moddata.DeviceID].Response.InputGain;
                    ctrInputSection.UpdateStrips(ctrInput, inputEQfrm, MODULE_TYPE.GAIN);
                }
                for (int i = 0; i < ctrInput.Length; i++)
                {
                    ctrInput[i].LoadVU();
                }
                for (int i = 0; i < ctrOutput.Length; i++)
                {
                    ctrOutput[i].UpdateVU(DSPdata.arrDevice[moddata.DeviceID].DSPlevel);
                }
            }
            UpdateRes();
        }

        /// <summary>
        /// Handles the command left by cmdUpdate. Only one is held at a time, so a later cmdUpdate
        /// replaces one not handled yet.
        /// </summary>
        private void UpdateRes()
        {
            MODULE_TYPE tmpModule = DSP_MODULE;
            IOside tmpSide = DSP_IOSIDE;
            DSP_MODULE = MODULE_TYPE.NONE;
            DSP_IOSIDE = IOside.OUTPUT;
            if (tmpModule == MODULE_TYPE.NONE)
                return;

            if (tmpModule == MODULE_TYPE.CLOSE)
            {
                UpdateCtrVU.Stop();
                Close();
            }
            else if (tmpModule == MODULE_TYPE.ViewPUTSHOW)
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
            }
            else if (tmpModule == MODULE_TYPE.PORT || tmpModule == MODULE_TYPE.NewSceneUpdateMatrix || tmpModule == MODULE_TYPE.FIRMWAREpgmUPDATE)
            {
                UpdateFRM();
            }
            else if (tmpSide == IOside.INPUT)
            {
                ctrInputSection.UpdateStrips(ctrInput, inputEQfrm, tmpModule);
            }
            else
            {
                for (int i = 0; i < ctrOutput.Length; i++)
                {
                    ctrOutput[i].UpdateData(tmpModule);
                }
            }
        }

        public void cmdUpdate(MODULE_TYPE modType)
        {
            DSP_MODULE = modType;
        }

        public void cmdUpdate(MODULE_TYPE modType, IOside IO)
        {
            DSP_IOSIDE = IO;
            DSP_MODULE = modType;
        }

        /// <summary>
        /// Channel data reply (FIR) for one output channel; it may come from any thread.
        /// </summary>
        public void UpdateRES(SyvoRio.lib.DataStruct.tag_Channel_Data_type typ, IOside side, int chindex)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (side == IOside.OUTPUT && chindex < ctrOutput.Length)
                {
                    ctrOutput[chindex].UpdateData(typ);
                }
            }));
        }

        void ThemeChange(ResourceDictionary theme)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Resources.Clear();
                Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
                for (int i = 0; i < ctrOutput.Length; i++)
                {
                    ctrOutput[i].UpdateData(MODULE_TYPE.THEME_CHANGE);
                }
            }));
        }

        private void ctrOutputDataChange(int[] link, MODULE_TYPE modType)
        {
            for (int i = 0; i < link.Length; i++)
            {
                if (link[i] < ctrOutput.Length)
                {
                    ctrOutput[link[i]].UpdateData(modType);
                }
            }
        }

        private void ctrOutputEQchange(int[] link, int Band, EQ_CMD paraChange)
        {
            // The EQ graph's timer raises this off the UI thread, so the redraw runs on the window's own.
            if (!this.Dispatcher.CheckAccess()) { this.Dispatcher.Invoke(() => ctrOutputEQchange(link, Band, paraChange)); return; }
            for (int i = 0; i < link.Length; i++)
            {
                if (link[i] < ctrOutput.Length)
                {
                    ctrOutput[link[i]].UpdateEQ(Band, paraChange);
                }
            }
        }

        private void ctrInputDataChange(kStruct.tag_module_header hdr, int[] chl, MODULE_TYPE modType)
        {
            ctrInputSection.UpdateStrips(ctrInput, chl, modType);
        }

        private void ctrInputEQ(kStruct.tag_module_header hdr)
        {
            ctrInputSection.OpenEQ(inputEQfrm, hdr, this, cmd_evnTools, InputEQchange);
        }

        private void InputEQchange(kStruct.tag_module_header hdr, int[] chl, int band, EQ_CMD paraChange)
        {
            ctrInputSection.UpdateEQwindows(inputEQfrm, chl, band);
        }

        private void cmd_evnTools(kStruct.tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            // The editors' own Save and Load buttons ask for a channel file.
            if (mod == MODULE_TYPE.HEADER && cmd == kCOMMAND.DIALOG_SAVE)
            {
                evnSaveFile?.Invoke(hdr);
                return;
            }
            if (mod == MODULE_TYPE.HEADER && cmd == kCOMMAND.DIALOG_LOAD)
            {
                evnLoadFile?.Invoke(hdr);
                return;
            }
            evnTools?.Invoke(hdr, mod, cmd);
        }

        #region Header
        private void FormHeader_evnExit()
        {
            this.Close();
        }

        private void FormHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }

        private void FormHeader_evnMaximize()
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        #endregion

        protected override void OnClosed(EventArgs e)
        {
            StartingUP = false;
            UpdateCtrVU.Stop();
            ThemeControl.evnThemeChangeX -= ThemeChange;
            base.OnClosed(e);
        }
    }
}
