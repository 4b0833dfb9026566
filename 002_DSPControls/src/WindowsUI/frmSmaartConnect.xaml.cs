/*
 * Turns a loaded text file into an impulse response and hands it to the ctrFIR control. The file
 * is either one coefficient per line, or measured frequency, dB magnitude and phase-in-degrees
 * rows. For measured rows, ConvertTxtToImpulseResponse parses them and resamples them with
 * InterpolateBoundary onto evenly spaced bins from 0 Hz to Nyquist. It then converts each bin to
 * in-phase and quadrature parts and inverse-transforms them to 1024 samples.
 * SmaartToImpulseResponse does the same job over tab-separated rows through the radix-2 Ifft and
 * Fft helpers. The only state shared between these methods is the two constants.
 */
using DSP.Controls.DSPmodule;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

using SyvoRio.lib.smaart;
using Microsoft.Win32;
using System.IO;
using System.Text;
namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmSmaartConnect.xaml
    /// </summary>
    public partial class frmSmaartConnect : Window
    {
        /// <summary>
        /// With FFT_SIZE these fix the bin spacing at 48000 / 1024 = 46.875 Hz; the literals 513
        /// and 1024 in ConvertTxtToImpulseResponse equal FFT_SIZE / 2 + 1 and FFT_SIZE.
        /// </summary>
        private const double SAMPLE_RATE = 48000.0;
        private const int FFT_SIZE = 1024;

        public frmSmaartConnect()
        {
            InitializeComponent();
            DataContext = new SmaartViewModel();
            ctrFIR.CreateBlankFIR(true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {

        }


        private void FormHeader_evnExit()
        {
            this.Close();
        }

        private void FormHeader_evnMinisize()
        {

        }

        /// <summary>
        /// DragMove is only valid while the left button is down, so the check keeps WPF from
        /// throwing for right or middle clicks.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// DisplayName joins the three properties as the name followed by address and port in
        /// parentheses.
        /// </summary>
        public class SmaartDevice
        {
            public string Name { get; set; }
            public string IPAddress { get; set; }
            public int Port { get; set; }

            public string DisplayName => $"{Name} ({IPAddress}:{Port})";
        }

        private void LoadFir_Click(object sender, RoutedEventArgs e)
        {

            var openFile = new OpenFileDialog();
            openFile.Filter = "rePhase File (*.txt;*.csv)|*.txt;*.csv";
            if (openFile.ShowDialog() == true)
            {
                // Open document
                double[] firData;
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(openFile.FileName, Encoding.UTF8);
                    firData = new double[lines.Length];
                    for (int i = 0; i < lines.Length; i++)
                    {
                        firData[i] = Convert.ToDouble(lines[i]);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);

                    return;
                }
                ctrFIR.SetFirData(firData, false);


            }

        }

        private void LoadAscii_Click(object sender, RoutedEventArgs e)
        {

            var openFile = new OpenFileDialog();
            openFile.Filter = "rePhase File (*.txt;*.csv)|*.txt;*.csv";
            if (openFile.ShowDialog() == true)
            {
                // Open document
                string[] lines;
                // Reading and converting are caught separately, so an unreadable file and a file
                // without usable rows both end with the exception text shown and nothing passed to
                // ctrFIR.
                try {   lines = File.ReadAllLines(openFile.FileName, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                  
                    return;
                }
              
                double[] firData;
                try
                {
                    firData = ConvertTxtToImpulseResponse(lines);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);

                    return;
                }

                ctrFIR.SetFirData(firData, false);


            }
        }
        /// <summary>
        /// Returns 1024 samples built by a direct real inverse DFT over 513 bins, rotated so time
        /// zero sits at index 512, then Hann windowed; it throws when no usable row is found.
        /// </summary>
        public static double[] ConvertTxtToImpulseResponse(string[] lines)
        {
            List<double> rawFreqs = new List<double>();
            List<double> rawMags = new List<double>();
            List<double> rawPhases = new List<double>();

            // 1. อ่านไฟล์ดิบตามจำนวนบรรทัดจริง
            foreach (var line in lines)
            {
                // Header rows containing these words are skipped before any number parsing.
                if (string.IsNullOrWhiteSpace(line) || line.Contains("smaart") || line.Contains("Frequency")) continue;

                // แยกคอลัมน์ (รองรับทั้ง Space และ Tab)
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                // Rows need at least three whitespace-separated fields and a numeric first field;
                // a '*' in magnitude or phase drops the row.
                if (parts.Length >= 3 && double.TryParse(parts[0], out double freq))
                {
                    string magStr = parts[1];
                    string phaseStr = parts[2];

                    // ยกเว้นค่า *
                    if (magStr != "*" && phaseStr != "*")
                    {
                        rawFreqs.Add(freq);
                        // double.Parse uses the current culture and throws on text other than '*',
                        // which aborts the conversion.
                        rawMags.Add(double.Parse(magStr));
                        rawPhases.Add(double.Parse(phaseStr));
                    }
                }
            }

            if (rawFreqs.Count == 0)
                throw new InvalidOperationException("ไม่พบข้อมูลความถี่ในไฟล์ดิบ");

            // 2. เตรียม Grid ภายใน (513 จุด สำหรับ 1024 Taps)
            int numPts = 513;
            // Bin k covers k·46.875 Hz, so bin 512 is 24000 Hz, the Nyquist frequency at 48 kHz.
            double[] regMags = new double[numPts];
            double[] regPhases = new double[numPts];
            double firstFreq = rawFreqs[0];
            // The grid starts at 0 Hz and steps by sample rate / FFT size, so bin k stands for
            // k·fs/N as the inverse DFT below expects. Bins outside the measured range hold the
            // nearest measured row.
            double targetStep = SAMPLE_RATE / FFT_SIZE;

            // 3. สุ่มค่าใหม่บน Grid ที่ห่างเท่ากัน (Linear Interpolation)
            for (int i = 0; i < numPts; i++)
            {
                // Magnitude is interpolated in dB and phase in degrees, so a jump across ±180° in
                // the data is blended straight through rather than wrapped.
                double tFreq = i * targetStep;
                regMags[i] = InterpolateBoundary(tFreq, rawFreqs, rawMags);
                regPhases[i] = InterpolateBoundary(tFreq, rawFreqs, rawPhases);
            }

            // 4. ผลรวม I และ Q ของความถี่
            double[] inphase = new double[numPts];
            double[] quadrature = new double[numPts];
            for (int i = 0; i < numPts; i++)
            {
                // dB to linear amplitude, e.g. -6 dB gives 10^-0.3 ≈ 0.501; phase 90° then puts
                // all of it into quadrature.
                double linearMag = Math.Pow(10.0, regMags[i] / 20.0);
                double phaseRad = regPhases[i] * Math.PI / 180.0;
                inphase[i] = linearMag * Math.Cos(phaseRad);
                quadrature[i] = linearMag * Math.Sin(phaseRad);
            }

            // 5. สังเคราะห์ IR ด้วย Summation
            double[] rawTime = new double[1024];
            for (int n = 0; n < 1024; n++)
            {
                // Bin 0 (DC) appears once in the sum and only its in-phase part is used.
                double sum = inphase[0];
                for (int k = 1; k < numPts - 1; k++)
                {
                    // Bins 1..511 appear twice in a real signal, as a bin and its conjugate, so
                    // each adds 2·Re(X·e^{j2πkn/N}) = 2(I·cos − Q·sin).
                    sum += 2.0 * (inphase[k] * Math.Cos(2.0 * Math.PI * k * n / 1024.0) - quadrature[k] * Math.Sin(2.0 * Math.PI * k * n / 1024.0));
                }
                // The Nyquist bin is added once with its in-phase part only; its cosine reduces to
                // ±1 as n alternates.
                sum += inphase[numPts - 1] * Math.Cos(2.0 * Math.PI * (numPts - 1) * n / 1024.0);
                // The 1/N factor completes the inverse DFT.
                rawTime[n] = sum / 1024.0;
            }
            // 6. Circular Shift จาก ปลายอาร์เรย์ (512 ถึง 1023) มาไว้หน้าสุด (0 ถึง 511)
            double[] shifted = new double[1024];
            int shiftPoint = 512;
            for (int n = 0; n < 1024; n++)
            {
                // ย้ายค่าให้เรียงตามลำดับ: 512..1023 -> 0..511
                int targetIndex = (n + shiftPoint) % 1024;
                // Sample n moves to (n + 512) mod 1024, e.g. n = 0 lands at 512 and n = 600 at 88,
                // so the response centred on time zero becomes a contiguous pulse.
                shifted[targetIndex] = rawTime[n];
            }

            // 7. ใส่ Hann Window เพื่อดัดรูปหางคลื่น Aliasing ให้เป็นลอนน้ำไหล (Gentle Decay)
            double[] finalResult = new double[1024];
            for (int i = 0; i < 1024; i++)
            {
                // Hann window with the 1023 denominator is exactly zero at both i = 0 and i = 1023
                // and peaks near the middle, where the shifted pulse sits.
                double win = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / 1023.0));
                finalResult[i] = shifted[i] * win;
            }

            return finalResult;
        }

        // ฟังก์ชันเสริมสำหรับหาค่าแบบ Linear Interpolation ระหว่างจุดซ้าย-ขวา (ค้างค่าที่ขอบ)
        private static double InterpolateBoundary(double target, List<double> x, List<double> y)
        {
            // Targets outside the measured span hold the first or last value; x must be ascending
            // because List.BinarySearch relies on it.
            if (target <= x[0]) return y[0];
            if (target >= x[x.Count - 1]) return y[y.Count - 1];

            // On an exact match the stored value is returned; otherwise ~index is the first larger
            // element.
            int index = x.BinarySearch(target);
            if (index >= 0) return y[index];

            int insertionPoint = ~index;
            int prevIndex = insertionPoint - 1;

            if (prevIndex < 0) return y[0];

            // Example: x = 20 and 100, y = 0 and -6, target 46.875 gives fraction 0.336 and about
            // -2.02.
            double fraction = (target - x[prevIndex]) / (x[insertionPoint] - x[prevIndex]);
            return y[prevIndex] + fraction * (y[insertionPoint] - y[prevIndex]);
        }

        /// <summary>
        /// Unlike ConvertTxtToImpulseResponse this splits on tabs only, parses with the invariant
        /// culture and interpolates in linear amplitude and radians; the result is not rotated or
        /// windowed.
        /// </summary>
        public static double[] SmaartToImpulseResponse(string[] lines, double sampleRate = 48000.0, int fftSize = 1024)
        {
            // ดึงข้อมูลเฉพาะ Mag และ Phase
            List<double> sparseFreqs = new List<double>();
            List<double> sparseMags = new List<double>();
            List<double> sparsePhases = new List<double>();

            foreach (var line in lines)
            {
                // A '*' or header field fails TryParse, so those rows drop out without throwing.
                var parts = line.Trim().Split('\t');
                if (parts.Length >= 3 &&
                    double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double f) &&
                    double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double mag) &&
                    double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double phase))
                {
                    sparseFreqs.Add(f);
                    sparseMags.Add(Math.Pow(10, mag / 20.0)); // แปลง dB -> Linear Amplitude เพื่อคำนวณ I/Q
                    sparsePhases.Add(phase * Math.PI / 180.0); // แปลงองศา -> เรเดียน
                }
            }

            if (sparseFreqs.Count == 0)
                throw new ArgumentException("ไม่พบข้อมูลที่ใช้งานได้ในไฟล์");

            // ขอบเขตการสร้างเฟร์ม I/Q
            int positiveFreqPts = (fftSize / 2) + 1; // 513
            double fStep = sampleRate / fftSize; // 46.875 Hz

            double[] inphase = new double[positiveFreqPts];
            double[] quadrature = new double[positiveFreqPts];

            // ลูปแรก: สร้างเฟร์ม I และ Q จากข้อมูล Sparse
            for (int k = 0; k < positiveFreqPts; k++)
            {
                double currentFreq = k * fStep;

                // ค้นหา index ขวา (Upper Index) ที่มากกว่าหรือเท่ากับความถี่ปัจจุบัน
                int upperIdx = sparseFreqs.BinarySearch(currentFreq);
                // After the complement upperIdx is the first frequency at or above the bin; 0
                // means below the first row and Count means above the last.
                if (upperIdx < 0) upperIdx = ~upperIdx;

                double interpMag, interpPhase;

                if (upperIdx <= 0)
                {
                    // ต่ำกว่าความถี่น้อยสุด ให้ใช้ค่าสิ้นสุดของซ้ายสุด (Hold First)
                    interpMag = sparseMags[0];
                    interpPhase = sparsePhases[0];
                }
                else if (upperIdx >= sparseFreqs.Count)
                {
                    // สูงกว่าความถี่สูงสุด ให้ใช้ค่าสิ้นสุดของขวาสุด (Hold Last)
                    interpMag = sparseMags[sparseFreqs.Count - 1];
                    interpPhase = sparsePhases[sparseFreqs.Count - 1];
                }
                else
                {
                    double f1 = sparseFreqs[upperIdx - 1];
                    double f2 = sparseFreqs[upperIdx];
                    // Example: rows at 40 Hz and 50 Hz and bin 1 at 46.875 Hz give fraction 0.6875
                    // toward the 50 Hz values.
                    double fraction = (currentFreq - f1) / (f2 - f1); // สัดส่วนระหว่าง F1 กับ F2

                    interpMag = sparseMags[upperIdx - 1] + fraction * (sparseMags[upperIdx] - sparseMags[upperIdx - 1]);
                    interpPhase = sparsePhases[upperIdx - 1] + fraction * (sparsePhases[upperIdx] - sparsePhases[upperIdx - 1]);
                }

                // Cartesian Form
                inphase[k] = interpMag * Math.Cos(interpPhase);
                quadrature[k] = interpMag * Math.Sin(interpPhase);
            }

            // re / im arrays สำหรับ IFFT เต็ม 1024 bins (Hermitian spectrum)
            double[] re = new double[fftSize];
            double[] im = new double[fftSize];

            // k = 0 (DC) และ k = last (Nyquist): ไม่มี conjugate เพราะเป็นจริงล้วน
            re[0] = inphase[0];
            im[0] = 0;

            // Filling bin k and bin fftSize − k with conjugate values makes the spectrum
            // Hermitian, so the inverse transform comes out real and only re is kept.
            for (int k = 1; k < positiveFreqPts - 1; k++)
            {
                // ตำแหน่งปกติ: ใช้ค่า I และ Q โดยตรง
                re[k] = inphase[k];
                im[k] = quadrature[k];

                // ตำแหน่ง 1024-k (conjugate): Re เหมือนเดิม Im ติดลบ
                re[fftSize - k] = inphase[k];
                im[fftSize - k] = -quadrature[k];
            }

            // The Nyquist bin is real and has no mirror, so its imaginary part is set to zero.
            re[positiveFreqPts - 1] = inphase[positiveFreqPts - 1];
            im[positiveFreqPts - 1] = 0;

           // Ifft works in place, leaving the time samples in re.
           Ifft(re, im, fftSize);   // C# inline สั้น ๆ ไม่ต้องพึ่ง liveProcessCore

            // The array holds fftSize + 1 entries; the loop copies the 1024 samples into 0..1023
            // and the extra last entry stays zero.
            double[] ir = new double[fftSize + 1];
            ir[0] = 0;
            for (int i = 0; i < fftSize; i++)
            {
                ir[i] = re[i];
            }
            ir[fftSize] = 0;

            return ir;
        }

        //  Inline DSP helpers — ไม่ต้องพึ่ง liveProcessCore 

        /// <summary>IFFT สำหรับ fftSize ที่เป็น power of 2 (ใช้ Radix-2 Cooley-Tukey)</summary>
        private static void Ifft(double[] re, double[] im, int n)
        {
            // Conjugate → FFT → Conjugate แล้วหารด้วย N
            for (int i = 0; i < n; i++) im[i] = -im[i];
            // The inverse is built as conj(FFT(conj X)) / n: imaginary parts are negated before
            // and after the forward transform.
            Fft(re, im, n);
            for (int i = 0; i < n; i++)
            {
                re[i] = re[i] / n;
                im[i] = -im[i] / n;
            }
        }

        /// <summary>
        /// Forward in-place radix-2 transform; n must be a power of two and both arrays at least n
        /// long.
        /// </summary>
        private static void Fft(double[] re, double[] im, int n)
        {
            // Bit-reversal permutation
            for (int i = 1, j = 0; i < n; i++)
            {
                // j tracks the bit-reversed value of i by carrying from the top bit down; for n =
                // 8, i = 1 swaps with 4 and i = 3 with 6, and i < j keeps each pair from swapping
                // twice.
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }

            // Cooley-Tukey butterfly
            for (int len = 2; len <= n; len <<= 1)
            {
                // Negative angle gives twiddle e^{-j2π/len}, the forward-transform sign.
                double ang = -2.0 * Math.PI / len;
                double wRe = Math.Cos(ang), wIm = Math.Sin(ang);

                for (int i = 0; i < n; i += len)
                {
                    double curRe = 1.0, curIm = 0.0;
                    for (int j = 0; j < len / 2; j++)
                    {
                        double uRe = re[i + j], uIm = im[i + j];
                        // v is the odd-half element times the current twiddle; u ± v writes both
                        // butterfly outputs over their inputs.
                        double vRe = re[i + j + len / 2] * curRe - im[i + j + len / 2] * curIm;
                        double vIm = re[i + j + len / 2] * curIm + im[i + j + len / 2] * curRe;

                        re[i + j] = uRe + vRe;
                        im[i + j] = uIm + vIm;
                        re[i + j + len / 2] = uRe - vRe;
                        im[i + j + len / 2] = uIm - vIm;

                        // The twiddle advances by one complex multiplication per j; the temporary
                        // keeps the old real part for the imaginary update.
                        double newCurRe = curRe * wRe - curIm * wIm;
                        curIm = curRe * wIm + curIm * wRe;
                        curRe = newCurRe;
                    }
                }
            }
        }
    }



}
