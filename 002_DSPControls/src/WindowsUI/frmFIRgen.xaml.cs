/*
 * A window that takes generated FIR data from its child controls and passes it on through
 * evnFIRdata. The first handler copies up to 512 values into a fixed buffer and raises that
 * buffer. The second handler adds incoming coefficients to those stored values, writes the sums
 * into the upper half of a 1024-entry buffer, and raises that larger buffer instead.
 */
using DSP.Controls.DSPmodule;
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmFIRgen.xaml
    /// </summary>
    public partial class frmFIRgen : Window
    {
        /// <summary>
        /// Holds the latest values from FIRgen_evnDataChange. If a later input is shorter, the
        /// entries past its length keep their earlier values. Subscribers get this same array
        /// instance every time.
        /// </summary>
        double[] ResutData = new double[512];
        /// <summary>
        /// Only indices 512 to 1023 are written in this file, so the lower half keeps its initial
        /// zeros.
        /// </summary>
        double[] resData=new double [1024];
        /// <summary>
        /// Event custom for FIR width DATA length=512
        /// </summary>
        /// <param name="FirData"></param>
        public delegate void FIRdataEvent(double[] FirData);
        /// <summary>
        /// Event custom for FIR width DATA length=512
        /// </summary>
        public event FIRdataEvent evnFIRdata;
        public frmFIRgen()
        {
            InitializeComponent();
        }
        private void frmHeader_evnExit()
        {
            Close();
        }

        private void frmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        private void FIRgen_evnDataChange(double[] genData)
        {
            // The copy length is capped at 512: a 600-element input copies 512 values, while a
            // 100-element input copies 100.
            int Canlen = genData.Length;
            if (Canlen > 512)
                Canlen = 512;
            for (int i = 0; i < Canlen; i++)
            {
                ResutData[i] = genData[i];
            }
            if (evnFIRdata != null)
                evnFIRdata(ResutData);
        }
        private void FIRgen_evnDataChange_1(double[] Coef)
        {
            int Canlen = Coef.Length;
            if (Canlen > 512)
                Canlen = 512;
            for (int i = 0; i < Canlen; i++)
            {
                // Each output is the stored value plus the matching coefficient, shifted up by
                // 512. For example, stored 0.5 and coefficient 0.25 at i=3 give 0.75 at index 515.
                resData[i + 512] = ResutData[i]+Coef[i];
            }
            if (evnFIRdata != null)
                evnFIRdata(resData);
        }
    }
}
