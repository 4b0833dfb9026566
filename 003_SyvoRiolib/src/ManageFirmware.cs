/*
 * Keeps a local and an online firmware list and downloads online entries that are missing locally
 * or newer than the local copy. CheckOnlineFirmware compares the online version number with the
 * one stored in config, and also the lengths of the two lists. When either differs it refreshes
 * the online list, prunes it and matches each entry to a local one by ModelID and id. It then
 * downloads new or newer entries and records a per-entry state. The stored version moves forward
 * only when no entry ended in ERROR. GetLocalFirmwareByModel returns one model's local entries,
 * newest first.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace SyvoRio.lib {
    public static class ManageFirmware {

        /// <summary>
        /// Both lists start as empty arrays, so Length checks and Array.Find work before anything
        /// is loaded.
        /// </summary>
        public static tag_Firmware_List[] FWlocal = new tag_Firmware_List[] { };
        public static tag_Firmware_List[] FWonline = new tag_Firmware_List[] { };


        /// <summary>
        /// Backed by ConfigService, so the value lives in configuration; the stored int is narrowed
        /// to ushort on read.
        /// </summary>
        public static ushort LocalFirmwareVer
        {
            get => (ushort)ConfigService.GetInt(ConfigKey.FWVersion);
            set => ConfigService.SetValue(ConfigKey.FWVersion, value);
        }
       
        /// <summary>
        /// The last version number fetched online; it is 0 until CheckOnlineFirmware first awaits
        /// it.
        /// </summary>
        private static ushort OnlineFirmwareVer = 0;

        public enum FirmwareTYPE : byte { DEBUG, BETA, RELEASE }
        public enum FirmwareStatus : byte { NONE, DOWNLOADING, DOWNLOADED, UPDATING, UP_TO_DATE, UPDATE_AVAILABLE,NEW_AVAILABLE,ERROR,BLANK}
        public struct tag_Firmware_List
        {
            public Int32 id;
            public Int32 ModelID;
            public FirmwareTYPE FirmwareType;
            public double FirmwareVer;
            public Int32 FirmwareBuild;
            public Int32 FwSize;
            public byte FwStatus;
            public uint TotalPacket;
            public Int32 PacketNo;
            public Int32 DataSize;

            public FirmwareStatus UpdateState;

            /// <summary>
            /// Marshaled as a fixed 1023-byte inline array, and both constructors allocate exactly
            /// that size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1023)]
            public byte[] Spare;
            /// <summary>
            /// Zeroes every numeric field, sets the type to RELEASE and the state to NONE, and
            /// allocates a fresh Spare buffer.
            /// </summary>
            public tag_Firmware_List(byte n)
            {
                id = 0;
                ModelID = 0;
                FirmwareType = FirmwareTYPE.RELEASE;
                FirmwareVer = 0;
                FirmwareBuild = 0;
                FwSize = 0;
                FwStatus = 0;
                TotalPacket = 0;
                PacketNo = 0;
                DataSize = 0;
                UpdateState = FirmwareStatus.NONE;
                Spare = new byte[1023];
            }

            /// <summary>
            /// Gives the copy its own Spare buffer so the two structs share no bytes. source.Spare
            /// must be non-null and no longer than 1023 bytes, or Array.Copy throws.
            /// </summary>
            public tag_Firmware_List(tag_Firmware_List source)
            {
                id = source.id;
                ModelID = source.ModelID;
                FirmwareType = source.FirmwareType;
                FirmwareVer = source.FirmwareVer;
                FirmwareBuild = source.FirmwareBuild;
                FwSize = source.FwSize;
                FwStatus = source.FwStatus;
                TotalPacket = source.TotalPacket;
                PacketNo = source.PacketNo;
                DataSize = source.DataSize;
                UpdateState = source.UpdateState;
                Spare = new byte[1023];
                Array.Copy(source.Spare, this.Spare, source.Spare.Length);
            }
        }

        public static void GetLocalFirmware() { FirmwareRepo.GetInternalList(); }
        /// <summary>
        /// Declared async void, so callers cannot await it; the list states and the stored version
        /// change later as each await finishes.
        /// </summary>
        public static async void CheckOnlineFirmware()
        {
            OnlineFirmwareVer = await FirmwareRepo.REQ_FIRMWARE_VER();
                        
            // Runs only when the versions differ or the list lengths differ. For example, stored
            // 5, online 5 and both lists of length 3 does nothing.
            if (OnlineFirmwareVer != LocalFirmwareVer || FWlocal.Length != FWonline.Length)
            {
                await FirmwareRepo.GetOnlineList();
                FirmwareRepo.CleanObsolete(FWonline);               
                for (int i = 0; i < FWonline.Length; i++)
                {
                    var online = FWonline[i];
                    // Array.Find returns a default struct with id 0 when nothing matches, so the
                    // id check below treats id 0 as not found.
                    var local = Array.Find(FWlocal, f => f.ModelID == online.ModelID && f.id == online.id);
                    bool isUpdate = false;

                    if (local.id != 0)
                    {
                        // Newer means a higher version, or an equal version with a higher build.
                        // For example, online 1.2 build 7 against local 1.2 build 5 triggers an
                        // update.
                        if (online.FirmwareVer > local.FirmwareVer ||
                            (online.FirmwareVer == local.FirmwareVer && online.FirmwareBuild > local.FirmwareBuild))
                        {
                            isUpdate = true;
                        }
                    }
                    else
                    {
                        isUpdate = true;
                    }

                    if (isUpdate)
                    {
                        // State is written through the array index because online is a copy of the
                        // struct; assigning to it would leave FWonline unchanged.
                        FWonline[i].UpdateState = FirmwareStatus.DOWNLOADING;
                        // Download and update local list
                        if (await FirmwareRepo.DownloadAndSaveFirmware(online.id))
                        {
                            FWonline[i].UpdateState = FirmwareStatus.UP_TO_DATE;
                        }
                        else
                        {
                            FWonline[i].UpdateState = FirmwareStatus.ERROR;
                        }
                    }
                    else
                    {
                        FWonline[i].UpdateState = FirmwareStatus.UP_TO_DATE;
                    }
                }
                // The stored version is advanced only when no download ended in ERROR, so a
                // later check still sees a version change and retries the failed ones.
                if (!FWonline.Any(f => f.UpdateState == FirmwareStatus.ERROR))
                {
                    LocalFirmwareVer = OnlineFirmwareVer;
                    ConfigService.SetValue(ConfigKey.FWVersion, LocalFirmwareVer);
                }
            }
        }

        /// <summary>
        /// Returns a new list filtered by model and sorted by version and then build, both
        /// descending; an unknown modelId gives an empty list.
        /// </summary>
        public static List<tag_Firmware_List> GetLocalFirmwareByModel(int modelId)
        {
            return FWlocal
                .Where(f => f.ModelID == modelId)
                .OrderByDescending(f => f.FirmwareVer)
                .ThenByDescending(f => f.FirmwareBuild)
                .ToList();
        }
    }
}
