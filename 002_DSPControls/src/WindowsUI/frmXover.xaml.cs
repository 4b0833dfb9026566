/*
 * Window for the crossover (high-pass and low-pass) settings of one output channel. The header
 * passed in picks the channel and where its values live: ManageGroup.arrGroupDevice when GroupID
 * is above zero, otherwise DSPdata.arrDevice by DeviceID. The private HPF/LPF properties read from
 * that channel and write to it and to every channel in chLink. Bypass and type events from the two
 * filter controls update the shared data, send through ManageDSP.OUTPUT_XOVER and raise
 * EvnChangevalue with band 8 for high-pass and 9 for low-pass. SendHPF and SendLPF count requests,
 * and a 25 ms timer sends at most one per tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmXover.xaml
    /// </summary>
    public partial class frmXover : Window
    {
        /// <summary>
        /// Header for the channel being edited; its GroupID, DeviceID and chindex choose every
        /// array element the properties touch.
        /// </summary>
        SyvoRio.lib.kStruct.tag_module_header modData;
        /// <summary>
        /// Linked output channels that receive the same writes. The same array object is handed to
        /// both filter controls. It must not be null when a setter runs, because each setter reads
        /// its Length.
        /// </summary>
        public int[] chLink;
        private SyvoRio.lib.ViewModels.XoverView xovData;
        private SyvoRio.lib.ViewModels.EQ_Master_DATA eqView;
        private int tmpPK;
        /// <summary>
        /// Bypass flag of the high-pass filter. The getter reads only the edited channel. The
        /// setter writes that channel and then each channel in chLink, so if chLink also lists
        /// chindex, that channel is simply written twice.
        /// </summary>
        private byte HPFbypass
        {
            get
            {
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[(modData.GroupID)].OutputData[modData.chindex].XOVER.highpass.bypass;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.bypass;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.bypass = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.bypass = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.bypass = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.bypass = value;
                    }
                }
            }
        }
        /// <summary>
        /// High-pass frequency, read from the edited channel and written to it and every linked
        /// channel in the same way as HPFbypass.
        /// </summary>
        private ushort HPFfreq
        {
            get
            {
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.freq;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.freq;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.freq = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.freq = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.freq = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.freq = value;
                    }
                }
            }
        }
        /// <summary>
        /// High-pass type, stored with the same group/device choice and link fan-out as HPFbypass.
        /// </summary>
        private byte HPFtype
        {
            get
            {
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.type;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.type;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.type = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.type = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.type = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.type = value;
                    }
                }
            }
        }

        /// <summary>
        /// This and the next two properties are the low-pass counterparts of the high-pass ones,
        /// touching XOVER.lowpass instead of XOVER.highpass.
        /// </summary>
        private byte LPFbypass
        {
            get
            {
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.bypass;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.bypass;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.bypass = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.bypass = value;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.bypass = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.bypass = value;
                    }
                }
            }
        }
        private ushort LPFfreq
        {
            get
            {
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.freq;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.freq;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.freq = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.freq = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.freq = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.freq = value;
                    }
                }
            }
        }
        private byte LPFtype
        {
            get
            {
                if (modData.GroupID > 0)
                    return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.type;
                else
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.type;
            }
            set
            {
                if (modData.GroupID > 0)
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.type = value;
                else
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.type = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.type = value;
                        else
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.type = value;
                    }
                }
            }
        }

        private DataParameter EQdataParam = new DataParameter();


        /// <summary>
        /// Raised after a crossover change, carrying the header, the link array, a band number (8
        /// for high-pass, 9 for low-pass) and the command that was sent.
        /// </summary>
        public delegate void EQbandChange(SyvoRio.lib.kStruct.tag_module_header hdr, int[] chl, int band, SyvoRio.lib.kStruct.EQ_CMD paraChange);
        public event EQbandChange EvnChangevalue;

        /// <summary>
        /// InitializeComponent comes first so ctrHPF and ctrLPF exist before they receive the link
        /// array and build their curves from the header. The link array comes from the EQ view
        /// model built from the same header. The timer started here ticks every 25 ms from the
        /// start, while tmrCount is still 0.
        /// </summary>
        public frmXover(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            this.modData = hdr;
            eqView = new SyvoRio.lib.ViewModels.EQ_Master_DATA(modData);
            xovData = new SyvoRio.lib.ViewModels.XoverView(modData);
            chLink = eqView.chLink;
            ctrHPF.chLink = chLink;
            ctrLPF.chLink = chLink;
            ctrHPF.CreateXover(modData);
            ctrLPF.CreateXover(modData);
            TickTimmer = new System.Threading.Timer(tmrTick, null, 0, 25);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The channel is shown 1-based: chindex 0 shows "1" and sets the title to "XOVER CH
            // 1".
            txtCH.Text = (modData.chindex + 1).ToString();
            this.Title = "XOVER CH " + txtCH.Text;
            UpdateXover();
        }

      
        public void UpdateXover()
        {
            
            this.Dispatcher.Invoke(() =>
            {
                return;
            });

        }
        public void UpdateLink()
        {
            // Replaces the array reference held here and in both filter controls. Setters and events
            // use the new one from then on.
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(modData);
            ctrHPF.chLink = chLink;
            ctrLPF.chLink = chLink;
        }
        private void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e)
        {

            // Sets ConnDSP.FeedBackEnableCount to zero on every mouse move over the plot.
            SyvoRio.lib.ConnDSP.FeedBackEnableCount = 0;

            // Q indices above 67 are clamped to 68; for example, 90 becomes 68.
            if (qindex > 67)
                qindex = 68;
        }

        /// <summary>
        /// Toggles the high-pass bypass: 0 becomes 1 and any other value becomes 0, written to the
        /// channel and its links.
        /// </summary>
        private void ctrHPF_evnBypass(int type)
        {
            if (HPFbypass == 0)
                HPFbypass = 1;
            else
                HPFbypass = 0;
            // The send comes after the setter, so the command is issued once the toggled value is
            // stored on every linked channel.
            SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_HPF_BYPASS);
            UpdateXover();
            if (EvnChangevalue != null)
                EvnChangevalue(modData, chLink, 8, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_HPF_BYPASS);
        }

        private void ctrHPF_evnEQfreqChange(int type)
        {
            
        }

        private int HPFcount;
        private int LPFcount;
        private int tmrCount;
        private System.Threading.Timer TickTimmer;
        

        /// <summary>
        /// A type change only raises EvnChangevalue with band 8; no OUTPUT_XOVER call is made here.
        /// </summary>
        private void ctrHPF_evnTypeChange(int type)
        {

            if (EvnChangevalue != null)
                EvnChangevalue(modData, chLink, 8, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_HPF_TYPE);

           

        }

        /// <summary>
        /// Same toggle, send and notify sequence as the high-pass bypass, but with band 9 and the
        /// low-pass commands.
        /// </summary>
        private void ctrLPF_evnBypass(int type)
        {
            if (LPFbypass == 0)
                LPFbypass = 1;
            else
                LPFbypass = 0;
            SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_LPF_BYPASS);
            UpdateXover();
            if (EvnChangevalue != null)
                EvnChangevalue(modData, chLink, 9, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_LPF_BYPASS);

        }

        private void ctrLPF_evnEQfreqChange(int type)
        {
            
        }

        private void ctrLPF_evnTypeChange(int type)
        {

            if (EvnChangevalue != null)
                EvnChangevalue(modData, chLink, 9, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_LPF_TYPE);

        }
        /// <summary>
        /// Counts a pending high-pass send; several calls between ticks collapse into one
        /// OUTPUT_XOVER call on the next tick.
        /// </summary>
        private void SendHPF()
        {
            HPFcount++;
            // tmrCount is 0 only while no timer runs; it is raised at once so later calls reuse
            // the running timer.
            if (tmrCount == 0)
            {
                tmrCount = 1;
                TickTimmer = new System.Threading.Timer(tmrTick, null, 0, 25);
            }
        }
        /// <summary>
        /// Low-pass twin of SendHPF. Its count is served only on a tick when no high-pass send is
        /// pending.
        /// </summary>
        private void SendLPF()
        {
            LPFcount++;
            if (tmrCount == 0)
            {
                tmrCount = 1;
                TickTimmer = new System.Threading.Timer(tmrTick, null, 0, 25);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, so EvnChangevalue handlers raised here
        /// also run off the UI thread. Each tick sends at most one command, high-pass first. When
        /// both counts are pending, high-pass goes on this tick and low-pass on the next, 25 ms
        /// later.
        /// </summary>
        private void tmrTick(Object timState)
        {
            if (HPFcount > 0)
            {
                HPFcount = 0;
                SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_HPF);
                if (EvnChangevalue != null)
                    EvnChangevalue(modData, chLink, 8, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_HPF);
                return;
            }
            else
            if (LPFcount > 0)
            {
                LPFcount = 0;
                SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_LPF);
                if (EvnChangevalue != null)
                    EvnChangevalue(modData, chLink, 9, SyvoRio.lib.kStruct.EQ_CMD.EQ_XOVER_LPF);
                return;
            }
            // Ticks with nothing to send raise tmrCount; ticks that send return early and do not
            // reset it. Starting from 1 in SendHPF or SendLPF, the 301st idle tick finds tmrCount
            // above 300 and disposes the timer, after about 7.5 s of idle ticks. tmrCount then
            // returns to 0, so the next send starts a new timer.
            if (tmrCount > 300)
            {
                TickTimmer.Dispose();
                tmrCount = 0;
            }
            else
                tmrCount++;
        }

        /// <summary>
        /// Closes the window when the header's exit control fires.
        /// </summary>
        private void frmHeader_evnExit()
        {
            this.Close();
        }

        /// <summary>
        /// DragMove is called only while the left button is down, since WPF throws otherwise; this
        /// lets the window be dragged by its grid.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Minimizes the window when the header's minimize control fires.
        /// </summary>
        private void frmHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
