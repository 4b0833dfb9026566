/*
 * Builds and drives one DSP channel strip as a WPF user control. The header given to the
 * constructor yields the device model data and an HA_DATA instance. For the output side,
 * CreateBlockOutput fills stkBlock with blocks chosen by the model's capability counts and wires
 * their events. Edits from blocks and pop-up windows go through BlockEvn, which re-raises them
 * with the current chLink array. Changes made elsewhere come back through BlockUpdate, which picks
 * the blocks and open windows to refresh by module type. At most one pop-up window of each kind is
 * held, and its field is cleared when the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using DSP.Controls.ChannelControl.DSPblock;
using DSP.Controls.ChannelControl.DSPwindows;
using System.ComponentModel;

using System.Runtime.CompilerServices;
using DSP.Controls.ControlBlock;
using static SyvoRio.lib.kStruct;
namespace DSP.Controls.Device 
{
    /// <summary>
    /// ChannelEditer.xaml 的互動邏輯
    /// </summary>
    public partial class ChannelEditer : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the header constructor; the parameterless constructor leaves this,
        /// Device_Model, haData and chLink at their defaults.
        /// </summary>
        SyvoRio.lib.kStruct.tag_module_header modData;
        SyvoRio.lib.kStruct.Device_Model Device_Model;
        /// <summary>
        /// Linked channel set taken from haData; BlockUpdate re-reads it on LINK_CH, and BlockEvn
        /// and BlockEvnEQ forward nothing while it is empty.
        /// </summary>
        public int[] chLink;
        HA_DATA haData;
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ChannelTitle { get; set; } = "";

        /// <summary>
        /// Margin of 2 left and right, given to every block added to stkBlock.
        /// </summary>
        Thickness blkGap = new Thickness(2, 0, 2, 0);
        /// <summary>
        /// Every block is created here as a field, but only some are added to stkBlock; BlockUpdate
        /// and UpdateAll still call into blocks that were never added.
        /// </summary>
        BlockInputSource blkInputSource = new BlockInputSource();
        BlockVU blkVU = new BlockVU();
        BlockVU blkAFLvu = new BlockVU();
        BlockXover blkXover = new BlockXover();
        BlockFIR blkFIR = new BlockFIR();
        BlockEQ blkEQ = new BlockEQ();

        BlockMatrix blkMatrix = new BlockMatrix();
        BlockLink blkLink = new BlockLink();
        BlockMute blkMute = new BlockMute();
        BlockGain blkGain = new BlockGain();
        BlockPhase blkPhase = new BlockPhase();
        BlockDelay blkDelay = new BlockDelay();
        BlockLimiter blkLimiter = new BlockLimiter();


        public ChannelEditer()
        {
            InitializeComponent();
            // The control binds to itself, so XAML bindings resolve against properties such as
            // ChannelTitle.
            this.DataContext = this;
        }

        public ChannelEditer(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            this.DataContext = this;
            modData = hdr;
            // The model's capability counts decide which optional blocks CreateBlockOutput adds.
            Device_Model = SyvoRio.lib.DSPdata.GETmodelData(modData);
            haData = new HA_DATA(modData);
            chLink = haData.chLink;

            // A header that is neither Input nor Output gets no blocks, and ChannelTitle stays
            // empty.
            if (modData.IOside == IOside.Input)
            {
                CreateBlockInput();
            }
            else if (modData.IOside == IOside.Output)
            {
                CreateBlockOutput();
            }
        }

        public void UpdateVU()
        {
            blkVU.UpdateVU();
        }
        #region Block create
        private void CreateBlockInput()
        {
            // chindex is zero-based and shown one-based, so chindex 0 gives "INPUT 1"; the input
            // side only sets the title and leaves stkBlock as declared in XAML.
            ChannelTitle = "INPUT " + (modData.chindex + 1).ToString();
        }

        private void CreateBlockOutput()
        {
            ChannelTitle = "OUTPUT " + (modData.chindex + 1).ToString();
            // Clearing first means the order of the Add calls below alone sets the order of blocks
            // in stkBlock: matrix, link, crossover, EQ, FIR, delay, gain, phase, limiter, VU,
            // mute.
            stkBlock.Children.Clear();
            #region Matrix
            if (Device_Model.Matrix > 0)
            {
                blkMatrix.Margin = blkGap;
                blkMatrix.InitialData(modData);
                stkBlock.Children.Add(blkMatrix);
            }
            #endregion Matrix End

            // The link block is always added and gets the total channel count, so it can offer
            // every channel as a link target.
            blkLink.Margin = blkGap;
            blkLink.evnValueChanged += BlockEvn;
            blkLink.InitialData(modData, haData.TotalChannel);
            stkBlock.Children.Add(blkLink);

            #region Xover
            blkXover.Margin = blkGap;
            blkXover.InitialData(modData);
            blkXover.evnValueChanged += BlockEvn;

            // evnShowFrm opens the crossover window through XoverShow.
            blkXover.evnShowFrm += XoverShow;
            stkBlock.Children.Add(blkXover);
            #endregion Xover End

            #region EQ
            if (Device_Model.Output_EQ > 0)
            {
                blkEQ.Margin = blkGap;
                blkEQ.evnButtonTick += EQtick;
                blkEQ.evnValueChanged += BlockEvn;
                blkEQ.evnShowFrm += EQshow;
                stkBlock.Children.Add(blkEQ);
            }
            #endregion EQ End

            #region FIR
            if (Device_Model.Output_FIR > 0)
            {
                blkFIR.Margin = blkGap;
                blkFIR.evnButtonTick += FIRtick;
                blkFIR.evnValueChanged += BlockEvn;
                blkFIR.evnShowFrm += FIRshow;
                stkBlock.Children.Add(blkFIR);
            }
            #endregion FIR End

            #region Delay
            if (Device_Model.Output_Delay > 0)
            {
                blkDelay.Margin = blkGap;
                blkDelay.InitialData(modData);
                blkDelay.evnValueChanged += BlockEvn;
                stkBlock.Children.Add(blkDelay);
            }
            #endregion Delay End

            #region Gain
            blkGain.Margin = blkGap;
            blkGain.evnValueChanged += BlockEvn;
            blkGain.InitialData(modData);
            stkBlock.Children.Add(blkGain);
            #endregion Gain End

            #region Phase
            blkPhase.Margin = blkGap;
            blkPhase.evnButtonTick += PhaseTick;
            blkPhase.evnValueChanged += BlockEvn;
            stkBlock.Children.Add(blkPhase);
            #endregion PhasEnd

            #region Limiter
            // The limiter block is added when the model has either a peak or an RMS limiter.
            if (((int)Device_Model.Output_limit_peak > 0) || ((int)Device_Model.Output_limit_rms > 0))
            {
                blkLimiter.Margin = blkGap;
                blkLimiter.InitialData(modData);
                blkLimiter.evnValueChanged += BlockEvn;
                blkLimiter.evnShowFrm += LimiterShow;
                stkBlock.Children.Add(blkLimiter);
            }
            #endregion Limiter End
            #region VU Meter
            // The VU block is added only when the model reports an AFL meter, but UpdateVU still
            // calls blkVU whether or not it was added.
            if (Device_Model.Output_VU_afl > 0)
            {
                blkVU.Margin = blkGap;
                blkVU.CreateVU(modData, true);
                stkBlock.Children.Add(blkVU);
            }
            #endregion VU Meter End
            #region Mute
            // Mute is added last.
            blkMute.Margin = blkGap;
            blkMute.evnButtonTick += MuteTick;
            blkMute.evnValueChanged += BlockEvn;
            stkBlock.Children.Add(blkMute);
            #endregion Mute
        }
        #endregion Block function
        #region Block event
        #region Mute
        private void UpdateMute()
        {
            blkMute.UpdateData(haData.Mute);
        }
        /// <summary>
        /// Assigns kMUTE.Change and then reads haData.Mute back, so the block shows whatever value
        /// haData holds after the assignment.
        /// </summary>
        private void MuteTick()
        {
            haData.Mute = kMUTE.Change;
            UpdateMute();
        }
        #endregion Mute
        #region Phase
        private void UpdatePhase()
        {
            blkPhase.UpdateData(haData.Phase);
        }
        private void PhaseTick()
        {
            // Same pattern as MuteTick: the block is redrawn from the value haData.Phase holds
            // after kPHASE.Change is assigned.
            haData.Phase = kPHASE.Change;
            UpdatePhase();
        }
        #endregion Phase
        #region Xover
        private void XoverTick()
        {
            blkXover.UpdateButton();
            // Refreshes the crossover window only while it is open.
            frmXover?.UpdateData();
        }
        subFrmXover? frmXover = null;
        /// <summary>
        /// Keeps one crossover window per control; a second request focuses the open one.
        /// InitialData is called after Show.
        /// </summary>
        private void XoverShow()
        {
            if (frmXover == null)
            {
                frmXover = new subFrmXover();
                frmXover.evnValueChanged += BlockEvn;
                // Handlers run in subscription order, so the change is forwarded through BlockEvn
                // before the block's button is refreshed.
                frmXover.evnValueChanged += (h, m) => blkXover.UpdateButton();
                frmXover.evnTools += cmd_evnTools;
                // Clearing the field on close lets the next XoverShow create a fresh window.
                frmXover.Closed += (s, e) => { frmXover = null; };
                frmXover.Show();
                frmXover.InitialData(modData);
            }
            else
            {
                frmXover.Focus();
            }
        }
        #endregion Xover
        #region EQ
        private void UpdateEQ()
        {
            blkEQ.UpdateData(haData.EQ_MasterBypass);
            if (frmEQ != null)
            {
                frmEQ.UpdateBypass();
            }
        }

        /// <summary>
        /// Flips the EQ master bypass in haData, then redraws both the block and any open EQ
        /// window.
        /// </summary>
        private void EQtick()
        {
            haData.EQmasterBypassFlip();
            UpdateEQ();
        }

        /// <summary>
        /// Like ValueChanged, this also carries the linked channel array, so listeners know which
        /// channels an EQ section change applies to.
        /// </summary>
        public delegate void EQvalueChanged(kStruct.tag_module_header hdr, kStruct.EQ_CMD cmd, int Section, int[] chl);
        public event EQvalueChanged? evnEQvalueChanged;
        subFrmEQ? frmEQ = null;
        private void EQshow()
        {
            if (frmEQ == null)
            {
                frmEQ = new subFrmEQ();
                frmEQ.evnValueChanged += BlockEvn;
                frmEQ.evnSectionValueChanged += BlockEvnEQ;
                frmEQ.evnTools += cmd_evnTools;
                frmEQ.Closed += (s, e) =>
                {
                    frmEQ = null;
                };
                frmEQ.Show();
                frmEQ.InitialData(modData);
            }
            else
            {
                frmEQ.Focus();
            }
        }

        /// <summary>
        /// Does nothing while the EQ window is closed; otherwise it passes the section and command
        /// to the window.
        /// </summary>
        public void EQupdate(kStruct.EQ_CMD cmd, int Section)
        {
            if (frmEQ == null)
            {
                return;
            }
            frmEQ.UpdateEQdata(Section, cmd);
        }

        /// <summary>
        /// Forwards this control's own header rather than the hdr argument, and only when chLink is
        /// non-empty.
        /// </summary>
        private void BlockEvnEQ(kStruct.tag_module_header hdr, kStruct.EQ_CMD cmd, int Section)
        {
            if (chLink.Length != 0)
            {
                if (this.evnEQvalueChanged != null)
                {
                    this.evnEQvalueChanged(modData, cmd, Section, chLink);
                }
            }
        }
        #endregion EQ
        #region FIR
        private void UpdateFIR()
        {
            blkFIR.UpdateData(haData.FIR_Bypass);
            if (frmFIR != null)
            {
                // The bypass state is pushed to the FIR window too, so the window matches the
                // block after a toggle.
                frmFIR.UpdateBypass(haData.FIR_Bypass);
            }
        }
        private void FIRtick()
        {
            haData.FIRbypassFlip();
            UpdateFIR();
        }
        subFrmFIR? frmFIR = null;
        private void FIRshow()
        {
            if (frmFIR == null)
            {
                frmFIR = new subFrmFIR();
                frmFIR.Closed += (s, e) => { frmFIR = null; };
                // The window's bypass button goes to FIRtick, the same path as the block button,
                // so UpdateFIR keeps both views in step.
                frmFIR.evnButtonTick += FIRtick;
                frmFIR.evnValueChanged += BlockEvn;
                frmFIR.Show();
                frmFIR.InitialData(modData);
                // Called after InitialData so the new window starts with the current bypass state.
                frmFIR.UpdateBypass(haData.FIR_Bypass);
            }
            else
            {
                frmFIR.Focus();
            }
        }
        #endregion FIR
        #region Limiter
        private void UpdateLimiter()
        {
            blkLimiter.UpdateData();
            frmLimiter?.UpdateData();
        }
        subFrmLimiter? frmLimiter = null;
        private void LimiterShow()
        {
            if (frmLimiter == null)
            {
                frmLimiter = new subFrmLimiter();
                frmLimiter.evnValueChanged += BlockEvn;
                // After BlockEvn forwards a limiter edit, the block is redrawn to match the
                // window.
                frmLimiter.evnValueChanged += (h, m) => blkLimiter.UpdateData();
                frmLimiter.Closed += (s, e) => { frmLimiter = null; };
                frmLimiter.Show();
                frmLimiter.InitialData(modData);
            }
            else
            {
                frmLimiter.Focus();
            }
        }
        #endregion Limiter
        public delegate void CloseDelagate();

        /// <summary>
        /// Refreshes the views for a change reported by module type; types not listed here are
        /// ignored.
        /// </summary>
        public void BlockUpdate(kStruct.MODULE_TYPE modType)
        {
            if (modType == kStruct.MODULE_TYPE.GAIN_L)
            {
                blkGain.UpdateGain();
            }
            else if (modType == kStruct.MODULE_TYPE.MUTE_L)
            {
                UpdateMute();
            }
            else if (modType == kStruct.MODULE_TYPE.PHASE_L)
            {
                UpdatePhase();
            }
            else if (modType == kStruct.MODULE_TYPE.EQ_MASTER_BYPASS)
            {
                UpdateEQ();
            }
            else if (modType == kStruct.MODULE_TYPE.EQ)
            {
                UpdateEQ();
                // An EQ change refreshes the bypass display and then asks any open EQ window to
                // reload its parameters, using section 0.
                EQupdate(kStruct.EQ_CMD.UPDATEpara, 0);
            }
            else if (modType == kStruct.MODULE_TYPE.XVR_FREQ || modType == kStruct.MODULE_TYPE.HPF || modType == kStruct.MODULE_TYPE.LPF)
            {
                // Crossover frequency, high-pass and low-pass changes all refresh the crossover
                // button and window.
                XoverTick();
            }
            else if (modType == kStruct.MODULE_TYPE.DELAY)
            {
                blkDelay.UpdateDelay();

            }
            else if (modType == kStruct.MODULE_TYPE.DELAY_BT_CTRL || modType == kStruct.MODULE_TYPE.DELAY_BLOCK)
            {
                blkDelay.UpdateButton();
            }
            else if (modType == kStruct.MODULE_TYPE.MATRIX)
            {
                blkMatrix.UpdateData();
            }
            else if (modType == kStruct.MODULE_TYPE.LIMITER_ONOFF || modType == kStruct.MODULE_TYPE.PEAK_LIMIT || modType == kStruct.MODULE_TYPE.RMS_LIMIT)
            {
                UpdateLimiter();
            }
            else if (modType == kStruct.MODULE_TYPE.FIR_MASTER_BYPASS)
            {
                UpdateFIR();
            }
            else if (modType == kStruct.MODULE_TYPE.ALLDATA)
            {
                UpdateAll();
            }
            else if (modType == kStruct.MODULE_TYPE.FIXED_ON)
            {
                blkLimiter.UpdateButton();
                blkVU.UpdateLimiterState(haData.LimiterBypass);
            }
            else if (modType == kStruct.MODULE_TYPE.LINK_CH)
            {
                // Recomputes the link set in haData, then passes the new array to the limiter,
                // delay, gain and crossover blocks.
                haData.UpdateLINK();
                chLink = haData.chLink;
                blkLimiter.UpdateLink(chLink);
                blkDelay.UpdateLink(chLink);
                blkGain.UpdateLink(chLink);
                blkXover.UpdateLink(chLink);
            }
            else if (modType == kStruct.MODULE_TYPE.RESET_ALL)
            {
                // Closes every open pop-up window; each window's Closed handler then clears its
                // field.
                if (frmEQ != null) frmEQ.Close();
                if (frmFIR != null) frmFIR.Close();
                if (frmLimiter != null) frmLimiter.Close();
                if (frmXover != null) frmXover.Close();
            }
        }


        /// <summary>
        /// Refreshes every block and open window from haData, including blocks that
        /// CreateBlockOutput did not add.
        /// </summary>
        private void UpdateAll()
        {
            UpdateFIR();
            UpdateLimiter();
            UpdateEQ();
            XoverTick();
            blkMatrix.UpdateData();
            UpdateMute();
            UpdatePhase();
            blkDelay.UpdateData();
            blkGain.UpdateGain();
            blkVU.UpdateLimiterState(haData.LimiterBypass);
        }

        public delegate void ValueChanged(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType, int[] chl);
        public event ValueChanged? evnValueChanged;
        /// <summary>
        /// Re-raises a block or window edit with the current link set, then handles the local
        /// refresh needed for link and EQ changes.
        /// </summary>
        private void BlockEvn(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType)
        {
            if (chLink.Length != 0)
            {
                if (this.evnValueChanged != null)
                {
                    // For a LINK_CH edit this forwards chLink as it was before BlockUpdate below
                    // recomputes it.
                    this.evnValueChanged(hdr, modType, chLink);
                }
            }
            if (modType == kStruct.MODULE_TYPE.LINK_CH)
            {
                // A link change first updates chLink and the linked blocks, then redraws
                // everything, because linked channels may now show other values.
                BlockUpdate(modType);
                UpdateAll();

            }
            else if (modType == kStruct.MODULE_TYPE.EQ)
            {
                UpdateEQ();
            }
        }




        public event SyvoRio.lib.ToolsCommand? evnTools;
        /// <summary>
        /// Relays tool commands from the crossover and EQ windows to this control's own evnTools
        /// listeners.
        /// </summary>
        private void cmd_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (this.evnTools != null)
            {
                this.evnTools(hdr, mod, cmd);
            }
        }
        #endregion Block event

    }
}
