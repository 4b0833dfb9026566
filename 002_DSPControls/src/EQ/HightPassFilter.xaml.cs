/*
 * Edits the high-pass (input) or crossover (output) filter settings of one channel through a
 * frequency knob and a bypass button. The HPFdata property picks where the settings live: the
 * group array when modData.GroupID is above zero, otherwise the device array. Its setter also
 * copies each write to every channel index in chLink. Bypass changes are sent to the DSP at once
 * through ManageDSP.OUTPUT_XOVER. Frequency changes go through a one-shot DispatcherTimer, so a
 * burst of knob moves ends in a single send. evnDataChange is raised after each send so the owner
 * can react for the linked channels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SyvoRio.lib;
using static SyvoRio.lib.ManageDSP;
using static SyvoRio.lib.ManageStackData;
using static SyvoRio.lib.DataStruct;
using System.Windows.Threading;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.EQ
{
    public partial class HightPassFilter : UserControl
    {
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang",
                                              typeof(LangType),
                                              typeof(HightPassFilter),
                                              new FrameworkPropertyMetadata(
                                             LangType.English,
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             onLangChange));

        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set
            {
                SetValue(LangProperty, value);
                UpdateLang();
            }
        }

        /// <summary>
        /// Assigning the value Lang already holds is not a change, so this callback does not
        /// re-enter; its effect is the UpdateLang call in the setter.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var LP = obj as HightPassFilter;
            if (LP != null)
            { LP.Lang = (LangType)args.NewValue; }
        }
        private void UpdateLang()
        {
        }
        private static SolidColorBrush DefaultBackGround = Brushes.Gray;
        public SolidColorBrush GridBackground
        {
            get { return (SolidColorBrush)GetValue(GridBrushProperty); }
            set
            {
                SetValue(GridBrushProperty, value);
            }
        }
        public static readonly DependencyProperty GridBrushProperty
                                               = DependencyProperty.Register("GridBackground",
                                               typeof(SolidColorBrush),
                                               typeof(HightPassFilter),
                                               new FrameworkPropertyMetadata(DefaultBackGround,
                                               FrameworkPropertyMetadataOptions.AffectsRender,
                                               onBackGround));

        /// <summary>
        /// Copies the new brush onto the bor element, so the change shows without any binding.
        /// </summary>
        private static void onBackGround(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var obI = obj as HightPassFilter;
            if (obI != null)
            {
                obI.GridBackground = (SolidColorBrush)args.NewValue;
                obI.bor.Background = obI.GridBackground;
            }
        }

        /// <summary>
        /// Reads the INPUT side's HPF field or the OUTPUT side's XOVER field of channel
        /// modData.chindex. With GroupID 3 and OUTPUT it reads
        /// ManageGroup.arrGroupDevice[3].OutputData[chindex].XOVER; with GroupID 0 it reads
        /// DSPdata.arrDevice[DeviceID] instead.
        /// </summary>
        public SyvoRio.lib.DataStruct.tag_crossover HPFdata
        {
            get 
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT) return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF;
                    else return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT) return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF;
                    else return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER;
                }
            }
            // Callers edit a local copy and assign it back here, so the value reaches the main
            // channel and then every index in chLink. chLink.Length is read, so UpdateData must
            // have set chLink before any assignment.
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT) ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF = value;
                    else ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER = value;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT) DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF = value;
                    else DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER = value;
                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT) ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF = value;
                            else ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT) DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF = value;
                            else DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexes of other channels on the same side that receive every HPFdata write; an empty
        /// array means only the main channel.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Debounce timer: started on the first knob change and stopped in its own tick, so it
        /// fires once per ConfigService.FloodTime window.
        /// </summary>
        DispatcherTimer tmrHPFfreq = new DispatcherTimer();
        
        /// <summary>
        /// Selects group or device, side and channel for every HPFdata access; it starts from the
        /// header built with 0.
        /// </summary>
        public SyvoRio.lib.kStruct.tag_module_header modData = new SyvoRio.lib.kStruct.tag_module_header(0);
        public SyvoRio.lib.EQbandParam HPFparam = new SyvoRio.lib.EQbandParam();
        /// <summary>
        /// Raised after each send with the linked channel list and MODULE_TYPE.FILTER.
        /// </summary>
        public delegate void ctrDataChange(int[] link, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        public event ctrDataChange evnDataChange;

        public HightPassFilter()
        {
            InitializeComponent();
            // The knob works in FreqTable indexes, not hertz; the stored highpass.freq holds the
            // same index.
            knbFreq.MaximumValue = SyvoRio.lib.FFTConstaint.FreqTable.Length - 1;
            tmrHPFfreq.Tick += new EventHandler(tmrFreqTick);
            tmrHPFfreq.Interval = ConfigService.FloodTime;
            HPFparam.QValue = 0.05; HPFparam.Freq = SyvoRio.lib.FFTConstaint.FreqTable[(int)knbFreq.Value];
            HPFparam.TypeIndex = SyvoRio.lib.FFTConstaint.getFilterWithType(SyvoRio.lib.FFTConstaint.XoverType.Butterworth);
            // This runs before the owner can set modData, so it uses the header built with 0.
            var f = HPFdata;
            f.highpass.type = (byte)HPFparam.TypeIndex;
            SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData.GroupID, modData.DeviceID, IOside.INPUT, modData.chindex, 0,
                                               SyvoRio.lib.kStruct.EQ_CMD.OP_LSEnableL);
        }

        /// <summary>
        /// Loads the stored settings into the controls and stores chl as the link list used by
        /// later HPFdata writes.
        /// </summary>
        public void UpdateData(int[] chl)
        {
            chLink = chl;
            // The stored value is a FreqTable index, so the text shows the hertz value at that
            // index, for example "1K" when the entry is 1000.
            knbFreq.Value = HPFdata.highpass.freq;
            txtFreq.Text = KiloFormat(SyvoRio.lib.FFTConstaint.FreqTable[(int)knbFreq.Value]);
            

            // Stored bypass 0 is paired with HPFparam.ByPass 1 and the "eq_off_small" tag; stored
            // 1 gives the reverse. cmdBypass_Click keeps the same pairing.
            if (HPFdata.highpass.bypass == 0)
            {
                cmdBypass.Tag = "eq_off_small"; HPFparam.ByPass = 1;
            }
            else { cmdBypass.Tag = "eq_on_small"; HPFparam.ByPass = 0; }
            HPFparam.Freq = SyvoRio.lib.FFTConstaint.FreqTable[(int)knbFreq.Value];
        }

        /// <summary>
        /// Stops first so the timer acts as one-shot, then sends the high-pass command for the
        /// current modData side and channel.
        /// </summary>
        private void tmrFreqTick(object sender, EventArgs e)
        {
            tmrHPFfreq.Stop();
            SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData.GroupID, modData.DeviceID, modData.IOside, modData.chindex, 0,
                                               SyvoRio.lib.kStruct.EQ_CMD.OP_HighPassL);
            if (evnDataChange != null) evnDataChange(chLink, SyvoRio.lib.kStruct.MODULE_TYPE.FILTER);
        }

        /// <summary>
        /// Comparing with the stored index skips the write, the text update and the timer when the
        /// knob reports the value already held. Otherwise the new index is saved at once, and the
        /// DSP send waits for the timer tick.
        /// </summary>
        private void knbFreq_evnValueChange(int DeviceID, double Value)
        {
            var f = HPFdata;
            if (f.highpass.freq != (ushort)Value)
            {
                f.highpass.freq = (ushort)Value; HPFdata = f; HPFparam.Freq = SyvoRio.lib.FFTConstaint.FreqTable[(int)knbFreq.Value];
                txtFreq.Text = KiloFormat(SyvoRio.lib.FFTConstaint.FreqTable[(int)knbFreq.Value]);
                if (!tmrHPFfreq.IsEnabled) tmrHPFfreq.Start();
            }
        }
        /// <summary>
        /// Shortens hertz values for the label. 440 gives "440", 1250 gives "1.25K", 12345 gives
        /// "12.3K", 250000 gives "250K", and 10000000 gives "10M". Values of 100000 and up use a
        /// group separator from the current culture; negative values fall through to plain
        /// ToString.
        /// </summary>
        public static string KiloFormat(double num)
        {
            if (num >= 100000000)
                return (num / 1000000).ToString("#,0M");

            if (num >= 10000000)
                return (num / 1000000).ToString("0.#") + "M";

            if (num >= 100000)
                return (num / 1000).ToString("#,0K");

            if (num >= 10000)
                return (num / 1000).ToString("0.#") + "K";

            if (num >= 1000)
                return (num / 1000).ToString() + "K";

            return num.ToString();
        }

        /// <summary>
        /// Toggles the stored bypass flag, the button tag and HPFparam.ByPass together. It writes
        /// back through HPFdata, so linked channels change too, then sends right away without the
        /// timer.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            var f = HPFdata;
            if (f.highpass.bypass == 0)
            {
                f.highpass.bypass = 1;
                cmdBypass.Tag = "eq_on_small"; HPFparam.ByPass = 0;
            }
            else 
            {
                f.highpass.bypass = 0;
                cmdBypass.Tag = "eq_off_small"; HPFparam.ByPass = 1;
            }
            HPFdata = f;
            SyvoRio.lib.ManageDSP.OUTPUT_XOVER(modData.GroupID, modData.DeviceID, modData.IOside,
                                               modData.chindex, 0,
                                               SyvoRio.lib.kStruct.EQ_CMD.OP_LSBPassL);
            if (evnDataChange != null) evnDataChange(chLink, SyvoRio.lib.kStruct.MODULE_TYPE.FILTER);
        }
    }
}
