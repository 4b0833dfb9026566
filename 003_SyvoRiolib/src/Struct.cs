/*
 * Maps EQ and filter band settings between the compact integers exchanged with the DSP (table
 * indexes, hundredths, type offsets, inverted bypass flags) and the values held in EQbandParam.
 * FilterDSP and EQbandDSP each own one EQbandParam. Their properties and methods keep Freq, QValue
 * and Gain in step with the matching index fields by looking them up in EQconstaint tables.
 * EQbandParam carries the values and copy constructors, one of which rewrites a bypassed band's Q,
 * type and flag. DynamicStruct holds nothing.
 */
using System;
using static System.Net.Mime.MediaTypeNames;
using static SyvoRio.lib.kStruct;




namespace SyvoRio.lib
{
    public class DynamicStruct
    {
        public DynamicStruct()
        {
        }
    }

    public class FilterDSP
    {
        public EQbandParam param = new EQbandParam();
        public FilterDSP()
        {
        }

        /// <summary>
        /// The getter returns the table index, not a frequency. In the setter, a value below
        /// FreqTableLength is taken as an index; a larger value is taken as a frequency and snapped
        /// to the first table entry at or above it. If no entry is that large, the band is left
        /// unchanged.
        /// </summary>
        public UInt16 Freq_DSP
        {
            get
            {
                return (UInt16)param.FreqIndex;
            }
            set
            {
                if(value >= EQconstaint.FreqTableLength)
                {
                    for (int i = 0; i < EQconstaint.FreqTableLength; i++)
                        
                    {
                        if (EQconstaint.FreqTable [i] >= value)
                        {
                            param.FreqIndex = i;
                            param.Freq = EQconstaint.FreqTable[i];
                            break;

                        }

                    }
                }
                else
                {
                    param.FreqIndex = value;
                    param.Freq = EQconstaint.FreqTable[value];
                }
            }
        }

        /// <summary>
        /// The flag is inverted: 1 means active, and the getter returns 1 when ByPass is 0. EQtype
        /// 0 marks a bypassed filter; otherwise EQtype is TypeIndex+1, so TypeIndex 2 gives EQtype
        /// 3.
        /// </summary>
        public byte Bypass_DSP
        {
            get
            {
                if (param.ByPass == 0) return (byte)1;
                else  return (byte)0;
            }
            set
            {
                if (value == 0)
                {
                    param.ByPass=1;
                    param.EQtype=0;
                }
                else
                {
                    param.ByPass=0;
                    param.EQtype = param.TypeIndex + 1;
                }
            }
        }

        /// <summary>
        /// TypeIndex is always stored, but EQtype changes only while the filter is active. Because
        /// of this, a type set while bypassed takes effect when Bypass_DSP turns the filter back
        /// on.
        /// </summary>
        public byte Type_DSP
        {
            get
            {
                return (byte)(param.TypeIndex);
            }
            set
            {
                if (param.ByPass == 0)
                {
                    param.EQtype = value + 1;
                }
                else
                {
                    param.EQtype = 0; 
                }
                param.TypeIndex = value;

            }
        }


    }
    /// <summary>
    /// Unlike FilterDSP, bypass here lives only in ByPass and never changes EQtype, and the type is
    /// stored in EQtype with a fixed offset.
    /// </summary>
    public class EQbandDSP
    {
        public EQbandParam param = new EQbandParam();
        public EQbandDSP()
        {
        }

        /// <summary>
        /// Values are hundredths: setting 300 gives 3.0, which selects the first QVFactorTable
        /// entry at or above 3.0. If no entry is that large, nothing changes. The getter truncates,
        /// so a QValue of 0.707 reads back as 70.
        /// </summary>
        public UInt16 Q_DSP
        {
            get
            {
                return (UInt16)(param.QValue*100);
            }
            set
            {
                double value1 = value / 100f;

                for (int i = 0; i < EQconstaint.QTableLength; i++)
                {
                    if (EQconstaint.QVFactorTable[i] >= value1)
                    {
                        param.QIndex = i;
                        param.QValue = EQconstaint.QVFactorTable[i];
                        break;

                    }
                }

            }
        }
        public UInt16 Freq_DSP
        {
            get
            {
                return (UInt16)param.FreqIndex;
            }
            set
            {
                if(value >=EQconstaint.FreqTableLength)
                {
                    for (int i = 0; i < EQconstaint.FreqTableLength; i++)
                        
                    {
                        if (EQconstaint.FreqTable [i] >= value)

                        {
                            param.FreqIndex = i;
                            param.Freq = EQconstaint.FreqTable[i];
                            break;

                        }
                    }
                }
                else
                {
                param.FreqIndex = value;
                param.Freq = EQconstaint.FreqTable[value];
                }
            }
        }

