/*
 * Horizontal level meter that fills the panel stkVU with FastVUMeter bars and feeds them
 * signed-byte levels. It always creates two meters, but only shows the second when isStereo is
 * true. Changing isStereo rebuilds both meters from scratch. The UpdateVU overloads pass raw
 * values to each meter's UpdateVisuals or UpdateLimitVisuals and store the results on that meter.
 */
using System.Windows;
using System.Windows.Controls;
using DSP.Controls.Meter;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// LevelMeterHor.xaml 的互動邏輯
    /// </summary>
    public partial class LevelMeterHor : UserControl
    {
        /// <summary>
        /// Registered with the default false, so a new control starts with one meter; any change
        /// runs onIsStereoChange.
        /// </summary>
        public static readonly DependencyProperty isStereoProperty = DependencyProperty.Register("isStereo", typeof(bool), typeof(LevelMeterHor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onIsStereoChange));
        public bool isStereo { get { return (bool)GetValue(isStereoProperty); } set { SetValue(isStereoProperty, value); } }

        /// <summary>
        /// Index 0 is the mono or left meter and index 1 is the right meter; CreateVU replaces both
        /// instances each time it runs.
        /// </summary>
        private FastVUMeter[] vuOut = new FastVUMeter[2];

        public LevelMeterHor()
        {
            InitializeComponent();
            CreateVU();
        }

        private static void onIsStereoChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LevelMeterHor LM)
            {
                var value = (bool)e.NewValue;
                LM.isStereo = value;
                // Rebuilds the meters so their count and height match the new mode.
                LM.CreateVU();
            }
        }

        private void CreateVU()
        {
            // Clearing first stops a rebuild from adding meters on top of the old ones.
            stkVU.Children.Clear();
            var VUheight = 14;
            // Stereo shows two bars 8 high each, while mono shows one bar 14 high.
            if (isStereo) VUheight = 8;
            for (int i = 0; i < 2; i++)
            {
                vuOut[i] = new FastVUMeter();

                vuOut[i].Height = VUheight;
                vuOut[i].BlockNumber = 44;
                vuOut[i].LimitSegNum = 7;

                vuOut[i].vuOrientation = true;
            }
            if (isStereo)
            {
                stkVU.Children.Add(vuOut[0]);
                stkVU.Children.Add(vuOut[1]);
            } else stkVU.Children.Add(vuOut[0]);
        }

        public void UpdateVU(sbyte vuData)
        {
            vuOut[0].posvalue = vuOut[0].UpdateVisuals(vuData);
        }
        public void UpdateVU(sbyte vuL, sbyte vuR)
        {
            vuOut[0].posvalue = vuOut[0].UpdateVisuals(vuL);
            // In mono the second meter is not in the panel, so vuR is ignored.
            if (isStereo)
                vuOut[1].posvalue = vuOut[1].UpdateVisuals(vuR);
        }

        public void UpdateVU(sbyte vuData, sbyte LimitData, bool mono)
        {
            // The limit value is set before the level for the same meter.
            vuOut[0].LimitValue = vuOut[0].UpdateLimitVisuals(LimitData);
            vuOut[0].posvalue = vuOut[0].UpdateVisuals(vuData);
        }

        public void UpdateVU(sbyte vuL, sbyte vuR, sbyte LimitL, sbyte LimitR, bool mono)
        {
            vuOut[0].LimitValue = vuOut[0].UpdateLimitVisuals(LimitL);
            vuOut[0].posvalue = vuOut[0].UpdateVisuals(vuL);

            if (isStereo)
            {
                vuOut[1].LimitValue = vuOut[1].UpdateLimitVisuals(LimitR);
                vuOut[1].posvalue = vuOut[1].UpdateVisuals(vuR);
            }
        }

    }
}
