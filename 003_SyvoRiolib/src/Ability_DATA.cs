/*
 * Reports which signal-processing features one channel supports by reading capability fields from
 * a device model record. The header constructor stores the channel header and looks up its model
 * through DSPdata.GETmodelData. Each property then picks the input or output field according to
 * the header's IOside. Mute and phase report true whatever the model says, and crossover depends
 * only on the side. The parameterless constructor assigns no model data.
 */
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class Ability_DATA
    {
        #region	--- INTERFACE ---

        /// <summary>
        /// Model record that the PEQ, GEQ, delay, limiter and FIR properties read; only the header
        /// constructor assigns it.
        /// </summary>
        public Device_Model ModelData;

        public bool isMUTE
        {
            get
            {
                return true;
            }
        }

        public bool isPHASE
        {
            get
            {
                return true;
            }
        }

		public bool isPEQ
        {
            get
            {
                byte eqType = 0;
                // Only an INPUT side reads the input field; any other IOside value falls through
                // to the output field.
                if (modData.IOside == IOside.INPUT)
                {
                    eqType = ModelData.Input_EQ;
                }
                else
                {
                    eqType = ModelData.Output_EQ;
                }
                // Any nonzero value, such as 1 or 3, counts as supported; only 0 means the channel
                // has no PEQ.
                if (eqType > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isGEQ
        {
            get
            {
                byte eqType = 0;
                if (modData.IOside == IOside.INPUT)
                {
                    eqType = ModelData.Input_GEQ;
                }
                else
                {
                    eqType = ModelData.Output_GEQ;
                }
                if (eqType > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isDELAY
        {
            get
            {
                // Delay capability is a ushort length, so any nonzero length reports delay
                // support.
                ushort Dtime = 0;
                if (modData.IOside == IOside.INPUT)
                {
                    Dtime = ModelData.Input_Delay;
                }
                else
                {
                    Dtime = ModelData.Output_Delay;
                }
                if (Dtime > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isLIMIT
        {
            get
            {
                LimiterFormat limType = LimiterFormat.NON_LIMIT;
                if (modData.IOside == IOside.INPUT)
                {
                    limType = ModelData.Input_limit_peak;
                }
                else
                {
                    limType = ModelData.Output_limit_peak;
                }
                // The peak field is checked first, and the RMS field is read only when peak is
                // NON_LIMIT, so a channel with only an RMS limiter still reports a limiter.
                if (limType == LimiterFormat.NON_LIMIT)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        limType = ModelData.Input_limit_rms;
                    }
                    else
                    {
                        limType = ModelData.Output_limit_rms;
                    }
                }
                if (limType > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isFIR
        {
            get
            {
                ushort fLen = 0;
                if (modData.IOside == IOside.INPUT)
                {
                    fLen = ModelData.Input_FIR;
                }
                else
                {
                    fLen = ModelData.Output_FIR;
                }
                if (fLen > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isXover
        {
            get
            {
                // Every output channel reports a crossover, independent of the model record.
                if (modData.IOside == IOside.OUTPUT)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        #region	--- PRIVATE ---
        /// <summary>
        /// Stays at tag_module_header(0) unless the header constructor replaces it.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        #endregion

        public Ability_DATA()
        {

        }
        public Ability_DATA(tag_module_header hdr)
        {
            modData = hdr;
            ModelData = DSPdata.GETmodelData(modData);
        }
    }
}