        /// <summary>
        /// Values are signed hundredths: -350 gives -3.5, which selects the first EqGain entry at
        /// or above it. The getter truncates toward zero.
        /// </summary>
        public Int16 Gain_DSP
        {
            get
            {
                return (Int16)(param.Gain * 100);
            }
            set
            {
                double value1 = value / 100f;

                for (int i = 0; i < EQconstaint.GainTableLength; i++)
                {
                    if (EQconstaint.EqGain[i] >= value1)
                    {
                        param.GainIndex = i;
                        param.Gain = EQconstaint.EqGain[i];
                        break;

                    }
                }

            }
        }

        public byte Bypass_DSP
        {
            get
            {
                if (param.ByPass == 0) return (byte)1;
                else  return (byte)0;
            }
            set
            {
                if (value == 0)
                    param.ByPass=1;
                else
                    param.ByPass=0;

            }
        }

        /// <summary>
        /// Type_DSP and Xover_Type_DSP read and write the same EQtype with offsets 17 and 1. So
        /// Type_DSP 0 stores 17, which Xover_Type_DSP would read back as 16.
        /// </summary>
        public byte Type_DSP
        {
            get
            {
                return (byte)(param.EQtype - 17);
            }
            set
            {
                param.EQtype = value + 17;

            }
        }

        public byte Xover_Type_DSP
        {
            get
            {
                return (byte)(param.EQtype - 1);
            }
            set
            {
                param.EQtype = value + 1;

            }
        }

        public int Band
        {
            get
            {
                return param.Band;
            }
            set
            {
                param.Band = value;
            }
        }


        /// <summary>
        /// FLIP toggles the current state. Any other value is compared with zero: numeric 0 sets
        /// ByPass to 1, and anything else sets it to 0.
        /// </summary>
        public kBYPASS Fbypass
        {
            get
            {
                if (param.ByPass == 0) return kBYPASS.UNBYPASS;
                else return kBYPASS.BYPASS;
            }
            set
            {
                if(value == kBYPASS.FLIP)
                {
                    if (param.ByPass == 0)
                        param.ByPass=1;
                    else
                        param.ByPass=0;

                }
                else
                {
                    if (value == 0)
                        param.ByPass = 1;
                    else
                        param.ByPass = 0;

                }
            }
        }

        /// <summary>
        /// Band picks the default frequency from DefaultEQfreq8 through Freq_DSP's
        /// index-or-frequency rule, but param.Band itself is not set. The band ends active, with Q
        /// 3.0, gain 0 and EQtype 17.
        /// </summary>
        public void setDefault(int Band)
        {
            

            this.Q_DSP = 300;
            this.Freq_DSP = EQconstaint.DefaultEQfreq8[Band];
            this.Gain_DSP = 0;
            this.Type_DSP = (byte)0;
            this.Bypass_DSP = (byte)1;

        }

