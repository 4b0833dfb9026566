/*
 * Smooths raw DSP meter levels into a display value. UpdateVU passes one level to GetVUdata,
 * stores the result in BindingVU and raises PropertyChanged for it. GetVUdata maps the level into
 * the minVU..maxVU range with TConvert.db2Slide. A large rise shows the new value at once and a
 * small rise moves halfway. On a fall, the held value tmpRES drops by a step that is larger the
 * lower it already is. Setting minVU or maxVU rescales these thresholds and steps through
 * CalcSoftValue.
 */
using SyvoRio.lib;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SyvoRio.lib.ViewModels
{

    public class SoftVUmeter : INotifyPropertyChanged
    {
        private float _minVU = 0;
        private float _maxVU = 1;


        public float minVU { get { return this._minVU; } set { this._minVU = value; CalcSoftValue(); } }
        public sbyte minLevel = 0;
        public float maxVU { get { return this._maxVU; } set { this._maxVU = value; CalcSoftValue(); } }
        public sbyte maxLevel = 96;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /////////////////////////////////////////////////////

        private sbyte tmpLevel;
        private float tmpRES = 0;
        private float SoftRES = 0;
        /// <summary>
        /// These defaults hold until minVU or maxVU is assigned, which recomputes all six from the
        /// range.
        /// </summary>
        private double PeakDiffValue = 0.15;
        private double relValue1 = 0.8;
        private double relValue2 = 0.5;
        private double decValue1 = 0.02;
        private double decValue2 = 0.03;
        private double decValue3 = 0.04;

        public float BindingVU { get; set; }

        /// <summary>
        /// The awaited task is already complete, so BindingVU is set and the notification raised on
        /// the caller's thread.
        /// </summary>
        public async void UpdateVU(sbyte DSPlevel)
        {
            BindingVU = await GetVUdata(DSPlevel);

            OnPropertyChanged("BindingVU");
        }
        /// <summary>
        /// The result is computed synchronously and returned as an already-completed task.
        /// </summary>
        public Task<float> GetVUdata(sbyte DSPlevel)
        {
            var SoftMeterValue = new TaskCompletionSource<float>();

            float result = 0;
            // If the level is unchanged and tmpRES is 0 or less, result stays 0. tmpLevel starts
            // at 0, so a first level of 0 also yields 0 without conversion.
            if (tmpLevel != DSPlevel || tmpRES > 0)
            {
                tmpLevel = DSPlevel;

                float tmpLVMtr = (float)TConvert.db2Slide(DSPlevel, minVU, maxVU, minLevel, maxLevel);

                if (tmpLVMtr > tmpRES)
                {
                    result = tmpLVMtr - tmpRES;
                    // For example, from 0.3 to 0.4 the rise of 0.1 is within the default 0.15, so
                    // the display shows 0.35. tmpRES still jumps to 0.4.
                    if (result > PeakDiffValue)
                        result = tmpLVMtr;
                    else
                        result = (result / 2) + tmpRES;
                    tmpRES = tmpLVMtr;
                }
                else if (tmpLVMtr < tmpRES)
                {
                    // For example, with defaults a held 0.9 is above 0.8 and drops by 0.02 to
                    // 0.88. A held 0.4 drops by 0.04.
                    if (tmpRES > relValue1)
                    {
                        tmpRES = (float)(tmpRES - decValue1);
                    }
                    else if (tmpRES > relValue2)
                    {
                        tmpRES = (float)(tmpRES - decValue2);
                    }
                    else
                    {
                        tmpRES = (float)(tmpRES - decValue3);
                    }

                    // The release never goes below the current level.
                    if (tmpRES < tmpLVMtr) tmpRES = tmpLVMtr;

                    if (tmpRES > 0)
                    {
                        // Averages the previous output with the held value so the fall looks
                        // smoother. If tmpRES is not positive, result stays 0.
                        result = (float)((SoftRES + tmpRES) / 2);
                    }
                }
                else
                {
                    result = tmpLVMtr;
                }
            }
            // Stores the output for the next call's averaging, including 0 when nothing changed.
            SoftRES = result;

            SoftMeterValue.SetResult(result);
            return SoftMeterValue.Task;
        }


        private void CalcSoftValue()
        {
            float dBtotalValue = maxVU - minVU;

            // For example, a range of 0 to 2 gives a jump threshold of 0.3, release thresholds of
            // 1.6 and 1.0, and steps of 0.02, 0.04 and 0.08.
            PeakDiffValue = dBtotalValue * 15f / 100f; //15 %
            relValue1 = dBtotalValue * 80f / 100f; //80%
            relValue2 = dBtotalValue * 50f / 100f; //50%
            decValue1 = dBtotalValue * 1f / 100f;
            decValue2 = dBtotalValue * 2f / 100f;
            decValue3 = dBtotalValue * 4f / 100f;

        }
    }
}
