/*
 * Loads a firmware file into memory, checks it against the target device and prepares the packet
 * count before the device is switched into boot mode. initialData must run first: it records the
 * device, reads a tag_Firmware header from the file, copies the binary image into binData and sets
 * UpdateState. The header is either the whole file or its trailing block. StartUpdateFirmware then
 * asks ConnDSP to put that same DeviceID into boot mode. Device and model data come from the
 * shared DSPdata.arrDevice table, indexed by device ID.
 */
using System;
using System.Runtime.InteropServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class FirmwareUpdate
    {
        public int DeviceID = -1;
        private string dspIP = "";
        private byte[] binData = new byte[0];
        private string UpdateVersion = "";
        private UInt16 total_pkt_num;
        private UInt16 SendPKT;
        public kSTATE UpdateState = kSTATE.Standby;
        private int dataSize = 0, binSize = 0;

        public FirmwareUpdate()
        {
            DeviceID = -1;
            dspIP = "";
            binData = new byte[0];
            UpdateVersion = "";
            total_pkt_num = 0;
            SendPKT = 0;
        }

        /// <summary>
        /// Returns Ready only when the header's model matches the device and the declared binary
        /// size fits. A file shorter than the header gives File_Size_not_match. dspID must be a
        /// valid index into DSPdata.arrDevice.
        /// </summary>
        public kSTATE initialData(byte[] data, int dspID)
        {
            DeviceID = dspID;
            dspIP = DSPdata.arrDevice[DeviceID].devIPstring;
            dataSize = data.Length;
            int stutSize = Marshal.SizeOf(typeof(tag_Firmware));
            // In this case the file holds only the header struct, and the binary travels inside
            // header.data.
            if (dataSize == stutSize)
            {
                byte[] getbyte = enCodeFileByte(data);
                tag_Firmware header = new tag_Firmware();
                header = (tag_Firmware)TConvert.BytesToStuct(getbyte, 0, typeof(tag_Firmware));
                header.data = enCodeFileByte(header.data);
                // binSize must be non-negative and no larger than header.data. Otherwise the copy
                // into binData is skipped and the state below becomes File_Size_not_match.
                bool binFits = header.data != null && header.binSize >= 0 && header.binSize <= header.data.Length;
                
                if (binFits)
                {
                    Array.Resize(ref binData, header.binSize);
                    DataStruct.memcpy(header.data, 0, binData, 0, header.binSize);
                }
                UpdateVersion = kStruct.trimChartoString(header.ver);
                SendPKT = 0;
                binSize = header.binSize;
                // The model check comes first, so a wrong-model file reports Model_not_match even
                // when its size is also off.
                if (DSPdata.arrDevice[DeviceID].ModelData.ID != header.ModelType)
                {
                    UpdateState = kSTATE.Model_not_match;
                }
                else if (!binFits)
                {
                    UpdateState = kSTATE.File_Size_not_match;
                }
                else
                {
                    UpdateState = kSTATE.Ready;
                }
            }
            else if (dataSize > stutSize)
            {
                byte[] getbyte = enCodeFileByte(data);
                byte[] getHeder = new byte[stutSize];
                // The header is taken from the last stutSize bytes of the buffer returned by
                // enCodeFileByte. That slice is then passed through enCodeFileByte again on its
                // own.
                Array.Copy(getbyte, (dataSize - stutSize), getHeder, 0, stutSize);
                getHeder = enCodeFileByte(getHeder);
                tag_Firmware header = new tag_Firmware();
                header = (tag_Firmware)TConvert.BytesToStuct(getHeder, 0, typeof(tag_Firmware));
                // The binary must fill exactly the space between the first 22 bytes and the
                // trailing header. For example, with a 10,000-byte file and a 500-byte header,
                // 10000 - 500 - 22 = 9,478, which must equal header.binSize.
                int binLength = dataSize - stutSize - 22;
                if (binLength >= 0 && header.binSize == binLength)
                {
                    byte[] getBin = new byte[header.binSize];
                    Array.Copy(getbyte, 22, getBin, 0, header.binSize);
                    getBin = enCodeFileByte(getBin);
                    Array.Resize(ref binData, header.binSize);
                    DataStruct.memcpy(getBin, 0, binData, 0, header.binSize);
                }
                UpdateVersion = kStruct.trimChartoString(header.ver);
                SendPKT = 0;
                binSize = header.binSize;
                if (DSPdata.arrDevice[DeviceID].ModelData.ID != header.ModelType)
                {
                    UpdateState = kSTATE.Model_not_match;
                }
                else if (binLength < 0 || header.binSize != binLength)
                {
                    UpdateState = kSTATE.File_Size_not_match;
                }
                else
                {
                    UpdateState = kSTATE.Ready;
                }

            }
            else
            {
                UpdateState = kSTATE.File_Size_not_match;
            }
            if (UpdateState == kSTATE.Ready)
            {
                // Ceiling division into 256-byte packets. For example, 1,000 bytes gives (1000 +
                // 255) / 256 = 4 packets, the last one partly filled.
                total_pkt_num = (ushort)(((int)binData.Length + 256 - 1)/256);
            }
            return UpdateState;
        }

        public void StartUpdateFirmware()
        {
            ConnDSP.StartBootMode(DeviceID);
        }
    }
}