        /// <summary>
        /// Moves one table step up and keeps the value in step with the index, stopping at the last
        /// entry. Case 0, the zero value of EQcmdType, steps Q; other commands do nothing.
        /// </summary>
        public void INC(EQcmdType cmd)
        {
            switch (cmd)
            {
                case EQcmdType.Freq:
                    if (param.FreqIndex < (EQconstaint.FreqTableLength - 1))
                    {
                        param.FreqIndex++;
                        param.Freq = EQconstaint.FreqTable[param.FreqIndex];
                    }

                    break;
                case 0:
                    if (param.QIndex < (EQconstaint.QTableLength - 1))
                    {
                        param.QIndex++;
                        param.QValue = EQconstaint.QVFactorTable[param.QIndex];
                    }
                    break;
                case EQcmdType.Gain:
                    if (param.GainIndex < (EQconstaint.GainTableLength - 1))
                    {
                        param.GainIndex++;
                        param.Gain = EQconstaint.EqGain[param.GainIndex];
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors INC, stepping down and stopping at index 0.
        /// </summary>
        public void DEC(EQcmdType cmd)
        {
            switch (cmd)
            {
                case EQcmdType.Freq:
                    if (param.FreqIndex > 0)
                    {
                        param.FreqIndex--;
                        param.Freq = EQconstaint.FreqTable[param.FreqIndex];
                    }

                    break;
                case 0:
                    if (param.QIndex > 0)
                    {
                        param.QIndex--;
                        param.QValue = EQconstaint.QVFactorTable[param.QIndex];
                    }
                    break;
                case EQcmdType.Gain:
                    if (param.GainIndex > 0)
                    {
                        param.GainIndex--;
                        param.Gain = EQconstaint.EqGain[param.GainIndex];
                    }
                    break;
            }
        }


        /// <summary>
        /// Uses the same index-or-frequency rule as Freq_DSP: values below the table length are
        /// indexes, larger ones snap to the first entry at or above them.
        /// </summary>
        public void setFdsp(int dspValue)
        {
            if (dspValue >= EQconstaint.FreqTableLength)
            {
                for (int i = 0; i < EQconstaint.FreqTableLength; i++)
                {
                    if (EQconstaint.FreqTable[i] >= dspValue)
                    {
                       param.FreqIndex = i;
                       param.Freq = EQconstaint.FreqTable[i];
                       break;

                    }
                 
                }
            }
            else
            {
                param.FreqIndex = dspValue;
                param.Freq = EQconstaint.FreqTable[dspValue];

            }

        }
        /// <summary>
        /// An index at or past the end of the Q table is ignored and leaves the band unchanged.
        /// </summary>
        public void SetQind(int ind)
        {
            if (ind >= EQconstaint.QTableLength) return;
            param.QIndex = ind;
            param.QValue = EQconstaint.QVFactorTable[param.QIndex];
        }

        /// <summary>
        /// Uses the same rule as setFdsp, so a large argument is treated as a frequency rather than
        /// an index.
        /// </summary>
        public void SetFind(int ind)
        {
            if (ind >= EQconstaint.FreqTableLength)
            {
                for (int i = 0; i < EQconstaint.FreqTableLength; i++)
                {
                    if (EQconstaint.FreqTable[i] >= ind)
                    {
                        param.FreqIndex = i;
                        param.Freq = EQconstaint.FreqTable[i];
                        break;

                    }

                }
            }
            else
            {
                param.FreqIndex = ind;
                param.Freq = EQconstaint.FreqTable[ind];

            }



        }

        /// <summary>
        /// An index at or past the end of the gain table is ignored.
        /// </summary>
        public void SetGind(int ind)
        {
            if (ind >= EQconstaint.GainTableLength) return;
            param.GainIndex = ind;
            param.Gain = EQconstaint.EqGain[ind];
        }

        /// <summary>
        /// Builds and returns a new object without touching this band's param; its index fields
        /// stay at their default 0.
        /// </summary>
        public EQbandParam setEQParam( double freq,double gain,double qvalue,int typef,byte bypass)
        {
            EQbandParam param = new EQbandParam() { Freq = freq,Gain = gain,QValue = qvalue,EQtype = typef,ByPass = bypass };

            return param;
        }

    }

    public class EQbandParam
    {
        /// <summary>
        /// Defaults describe an active band (ByPass 0) at Freq 1000 with Q 3.0 and zero gain, all
        /// indexes 0.
        /// </summary>
        public EQbandParam()
        {
            Freq = 1000;
            Gain = 0.0;
            QValue = 3.0;
            EQtype = 0;
            ByPass = 0;
            PhaseShift = 0.0;
            FreqIndex = 0;
            QIndex = 0;
            GainIndex = 0;
            TypeIndex = 0;
            Band = 0;
        }

        /// <summary>
        /// PhaseShift, TypeIndex and IsSelected are not copied, so they keep their zero defaults.
        /// </summary>
        public EQbandParam(EQbandParam source)
        {
            Freq = source.Freq ;
            Gain = source.Gain;
            QValue = source.QValue;
            EQtype = source.EQtype;
            ByPass = source.ByPass;
            
            FreqIndex = source.FreqIndex;
            QIndex = source.QIndex;
            GainIndex = source.GainIndex;
            Band = source.Band;
        }

        /// <summary>
        /// A bypassed source (ByPass 1) yields an active copy with EQtype 0 and Q 0.05; any other
        /// source is copied as is. PhaseShift, TypeIndex and IsSelected stay 0 in both cases.
        /// </summary>
        public EQbandParam(EQbandParam source, bool Checkbypass)
        {
            Freq = source.Freq;
            Gain = source.Gain;
            FreqIndex = source.FreqIndex;
            QIndex = source.QIndex;
            GainIndex = source.GainIndex;
            Band = source.Band;
            if(source.ByPass == 1)
            {
                QValue = 0.05;
                ByPass = 0;
                EQtype = 0;

            }
            else
            {
                QValue = source.QValue;
                ByPass = source.ByPass;
                EQtype = source.EQtype;

            }


        }











            /// <summary>
            /// Freq, Gain and QValue are kept in step with their index fields only by the owning
            /// classes' setters; setting them directly leaves the indexes unchanged.
            /// </summary>
            public double Freq { get; set; }
        public double Gain { get; set; }
        public double QValue { get; set; }
        public int EQtype { get; set; }
        /// <summary>
        /// 1 means bypassed and 0 means active, the reverse of the Bypass_DSP properties.
        /// </summary>
        public byte ByPass { get; set; }
        public double PhaseShift { get; set; }

        public int FreqIndex { get; set; }

        public int QIndex { get; set; }

        public int GainIndex { get; set; }
        public int TypeIndex { get; set; }
        public int Band { get; set; }

        public byte IsSelected { get; set; }
    }




}
