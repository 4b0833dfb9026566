/*
 * Keeps a local firmware store in one binary file under the user's application data folder, and
 * fills ManageFirmware's local and online firmware lists. Server requests go through
 * ConnServer.sendServer on a background task, and replies are split by TConvert.ConvertWebByte
 * into tag_Firmware_List headers. The store is a flat run of entries, each made of an int32 header
 * length, the marshaled header, an int32 data length and the firmware bytes. CleanObsolete and
 * SaveOrUpdate rebuild the whole file into a .tmp sibling under a shared lock and then swap it in.
 * LoadAllHeaders and GetBinary scan entries from the start and skip data they do not need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;

namespace SyvoRio.lib
{
    public static class FirmwareRepo
    {
        /// <summary>
        /// Full store path; the temp file used for rebuilds is this path plus .tmp.
        /// </summary>
        private static string FWdbfile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"/"+kStruct.ConsData[24];
        /// <summary>
        /// Held by CleanObsolete and SaveOrUpdate so two rebuilds never write the temp file at
        /// once; LoadAllHeaders and GetBinary do not take it.
        /// </summary>
        private static readonly object _lock = new object();

        #region 펌웨어 최신버전 가져오기 (로컬, 온라인)
        public static void GetInternalList()
        {
            // Headers only; firmware bytes stay on disk until GetBinary is asked for them.
            ManageFirmware.FWlocal = LoadAllHeaders().ToArray();
        }

        public static async Task GetOnlineList()
        {
            byte[] dataPacket = await REQ_FIRMWARE_LIST();

            // A failed request yields an empty array, and a reply that decodes to no rows leaves
            // the previous FWonline in place rather than clearing it.
            if (dataPacket.Length != 0)
            {
                List<ManageFirmware.tag_Firmware_List> list = FirmwareListDecode(dataPacket);

                if (list.Count > 0)
                {
                    ManageFirmware.FWonline = list.ToArray();
                }
            }
        }
        #endregion

        #region local update
        public static void CleanObsolete(ManageFirmware.tag_Firmware_List[] onlineList)
        {
            lock (_lock)
            {
                var localHeaders = LoadAllHeaders();

                // Rewrites only when at least one local id is missing from the online list; e.g.
                // local ids 3, 5, 7 against online 5, 7, 9 drop id 3 and keep 5 and 7, while local
                // 5, 7 alone leave the file untouched.
                if (localHeaders.Any(lh => !onlineList.Any(ol => ol.id == lh.id)))
                {
                    string tempPath = FWdbfile + ".tmp";

                    using (var fs = new FileStream(tempPath, FileMode.Create))
                    using (var bw = new BinaryWriter(fs))
                    {
                        foreach (var header in localHeaders)
                        {
                            if (onlineList.Any(ol => ol.id == header.id))
                            {
                                // Each kept entry's bytes are read back from the current file by
                                // model and id; an entry whose bytes are not found is left out of
                                // the new file.
                                byte[] ddd = GetBinary(header.ModelID, header.id);
                                if (ddd != null)
                                    WriteEntry(bw, header, ddd);
                            }
                        }
                    }

                    // The old file is removed only after the temp file is complete and closed, and
                    // then the temp file takes its name.
                    File.Delete(FWdbfile);

                    File.Move(tempPath, FWdbfile);

                    // Refreshes FWlocal so it matches the rebuilt file.
                    GetInternalList();
                }
            }
        }

        // 저장 또는 갱신
        public static void SaveOrUpdate(ManageFirmware.tag_Firmware_List newHeader, byte[] newData)
        {
            lock (_lock)
            {
                // With no store yet, the new entry becomes the whole file and no temp rebuild is
                // needed.
                if (!File.Exists(FWdbfile))
                {
                    using (var fs = new FileStream(FWdbfile, FileMode.Create, FileAccess.Write))
                    using (var bw = new BinaryWriter(fs))
                    {
                        WriteEntry(bw, newHeader, newData);
                        return;
                    }
                }

                string tempPath = FWdbfile + ".tmp";
                // Headers are read before the temp file is opened; each copied entry's bytes are
                // then fetched one by one with GetBinary, which rescans the store from the start.
                var allHeaders = LoadAllHeaders();
                bool exists = false;

                using (var fs = new FileStream(tempPath, FileMode.Create))
                using (var bw = new BinaryWriter(fs))
                {
                    foreach (var h in allHeaders)
                    {
                        // Matching is by id alone, so a replaced entry keeps its position in the
                        // file.
                        if (h.id == newHeader.id)
                        {
                            // 해당 ID 데이터는 새 데이터로 기록
                            WriteEntry(bw, newHeader, newData);
                            exists = true;
                        }
                        else
                        {
                            // 그 외 데이터는 기존 데이터를 그대로 기록
                            byte[] ddd = GetBinary(h.ModelID, h.id);
                            if (ddd != null)
                                WriteEntry(bw, h, ddd);
                        }
                    }
                    // A new id is appended after all existing entries.
                    if (!exists) WriteEntry(bw, newHeader, newData);
                }

                File.Delete(FWdbfile);

                File.Move(tempPath, FWdbfile);
            }
        }

        public static List<ManageFirmware.tag_Firmware_List> LoadAllHeaders()
        {
            var list = new List<ManageFirmware.tag_Firmware_List>();
            // A missing store resets LocalFirmwareVer only when FWlocal is also empty, so a list
            // already held in memory keeps its version.
            if (!File.Exists(FWdbfile))
            {
                if (ManageFirmware.FWlocal.Length == 0)
                {
                    ManageFirmware.LocalFirmwareVer = 0;
                }
                return list;
            }

            using (var fs = new FileStream(FWdbfile, FileMode.Open, FileAccess.Read))
            using (var br = new BinaryReader(fs))
            {
                // Each pass consumes one entry; e.g. a header marshaled to 40 bytes with 1000 data
                // bytes advances the position by 4 + 40 + 4 + 1000 = 1048.
                while (fs.Position < fs.Length)
                {
                    int hLen = br.ReadInt32();
                    var header = RawDeserialize<ManageFirmware.tag_Firmware_List>(br.ReadBytes(hLen));
                    list.Add(header);
                    int dLen = br.ReadInt32();
                    fs.Seek(dLen, SeekOrigin.Current); // 바이너리는 읽지 않고 건너뜀
                }
            }
            // An existing but empty store also resets LocalFirmwareVer.
            if (list.Count == 0)
            {
                ManageFirmware.LocalFirmwareVer = 0;
            }
            return list;
        }

        /// <summary>
        /// Returns the bytes of the first entry matching both model and id, or null when the store
        /// is missing or has no match.
        /// </summary>
        public static byte[] GetBinary(int modelId, int fwID)
        {
            if (!File.Exists(FWdbfile)) return null;

            using (var fs = new FileStream(FWdbfile, FileMode.Open, FileAccess.Read))
            using (var br = new BinaryReader(fs))
            {
                while (fs.Position < fs.Length)
                {
                    int hLen = br.ReadInt32();
                    var header = RawDeserialize<ManageFirmware.tag_Firmware_List>(br.ReadBytes(hLen));
                    int dLen = br.ReadInt32();

                    if (header.ModelID == modelId && header.id == fwID)
                    {
                        return br.ReadBytes(dLen); // 해당 위치에서만 바이너리 실제 로드
                    }
                    else
                    {
                        fs.Seek(dLen, SeekOrigin.Current); // 다음 항목으로 이동
                    }
                }
            }
            return null;
        }
        #endregion

        #region Server Req
        public static async Task<bool> DownloadAndSaveFirmware(int fwId)
        {
            // 온라인 목록에서 fwId에 맞는 헤더 정보 검색
            var onlineInfo = Array.Find(ManageFirmware.FWonline, x => x.id == fwId);
            // Array.Find gives the default header when no id matches, and an id of zero is taken
            // as not found.
            if (onlineInfo.id == 0) return false;

            // Any exception during the request or the save ends in false, as does a null or empty
            // reply.
            try
            {
                // 서버로 바이너리 요청
                byte[] data = await REQ_FIRMWARE_BINARY(fwId);

                if (data != null && data.Length > 0)
                {
                    // 로컬 저장
                    SaveOrUpdate(onlineInfo, data);
                    data = null;

                    // 갱신된 로컬 데이터 다시 로드 (상태 반영)
                    ManageFirmware.GetLocalFirmware();
                    return true;
                }
            }
            catch (Exception ex) { }

            return false;
        }

        /// <summary>
        /// Posts the binary request key and the firmware id; sendServer runs on a thread-pool task,
        /// and any exception leaves the result as an empty array.
        /// </summary>
        private async static Task<byte[]> REQ_FIRMWARE_BINARY(int id)
        {
            NameValueCollection post_data = new NameValueCollection();
            post_data["AWS"] = "asearsg";  // Firmware_Binary_REQ
            post_data["FWid"] = id.ToString();

            byte[] OCFres = new byte[0];
            await Task.Run(() => {
                try
                {
                    OCFres = ConnServer.sendServer(post_data);
                }
                catch (Exception ex)
                { }
            });

            return OCFres;
        }

        public async static Task<ushort> REQ_FIRMWARE_VER()
        {
            NameValueCollection post_data = new NameValueCollection();
            post_data["AWS"] = "asdfa";  // Firmware_Gets_Version

            byte[] res = new byte[0];
            // Tells a server reply apart from a failed call, because both leave res as an array; a
            // failed call returns 0 without decoding.
            bool isServRes = false;
            await Task.Run(() => {
                try
                {
                    res = ConnServer.sendServer(post_data);
                    isServRes = true;
                }
                catch (Exception ex)
                { }
            });

            if (isServRes)
            {
                return FirmwareVerDecode(res);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Replies shorter than 3 bytes, or splitting into fewer than two parts, decode to version
        /// 0; otherwise the second part is parsed as the version number.
        /// </summary>
        private static ushort FirmwareVerDecode(byte[] data)
        {
            if (data.Length < 3) { return 0; }

            string[] tmp_d = TConvert.ConvertWebByte(data, "asdfa");
            if (tmp_d.Length < 2) { return 0; }

            return ushort.Parse(tmp_d[1]);
        }

        #region 펌웨어 리스트 요청
        /// <summary>
        /// Same request pattern as REQ_FIRMWARE_BINARY, with the list key and no id.
        /// </summary>
        private async static Task<byte[]> REQ_FIRMWARE_LIST()
        {
            NameValueCollection post_data = new NameValueCollection();
            post_data["AWS"] = "agpoas";  // Firmware_Get_List

            byte[] OCFres = new byte[0];
            await Task.Run(() => {
                try
                {
                    OCFres = ConnServer.sendServer(post_data);
                }
                catch (Exception ex)
                { }
            });

            return OCFres;
        }

        private static List<ManageFirmware.tag_Firmware_List> FirmwareListDecode(byte[] data)
        {
            List<ManageFirmware.tag_Firmware_List> fmListData = new List<ManageFirmware.tag_Firmware_List>();

            if (data.Length < 5) { return fmListData; }

            string[] replyData = TConvert.ConvertWebByte(data, "agpoas");
            if (replyData.Length < 2) { return fmListData; }
            ushort total = ushort.Parse(replyData[1]);

            // 0, 1은 약속된 값, 목록은 2부터 시작
            for (int cnt = 2; cnt<replyData.Length; cnt++)
            {
                // Elements of 3 characters or fewer are skipped, and each remaining row is split
                // again by the single-argument ConvertWebByte.
                if (replyData[cnt].Length > 3)
                {
                    string[] lineData = TConvert.ConvertWebByte(replyData[cnt]);
                    // Rows need at least 9 fields, mapped in order to id, model, type, version,
                    // build, size, status, total packets and packet number; extra fields are
                    // ignored, and an empty field 7 gives TotalPacket 0.
                    if (lineData.Length > 8)
                    {
                        int tt = int.Parse(lineData[5]);
                        fmListData.Add(new ManageFirmware.tag_Firmware_List
                        {
                            id = int.Parse(lineData[0]),
                            ModelID = int.Parse(lineData[1]),
                            FirmwareType = (ManageFirmware.FirmwareTYPE)byte.Parse(lineData[2]),
                            FirmwareVer = double.Parse(lineData[3]),
                            FirmwareBuild = int.Parse(lineData[4]),
                            DataSize = tt,
                            FwStatus = byte.Parse(lineData[6]),
                            TotalPacket = (lineData[7] != "") ? uint.Parse(lineData[7]) : 0,
                            PacketNo = int.Parse(lineData[8]),
                        });
                    }
                }
            }

            return fmListData;
        }
        #endregion

        /// <summary>
        /// Writes one entry in the store layout; the length prefixes let LoadAllHeaders and
        /// GetBinary step over entries without parsing them.
        /// </summary>
        private static void WriteEntry(BinaryWriter writer, ManageFirmware.tag_Firmware_List h, byte[] d)
        {
            byte[] headerBytes = RawSerialize(h);
            writer.Write(headerBytes.Length);
            writer.Write(headerBytes);
            writer.Write(d.Length);
            writer.Write(d);
        }

        // 구조체와 바이트 배열 간 변환
        private static byte[] RawSerialize(object item)
        {
            // The header size comes from the struct's marshaling layout, so the stored header
            // length changes whenever that layout does.
            int size = Marshal.SizeOf(item);
            byte[] rawData = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(item, ptr, true);
            Marshal.Copy(ptr, rawData, 0, size);
            Marshal.FreeHGlobal(ptr);
            return rawData;
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory, marshals them back into a T and frees the buffer
        /// before returning.
        /// </summary>
        private static T RawDeserialize<T>(byte[] data)
        {
            IntPtr ptr = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, ptr, data.Length);
            T obj = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);
            return obj;
        }
        #endregion
    }
}
