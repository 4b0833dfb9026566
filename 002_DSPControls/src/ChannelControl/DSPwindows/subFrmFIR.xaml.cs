/*
 * Shows and uploads the FIR filter of one channel. InitialData must run first so that FIRtabs
 * holds the tap count that DSPdata gives for this header. Import reads a text file of coefficients
 * into firData, fits it to exactly FIRtabs values and plots its response in EQfft, and Upload then
 * sends firData through ManageDSP. The bypass button keeps no state of its own: it only raises
 * evnButtonTick and evnValueChanged, and the caller sets the button's look back through
 * UpdateBypass.
 */
using SyvoRio;
using SyvoRio.lib;
using DSP.Controls.EQfft;
using DSP.Controls.WindowsUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPwindows
{
    public partial class subFrmFIR : Window
    {
        #region======= DECLARE =========
        SyvoRio.lib.kStruct.tag_module_header modData;
        int FIRtabs;
        EQfftGenerator EQfftGenerator;
        public float[] firData;
        string[] readText;
        #endregion

        public subFrmFIR()
        {
            InitializeComponent();
            EQfftGenerator = new EQfftGenerator(33);
        }
        /// <summary>
        /// Only stores the header and the tap count; nothing is drawn until an import.
        /// </summary>
        public void InitialData(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            modData = hdr;
            FIRtabs = DSPdata.GetFIRtabs(modData);
        }

        public delegate void ButtonTick();
        public event ButtonTick evnButtonTick;

        public delegate void ValueChanged(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;
        /// <summary>
        /// Holds no bypass state itself; listeners decide the new state and call UpdateBypass to
        /// show it.
        /// </summary>
        private void cmdMasterBypass_Click(object sender, RoutedEventArgs e)
        {
            if (evnButtonTick != null) evnButtonTick();
            if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.FIRfilter);
        }
        public void UpdateBypass(kBYPASS bypass)
        {
            if (bypass == kBYPASS.on)
            {
                cmdMasterBypass.Tag = "fir_off";
            }
            else
            {
                cmdMasterBypass.Tag = "fir_on";
            }
        }
        #region ======================== Drap Window ========================
        private void frmHeader_evnExit()
        {
            Close();
        }
        private void frmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion

        /// <summary>
        /// The file holds one float per line, parsed with the current culture. A blank or
        /// non-numeric line stops the import and leaves firData as it was.
        /// </summary>
        private void importFIR(string filePath)
        {
            readText = System.IO.File.ReadAllLines(filePath, System.Text.Encoding.UTF8);
            float[] tmp = new float[readText.Length];
            for (int a = 0; a < readText.Length; a++)
            {
                if (!float.TryParse(readText[a], out tmp[a])) return;
            }
            // firData always ends up with FIRtabs entries, because a longer file is cut and a
            // shorter one is zero-padded. With FIRtabs of 512, a 600-line file keeps its first 512
            // values, and a 300-line file leaves the last 212 entries at zero.
            firData = new float[FIRtabs];
            if (tmp.Length > FIRtabs)
            {
                Array.Copy(tmp, firData, FIRtabs);
            }
            else
            {
                Array.Copy(tmp, firData, tmp.Length);
            }

            UpdateFIRdata();
        }
        private void UpdateFIRdata()
        {
            // With a tap count of zero nothing is drawn; otherwise the floats are widened to
            // double and given to the generator before EQfft repaints.
            if (FIRtabs > 0)
            {
                double[] data = new double[FIRtabs];
                for (int a = 0; a < FIRtabs; a++)
                {
                    data[a] = firData[a];
                }
                EQfftGenerator.setFFTAdapter(EQfft, data, Convert.ToByte(false), 48000);
                EQfft.Redraw();
            }
        }
        private void cmdImportFIR_Click(object sender, RoutedEventArgs e)
        {
            // Only .txt files are offered, and cancelling the dialog leaves the loaded filter
            // unchanged.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "rePhase Text File (*.txt)|*.txt";
            if (dlg.ShowDialog() == true)
            {
                importFIR(dlg.FileName);
            }
        }
        private void cmdUploadDSP_Click(object sender, RoutedEventArgs e)
        {
            // Sends the FIR loaded by Import; before an import there is nothing to send.
            if (firData != null) ManageDSP.OUTPUT_FIR_SEND(modData, firData);
        }
    }
}
