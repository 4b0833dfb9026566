/*
 * Edits the parametric EQ of one input or output channel, with one EQband control per band feeding
 * a shared EQfft response graph. InitialData must run first, because it builds the band controls,
 * the curve generator and the EQ_Master_DATA that every Update and draw method reads. Changes come
 * from three places: a band's knobs through knobBandChange, dragging on the graph through
 * onfftDrawMouseMove, and the context-menu tools, which pass the work to evnTools listeners and
 * then reload every band. Knob and drag changes are sent by the band itself and reported through
 * evnSectionValueChanged, while the public UpdateEQdata overloads only re-read stored data and
 * redraw.
 */
using SyvoRio;
using SyvoRio.lib;
using SyvoRio.lib.ComDevice;
using SyvoRio.lib.ViewModels;
using DSP.Controls.EQ;
using DSP.Controls.EQfft;
using DSP.Controls.WindowsUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static SyvoRio.lib.kStruct;
using System.Threading;

namespace DSP.Controls.ChannelControl.DSPwindows
{
    public partial class subFrmEQ : Window
    {
        #region======= DECLARE =========
        tag_module_header modData;
        EQ_Master_DATA EQdata;
        int eqBandNum;
        EQfftGenerator EQfftGenerator;
        EQband[] BandSection = new EQband[0];
        public int[] chLink = new int[0];
        /// <summary>
        /// Set to true by user-driven changes so that the next DrawFFT repaints at once; DrawFFT
        /// clears it after every draw.
        /// </summary>
        bool SelfDraw = false;
        #endregion

        public subFrmEQ()
        {
            InitializeComponent();
        }
        public void InitialData(tag_module_header hdr)
        {
            modData = hdr;          
         
            EQdata = new EQ_Master_DATA(modData);
            eqBandNum = EQdata.eqBandNum;

            if (hdr.IOside == IOside.INPUT)
            {
                txtWay.Text = "INPUT";
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                txtWay.Text = "OUTPUT";
            }
            // chindex is zero-based, so index 0 is shown as channel 1.
            txtCH.Text = (hdr.chindex + 1).ToString();

            // Old band controls are removed and the array is resized to the new band count before
            // each band is rebuilt and wired to knobBandChange.
            stkEQband.Children.Clear();
            Array.Resize(ref BandSection, eqBandNum);
            for (int b = 0; b < eqBandNum; b++)
            {
                BandSection[b] = new EQband(modData, b);
                BandSection[b].evnEQvalueChange += knobBandChange;
                BandSection[b].Toplabel = true;
                BandSection[b].EQtype = true;
                stkEQband.Children.Add(BandSection[b]);
            }
            EQfftGenerator = new EQfftGenerator(eqBandNum);
            // With fewer than five bands, for example 3, the reset and preset buttons are hidden
            // and the Medium graph is used; with 5 or more, for example 10, the Large graph is
            // used.
            if (eqBandNum < 5)
            {
                cmdResetEQ.Visibility = Visibility.Collapsed;
                cmdPreset.Visibility = Visibility.Collapsed;
                EQfft.TableStyle = EQtableStyle.Medium;
            }
            else
            {
                EQfft.TableStyle = EQtableStyle.Large;
            }
            EQfft.BandNumber = eqBandNum;
            EQfft.onFFTMouseMoveEvent += onfftDrawMouseMove;
            // The first read and draw come only after the bands and the generator exist, which
            // every Update method relies on.
            UpdateEQdata();
        }
        public delegate void SectionValueChanged(tag_module_header hdr, EQ_CMD cmd, int Section);
        public event SectionValueChanged evnSectionValueChanged;

