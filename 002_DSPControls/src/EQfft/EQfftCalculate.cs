/*
 * Computes 1024-point magnitude (dB) and phase curves for second-order IIR sections, for composite
 * high/low-pass filters built from several sections, and for FIR impulse responses, plus a direct
 * inverse DFT and a binary search helper. PeakShlv converts a filter type, frequency, gain, Q and
 * two shape coefficients into coefficients in the static arrays a[] and b[] at a fixed 48 kHz
 * rate. The calculateEQ_* methods call PeakShlv and then evaluate the resulting transfer function
 * at the log-spaced angles in ww. The calculateHLPF_* methods choose up to six sections by
 * filterN, store each section's curve in butterWorthAray and add the curves bin by bin. Because
 * a[] and b[] are static, every evaluation has to read them straight after its own PeakShlv call
 * or after its own direct writes.
 */
using System;
using System.Windows;

namespace DSP.Controls.EQfft
{
    public class EQfftCalculate
    {
        /// <summary>
        /// Number of section slots that a composite high/low-pass curve is built from, and so the
        /// length of butterWorthAray.
        /// </summary>
        private const int cENum = 6;
        private const double DefaultHLGain = 0.0;
        /// <summary>
        /// Q passed to every section that calculateHLPF_* and the default curves create; the shelf,
        /// bandpass and notch types that use it take their shape from fCoeffA and fCoeffB instead.
        /// </summary>
        private const double DefaultQValue = 0.05;

        /// <summary>
        /// Allocates one 1024-bin buffer per section slot and fills the static frequency grid. Each
        /// instance refills ww with identical values, so creating a second instance leaves curves
        /// from the first unchanged.
        /// </summary>
        public EQfftCalculate()
        {
            for (var i = 0; i < cENum; i++)
            {
                this.butterWorthAray[i] = new double[1024];
            }

            for (var i = 0; i < 1024; i++)
            {
                // ww[i] = 24000^(i/1024) * pi/24000, which is 2*pi*f/48000 for f = 24000^(i/1024)
                // Hz. Worked values: i = 0 gives 1 Hz, i = 512 gives about 154.9 Hz, and i = 1023
                // gives about 23.8 kHz, so the bins run logarithmically from 1 Hz to just below
                // the 24 kHz Nyquist frequency.
                ww[i] = Math.Pow(10.0, Math.Log10(24000.0) * i / 1024.0) * Math.PI / 24000.0;
            }
        }

        /// <summary>
        /// Gets or sets the matster gain.
        /// </summary>
        public double MatsterGain { get; set; }

        /// <summary>
        /// Per-section curves for the calculateHLPF_* methods. Slot j holds the dB (or phase) curve
        /// of one section, and the final result is their bin-wise sum. Slots the chosen case does
        /// not assign keep the zeros written by clearButterWorthAray and so add nothing.
        /// </summary>
        private readonly double[][] butterWorthAray = new double[cENum][];

        /// <summary>
        /// Denominator-or-numerator coefficients of the current second-order section. The array is
        /// static, so every instance shares it, and it is valid only until the next PeakShlv call
        /// or direct write.
        /// </summary>
        private static readonly double[] a = new double[3];

        /// <summary>
        /// Second coefficient set that pairs with a[]. It shares a[]'s lifetime, and the FIR
        /// methods also overwrite it with 1, 0, 0.
        /// </summary>
        private static readonly double[] b = new double[3];

        /// <summary>
        /// Normalised angular frequency (radians per sample) of each of the 1024 output bins,
        /// filled by the constructor and read by every calculateEQ_* evaluation.
        /// </summary>
        private static readonly double[] ww = new double[1024];

        #region about EQ

