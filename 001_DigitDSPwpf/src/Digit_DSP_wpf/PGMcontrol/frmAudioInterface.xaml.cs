/*
 * Edits one audio interface device. Once the window loads, it builds the input strips and the
 * output panel. A timer, running once per FloodTime, then compares the device's response counters
 * with stored copies: a scene change redraws everything, an input gain change redraws the strips'
 * gains, and otherwise the meters are redrawn. cmdUpdate only stores a command in two fields,
 * which the next tick reads and clears on this window's thread. Tools commands from the strips,
 * the EQ windows and the output panel all leave through evnTools.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DSP.Controls.Themes;
using DSP.Controls.WindowsUI;
using Digit_DSP_wpf.DSPcontrol;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Editor window of one audio interface device: one input strip per DSP input and the output
    /// channel panel. It runs on its own thread; commands from the main window are left in
    /// cmdUpdate and handled on the next tick of this window's timer.
    /// </summary>
    public partial class frmAudioInterface : Window
    {
        public event ToolsCommand evnTools;
        private kStruct.tag_module_header moddata;
        private ctrInputSection[] ctrInput = new ctrInputSection[0];
        /// <summary>
        /// Input EQ windows indexed by channel; a slot is null while that channel's window is
        /// closed.
        /// </summary>
        private frmEQ[] inputEQfrm = new frmEQ[0];
        private DispatcherTimer UpdateCtrVU = new DispatcherTimer();
        /// <summary>
        /// Pending command. NONE means nothing waits; the side starts as OUTPUT, so a command
        /// stored without a side goes to the output panel.
        /// </summary>
        private MODULE_TYPE DSP_MODULE = MODULE_TYPE.NONE;
        private IOside DSP_IOSIDE = IOside.OUTPUT;
        private int CurrentScene = 0;
        /// <summary>
        /// Starts at 0, so if the device's InputGain counter is already nonzero, the first tick
        /// also redraws every strip's gain.
        /// </summary>
        private int tmpInputGainRES = 0;

        public frmAudioInterface(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
            Title = DSPdata.arrDevice[moddata.DeviceID].devName;
            txtDevName.Text = Title;
            // The scene is read again; the reply moves the scene counter, which the timer follows.
            CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
            ConnDSP.LoadSceneAsync(moddata.DeviceID);
            frmHeader.evnExit += FormHeader_evnExit;
            frmHeader.evnMinisize += FormHeader_evnMinisize;

            // Dropping the window's own resources before merging the current theme makes the
            // strips and the panel take the theme's styles.
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);

            UpdateCtrVU.Tick += updateVU_Tick;
            UpdateCtrVU.Interval = ConfigService.FloodTime;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ProcBar.INCtab();
            ctrInput = ctrInputSection.CreateStrips(moddata, stkInput, ctrInputEQ, ctrInputDataChange);
            // Sized after the strips exist, so every chindex that OpenEQ receives from a strip has
            // a slot.
            Array.Resize(ref inputEQfrm, ctrInput.Length);
            // The output panel gets a header for channel 0 with group 0, on the output side.
            panelOutput.SetDevicePanel(new kStruct.tag_module_header(moddata.DeviceID, 0, 0, IOside.OUTPUT));
            panelOutput.evnTools += cmd_evnTools;
            UpdateFRM();
            ProcBar.Finish();
            UpdateCtrVU.Start();
        }

        private void UpdateFRM()
        {
            for (int i = 0; i < ctrInput.Length; i++)
            {
                // ATTNAPAN falls into the strip's catch-all branch, which refreshes link, name,
                // gain, mute and phase.
                ctrInput[i].UpdateModeule(MODULE_TYPE.ATTNAPAN);
            }
            panelOutput.UpdateBlockModule(MODULE_TYPE.ALL);
        }

        private void updateVU_Tick(object sender, EventArgs e)
        {
            if (ClosedStart)
            {
                Close();
                return;
            }
            // For example, if SceneLoad goes from 4 to 5, this tick redraws every control and
            // skips the meters, but the pending command below is still handled.
            if (CurrentScene != DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad)
            {
                CurrentScene = DSPdata.DeviceAr[moddata.DeviceID].Response.SceneLoad;
                UpdateFRM();
            }
            else
            {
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
                panelOutput.UpdateVU();
            }

            // The command is copied and cleared before acting on it, so each stored command is
            // handled on one tick only.
            MODULE_TYPE tmpModule = DSP_MODULE;
            IOside tmpSide = DSP_IOSIDE;
            DSP_MODULE = MODULE_TYPE.NONE;
            DSP_IOSIDE = IOside.OUTPUT;
            if (tmpModule == MODULE_TYPE.CLOSE)
            {
                // Stopping first keeps a tick from running against the closing window.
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
            else if (tmpModule == MODULE_TYPE.PORT)
            {
                UpdateFRM();
            }
            // A device reply, handed on by the main window as to frmPicoRACK.
            else if (tmpModule != MODULE_TYPE.NONE && tmpSide == IOside.INPUT)
            {
                ctrInputSection.UpdateStrips(ctrInput, inputEQfrm, tmpModule);
            }
            else if (tmpModule != MODULE_TYPE.NONE)
            {
                panelOutput.UpdateBlockModule(tmpModule);
            }
        }

        /// <summary>
        /// Only one command is held at a time, so a later call replaces one not handled yet.
        /// </summary>
        public void cmdUpdate(MODULE_TYPE modType)
        {
            // Keeps DSP_IOSIDE as it stands, which is OUTPUT after any tick.
            DSP_MODULE = modType;
        }

        public void cmdUpdate(MODULE_TYPE modType, IOside IO)
        {
            DSP_IOSIDE = IO;
            DSP_MODULE = modType;
        }

        private void ctrInputDataChange(kStruct.tag_module_header hdr, int[] chl, MODULE_TYPE modType)
        {
            // chl holds the changed strip's linked channels; channels beyond the strip count are
            // skipped.
            ctrInputSection.UpdateStrips(ctrInput, chl, modType);
        }

        private void ctrInputEQ(kStruct.tag_module_header hdr)
        {
            // If the channel's window is already open, it is only focused.
            ctrInputSection.OpenEQ(inputEQfrm, hdr, this, cmd_evnTools, InputEQchange);
        }

        private void InputEQchange(kStruct.tag_module_header hdr, int[] chl, int band, EQ_CMD paraChange)
        {
            ctrInputSection.UpdateEQwindows(inputEQfrm, chl, band);
        }

        private void cmd_evnTools(kStruct.tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            // Nothing is sent when no one subscribes.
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
            UpdateCtrVU.Stop();
            base.OnClosed(e);
        }
    }
}
