/*
 * Hosts one SAMdeviceEditor per DSP output of a single device or a device group, and keeps their
 * link setting in step. modData selects the target: a GroupID above zero sends every lookup and
 * Link write to ManageGroup.arrGroupDevice, and otherwise to DSPdata.arrDevice indexed by
 * DeviceID. SetupCtr builds the editors on load. Editor events carry lists of channel indices, and
 * this window uses them to refresh those sibling editors. The Link check box opens frmLink to pick
 * a source channel. LinkParam then sends OUTPUT_LINK for each output, updates the stored flags,
 * copies the source channel's output settings and refreshes every editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// frmSAMcomtrol.xaml 的互動邏輯
    /// </summary>
    public partial class frmSAMcomtrol : Window
    {
        /// <summary>
        /// Number of editors, taken from the target's ModelData.Output_DSP; it stays 0 if SetupCtr
        /// returns early.
        /// </summary>
        int chNum;
        Device.SAMdeviceEditor[] DeviceChannel;
        /// <summary>
        /// A nonzero value stops Window_Loaded from loading the scene.
        /// </summary>
        public int SceneLoaded=0;
        /// <summary>
        /// Output count read from the model table through GETmodelData, kept apart from chNum; it
        /// bounds the VU updates and the link loops.
        /// </summary>
        int ModelChannel;

        public delegate void EventClosefrm();
        public event EventClosefrm evnClose;

        /// <summary>
        /// Registered so that a changed Lang reaches onLangChange, which assigns it again through
        /// the setter so that UpdateLang runs.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(SyvoRio.lib.LangType), typeof(frmSAMcomtrol), new FrameworkPropertyMetadata(SyvoRio.lib.LangType.English, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLangChange)));
        public SyvoRio.lib.LangType Lang
        {
            get { return (SyvoRio.lib.LangType)GetValue(LangProperty); }
            set
            {
                SetValue(LangProperty, value);
                UpdateLang();
            }
        }

        /// <summary>
        /// The setter's SetValue stores an equal value, which raises no second change, so this
        /// callback does not recurse.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            frmSAMcomtrol ctr = obj as frmSAMcomtrol;
            if (ctr != null)
            {
                ctr.Lang = (SyvoRio.lib.LangType)args.NewValue;
            }
        }

        /// <summary>
        /// Before SetupCtr, chNum is 0 and nothing happens; SetupCtr copies Lang into each new
        /// editor itself.
        /// </summary>
        private void UpdateLang()
        {
            for (int ch = 0; ch < chNum; ch++)
            {
                DeviceChannel[ch].Lang = this.Lang;
            }
        }

        public SyvoRio.lib.kStruct.tag_module_header modData = new SyvoRio.lib.kStruct.tag_module_header(0);

        public frmSAMcomtrol()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetupCtr();
            // Only a standalone device with no scene marked as loaded asks ConnDSP to load its
            // scene; a group never does so here.
            if ((modData.GroupID <= 0) && (SceneLoaded == 0))
            {
                SyvoRio.lib.ConnDSP.LoadScene(modData.DeviceID);
            }
        }

        private void SetupCtr()
        {
            // A chindex of 0 skips building, which leaves DeviceChannel null and chNum at 0.
            if (modData.chindex == 0) return;
            int chMdlIdx;

            if (modData.GroupID > 0)
            {
                chNum = SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_DSP;
                chMdlIdx = SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].ModelData.ID;
            }
            else
            {
                chNum = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].ModelData.Output_DSP;
                chMdlIdx = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].ModelData.ID;
            }
            DeviceChannel = new Device.SAMdeviceEditor[chNum];
            ModelChannel = SyvoRio.lib.DSPdata.GETmodelData(chMdlIdx).Output_DSP;
            // The panel is emptied before filling it, so a second build does not add duplicate
            // editors.
            stkDeviceChannel.Children.Clear();
            for (int ch = 0; ch < chNum; ch++)
            {
                DeviceChannel[ch] = new Device.SAMdeviceEditor();
                // Each editor gets the window's header, with chindex set to its own channel and
                // IOside set to OUTPUT.
                DeviceChannel[ch].modData = this.modData;
                DeviceChannel[ch].modData.chindex = ch;
                DeviceChannel[ch].modData.IOside = SyvoRio.lib.kStruct.IOside.OUTPUT;

                DeviceChannel[ch].evnDataChange += new Device.SAMdeviceEditor.ctrDataChange(DataChange);
                DeviceChannel[ch].evnEQchange += new Device.SAMdeviceEditor.ctrEQdataChange(EQchange);
                DeviceChannel[ch].evnLimitChange += new Device.SAMdeviceEditor.ctrLimiterChange(LimitChange);

                DeviceChannel[ch].Lang = this.Lang;

                // Only channel index 1 is built with AFSmodule enabled.
                if (ch == 1)
                {
                    DeviceChannel[ch].AFSmodule = true;
                }
                else
                {
                    DeviceChannel[ch].AFSmodule = false;
                }
                // CtrSetup runs after modData, the handlers and Lang are assigned, so setup sees
                // all of them.
                DeviceChannel[ch].CtrSetup();
                stkDeviceChannel.Children.Add(DeviceChannel[ch]);
            }

        }

        public void UPdateVU()
        {
            // Relies on ModelChannel not exceeding chNum, the size of DeviceChannel.
            if (ModelChannel <= 0) return;
            for (int ch = 0; ch < ModelChannel; ch++)
            {
                DeviceChannel[ch].UpdateVU();
            }
        }

        /// <summary>
        /// Refreshes the link box first, then reloads each editor's data of type retType and EQ
        /// band 11.
        /// </summary>
        public void UpdateFrm(SyvoRio.lib.kStruct.MODULE_TYPE retType)
        {
            UpdateFrm();
            for (int ch = 0; ch < chNum; ch++)
            {
                DeviceChannel[ch].UpdateData(retType);
                DeviceChannel[ch].UpdateEQ(11);

            }
        }

        public void UpdateFrm()
        {
            // The box is checked only when every one of the first ModelChannel outputs has a
            // nonzero Link flag; for example, flags 1, 1, 0 leave it unchecked.
            if (ModelChannel < 1) return;
            bool LinkChecked = true;
            for (int i = 0; i < ModelChannel; i++)
            {
                if (modData.GroupID > 0)
                {
                    if (SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[i].Link == 0)
                    {
                        LinkChecked = false;
                    }
                }
                else
                {
                    if (SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[i].Link == 0)
                    {
                        LinkChecked = false;
                    }
                }
            }
            if (LinkChecked)
            {
                chkLink.IsChecked = true;
            }
            else
            {
                chkLink.IsChecked = false;
            }
        }

        #region Event
        /// <summary>
        /// chl lists channel indices reported by an editor, and each must be below chNum; an empty
        /// list does nothing.
        /// </summary>
        private void DataChange(int[] chl, SyvoRio.lib.kStruct.MODULE_TYPE retType)
        {
            if (chl.Length == 0) return;
            for (int i = 0; i < chl.Length; i++)
            {
                DeviceChannel[chl[i]].UpdateData(retType);
            }
        }

        private void EQchange(int[] chl, int band)
        {
            if (chl.Length == 0) return;
            for (int i = 0; i < chl.Length; i++)
            {
                DeviceChannel[chl[i]].UpdateEQ(band);
            }
        }

        /// <summary>
        /// Same pattern for limiter changes: only the limiter parameter named by limType is
        /// refreshed.
        /// </summary>
        private void LimitChange(int[] retCHlink, SyvoRio.lib.kStruct.Limiter_Param_Type limType)
        {
            if (retCHlink.Length == 0) return;
            for (int i = 0; i < retCHlink.Length; i++)
            {
                DeviceChannel[retCHlink[i]].UpdateLimit(limType);
            }
        }
        #endregion
         
        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Tells the owner that the window has closed.
            if (evnClose != null) { evnClose(); }
        }

        private void ctrHdr_evnExit()
        {
            this.Close();
        }

        private void ctrHdr_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }

        #region Link
        /// <summary>
        /// Called through frmLink. Direction 0 unlinks all outputs, and any other value n links all
        /// outputs with channel n-1 as the source; for example, Direction 2 uses channel 1.
        /// </summary>
        private void LinkParam(int Direction)
        {
            if (Direction == 0)
            {
                // The unlink branch unchecks the box directly instead of calling UpdateFrm.
                chkLink.IsChecked = false;
                for (int i = 0; i < ModelChannel; i++)
                {
                    SyvoRio.lib.ManageDSP.OUTPUT_LINK(modData.DeviceID, i, modData.GroupID, 0);
                    if (modData.GroupID > 0)
                    {
                        SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[i].Link = 0;
                    }
                    else
                    {
                        SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[i].Link = 0;
                    }
                }
            }
            else
            {
                int LinkCh = Direction - 1;
                // The source channel is sent and flagged first, and every other output follows in
                // the loop below.
                SyvoRio.lib.ManageDSP.OUTPUT_LINK(modData.DeviceID, LinkCh, modData.GroupID, 1);
                if (modData.GroupID > 0)
                {
                    SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[LinkCh].Link = 1;
                }
                else
                {
                    SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[LinkCh].Link = 1;
                }

                for (int i = 0; i < ModelChannel; i++)
                {
                    if (i != LinkCh)
                    {
                        if (modData.GroupID > 0)
                        {
                            SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[i].Link = 1;
                        }
                        else
                        {
                            SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[i].Link = 1;
                        }
                        SyvoRio.lib.ManageDSP.OUTPUT_LINK(modData.DeviceID, i, modData.GroupID, 1);
                    }
                }
                // Once all flags are set, COPY_OUTPUT pushes the source settings, and UpdateFrm
                // reloads every editor and the box.
                TransferLinkData(LinkCh);
                UpdateFrm(SyvoRio.lib.kStruct.MODULE_TYPE.OUTPUT);
            }
        }

        private void TransferLinkData(int SourceCH)
        {
            // hdr keeps the window's device and group IDs, with chindex and IOside set for the
            // source output.
            SyvoRio.lib.kStruct.tag_module_header hdr = modData;
            hdr.chindex = SourceCH;
            hdr.IOside = SyvoRio.lib.kStruct.IOside.OUTPUT;
            SyvoRio.lib.ManageDSP.COPY_OUTPUT(hdr);
        }

        private void chkLink_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked already shows the state after the click. A checked box opens frmLink
            // modally and leaves the final link state to LinkParam.
            if (chkLink.IsChecked.GetValueOrDefault())
            {
                WindowsUI.frmLink frmLink = new WindowsUI.frmLink();
                frmLink.evnDirection += new WindowsUI.frmLink.ValueDirection(LinkParam);
                frmLink.ShowDialog();
            }
            else
            {
                // Unchecking sends unlink for each output. The group or device table's Link flags are
                // cleared here, and then UpdateFrm recomputes the box from the stored flags.
                for (int i = 0; i < ModelChannel; i++)
                {
                    SyvoRio.lib.ManageDSP.OUTPUT_LINK(modData.DeviceID, i, modData.GroupID, 0);
                    if (modData.GroupID > 0)
                    {
                        SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[i].Link = 0;
                    }
                    else
                    {
                        SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[i].Link = 0;
                    }
                }
                UpdateFrm(SyvoRio.lib.kStruct.MODULE_TYPE.OUTPUT);
            }
        }
        #endregion    

      

    }
}
