using System;
using System.Numerics;

namespace SyvoRio.lib
{
    /// <summary>
    /// Tables of the EQ, GEQ and crossover. Devices and files hold table indexes, not Hz, dB or Q:
    /// a frequency index i is FreqTable[i], and so on.
    /// </summary>
    public static class EQconstaint
    {
        /// <summary>
        /// 121 log-spaced frequencies from 20 Hz to 20 kHz, 40 per decade (about 1/12 octave), so
        /// every 4th entry is a 1/3-octave centre (20, 25, 31.6 ... 20000 Hz). Values are rounded to
        /// three significant digits.
        /// </summary>
        public const int FreqTableLength = 121;
        public static readonly double[] FreqTable = CreateFreqTable();

        /// <summary>
        /// EQ gain from -24 to +24 dB in 0.5 dB steps; the middle entry (index 48) is 0 dB.
        /// </summary>
        public const int GainTableLength = 97;
        public static readonly double[] EqGain = CreateLinearTable(-24.0, 0.5, GainTableLength);

        /// <summary>
        /// Q from 0.38 to 38.7, 12 steps per doubling. Index 42 is 4.31, the Q of a 1/3-octave band
        /// that a GEQ band reset sends; index 30 is 2.15 (2/3 octave).
        /// </summary>
        public const int QTableLength = 81;
        public static readonly double[] QVFactorTable = CreateQTable();

        /// <summary>
        /// EQ band types in DSP order; the band stores DSP type + 17 (EQfftCalculate types 0x11 to
        /// 0x17).
        /// </summary>
        public const int EQtypeLength = 7;
        public static readonly string[] EQtype = new string[EQtypeLength]
        {
            "Peak", "Low Shelf", "High Shelf", "Low Pass", "High Pass", "Band Pass", "Notch"
        };

        /// <summary>
        /// Crossover types in DSP order; the band stores DSP type + 1. Types 1 to 8 are drawn with
        /// fBesselCoef, 9 to 16 with fButterWorthCoef and 17 to 20 as Linkwitz-Riley
        /// (EQfftCalculate.calculateHLPF_FFT).
        /// </summary>
        public static readonly string[] XoverType = new string[]
        {
            "Bessel 6dB", "Bessel 12dB", "Bessel 18dB", "Bessel 24dB",
            "Bessel 30dB", "Bessel 36dB", "Bessel 42dB", "Bessel 48dB",
            "Butterworth 6dB", "Butterworth 12dB", "Butterworth 18dB", "Butterworth 24dB",
            "Butterworth 30dB", "Butterworth 36dB", "Butterworth 42dB", "Butterworth 48dB",
            "Linkwitz-Riley 12dB", "Linkwitz-Riley 24dB", "Linkwitz-Riley 36dB", "Linkwitz-Riley 48dB",
        };

        /// <summary>
        /// Default band frequencies as FreqTable indexes: 8 bands one octave apart from 63 Hz to
        /// 8 kHz, 4 bands at 100 Hz, 500 Hz, 2 kHz and 8 kHz.
        /// </summary>
        public static readonly ushort[] DefaultEQfreq8 = new ushort[] { 20, 32, 44, 56, 68, 80, 92, 104 };
        public static readonly ushort[] DefaultEQfreq4 = new ushort[] { 28, 56, 80, 104 };

        /// <summary>
        /// GEQ band frequencies as FreqTable indexes: 31 bands on the 1/3-octave centres from 20 Hz
        /// to 20 kHz, 15 bands on the 2/3-octave centres from 25 Hz to 16 kHz.
        /// </summary>
        public static readonly ushort[] DefaultGEQfreq31 = CreateStepTable(0, 4, 31);
        public static readonly ushort[] DefaultGEQfreq15 = CreateStepTable(4, 8, 15);

