/*
 * Builds a row of level meters in stkVU and updates them by index. CreateVU must run first, since
 * UpdateVU ignores empty slots. The shared isLimit byte decides whether an update also sets a
 * limit, taken from limitValue or from the third argument.
 */
using DSP.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Digit_DSP_wpf.DSPcontrol
{
    /// <summary>
    /// ctrVU.xaml 的交互逻辑
    /// </summary>
    public partial class ctrVU : UserControl
    {
        public ctrVU()
        {
            InitializeComponent();
        }
        public byte isLimit;
        public int limitValue;
        public int vuNum;
        /// <summary>
        /// The array has 255 fixed slots and CreateVU fills indices 0 to vuNumber-1, so vuNumber
        /// must not exceed 255.
        /// </summary>
        public ctrLevelMeter[] VU = new ctrLevelMeter[255];
        public void CreateVU(int vuNumber)
        {
            vuNum = vuNumber;
            // Clearing first stops repeated calls from stacking old meters beside new ones.
            stkVU.Children.Clear();
            for (int i = 0; i < vuNumber; i++)
            {
                VU[i] = new ctrLevelMeter();
                VU[i].Name = "vu" + i.ToString();
                VU[i].Width = 10;
                // Every meter except the last gets a 2-unit right gap, so three meters span 3×10 +
                // 2×2 = 34 units.
                if (i < vuNumber - 1)
                    VU[i].Margin = new Thickness(0, 0, 2, 0);

                VU[i].BlockNumber = 12;
                VU[i].LimitSegNum = 3;
                VU[i].ClipSegNum = 1;
                VU[i].BackBroundBrush = Brushes.Black;
                VU[i].Background = Brushes.Black;
                VU[i].UnlightBrush = Brushes.Black;
                VU[i].Minimum = 0;
                VU[i].Maximum = 96;

                stkVU.Children.Add(VU[i]);
            }
        }
        public void UpdateVU(int vuNumber, int Value)
        {
            if (VU[vuNumber] == null)
                return;

            // Zero turns limiting off, and any other value turns it on.
            if (isLimit == 0)
                VU[vuNumber].isLimit = false;
            else
            {
                VU[vuNumber].isLimit = true;
                VU[vuNumber].LimitValue = limitValue;
            }
            VU[vuNumber].posvalue = Value;
        }
        /// <summary>
        /// This works like the two-argument form, but the limit comes from limitValuee instead of
        /// the shared field.
        /// </summary>
        public void UpdateVU(int vuNumber, int Value, int limitValuee)
        {
            if (VU[vuNumber] == null)
                return;

            if (isLimit == 0)
                VU[vuNumber].isLimit = false;
            else
            {
                VU[vuNumber].isLimit = true;
                VU[vuNumber].LimitValue = limitValuee;
            }
            VU[vuNumber].posvalue = Value;
        }
    }
}
