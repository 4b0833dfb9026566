/*
 * Lets the user edit FIR design parameters (sample count, shift, HPF and LPF values, window and
 * filter type), recomputes the coefficients after each accepted change, and publishes them through
 * evnDataChange. Every handler first writes into genData and then calls SendData. SendData passes
 * genData to firGen.CalculateFIR and stores the result in FIRcoef. The constructor fills the combo
 * boxes from enum names and the text boxes from genData's defaults. It then computes a first
 * coefficient set without raising the event.
 */
using System;

using System.Windows.Controls;
using System.Windows.Input;


namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// FIRgen.xaml 的互動邏輯
    /// </summary>
    public partial class FIRgen : UserControl
    {
        /// <summary>
        /// Subscribers receive the same array that was just assigned to FIRcoef.
        /// </summary>
        public delegate void FIRevent(double[] Coef);
        public event FIRevent evnDataChange = null;

        /// <summary>
        /// Holds the current parameter set. Text boxes are read back into it only on Enter; arrow
        /// keys change it directly.
        /// </summary>
        private SyvoRio.lib.FIRgenerator.tag_FIRgen genData = new SyvoRio.lib.FIRgenerator.tag_FIRgen(0);
        SyvoRio.lib.FIRgenerator firGen = new SyvoRio.lib.FIRgenerator();
        /// <summary>
        /// Replaced with a new array on each recompute rather than updated in place.
        /// </summary>
        public double[] FIRcoef = new double[0];
        public FIRgen()
        {
            this.InitializeComponent();

            // Items are added in enum declaration order. The handlers cast SelectedIndex straight
            // back to the enum, which assumes the enum values run 0, 1, 2 and so on.
            var WindowTypes = Enum.GetNames(typeof(SyvoRio.lib.FIRgenerator.WindowType));
            for (int i = 0; i < WindowTypes.Length; i++)
            {
                cboWindowType.Items.Add(WindowTypes[i]);
            }
            cboWindowType.SelectedIndex = (int)genData.WinTyp;

            var FilterTypes = Enum.GetNames(typeof(SyvoRio.lib.FIRgenerator.FilterType));
            for (int i = 0; i < FilterTypes.Length; i++)
            {
                cboFilterType.Items.Add(FilterTypes[i]);
            }
            cboFilterType.SelectedIndex = (int)genData.FiltTyp;

            txtSample.Text = genData.SampleNum.ToString();
            txtShiftSample.Text = genData.ShiftNum.ToString();
            txtHPF.Text = genData.HPF.ToString();
            txtLPF.Text = genData.LPF.ToString();

            // Same call as in SendData but without notifying subscribers, so listeners hear only
            // of later changes. The first argument 48000 is repeated in SendData; keep the two in
            // step.
            FIRcoef = firGen.CalculateFIR(48000, 
                                          genData.ShiftNum, genData.HPF, genData.LPF, 
                                          genData.SampleNum, genData.WinTyp, genData.FiltTyp);

        }

        private void SendData()
        {
            FIRcoef = firGen.CalculateFIR(48000, 
                                          genData.ShiftNum, genData.HPF, genData.LPF,
                                          genData.SampleNum, genData.WinTyp, genData.FiltTyp);


            // The null check lets recomputation run even when nothing has subscribed.
            if (this.evnDataChange != null)
            {
                evnDataChange(FIRcoef);
            }
        }

        /// <summary>
        /// Runs whenever the list closes. Each close recomputes and raises the event, even if the
        /// same item was kept.
        /// </summary>
        private void cboFilterType_DropDownClosed(object sender, EventArgs e)
        {
            genData.FiltTyp = (SyvoRio.lib.FIRgenerator.FilterType)cboFilterType.SelectedIndex;
            SendData();
        }

        private void cboWindowType_DropDownClosed(object sender, EventArgs e)
        {
            genData.WinTyp = (SyvoRio.lib.FIRgenerator.WindowType)(byte)cboWindowType.SelectedIndex;
            SendData();
        }

        private void txtShiftSample_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Text that is not an integer is ignored. In that case genData and
                // the coefficients stay unchanged.
                int shiftNum;
                if (int.TryParse(txtShiftSample.Text, out shiftNum))
                {
                    genData.ShiftNum = shiftNum;
                    SendData();
                }
            }
            else if (e.Key == Key.Up)
            {
                // Up and Down step by one and rewrite the text box. Any typed text not yet
                // confirmed with Enter is discarded.
                genData.ShiftNum++;
                txtShiftSample.Text = genData.ShiftNum.ToString();
                SendData();
            }
            else if (e.Key == Key.Down)
            {
                genData.ShiftNum--;
                txtShiftSample.Text = genData.ShiftNum.ToString();
                SendData();
            }
        }

        private void txtSample_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                int sampleNum;
                // Unlike the arrow keys, Enter leaves ShiftNum as it was. Text that is not an
                // integer is ignored.
                if (int.TryParse(txtSample.Text, out sampleNum))
                {
                    genData.SampleNum = sampleNum;
                    SendData();
                }
            }
            else if (e.Key == Key.Up)
            {
                genData.SampleNum++;
                txtSample.Text = genData.SampleNum.ToString();
                // Arrow steps re-centre the shift at half the sample count using integer division,
                // overwriting any manual shift. For example, 31 stepped up to 32 gives shift 16,
                // and 32 stepped down to 31 gives 15.
                genData.ShiftNum = genData.SampleNum / 2;
                txtShiftSample.Text = genData.ShiftNum.ToString();
                SendData();
            }
            else if (e.Key == Key.Down)
            {
                genData.SampleNum--;
                txtSample.Text = genData.SampleNum.ToString();
                genData.ShiftNum = genData.SampleNum / 2;
                txtShiftSample.Text = genData.ShiftNum.ToString();
                SendData();
            }
        }

        private void txtHPF_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                double hpf;
                // Parsing uses the current culture's number format. Text that fails to parse
                // leaves HPF and the coefficients unchanged.
                if (double.TryParse(txtHPF.Text, out hpf))
                {
                    genData.HPF = hpf;
                    SendData();
                }
            }
            else if (e.Key == Key.Up)
            {
                // Steps by 1.0, so a fractional value keeps its fraction (12.5 becomes 13.5).
                genData.HPF++;
                txtHPF.Text = genData.HPF.ToString();
                SendData();
            }
            else if (e.Key == Key.Down)
            {
                genData.HPF--;
                txtHPF.Text = genData.HPF.ToString();
                SendData();
            }
        }

        private void txtLPF_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                double lpf;
                // Same rules as txtHPF_KeyDown, applied to LPF.
                if (double.TryParse(txtLPF.Text, out lpf))
                {
                    genData.LPF = lpf;
                    SendData();
                }
            }
            else if (e.Key == Key.Up)
            {
                genData.LPF++;
                txtLPF.Text = genData.LPF.ToString();
                SendData();
            }
            else if (e.Key == Key.Down)
            {
                genData.LPF--;
                txtLPF.Text = genData.LPF.ToString();
                SendData();
            }
        }
    }

}
