/*
 * Keeps local firmware images in step with a firmware list fetched from a web server.
 * REQ_LIS_FIRMWARE posts a request, decodes the reply into FirmwareLISTonline and compares it with
 * FirmwareLISTinternal, marking each entry DOWNLOADED or WAIT_FOR_DOWNLOAD. It then rebuilds
 * FirmwareDATA from the stored firmware file. If anything is waiting, it starts a chain:
 * DownloadFWfromServer requests one waiting image, and SaveFWData verifies and stores it, then
 * calls DownloadFWfromServer again. When nothing is left waiting, kStruct.FirmwareRDY is set and
 * ConnServer.CheckRDY is called. All state lives in static arrays shared by these methods.
 */
using System;
using System.Runtime.InteropServices;
using FirmwareTYPE = SyvoRio.lib.FirmwareManage.FirmwareTYPE;
using FirmwareStatus = SyvoRio.lib.FirmwareManage.FirmwareStatus;
using tag_Firmware_Store = SyvoRio.lib.FirmwareManage.tag_Firmware_Store;
using tag_Firmware_List = SyvoRio.lib.FirmwareManage.tag_Firmware_List;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Net;
using System.IO;

namespace SyvoRio.lib
{
    public class FirmwareManage

    {
        /// <summary>
        /// Base folder for the stored firmware file read by GetFirmwareFile; it is joined with
        /// kStruct.clientDBssu.
        /// </summary>
        static string appPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Metadata plus payload for each entry. After FirmwareArrange, index i here lines up with
        /// index i of FirmwareLISTinternal, and CopyInternalListTOfwData and SaveFWData rely on
        /// that alignment.
        /// </summary>
        public static tag_Firmware_Store[] FirmwareDATA = new tag_Firmware_Store[0];
        /// <summary>
        /// Local view of the firmware list; CheckNewFirmware writes each entry's UpdateState, and
        /// GetFirmwareList filters it.
        /// </summary>
        public static tag_Firmware_List[] FirmwareLISTinternal = new tag_Firmware_List[0];
        /// <summary>
        /// Replaced on each successful decode of the server's list reply; holds metadata only.
        /// </summary>
        public static tag_Firmware_List[] FirmwareLISTonline = new tag_Firmware_List[0];

        const int FirmwareDataSize = 20480000; // 20Mbyte


        /// <summary>
        /// DownloadFWfromServer stops the download chain once DownloadCount is above 5.
        /// </summary>
        static int DownloadID = 0;
        static int DownloadCount = 0;


        public enum FirmwareTYPE : byte
        {

            DEBUG = 0,
            BETA = 1,
            RELEASE = 2,
        }

        /// <summary>
        /// Within this class only NONE, WAIT_FOR_DOWNLOAD, DOWNLOADED and ERROR are ever assigned.
        /// </summary>
        public enum FirmwareStatus : byte
        {
            NONE = 0,
            DOWNLOADING = 1,
            DOWNLOADED = 2,
            UPDATING = 3,
            UPDATED = 4,
            ERROR = 5,
            WAIT_FOR_DOWNLOAD = 6,
            BLANK = 7,

        }


        /// <summary>
        /// Only the byte constructor allocates Spare and data, so a default-constructed store has
        /// null arrays and cannot be used with Array.Copy here.
        /// </summary>
        public struct tag_Firmware_Store
        {
            public int id;
            public int ModelID;
            public FirmwareTYPE FirmwareType;
            public double FirmwareVer;
            public int FirmwareBuild;
            public int FwSize; //size of firmware
            public byte FwStatus;
            public uint TotalPacket;
            public int PacketNo;
            public int DataSize;
            public FirmwareStatus UpdateState;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1023)]
            public byte[] Spare;
            /// <summary>
            /// Every constructed store allocates this full buffer whatever DataSize is; for
            /// example, three entries in FirmwareDATA hold about 61 MB of payload buffers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FirmwareDataSize)]
            public byte[] data;


