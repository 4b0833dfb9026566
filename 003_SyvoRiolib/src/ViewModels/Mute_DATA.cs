/*
 * Reports and toggles the mute state of one channel or port, chosen by the module header this
 * object wraps. The getter reads the shared DSPdata tables on every access and turns the stored
 * mute value into a kMUTE. The setter sends a request through ManageDSP.MUTE_SEND.
 */
using static SyvoRio.lib.kStruct;
namespace SyvoRio.lib.ViewModels
{
    public class Mute_DATA
    {
        public kMUTE Mute
        {
            get
            {
                // A module with GroupID above zero returns FLIP before any table is read, so its
                // channel data is never looked at.
                if (modData.GroupID > 0)
                    return kMUTE.FLIP;
                else if (modData.IOside == IOside.DSP_INPUT)//input
                    if (DSPdata.arrDevice[modData.DeviceID].ModelData.Input_DSP == 0)
                        return kMUTE.FLIP;
                    else
                        if (DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute == 0)
                        return kMUTE.MUTE;
                    else
                        return kMUTE.UNMUTE;
                else if (modData.IOside == IOside.OUTPUT)//output
                    if (DSPdata.arrDevice[modData.DeviceID].ModelData.Output_DSP == 0)
                        return kMUTE.FLIP;
                    else
                        if (DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Mute == 0)
                        return kMUTE.MUTE;
                    else
                        return kMUTE.UNMUTE;
                else if (modData.IOside == IOside.PORT_ANA_INPUT)//PORT_ANA_INPUT
                    if (DSPdata.arrDevice[modData.DeviceID].ModelData.input_port_analog == 0)
                        return kMUTE.FLIP;
                    else
                        if ((DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].mute == 0))
                        return kMUTE.MUTE;
                    else
                        return kMUTE.UNMUTE;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT)//PORT_ANA_OUTPUT
                    if (DSPdata.arrDevice[modData.DeviceID].ModelData.output_port_analog == 0)
                        return kMUTE.FLIP;
                    else
                        if ((DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].mute == 0))
                        return kMUTE.MUTE;
                    else
                        return kMUTE.UNMUTE;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT)//PORT_DIGITAL_INPUT
                    if (DSPdata.arrDevice[modData.DeviceID].ModelData.input_port_digital == 0)
                        return kMUTE.FLIP;
                    else
                        if ((DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].mute == 0))
                        return kMUTE.MUTE;
                    else
                        return kMUTE.UNMUTE;
                else if (modData.IOside == IOside.PORT_DIGITAL_OUTPUT)//PORT_DIGITAL_OUTPUT
                    if (DSPdata.arrDevice[modData.DeviceID].ModelData.output_port_digital == 0)
                        return kMUTE.FLIP;
                    else
                        if ((DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].mute == 0))
                        return kMUTE.MUTE;
                    else
                        return kMUTE.UNMUTE;
                else
                    return kMUTE.FLIP;
            }
            set
            {
                // The assigned value is ignored: every set sends FLIP together with the stored
                // header.
                ManageDSP.MUTE_SEND(modData, kMUTE.FLIP);
            }
        }
        /// <summary>
        /// The parameterless constructor keeps this default header, built with 0.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        public Mute_DATA()
        {
        }

        public Mute_DATA(kStruct.tag_module_header hdr)
        {
            // DeviceID and chindex from this header are used directly as array indices by the
            // getter.
            modData = hdr;
        }
    }
}