        /// <summary>
        /// Frequency grid lines of the EQ graph and their labels (an empty label draws the line
        /// only).
        /// </summary>
        public static readonly double[] GridFreqTableMINI = new double[] { 100, 1000, 10000 };
        public static readonly string[] strGridFreqTableMINI = new string[] { "100", "1k", "10k" };
        public static readonly double[] GridFreqTableNormal = new double[] { 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
        public static readonly string[] strGridFreqTableNormal = new string[] { "50", "100", "200", "500", "1k", "2k", "5k", "10k" };
        public static readonly double[] GridFreqTableMedium = new double[] { 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000 };
        public static readonly string[] strGridFreqTableMedium = new string[] { "20", "50", "100", "200", "500", "1k", "2k", "5k", "10k", "20k" };
        public static readonly double[] GridFreqTableFull = new double[]
        {
            20, 30, 40, 50, 60, 70, 80, 90,
            100, 200, 300, 400, 500, 600, 700, 800, 900,
            1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000,
            10000, 20000
        };
        public static readonly string[] strGridFreqTableFull = new string[]
        {
            "20", "", "", "50", "", "", "", "",
            "100", "200", "", "", "500", "", "", "", "",
            "1k", "2k", "", "", "5k", "", "", "", "",
            "10k", "20k"
        };

        /// <summary>
        /// Labels of the five gain lines (-24 to +24 dB, 12 dB apart) and the seven phase lines
        /// (-180 to +180 degrees, 60 degrees apart), bottom to top.
        /// </summary>
        public static readonly string[] strGridGainTable = new string[] { "-24", "-12", "0", "12", "24" };
        public static readonly string[] strGridPhaseTable = new string[] { "-180", "-120", "-60", "0", "60", "120", "180" };

        /// <summary>
        /// Butterworth sections for orders 1 to 8 (row = order - 1), normalised to a -3 dB corner of
        /// 1. Column 0 is 1.0 when the order is odd (one first-order section s + 1). Columns 1 to 4
        /// are the damping a of the second-order sections s² + a·s + 1, a = 2·sin((2k - 1)·π / 2n);
        /// unused columns are 0.
        /// </summary>
        public static readonly double[,] fButterWorthCoef = CreateButterworthTable();

        /// <summary>
        /// Bessel sections for orders 1 to 8 (row = order - 1), normalised to a -3 dB corner of 1.
        /// [row, 0, 0] is the real pole σ of the first-order section s + σ (odd orders). [row, k, 0]
        /// and [row, k, 1] for k = 1 to 4 are a and b of the second-order sections s² + a·s + b.
        /// Unused entries are 0.
        /// </summary>
        public static readonly double[,,] fBesselCoef = CreateBesselTable();

        private static double[] CreateFreqTable()
        {
            double[] tbl = new double[FreqTableLength];
            for (int i = 0; i < FreqTableLength; i++)
            {
                tbl[i] = RoundSignificant(20.0 * Math.Pow(10.0, i / 40.0), 3);
            }
            return tbl;
        }

        private static double[] CreateQTable()
        {
            double[] tbl = new double[QTableLength];
            for (int i = 0; i < QTableLength; i++)
            {
                tbl[i] = Math.Round(4.31 * Math.Pow(2.0, (i - 42) / 12.0), 2);
            }
            return tbl;
        }

        internal static double[] CreateLinearTable(double first, double step, int count)
        {
            double[] tbl = new double[count];
            for (int i = 0; i < count; i++)
            {
                tbl[i] = Math.Round(first + i * step, 2);
            }
            return tbl;
        }

        private static ushort[] CreateStepTable(int first, int step, int count)
        {
            ushort[] tbl = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                tbl[i] = (ushort)(first + i * step);
            }
            return tbl;
        }

        private static double RoundSignificant(double value, int digits)
        {
            double scale = Math.Pow(10.0, Math.Floor(Math.Log10(value)) + 1 - digits);
            return Math.Round(Math.Round(value / scale) * scale, 6);
        }

        private static double[,] CreateButterworthTable()
        {
            double[,] tbl = new double[8, 5];
            for (int order = 1; order <= 8; order++)
            {
                if (order % 2 == 1) tbl[order - 1, 0] = 1.0;
                for (int k = 1; k <= order / 2; k++)
                {
                    tbl[order - 1, k] = Math.Round(2.0 * Math.Sin((2 * k - 1) * Math.PI / (2.0 * order)), 4);
                }
            }
            return tbl;
        }

