/*
 * Edits the routing matrix for one output channel, meaning which inputs feed it. Each input keeps
 * a ulong SendTO mask with one bit per output, and GetTMPdata reloads all masks from shared group
 * or device storage at the start of every public call, so nothing is kept between calls. SetMTX
 * and FlipMTX change one bit, write the mask back, and then SetMatrix rebuilds the flat byte
 * Matrix and sends the changed cell to the device or to each group member. Edits take effect only
 * when the header's IOside is OUTPUT.
 */
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class Matrix_DATA
    {
        #region	--- INTERFACE ---

        /// <summary> Device model ID </summary>
        public int ModelID;
        /// <summary>
        /// Reassigned by each GetTMPdata; a unit with no input ports but matrix status set takes
        /// the output count instead.
        /// </summary>
        public int inputNum; // model input channel number
        private int outputNum; // model output channel number
        /// <summary>
        /// One mask per input; bit j set means that input routes to output j.
        /// </summary>
        private ulong[] mtxData;
        /// <summary>
        /// The getter reloads first, so entry i shows whether input i currently feeds this channel;
        /// for a non-output header it returns the previous array unchanged.
        /// </summary>
        public bool[] SendTO
        {
            get
            {
                GetTMPdata();
                return tmpSendTO;
            }
        }

        /// <summary>
        /// Acts only on an even channel index with at least two inputs. Mono routes inputs 0 and 1
        /// to this channel and the next one; stereo routes input 0 to this channel only and input 1
        /// to the next only. Example with chindex 2: mono sets bits 2 and 3 on both inputs; stereo
        /// leaves input 0 on bit 2 and input 1 on bit 3.
        /// </summary>
        public void SetMono(bool mono)
        {
            // The reload is needed so the inputNum check below sees the current port count.
            GetTMPdata();
            if (inputNum < 2)
            {
                return;
            }

            if (modData.chindex % 2 != 0)
            {
                return;
            }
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

        /// <summary>
        /// Sets this channel's bit in input Source's mask. Each call sends one matrix cell, so
        /// SetMono sends four.
        /// </summary>
        public void SetMTX(int Source, bool mtx)
        {
            GetTMPdata();
            if (modData.IOside == IOside.OUTPUT)
            {
                mtxData[Source] = TConvert.SetUBit(mtxData[Source], modData.chindex, mtx);
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                SetMatrix(Source, modData.chindex);
            }
        }

        /// <summary>
        /// Same as the two-argument overload but with an explicit output bit, which lets SetMono
        /// reach the neighbouring channel.
        /// </summary>
        public void SetMTX(int Source, int Dest, bool mtx)
        {
            GetTMPdata();
            if (modData.IOside == IOside.OUTPUT)
            {
                mtxData[Source] = TConvert.SetUBit(mtxData[Source], Dest, mtx);
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                else
                {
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
                // Inverts the current routing bit, for example 1 becomes 0, so repeated calls
                // toggle the route.
                bool mtx = !TConvert.GetUBit(mtxData[Source], modData.chindex);
                mtxData[Source] = TConvert.SetUBit(mtxData[Source], modData.chindex, mtx);
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].InputData[Source].SendTO = mtxData[Source];
                }
                SetMatrix(Source, modData.chindex);
            }

        }
        #endregion

        #region	--- PRIVATE ---

        /// <summary>
        /// Flattens every mask into Matrix at index k * outputNum + j; with 8 outputs, input 2 to
        /// output 5 lands at 21. The value of the requested cell is kept and only that cell is
        /// sent.
        /// </summary>
        private void SetMatrix(int mInput, int mOutput)
        {
            byte mtx = 0;
            for (int k = 0; k < inputNum; k++)
            {
                for (int j = 0; j < outputNum; j++)
                {
                    byte bEnabled = TConvert.GetUBit(mtxData[k], j) ? (byte)1 : (byte)0;
                    int Index = k * outputNum + j;
                    if (modData.GroupID > 0)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Matrix[Index] = bEnabled;
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].Matrix[Index] = bEnabled;
                    }
                    if (k == mInput && j == mOutput)
                        mtx = bEnabled;
                }
            }

            //-- 해당 기기에 MATRIX 정보 전송						
            if (modData.GroupID > 0)
            {
                for (int i = 0; i < ManageGroup.arrGroupDevice[modData.GroupID].MemberCount; i++)
                {
                    string IPaddr = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[modData.GroupID].MemberData[i].MACstring);
                    // Members whose MAC resolves to "" or "0" get no matrix message.
                    if (IPaddr != "" && IPaddr != "0")
                    {
                        ManageDSP.OUTPUT_MATRIX(IPaddr, mOutput, mInput, 0, mtx, modData);
                    }
                }
            }
            else
            {
                // A standalone device gets a single message at its own IP string.
                ManageDSP.OUTPUT_MATRIX(DSPdata.arrDevice[modData.DeviceID].devIPstring, mOutput, mInput, 0, mtx, modData);
            }

        }

        //-- Reload Tmp. Data.
        private void GetTMPdata()
        {
            inputNum = DSPdata.GetInputPort(modData);
            outputNum = DSPdata.GetOutputPort(modData);

            //-- Only Matrix
            if (inputNum == 0 && DSPdata.GetMatrixStatus(modData))
            {
                inputNum = outputNum;
            }

            if (modData.IOside == IOside.OUTPUT)
            {
                // Both arrays are recreated at the current input count on every reload, so earlier
                // copies are discarded.
                tmpSendTO = new bool[inputNum];
                mtxData = new ulong[inputNum];
                for (int i = 0; i < inputNum; i++)
                {
                    if (modData.GroupID > 0)
                    {
                        mtxData[i] = ManageGroup.arrGroupDevice[modData.DeviceID].InputData[i].SendTO;
                    }
                    else
                    {
                        mtxData[i] = DSPdata.arrDevice[modData.DeviceID].InputData[i].SendTO;
                    }
                    // Mirrors this channel's bit from each mask for the SendTO getter.
                    tmpSendTO[i] = TConvert.GetUBit(mtxData[i], modData.chindex);
                }

            }
        }
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// A 128-entry default until the first output-side reload replaces it.
        /// </summary>
        private bool[] tmpSendTO = new bool[128];
        #endregion

        /// <summary>
        /// Reads the port counts but no masks; the first public call loads them, and this inputNum
        /// skips the matrix-only adjustment.
        /// </summary>
        public Matrix_DATA(tag_module_header hdr)
        {
            modData = hdr;
            ModelID = DSPdata.GETmodelData(modData).ID;
            inputNum = DSPdata.GetInputPort(modData);
            outputNum = DSPdata.GetOutputPort(modData);
        }

    }
}
