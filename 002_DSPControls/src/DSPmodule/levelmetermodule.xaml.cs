/*
 * Meter module that fills two panels: stkLimit holds reversed limit meters and stkOutput holds
 * output meters. Each set has two FastVUMeter instances, but the second of each is only added when
 * isStereo is true. Setting isStereo rebuilds every meter, with each meter 14 wide in mono and 8
 * wide in stereo. UpdateVU drives the output meters and UpdateLimitVU drives the limit meters,
 * each taking int levels through UpdateVisuals.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using DSP.Controls.Meter;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// LevelMeterModule.xaml 的互動邏輯
    /// </summary>
    public partial class LevelMeterModule : UserControl
    {

        public static readonly DependencyProperty isStereoProperty = DependencyProperty.Register("isStereo", typeof(bool), typeof(LevelMeterModule),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onIsStereoChange));

        public bool isStereo { get { return (bool)GetValue(isStereoProperty); } set { SetValue(isStereoProperty, value); } }

        public tag_module_header modData;
        public bool ConvertLevel = false;

        /// <summary>
        /// Limit meters: index 0 is mono or left and index 1 is right; CreateVU replaces them.
        /// </summary>
        private FastVUMeter[] vuLimit = new FastVUMeter[2];
        /// <summary>
        /// Output meters, indexed the same way as vuLimit.
        /// </summary>
        private FastVUMeter[] vuOut = new FastVUMeter[2];

        public LevelMeterModule()
        {
            InitializeComponent();
            CreateVU();
        }
        private static void onIsStereoChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LevelMeterModule LM)
            {
                var value = (bool)e.NewValue;
                LM.isStereo = value;
                // Rebuilding makes the meter count and width match the new mode.
                LM.CreateVU();
            }
        }
        private void CreateVU()
        {
            // Both panels are cleared so a rebuild does not stack duplicate meters.
            stkLimit.Children.Clear();
            stkOutput.Children.Clear();
            int iVuWh = 14;
            if (isStereo) iVuWh = 8;

            for (int i = 0; i < 2; i++)
            {
                vuLimit[i] = new FastVUMeter();
                vuLimit[i].BlockNumber = 44;
                vuLimit[i].vuOrientation = false;
                // ReverseVU is set only on the limit meters, and their position starts at 0.
                vuLimit[i].ReverseVU = true;
                vuLimit[i].posvalue = 0;
                vuLimit[i].Width = iVuWh;

                vuOut[i] = new FastVUMeter();
                vuOut[i].BlockNumber = 44;
                vuOut[i].vuOrientation = false;
                vuOut[i].Width = iVuWh;
            }

            // Both meters are always built, but only index 0 of each set is shown in mono.
            if (isStereo)
            {
                stkLimit.Children.Add(vuLimit[0]);
                stkLimit.Children.Add(vuLimit[1]);
                stkOutput.Children.Add(vuOut[0]);
                stkOutput.Children.Add(vuOut[1]);
            }else
            {
                stkLimit.Children.Add(vuLimit[0]);
                stkOutput.Children.Add(vuOut[0]);
            }

        }
        /// <summary>
        /// Updates only the first output meter, for mono use.
        /// </summary>
        public void UpdateVU(int vuL)
        {
            vuOut[0].posvalue = vuOut[0].UpdateVisuals(vuL);
        }
        public void UpdateVU(int vuL, int vuR)
        {
            vuOut[0].posvalue = vuOut[0].UpdateVisuals(vuL);
            // The right value is dropped in mono because the second meter is not displayed.
            if (isStereo)
                vuOut[1].posvalue = vuOut[1].UpdateVisuals(vuR);
        }

        public void UpdateLimitVU(int vuL)
        {
            vuLimit[0].posvalue = vuLimit[0].UpdateVisuals(vuL);
        }

        public void UpdateLimitVU(int vuL, int vuR)
        {
            vuLimit[0].posvalue = vuLimit[0].UpdateVisuals(vuL);
            // Same as UpdateVU, but for the limit meters.
            if (isStereo)
                vuLimit[1].posvalue = vuLimit[1].UpdateVisuals(vuR);
        }

    }
}