        private static double[,,] CreateBesselTable()
        {
            double[,,] tbl = new double[8, 5, 2];
            for (int order = 1; order <= 8; order++)
            {
                // Reverse Bessel polynomial: coefficient of s^k is (2n-k)! / (2^(n-k) k! (n-k)!).
                double[] poly = new double[order + 1];
                for (int k = 0; k <= order; k++)
                {
                    poly[k] = Factorial(2 * order - k) / (Math.Pow(2.0, order - k) * Factorial(k) * Factorial(order - k));
                }

                Complex[] roots = PolyRoots(poly);

                // Scale so that |H(j1)| = 1/sqrt(2), H(s) = poly(0) / poly(s).
                double lo = 0.01, hi = 100.0;
                for (int it = 0; it < 200; it++)
                {
                    double mid = Math.Sqrt(lo * hi);
                    double mag = poly[0] / PolyAbs(poly, new Complex(0, mid));
                    if (mag > 1.0 / Math.Sqrt(2.0)) lo = mid; else hi = mid;
                }
                double wc = Math.Sqrt(lo * hi);

                int section = 1;
                for (int r = 0; r < roots.Length; r++)
                {
                    Complex p = roots[r] / wc;
                    if (Math.Abs(p.Imaginary) < 1e-9)
                    {
                        tbl[order - 1, 0, 0] = Math.Round(-p.Real, 4);
                    }
                    else if (p.Imaginary > 0)
                    {
                        tbl[order - 1, section, 0] = Math.Round(-2.0 * p.Real, 4);
                        tbl[order - 1, section, 1] = Math.Round(p.Real * p.Real + p.Imaginary * p.Imaginary, 4);
                        section++;
                    }
                }
            }
            return tbl;
        }

        private static double Factorial(int n)
        {
            double f = 1.0;
            for (int i = 2; i <= n; i++) f *= i;
            return f;
        }

        private static double PolyAbs(double[] poly, Complex s)
        {
            Complex sum = Complex.Zero;
            for (int k = poly.Length - 1; k >= 0; k--) sum = sum * s + poly[k];
            return sum.Magnitude;
        }

        /// <summary>
        /// Roots of poly (poly[k] is the coefficient of s^k) by Durand-Kerner iteration.
        /// </summary>
        private static Complex[] PolyRoots(double[] poly)
        {
            int n = poly.Length - 1;
            Complex[] roots = new Complex[n];
            Complex seed = new Complex(0.4, 0.9);
            for (int i = 0; i < n; i++) roots[i] = Complex.Pow(seed, i);

            for (int it = 0; it < 500; it++)
            {
                for (int i = 0; i < n; i++)
                {
                    Complex num = Complex.Zero;
                    for (int k = n; k >= 0; k--) num = num * roots[i] + poly[k] / poly[n];
                    Complex den = Complex.One;
                    for (int j = 0; j < n; j++)
                    {
                        if (j != i) den *= roots[i] - roots[j];
                    }
                    roots[i] -= num / den;
                }
            }
            return roots;
        }
    }

    /// <summary>
    /// The same tables as EQconstaint under the names the EQ controls use, plus the head-amp gain
    /// table.
    /// </summary>
    public static class FFTConstaint
    {
        public static readonly double[] FreqTable = EQconstaint.FreqTable;
        public static readonly double[] EqGain = EQconstaint.EqGain;
        public static readonly double[] QVFactorTable = EQconstaint.QVFactorTable;

        /// <summary>
        /// Head-amp gain from 0 to 60 dB in 1 dB steps.
        /// </summary>
        public static readonly double[] haGain = EQconstaint.CreateLinearTable(0.0, 1.0, 61);

        /// <summary>
        /// Crossover families, in the order of EQconstaint.XoverType.
        /// </summary>
        public enum XoverType : byte
        {
            Bessel = 0,
            Butterworth,
            LinkwitzRiley,
        }

        /// <summary>
        /// Index in EQconstaint.XoverType of the 12 dB/octave entry of a family.
        /// </summary>
        public static int getFilterWithType(XoverType typ)
        {
            if (typ == XoverType.Bessel) return 1;
            if (typ == XoverType.Butterworth) return 9;
            return 16;
        }
    }

    /// <summary>
    /// Editing ranges of the dynamics blocks, each stepped by 1: threshold in dB, ratio as the user
    /// ratio, attack, hold and release in ms, knee in dB.
    /// </summary>
    public static class DynamicConstaint
    {
        public const short ThreshMin = -90;
        public const short ThreshMax = 0;
        public const byte RatioMin = 1;
        public const byte RatioMax = 100;
        public const short AttackMin = 1;
        public const short AttackMax = 10000;
        public const short HoldMin = 0;
        public const short HoldMax = 2000;
        public const short ReleaseMin = 5;
        public const short ReleaseMax = 10000;
        public const short KneeMin = 0;
        public const short KneeMax = 20;
    }
}
