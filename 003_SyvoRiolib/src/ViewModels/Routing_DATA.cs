/*
 * Keeps local copies of a device's DSP input sources and send masks, and turns a chosen source and
 * destination into a routing command. SetDestination sends the change through ManageDSP, and
 * GetDspData then reloads all three arrays from the device store. The local toggle is therefore
 * replaced by whatever the store holds after the call.
 */
using static SyvoRio.lib.kStruct;
using System;

namespace SyvoRio.lib.ViewModels
{
    public class Routing_DATA
    {
        kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        
        public kStruct.tag_Device_Port DevicePort;

        public byte[] DSPinputSource = new byte[0];
        public UInt64[] DSPinputSendTO = new UInt64[0];
        public UInt64[] DSPoutputSendTO = new UInt64[0];
        public int ModelID;
        /// <summary>
        /// False after the parameterless constructor, whose empty arrays GetDspData must not try to
        /// fill.
        /// </summary>
        bool isCreated = false;
        public Routing_DATA() { }

        public Routing_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            DevicePort = new kStruct.tag_Device_Port(modData);
            DSPinputSource = new byte[DevicePort.DSPinputNum];
            DSPinputSendTO = new UInt64[DevicePort.DSPinputNum];
            DSPoutputSendTO = new UInt64[DevicePort.DSPoutputNum];
            isCreated = true;
        }

        public void GetDspData()
        {
            if (isCreated == false) return;
            for (int i = 0; i < DevicePort.DSPinputNum; i++)
            {
                // The stored selection is one-based: a value of 3 becomes local source 2, matching
                // the chindex + 1 that SetDestination sends.
                DSPinputSource[i] = (byte)((DSPdata.arrDevice[modData.DeviceID].InputData[i].input_select) - 1);
                DSPinputSendTO[i] = DSPdata.arrDevice[modData.DeviceID].InputData[i].SendTO;
            }
            for (int i = 0; i < DevicePort.DSPoutputNum; i++)
            {
                DSPoutputSendTO[i] = DSPdata.arrDevice[modData.DeviceID].OutputData[i].SendTO;
                
            }
        }
        public void SetDestination(kStruct.tag_module_header Source, int Dest, ViewModels.kROUNTING mtx)
        {
            if(Dest < 0) return;
            // Analog and digital port sources set the source of DSP input Dest instead of toggling
            // a mask.
            if ((Source.IOside == IOside.PORT_ANA_INPUT )||(Source.IOside == IOside.PORT_DIGITAL_INPUT))
            {
                ManageDSP.INPUT_SOURCE(new kStruct.tag_module_header(modData.DeviceID,Dest,0), (byte)(Source.chindex + 1));
            } else if (Source.IOside == IOside.INPUT)
            {
                // Flip bit Dest of the input's send mask and pass the new state, !bitStatus, to
                // ManageDSP.
                bool bitStatus = TConvert.GetUBit(DSPinputSendTO[Source.chindex], Dest);
                if (bitStatus)
                {
                    DSPinputSendTO[Source.chindex] = (TConvert.SetUBit(DSPinputSendTO[Source.chindex], Dest, false));
                } else{
                    DSPinputSendTO[Source.chindex] = (TConvert.SetUBit(DSPinputSendTO[Source.chindex], Dest, true));
                }
                
                ManageDSP.OUTPUT_MATRIX(modData, DSPinputSendTO[Source.chindex], Source.chindex, Dest,!bitStatus);
            }
            else if (Source.IOside == IOside.OUTPUT)
            {
                // Output sources work the same way on the output send masks, sent as a send-port
                // command.
                bool bitStatus = TConvert.GetUBit(DSPoutputSendTO[Source.chindex], Dest);
                if (bitStatus)
                {
                    DSPoutputSendTO[Source.chindex] = (TConvert.SetUBit(DSPoutputSendTO[Source.chindex], Dest, false));
                }
                else
                {
                    DSPoutputSendTO[Source.chindex] = (TConvert.SetUBit(DSPoutputSendTO[Source.chindex], Dest, true));
                }
                ManageDSP.OUTPUT_SEND_PORT(modData, DSPoutputSendTO[Source.chindex], Source.chindex, Dest, !bitStatus);
            }
            GetDspData();
        }
    }
}
