/*
 * Builds real FIR coefficients by designing the filter in the frequency domain. For each bin from
 * DC to Nyquist it multiplies high-pass and low-pass magnitude curves with peaking-EQ gains and
 * per-band phase offsets, then mirrors the conjugate into the upper bins. An in-place radix-2
 * inverse FFT turns that spectrum into an impulse, which is rotated so time zero lands mid-array
 * and then windowed. The two public builders share these helpers. Taps must be a power of two
 * because the FFT's bit reversal and butterflies depend on it.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace SyvoRio.lib
{
    public static class FirFilterEngine
    {
        /// <summary>
        /// Applies EQ phase to every bin above DC, Nyquist included, and always finishes with the
        /// fixed Blackman window.
        /// </summary>
        public static double[] OLD_GenerateFullFirFilter(int taps, double sampleRate, List<EQbandParam> eqBands, FilterSettings filters)
        {
            // A power of two has one set bit, so taps & (taps - 1) is zero: 8 & 7 = 0 passes,
            // while 12 & 11 = 8 throws.
            if ((taps & (taps - 1)) != 0)
            {
                throw new ArgumentException("Taps must be power of 2");
            }

            Complex[] spectrum = new Complex[taps];
            int half = taps / 2;

            // 1. Створення частотної характеристики
            for (int i = 0; i <= half; i++)
            {
                // Bin spacing is sampleRate / taps, so 48000 Hz with 1024 taps gives 46.875 Hz per
                // bin, and i = half lands on sampleRate / 2.
                double currentFreq = i * sampleRate / taps;
                double magnitude = 1.0;
                double phase = 0.0;

                // Фільтри (HPF / LPF)
                if (filters.HpfFreq.HasValue && filters.HpfType != FilterType.NoFilter)
                {
                    // Integer division turns the slope into the filter order, truncating: 24 gives
                    // 4 and 10 gives 1, while slopes below 6 give 0, which GetFilterMagnitude
                    // treats as pass-through.
                    magnitude *= GetFilterMagnitude(currentFreq, filters.HpfFreq.Value, filters.HpfSlope / 6, filters.HpfType, true);
                }
                if (filters.LpfFreq.HasValue && filters.LpfType != FilterType.NoFilter)
                {
                    magnitude *= GetFilterMagnitude(currentFreq, filters.LpfFreq.Value, filters.LpfSlope / 6, filters.LpfType, false);
                }

                // EQ та Фазові спотворення
                if (eqBands is not null)
                {
                    foreach (var eq in eqBands)
                    {
                        if (eq.ByPass != 1)
                        {
                            magnitude *= GetPeakingMagnitude(currentFreq, eq);
                            // The currentFreq > 0 guard keeps DC out of the logarithm in
                            // GetPhaseInfluence.
                            if (eq.PhaseShift != 0 && currentFreq > 0)
                            {
                                phase += GetPhaseInfluence(currentFreq, eq);
                            }
                        }
                    }
                }

                spectrum[i] = Complex.FromPolarCoordinates(magnitude, phase);
                if (i > 0 && i < half)
                {
                    // Negating the phase stores the conjugate, so the spectrum is Hermitian and
                    // the inverse transform comes out real. The Nyquist bin is skipped because
                    // taps - half equals half.
                    spectrum[taps - i] = Complex.FromPolarCoordinates(magnitude, -phase);
                }
            }

            // 2. Обернене швидке перетворення Фур'є (IFFT)
            ApplyFFT(spectrum, true);

            // 3. Вікно Блекмана та зсув
            return FinalizeTaps(spectrum, taps);
        }

        /// <summary>
        /// Returns taps real coefficients. Phase stays out of the DC and Nyquist bins so that both
        /// remain real. Without a window type it finishes with the Blackman window, as the old form.
        /// </summary>
        public static double[] GenerateFullFirFilter(
            int taps, double sampleRate, List<EQbandParam> eqBands, FilterSettings filters, WindowType winTyp = WindowType.Blackman)
        {
            if ((taps & (taps - 1)) != 0)
                throw new ArgumentException("Taps must be power of 2");

            Complex[] spectrum = new Complex[taps];
            int half = taps / 2;

            for (int i = 0; i <= half; i++)
            {
                double currentFreq = (i * sampleRate) / taps;
                Complex frequencyResponse = new Complex(1.0, 0.0);

                // 1. Фільтри HPF / LPF
                if (filters.HpfFreq.HasValue && filters.HpfType != FilterType.NoFilter)
                {
                    double hpfMag = GetFilterMagnitude(currentFreq, filters.HpfFreq.Value, filters.HpfSlope / 6, filters.HpfType, true);
                    frequencyResponse *= hpfMag;
                }
                if (filters.LpfFreq.HasValue && filters.LpfType != FilterType.NoFilter)
                {
                    double lpfMag = GetFilterMagnitude(currentFreq, filters.LpfFreq.Value, filters.LpfSlope / 6, filters.LpfType, false);
                    frequencyResponse *= lpfMag;
                }

                // 2. Логіка EQ (Peaking + Phase)
                if (eqBands is not null)
                {
                    foreach (var eq in eqBands)
                    {
                        if (eq.ByPass != 1)
                        {
                            // Магнітуда EQ
                            double eqMag = 1.0;

                            // Zero gain already yields 1.0 inside GetPeakingMagnitude, so this
                            // check only skips the calculation.
                            if (eq.Gain != 0) eqMag = GetPeakingMagnitude(currentFreq, eq);


                            // Фаза
                            Complex eqPhaseResponse = new Complex(1, 0);
                            if (eq.PhaseShift != 0 && i > 0 && i < half)
                            {
                                // Розрахунок зсуву фази (Gaussian model)
                                var phaseFactor = Math.Exp(-Math.Pow(Math.Log(currentFreq / eq.Freq) / Math.Log(2) / (1.0 / eq.QValue * 0.5), 2));
                                // phaseFactor is a Gaussian over octaves whose width is 0.5 / Q
                                // octaves. At the band centre it is 1, giving the full PhaseShift
                                // in radians. With Q = 1, one octave above centre gives exp(-4) ≈
                                // 0.018.
                                var offsetPhase = -eq.PhaseShift * Math.PI / 180.0 * phaseFactor;
                                eqPhaseResponse = Complex.FromPolarCoordinates(1.0, offsetPhase);
                            }

                            // Множення комплексів
                            frequencyResponse *= new Complex(eqMag, 0);
                            frequencyResponse *= eqPhaseResponse;
                        }
                    }
                }

                // 3. Формування симетричного спектру
                if (i == half)
                {
                    // This forces the Nyquist bin to be real, which a real impulse needs, since
                    // that bin has no mirror partner.
                    spectrum[i] = new Complex(frequencyResponse.Real, 0);
                }
                else
                {
                    spectrum[i] = frequencyResponse;
                }

                if (i > 0 && i < half)
                {
                    spectrum[taps - i] = Complex.Conjugate(frequencyResponse);
                }
            }

            // The inverse flag also divides every sample by taps, so unity gain across all bins
            // becomes a unit impulse at index 0.
            ApplyFFT(spectrum, true);

            // 4. Шейпінг та зсув часового коду
            return FinalizeTaps(spectrum, taps, winTyp);
        }

        // магнітуди фільтрів
        private static double GetFilterMagnitude(double f, double f0, int order, FilterType type, bool isHighPass)
        {
            // A cutoff of zero or less, or an order of zero or less, disables the curve and
            // returns unity gain.
            if (f0 <= 0 || order <= 0) return 1.0;
            // The high-pass blocks DC completely, which also avoids dividing by zero in f0 / f.
            if (isHighPass && f <= 0) return 0.0;
            if (!isHighPass && f <= 0) return 1.0; // На частоті 0 НЧ проходить повністю

            // Нормалізована частота (f0/f для HPF, f/f0 для LPF)
            double n = isHighPass ? (f0 / f) : (f / f0);

            // At the cutoff n = 1, so Butterworth gives 1/√2 ≈ 0.707, while the other branch gives
            // 0.5. Every type other than Butterworth takes the second formula.
            if (type == FilterType.Butterworth)
                return 1.0 / Math.Sqrt(1.0 + Math.Pow(n, 2 * order));
            else // Bessel (спрощена апроксимація )
                return 1.0 / (1.0 + Math.Pow(n, order));
        }

        // магнітуда піку EQ 
        private static double GetPeakingMagnitude(double binFreq, EQbandParam eq)
        {
            // The DC bin is left at unity gain.
            if (binFreq <= 0) return 1.0;

            // Якщо Gain не дорівнює 0, розраховуємо магнітуду за формулою Biquad (Peaking EQ)
            if (eq.Gain == 0) return 1.0;


            double f0 = eq.Freq;
            double q = eq.QValue;
            double A = Math.Pow(10, eq.Gain / 40.0); // Амплітудний фактор
            double omega = 2.0 * Math.PI * binFreq;
            double omega0 = 2.0 * Math.PI * f0;
            double bandwidth = omega0 / q;

            // At the centre, omega equals omega0 and the squared-difference terms vanish. num/den
            // then becomes A⁴ and the result is A² = 10^(Gain/20), so +6 dB returns about 1.995.
            double num = Math.Pow(omega * omega - omega0 * omega0, 2) + Math.Pow(A * omega * bandwidth, 2);
            double den = Math.Pow(omega * omega - omega0 * omega0, 2) + Math.Pow((omega * bandwidth / A), 2);

            return Math.Sqrt(num / den);
        }

        private static double GetPhaseInfluence(double binFreq, EQbandParam eq)
        {
            // Uses the same Gaussian-in-octaves phase model as the inline code in
            // GetGenerateFullFirFilter, returned in radians.
            var phaseFactor = Math.Exp(-Math.Pow(Math.Log(binFreq / eq.Freq) / Math.Log(2) / (1.0 / eq.QValue * 0.5), 2));
            return -eq.PhaseShift * Math.PI / 180.0 * phaseFactor;
        }

        /// <summary>
        /// Iterative in-place radix-2 transform; the length must be a power of two.
        /// </summary>
        private static void ApplyFFT(Complex[] data, bool invert)
        {
            int n = data.Length;
            // Bit reversal
            for (int j = 1, i = 0; j < n; j++)
            {
                // i holds the bit-reversed value of j, updated by a reverse-carry increment.
                // Swapping only when j < i exchanges each pair once. For n = 8, j = 1 pairs with 4
                // and j = 3 pairs with 6.
                int bit = n >> 1;
                for (; (i & bit) != 0; bit >>= 1) i ^= bit;
                i ^= bit;
                if (j < i) (data[j], data[i]) = (data[i], data[j]);
            }

            // Butterfly
            for (int len = 2; len <= n; len <<= 1)
            {
                // The inverse transform uses the negative twiddle angle.
                double angle = 2.0 * Math.PI / len * (invert ? -1 : 1);
                Complex wlen = new Complex(Math.Cos(angle), Math.Sin(angle));
                for (int i = 0; i < n; i += len)
                {
                    var w = new Complex(1.0, 0.0);
                    for (int j = 0; j < len / 2; j++)
                    {
                        var u = data[i + j];
                        var v = data[i + j + len / 2] * w;
                        data[i + j] = u + v;
                        data[i + j + len / 2] = u - v;
                        // The twiddle factor advances by repeated multiplication rather than a
                        // fresh cosine and sine each step.
                        w *= wlen;
                    }
                }
            }
            // Scaling by 1/n applies only on the inverse transform.
            if (invert)
                for (int i = 0; i < n; i++) data[i] /= n;
        }

        // Вікно Блекмана та Твіст (зсув на N/2)
        private static double[] FinalizeTaps(Complex[] spectrum, int taps)
        {
            double[] fir = new double[taps];
            // Output i reads time sample (i + taps/2) mod taps. With taps = 8, fir[4] gets sample
            // 0 and fir[0] gets sample 4, so the impulse peak sits mid-array.
            int offset = taps / 2;
            for (int i = 0; i < taps; i++)
            {
                // Твіст: переносимо центр імпульсу в [0]
                int idx = (i + offset) % taps;
                // вікно Блекмана
                double window = 0.42 - 0.50 * Math.Cos(2 * Math.PI * i / (taps - 1)) + 0.08 * Math.Cos(4 * Math.PI * i / (taps - 1));
                // Only the real part is kept; any imaginary residue is dropped.
                fir[i] = spectrum[idx].Real * window;
            }
            return fir;
        }

        private static double[] FinalizeTaps(Complex[] spectrum, int taps, WindowType windowType)
        {
            double[] fir = new double[taps];
            // One tap returns the single sample unwindowed, which avoids the division by taps - 1
            // = 0. Zero taps returns an empty array.
            if (taps <= 1) { if (taps == 1) fir[0] = spectrum[0].Real; return fir; }

            int offset = taps / 2;
            for (int i = 0; i < taps; i++)
            {
                int idx = (i + offset) % taps;
                double sincVal = spectrum[idx].Real; // Огинаюча імпульсної характеристики фільтра
                double window = 1.0;                
                double n = i;       // цільовий індекс відліку
                double N = taps - 1;  // N-1 порядок фільтра

                // An unlisted window type leaves window at 1.0, which is the rectangular result.
                switch (windowType)
                {
                    case WindowType.Rectangular: // Прямокутне: без змін
                        window = 1.0;
                        break;
                    case WindowType.Hamming:
                        window = 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (taps - 1));
                        break;
                    case WindowType.Hann:
                        window = 0.5 * (1.0 - Math.Cos(2 * Math.PI * i / (taps - 1)));
                        break;
                    case WindowType.Blackman: // most commonly used
                        window = 0.42 - 0.50 * Math.Cos(2 * Math.PI * i / (taps - 1)) + 0.08 * Math.Cos(4 * Math.PI * i / (taps - 1));
                        break;
                    case WindowType.Nuttall:
                        window = 0.355768 - 0.487396 * Math.Cos(2 * Math.PI * i / (taps - 1)) + 0.144232 * Math.Cos(4 * Math.PI * i / (taps - 1)) - 0.012604 * Math.Cos(6 * Math.PI * i / (taps - 1));
                        break;
                    case WindowType.Kaiser:
                        double beta = 3.0 * Math.PI;  // baseline  standard form; highly effective at reducing spectral leakage
                        // 2n/N - 1 runs from -1 to 1, so the square root is 0 at both ends, giving
                        // 1/I0(beta) there and values near 1 in the middle.
                        window = ModifiedBesselI0(beta * Math.Sqrt(1 - Math.Pow(2 * n / N - 1, 2))) / ModifiedBesselI0(beta);
                        break;
                }

                // 3. Кінцевий відліку FIR: [Огинаюча ИХ фільтра] * [Огинаюча вікна]
                fir[i] = sincVal * window;
            }
            return fir;
        }

        /// <summary>
        /// Sums the power series of (x²/4)^k / (k!)² for at most 25 terms, stopping once a term
        /// falls below 1e-12 of the sum. For x = 0 it returns 1.
        /// </summary>
        private static double ModifiedBesselI0(double x)
        {
            double sum = 1.0, term = 1.0;
            for (int k = 1; k <= 25; k++)
            {
                // Each term is the previous one times x² / (4k²), so no factorials are computed.
                term *= (x * x) / (4.0 * k * k);
                sum += term;
                if (term < 1e-12 * sum) break;
            }
            return sum;
        }
    }
}
