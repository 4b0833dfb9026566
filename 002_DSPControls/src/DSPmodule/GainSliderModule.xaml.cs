/*
 * Gain block for one input or output channel. It reads and writes the gain directly in the shared
 * device or group tables, storing it as a short in hundredths of a dB. UpdateData loads the
 * channel links and shows the stored gain. A slider change writes the new value to the channel and
 * every linked channel, sends it through ManageDSP.OUTPUT_GAIN and raises evnGainChange.
 * UpdateData must run before the slider changes, because the Gain setter reads chLink.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using DSP.Controls.Knob;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    public partial class GainSliderModule : UserControl
    {
        public kStruct.tag_module_header modData;
        /// <summary>
        /// Indices of the linked channels that receive the same gain; it is assigned only by the
        /// UpdateData overloads.
        /// </summary>
        public int[] chLink;

        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        public event ctrDataChange? evnGainChange;

        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(LangType), typeof(GainSliderModule),
            new FrameworkPropertyMetadata(LangType.EN_lang, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLangChange)));
        public LangType Lang
        {
            get { return (LangType)(GetValue(LangProperty)); }
            set { SetValue(LangProperty, value); UpdateLang(); }
        }
        /// <summary>
        /// Values set by bindings or styles do not pass through the CLR setter, so this callback
        /// reassigns Lang to run UpdateLang.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderModule? ctr = obj as GainSliderModule;
            if (ctr != null)
            {
                ctr.Lang = (LangType)(args.NewValue);
            }
        }

        private void UpdateLang()
        {
            if (Lang == LangType.TH_lang)
            {
                txtHeaderGain.Text = "ความดัง";
            }
            else
            {
                txtHeaderGain.Text = "Gain";
            }
        }

        public GainSliderModule()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A GroupID above 0 selects the group table, otherwise the device table is used. MicSide
        /// selects InputData and any other side selects OutputData.
        /// </summary>
        private short Gain
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.MicSide) return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain;
                    else return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain;
                }
                else
                {
                    if (modData.IOside == IOside.MicSide) return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain;
                    else return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.MicSide) SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain = value;
                    else SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain = value;
                }
                else
                {
                    if (modData.IOside == IOside.MicSide) SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain = value;
                    else SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain = value;
                }
                // The same value is copied to each linked channel in the same table.
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.MicSide) SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].gain = value;
                            else SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Gain = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.MicSide) SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].gain = value;
                            else SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Gain = value;
                        }
                    }
                }
            }
        }
        public void UpdateData()
        {
            chLink = SyvoRio.lib.ManageDSP.GetChannelLink(modData);
            // Stored hundredths become dB, for example -650 gives -6.50 shown as "-6.50 db".
            sldGain.dbValue = Gain / 100f;
            txtGain.Text = sldGain.dbValue.ToString("0.00 db");
        }
        /// <summary>
        /// Uses the links the caller supplies instead of querying ManageDSP.
        /// </summary>
        public void UpdateData(int[] chli)
        {
            chLink = chli;
            sldGain.dbValue = Gain / 100f;
            txtGain.Text = sldGain.dbValue.ToString("0.00 db");
        }

        private void sldGain_evnSldChange(double sldValue, double logValue)
        {
            // The cast truncates toward zero, so -6.507 dB becomes -650. Moves that do not change
            // the stored short are skipped, so nothing is sent for them.
            if (Gain != (short)(logValue * 100))
            {
                txtGain.Text = logValue.ToString("0.00 db");
                Gain = (short)(logValue * 100);
                SyvoRio.lib.ManageDSP.OUTPUT_GAIN(modData);
                if (evnGainChange != null) evnGainChange(chLink, kStruct.MODULE_TYPE.OUTPUT_GAIN);
            }
        }

    }
}