            /// <summary>
            /// The argument n is not read; it only selects this constructor. An id of -1 marks a
            /// store that was never filled, which is what GetFirmwareData returns when nothing
            /// matches.
            /// </summary>
            public tag_Firmware_Store(byte n)
            {
                id = -1;
                ModelID = 0;
                FirmwareType = FirmwareTYPE.RELEASE;
                FirmwareVer = 0.0;
                FirmwareBuild = 0;
                FwSize = 0;
                FwStatus = 0;
                TotalPacket = 0;
                PacketNo = 0;
                DataSize = 0;
                UpdateState = FirmwareStatus.NONE;
                Spare = new byte[1023];
                data = new byte[FirmwareDataSize];
            }

        }


        /// <summary>
        /// Same metadata layout as tag_Firmware_Store without the payload, so lists can be copied
        /// and filtered cheaply.
        /// </summary>
        public struct tag_Firmware_List
        {
            public int id;
            public int ModelID;
            public FirmwareTYPE FirmwareType;
            public double FirmwareVer;
            public int FirmwareBuild;
            public int FwSize; //size of firmware
            public byte FwStatus;
            public uint TotalPacket;
            public int PacketNo;
            public int DataSize;
            public FirmwareStatus UpdateState;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1023)]
            public byte[] Spare;

            public tag_Firmware_List(byte n)
            {

                id = 0;
                ModelID = 0;
                FirmwareType = FirmwareTYPE.RELEASE;
                FirmwareVer = 0.0;
                FirmwareBuild = 0;
                FwSize = 0; //size of firmware
                FwStatus = 0;
                TotalPacket = 0;
                PacketNo = 0;
                DataSize = 0;
                UpdateState = FirmwareStatus.NONE;
                Spare = new byte[1023];

            }

            /// <summary>
            /// Copies all fields and gives the copy its own Spare array; source.Spare must be
            /// non-null, so source must have been built by a constructor, not by default.
            /// </summary>
            public tag_Firmware_List(tag_Firmware_List source)
            {
                id = source.id;
                ModelID = source.ModelID;
                FirmwareType = source.FirmwareType;
                FirmwareVer = source.FirmwareVer;
                FirmwareBuild = source.FirmwareBuild;
                FwSize = source.FwSize; //size of firmware
                FwStatus = source.FwStatus;
                TotalPacket = source.TotalPacket;
                PacketNo = source.PacketNo;
                DataSize = source.DataSize;
                UpdateState = source.UpdateState;
                Spare = new byte[1023];
                Array.Copy(source.Spare, Spare, source.Spare.Length);

            }

        }


        //-------------------------------------------------


        public static async void REQ_LIS_FIRMWARE()
        {


            // Runs synchronously up to the await, then returns to the caller; because the method
            // is async void, callers cannot wait for it or see its exceptions, and results arrive
            // only through the static arrays and kStruct flags.
            WebClient client = new WebClient();
            // Adds a fixed user-agent header only when the software type is the mobile one.
            if (kStruct.SWtype == kStruct.SoftwareType.DSMobile_Androaid)
            {
                client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            }

            // Form fields identify the client machine, user and software version; the AWS value
            // selects the list request, and REQ_FIRMWARE_DATA sends a different value to the same
            // endpoint.
            NameValueCollection post_data = new NameValueCollection();

            post_data["AWS"] = "agpoas";
            post_data["data"] = ConnPC.MyPCdata.Name;
            post_data["pcMAC"] = ConnPC.MyPCdata.MACstring;
            post_data["username"] = System.Environment.UserName;
            post_data["MachineName"] = System.Environment.MachineName;
            post_data["OSVersion"] = System.Environment.OSVersion.ToString() + kStruct.CoreVersion;
            post_data["UserDomainName"] = System.Environment.UserDomainName;
            post_data["Software"] = kStruct.SWtype.ToString();
            post_data["SWver"] = kStruct.CoreVersion;
            post_data["ClientID"] = kStruct.CPUID_string;
            post_data["SecClientID"] = kStruct.GPUID_string;




            // Stays empty when the upload throws, so FirmwareListDecode returns at its length
            // check and the comparison below runs against the previous online list.
            byte[] OCFres = new byte[0];


            await Task.Run(() =>
            {



                try
                {
                    OCFres = client.UploadValues("https://" + kStruct.servIP + kStruct.servPath + "senddb.php", post_data);
                }
                catch (Exception e)
                {
                    kStruct.erCode = 4;
                    kStruct.erData = e.ToString();
                }

                client.Dispose();


                try
                {

                    // When kStruct.servTimeOut is set, the reply is not decoded and the earlier
                    // FirmwareLISTonline is kept.
                    if (kStruct.servTimeOut == false)
                    {
                        FirmwareListDecode(OCFres);
                    }


                    // Returns true when nothing needs downloading; it must run before
                    // GetInternalFirmwareData, because FirmwareArrange copies the UpdateState
                    // values written here into FirmwareDATA, and DownloadFWfromServer scans
                    // FirmwareDATA.
                    bool NewFirmwareCode = CheckNewFirmware();

                    GetInternalFirmwareData();


                    // A false result means at least one entry is WAIT_FOR_DOWNLOAD, so the
                    // download chain starts; otherwise readiness is signalled at once.
                    if (NewFirmwareCode == false)
                    {
                        DownloadFWfromServer();
                    }
                    else
                    {
                        kStruct.FirmwareRDY = true;
                        ConnServer.CheckRDY();
                    }



                }
                catch (Exception e)
                {
                    kStruct.erCode = 4;
                    kStruct.erData = e.ToString();
                }


                return;



            });





        }

        /// <summary>
        /// Fills FirmwareLISTonline from the raw reply. Field 1 of the split reply is the record
        /// count, and each later field of more than 3 characters is one record of at least nine
        /// subfields.
        /// </summary>
        static void FirmwareListDecode(byte[] data)
        {
            // Replies under 5 bytes, including the empty array left by a failed upload, leave the
            // online list unchanged.
            if (data.Length < 5) return;

            string[] OCF = TConvert.ConvertWebByte(data, "agpoas");


            if (OCF.Length < 2) return;
            // The count must parse as a ushort, so it lies between 0 and 65535; a non-numeric
            // value throws, and the caller's catch records erCode 4.
            int n = ushort.Parse(OCF[1]);


            
            // Example: a reply splitting into {x, "2", rec1, rec2} sizes the list to 2. If fewer
            // valid records follow, the remaining slots stay default-valued with id 0 and a null
            // Spare.
            Array.Resize(ref FirmwareLISTonline, n);



            int ss = 0;
            for (int i = 2; i < OCF.Length; i++)
            {
                // Fields of 3 characters or fewer are skipped and do not advance ss.
                if (OCF[i].Length > 3)
                {
                    string[] logdata = TConvert.ConvertWebByte(OCF[i]);




                    // Records need more than 5 subfields to pass, but indexes 6 to 8 are read
                    // below, so a record with 6 to 8 subfields throws an index exception.
                    if (logdata.Length > 5)
                    {

                        FirmwareLISTonline[ss] = new tag_Firmware_List((byte)0);
                        FirmwareLISTonline[ss].id = int.Parse(logdata[0]); //id
                        FirmwareLISTonline[ss].ModelID = int.Parse(logdata[1]); //ModelID
                        FirmwareLISTonline[ss].FirmwareType = (FirmwareTYPE)byte.Parse(logdata[2]);
                        FirmwareLISTonline[ss].FirmwareVer = double.Parse(logdata[3]);
                        FirmwareLISTonline[ss].FirmwareBuild = int.Parse(logdata[4]);
                        FirmwareLISTonline[ss].DataSize = int.Parse(logdata[5]);
                        FirmwareLISTonline[ss].FwStatus = byte.Parse(logdata[6]);
                        // TotalPacket carries the value that SaveFWData compares with
                        // TConvert.CheckSumCalc of the downloaded bytes; an empty subfield becomes
                        // 0.
                        if (logdata[7] != "")
                            FirmwareLISTonline[ss].TotalPacket = uint.Parse(logdata[7]);
                        else
                            FirmwareLISTonline[ss].TotalPacket = 0;
                        FirmwareLISTonline[ss].PacketNo = int.Parse(logdata[8]);
                        ss++;

                    }

                }
            }





        }


        /// <summary>
        /// Matches online and internal entries by id and sets each internal UpdateState. The return
        /// value is true only when no entry was marked WAIT_FOR_DOWNLOAD.
        /// </summary>
        static bool CheckNewFirmware()
        {
            int OnCount = FirmwareLISTonline.Length;
            int InCount = FirmwareLISTinternal.Length;
            bool NewFirmWareCode = true;

            if (OnCount > InCount) //할당된 펌웨어 수가 추가된 경우 
            {
                for (int i = 0; i < OnCount; i++)
                {
                    bool CheckNull = false;
                    for (int k = 0; k < InCount; k++)
                    {
                        if (FirmwareLISTonline[i].id == FirmwareLISTinternal[k].id)
                        {


                            if (FirmwareLISTonline[i].FirmwareBuild != FirmwareLISTinternal[k].FirmwareBuild)
                            {

                                FirmwareLISTinternal[k].UpdateState = FirmwareStatus.WAIT_FOR_DOWNLOAD;
                                NewFirmWareCode = false;

                            }
                            else
                                FirmwareLISTinternal[k].UpdateState = FirmwareStatus.DOWNLOADED;

                            CheckNull = true;
                            break;
                        }
                    }
                    // An online id with no internal match is appended. Example: internal ids {1,2}
                    // and online ids {1,2,3} with equal builds leave 1 and 2 DOWNLOADED, append 3
                    // as WAIT_FOR_DOWNLOAD and return false.
                    if (CheckNull == false)
                    {
                        Array.Resize(ref FirmwareLISTinternal, InCount + 1);
                        FirmwareLISTinternal[InCount] = new tag_Firmware_List(FirmwareLISTonline[i]);
                        FirmwareLISTinternal[InCount].UpdateState = FirmwareStatus.WAIT_FOR_DOWNLOAD;
                        NewFirmWareCode = false;
                        InCount++;

                    }

                }

            }

            else if (OnCount == InCount) //할당한 펌웨어 수가 같으면 비교
            {

                // With equal counts, a build mismatch only marks that entry. An online id missing
                // from the internal list means the sets differ, so the whole internal list is
                // replaced by online copies.
                for (int i = 0; i < OnCount; i++)
                {
                    bool CheckNull = false;
                    for (int k = 0; k < InCount; k++)
                    {

                        if (FirmwareLISTonline[i].id == FirmwareLISTinternal[k].id)
                        {
                            CheckNull = true;
                            if (FirmwareLISTonline[i].FirmwareBuild != FirmwareLISTinternal[k].FirmwareBuild)
                            {
                                FirmwareLISTinternal[k].UpdateState = FirmwareStatus.WAIT_FOR_DOWNLOAD;
                                NewFirmWareCode = false;
                                break;
                            }
                            else FirmwareLISTinternal[k].UpdateState = FirmwareStatus.DOWNLOADED;

                            break;
                        }
                    }
                    // Every replaced entry is marked WAIT_FOR_DOWNLOAD and the method returns at
                    // once, skipping any online entries not yet compared.
                    if (CheckNull == false)
                    {
                        for (int j = 0; j < OnCount; j++)
                        {
                            FirmwareLISTinternal[j] = new tag_Firmware_List(FirmwareLISTonline[j]);
                            FirmwareLISTinternal[j].UpdateState = FirmwareStatus.WAIT_FOR_DOWNLOAD;
                        }
                        return false;
                    }
                }

            }
            else if (OnCount < InCount) //할당한 펌웨어 수가 감소된 경우..
            {
                // With fewer online entries, the internal list is cut to the online count and
                // fully overwritten in online order, so every entry is downloaded again.
                Array.Resize(ref FirmwareLISTinternal, OnCount);

                for (int i = 0; i < OnCount; i++)
                {
                    FirmwareLISTinternal[i] = new tag_Firmware_List(FirmwareLISTonline[i]);
                    FirmwareLISTinternal[i].UpdateState = FirmwareStatus.WAIT_FOR_DOWNLOAD;
                }

                NewFirmWareCode = false;

            }
            return NewFirmWareCode;

        }

        /// <summary>
        /// Loads stored payloads into FirmwareDATA. Any exception, such as a missing or unreadable
        /// file, is swallowed and leaves FirmwareDATA as it was.
        /// </summary>
        static void GetInternalFirmwareData()
        {

            try
            {
                // The file bytes pass through kStruct.enCodeFileByte with 7 and then
                // DeStackFirmware with -1; GetFirmwareData passes a model id in that second
                // position.
                FirmwareArrange(TConvert.DeStackFirmware(kStruct.enCodeFileByte(GetFirmwareFile(), 7), -1));
            }
            catch (Exception e)
            {
            }

        }


        /// <summary>
        /// Rebuilds FirmwareDATA so each slot mirrors FirmwareLISTinternal by index. Each slot
        /// starts from a fresh, zeroed store, so earlier payloads are dropped unless the stored
        /// file supplies them again.
        /// </summary>
        static void FirmwareArrange(tag_Firmware_Store[] source)
        {
            int Source = 0;
            if (source != null)
                Source = source.Length;

            int InCount = FirmwareLISTinternal.Length;

            if (FirmwareDATA.Length != InCount)
            {
                Array.Resize(ref FirmwareDATA, InCount);
            }
            for (int i = 0; i < InCount; i++)
            {
                // The slot must be constructed first, because CopyInternalListTOfwData copies into
                // its Spare array.
                FirmwareDATA[i] = new tag_Firmware_Store(0);
                CopyInternalListTOfwData(i);



                for (int k = 0; k < Source; k++)
                {
                    // A stored entry matches only when both id and ModelID are equal; with no
                    // match the payload stays all zero.
                    if (FirmwareDATA[i].id == source[k].id && FirmwareDATA[i].ModelID == source[k].ModelID)
                    {
                        // Copies the stored entry's own DataSize bytes, not the DataSize from the
                        // internal list.
                        Array.Copy(source[k].data, FirmwareDATA[i].data, source[k].DataSize);
                        break;
                    }
                }


            }


        }

        /// <summary>
        /// Copies every metadata field, UpdateState included, from the internal entry at index i
        /// into the FirmwareDATA slot at the same index. It leaves data untouched, and both arrays
        /// must be at least i + 1 long.
        /// </summary>
        static void CopyInternalListTOfwData(int i)
        {
            FirmwareDATA[i].id = FirmwareLISTinternal[i].id;
            FirmwareDATA[i].ModelID = FirmwareLISTinternal[i].ModelID;
            FirmwareDATA[i].FirmwareType = FirmwareLISTinternal[i].FirmwareType;
            FirmwareDATA[i].FirmwareVer = FirmwareLISTinternal[i].FirmwareVer;
            FirmwareDATA[i].FirmwareBuild = FirmwareLISTinternal[i].FirmwareBuild;
            FirmwareDATA[i].FwSize = FirmwareLISTinternal[i].FwSize;
            FirmwareDATA[i].FwStatus = FirmwareLISTinternal[i].FwStatus;
            FirmwareDATA[i].TotalPacket = FirmwareLISTinternal[i].TotalPacket;
            FirmwareDATA[i].PacketNo = FirmwareLISTinternal[i].PacketNo;
            FirmwareDATA[i].DataSize = FirmwareLISTinternal[i].DataSize;
            FirmwareDATA[i].UpdateState = FirmwareLISTinternal[i].UpdateState;
            Array.Copy(FirmwareLISTinternal[i].Spare, FirmwareDATA[i].Spare, FirmwareLISTinternal[i].Spare.Length);

        }




        /// <summary>
        /// Each call requests at most one image: the first FirmwareDATA slot still marked
        /// WAIT_FOR_DOWNLOAD. SaveFWData moves that slot to DOWNLOADED or ERROR and calls back
        /// here, so each pass moves on to the next waiting slot.
        /// </summary>
        static void DownloadFWfromServer()
        {
            if (DownloadCount > 5) return;
            bool Notdownload = true;
            for (int i = 0; i < FirmwareDATA.Length; i++)
            {
                if (FirmwareDATA[i].UpdateState == FirmwareStatus.WAIT_FOR_DOWNLOAD)
                {
                    REQ_FIRMWARE_DATA(FirmwareDATA[i].id);
                    Notdownload = false;
                    break;
                }
            }
            // Reached when no slot is waiting, whether every image verified or some ended in
            // ERROR.
            if (Notdownload)
            {
                kStruct.FirmwareRDY = true;
                ConnServer.CheckRDY();

            }

        }

        /// <summary>
        /// Async void like REQ_LIS_FIRMWARE. If the upload throws, SaveFWData is not called, so the
        /// chain stops with erCode 4 and FirmwareRDY stays unset by this path.
        /// </summary>
        static async void REQ_FIRMWARE_DATA(int FWid)
        {
            WebClient client = new WebClient();

            if (kStruct.SWtype == kStruct.SoftwareType.DSMobile_Androaid)
            {
                client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            }

            NameValueCollection post_data = new NameValueCollection();

            post_data["AWS"] = "asearsg";
            post_data["data"] = ConnPC.MyPCdata.Name;
            post_data["pcMAC"] = ConnPC.MyPCdata.MACstring;
            post_data["username"] = System.Environment.UserName;
            post_data["MachineName"] = System.Environment.MachineName;
            post_data["OSVersion"] = System.Environment.OSVersion.ToString() + kStruct.CoreVersion;
            post_data["UserDomainName"] = System.Environment.UserDomainName;
            post_data["Software"] = kStruct.SWtype.ToString();
            post_data["SWver"] = kStruct.CoreVersion;
            post_data["ClientID"] = kStruct.CPUID_string;
            post_data["SecClientID"] = kStruct.GPUID_string;
            // FWid tells the server which image to send; the reply body is the raw firmware bytes.
            post_data["FWid"] = FWid.ToString();



            await Task.Run(() =>
            {



                try
                {
                    SaveFWData(client.UploadValues("https://" + kStruct.servIP + kStruct.servPath + "senddb.php", post_data), FWid);
                }
                catch (Exception e)
                {
                    kStruct.erCode = 4;
                    kStruct.erData = e.ToString();
                }

                return;



            });



        }
        /// <summary>
        /// Checks a downloaded image against its online entry before storing it, then continues the
        /// chain.
        /// </summary>
        static void SaveFWData(byte[] data, int FWid)
        {
            int size = data.Length;
            bool CheckNull = false;
            int Fin = -1;

            // Fin stays -1 when FWid is not in the online list.
            for (int k = 0; k < FirmwareLISTonline.Length; k++)
            {
                if (FirmwareLISTonline[k].id == FWid)
                {
                    Fin = k;
                    break;
                }

            }




            for (int i = 0; i < FirmwareDATA.Length; i++)
            {
                if (FirmwareDATA[i].id == FWid && FirmwareLISTonline[Fin].id == FWid)
                {

                    CheckNull = true;

                    // A length mismatch marks the slot ERROR. Example: online DataSize 1000 and a
                    // 998-byte reply means no copy is made and no checksum is taken.
                    if (FirmwareLISTonline[Fin].DataSize != size)
                    {
                        FirmwareDATA[i].UpdateState = FirmwareStatus.ERROR;
                        break;
                    }

                    // The whole reply must checksum to the online entry's TotalPacket; only then
                    // is the payload stored.
                    if ((long)FirmwareLISTonline[Fin].TotalPacket == TConvert.CheckSumCalc(data))
                    {
                        Array.Copy(data, FirmwareDATA[i].data, size);
                        FirmwareDATA[i].UpdateState = FirmwareStatus.DOWNLOADED;
                        // Replaces the internal entry at the same index as the FirmwareDATA slot
                        // with the online metadata, so the new build number counts as current.
                        FirmwareLISTinternal[i] = FirmwareLISTonline[Fin];
                        FirmwareLISTinternal[i].UpdateState = FirmwareStatus.DOWNLOADED;
                        // Runs after the payload copy, which it leaves in place, and brings the
                        // slot's metadata up to the online values.
                        CopyInternalListTOfwData(i);

                        break;
                    }
                    else
                    {
                        FirmwareDATA[i].UpdateState = FirmwareStatus.ERROR;
                        break;
                    }


                }


            }


            // Called whatever the outcome, so a failed image does not block the images after it.
            DownloadFWfromServer();

        }


        //---------------------------------------------------------------------------------


        public static tag_Firmware_Store GetFirmwareData(int ModelID, int FwID)
        {
            // Reads and decodes the stored file on every call and returns the first entry whose id
            // equals FwID. When none matches, the blank store with id -1 is returned, so callers
            // can test id to detect a miss.
            tag_Firmware_Store FWdata = new tag_Firmware_Store(0);
            // Passing ModelID here, instead of the -1 used by GetInternalFirmwareData, narrows the
            // decoded set.
            tag_Firmware_Store[] Source = TConvert.DeStackFirmware(kStruct.enCodeFileByte(GetFirmwareFile(), 7), ModelID);


            for (int i = 0; i < Source.Length; i++)
            {
                if (Source[i].id == FwID)
                {
                    FWdata = Source[i];
                    break;
                }
            }

            return FWdata;
        }




        /// <summary>
        /// Returns copies, not references, of the internal entries for one model that have a
        /// non-zero DataSize; the array is empty when none match.
        /// </summary>
        public static tag_Firmware_List[] GetFirmwareList(int ModelID)
        {
            tag_Firmware_List[] retList = new tag_Firmware_List[0];

            for (int i = 0; i < FirmwareLISTinternal.Length; i++)
            {
                if (FirmwareLISTinternal[i].ModelID == ModelID && FirmwareLISTinternal[i].DataSize > 0)
                {
                    // Grows the array by one element for each match, copying the existing elements
                    // each time.
                    Array.Resize(ref retList, retList.Length + 1);
                    retList[retList.Length - 1] = new tag_Firmware_List(FirmwareLISTinternal[i]);

                }

            }
            return retList;
        }

        /// <summary>
        /// Returns an empty array when the file is missing or cannot be read, so callers see no
        /// entries instead of an exception.
        /// </summary>
        static byte[] GetFirmwareFile()
        {
            byte[] ret = new byte[0];



            var strPath = appPath + "/" + kStruct.clientDBssu;
            if (File.Exists(strPath))
            {
                try
                {
                    ret = File.ReadAllBytes(strPath);
                }
                catch (Exception K)
                {

                }

            }


            return ret;
        }


        /// <summary>
        /// Drops every slot and its payload buffer; the lists are not changed.
        /// </summary>
        public static void ClearFirmwareData()
        {

            Array.Resize(ref FirmwareDATA, 0);
        }

        public static void ClearFirmwareStackData()
        {
            ClearFirmwareData();
            // Runs after the in-memory clear; its false argument is passed on as it stands.
            ConnServer.SaveStackFile(false);
        }

        /// <summary>
        /// Copies the metadata but not UpdateState, so the result always has NONE from the
        /// constructor; data.Spare must be non-null.
        /// </summary>
        public static tag_Firmware_List toFirmwareList(tag_Firmware_Store data)
        {
            tag_Firmware_List datast = new tag_Firmware_List((byte)0);

            datast.id = data.id; //id
            datast.ModelID = data.ModelID; //ModelID
            datast.FirmwareType = data.FirmwareType;
            datast.FirmwareVer = data.FirmwareVer;
            datast.FirmwareBuild = data.FirmwareBuild;
            datast.FwSize = data.FwSize;
            datast.FwStatus = data.FwStatus;
            datast.TotalPacket = data.TotalPacket;
            datast.PacketNo = data.PacketNo;
            datast.DataSize = data.DataSize;
            Array.Copy(data.Spare, datast.Spare, data.Spare.Length);


            return datast;
        }


    }
}
