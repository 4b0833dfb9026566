/*
 * Draws a level meter for one channel, reading the current level from the shared per-device level
 * tables. CreateVU must run before the other methods because it stores the module header and, when
 * GroupID is zero or less, creates the single meter. UpdateLimiterState sets the limiter flag.
 * UpdateVU then picks the input or output level, after or before the fader as AFL selects, and
 * converts it to a meter position. While the limiter flag is on, it also sets the limit marker.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockVU.xaml 的互動邏輯
    /// </summary>
    public partial class BlockVU : UserControl
    {
        private SyvoRio.lib.kStruct.tag_module_header modData;
        private ctrLevelMeter[] VU = new ctrLevelMeter[1];
        private int VUnum;
        private bool AFL = true;
        private bool LimiterEnable = false;

        public BlockVU()
        {
            this.InitializeComponent();
        }

        public void CreateVU(SyvoRio.lib.kStruct.tag_module_header hdr, bool AfterFader)
        {
            modData = hdr;
            AFL = AfterFader;
            stkVU.Children.Clear();
            if (modData.GroupID <= 0)
            {
                VU[0] = new ctrLevelMeter();
                VU[0].Width = 10;
                stkVU.Children.Add(VU[0]);
            }
        }

        public void UpdateLimiterState(kBYPASS isLimit)
        {
            // Every value other than Bypass turns the limiter marker on.
            if (isLimit == SyvoRio.lib.kStruct.kBYPASS.Bypass)
                LimiterEnable = false;
            else
                LimiterEnable = true;

            if (modData.GroupID > 0)
            {
                for (int i = 0; i < VUnum; i++)
                    VU[i].isLimit = LimiterEnable;
            }
            else
                VU[0].isLimit = LimiterEnable;
        }

        public void UpdateVU()
        {
            // If IOside is neither Input nor Output, LVL stays 0, so the meter falls to the
            // scale's minimum.
            sbyte LVL = 0;
            sbyte LimiterThreshold = 0;
            // Headers with a GroupID above zero get no meter update here.
            if (modData.GroupID <= 0)
            {

                if (modData.IOside == SyvoRio.lib.kStruct.IOside.Input)
                {
                    if (AFL)
                        LVL = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.INPUT_AFLlevel[modData.chindex];
                    else
                        LVL = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.HAlevel[modData.chindex];
                }
                else if (modData.IOside == SyvoRio.lib.kStruct.IOside.Output)
                {
                    if (AFL)
                        LVL = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[modData.chindex];
                    else
                        LVL = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_PFLlevel[modData.chindex];
                }

                if (LimiterEnable)
                {
                    LimiterThreshold = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].DSPlevel.OutputLimit[modData.chindex];
                    // The threshold goes through the same ValueMin offset as the level, so the
                    // marker and the bar share one scale.
                    VU[0].LimitValue = (int)SyvoRio.lib.TConvert.Value2VU(LimiterThreshold + SyvoRio.lib.kStruct.dBdisplay.ValueMin, SyvoRio.lib.kStruct.dBdisplay);
                }
                // The raw signed level is offset by dBdisplay.ValueMin before conversion, so a raw
                // 0 converts from exactly ValueMin.
                VU[0].posvalue = (int)SyvoRio.lib.TConvert.Value2VU(LVL + SyvoRio.lib.kStruct.dBdisplay.ValueMin, SyvoRio.lib.kStruct.dBdisplay);
            }
        }
    }
}
