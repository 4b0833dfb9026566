using System;

namespace SyvoRio.lib
{
    /// <summary>
    /// One Modbus data register read: where it is, how large it is, and how each channel of the
    /// answer is decoded.
    /// </summary>
    public class PCoreResponseData : PowerCore
    {
        /// <summary>
        /// Recive Data Description
        /// </summary>
        #region - property -
        /// <summary>
        /// DataRegister id
        /// </summary>
        public int ID;
        /// <summary>
        /// Target Slave Address number
        /// </summary>
        public ushort SlaveAddress;
        /// <summary>
        /// Legacy Data Register Name
        /// </summary>
        public string RegisterName;
        /// <summary>
        /// Response DataRegister ADdress
        /// </summary>
        public ushort RegisterAddress;
        /// <summary>
        /// Device Register Size
        /// </summary>
        public ushort RegisterSize;
        /// <summary>
        /// request data number
        /// </summary>
        public ushort RequestNum;
        /// <summary>
        /// recive request total size
        /// </summary>
        public ushort BlockSize;
        /// <summary>
        /// Response Data counter
        /// </summary>
        public int ResDataCount;
        /// <summary>
        /// Response Data Size (RequestNum * RegisterSize)
        /// </summary>
        private int ResDataLen;
        /// <summary>
        /// Response Data for each chanel
        /// </summary>
        public tag_ModbusResponse[] ResponseData = new tag_ModbusResponse[0];
        #endregion

        #region - Regist DataRegister ID -

        /// <summary>
        /// DataRegister Inital Structure
        /// </summary>
        /// <param name="REGid">DataRegister ID</param>
        /// <param name="regAddr">Target DataRegister ID</param>
        /// <param name="RegName">Target DataRegister Legacy Name</param>
        /// <param name="requestSize">DataRegister resolution</param>
        /// <param name="requestNum">response data count</param>
        public PCoreResponseData(int REGid, ushort regAddr, string RegName, ushort requestSize, ushort requestNum)
        {
            // Chanel Data Responsse
            Array.Resize(ref ResponseData, 0);
            ID = REGid;
            // The slave address is fixed at 1, and every response detail copies it.
            SlaveAddress = 0x01;
            RegisterAddress = regAddr;
            RegisterName = RegName;
            RegisterSize = requestSize;
            RequestNum = requestNum;
            // This is the smallest payload ReciveData accepts. For example, requestNum 4 with size
            // 2 gives 8 bytes, and anything shorter is dropped.
            ResDataLen = requestNum * RegisterSize;
        }

        /// <summary>
        /// register response details
        /// *.ResDataCount has been Incremented
        /// </summary>
        /// <param name="blkSize">response minimum block size</param>
        /// <param name="blkName">response block name</param>
        /// <param name="vis">response Visualize enable switch</param>
        /// <param name="unit">response Data units</param>
        /// <param name="typ">unit representation</param>
        /// <param name="resolution">use resolution</param>
        public void AddResponseDetail(ushort blkSize, string blkName, byte vis, PowerCoreUnitType unit, PowerCoreDataType typ, PowerCoreReslution resolution)
        {
            // Grows by one slot per call. ResDataCount is the new slot's index before the
            // increment. BlockSize is overwritten each time, so the last call's size applies to
            // every channel.
            Array.Resize(ref ResponseData, ResDataCount + 1);
            ResponseData[ResDataCount] = new tag_ModbusResponse(SlaveAddress, RegisterAddress, blkName, vis, unit, typ, resolution);
            BlockSize = blkSize;
            ResDataCount++;
        }

        /// <summary>
        /// Get Data Cast
        /// </summary>
        /// <param name="data">minumum word size</param>
        /// <param name="size">word size</param>
        private double DataConvert(byte[] data, int size, PowerCoreDataType typ)
        {
            // Only 2-, 4- and 8-byte widths decode. Any other width or data type yields 0.
            if(typ == PowerCoreDataType.UNSIGNED)
            {
                if (size == 2) return BitConverter.ToUInt16(data, 0);
                if (size == 4) return BitConverter.ToUInt32(data, 0);
                if (size == 8) return BitConverter.ToUInt64(data, 0);
                return 0;
            }
            if(typ == PowerCoreDataType.SIGNED)
            {
                if (size == 2) return BitConverter.ToInt16(data, 0);
                if (size == 4) return BitConverter.ToInt32(data, 0);
                if (size == 8) return BitConverter.ToInt64(data, 0);
                return 0;
            }
            return 0;
        }

        #endregion
        /// <summary>
        /// DataRegister Response Reflect
        /// </summary>
        /// <param name="data">recive data buffer</param>
        /// <param name="dataLen">recive data Length</param>
        public void ReciveData(byte[] data, int dataLen)
        {
            byte[] tmpByte;
            double tmpDou;
            // A short buffer is dropped whole, and every channel keeps its previous Value.
            if (dataLen < ResDataLen) return;
            for (int n = 0; n < ResDataCount; n++)
            {
                tmpByte = new byte[BlockSize];
                // Channel n reads BlockSize bytes starting at n*BlockSize. For example, with
                // BlockSize 4, channel 2 starts at byte 8. The bytes pass through FlipArray before
                // decoding.
                tmpByte = TConvert.FlipArray(data, n * BlockSize, BlockSize);
                tmpDou = DataConvert(tmpByte, BlockSize, ResponseData[n].DataType);
                ResponseData[n].Value = TConvert.PCoreResolution(tmpDou, ResponseData[n].Reslution);
            }
        }
    }
}
