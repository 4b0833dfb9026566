using System;

namespace SyvoRio.lib
{
    /// <summary>
    /// Windowed-sinc FIR designer used by the FIR generator control.
    /// </summary>
    public class FIRgenerator
    {
        public enum WindowType : byte
        {
            Rectangular = 0,
            Hamming,
            Hann,
            Blackman,
        }

        public enum FilterType : byte
        {
            BandPass = 0,
            LowPass,
            HighPass,
            BandStop,
        }

        /// <summary>
        /// Settings of the generator: tap count, the tap the impulse is centred on, corner
        /// frequencies in Hz, window and filter type.
        /// </summary>
        public struct tag_FIRgen
        {
            public int SampleNum;
            public int ShiftNum;
            public double HPF;
            public double LPF;
            public WindowType WinTyp;
            public FilterType FiltTyp;

            public tag_FIRgen(int n)
            {
                SampleNum = 512;
                ShiftNum = 256;
                HPF = 20;
                LPF = 20000;
                WinTyp = WindowType.Hamming;
                FiltTyp = FilterType.BandPass;
            }
        }

        /// <summary>
        /// Returns taps coefficients. The ideal response is centred on tap shift; the low pass uses
        /// LPF, the high pass HPF, band pass and band stop use both. The window spans all taps.
        /// </summary>
        public double[] CalculateFIR(double sampleRate, int shift, double HPF, double LPF, int taps, WindowType winTyp, FilterType filtTyp)
        {
            if (taps <= 0) return new double[0];

            double[] coef = new double[taps];
            double fh = HPF / sampleRate;
            double fl = LPF / sampleRate;
            double N = taps - 1;

            for (int i = 0; i < taps; i++)
            {
                int m = i - shift;
                double delta = (m == 0) ? 1.0 : 0.0;
                double h;
                switch (filtTyp)
                {
                    case FilterType.LowPass:
                        h = LowPassTap(fl, m);
                        break;
                    case FilterType.HighPass:
                        h = delta - LowPassTap(fh, m);
                        break;
                    case FilterType.BandStop:
                        h = delta - (LowPassTap(fl, m) - LowPassTap(fh, m));
                        break;
                    default:
                        h = LowPassTap(fl, m) - LowPassTap(fh, m);
                        break;
                }

                double w = 1.0;
                if (N > 0)
                {
                    switch (winTyp)
                    {
                        case WindowType.Hamming:
                            w = 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / N);
                            break;
                        case WindowType.Hann:
                            w = 0.5 * (1.0 - Math.Cos(2 * Math.PI * i / N));
                            break;
                        case WindowType.Blackman:
                            w = 0.42 - 0.5 * Math.Cos(2 * Math.PI * i / N) + 0.08 * Math.Cos(4 * Math.PI * i / N);
                            break;
                    }
                }
                coef[i] = h * w;
            }
            return coef;
        }

        /// <summary>
        /// Ideal low-pass tap m for the normalised corner fc (Hz / sample rate).
        /// </summary>
        private static double LowPassTap(double fc, int m)
        {
            if (m == 0) return 2.0 * fc;
            return Math.Sin(2.0 * Math.PI * fc * m) / (Math.PI * m);
        }
    }
}