        /// <summary>
        /// Calculates the level response of the high/low pass filter
        /// selected by filterN at the given frequency.
        /// </summary>
        /// <param name="HPLFlags"></param>
        /// <param name="filterN"></param>
        /// <param name="freq"></param>
        public double[] calculateHLPF_FFT(byte HPLFlags, byte filterN, double freq)
        {
            // Starts at all zeros, so an fN that matches no case below (any value above 0x14, such
            // as filterN 0x15) returns a flat array of zeros.
            var retValue = new double[1024];

            // intialize of peak shelving function parameters.
            var shlvCoefA = 0.0;
            // These carry over from one section to the next. The final FILT_LOWPASS section in
            // several cases reuses whatever shape coefficients the last assigned section left
            // here.
            var shlvCoefB = 0.0;
            var filterType = SyvoRio.lib.HLPassType.FILT_CRITICAL_LOWPASS;
            var fN = filterN;

            // Swaps the two ranges 1..8 and 9..16 and leaves 0 and values from 0x11 up unchanged.
            // For example, filterN 3 becomes fN 11, which selects a Bessel table row, and filterN
            // 12 becomes fN 4, which selects a Butterworth row.
            if (filterN != 0x00)
            {
                if (filterN < 0x09)
                {
                    fN = (byte)(filterN + 0x08);
                }
                else if (filterN < 0x11)
                {
                    fN = (byte)(filterN - 0x08);
                }
            }

            // Zeroes every slot before the cases run. Without this, slots that the chosen case
            // skips would still hold the curves of the previous call and would be added into the
            // result.
            this.clearButterWorthAray();

            // Each section curve is in dB, so adding curves bin by bin gives the dB response of
            // the sections in cascade. For example, two sections at -3 dB in one bin sum to -6 dB.
            switch (fN)
            {
                case 0x00: // for None.
                    filterType = SyvoRio.lib.HLPassType.FILT_PEAK;
                    // The enum value is cast to int because PeakShlv dispatches on the numeric
                    // type code, so the HLPassType values have to match the codes PeakShlv
                    // handles.
                    retValue = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    break;

                case 0x01: // for 6 db
                    if (HPLFlags > 0x00)
                    {
                        filterType = SyvoRio.lib.HLPassType.FILT_LOWSHELF;
                    }
                    else
                    {
                        filterType = SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                    }

                    // A single shelf section with a fixed shape coefficient forms the whole curve.
                    // The 6 dB case does not use the slot array at all.
                    shlvCoefA = 0.6;
                    shlvCoefB = 0.0;

                    retValue = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    break;

                // all other has no normalization.
                case 0x02:
                // Butterworth orders use row fN-1 of fButterWorthCoef. Column 0 decides the first
                // section, and columns 1 to 4 each add a bandpass or notch section when they are
                // non-zero.
                case 0x03:
                case 0x04:
                case 0x05:
                case 0x06:
                case 0x07:
                case 0x08:
                    // A column-0 entry of exactly 1.0 selects a shelf section for slot 0. Any
                    // other value fills slot 0 with the fixed 19.7 Hz default curve, so slot 0 is
                    // never left empty here.
                    if (SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 1, 0] == 1.0)
                    {
                        shlvCoefA = 1.0;
                        shlvCoefB = 0.0;

                        filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        this.butterWorthAray[0x00] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }
                    else
                    {
                        this.butterWorthAray[0x00] = this.calculateHLPF_FFT_Default();
                    }

                    // Columns holding 0.0 are skipped, so their slots stay at the cleared zeros
                    // and add 0 dB.
                    for (var n = 1; n < 0x05; n++)
                    {
                        if (SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 1, n] != 0.0)
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 1, n];
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;
                            this.butterWorthAray[n] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                        }
                    }

                    // Slot 5 always receives a FILT_LOWPASS section. Its shlvCoefA is the last
                    // non-zero column found above, or 1.0 or 0.0 from slot 0 when none was found.
                    this.butterWorthAray[0x05] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    // Sums the six slot curves into retValue bin by bin. An unassigned slot
                    // contributes zero.
                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;

                // Bessel orders use row fN-9 of the three-dimensional fBesselCoef. Index [.., n,
                // 0] is the first shape coefficient and [.., n, 1] the second.
                case 0x09:
                case 0x0A:
                case 0x0B:
                case 0x0C:
                case 0x0D:
                case 0x0E:
                case 0x0F:
                case 0x10:
                    // Unlike the Butterworth branch, a zero entry here leaves slot 0 at the
                    // cleared zeros instead of filling it with the default curve.
                    if (SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, 0x00, 0x00] != 0.0)
                    {
                        shlvCoefA = SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, 0x00, 0x00];
                        shlvCoefB = 0.0;

                        filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        this.butterWorthAray[0x00] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }

                    // The two-coefficient POLY variants receive both table entries, so shlvCoefB
                    // is non-zero here, unlike in the Butterworth cases.
                    for (var n = 0x01; n < 0x05; n++)
                    {
                        if (SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, n, 0x00] != 0.0)
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, n, 0x00];
                            shlvCoefB = SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, n, 0x01];

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS_POLY : SyvoRio.lib.HLPassType.FILT_NOTCH_POLY;
                            this.butterWorthAray[n] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                        }
                    }

                    // shlvCoefA and shlvCoefB are the values from the last non-zero row entry, so
                    // the two-coefficient pair carries into this section.
                    this.butterWorthAray[0x05] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;

                // fN does not change inside the loop, so both iterations compute the same section
                // and slots 0 and 1 hold identical curves. 0x11 gives a shelf with coefficient 0.8
                // twice, and 0x12 gives a bandpass or notch section from fButterWorthCoef[1, 1]
                // twice.
                case 0x11:
                case 0x12:
                    for (int i = 0x00; i < 0x02; i++)
                    {
                        if (fN - 0x11 == 0x00)
                        {
                            shlvCoefA = 0.8;
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        }
                        else
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 0x11, 0x01];
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;
                        }

                        this.butterWorthAray[i] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }

                    // Slots 2 to 4 each get the fixed 19.7 Hz default curve.
                    for (int i = 0x02; i < 0x05; i++)
                    {
                        this.butterWorthAray[i] = this.calculateHLPF_FFT_Default();
                    }

                    this.butterWorthAray[0x05] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;

                // As in the 0x11 case, both loop passes build the same section. 0x13 gives two
                // shelves with coefficient 1.618, and 0x14 gives two bandpass or notch sections
                // from column 2 of row fN-0x11, which is row 3.
                case 0x13:
                case 0x14:
                    for (var n = 0x00; n < 0x02; n++)
                    {
                        if (fN - 0x13 == 0x00)
                        {
                            shlvCoefA = 1.618;
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        }
                        else
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 0x11, 0x02];
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;
                        }

                        this.butterWorthAray[n] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }

                    // Column 1 of row fN-0x11 (row 2 for 0x13, row 3 for 0x14) becomes the shape
                    // coefficient of both FILT_LOWPASS sections placed in slots 3 and 5 below.
                    shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 0x11, 0x01];
                    shlvCoefB = 0.0;

                    filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;

                    // Slot 4 takes the default curve, and slots 3 and 5 end up holding the same
                    // FILT_LOWPASS curve.
                    this.butterWorthAray[4] = this.calculateHLPF_FFT_Default();
                    this.butterWorthAray[3] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);
                    this.butterWorthAray[0x05] = this.calculateEQ_FFT(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;
            }

            // Returns a fresh array on every call. The slot buffers stay in the instance and are
            // cleared again by the next call.
            return retValue;
        }

        /// <summary>
        /// Phase counterpart of calculateHLPF_FFT. It uses the same filterN mapping, slot choices
        /// and table lookups, but each slot holds a calculateEQ_PHASE curve. Adding phases of
        /// sections in cascade gives the phase of their product. Each slot is folded into ±18
        /// units, but the sum is not folded again, so the result can fall outside that range.
        /// </summary>
        public double[] calculateHLPF_PHASE(byte HPLFlags, byte filterN, double freq)
        {
            var retValue = new double[1024];

            // intialize of peak shelving function parameters.
            var shlvCoefA = 0.0;
            var shlvCoefB = 0.0;
            var filterType = SyvoRio.lib.HLPassType.FILT_CRITICAL_LOWPASS;
            var fN = filterN;

            if (filterN != 0x00)
            {
                if (filterN < 0x09)
                {
                    fN = (byte)(filterN + 0x08);
                }
                else if (filterN < 0x11)
                {
                    fN = (byte)(filterN - 0x08);
                }
            }

            // Must run before the switch for the same reason as in the magnitude version: skipped
            // slots would otherwise add the previous call's phases.
            this.clearButterWorthAray();

            switch (fN)
            {
                case 0x00: // for None.
                    filterType = SyvoRio.lib.HLPassType.FILT_PEAK;
                    retValue = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    break;

                case 0x01: // for 6 db
                    if (HPLFlags > 0x00)
                    {
                        filterType = SyvoRio.lib.HLPassType.FILT_LOWSHELF;
                    }
                    else
                    {
                        filterType = SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                    }

                    shlvCoefA = 0.6;
                    shlvCoefB = 0.0;

                    retValue = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    break;

                // all other has no normalization.
                case 0x02:
                case 0x03:
                case 0x04:
                case 0x05:
                case 0x06:
                case 0x07:
                case 0x08:
                    if (SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 1, 0] == 1.0)
                    {
                        shlvCoefA = 1.0;
                        shlvCoefB = 0.0;

                        filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        this.butterWorthAray[0x00] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }
                    else
                    {
                        // Slot 0 gets the default 19.7 Hz phase curve whenever column 0 is not
                        // exactly 1.0.
                        this.butterWorthAray[0x00] = this.calculateHLPF_PHASE_Default();
                    }

                    for (var n = 1; n < 0x05; n++)
                    {
                        if (SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 1, n] != 0.0)
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 1, n];
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;
                            this.butterWorthAray[n] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                        }
                    }

                    this.butterWorthAray[0x05] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    // Adds the six slot phases per bin, so unassigned slots add zero phase.
                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;

                case 0x09:
                case 0x0A:
                case 0x0B:
                case 0x0C:
                case 0x0D:
                case 0x0E:
                case 0x0F:
                case 0x10:
                    // A zero entry leaves slot 0 at zero phase.
                    if (SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, 0x00, 0x00] != 0.0)
                    {
                        shlvCoefA = SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, 0x00, 0x00];
                        shlvCoefB = 0.0;

                        filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        this.butterWorthAray[0x00] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }

                    for (var n = 0x01; n < 0x05; n++)
                    {
                        if (SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, n, 0x00] != 0.0)
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, n, 0x00];
                            shlvCoefB = SyvoRio.lib.EQconstaint.fBesselCoef[fN - 0x09, n, 0x01];

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS_POLY : SyvoRio.lib.HLPassType.FILT_NOTCH_POLY;
                            this.butterWorthAray[n] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                        }
                    }

                    this.butterWorthAray[0x05] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;

                case 0x11:
                case 0x12:
                    // Both passes use the same fN, so slots 0 and 1 receive identical phase
                    // curves.
                    for (int i = 0x00; i < 0x02; i++)
                    {
                        if (fN - 0x11 == 0x00)
                        {
                            shlvCoefA = 0.8;
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        }
                        else
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 0x11, 0x01];
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;
                        }

                        this.butterWorthAray[i] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }

                    for (int i = 0x02; i < 0x05; i++)
                    {
                        this.butterWorthAray[i] = this.calculateHLPF_PHASE_Default();
                    }

                    this.butterWorthAray[0x05] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;

                case 0x13:
                case 0x14:
                    for (var n = 0x00; n < 0x02; n++)
                    {
                        if (fN - 0x13 == 0x00)
                        {
                            shlvCoefA = 1.618;
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_LOWSHELF : SyvoRio.lib.HLPassType.FILT_HIGHSHELF;
                        }
                        else
                        {
                            shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 0x11, 0x02];
                            shlvCoefB = 0.0;

                            filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;
                        }

                        this.butterWorthAray[n] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)filterType, shlvCoefA, shlvCoefB, 0x03);
                    }

                    // These values feed the two FILT_LOWPASS sections in slots 3 and 5, exactly as
                    // in calculateHLPF_FFT.
                    shlvCoefA = SyvoRio.lib.EQconstaint.fButterWorthCoef[fN - 0x11, 0x01];
                    shlvCoefB = 0.0;

                    filterType = HPLFlags > 0x00 ? SyvoRio.lib.HLPassType.FILT_BANDPASS : SyvoRio.lib.HLPassType.FILT_NOTCH;

                    this.butterWorthAray[4] = this.calculateHLPF_PHASE_Default();
                    this.butterWorthAray[3] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);
                    this.butterWorthAray[0x05] = this.calculateEQ_PHASE(DefaultHLGain, freq, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, shlvCoefA, shlvCoefB, 0x03);

                    for (int j = 0x00; j < cENum; j++)
                    {
                        for (int i = 0x00; i < 1024; i++)
                        {
                            retValue[i] += this.butterWorthAray[j][i];
                        }
                    }

                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Calculate EQ_FFT.
        /// </summary>
        /// <param name="gain">given gain</param>
        /// <param name="freq">given frequency</param>
        /// <param name="qfactor">given Qfactor</param>
        /// <param name="type">type of filter</param>
        /// <param name="fCoeffA">top prameter for filter</param>
        /// <param name="fCoeffB">bottom parameter for filter</param>
        /// <param name="bypass">not used.</param>
        /// <returns>results.</returns>
        public double[] calculateEQ_FFT(double gain, double freq, double qfactor, int type, double fCoeffA, double fCoeffB, byte bypass)
        {
            int i;
            int j;
            // k and l are the numerator and denominator lengths, so three coefficients each, which
            // matches the size of a[] and b[].
            const int k = 3;
            const int l = 3;

            var phaseP = new double[1024];
            var nom = new Point(0, 0);
            var den = new Point(0, 0);
            var an = new Point(0, 0);

            try
            {
                // Writes the static a[] and b[] that the loop reads. Its bool result is not
                // checked, and for a type it rejects both arrays are left cleared, so every bin
                // fails the test below and stays 0.
                this.PeakShlv(gain, freq, qfactor, type, fCoeffA, fCoeffB);

                for (i = 0; i < 1024; i++)
                {
                    // nom is the polynomial in b[] and den the polynomial in a[], each evaluated
                    // at z = e^{jw}: c0 + c1*e^{-jw} + c2*e^{-2jw}. The j = 0 term has angle 0 and
                    // so starts the sum as a real number.
                    nom.X = b[0];
                    nom.Y = 0.0;

                    den.X = a[0];
                    den.Y = 0.0;

                    for (j = 1; j < k; j++)
                    {
                        // The angle of term j at bin i is j times the bin's normalised frequency
                        // from ww.
                        var w = j * ww[i];
                        an.X = b[j] * Math.Cos(-w);
                        an.Y = b[j] * Math.Sin(-w);
                        nom = this.addc(nom, an);
                    }

                    for (j = 1; j < l; j++)
                    {
                        var w = j * ww[i];
                        an.X = a[j] * Math.Cos(-w);
                        an.Y = a[j] * Math.Sin(-w);
                        den = this.addc(den, an);
                    }

                    // Skips bins whose ratio is 0 or NaN; for example, when both polynomials are
                    // zero the ratio is 0/0 = NaN. Those bins keep the 0 from the array
                    // allocation.
                    if (this.abss(nom) / this.abss(den) > 0.0)
                    {
                        // For types below 0x11, where PeakShlv puts the numerator in a[],
                        // |nom|/|den| equals 1/|H|, so the leading minus sign yields 20*log10|H|.
                        // A ratio of 0.5 gives about +6.02 dB before MatsterGain is subtracted.
                        phaseP[i] = -20.0 * Math.Log10(this.abss(nom) / this.abss(den)) - this.MatsterGain; // Matster
                    }
                }
            }
            catch (Exception)
            {
                // Ignore any anin exception.
            }

            // If an exception is raised mid-loop, it is swallowed, and bins not reached yet stay
            // 0.
            return phaseP;
        }

        /// <summary>
        /// Phase counterpart of the 7-argument calculateEQ_FFT. The output is scaled so that pi
        /// radians is 36 units (5 degrees per unit), and then folded toward ±18 units, which is ±90
        /// degrees.
        /// </summary>
        public double[] calculateEQ_PHASE(double gain, double freq, double qfactor, int type, double fCoeffA, double fCoeffB, byte bypass)
        {
            int i, j;
            const int k = 3;
            const int l = 3;

            var phaseP = new double[1024];
            var nom = new Point(0, 0);
            var den = new Point(0, 0);
            var an = new Point(0, 0);

            try
            {
                this.PeakShlv(gain, freq, qfactor, type, fCoeffA, fCoeffB);

                for (i = 0; i < 1024; i++)
                {
                    nom.X = b[0];
                    nom.Y = 0.0;

                    den.X = a[0];
                    den.Y = 0.0;

                    for (j = 1; j < k; j++)
                    {
                        var w = j * ww[i];
                        an.X = b[j] * Math.Cos(-w);
                        an.Y = b[j] * Math.Sin(-w);
                        nom = this.addc(nom, an);
                    }

                    for (j = 1; j < l; j++)
                    {
                        var w = j * ww[i];
                        an.X = a[j] * Math.Cos(-w);
                        an.Y = a[j] * Math.Sin(-w);
                        den = this.addc(den, an);
                    }

                    if (this.abss(nom) / this.abss(den) > 0.0)
                    {
                        int numStep = 36;
                        // arg(den) - arg(nom) is the phase of a-polynomial / b-polynomial, which
                        // is the filter phase for types below 0x11 where a[] is the numerator.
                        phaseP[i] = Math.Atan2(den.Y, den.X) - Math.Atan2(nom.Y, nom.X);
                        // Converts radians to units with 36 units per pi. For example, 0.75*pi rad
                        // becomes 27 units.
                        phaseP[i] = phaseP[i] * 36.0 / Math.PI;

                        // Shifts by 36 units (180 degrees) once in either direction. The 27-unit
                        // example becomes -9. The raw difference of two atan2 values can reach ±72
                        // units, and a single shift can leave a value outside ±18.
                        if (phaseP[i] > 18.0)
                        {
                            phaseP[i] = phaseP[i] - numStep;
                        }
                        else if (phaseP[i] < -18.0)
                        {
                            phaseP[i] = phaseP[i] + numStep;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore any anin exception.
            }

            return phaseP;
        }

        /// <summary>
        /// Bypass-aware magnitude evaluation. It passes 0 for both shape coefficients to PeakShlv,
        /// so it suits only types that ignore fCoeffA and fCoeffB. It uses no try/catch.
        /// </summary>
        public double[] calculateEQ_FFT(double gain, double freq, double qfactor, int type, byte bypass)
        {
            int i, j;
            const int k = 3;
            const int l = 3;

            var phaseP = new double[1024];
            var nom = new Point(0, 0);
            var den = new Point(0, 0);
            var an = new Point(0, 0);

            // bypass 0x01 writes unity polynomials, so every bin's ratio is exactly 1 and the
            // output is 0 dB minus MatsterGain, whatever the other arguments are.
            if (bypass == 0x01)
            {
                a[0] = 1.0;
                a[1] = 0.0;
                a[2] = 0.0;
                b[0] = 1.0;
                b[1] = 0.0;
                b[2] = 0.0;
            }
            else
            {
                // Any bypass value other than 0x01 designs the real section.
                this.PeakShlv(gain, freq, qfactor, type, 0.0, 0.0);
            }

            for (i = 0; i < 1024; i++)
            {
                nom.X = b[0];
                nom.Y = 0.0;

                den.X = a[0];
                den.Y = 0.0;

                for (j = 1; j < k; j++)
                {
                    double w = j * ww[i];
                    an.X = b[j] * Math.Cos(-w);
                    an.Y = b[j] * Math.Sin(-w);
                    nom = this.addc(nom, an);
                }

                for (j = 1; j < l; j++)
                {
                    double w = j * ww[i];
                    an.X = a[j] * Math.Cos(-w);
                    an.Y = a[j] * Math.Sin(-w);
                    den = this.addc(den, an);
                }

                if (this.abss(nom) / this.abss(den) > 0.0)
                {
                    // The sign is the opposite of the 7-argument version's:
                    // +20*log10(|b-polynomial|/|a-polynomial|) is the gain in dB for types 0x11
                    // and above, where PeakShlv puts the numerator in b[].
                    phaseP[i] = 20.0 * Math.Log10(this.abss(nom) / this.abss(den)) - this.MatsterGain;
                }
            }

            return phaseP;
        }

        /// <summary>
        /// Bypass-aware phase evaluation. With bypass 0x01 both polynomials are 1, and every bin
        /// comes out as 0.
        /// </summary>
        public double[] calculateEQ_PHASE(double gain, double freq, double qfactor, int type, byte bypass)
        {
            int i, j;
            const int k = 3;
            const int l = 3;

            var phaseP = new double[1024];
            var nom = new Point(0, 0);
            var den = new Point(0, 0);
            var an = new Point(0, 0);

            if (bypass == 0x01)
            {
                a[0] = 1.0;
                a[1] = 0.0;
                a[2] = 0.0;
                b[0] = 1.0;
                b[1] = 0.0;
                b[2] = 0.0;
            }
            else
            {
                this.PeakShlv(gain, freq, qfactor, type, 0.0, 0.0);
            }

            for (i = 0; i < 1024; i++)
            {
                nom.X = b[0];
                nom.Y = 0.0;

                den.X = a[0];
                den.Y = 0.0;

                for (j = 1; j < k; j++)
                {
                    var w = j * ww[i];
                    an.X = b[j] * Math.Cos(-w);
                    an.Y = b[j] * Math.Sin(-w);
                    nom = this.addc(nom, an);
                }

                for (j = 1; j < l; j++)
                {
                    var w = j * ww[i];
                    an.X = a[j] * Math.Cos(-w);
                    an.Y = a[j] * Math.Sin(-w);
                    den = this.addc(den, an);
                }

                if (this.abss(nom) / this.abss(den) > 0.0)
                {
                    // arg(nom) - arg(den) is the phase of b-polynomial / a-polynomial, the reverse
                    // order of the 7-argument phase method, matching the layout PeakShlv uses for
                    // types 0x11 and above.
                    phaseP[i] = Math.Atan2(nom.Y, nom.X) - Math.Atan2(den.Y, den.X);
                    phaseP[i] = phaseP[i] * 36.0 / Math.PI;

                    // Uses the same single ±36-unit fold toward ±18 units as the 7-argument phase
                    // method.
                    if (phaseP[i] > 18.0)
                    {
                        phaseP[i] = phaseP[i] - 36.0;
                    }
                    else if (phaseP[i] < -18.0)
                    {
                        phaseP[i] = phaseP[i] + 36.0;
                    }
                }
            }

            return phaseP;
        }

        #endregion about EQ

        /// <summary>
        /// Magnitude response in dB of an FIR filter whose taps are in impulse, on a log frequency
        /// grid scaled to SampleRate. A null impulse throws NullReferenceException, because nothing
        /// here catches it.
        /// </summary>
        public double[] calculateFIR_FFT(double[] impulse, int SampleRate)
        {
            int i;
            int j;
            const int k = 3;
            var returnData = new double[1024];
            var nom = new Point(0, 0);
            var den = new Point(0, 0);
            var an = new Point(0, 0);
            double w;
            var fw0 = new double[1024];
            // Overwrites the shared static b[] with 1, 0, 0, so nom stays the constant 1 and any
            // later EQ call has to rebuild b[] through PeakShlv before using it.
            b[0] = 1.0;
            b[1] = 0.0;
            b[2] = 0.0;

            // The grid is built from log10(SampleRate), so SampleRate is expected to be positive.
            double logr = Math.Log10(SampleRate);

            for (j = 0; j < 1024; j++)
            {
                // fw0[j] = SampleRate^(j/1024) * pi/SampleRate, which corresponds to f =
                // SampleRate^(j/1024)/2 Hz. At 48000 this runs from 0.5 Hz at j = 0 to about 23.7
                // kHz at j = 1023, a different grid from ww.
                fw0[j] = Math.Pow(10.0, logr * j / 1024.0) * Math.PI / SampleRate; // fft value.

                nom.X = b[0];
                nom.Y = 0.0;

                // den accumulates the DTFT of the taps, H(w) = sum of h[i]*e^{-jiw}. It starts at
                // zero because, unlike nom, it has no separate constant term.
                den.X = 0.0;
                den.Y = 0.0;

                for (i = 1; i < k; i++)
                {
                    w = i * fw0[j];
                    an.X = b[i] * Math.Cos(-w);
                    an.Y = b[i] * Math.Sin(-w);
                    nom = this.addc(nom, an);
                }

                for (i = 0; i < impulse.Length; i++)
                {
                    w = i * fw0[j];
                    an.X = impulse[i] * Math.Cos(-w);
                    an.Y = impulse[i] * Math.Sin(-w);
                    den = this.addc(den, an);
                }

                // With nom fixed at 1 the ratio is 1/|H|, and an all-zero or empty impulse gives
                // 1/0 = +Infinity. That still passes the test and produces -Infinity dB.
                if (this.abss(nom) / this.abss(den) > 0.0)
                {
                    // -20*log10(1/|H|) = 20*log10|H|. For example, a single tap of 2.0 gives about
                    // +6.02 dB at every bin before MatsterGain is subtracted.
                    returnData[j] = -20.0 * Math.Log10(this.abss(nom) / this.abss(den)) - this.MatsterGain; // Matster
                }
            }

            return returnData;
        }

        /// <summary>
        /// Wrapped phase in degrees, in (-180, 180], of the FIR taps. Unlike the other FIR methods
        /// it uses a linear grid of N bins, omega_k = pi*k/N, from 0 up to just below Nyquist.
        /// </summary>
        public double[] calculateFIR_Phase(double[] impulse, int SampleRate)
        {
            int N = 1024; // Number of frequency points, e.g., 1024
            double[] phaseResponse = new double[N];

            // 1. Define the frequency spacing (Delta f)
            // The phase response is typically calculated over the range [0, pi] (or [0, SampleRate/2])
            // and then often mirrored to [0, 2*pi] or [-pi, pi].
            // Here, we'll focus on the range from 0 to pi (i.e., 0 to SampleRate/2).
            for (int k = 0; k < N; k++)
            {
                // Omega (omega_k) for the current frequency point (from 0 to pi)
                double omega_k = Math.PI * k / N;

                // 2. Calculate the sum for the DTFT components: Sum(h[n] * e^(-j * omega_k * n))
                double realPart = 0.0;
                double imagPart = 0.0;

                // An empty impulse leaves both parts at 0, and Math.Atan2(0, 0) returns 0, so
                // every bin is 0 degrees.
                for (int n = 0; n < impulse.Length; n++)
                {
                    // The exponent for the complex envelope: -j * omega_k * n
                    double angle = -n * omega_k;

                    // Real part of the sum: Sum(h[n] * cos(angle))
                    realPart += impulse[n] * Math.Cos(angle);

                    // Imaginary part of the sum: Sum(h[n] * sin(angle))
                    imagPart += impulse[n] * Math.Sin(angle);
                }

                // 3. Phase Response: phi(omega_k) = atan2(Imaginary Part, Real Part)
                double phase = Math.Atan2(imagPart, realPart); // This gives phase in RADIANS

                // Convert radians to degrees for plotting
                phaseResponse[k] = phase * (180.0 / Math.PI);
            }

            // This method writes no shared state, neither a[], b[] nor MatsterGain.
            return phaseResponse;
        }

        /// <summary>
        /// Phase in degrees with the linear delay of the largest tap removed and jumps across ±180
        /// unwrapped. It uses the same linear grid as calculateFIR_Phase.
        /// </summary>
        public double[] calculateFIR_Phase_Corrected(double[] impulse, int SampleRate)
        {
            int N = 1024;
            double[] phaseResponse = new double[N];

            // 1. Find the Delay (n_delay) - The index of the largest coefficient
            int n_delay = 0;
            // Strict > keeps the first index on ties, and an all-zero or empty impulse leaves
            // n_delay at 0, which means no correction.
            double maxCoeffAbs = 0.0;
            for (int n = 0; n < impulse.Length; n++)
            {
                if (Math.Abs(impulse[n]) > maxCoeffAbs)
                {
                    maxCoeffAbs = Math.Abs(impulse[n]);
                    n_delay = n;
                }
            }

            // The unwrapped phase accumulates turns
            double previousPhase = 0.0;
            // Whole turns accumulated so far. This counter carries across bins, so each stored
            // value depends on all the bins before it.
            double phaseTurns = 0.0;

            for (int k = 0; k < N; k++)
            {
                // Omega (omega_k) for the current frequency point
                double omega_k = Math.PI * k / N;
                var realPart = 0.0;
                var imagPart = 0.0;

                // DTFT Calculation
                for (int n = 0; n < impulse.Length; n++)
                {
                    // Phase Correction: The standard DTFT exponent uses n. 
                    // If there is a delay n_delay, the phase shift term is (n - n_delay).
                    double angle = -(n - n_delay) * omega_k;

                    // Using n - n_delay multiplies H by e^{j*omega*n_delay}. A single tap at index
                    // 3 then has zero phase at every bin instead of -3*omega.
                    realPart += impulse[n] * Math.Cos(angle);
                    imagPart += impulse[n] * Math.Sin(angle);
                }

                // Wrapped phase of this bin in degrees, in (-180, 180].
                double currentWrappedPhase = Math.Atan2(imagPart, realPart) * (180.0 / Math.PI);

                // The jump is measured between wrapped values. For example, previous 170 and
                // current -175 give a delta of -345, which adds one turn, so -175 + 360 = 185 is
                // stored.
                if (k > 0)
                {
                    // Calculate the phase difference (delta_phi)
                    double deltaPhase = currentWrappedPhase - previousPhase;

                    // Phase Unwrapping Safeguard
                    if (deltaPhase > 180.0)
                    {
                        // Phase jumped up by more than 180. E.g., from -179 to 179.
                        // This implies a downward step (decrement turn counter)
                        phaseTurns--;
                    }
                    else if (deltaPhase < -180.0)
                    {
                        // Phase jumped down by more than 180. E.g., from 179 to -179.
                        // This implies an upward step (increment turn counter)
                        phaseTurns++;
                    }
                }

                // Store the continuous, unwrapped phase by adding the accumulated turns
                // (phaseTurns * 360.0) is the number of full rotations added.
                phaseResponse[k] = currentWrappedPhase + (phaseTurns * 360.0);

                // Update the value for the next iteration
                previousPhase = currentWrappedPhase;
            }

            // Values can leave ±180 by whole multiples of 360 degrees, so callers should not
            // expect a bounded range.
            return phaseResponse;
        }

        /// <summary>
        /// Magnitude of x read as the complex number X + jY.
        /// </summary>
        private double abss(Point x)
        {
            return Math.Sqrt(Math.Pow(x.X, 2.0) + Math.Pow(x.Y, 2.0));
        }

        /// <summary>
        /// Complex sum of x and y. It returns a new Point, so the arguments are not modified.
        /// </summary>
        private Point addc(Point x, Point y)
        {
            return new Point(0, 0) { X = x.X + y.X, Y = x.Y + y.Y };
        }

        /// <summary>
        /// FIR phase on the same log grid as calculateFIR_FFT, with the delay of the largest tap
        /// removed. It uses the 36-units-per-pi scale and wraps into [-36, 36) units, which is
        /// [-180, 180) degrees.
        /// </summary>
        public double[] calculateFIR_PHASE(double[] impulse, int SampleRate)
        {
            int i, j;
            const int k = 3;
            var returnData = new double[1024];
            var nom = new Point(0, 0);
            var den = new Point(0, 0);
            var an = new Point(0, 0);
            double w;
            var fw0 = new double[1024];
            // Same overwrite of the shared b[] as in calculateFIR_FFT, so arg(nom) is 0 and only
            // the taps contribute phase.
            b[0] = 1.0;
            b[1] = 0.0;
            b[2] = 0.0;

            // find the tap with the largest magnitude.
            int maxValueIndex = 0;
            // Strict > keeps the first of equal peaks. An all-zero impulse leaves the index at 0,
            // so no delay is removed.
            double maxValue = 0.0;

            for (i = 0; i < impulse.Length; i++)
            {
                var currentValue = Math.Abs(impulse[i]);
                if (currentValue > maxValue)
                {
                    maxValue = currentValue;
                    maxValueIndex = i;
                }
            }

            // SampleRate sets both the grid and the bin angles, exactly as in calculateFIR_FFT.
            double logr = Math.Log10(SampleRate);

            for (j = 0; j < 1024; j++)
            {
                fw0[j] = Math.Pow(10.0, logr * j / 1024.0) * Math.PI / SampleRate; // fft value.

                nom.X = b[0];
                nom.Y = 0.0;

                den.X = 0.0;
                den.Y = 0.0;

                for (i = 1; i < k; i++)
                {
                    w = i * fw0[j];
                    an.X = b[i] * Math.Cos(-w);
                    an.Y = b[i] * Math.Sin(-w);
                    nom = this.addc(nom, an);
                }

                for (i = 0; i < impulse.Length; i++)
                {
                    w = i * fw0[j];
                    an.X = impulse[i] * Math.Cos(-w);
                    an.Y = impulse[i] * Math.Sin(-w);
                    den = this.addc(den, an);
                }

                // nom is fixed at 1, so the ratio is 1/|H|. A zero |H| gives +Infinity, which
                // still passes, and atan2(0, 0) = 0 then supplies the phase.
                if (this.abss(nom) / this.abss(den) > 0.0)
                {
                    int numStep = 36;
                    // A pure delay of maxValueIndex samples has phase -maxValueIndex*w, so adding
                    // this back cancels it. A single tap at index 3 therefore comes out as 0 in
                    // every bin.
                    double phaseOffset = maxValueIndex * fw0[j];
                    // arg(den) - arg(nom) is the phase of H, since arg(nom) = 0. Adding the offset
                    // and scaling by 36/pi gives units where 72 is a full turn.
                    double phaseValue = (Math.Atan2(den.Y, den.X) - Math.Atan2(nom.Y, nom.X) + phaseOffset) * numStep / Math.PI;
                    // C# % keeps the sign of the dividend, so the value is shifted by 36, reduced
                    // mod 72, made non-negative by adding 72 and reducing again, and then shifted
                    // back. Worked examples: 50 becomes -22, and -50 becomes 22.
                    returnData[j] = ((((phaseValue + numStep) % (numStep * 2)) + (numStep * 2)) % (numStep * 2)) - numStep; // Phase
                }
            }

            return returnData;
        }

        /// <summary>
        /// Direct inverse DFT that returns only the real part of each sample. It costs N*N
        /// iterations, about 1,048,576 for N = 1024, and both arrays must have at least N elements.
        /// With N = 0 it returns an empty array.
        /// </summary>
        public double[] CalculateIFFT(double[] realPart, double[] imagPart, int N)
        {
            // Output has the length N, not the length of the input arrays.
            var reconstructedSignal = new double[N];

            // Standard IDFT Formula: sum over k=0 to N-1 of { X(k) * exp(j * 2*pi*k*n / N) } / N

            for (int n = 0; n < N; n++)
            {
                // Sum the contributions of all N complex exponentials for the current time point 'n'
                double sumRe = 0.0;
                double sumIm = 0.0;

                for (int k = 0; k < N; k++)
                {
                    // The argument of the exponential: +j * 2*pi*k*n / N
                    // Note the positive sign for the IDFT, compared to the negative sign for the DFT/FFT.
                    double angle = 2.0 * Math.PI * k * n / N;

                    // Complex Multiplication: (Re_X + j*Im_X) * (cos(angle) + j*sin(angle))

                    // Real part of the result: Re_X*cos(angle) - Im_X*sin(angle)
                    sumRe += (realPart[k] * Math.Cos(angle)) - (imagPart[k] * Math.Sin(angle));

                    // Imaginary part of the result: Re_X*sin(angle) + Im_X*cos(angle)
                    sumIm += (realPart[k] * Math.Sin(angle)) + (imagPart[k] * Math.Cos(angle));
                }

                // Normalize the sum by N
                reconstructedSignal[n] = sumRe / N;

                // Note: The IDFT for a real-valued output signal should theoretically
                // result in sumIm being very close to zero, but due to floating-point error,
                // it will be tiny non-zero values. We ignore the imaginary part here
                // because we expect the final time-domain signal to be real.
            }

            // Each sample is the real part of the sum divided by N. For example, realPart = {N, 0,
            // 0, ...} produces 1.0 for every sample.
            return reconstructedSignal;
        }

        /// <summary>
        /// Fills the shared a[] and b[] for one biquad at a 48 kHz sample rate. For types below
        /// 0x11, a[] is the numerator and b[] the denominator with b[0] = 1. For types 0x11 and
        /// above, b[] is the numerator and a[] the denominator, which is left unnormalized. Types 2
        /// and 3 (low/high shelf) take the nested shelf path and use the layout of types below
        /// 0x11. It returns false with both arrays cleared for unknown types 0x11 and above.
        /// </summary>
        private bool PeakShlv(double Gain, double Frequency, double QFactor, int FiltType, double fCoeffA, double fCoeffB)
        {
            // Clearing both arrays first means a type that no branch sets leaves all zeros. Types
            // below 0x11 that match no branch, such as 0x00 or 0x07, return true even so.
            Array.Clear(a, 0, 3);
            Array.Clear(b, 0, 3);
            // Pre-warped bilinear frequency tan(pi*f/48000). For example, f = 12000 gives
            // tan(pi/4) = 1, and the default 19.7 Hz gives about 0.00129.
            var w0 = Math.Tan((Math.PI * Frequency) / 48000.0);
            double A;
            double dden;
            // Bilinear designs whose numerator goes into a[] and whose denominator is normalised
            // so that b[0] = 1.
            if (FiltType < 0x11 && FiltType != 0x02 && FiltType != 0x03)
            {
                // Peaking section. At Gain 0, A = 1 and a[] equals b[], so the response is flat.
                // For a boost, A = 10^(Gain/20) scales the w0/Q term of the numerator.
                if (FiltType == 0x01)
                {
                    if (Gain >= 0.0)
                    {
                        A = Math.Pow(10.0, Gain / 20.0);
                        dden = 1.0 + (w0 / QFactor) + (w0 * w0);
                        a[0] = (1.0 + ((A * w0) / QFactor) + (w0 * w0)) / dden;
                        a[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                        a[2] = (1.0 - ((A * w0) / QFactor) + (w0 * w0)) / dden;
                        b[0] = 1.0;
                        b[1] = a[1];
                        b[2] = (1.0 - (w0 / QFactor) + (w0 * w0)) / dden;
                    }
                    else
                    {
                        try
                        {
                            // A cut moves the A*w0/Q term from the numerator into the denominator,
                            // so a cut of -G dB is the exact inverse of a boost of +G dB.
                            A = Math.Pow(10.0, (0.0 - Gain) / 20.0);
                        }
                        catch (Exception)
                        {
                            A = 0.0;
                        }

                        dden = 1.0 + ((A * w0) / QFactor) + (w0 * w0);
                        a[0] = (1.0 + (w0 / QFactor) + (w0 * w0)) / dden;
                        a[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                        a[2] = (1.0 - (w0 / QFactor) + (w0 * w0)) / dden;
                        b[0] = 1.0;
                        b[1] = a[1];
                        b[2] = (1.0 - ((A * w0) / QFactor) + (w0 * w0)) / dden;
                    }
                }
                else if (FiltType == 0x04)
                {
                    // Second-order lowpass with damping sqrt(2). Worked example at w0 = 1: dden =
                    // 3.414, a = {0.293, 0.586, 0.293}, b = {1, 0, 0.172}. Both polynomials sum to
                    // 1.172 at DC, so the gain there is 0 dB.
                    dden = 1.0 + (Math.Sqrt(2.0) * w0) + (w0 * w0);
                    a[0] = (w0 * w0) / dden;
                    a[1] = (2.0 * (w0 * w0)) / dden;
                    a[2] = a[0];
                    b[0] = 1.0;
                    b[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                    b[2] = (1.0 - (Math.Sqrt(2.0) * w0) + (w0 * w0)) / dden;
                }
                else if (FiltType == 0x05)
                {
                    // Second-order highpass with the same damping. The numerator (1 - 2z^-1 +
                    // z^-2)/dden is zero at DC.
                    dden = 1.0 + (Math.Sqrt(2.0) * w0) + (w0 * w0);
                    a[0] = 1.0 / dden;
                    a[1] = -(2.0 / dden);
                    a[2] = a[0];
                    b[0] = 1.0;
                    b[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                    b[2] = (1.0 - (Math.Sqrt(2.0) * w0) + (w0 * w0)) / dden;
                }
                else if (FiltType == 0x06)
                {
                    // Second-order bandpass: the numerator w0*(1 - z^-2)/dden is zero at both DC
                    // and Nyquist, and Q controls the width.
                    dden = QFactor + w0 + (QFactor * w0 * w0);
                    a[0] = w0 / dden;
                    a[1] = 0.0;
                    a[2] = -a[0];
                    b[0] = 1.0;
                    b[1] = ((2.0 * QFactor) * ((w0 * w0) - 1.0)) / dden;
                    b[2] = (QFactor - w0 + (QFactor * w0 * w0)) / dden;
                }
                else if (FiltType == 0x08)
                {
                    // First-order lowpass: zero at Nyquist and unity gain at DC, since both sums
                    // equal 2*w0/(1 + w0).
                    dden = 1.0 + w0;
                    a[0] = w0 / dden;
                    a[1] = a[0];
                    a[2] = 0.0;
                    b[0] = 1.0;
                    b[1] = (w0 - 1.0) / dden;
                    b[2] = 0.0;
                }
                else if (FiltType == 0x09)
                {
                    // First-order section with a zero at DC. Its numerator has the opposite sign
                    // to type 0x0E's, which changes only the phase output.
                    dden = 1.0 + w0;
                    a[0] = -1.0 / dden;
                    a[1] = 1.0 / dden;
                    a[2] = 0.0;
                    b[0] = 1.0;
                    b[1] = (w0 - 1.0) / dden;
                    b[2] = 0.0;
                }
                else if (FiltType == 0x0A)
                {
                    // Unity section, flat in both magnitude and phase.
                    a[0] = 1.0;
                    a[1] = 0.0;
                    a[2] = 0.0;
                    b[0] = 1.0;
                    b[1] = 0.0;
                    b[2] = 0.0;
                }
                else if (FiltType == 0x0B)
                {
                    // First-order lowpass whose w0 is divided by fCoeffA. An fCoeffA of 0 makes
                    // the coefficients NaN, so every evaluated bin fails the > 0 test and stays 0.
                    dden = 1.0 + ((1.0 / fCoeffA) * w0);
                    a[0] = ((1.0 / fCoeffA) * w0) / dden;
                    a[1] = a[0];
                    a[2] = 0.0;
                    b[0] = 1.0;
                    b[1] = (((1.0 / fCoeffA) * w0) - 1.0) / dden;
                    b[2] = 0.0;
                }
                else if (FiltType == 0x0C)
                {
                    // Second-order lowpass with damping fCoeffA. With fCoeffA = sqrt(2) it matches
                    // type 0x04 exactly.
                    dden = 1.0 + (fCoeffA * w0) + (w0 * w0);
                    a[0] = (w0 * w0) / dden;
                    a[1] = (2.0 * (w0 * w0)) / dden;
                    a[2] = a[0];
                    b[0] = 1.0;
                    b[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                    b[2] = (1.0 - (fCoeffA * w0) + (w0 * w0)) / dden;
                }
                else if (FiltType == 0x0D)
                {
                    // Second-order lowpass for the polynomial fCoeffB + fCoeffA*s + s^2 divided by
                    // fCoeffB. fCoeffB must be non-zero.
                    dden = 1.0 + (fCoeffA / fCoeffB * w0) + (1.0 / fCoeffB * w0 * w0);
                    a[0] = 1.0 / fCoeffB * (w0 * w0) / dden;
                    a[1] = 2.0 / fCoeffB * (w0 * w0) / dden;
                    a[2] = a[0];
                    b[0] = 1.0;
                    b[1] = (2.0 * (((1.0 / fCoeffB) * (w0 * w0)) - 1.0)) / dden;
                    b[2] = (1.0 - ((fCoeffA / fCoeffB) * w0) + ((1.0 / fCoeffB) * w0 * w0)) / dden;
                }
                else if (FiltType == 0x0E)
                {
                    // First-order highpass with w0 scaled by fCoeffA.
                    dden = 1.0 + (fCoeffA * w0);
                    a[0] = 1.0 / dden;
                    a[1] = -1.0 / dden;
                    a[2] = 0.0;
                    b[0] = 1.0;
                    b[1] = ((fCoeffA * w0) - 1.0) / dden;
                    b[2] = 0.0;
                }
                else if (FiltType == 0x0F)
                {
                    // Second-order highpass with damping fCoeffA.
                    dden = 1.0 + (fCoeffA * w0) + (w0 * w0);
                    a[0] = 1.0 / dden;
                    a[1] = -(2.0 / dden);
                    a[2] = a[0];
                    b[0] = 1.0;
                    b[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                    b[2] = (1.0 - (fCoeffA * w0) + (w0 * w0)) / dden;
                }
                else if (FiltType == 0x10)
                {
                    // Second-order highpass for 1 + fCoeffA*s + fCoeffB*s^2. fCoeffB = 1 reduces
                    // it to type 0x0F.
                    dden = 1.0 + (fCoeffA * w0) + (fCoeffB * (w0 * w0));
                    a[0] = 1.0 / dden;
                    a[1] = -(2.0 / dden);
                    a[2] = a[0];
                    b[0] = 1.0;
                    b[1] = (2.0 * ((fCoeffB * (w0 * w0)) - 1.0)) / dden;
                    b[2] = (1.0 - (fCoeffA * w0) + (fCoeffB * (w0 * w0))) / dden;
                }
            }
            else
            {
                double lowShelfGain;
                double den;
                // This test is false only for the shelf types 2 and 3, which take the nested shelf
                // path below it.
                if (FiltType >= 0x11)
                {
                    // These types follow the widely used audio-EQ biquad formulas, in which the
                    // gain factor is 10^(Gain/40). For example, +6 dB gives about 1.413, whereas
                    // the nested shelf path uses 10^(Gain/20), which is about 1.995.
                    lowShelfGain = Math.Pow(10.0, Gain / 40.0);
                    // Unwarped angle 2*pi*f/48000. Only the 0x14 and 0x15 branches warp it,
                    // through tan(w0d/2).
                    var w0d = (2.0 * Math.PI * Frequency) / 48000.0;
                    var sinw0d = Math.Sin(w0d);
                    var cosw0d = Math.Cos(w0d);
                    // Leaving a[0] unnormalised does not distort the curves, because the
                    // evaluators divide the whole b-polynomial by the whole a-polynomial rather
                    // than running a recursion.
                    var alpha = sinw0d / (2.0 * QFactor);
                    var beta = Math.Sqrt(lowShelfGain) * alpha;
                    // Peaking section. At Gain 0 the factor is 1, so b[] equals a[] and the
                    // response is flat.
                    if (FiltType == 0x11)
                    {
                        b[0] = 1.0 + (alpha * lowShelfGain);
                        b[1] = (-2.0 * cosw0d);
                        b[2] = 1.0 - (alpha * lowShelfGain);
                        a[0] = 1.0 + (alpha / lowShelfGain);
                        a[1] = (-2.0 * cosw0d);
                        a[2] = 1.0 - (alpha / lowShelfGain);
                    }
                    else if (FiltType == 0x12)
                    {
                        // Low shelf: the DC gain is the factor squared, which is 10^(Gain/20), and
                        // the response is unity at Nyquist.
                        b[0] = lowShelfGain * (lowShelfGain + 1.0 - ((lowShelfGain - 1.0) * cosw0d) + (2.0 * beta));
                        b[1] = 2.0 * lowShelfGain * (lowShelfGain - 1.0 - ((lowShelfGain + 1.0) * cosw0d));
                        b[2] = lowShelfGain * (lowShelfGain + 1.0 - ((lowShelfGain - 1.0) * cosw0d) - (2.0 * beta));
                        a[0] = lowShelfGain + 1.0 + ((lowShelfGain - 1.0) * cosw0d) + (2.0 * beta);
                        a[1] = -2.0 * (lowShelfGain - 1.0 + ((lowShelfGain + 1.0) * cosw0d));
                        a[2] = lowShelfGain + 1.0 + ((lowShelfGain - 1.0) * cosw0d) - (2.0 * beta);
                    }
                    else if (FiltType == 0x13)
                    {
                        // High shelf: the mirror of 0x12, with unity at DC and 10^(Gain/20) at
                        // Nyquist.
                        b[0] = lowShelfGain * (lowShelfGain + 1.0 + ((lowShelfGain - 1.0) * cosw0d) + (2.0 * beta));
                        b[1] = -2.0 * lowShelfGain * (lowShelfGain - 1.0 + ((lowShelfGain + 1.0) * cosw0d));
                        b[2] = lowShelfGain * (lowShelfGain + 1.0 + ((lowShelfGain - 1.0) * cosw0d) - (2.0 * beta));
                        a[0] = lowShelfGain + 1.0 - ((lowShelfGain - 1.0) * cosw0d) + (2.0 * beta);
                        a[1] = 2.0 * (lowShelfGain - 1.0 - ((lowShelfGain + 1.0) * cosw0d));
                        a[2] = lowShelfGain + 1.0 - ((lowShelfGain - 1.0) * cosw0d) - (2.0 * beta);
                    }
                    else if (FiltType == 0x14)
                    {
                        // First-order lowpass using the same tan warping as the lower types,
                        // normalised so that a[0] = 1.
                        var t = Math.Tan(w0d / 2.0);
                        alpha = 1.0 + t;
                        b[0] = t / alpha;
                        b[1] = t / alpha;
                        b[2] = 0.0;
                        a[0] = 1.0;
                        a[1] = -((1.0 - t) / alpha);
                        a[2] = 0.0;
                    }
                    else if (FiltType == 0x15)
                    {
                        // First-order highpass: b[0] + b[1] = 0, which puts a zero at DC.
                        var s = Math.Tan(w0d / 2.0);
                        alpha = 1.0 + s;
                        b[0] = 1.0 / alpha;
                        b[1] = -1.0 / alpha;
                        b[2] = 0.0;
                        a[0] = 1.0;
                        a[1] = -((1.0 - s) / alpha);
                        a[2] = 0.0;
                    }
                    else if (FiltType == 0x16)
                    {
                        // Bandpass whose peak gain is 1, with b[1] = 0 and b[2] = -b[0].
                        b[0] = alpha;
                        b[1] = 0.0;
                        b[2] = -alpha;
                        a[0] = 1.0 + alpha;
                        a[1] = -2.0 * cosw0d;
                        a[2] = 1.0 - alpha;
                    }
                    else if (FiltType == 0x17)
                    {
                        // Notch: the numerator 1 - 2cos(w0)z^-1 + z^-2 is zero at the centre
                        // frequency.
                        b[0] = 1.0;
                        b[1] = -2.0 * cosw0d;
                        b[2] = 1.0;
                        a[0] = 1.0 + alpha;
                        a[1] = -2.0 * cosw0d;
                        a[2] = 1.0 - alpha;
                    }
                    else
                    {
                        // Unknown codes from 0x18 upward stop here with both arrays still cleared.
                        return false;
                    }
                }
                else
                {
                    // Nested shelf path, reached only by types 2 and 3, which keep the
                    // a[]-numerator layout with b[0] = 1.
                    if (Gain >= 0.0)
                    {
                        try
                        {
                            // Here the gain factor V = 10^(Gain/20) is the full linear shelf gain.
                            // For example, +6 dB gives about 1.995.
                            lowShelfGain = Math.Pow(10.0, Gain / 20.0);
                        }
                        catch (Exception)
                        {
                            lowShelfGain = 0.0;
                        }

                        dden = 1.0 + (Math.Sqrt(2.0) * w0) + (w0 * w0);
                        // Low-shelf boost: the response is exactly V at DC and exactly 1 at
                        // Nyquist. At DC both polynomial sums reduce to 4*V*w0^2/dden and
                        // 4*w0^2/dden.
                        if (FiltType == 0x02)
                        {
                            w0 = Math.Tan((Math.PI * Frequency) / 48000.0);
                            a[0] = (1.0 + (Math.Sqrt(2.0 * lowShelfGain) * w0) + (lowShelfGain * w0 * w0)) / dden;
                            a[1] = (2.0 * ((lowShelfGain * w0 * w0) - 1.0)) / dden;
                            a[2] = (1.0 - (Math.Sqrt(2.0 * lowShelfGain) * w0) + (lowShelfGain * w0 * w0)) / dden;
                            b[0] = 1.0;
                            b[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                            b[2] = (1.0 - (Math.Sqrt(2.0) * w0) + (w0 * w0)) / dden;
                        }
                        else if (FiltType == 0x03)
                        {
                            w0 = Math.Tan((Math.PI * Frequency) / 48000.0);
                            // High-shelf boost: the response is 1 at DC and V at Nyquist, where
                            // the sums are 4V/dden and 4/dden.
                            a[0] = (lowShelfGain + (Math.Sqrt(2.0 * lowShelfGain) * w0) + (w0 * w0)) / dden;
                            a[1] = (2.0 * ((w0 * w0) - lowShelfGain)) / dden;
                            a[2] = (lowShelfGain - (Math.Sqrt(2.0 * lowShelfGain) * w0) + (w0 * w0)) / dden;
                            b[0] = 1.0;
                            b[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                            b[2] = (1.0 - (Math.Sqrt(2.0) * w0) + (w0 * w0)) / dden;
                        }
                        else
                        {
                            // This branch does not run in practice, since the surrounding test
                            // admits only types 2 and 3.
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // For a cut, the factor is computed from -Gain, so it is always at
                            // least 1. The cut branches place it in the denominator.
                            lowShelfGain = Math.Pow(10.0, (0.0 - Gain) / 20.0);
                        }
                        catch (Exception)
                        {
                            lowShelfGain = 0.0;
                        }

                        if (FiltType == 0x02)
                        {
                            w0 = Math.Tan((Math.PI * Frequency) / 48000.0);
                            // Low-shelf cut: V moves into the denominator, so the DC gain is 1/V,
                            // the exact inverse of the boost with the same |Gain|.
                            dden = 1.0 + (Math.Sqrt(2.0 * lowShelfGain) * w0) + (lowShelfGain * w0 * w0);
                            a[0] = (1.0 + (Math.Sqrt(2.0) * w0) + (w0 * w0)) / dden;
                            a[1] = (2.0 * ((w0 * w0) - 1.0)) / dden;
                            a[2] = (1.0 - (Math.Sqrt(2.0) * w0) + (w0 * w0)) / dden;
                            b[0] = 1.0;
                            b[1] = (2.0 * ((lowShelfGain * w0 * w0) - 1.0)) / dden;
                            b[2] = (1.0 - (Math.Sqrt(2.0 * lowShelfGain) * w0) + (lowShelfGain * w0 * w0)) / dden;
                        }
                        else if (FiltType == 0x03)
                        {
                            w0 = Math.Tan((Math.PI * Frequency) / 48000.0);
                            // High-shelf cut. The numerator terms and the b[1], b[2] terms are
                            // divided by two different normalisers, den and den2, while b[0] stays
                            // 1.
                            den = lowShelfGain + (Math.Sqrt(2.0 * lowShelfGain) * w0) + (w0 * w0);
                            var den2 = 1.0 + (Math.Sqrt(2.0 / lowShelfGain) * w0) + ((w0 * w0) / lowShelfGain);
                            a[0] = (1.0 + (Math.Sqrt(2.0) * w0) + (w0 * w0)) / den;
                            a[1] = (2.0 * ((w0 * w0) - 1.0)) / den;
                            a[2] = (1.0 - (Math.Sqrt(2.0) * w0) + (w0 * w0)) / den;
                            b[0] = 1.0;
                            b[1] = (2.0 * (((w0 * w0) / lowShelfGain) - 1.0)) / den2;
                            b[2] = (1.0 - (Math.Sqrt(2.0 / lowShelfGain) * w0) + ((w0 * w0) / lowShelfGain)) / den2;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // true means a[] and b[] now hold a section. A type below 0x11 that no branch handles
            // also reaches this line, with both arrays zero.
            return true;
        }

        /// <summary>
        /// Magnitude curve of a FILT_LOWPASS section fixed at 19.7 Hz with 0 gain and both shape
        /// coefficients 0. calculateHLPF_FFT uses it to fill unused section slots.
        /// </summary>
        public double[] calculateHLPF_FFT_Default()
        {
            return this.calculateEQ_FFT(0.0, 19.7, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, 0.0, 0.0, 0x03);
        }

        /// <summary>
        /// Phase counterpart of calculateHLPF_FFT_Default, with the same fixed 19.7 Hz settings.
        /// </summary>
        public double[] calculateHLPF_PHASE_Default()
        {
            return this.calculateEQ_PHASE(0.0, 19.7, DefaultQValue, (int)SyvoRio.lib.HLPassType.FILT_LOWPASS, 0.0, 0.0, 0x03);
        }

        /// <summary>
        /// Clears the arrays currently stored in the slots in place. Slots hold arrays returned by
        /// earlier calls, so clearing reuses those arrays rather than allocating new ones.
        /// </summary>
        private void clearButterWorthAray()
        {
            for (var i = 0x00; i < cENum; i++)
            {
                Array.Clear(this.butterWorthAray[i], 0, 1024);
            }
        }

        /// <summary>
        /// Binary search over the first length entries of an ascending buf. It returns an index
        /// holding mvalue if one is met, and otherwise the index where the search range closed.
        /// </summary>
        public static int search(double[] buf, int length, double mvalue)
        {
            // point to head and tail
            int leftPoint = 0;
            // With length 0 the loop never runs and 0 is returned. With length 1 the result is 0
            // without any comparison. For length of 1 or more the result always lies in 0 to
            // length-1.
            int rightPoint = length - 1;

            // (rightendPoint - leftPoint) is given to length,
            // function conduct roop until the length is 0
            while (leftPoint < rightPoint)
            {
                // calculate new midPoint
                int midPoint = (leftPoint + rightPoint) / 2;

                // compare given number to the value on the midpoint
                if (buf[midPoint] < mvalue)
                {
                    // leave left of mid
                    leftPoint = midPoint + 1;
                }
                else if (buf[midPoint] > mvalue)
                {
                    // leave right of mid
                    rightPoint = midPoint - 1;
                }
                else
                {
                    // when found value, then return
                    return midPoint;
                }
            }

            // When no entry matches, the result can be either neighbour. For {10, 20, 30, 40},
            // mvalue 25 returns 2 (the 30), while 15 returns 0 (the 10).
            return leftPoint;
        }
    }
}
