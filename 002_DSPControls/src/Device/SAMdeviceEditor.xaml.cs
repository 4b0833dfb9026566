/*
 * A WPF user control that shows and edits one output channel of a DSP device or device group,
 * located by modData. After modData is set, CtrSetup or UpdateData computes the linked channel
 * list chLink. The private change handlers pass chLink on when they raise evnDataChange,
 * evnLimitChange or evnEQchange. UpdateData reads the channel name from the group table when
 * GroupID is positive and from the device table otherwise, while UpdateVU reads the output level
 * from the device table.
 */
using SyvoRio.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using static SyvoRio.lib.DSPdata;
using static SyvoRio.lib.ManageDSP;
using static SyvoRio.lib.ManageFile;
using static SyvoRio.lib.ManageGroup;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device
{
    /// <summary>
    /// SAMdeviceEditor.xaml 的互動邏輯
    /// </summary>
    public partial class SAMdeviceEditor : UserControl
    {
        /// <summary>
        /// Language of the control, defaulting to English; changes from bindings or styles reach
        /// onLangChange.
        /// </summary>
        static readonly DependencyProperty LangProperty =
                        DependencyProperty.Register("Lang", typeof(LangType), typeof(SAMdeviceEditor),
                            new FrameworkPropertyMetadata(LangType.Eng, FrameworkPropertyMetadataOptions.AffectsRender, onLangChange));
        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); UpdateLang(); }
        }
        /// <summary>
        /// Routes dependency-level changes through the Lang setter so UpdateLang runs. Setting an
        /// equal value raises no second change, so this does not recurse.
        /// </summary>
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SAMdeviceEditor thisCTR = obj as SAMdeviceEditor;
            if (thisCTR != null)
            {
                thisCTR.Lang = (LangType)args.NewValue;
            }
        }
        void UpdateLang()
        {
            LangType currentLang = Lang;
        }

        /// <summary>
        /// Dependency flag defaulting to false, read through the AFSmodule getter.
        /// </summary>
        static readonly DependencyProperty AFSmoduleProperty =
            DependencyProperty.Register("AFSmodule", typeof(bool), typeof(SAMdeviceEditor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onAFSmoduleChange));
        public bool AFSmodule
        {
            get { return (bool)GetValue(AFSmoduleProperty); }
            set { }
        }
        static void onAFSmoduleChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SAMdeviceEditor thisCTR = obj as SAMdeviceEditor;
            if (thisCTR != null)
            {
                thisCTR.AFSmodule = (bool)args.NewValue;
            }
        }

        /// <summary>
        /// Identifies the device, group and channel index this editor works on; it must be assigned
        /// before CtrSetup or any Update or change method runs.
        /// </summary>
        public tag_module_header modData;
        public event ctrEQdataChange evnEQchange;
        public event ctrDataChange evnDataChange;
        public event ctrLimiterChange evnLimitChange;
        public delegate void ctrEQdataChange(int[] link, int Band);
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public delegate void ctrLimiterChange(int[] link, Limiter_Param_Type limType);
        /// <summary>
        /// Channels linked to modData, recomputed by CtrSetup and UpdateData; DataChange and
        /// PeaklimitChange raise no event when it is empty.
        /// </summary>
        public int[] chLink;

        public SAMdeviceEditor()
        {
            InitializeComponent();
        }
        public void CtrSetup()
        {
            chLink = ManageDSP.GetChannelLink(modData);
            // A positive GroupID selects the group table; zero or less falls back to the device
            // table.
            if (modData.GroupID > 0)
            {
                tag_Group arrGroup = arrGroupDevice[modData.GroupID];
            }
            else
            {
                tag_Device arrDevice = DSPdata.arrDevice[modData.DeviceID];
            }
        }
        /// <summary>
        /// Shows the output level only when the channel's peak limiter bypass flag is 1.
        /// </summary>
        public void UpdateVU()
        {
            if (DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass == 1)
            {
                // Dispatcher.Invoke runs the text update on the control's UI thread, so UpdateVU
                // can be called from another thread.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    txtOutput.Text = DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[modData.chindex].ToString();
                }));
                return;
            }
        }
        /// <summary>
        /// Refreshes the channel name text; updType is not read.
        /// </summary>
        public void UpdateData(MODULE_TYPE updType)
        {
            chLink = ManageDSP.GetChannelLink(modData);
            if (modData.GroupID > 0)
            {
                txtCHname.Text = trimChartoString(arrGroupDevice[modData.GroupID].OutputData[modData.chindex].name);
            }
            else
            {
                txtCHname.Text = trimChartoString(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].name);
            }
        }
        public void UpdateLimit(Limiter_Param_Type limType)
        {
            if (limType == Limiter_Param_Type.threshold)
            {
                if (DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass == 1)
                {
                }
            }
        }
        public void UpdateEQ(int Band)
        {
        }
        /// <summary>
        /// Forwards this control's own chLink rather than retCHlink.
        /// </summary>
        void DataChange(int[] retCHlink, MODULE_TYPE modType)
        {
            if (chLink.Length == 0)
            {
                return;
            }
            if (evnDataChange != null)
            {
                evnDataChange(chLink, modType);
            }
        }
        void PeaklimitChange(int[] retCHlink, Limiter_Param_Type limType)
        {
            if (chLink.Length == 0)
            {
                return;
            }
            if (limType == Limiter_Param_Type.threshold)
            {
                if (DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass == 1)
                {
                }

            }
            if (evnLimitChange != null)
            {
                evnLimitChange(chLink, limType);
            }
        }
        /// <summary>
        /// Bands beyond the model's Output_EQ count are dropped: with Output_EQ = 8, band 8 is sent
        /// but band 9 returns at once.
        /// </summary>
        void EvnChangeEQvalue(int evnBand, EQ_CMD paraChange)
        {
            if (evnBand > DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ)
            {
                return;
            }
            // Sends the EQ change first, then notifies listeners with the linked channels.
            SEND_EQ(modData, evnBand, paraChange);
            if (evnEQchange != null)
            {
                evnEQchange.Invoke(chLink, evnBand);
            }
        }
    }
}