        public delegate void ValueChanged(tag_module_header hdr, MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;

        /// <summary>
        /// Re-reads the bypass state and every band from stored DSP data, then passes all bands to
        /// the generator for a single redraw.
        /// </summary>
        public void UpdateEQdata()
        {
            UpdateBypass();
            for (int a = 0; a < eqBandNum; a++)
            {
                BandSection[a].GetDSPdata();
            }
            DrawEQ();
        }
        public void UpdateEQdata(int Section)
        {
            BandSection[Section].GetDSPdata();
            DrawEQ(Section);
        }
        /// <summary>
        /// eqall reloads everything, including bypass; any other command re-reads just that
        /// parameter of one band and redraws only that band's curve.
        /// </summary>
        public void UpdateEQdata(int Section, EQ_CMD cmd)
        {
            if (cmd == EQ_CMD.eqall)
            {
                UpdateEQdata();
                return;
            }

            BandSection[Section].GetDSPdata(cmd);
            DrawEQ(Section);
        }
        public void UpdateBypass()
        {
            // Bypass on maps to the off look and every other value maps to the on look, so the
            // button shows whether the EQ is active.
            if ((kBYPASS)EQdata.MasterBypass == kBYPASS.on)
            {
                cmdMasterBypass.Tag = "eq_off_small";
            }
            else
            {
                cmdMasterBypass.Tag = "eq_on_small";
            }
        }
        /// <summary>
        /// Handles a drag on the graph for band pkindex, and a negative pkindex leaves everything
        /// untouched. A freqindex of -101 with a real qindex is a Q-only change, while a real
        /// freqindex with a qindex of -100 sends frequency and then gain; any other combination
        /// sends nothing but still redraws.
        /// </summary>
        private void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e)
        {
            // Q indexes above 67 are pinned to 68, so 90 becomes 68; the -100 marker is below this
            // limit and passes through unchanged.
            if (qindex > 67)
            {
                qindex = 68;
            }
            if (pkindex >= 0)
            {
                if (freqindex == -101 && qindex != -100)
                {
                    // The value is sent and listeners are told only when SendQ returns true, so
                    // each drag step raises at most one event per parameter.
                    if (BandSection[pkindex].SendQ(qindex) == true)
                    {
                        BandSection[pkindex].SelfSendEQdata(EQ_CMD.param_q);
                        if (evnSectionValueChanged != null) evnSectionValueChanged(modData, EQ_CMD.param_q, pkindex);
                    }
                }
                else if (freqindex != -101 && qindex == -100)
                {
                    if (BandSection[pkindex].SendF((ushort)freqindex) == true)
                    {
                        BandSection[pkindex].SelfSendEQdata(EQ_CMD.param_f);
                        if (evnSectionValueChanged != null) evnSectionValueChanged(modData, EQ_CMD.param_f, pkindex);
                    }
                    if (BandSection[pkindex].SendG(gaindex) == true)
                    {
                        BandSection[pkindex].SelfSendEQdata(EQ_CMD.param_g);
                        if (evnSectionValueChanged != null) evnSectionValueChanged(modData, EQ_CMD.param_g, pkindex);
                    }
                }
                // SelfDraw makes DrawFFT repaint immediately, which keeps the curve in step with
                // the pointer.
                SelfDraw = true;
                DrawEQ(pkindex);
            }
        } 
        /// <summary>
        /// A full redraw gives every band's parameters to the generator before making a single
        /// DrawFFT call.
        /// </summary>
        private void DrawEQ()
        {
            for (int a = 0; a < eqBandNum; a++)
            {
                EQfftGenerator.setEQParam(BandSection[a].Section_DATA.EQbandData.param, a, EQfft);
            }
            DrawFFT();
        }
        private void DrawEQ(int band)
        {
            EQfftGenerator.setEQParam(BandSection[band].Section_DATA.EQbandData.param, band, EQfft);
            DrawFFT();
        }
        /// <summary>
        /// Hands the generator's curve to EQfft and then repaints it. User-driven calls redraw
        /// directly; other calls start a thread that marshals Redraw back onto the UI thread with
        /// Dispatcher.Invoke, so the repaint runs after the current UI work instead of inside it.
        /// </summary>
        private void DrawFFT()
        {
            EQfftGenerator.setFFTAdapter(EQfft);
            if (SelfDraw == true)
            {
                EQfft.Redraw();
            }
            else
            {
                Thread thread;
                thread = new Thread(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        EQfft.Redraw();
                    }));
                });
                thread.Start();
            }
            // Reset after either path, so the next draw takes the threaded route unless a user
            // action sets the flag again.
            SelfDraw = false;
        }
        /// <summary>
        /// Wired to each band's knob event in InitialData: the band sends its own change, the curve
        /// is redrawn at once, and then listeners receive the band and the command.
        /// </summary>
        private void knobBandChange(int band, EQ_CMD cmd)
        {
            BandSection[band].SelfSendEQdata(cmd);
            SelfDraw = true;
            DrawEQ(band);
            if (evnSectionValueChanged != null) evnSectionValueChanged(modData, cmd, band);
        }
        /// <summary>
        /// Flips the stored master bypass, refreshes the button, and then reports an EQ_Master
        /// change.
        /// </summary>
        private void cmdMasterBypass_Click(object sender, RoutedEventArgs e)
        {
            EQdata.FlipMasterBypass(true);
            UpdateBypass();

            //---------- EQ All ON/OFF ------------
            if (evnValueChanged != null) evnValueChanged(modData, MODULE_TYPE.EQ_Master);
        }
        public event ToolsCommand evnTools;

        #region ======================== Context Menu ========================
        /// <summary>
        /// Paste is offered only while ManageDSP.tmp_DSP_Param.EQ_enable is true.
        /// </summary>
        private void cm_Opened(object sender, RoutedEventArgs e)
        {
            if (ManageDSP.tmp_DSP_Param.EQ_enable == true) ctxPaste.IsEnabled = true;
            else ctxPaste.IsEnabled = false;
        }
        /// <summary>
        /// Nothing is sent unless the user answers Yes; after the evnTools listeners have acted,
        /// every band is re-read and redrawn.
        /// </summary>
        private void cmdResetEQ_Click(object sender, RoutedEventArgs e)
        {
            frmMessageBox window = new frmMessageBox();
            window.showMessage(typeMessage.ResetEQ);
            window.ShowDialog();
            if (window.result == ResultMessage.Yes)
            {
                if (evnTools != null) evnTools(modData, MODULE_TYPE.EQ_Band, kCOMMAND.resetEQ);
                UpdateEQdata();
            }
        }
        private void cmdPreset_Click(object sender, RoutedEventArgs e)
        {
        }
        private void cmdLoadEQ(object sender, RoutedEventArgs e)
        {
            // Load, paste and reset are each followed by a full reload, so the window shows
            // whatever the listener left in the stored data; save and copy are not followed by a
            // reload.
            if (evnTools != null) evnTools(modData, MODULE_TYPE.EQ_Band, kCOMMAND.LOAD);
            UpdateEQdata();
        }
        private void cmdSaveEQ(object sender, RoutedEventArgs e)
        {
            if (evnTools != null) evnTools(modData, MODULE_TYPE.EQ_Band, kCOMMAND.SAVE);
        }
        private void cmdCopyEQ(object sender, RoutedEventArgs e)
        {
            if (evnTools != null) evnTools(modData, MODULE_TYPE.EQ_Band, kCOMMAND.copyEQ);
        }
        private void cmdPasteEQ(object sender, RoutedEventArgs e)
        {
            if (evnTools != null) evnTools(modData, MODULE_TYPE.EQ_Band, kCOMMAND.PASTE);
            UpdateEQdata();
        }
        #endregion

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
            // DragMove is called only while the left button is down, because it needs a pressed
            // left button.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion
    }
}
