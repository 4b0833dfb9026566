/*
 * Answers which processing blocks a channel offers, using the model data of the device that a
 * module header points to and the side of the device that header is on. Side value 0 is read as
 * the input side and OUTPUT as the output side. Most flags read an input or output count or format
 * from the model and report true when it is above zero. Gain, link, name and routing are fixed
 * once in the header constructor, while the other flags are recomputed on every read.
 */
using static SyvoRio.lib.kStruct;
using System;

namespace SyvoRio.lib.ViewModels
{
    public class Ability_DATA
    {
        /// <summary>
        /// Zero-byte header used until the header constructor replaces it; the parameterless
        /// constructor keeps it and leaves ModelData at its default.
        /// </summary>
        kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);

        public kStruct.Device_Model ModelData;
        public bool isGain { get; set; }
        public bool isLink { get; set; }
        public bool isCHname { get; set; }
        public bool isRouting { get; set; }
        /// <summary>
        /// Mute and phase are offered on every side and model.
        /// </summary>
        public bool isMUTE {
            get { return true; }
        }
        public bool isPHASE
        {
            get { return true; }
        }
        public bool isPEQ
        {
            get {

                byte IsPEQ = 0;
                // Side 0 reads the input EQ count and OUTPUT reads the output count. Analog and
                // digital port inputs ask the sub-model whether a port insert exists, and any
                // other side has no PEQ.
                if ((int)modData.IOside == 0)
                {
                    IsPEQ = ModelData.Input_EQ;
                }
                else if (modData.IOside == kStruct.IOside.OUTPUT)
                {
                    IsPEQ = ModelData.Output_EQ;
                } else if ((modData.IOside == kStruct.IOside.PORT_ANA_INPUT) || ( modData.IOside == kStruct.IOside.PORT_DIGITAL_INPUT))
                {
                    if (((byte)DSPdata.GETsubModelData(modData).Port_Input_Insert) != 0) {
                        IsPEQ = 1;
                    }
                }
                else
                {
                    IsPEQ = 0;
                }
                if (IsPEQ > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isGEQ
        {
            get {
                byte IsGEQ = 0;
                // Only side 0 and OUTPUT can have a GEQ; any other side leaves the count at 0 and
                // answers false.
                if ((int)modData.IOside == 0)
                {
                    IsGEQ = ModelData.Input_GEQ;
                }
                else if (modData.IOside == kStruct.IOside.OUTPUT)
                {
                    IsGEQ = ModelData.Output_GEQ;
                }

                if (IsGEQ > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isDELAY
        {
            get {
                UInt16 IsDLY = 0;
                if ((int)modData.IOside == 0)
                {
                    // BLUE_ART devices report no input delay whatever the model's count says.
                    if (ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) return false;
                    IsDLY = ModelData.Input_Delay;
                }
                else if (modData.IOside == kStruct.IOside.OUTPUT)
                {
                    IsDLY = ModelData.Output_Delay;
                }
                if (IsDLY > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isLIMIT
        {
            get {
                LimiterFormat isLIM = LimiterFormat.NON_LIMIT;
                if ((int)modData.IOside == 0)
                {
                    isLIM = ModelData.Input_limit_peak;
                }
                else if (modData.IOside == kStruct.IOside.OUTPUT)
                {
                    isLIM = ModelData.Output_limit_peak;
                }
                // A peak limiter format wins, and the RMS format is consulted only when the peak
                // one is 0, so either kind turns the flag on.
                if ((int)isLIM == 0)
                {
                    if ((int)modData.IOside == 0)
                    {
                        isLIM = ModelData.Input_limit_rms;
                    }
                    else if (modData.IOside == kStruct.IOside.OUTPUT)
                    {
                        isLIM = ModelData.Output_limit_rms;
                    }
                }
                if ((int)isLIM > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isFIR
        {
            get {

                UInt16 IsFIR = 0;
                if ((int)modData.IOside == 0)
                {
                    // As with delay, BLUE_ART input channels never offer FIR.
                    if (ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) return false;
                    IsFIR = ModelData.Input_FIR;
                }
                else if (modData.IOside == kStruct.IOside.OUTPUT)
                {
                    IsFIR = ModelData.Output_FIR;
                }
                if (IsFIR > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isXover
        {
            get  {
                // Crossover belongs to output channels only.
                if (modData.IOside == kStruct.IOside.OUTPUT)
                {
                    return true;
                }
                return false;
            }
        }

        public Ability_DATA() { }
        public Ability_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            ModelData = DSPdata.GETmodelData(modData);
            isGain = true;
            isLink = true;
            isCHname = true;
            // Routing is offered only on output channels of BLUE_ART ProDevice models; in every
            // other case isRouting keeps its default false.
            if (ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) if ((ModelData.DeviceTYPE_sub == kStruct.Device_TYPE_sub.ProDevice) && (modData.IOside == kStruct.IOside.OUTPUT)) isRouting = true;
        }
    }
}
