/*
 * Edits the mixer matrix from the view of one output channel. Each input carries a 64-bit SendTO
 * mask whose bit n routes it to output n. GetTMPdata copies these masks from the group or device
 * store, and the setters change one bit and write the mask back. SetMatrix then expands all masks
 * into the flat Matrix byte array and sends the one changed crosspoint to the hardware. Every
 * public call refreshes the copy first, so edits start from the stored masks.
 */
using static SyvoRio.lib.kStruct;
namespace SyvoRio.lib.ViewModels
{
    public class Matrix_DATA
    {
        kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        
        /// <summary>
        /// Holds bit chindex of each input mask. It keeps its earlier contents when the header is
        /// not on the OUTPUT side, because GetTMPdata refills it only there.
        /// </summary>
        bool[] tmpSendTO = new bool[128];
        ulong[] mtxData;
        public int ModelID;
        public int inputNum;
        int outputNum;
        public bool[] SendTO { 
            get { 
                GetTMPdata();
                return tmpSendTO; 
            }
        }

        public void SetMono(bool mono)
        {
            GetTMPdata();
            // Needs an even output and at least two inputs, since outputs chindex and chindex+1
            // form the pair fed by inputs 0 and 1. Mono sends both inputs to both outputs; stereo
            // sends input 0 to the even output and input 1 to the odd one.
            if (inputNum < 2) return;
            if ((modData.chindex % 2) != 0) return;
            if (mono)
            {
                SetMTX(0, true);
                SetMTX(1, true);
                SetMTX(0, modData.chindex + 1, true);
                SetMTX(1, modData.chindex + 1, true);
            }
            else
            {
                SetMTX(0, true);  
                SetMTX(1, false);
                SetMTX(0, modData.chindex + 1, false);
                SetMTX(1, modData.chindex + 1, true);
            }
        }

        public void SetMTX(int Source, bool mtx)
        {
            GetTMPdata();
            // Only output-side headers edit the matrix; on any other side this call changes
            // nothing.
            if (modData.IOside == IOside.OUTPUT)
            {
                mtxData[Source] = TConvert.SetUBit(mtxData[Source], modData.chindex, mtx);
                if (modData.GroupID > 0) {
                    ManageGroup.arrGroupDevice[modData.GroupID].InputData[Source].SendTO = mtxData[Source];
                } else
                {
                    DSPdata.arrDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                SetMatrix(Source, modData.chindex);
            }
        }

        public void SetMTX(int Source, int Dest, bool mtx)
        {
            GetTMPdata();
            if (modData.IOside == IOside.OUTPUT)
            {
                mtxData[Source] = TConvert.SetUBit(mtxData[Source], Dest, mtx);
                if (modData.GroupID > 0) {
                    ManageGroup.arrGroupDevice[modData.GroupID].InputData[Source].SendTO = mtxData[Source];
                } else {
                    DSPdata.arrDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }                
                SetMatrix(Source, Dest);
            }
        }

        public void FlipMTX(int Source)
        {
            GetTMPdata();
            if (modData.IOside == IOside.OUTPUT)
            {
                // Inverts whatever the stored mask says for this output before writing it back.
                bool bitStatus = !(TConvert.GetUBit(mtxData[Source], modData.chindex));
                mtxData[Source] = TConvert.SetUBit(mtxData[Source], modData.chindex, bitStatus);
                if (modData.GroupID > 0) {
                    ManageGroup.arrGroupDevice[modData.GroupID].InputData[Source].SendTO = mtxData[Source];
                } else {
                    DSPdata.arrDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                SetMatrix(Source, modData.chindex);
            }
        }
        /// <summary>
        /// Rebuilds the whole flat matrix from the masks, though only one crosspoint changed, and
        /// keeps that crosspoint's value to send. If mInput or mOutput lies outside the port
        /// counts, 0 is sent.
        /// </summary>
        void SetMatrix(int mInput, int mOutput)
        {
            byte curMatrix = 0;
            for (int m = 0; m < inputNum; m++)
            {
                for (int n = 0; n < outputNum; n++)
                {
                    byte matrixData;
                    if (TConvert.GetUBit(mtxData[m], n))
                    {
                        matrixData = 1;
                    } else
                    {
                        matrixData = 0;
                    }

                    // The layout is row-major by input: with 4 outputs, input 2 to output 1 lands
                    // at 2*4+1 = 9.
                    int Address = (m * outputNum) + n;
                    if (modData.GroupID > 0)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].Matrix[Address] = matrixData;
                    } else
                    {
                        DSPdata.arrDevice[modData.DeviceID].Matrix[Address] = matrixData;
                    }
                    if ((m == mInput) && (n == mOutput))
                    {
                        curMatrix = matrixData;
                    }
                }
            }
            if (modData.GroupID > 0) {
                // A group sends the crosspoint to each member whose MAC resolves to an IP,
                // skipping empty and "0" results.
                for(int m = 0; m < ManageGroup.arrGroupDevice[modData.GroupID].MemberCount; m++) {
                    string IP = "";
                    IP = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[modData.GroupID].MemberData[m].MACstring);
                    if(IP != "" && IP != "0"){
                        ManageDSP.OUTPUT_MATRIX(IP, mOutput, mInput, 0, curMatrix, modData);
                    }
                }
            } else {
                ManageDSP.OUTPUT_MATRIX(DSPdata.arrDevice[modData.DeviceID].devIPstring, mOutput, mInput, 0, curMatrix, modData);
            }
        }
        void GetTMPdata()
        {

            inputNum = DSPdata.GetInputPort(modData);
            outputNum = DSPdata.GetOutputPort(modData);
            // A model with no input count but an active matrix is treated as square, using the
            // output count for both.
            if ((inputNum == 0) && DSPdata.GetMatrixStatus(modData))
            {
                inputNum = outputNum;
            }

            if (modData.IOside == IOside.OUTPUT)
            {
                // Arrays are resized to the current input count on each call, so the counts read
                // at construction are only a starting value.
                tmpSendTO = new bool[inputNum];
                mtxData = new ulong[inputNum];
                for (int i = 0; i < inputNum; i++)
                {
                    if (modData.GroupID > 0) {
                        mtxData[i] = ManageGroup.arrGroupDevice[modData.GroupID].InputData[i].SendTO;
                    } else {
                        mtxData[i] = DSPdata.arrDevice[modData.DeviceID].InputData[i].SendTO;
                    }
                    tmpSendTO[i] = TConvert.GetUBit(mtxData[i], modData.chindex);
                }
            }
        }
        public Matrix_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            ModelID = DSPdata.GETmodelData(modData).ID;
            inputNum = DSPdata.GetInputPort(modData);
            outputNum = DSPdata.GetOutputPort(modData);
        }
    }
}
