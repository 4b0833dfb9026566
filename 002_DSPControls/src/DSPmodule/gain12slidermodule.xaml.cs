/*
 * A WPF user control that shows a gain slider for one channel, stores the value the user picks in
 * shared channel data, and passes it on. Each slider change is scaled to hundredths and written to
 * the channel named by modData and to every channel index in chLink. It is then handed to
 * ManageDSP.OUTPUT_GAIN and announced through evnGainChange. Both modData and chLink must be set
 * before the slider moves. A GroupID above zero selects ManageGroup's group data; otherwise
 * DeviceID selects DSPdata's device data.
 */
using System.Windows;
using System.Windows.Controls;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Interaction logic for Gain12SliderModule.xaml
    /// </summary>
    public partial class Gain12SliderModule : UserControl
    {
        /// <summary>
        /// Picks the channel that Gain reads and writes on each access: GroupID or DeviceID, IOside
        /// and chindex.
        /// </summary>
        public tag_module_header modData;
        /// <summary>
        /// Holds the channel indexes that get the same gain as the main channel. It must not be
        /// null once the slider moves, because the Gain setter reads its Length.
        /// </summary>
        public int[] chLink;
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        /// <summary>
        /// Raised only after a changed gain has been stored and sent, with chLink and
        /// MODULE_TYPE.kGain.
        /// </summary>
        public event ctrDataChange evnGainChange;
        #region DependencyProperty
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(LangType), typeof(Gain12SliderModule),
            new FrameworkPropertyMetadata(default(LangType), FrameworkPropertyMetadataOptions.AffectsRender, onLangChange));
        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set
            {
                SetValue(LangProperty, value);
                UpdateLang();
            }
        }
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Gain12SliderModule ctrl = obj as Gain12SliderModule;
            if (ctrl != null)
            {
                // Bindings and styles set the value without going through the CLR setter, so this
                // callback assigns through Lang to make UpdateLang run for those changes too.
                ctrl.Lang = (LangType)args.NewValue;

            }
        }
        private void UpdateLang()
        {
            // Only kThai gets the Thai header; every other language value shows "Gain".
            if (Lang == LangType.kThai)
            {
                this.txtHeaderGain.Text = "ความดัง";

            }
            else
            {
                this.txtHeaderGain.Text = "Gain";

            }
        }
        #endregion DependencyProperty
        /// <summary>
        /// Gain is held as a short in hundredths of a dB, so 3.25 dB is stored as 325. Input
        /// channels use the field gain and output channels use Gain.
        /// </summary>
        private short Gain
        {
            get
            {
                if (modData.GroupID > 0)
                {
                   
                    if (modData.IOside == IOside.kInput)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.kInput)
                    {
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain;
                    }
                    else
                    {
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain;
                    }
                }
             
               
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    
                    if (modData.IOside == IOside.kInput)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain = value;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.kInput)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain = value;
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain = value;
                    }
                }
                // After the main channel, each linked index gets the same value in the same store
                // and on the same side. An empty array skips this step.
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                          
                            if (modData.IOside == IOside.kInput)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].gain = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Gain = value;
                            }
                        }
                        else
                        {
                            if (modData.IOside == IOside.kInput)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].gain = value;
                            }
                            else
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Gain = value;
                            }
                        }
                    }
                }
            }
        }
        public Gain12SliderModule()
        {
            InitializeComponent();
        }

        private void sldGain_evnSldChange(double sldValue, double logValue)
        {
            // The value is scaled and cast before the comparison, so slider moves within the same
            // hundredth do nothing. The cast truncates toward zero: -1.238 becomes -123.8, then
            // -123.
            if (Gain != (short)(logValue * 100))
            {
                // Shows two decimals with a " db" suffix, for example 3.25 becomes "3.25 db".
                txtGain.Text = logValue.ToString("0.00 db");
                Gain = (short)(logValue * 100);
               
                // Runs for both input and output sides, after the main and linked channels have
                // been updated.
                ManageDSP.OUTPUT_GAIN(modData);
                if (evnGainChange != null)
                {
                    evnGainChange(chLink, MODULE_TYPE.kGain);
                }
            }
        }
    }
}
