/*
 * Keeps the application's device catalogues in step with a remote server and stores encoded copies
 * of them on disk. At startup every local file loads in sequence on pool threads. If the network
 * is up, the client then asks the server for the serial table. When that request succeeds, the
 * model, sub-model, online-config and Modbus requests are fired without being awaited; each
 * decoder replaces a shared kStruct table and re-runs CheckRDY, which writes the stack file once
 * all four ready flags are set. A 1 ms watch timer waits for ServResData before pulling
 * manufacturer and preset data, and a 30 s timer resends discovered-device records. Every request
 * goes through the blocking sendServer, so callers wrap it in Task.Run with a catch.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace SyvoRio.lib
{
/// <summary>
/// All members are static, so there is one copy of this state per process, and timer callbacks,
/// pool threads and the threads started here all read and write the same fields.
/// </summary>
public class ConnServer : kStruct
{

    /// <summary>
    /// Header of the serial table as last read from the local file; set to version 0 when that file
    /// does not exist.
    /// </summary>
    public static tag_DSP_db SelfDSPdb = new tag_DSP_db();
    /// <summary>
    /// Header parsed from the server's serial reply; SaveDSPsnfile writes this header, so its
    /// dsp_count decides how many rows are saved.
    /// </summary>
    public static tag_DSP_db ServDSPdb = new tag_DSP_db();

    /// <summary>
    /// Used twice: LagTimmer gives up after this many ticks, and WaitPresetServerResponse sleeps 1
    /// ms this many times per request, so each preset request gets about two seconds.
    /// </summary>
    static int WaitServer = 2000; 

    /// <summary>
    /// Cleared when FileCheckDataAsync begins and set at the end of ServCheckData in both the
    /// network and no-network branches, so it marks that startup finished, not that the server
    /// answered.
    /// </summary>
    public static Boolean StartupServSuccess = false;
    public static Boolean LoadDataFileSuccess = false;

    static System.Timers.Timer tmrWatch;
    /// <summary>
    /// Tick counter for LagTimmer; it is never reset, so the wait window is used up once per
    /// process.
    /// </summary>
    static int		    timmerWait = 0;
    /// <summary>
    /// Once true, LagTimmer returns at once; it is set either when the wait expires or just before
    /// presets are fetched, so this path fetches presets at most once.
    /// </summary>
    static Boolean      EndLagTimmer = false;
    /// <summary>
    /// Last online-config version seen in an alive reply; zero means none yet, which lets the first
    /// reply record a version without triggering a refetch.
    /// </summary>
    static int          OnlineConfigVersion = 0;
    /// <summary>
    /// Set when the alive reply says pass or set; after that, REQ_CTR_ALIVE stops adding the cchk
    /// and gchk identifiers to its post.
    /// </summary>
    static Boolean      CheckGIDpass = false;

    static Boolean      ModbusModelRDY = false;
    static Boolean      ModbusRegisterRDY = false;

    /// <summary>
    /// Latch so that CheckRDY writes the stack file only the first time every table is ready.
    /// </summary>
    static Boolean      SaveStackFileRDY = false;

    /// <summary>
    /// Handshake between request methods and pollers: waiters clear it, and a request sets it once
    /// its reply is in (the serial request sets it right after the post, before decoding);
    /// LagTimmer and WaitPresetServerResponse poll it.
    /// </summary>
    public static Boolean ServResData = false;

    /// <summary>
    /// One record per MAC seen by CheckDSPsearch, with connect count, model, serial and send
    /// status; persisted by SaveDSPsearchFile.
    /// </summary>
    static tag_dsp_local_file[] LocalFileData = new tag_dsp_local_file[0];

    /// <summary>
    /// Created in ServCheckData but only started by CheckDSPsearch, so no sends happen until a
    /// device has been seen.
    /// </summary>
    static System.Timers.Timer tmrServCheck;
    static int          ServCheckCount = 0;

    /// <summary>
    /// Guard that keeps SaveDSPtoServer from starting a second upload thread while one is running.
    /// </summary>
    static Boolean      SendingDSPtoServ = false;

    /// <summary>
    /// Runs the startup data phase: local files first, then the server phase. ServCheckData is
    /// called only after every local file has loaded, so server replies overwrite local tables
    /// instead of being overwritten by them. Returns the total kStruct.LoopCount advance measured
    /// while the local files loaded.
    /// </summary>
    public static async Task<long> FileCheckDataAsync()
    {
        ReportCoreProc(kStartupOrder.Initial_Data_File, ProcessState.Start);

        StartupServSuccess = false;

        kStruct.ProcBar.Detail = "Start Serv Check Data";
        kStruct.ProcBar.INCtab();

        long ret = await FileDataCheckAwait();

        // Set even when some files were missing; the loaders return quietly on a missing or short
        // file.
        LoadDataFileSuccess = true;

        ReportCoreProc(kStartupOrder.Initial_Data_File, ProcessState.Finish);

        // ServCheckData returns synchronously, but the async void ServDataCheck it calls leaves
        // its requests running, so control comes back here before the server has answered.
        ServCheckData();

        kStruct.ProcBar.INCtab();

        return ret;
    }

    public static void ServCheckData()
    {
        // Without network the server phase is skipped and reported as an error; the tables stay as
        // loaded from disk.
        if(kStruct.NetworkRDY)
        {
            ReportCoreProc(kStartupOrder.Initial_Data_Serv, ProcessState.Start);

            ServDataCheck();
            CreateServLOG();

            kStruct.ProcBar.INCtab();

            // 30000 ms interval; created here but started by CheckDSPsearch. ServCheckTimer then
            // sends only after several quiet ticks.
            tmrServCheck = new System.Timers.Timer(30000);
            tmrServCheck.Elapsed += new ElapsedEventHandler(ServCheckTimer);

            ReportCoreProc(kStartupOrder.Initial_Data_Serv, ProcessState.Finish);
        }
        else
        {
            ReportCoreProc(kStartupOrder.Initial_Data_Serv, ProcessState.Error);
        }

        kStruct.ProcBar.INCtab();

        // Set in both branches, so it only tells callers that the server phase was attempted.
        StartupServSuccess = true;
    }

    /// <summary>
    /// Loads the local files one stage at a time, each on a pool thread and awaited before the
    /// next, so stages never overlap and the progress bar advances between them. Each stage adds
    /// how far kStruct.LoopCount moved during it; for example, if the counter reads 100, 130 and
    /// 145 around the first two stages, ret is 30 + 15 = 45 after them.
    /// </summary>
    private static async Task<long> FileDataCheckAwait()
    {
        long ret = 0;
        long stLoop = 0;
        long enLoop = 0;

        await Task.Run(() =>
        {
            stLoop = kStruct.LoopCount;
            LoadDSPsnFile();
            enLoop = kStruct.LoopCount - stLoop;
            ret += enLoop;
        });

        kStruct.ProcBar.INCtab();

        await Task.Run(() =>
        {
            stLoop = kStruct.LoopCount;
            LoadDSPmodelFile();
            enLoop = kStruct.LoopCount - stLoop;
            ret += enLoop;
        });

        kStruct.ProcBar.INCtab();

        await Task.Run(() =>
        {
            stLoop = kStruct.LoopCount;
            // Restores the stack data and rebuilds GPUID_string before any server request runs.
            LoadStackFile();
            enLoop = kStruct.LoopCount - stLoop;
            ret += enLoop;
        });

        kStruct.ProcBar.INCtab();

        await Task.Run(() =>
        {
            stLoop = kStruct.LoopCount;
            LoadPowerCoreFile();
            enLoop = kStruct.LoopCount - stLoop;
            ret += enLoop;
        });

        kStruct.ProcBar.INCtab();

        await Task.Run(() =>
        {
            stLoop = kStruct.LoopCount;
            // The search file, both preset files and the manufacturer file share this stage, so
            // their loop counts form one delta.
            LoadDSPsearchFile();
            ManagePreset.LoadDSPpresetFile();
            ManagePreset.LoadPresetFile();

            LoadManufacturerFile();
            enLoop = kStruct.LoopCount - stLoop;
            ret += enLoop;
        });

        kStruct.ProcBar.INCtab();

        await Task.Run(() =>
        {
            stLoop = kStruct.LoopCount;
            ManageFirmware.GetLocalFirmware();
            enLoop = kStruct.LoopCount - stLoop;
            ret += enLoop;
        });

        kStruct.ProcBar.INCtab();

        return ret;

    }

    /// <summary>
    /// async void: the caller regains control at the first await and cannot observe exceptions from
    /// here. The serial request is awaited because its success gates the rest. The four follow-up
    /// requests are also async void, so they run at the same time, are not awaited, and each
    /// decoder calls CheckRDY when its own reply arrives.
    /// </summary>
    public static async void ServDataCheck()
    {
        // Cleared before the watch timer starts, so LagTimmer reacts only to a reply from this
        // round.
        ServResData = false;

        // 1 ms interval, but LagTimmer counts ticks, so the real wait depends on the system timer
        // resolution rather than being exactly WaitServer milliseconds.
        tmrWatch = new System.Timers.Timer(1);
        tmrWatch.Elapsed += new ElapsedEventHandler(LagTimmer );
        tmrWatch.Start();

        Boolean REQrest = await REQ_DSP_SN();
        if (REQrest)
        {
            REQ_DSP_MODEL();
            REQ_SUB_MODEL();
            REQ_ONL_CFG();
            REQ_MODBUS_MODEL();
        }

        // Only the DSPICO build checks online firmware, and only after a successful serial
        // request; every other build marks firmware ready at once.
        if (SWtype == SoftwareType.DSPICO)
        {
            if (REQrest)
            {
                ManageFirmware.CheckOnlineFirmware();
            }
        }
        else kStruct.FirmwareRDY = true;

        // This runs before the unawaited requests finish, so their flags may not be set yet; the
        // decoders' own CheckRDY calls complete the check later.
        CheckRDY();
    }

    /// <summary>
    /// Timer callback on a pool thread. It gives up after WaitServer ticks. Once ServResData is
    /// true, it stops the timer and fetches manufacturer and preset data on this thread.
    /// EndLagTimmer is set before that fetch, so any ticks already queued return immediately
    /// instead of starting a second fetch.
    /// </summary>
    static void LagTimmer(Object source, ElapsedEventArgs e)
    {
        if(EndLagTimmer)
        {
            return;
        }
        // With WaitServer at 2000, the 2001st tick ends the wait without any preset fetch.
        timmerWait++;
        if (timmerWait > WaitServer)
        {
            if (!EndLagTimmer)
            {
                EndLagTimmer = true;
                tmrWatch.Stop();
            }
            tmrWatch.Stop();
            return;
        }
        if(ServResData)
        {
            EndLagTimmer = true;
            tmrWatch.Stop();
            // Blocks this timer thread for up to three WaitServer windows while the three preset
            // requests run one after another.
            GET_SERV_PresetData();
            return;
        }                
    }


    /// <summary>
    /// Synchronous form post shared by every request. It adds the client identity fields to the
    /// caller's collection, overwriting keys of the same name, and returns the raw reply bytes.
    /// WebClient.UploadValues blocks until the reply arrives and throws WebException on network or
    /// HTTP errors, which is why callers run it inside Task.Run with a catch.
    /// </summary>
    public static byte [] sendServer(NameValueCollection post_data)  
    {

            WebClient wb = new WebClient();

            // Only the Android mobile build sends a fixed browser-style user-agent header.
            if(kStruct.SWtype == SoftwareType.DSMobile_Androaid)
            {
                wb.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            }
            

            String pcName = kStruct.DevicePlatform;
            // Falls back to the platform string when the PC name is empty or null.
            if (ConnPC.MyPCdata.Name != "" && ConnPC.MyPCdata.Name != null) pcName = ConnPC.MyPCdata.Name;

            // Fixed all-zero text is sent when no MAC string is known.
            String pcMAC = "00:00:00:00:00:00";
            if (ConnPC.MyPCdata.MACstring != "" && ConnPC.MyPCdata.MACstring != null) pcMAC = ConnPC.MyPCdata.MACstring;

            // The data field carries the resolved name, while pcName carries the raw
            // MyPCdata.Name, which may be empty or null.
            post_data["data"] = pcName;
            post_data["pcName"] = ConnPC.MyPCdata.Name;
            post_data["pcMAC"] = pcMAC;
            post_data["username"] = System.Environment.UserName;
            post_data["MachineName"] = System.Environment.MachineName;
            // CoreVersion is appended to the OS text with no separator.
            post_data["OSVersion"] = System.Environment.OSVersion.ToString() + kStruct.CoreVersion;
            post_data["UserDomainName"] = System.Environment.UserDomainName;
            post_data["Software"] = kStruct.SWtype.ToString();
            post_data["ClientID"] = kStruct.CPUID_string;
            post_data["SWver"] = kStruct.CoreVersion;
            post_data["SecClientID"] = kStruct.GPUID_string;

            // The target is the senddb.php script under kStruct.servIP and kStruct.servPath; every
            // request shares this one endpoint and differs only in its form keys.
            return wb.UploadValues("http://" + kStruct.servIP + kStruct.servPath + "senddb.php", post_data);
    }

    /// <summary>
    /// Same request as sendServer and the same exceptions, which reach the caller's catch.
    /// </summary>
    static byte[] SendServerWithTiming(NameValueCollection post_data, string reqName)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        byte[] ret = sendServer(post_data);
        sw.Stop();
        return ret;
    }

    /// <summary>
    /// Fire-and-forget post of the MAC of the only connected device; it does nothing unless exactly
    /// one device is present, and any failure is swallowed.
    /// </summary>
    public static async void REQ_CFG_MAC()
    {
            if (DSPdata.devCount != 1) return;

            NameValueCollection post_data = new NameValueCollection();
            post_data["DFG"] = "raadose";
            post_data["remac"] = DSPdata.arrDevice[0].devMACstring;

            var req = new byte[0];
            await Task.Run(() =>
            {
                try
                {
                    req = sendServer(post_data);
                }
                catch { }
            });
    }

    /// <summary>
    /// Posts the single device's MAC, then tries each of the eight kkode tables on the first seven
    /// reply bytes. ConnDSP.devipdst(0) is called only when one table yields the expected tag. A
    /// failed post leaves req empty, and a short reply makes the indexing throw inside the second
    /// try; both end silently.
    /// </summary>
    public static async void REQ_DSP_MAC()
    {
        int encodeNum = 8;

        if (DSPdata.devCount != 1) return;

        NameValueCollection post_data = new NameValueCollection();
            post_data["BDL"] = "waergae";
            post_data["remac"] = DSPdata.arrDevice[0].devMACstring;

            var req = new byte[0];
            await Task.Run(() =>
            {
                try
                {
                    req = sendServer(post_data);
                }
                catch (Exception) { }

                try
                {
                    byte[] unCodebuffer = new byte[256];
                    bool headerChecked = false;

                    for (int charSetNum = 0; charSetNum < encodeNum; charSetNum++)
                    {
                        string headerStr = "";
                        unCodebuffer = kkode(charSetNum);

                        for (int i = 0; i < 7; i++)
                        {
                            // Reverse lookup: the position of the received byte within the table
                            // becomes the plain character.
                            byte bb = (byte)Array.IndexOf(unCodebuffer, req[i]);
                            headerStr += Convert.ToChar(bb);
                        }

                        if (headerStr == "waergea")
                        {
                            headerChecked = true;
                            break;
                        }

                    }

                    if(!headerChecked)
                    {
                        return;
                    }

                    ConnDSP.devipdst(0);

                }
                catch (Exception) { }
            });
           
             
    }

    /// <summary>
    /// Requests the serial table and returns whether the post succeeded, not whether decoding did.
    /// A successful post marks the client online and sets ServResData, which lets LagTimmer start
    /// the preset fetch; the reply is then decoded and saved. Decode or save errors are swallowed
    /// and the method still returns true.
    /// </summary>
    private static async Task<bool> REQ_DSP_SN()
    {

            NameValueCollection post_data = new NameValueCollection();
            post_data["REQ"] = kStruct.ConsData[2];

            var res = new byte[0];

            bool isServRes = false;

            await Task.Run(() =>
            {
                try
                {
                    var countBefore = kStruct.LoopCount;
                    res = sendServer(post_data);

                    kStruct.OnlineRDY = true;
                    // Set before decoding, so LagTimmer may start fetching presets while the
                    // serial table is still being parsed.
                    ServResData = true;
                    isServRes = true;
                }
                catch (Exception e)
                {
                    kStruct.OnlineRDY = false;
                    // Records the failure in the shared erCode and erData pair; every request in
                    // this file that records errors uses this same code.
                    erCode = 4;
                    erData = e.ToString();
                }
            });

            try
            {
                if (isServRes)
                {
                    servDecoder(res);

                    // Saved only after a successful decode; if servDecoder throws, the file keeps
                    // its previous contents.
                    SaveDSPsnfile();
                }


            }
            catch (Exception)
            {
                return isServRes;
            }

            return isServRes;

    }

    /// <summary>
    /// Decodes the serial-table reply and installs it as the active dspTable. The first five bytes
    /// show which of eight kkode tables was used; a reverse table then maps every byte back, and
    /// the text is split into version, count and MAC/serial rows. Returns the number of rows
    /// stored, or 0 when the reply is shorter than five bytes or no table matches. Parse errors
    /// throw to the caller.
    /// </summary>
    public static int servDecoder(byte[] data)
    {
        if (data.Length < 5) return 0;

        int encodeNum = 8;
        byte[] unCodebuffer = new byte[256];

        bool headerChecked = false;

        // After the break, unCodebuffer keeps the matching table, and the reverse table below is
        // built from it.
        for (int charSetNum = 0; charSetNum < encodeNum; charSetNum++)
        {
            String headerStr = "";
            unCodebuffer = kkode(charSetNum);

            for (int i = 0; i < 5; i++)
            {
                byte bb = (byte)Array.IndexOf(unCodebuffer, data[i]);
                headerStr += Convert.ToChar(bb);
            }

            if (headerStr == kStruct.ConsData[5])
            {
                headerChecked = true;
                break;
            }

        }

        if (!headerChecked) return 0;

        int len = data.Length;
        // t[v] holds the index of v in the table, so each byte needs one array lookup instead of
        // an IndexOf scan; a value missing from the table maps through IndexOf's -1, which becomes
        // 255 after the unchecked byte cast.
        byte[] t = new byte[256];

        for (UInt16 i = 0; i < 256; i++)
        {
            t[i] = (byte)Array.IndexOf(unCodebuffer, (byte)i);
        }

        char[] c = new char[len];
        for (int i = 0; i < len; i++)
        {
            c[i] = (char)t[data[i]];
        }
        string s = new string(c);

        // Fields are split on any of '!', '>' or ']'. For example, decoded text
        // HHHHH!7>1]5=AA[SN1(2 splits into HHHHH, 7, 1 and 5=AA[SN1(2, giving version 7, count 1
        // and one row.
        string[] sHeader = s.Split(new Char[] { '!', '>', ']' });

        ServDSPdb.ver = int.Parse(sHeader[1]);
        ServDSPdb.dsp_count = int.Parse(sHeader[2]);

        // Sized to the number of fields, which is never less than the number of rows, so rows fill
        // a prefix and the tail keeps default entries.
        dspTable = new tag_DSP_SN[sHeader.Length];

        int dspListCount = 0;
        for (int i = 3; i < sHeader.Length; i++)
        {
            // Row fields split on '=', '[' or '('; 5=AA[SN1(2 gives ID 5, MAC AA, serial SN1 and
            // model 2. Rows with any other number of fields are skipped without counting.
            string[] sBuffer = sHeader[i].Split(new Char[] { '=', '[', '(' });
            int SNcount = sBuffer.Length;
            if (SNcount == 4)
            {
                dspTable[dspListCount] = new tag_DSP_SN();

                dspTable[dspListCount].ID = int.Parse(sBuffer[0]);
                dspTable[dspListCount].dsp_MAC = sBuffer[1];
                dspTable[dspListCount].dsp_SN = sBuffer[2];
                dspTable[dspListCount].dsp_Model = int.Parse(sBuffer[3]);

                dspListCount++;
            }
        }
        // The version header and the source marker both switch to the server copy, then the
        // readiness flags and both checks run so dependent code sees the new table.
        dSP_DbVer = ServDSPdb;

        dspTableType = DataSourceType.SERV_DATA;

        DSPserialType = true;
        DSPserialRDY = true;
        CheckSearchRDY();
        CheckRDY();

        return dspListCount;
    }

    /// <summary>
    /// Writes the server serial table to the local file. The header is written raw. Each row has
    /// its MAC, serial and ID passed through the field encoders and then the byte encoder. The
    /// whole buffer is then encoded again and compressed. It writes ServDSPdb.dsp_count rows from
    /// dspTable, so that count must not exceed the rows servDecoder stored.
    /// </summary>
    static void SaveDSPsnfile()
    {
        string fileName = appPath + "/" + kStruct.ConsData[8];

            int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
            int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_SN));

            byte[] buff = new byte[headerSize + (bodySize * ServDSPdb.dsp_count)];

            byte[] buffHeader = TConvert.StructToBytes(ServDSPdb);

            Array.Copy(buffHeader, 0, buff, 0, headerSize);

            for (int i = 0; i < ServDSPdb.dsp_count; i++)
            {
                tag_DSP_SN nowDustID = dspTable[i];
                nowDustID.dsp_SN = enCodeFileStr(dspTable[i].dsp_SN);
                nowDustID.dsp_MAC = enCodeFileStr(dspTable[i].dsp_MAC);
                nowDustID.ID = enCodeFileint(dspTable[i].ID);

                // Row i starts at headerSize + bodySize * i; with a 16-byte header and 64-byte
                // rows, row 2 starts at byte 144.
                Array.Copy(enCodeFileByte(TConvert.StructToBytes(nowDustID)), 0, buff, headerSize + (bodySize * i), bodySize);
            }

            // Save order is per-row encode, whole-buffer encode, then compress; GetSNdataFile
            // undoes it as decompress, whole-buffer pass, then per-row pass, using the same
            // enCodeFileByte call in both directions.
            buff = enCodeFileByte(buff);

            buff = TConvert.DataCompress(buff);
            File.WriteAllBytes(fileName, buff);
        
    }

    /// <summary>
    /// Checks that the decompressed file holds at least a header, then hands off to GetSNdataFile,
    /// which re-reads the file and replaces SelfDSPdb and dspTable. A missing file leaves dspTable
    /// untouched and sets SelfDSPdb.ver to 0.
    /// </summary>
    static void LoadDSPsnFile()
    {
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_SN));
        string fileName = appPath + "/" + kStruct.ConsData[8];

        if (File.Exists(fileName))
        {
            byte[] buff = File.ReadAllBytes(fileName);

            buff = TConvert.DataDeCompress(buff);

            // A file shorter than one header is ignored, and in that case CheckSearchRDY is not
            // run.
            if (buff.Length < headerSize) return;

            byte[] WaveData = new byte[headerSize];
           

            Array.Copy(buff, WaveData, headerSize);
            SelfDSPdb = (tag_DSP_db)TConvert.BytesToStuct(WaveData, typeof(tag_DSP_db));

            GetSNdataFile();
        }
        else SelfDSPdb.ver = 0;
    }

    /// <summary>
    /// Rebuilds dspTable from the local file by reversing SaveDSPsnfile's layers and marks it as PC
    /// data. DSPserialRDY is set only when more than five rows are stored, so a nearly empty file
    /// still leaves the server reply needed. CheckSearchRDY runs even when the file is missing.
    /// </summary>
    static void GetSNdataFile()
    {
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_SN));
        string fileName = appPath + "/" + kStruct.ConsData[8];

        if (File.Exists(fileName))
        {
            byte[] buff = File.ReadAllBytes(fileName);

            buff = TConvert.DataDeCompress(buff);
            buff = enCodeFileByte(buff);

            if (buff.Length < headerSize) return;

            byte[] WaveData = new byte[headerSize];

            Array.Copy(buff, WaveData, headerSize);
            SelfDSPdb = (tag_DSP_db)TConvert.BytesToStuct(WaveData, typeof(tag_DSP_db));

            dspTable = new tag_DSP_SN[SelfDSPdb.dsp_count];

            for(int i = 0; i < SelfDSPdb .dsp_count; i++)
            {
                byte [] flashData = new byte[bodySize];
                DataStruct.memcpy(buff, headerSize + (i * bodySize), flashData, 0, bodySize);
                // Per-row pass applied after the whole-buffer pass, mirroring the save in reverse.
                flashData = enCodeFileByte(flashData);

                tag_DSP_SN flash = (tag_DSP_SN)TConvert.BytesToStuct(flashData, typeof(tag_DSP_SN));
                flash.dsp_SN = enCodeFileStr(flash.dsp_SN);
                flash.dsp_MAC = enCodeFileStr(flash.dsp_MAC);
                flash.ID = enCodeFileint(flash.ID);

                dspTable[i] = flash;
            }

            dSP_DbVer = SelfDSPdb;
            dspTableType = DataSourceType.PC_DATA;

            if (SelfDSPdb.dsp_count > 5) DSPserialRDY = true;
           
        }
        CheckSearchRDY();

    }

    /// <summary>
    /// Fetches the model catalogue, decodes it and saves it locally. A network failure records the
    /// error and leaves the models loaded from disk in place. Decode or save errors are swallowed,
    /// so a parse error partway through leaves the rows parsed up to that point.
    /// </summary>
    static async void REQ_DSP_MODEL()
    {
            NameValueCollection Mpost_data = new NameValueCollection();
            Mpost_data["MDR"] = kStruct.ConsData[6];

            Boolean isServRes = false;
            byte[] Mres = new byte[0];
            await Task.Run(() =>
            {
                try
                {
                    var countBefore = kStruct.LoopCount;
                    Mres = sendServer(Mpost_data);
                    isServRes = true;
                }
                catch (Exception e)
                {
                    erCode = 4;
                    erData = e.ToString();
                }
            });
            try
            {
                if (isServRes)
                {
                    ModelDecoder(Mres);
                    SaveDSPmodelFile();
                }
            }
            catch (Exception)
            {

            }

    }

    /// <summary>
    /// Turns the catalogue reply into DeviceModelLIB. TConvert.ConvertWebByte with the request key
    /// yields top-level fields: a[1] is the model count that sizes the array, and each later field
    /// longer than three characters is split again into one model row. Rows are stored at the index
    /// given by their own ID in b[1], not in arrival order, so every ID must be below the count.
    /// Afterwards models are marked as server data and ready, and ConnDSP is told to update its
    /// register table.
    /// </summary>
    static void ModelDecoder(byte[] data)
    {
        if (data.Length < 5) return;

        string[] a = TConvert.ConvertWebByte(data, kStruct.ConsData[6]);

        // A reply with only a header field changes nothing.
        if (a.Length < 2) return;

        kStruct.ModelCount = ushort.Parse(a[1]);

        // Array.Resize keeps existing entries up to the new length, so slots that get no row in
        // this reply keep what the local file loaded.
        Array.Resize(ref DeviceModelLIB, kStruct.ModelCount);

        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 3)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                // Rows with 37 or fewer fields are skipped; the columns are read by position, so
                // the server's column order must match these indexes exactly.
                if (b.Length > 37)
                {
                    ushort id = ushort.Parse(b[1]);
                    DeviceModelLIB[id] = new Device_Model();

                    DeviceModelLIB[id].ID = id;
                    DeviceModelLIB[id].ModelName = b[2];
                    DeviceModelLIB[id].ProductName = b[3];
                    DeviceModelLIB[id].Input_DSP = byte.Parse(b[4]);
                    DeviceModelLIB[id].Output_DSP = byte.Parse(b[5]);
                    DeviceModelLIB[id].Input_gain_type = short.Parse(b[6]);
                    DeviceModelLIB[id].Output_gain_type = short.Parse(b[7]);
                    DeviceModelLIB[id].Input_EQ = byte.Parse(b[8]);
                    DeviceModelLIB[id].Output_EQ = byte.Parse(b[9]);
                    DeviceModelLIB[id].Input_EQH = byte.Parse(b[10]);
                    DeviceModelLIB[id].Output_EQH = byte.Parse(b[11]);
                    DeviceModelLIB[id].Input_Delay = ushort.Parse(b[12]);
                    DeviceModelLIB[id].Output_Delay = ushort.Parse(b[13]);
                    DeviceModelLIB[id].Input_FIR = ushort.Parse(b[14]);
                    DeviceModelLIB[id].Output_FIR = ushort.Parse(b[15]);
                    DeviceModelLIB[id].Input_limit_peak = (LimiterFormat)byte.Parse(b[16]);
                    DeviceModelLIB[id].Output_limit_peak = (LimiterFormat)byte.Parse(b[17]);
                    DeviceModelLIB[id].Input_limit_rms = (LimiterFormat)byte.Parse(b[18]);
                    DeviceModelLIB[id].Output_limit_rms = (LimiterFormat)byte.Parse(b[19]);
                    DeviceModelLIB[id].WIFI_Enable = byte.Parse(b[20]);
                    DeviceModelLIB[id].Web_UI = byte.Parse(b[21]);
                    DeviceModelLIB[id].Panel_volume = byte.Parse(b[22]);
                    DeviceModelLIB[id].Matrix = byte.Parse(b[23]);
                    DeviceModelLIB[id].Input_VU = byte.Parse(b[24]);
                    DeviceModelLIB[id].Input_VU_afl = byte.Parse(b[25]);
                    DeviceModelLIB[id].Output_VU = byte.Parse(b[26]);
                    DeviceModelLIB[id].Output_VU_afl = byte.Parse(b[27]);
                    DeviceModelLIB[id].GPI = byte.Parse(b[28]);
                    DeviceModelLIB[id].GPO = byte.Parse(b[29]);
                    DeviceModelLIB[id].PresetNum = byte.Parse(b[30]);
                    DeviceModelLIB[id].DSP_TYPE = (Device_DSP_TYPE)byte.Parse(b[31]);
                    DeviceModelLIB[id].DeviceTYPE = (Device_TYPE)byte.Parse(b[32]);
                    DeviceModelLIB[id].MCU_TYPE = (Device_MCU_TYPE)byte.Parse(b[33]);
                    DeviceModelLIB[id].current_version = b[34];
                    DeviceModelLIB[id].ModelStatus = byte.Parse(b[36]);
                    DeviceModelLIB[id].StereoLinkInput = byte.Parse(b[37]);
                    DeviceModelLIB[id].StereoLinkOutput = byte.Parse(b[38]);
                    DeviceModelLIB[id].WIFI_Client = byte.Parse(b[39]);
                    DeviceModelLIB[id].Power_Manage = (Power_Manage_TYPE)byte.Parse(b[40]);
                    DeviceModelLIB[id].Panel_Display = byte.Parse(b[41]);
                    DeviceModelLIB[id].Ethernet = byte.Parse(b[42]);
                    DeviceModelLIB[id].manu_id = ushort.Parse(b[43]);
                    DeviceModelLIB[id].SelInputSource = byte.Parse(b[44]);
                    DeviceModelLIB[id].Panel_LED = byte.Parse(b[45]);
                    DeviceModelLIB[id].group_device = byte.Parse(b[46]);
                    DeviceModelLIB[id].tab_status_count = byte.Parse(b[47]);
                    DeviceModelLIB[id].PhantomEnable = byte.Parse(b[48]);
                    DeviceModelLIB[id].Input_GEQ = byte.Parse(b[49]);
                    DeviceModelLIB[id].Output_GEQ = byte.Parse(b[50]);
                    DeviceModelLIB[id].output_port_analog = byte.Parse(b[51]);
                    DeviceModelLIB[id].output_port_vu = byte.Parse(b[52]);
                    DeviceModelLIB[id].output_port_phantom = byte.Parse(b[53]);
                    DeviceModelLIB[id].output_port_delay = ushort.Parse(b[54]);
                    DeviceModelLIB[id].output_port_trim = short.Parse(b[55]);
                    DeviceModelLIB[id].SampleRate = byte.Parse(b[56]);
                    DeviceModelLIB[id].BitDepth = byte.Parse(b[57]);
                    DeviceModelLIB[id].input_port_analog = byte.Parse(b[58]);
                    DeviceModelLIB[id].input_port_vu = byte.Parse(b[59]);
                    DeviceModelLIB[id].input_port_phantom = byte.Parse(b[60]);
                    DeviceModelLIB[id].input_port_delay = ushort.Parse(b[61]);
                    DeviceModelLIB[id].input_port_trim = short.Parse(b[62]);
                    DeviceModelLIB[id].input_port_digital = byte.Parse(b[63]);
                    DeviceModelLIB[id].output_port_digital = byte.Parse(b[64]);
                    DeviceModelLIB[id].SubModelEnable = byte.Parse(b[65]);
                    DeviceModelLIB[id].Show_Submodel = byte.Parse(b[66]);
                    DeviceModelLIB[id].input_port_digital_type = byte.Parse(b[67]);
                    DeviceModelLIB[id].output_port_digital_type = byte.Parse(b[68]);
                    DeviceModelLIB[id].Panel_EQ = byte.Parse(b[69]);
                    DeviceModelLIB[id].SceneLoadType = (SceneLoad_TYPE)byte.Parse(b[70]);
                    DeviceModelLIB[id].DeviceTYPE_sub = (Device_TYPE_sub)byte.Parse(b[72]);
                }
            }
        }
        // Reached only after every row parsed; an exception earlier leaves dspModelType and
        // DSPmodelRDY unchanged.
        dspModelType = DataSourceType.SERV_DATA;
        ModelLIBcount = DeviceModelLIB.Length;
        DSPmodelRDY = true;
        CheckRDY();
        ConnDSP.CtrRES = Ctr_Responce.UPDATE_REGISTER_TABLE;

    }

    /// <summary>
    /// Writes DeviceModelLIB with a header holding ModelVersion and the row count; each row is
    /// encoded on its own, then the whole buffer with key 3, and unlike the serial file there is no
    /// compression. LoadDSPmodelFile accepts the file only while ModelVersion still matches, so
    /// changing that value makes older files be ignored.
    /// </summary>
    static void SaveDSPmodelFile()
    {
        string fileName = appPath + "/" + kStruct.ConsData[9];
            int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
            int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Device_Model));

            int num = DeviceModelLIB.Length;
            byte[] buff = new byte[headerSize + (bodySize * num)];

            tag_DSP_db dbBuff = new tag_DSP_db();

            dbBuff.ver = ModelVersion;
            dbBuff.dsp_count = num;

            byte[] buffHeader = TConvert.StructToBytes(dbBuff);

            Array.Copy(buffHeader, 0, buff, 0, headerSize);

            for(int i = 0; i < num; i++)
            {
                Array.Copy(enCodeFileByte(TConvert.StructToBytes(DeviceModelLIB[i])), 0, buff, headerSize + (bodySize * i), bodySize);
            }

            buff = enCodeFileByte(buff, 3);
            File.WriteAllBytes(fileName, buff);
        
    }

    /// <summary>
    /// Restores DeviceModelLIB from disk when the stored version equals ModelVersion; a mismatch, a
    /// short file or a missing file leaves the array as it was. As with the serial table,
    /// DSPmodelRDY is set from local data only when more than five rows are stored.
    /// </summary>
    static void LoadDSPmodelFile()
    {
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Device_Model));

        string fileName = appPath + "/" + kStruct.ConsData[9];

        if (File.Exists(fileName))
        {
            byte[] buff = File.ReadAllBytes(fileName);

            // Whole-buffer pass with key 3 first, matching the last step of the save.
            buff = enCodeFileByte(buff, 3);

            if (buff.Length < headerSize) return;

            byte[] WaveData = new byte[headerSize];


            Array.Copy(buff, WaveData, headerSize);

            tag_DSP_db SelfDSPModeldb = (tag_DSP_db)TConvert.BytesToStuct(WaveData, typeof(tag_DSP_db));

            if(SelfDSPModeldb.ver == ModelVersion)
            {
                Array.Resize(ref DeviceModelLIB, SelfDSPModeldb.dsp_count);

                for (int i = 0; i < SelfDSPModeldb.dsp_count; i++)
                {
                    byte[] flashData = new byte[bodySize];
                    DataStruct.memcpy(buff, headerSize + (i * bodySize), flashData, 0, bodySize);
                    flashData = enCodeFileByte(flashData);

                    Device_Model flash = (Device_Model)TConvert.BytesToStuct(flashData, typeof(Device_Model));

                    DeviceModelLIB[i] = flash;
                }

                ModelLIBcount = DeviceModelLIB.Length;
                dspModelType = DataSourceType.PC_DATA;

                if (SelfDSPModeldb.dsp_count > 5) DSPmodelRDY = true;
                

            }

        }

        CheckSearchRDY();

    }

    /// <summary>
    /// Fetches and decodes the sub-model list; this method writes no file for it, so these rows
    /// come only from a server reply in this run.
    /// </summary>
    static async void REQ_SUB_MODEL()
    {
        NameValueCollection SMpost_data = new NameValueCollection();
        SMpost_data["MDP"] = kStruct.ConsData[16];

        var isServRes = false;
        byte[] SMres = new byte[0];
        await Task.Run(() =>
        {
            try
            {
                var countBefore = kStruct.LoopCount;

                SMres = sendServer(SMpost_data);
                isServRes = true;

            }
            catch (Exception e)
            {
                erCode = 4;
                erData = e.ToString();
            }
        });

        if(isServRes)
        {
            SubModelDecoder(SMres);
        }


    }

    /// <summary>
    /// Parses the sub-model reply into DeviceSubModelLIB in arrival order. a[1] sets the array
    /// size, rows need more than five fields, and parsing stops once the array is full, so rows
    /// beyond the announced count are dropped. For example, with a[1] = 2 and three valid rows,
    /// only the first two are stored.
    /// </summary>
    public static void SubModelDecoder(byte[] data)
    {
        if (data.Length < 5) return;

        string[] a = TConvert.ConvertWebByte(data, kStruct.ConsData[16]);

        if (a.Length < 2) return;

        kStruct.SubModelCount = ushort.Parse(a[1]);

        Array.Resize(ref DeviceSubModelLIB, kStruct.SubModelCount);

        int cnt = 0;

        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 3)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                if (b.Length > 5)
                {
                    if(cnt >= kStruct.SubModelCount)
                    {
                        break;
                    }
                    DeviceSubModelLIB[cnt] = new Device_SubModel();

                    DeviceSubModelLIB[cnt].ID = byte.Parse(b[0]);
                    DeviceSubModelLIB[cnt].ModelID = ushort.Parse(b[1]);
                    DeviceSubModelLIB[cnt].SubModelID = byte.Parse(b[2]);
                    DeviceSubModelLIB[cnt].SubModelStatus = byte.Parse(b[3]);
                    DeviceSubModelLIB[cnt].SubModelName = b[4];
                    DeviceSubModelLIB[cnt].SubModelNameCode = ushort.Parse(b[5]);
                    DeviceSubModelLIB[cnt].Port_Input_Analog = ushort.Parse(b[6]);
                    DeviceSubModelLIB[cnt].Port_Input_Digital = ushort.Parse(b[7]);
                    DeviceSubModelLIB[cnt].Port_Input_Digital_Type = byte.Parse(b[8]);
                    DeviceSubModelLIB[cnt].Port_Input_Digital_EXT = ushort.Parse(b[9]);
                    DeviceSubModelLIB[cnt].Port_Input_Digital_EXT_Type = byte.Parse(b[10]);
                    DeviceSubModelLIB[cnt].Input_DSP = ushort.Parse(b[11]);
                    DeviceSubModelLIB[cnt].Input_DSP_Stereo = ushort.Parse(b[12]);
                    DeviceSubModelLIB[cnt].Output_DSP = ushort.Parse(b[13]);
                    DeviceSubModelLIB[cnt].Output_DSP_Stereo = ushort.Parse(b[14]);
                    DeviceSubModelLIB[cnt].Port_Output_Analog = ushort.Parse(b[15]);
                    DeviceSubModelLIB[cnt].Port_Output_Digital = ushort.Parse(b[16]);
                    DeviceSubModelLIB[cnt].Port_Output_Digital_Type = byte.Parse(b[17]);
                    DeviceSubModelLIB[cnt].Port_Output_Digital_EXT = ushort.Parse(b[18]);
                    DeviceSubModelLIB[cnt].Port_Output_Digital_EXT_Type = byte.Parse(b[19]);
                    DeviceSubModelLIB[cnt].Port_Input_Delay = ushort.Parse(b[20]);
                    DeviceSubModelLIB[cnt].Port_Output_Delay = ushort.Parse(b[21]);
                    DeviceSubModelLIB[cnt].Port_Input_Insert = (Plugin_Insert_TYPE)byte.Parse(b[22]);
                    DeviceSubModelLIB[cnt].Port_Output_Insert = (Plugin_Insert_TYPE)byte.Parse(b[23]);
                    DeviceSubModelLIB[cnt].DSP_Input_Insert = (Plugin_Insert_TYPE)byte.Parse(b[24]);
                    DeviceSubModelLIB[cnt].DSP_Output_Insert = (Plugin_Insert_TYPE)byte.Parse(b[25]);
                    cnt++;
                }
            }
        }
        dspModelSubType = DataSourceType.SERV_DATA;
        DSPsubModelRDY = true;
        CheckRDY();

    }

    /// <summary>
    /// Fetches the per-device online configuration; ControllorAliveDecoder also calls it when the
    /// server reports a new config version.
    /// </summary>
    static async void REQ_ONL_CFG()
    {
        NameValueCollection OCFpost_data = new NameValueCollection();
        OCFpost_data["DOD"] = "akdaer";

        var OCFres = new byte[0];

        var isServRes = false;

        await Task.Run(() =>
        {
            try
            {
                OCFres = sendServer(OCFpost_data);
                isServRes = true;
            }
            catch (Exception e)
            {
                erCode = 4;
                erData = e.ToString();
            }
        });

        if(isServRes)
        {
            OnlineConfigDecoder(OCFres);
        }


    }

    /// <summary>
    /// Replaces DeviceOnlineCFG with per-device settings from the server, stored in arrival order
    /// with each row keeping its own ID. a[1] sizes the array and rows need more than five fields.
    /// SaveOnlineCFG feeds its reply here too, so a save returns the refreshed list.
    /// </summary>
    static void OnlineConfigDecoder(byte[] data)
    {
        if (data.Length < 5) return;
        string[] a = TConvert.ConvertWebByte(data, "adfera");

        if (a.Length < 2) return;

        int DevCount = ushort.Parse(a[1]);

        Array.Resize(ref DeviceOnlineCFG, DevCount);

        int cnt = 0;

        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 3)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                if (b.Length > 5)
                {
                    ushort id = ushort.Parse(b[1]);
                    DeviceOnlineCFG[cnt] = new tag_Device_Online_Config();

                    DeviceOnlineCFG[cnt].ID = id;
                    DeviceOnlineCFG[cnt].dsp_MAC = b[2];
                    DeviceOnlineCFG[cnt].dsp_SN = b[3];
                    DeviceOnlineCFG[cnt].DeviceModel = ushort.Parse(b[4]);
                    DeviceOnlineCFG[cnt].Sub_Model = byte.Parse(b[5]);
                    DeviceOnlineCFG[cnt].LED_Color = byte.Parse(b[6]);
                    DeviceOnlineCFG[cnt].OwnerID = ushort.Parse(b[7]);
                    cnt++;
                }
            }
        }

        DSPonlineConfigRDY = true;
        CheckRDY();

    }

    /// <summary>
    /// Keep-alive post. Until CheckGIDpass is set it also carries CPUID_string and GPUID_string for
    /// the server to check. ControllorAliveDecoder handles the reply.
    /// </summary>
    public static async void REQ_CTR_ALIVE()
    {
        NameValueCollection post_data = new NameValueCollection();
        post_data["DSO"] = "aofrzdfg";

        var res = new byte[0];
        var isServRes = false;

        if (!CheckGIDpass)
        {
            post_data["cchk"] = CPUID_string;
            post_data["gchk"] = GPUID_string;
        }

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);
            }
            catch (Exception e)
            {
                erCode = 4;
                erData = e.ToString();
            }
        });

        if (isServRes)
        {
            ControllorAliveDecoder(res);
        }
    }
    /// <summary>
    /// Handles the alive reply in two parts. a[1] is the server's online-config version: when it
    /// differs from the stored one and a version was already known, the config is refetched and the
    /// device copies are cleared, while the first reply only records it. a[4] then picks the
    /// identity step. Pass and set stop further ID checks, and set also saves the stack file with
    /// getFWdata true. Gen creates and saves a new random GPUID. Any other text creates a new GPUID
    /// in memory only.
    /// </summary>
    static void ControllorAliveDecoder(byte[] data)
    {
        if (data.Length < 5) return;
        string[] a = TConvert.ConvertWebByte(data, "asdasfar");

        if (a.Length < 2) return;

        int OnlineConfigVersionServ = ushort.Parse(a[1]);
        if(OnlineConfigVersionServ != OnlineConfigVersion)
        {
            if (OnlineConfigVersion != 0)
            {
                // REQ_ONL_CFG is async void, so ClearOnlineCFG runs before the new list arrives.
                REQ_ONL_CFG();
                DSPdata.ClearOnlineCFG();
            }

            OnlineConfigVersion = OnlineConfigVersionServ;
        }

        // Replies with only the version field end here, leaving the identity state unchanged.
        if (a.Length < 5) return;
        string serGPUID = a[2];
        string serCPUID = a[3];
        string result = a[4];

        if(result == "pass")
        {
            CheckGIDpass = true;

            // On clients whose CPUID_string is not androaid, the stack file is rewritten only when
            // no GPUID string is held yet.
            if (CPUID_string != "androaid")
            {
                if (GPUID_string == "")
                {
                    SaveStackFile(false);
                }

            }

        }
        else if(result == "set")
        {
            CheckGIDpass = true;
            SaveStackFile(true);
        }
        else if (result == "gen")
        {
            // 32 random bytes with the last byte forced to a fixed value, then converted to the
            // string form that requests send.
            GPUID = rndnumm(32);
            GPUID[31] = 39;
            GPUID_string = TConvert.GetStringFromGPU(GPUID);

            SaveStackFile(false);
        }
        else
        {
            GPUID = rndnumm(32);
            GPUID[31] = 39;
            GPUID_string = TConvert.GetStringFromGPU(GPUID);

        }

    }

    /// <summary>
    /// First link of a chain: the model list, then registers, then register details, each started
    /// only after the previous one decoded; the power-core file is saved only at the end. A failure
    /// at any link stops the chain, leaving earlier tables updated in memory but the file
    /// unchanged.
    /// </summary>
    static async void REQ_MODBUS_MODEL()
    {

            NameValueCollection Mpost_data = new NameValueCollection();
            Mpost_data["OOP"] = kStruct.ConsData[18];

            var isServRes = false;
            byte[] Mres = new byte[0];

            await Task.Run(() =>
            {
                try
                {
                    Mres = sendServer(Mpost_data);
                    isServRes = true;
                }
                catch (Exception e)
                {
                    erCode = 4;
                    erData = e.ToString();
                }
            });

            try
            {
                if (isServRes)
                {
                    ModbusModelDecoder(Mres);
                    ModbusModelRDY = true;
                    REQ_MODBUS_REGISTER();
                }
            }
            catch (Exception)
            {

            }

    }

    /// <summary>
    /// Rebuilds PowerCore.ModbusModelLIB with a blank entry at index 0 and each row at the index
    /// given by its own ID. The array gets a[1] + 1 slots, so IDs from 1 to a[1] fit, and
    /// ModbusModelnum is then recounted from the rows actually parsed. For example, a[1] = 3 with
    /// rows 1, 2 and 3 gives four slots and a final count of 3.
    /// </summary>
    static void ModbusModelDecoder(byte[] data)
    {

        // Requires at least nine bytes, more than the five the DSP decoders require.
        if (data.Length < 9) return;

        string[] a = TConvert.ConvertWebByte(data, kStruct.ConsData[18]);

        if (a.Length < 2) return;

        PowerCore.ModbusModelnum = ushort.Parse(a[1]);

        Array.Resize(ref PowerCore.ModbusModelLIB, PowerCore.ModbusModelnum + 1);

        PowerCore.ModbusModelLIB[0] = new PowerCore.tag_ModbusModelLIB(0);
        PowerCore.ModbusModelnum = 0;
        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 3)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                if (b.Length > 3)
                {
                    ushort id = ushort.Parse(b[0]);
                    PowerCore.ModbusModelLIB[id] = new PowerCore.tag_ModbusModelLIB(0);

                    PowerCore.ModbusModelLIB[id].ID = id;
                    PowerCore.ModbusModelLIB[id].ManufacturerID = ushort.Parse(b[1]);
                    PowerCore.ModbusModelLIB[id].DeviceName = b[2];
                    PowerCore.ModbusModelLIB[id].DeviceTypeID = ushort.Parse(b[3]);
                    PowerCore.ModbusModelnum++;
                }
            }
        }

    }

    static async void REQ_MODBUS_REGISTER()
    {

        NameValueCollection Mpost_data = new NameValueCollection();
        Mpost_data["OOP"] = kStruct.ConsData[19];

        var isServRes = false;
        byte[] Mres = new byte[0];

        await Task.Run(() =>
        {
            try
            {
                Mres = sendServer(Mpost_data);
                isServRes = true;
            }
            catch (Exception e)
            {
                erCode = 4;
                erData = e.ToString();
            }
        });

        try
        {
            if (isServRes)
            {
                ModbusRegisterDecoder(Mres);
                ModbusRegisterRDY = true;
                await REQ_MODBUS_REG_DETAIL();
            }
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Same layout as the model decoder, except rows are packed in arrival order from index 1
    /// instead of being placed by ID; slot 0 stays blank. ModbusRegisternum ends as the number of
    /// rows parsed, so the valid entries are 1 to ModbusRegisternum.
    /// </summary>
    static void ModbusRegisterDecoder(byte[] data)
    {
        if (data.Length < 7) return;

        string[] a = TConvert.ConvertWebByte(data, kStruct.ConsData[19]);

        if (a.Length < 2) return;

        int cnt = 0;

        PowerCore.ModbusRegisternum = ushort.Parse(a[1]);

        Array.Resize(ref PowerCore.ModbusRegisterLIB, PowerCore.ModbusRegisternum + 1);

        PowerCore.ModbusRegisterLIB[cnt] = new PowerCore.tag_ModbusRegisterLIB(0);
        cnt++;

        PowerCore.ModbusRegisternum = 0;

        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 3)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                if (b.Length > 9)
                {
                    PowerCore.ModbusRegisterLIB[cnt] = new PowerCore.tag_ModbusRegisterLIB(0);

                    PowerCore.ModbusRegisterLIB[cnt].ID = int.Parse(b[0]);
                    PowerCore.ModbusRegisterLIB[cnt].ModelID = ushort.Parse(b[1]);
                    PowerCore.ModbusRegisterLIB[cnt].RegisterAddress = ushort.Parse(b[2]);

                    PowerCore.ModbusRegisterLIB[cnt].RegisterSize = byte.Parse(b[3]);
                    PowerCore.ModbusRegisterLIB[cnt].RequestNum = byte.Parse(b[4]);
                    PowerCore.ModbusRegisterLIB[cnt].RegisterName = b[5];
                    PowerCore.ModbusRegisterLIB[cnt].UnitType = (PowerCoreUnitType)byte.Parse(b[6]);
                    PowerCore.ModbusRegisterLIB[cnt].DataType = (PowerCoreDataType)byte.Parse(b[7]);
                    PowerCore.ModbusRegisterLIB[cnt].Reslution = (PowerCoreReslution)byte.Parse(b[8]);
                    PowerCore.ModbusRegisterLIB[cnt].FunctionCode = (ModbusFunctionCode)byte.Parse(b[9]);
                    PowerCore.ModbusRegisterLIB[cnt].Enable = byte.Parse(b[10]);
                    PowerCore.ModbusRegisternum++;
                    cnt++;
                }
            }
        }

    }

    /// <summary>
    /// Returns a Task, so the register step awaits it and its try also covers this decode; the
    /// power-core file is written only after the details decode.
    /// </summary>
    static async Task REQ_MODBUS_REG_DETAIL()
    {

        NameValueCollection Mpost_data = new NameValueCollection();
        Mpost_data["OOP"] = kStruct.ConsData[21];

        var isServRes = false;
        byte[] Mres = new byte[0];

        await Task.Run(() =>
        {
            try
            {
                Mres = sendServer(Mpost_data);
                isServRes = true;
            }
            catch (Exception e)
            {
                erCode = 4;
                erData = e.ToString();
            }
        });

        try
        {
            if (isServRes)
            {
                ModbusRegisterDetailDecoder(Mres);
                SavePowerCoreFile();
            }
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Same packing as the register decoder: blank slot 0, rows from index 1 in arrival order, and
    /// a count recomputed from the rows parsed.
    /// </summary>
    static void ModbusRegisterDetailDecoder(byte[] data)
    {
        if (data.Length < 7) return;

        string[] a = TConvert.ConvertWebByte(data, kStruct.ConsData[21]);

        if (a.Length < 2) return;

        int cnt = 0;

        PowerCore.ModbusRegisterDetailnum = ushort.Parse(a[1]);

        Array.Resize(ref PowerCore.ModbusRegisterDetailLIB, PowerCore.ModbusRegisterDetailnum + 1);

        PowerCore.ModbusRegisterDetailLIB[cnt] = new PowerCore.tag_ModbusRegisterDetail(0);
        cnt++;

        PowerCore.ModbusRegisterDetailnum = 0;

        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 3)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                if (b.Length > 7)
                {
                    PowerCore.ModbusRegisterDetailLIB[cnt] = new PowerCore.tag_ModbusRegisterDetail(0);

                    PowerCore.ModbusRegisterDetailLIB[cnt].ID = int.Parse(b[0]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].RegisterID = int.Parse(b[1]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].DetailName = b[2];

                    PowerCore.ModbusRegisterDetailLIB[cnt].ByteNum = byte.Parse(b[3]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].UnitType = (PowerCoreUnitType)byte.Parse(b[4]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].DataType = (PowerCoreDataType)byte.Parse(b[5]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].Reslution = (PowerCoreReslution)byte.Parse(b[6]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].Enable = byte.Parse(b[7]);
                    PowerCore.ModbusRegisterDetailLIB[cnt].ShowMainPage = byte.Parse(b[8]);
                    PowerCore.ModbusRegisterDetailnum++;
                    cnt++;
                }
            }
        }

    }


    /// <summary>
    /// Serialises all PowerCore tables through TConvert.StackPowerCoreData, applies the key-3 file
    /// encoder and then advENcodeByte before writing. A failure to build the buffer skips the
    /// write; a failed write is ignored and the old file stays.
    /// </summary>
    static void SavePowerCoreFile()
    {
        string fileName = appPath + "/" + kStruct.ConsData[20];

        byte[] buff = new byte[0];
        try
        {
            buff = enCodeFileByte(TConvert.StackPowerCoreData(), 3);
        }
        catch (Exception)
        {
            return;
        }

        try
        {
            File.WriteAllBytes(fileName, advENcodeByte(buff));
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Reverses the save in opposite order: advDEcodeByte, then the key-3 pass, then
    /// DeStackPowerCoreData. Any error leaves whatever tables already existed.
    /// </summary>
    static void LoadPowerCoreFile()
    {
        string fileName = appPath + "/" + kStruct.ConsData[20];

        if (File.Exists(fileName))
        {
            try
            {
                TConvert.DeStackPowerCoreData(enCodeFileByte(advDEcodeByte(File.ReadAllBytes(fileName)), 3));
            }
            catch (Exception)
            {

            }
        }

    }

    /// <summary>
    /// Sets dataRDY once the serial, model and sub-model tables are ready and reports whether it
    /// did. It never clears dataRDY, and unlike CheckRDY it does not wait for the online config.
    /// </summary>
    public static Boolean CheckSearchRDY()
    {
        if (!DSPserialRDY) return false;
        if (!DSPmodelRDY) return false;
        if (!DSPsubModelRDY) return false;

        dataRDY = true;
        return true;
    }

    /// <summary>
    /// Writes the stack file the first time all four tables are ready. SaveStackFileRDY latches
    /// this, so later decodes that call CheckRDY again do not rewrite it; only direct SaveStackFile
    /// calls do.
    /// </summary>
    public static void CheckRDY()
    {
        if (DSPmodelRDY && DSPonlineConfigRDY && DSPsubModelRDY && DSPserialRDY)
        {
            if (!SaveStackFileRDY)
            {
                SaveStackFileRDY = true;
                SaveStackFile(false);
            }
        }
    }

    /// <summary>
    /// Writes TConvert.StackData with the key-7 encoder, replacing the whole file, and swallows any
    /// error; LoadStackFile reads it back with the same key.
    /// </summary>
    public static void SaveStackFile(Boolean getFWdata)
    {
        string fileName = appPath + "/" + kStruct.ConsData[17];

        try
        {
            if (getFWdata)
            {
                if (File.Exists(fileName))
                {
                    var ss = enCodeFileByte(File.ReadAllBytes(fileName), 7);
                }
            }

            byte[] buff = enCodeFileByte(TConvert.StackData(), 7);

            File.WriteAllBytes(fileName, buff);

        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Posts new sub-model and LED settings for one device, identified by the MAC, serial and model
    /// ID in DSPdata.arrDevice[devID], so devID must index that array. The reply is the refreshed
    /// online-config list and replaces DeviceOnlineCFG.
    /// </summary>
    public static async Task SaveOnlineCFG(int devID, byte subModel, byte LEDtype)
    {
        string MACstr = DSPdata.arrDevice[devID].devMACstring;
        string SN = DSPdata.arrDevice[devID].DSPsn;

        NameValueCollection post_data = new NameValueCollection();
        post_data["DOD"] = "akdaer";
        post_data["IOD"] = "asdfawecjv";
        post_data["PDC"] = MACstr;
        post_data["PDS"] = SN;
        post_data["DSO"] = DSPdata.arrDevice[devID].ModelData.ID.ToString();
        post_data["PDM"] = subModel.ToString();
        post_data["PDL"] = LEDtype.ToString();

        var res = new byte[0];
        var isServRes = false;

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);
                isServRes = true;
            }
            catch (Exception e)
            {
                erCode = 4;
                erData = e.ToString();
            }
        });

        if(isServRes)
        {
            OnlineConfigDecoder(res);
        }
    }

    public delegate void EventActivateCode(string cID, ServResponse res);
    /// <summary>
    /// Raised by ActivateUnlockCode with the submitted code and the reply status, or NON_STATE when
    /// the reply could not be used.
    /// </summary>
    public static event EventActivateCode evnActivateCode;

    public delegate void EventCheckCode(string cID, string sID);
    public static event EventCheckCode evnCheckUnlockCode;
    public static event EventCheckCode evnUnlockCodeSendResponse;



    /// <summary>
    /// Sends an unlock code with the current user and CPU ID, with the operation encoded in ucd;
    /// unsupported commands return before any request. The reply field a[1] becomes the status
    /// passed to evnActivateCode. On activation, a[2] picks which feature key is set to 1; on
    /// revoke, the code itself picks the key set to 0. Missing fields, parse failures and empty
    /// replies all raise evnActivateCode with NON_STATE.
    /// </summary>
    public static async Task ActivateUnlockCode(string code, ServResponse cmd)
    {

        NameValueCollection post_data = new NameValueCollection();
        post_data["MCDA"] = "djstdr";
        post_data["ulc"] = code;
        post_data["uid"] = ConfigService.GetUserData().ID.ToString();
        post_data["usn"] = ConfigService.GetUserData().user_name;
        post_data["ucp"] = CPUID_string;

        // The three operations differ only in the ucd value.
        if(cmd == ServResponse.ACTIVATE)
        {
            post_data["ucd"] = ((byte)'=').ToString();
        }
        else if(cmd == ServResponse.REVOKE)
        {
            post_data["ucd"] = ((byte)';').ToString();
        }
        else if(cmd == ServResponse.CHECKING)
        {
            post_data["ucd"] = ((byte)2).ToString();
        }
        else
        {
            return;
        }

        var res = new byte[0];

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);
            }
            catch (Exception)
            {
            }

        });

        try
        {
            string[] a = TConvert.ConvertWebByte(res, "djstdr");

            if(a.Length > 1)
            {
                byte getAddr = byte.Parse(a[1]);

                if(cmd == ServResponse.ACTIVATE)
                {
                    // An empty a[2] becomes 0, which matches none of the four feature values, so
                    // only the event is raised; a missing a[2] throws and the catch reports
                    // NON_STATE.
                    if (a[2] == "") a[2] = "0";
                    byte unlockVar = byte.Parse(a[2]);

                    if(unlockVar == 1)
                    {
                        ConfigService.SetValue(ConfigKey.PanelEQenable, "1");
                    }
                    else if (unlockVar == 2)
                    {
                        ConfigService.SetValue(ConfigKey.EQHUserEnable, "1");
                    }
                    else if (unlockVar == 3)
                    {
                        ConfigService.SetValue(ConfigKey.MultiPCenable, "1");
                    }
                    else if (unlockVar == 4)
                    {
                        ConfigService.SetValue(ConfigKey.EQHAdminEnable, "1");
                    }

                }
                else if(cmd == ServResponse.CHECKING)
                {
                    
                }
                else
                {
                    if (a[2] == "") a[2] = "0";
                    // For revoke, the key is chosen from code rather than from the reply, so a
                    // non-numeric code throws and ends in NON_STATE.
                    byte unlockVar = byte.Parse(code);

                    // The settings are left alone when the reply status is 68.
                    if (getAddr != 68)
                    {
                        if (unlockVar == 1)
                        {
                            ConfigService.SetValue(ConfigKey.PanelEQenable, "0");
                        }
                        else if (unlockVar == 2)
                        {
                            ConfigService.SetValue(ConfigKey.EQHUserEnable, "0");
                        }
                        else if (unlockVar == 3)
                        {
                            ConfigService.SetValue(ConfigKey.MultiPCenable, "0");
                        }
                        else if (unlockVar == 4)
                        {
                            ConfigService.SetValue(ConfigKey.EQHAdminEnable, "0");
                        }
                    }

                }

                if (evnActivateCode != null)
                {
                    // The numeric status from a[1] is cast straight to ServResponse.
                    evnActivateCode(code, (ServResponse)getAddr);
                }
            }
            else
            {
                if (evnActivateCode != null)
                {
                    evnActivateCode(code, ServResponse.NON_STATE);
                }
            }
        }
        catch (Exception)
        {
            if (evnActivateCode != null)
            {
                evnActivateCode(code, ServResponse.NON_STATE);
            }
        }

    }

    /// <summary>
    /// Restores the stack data written by SaveStackFile and rebuilds GPUID_string from
    /// kStruct.GPUID; any read or decode error is ignored and the defaults stay.
    /// </summary>
    static void LoadStackFile()
    {
        string fileName = appPath + "/" + kStruct.ConsData[17];

        if (File.Exists(fileName))
        {
            try
            {
                byte[] buff = enCodeFileByte(File.ReadAllBytes(fileName), 7);
                TConvert.DeStackData(buff);
                kStruct.GPUID_string = TConvert.GetStringFromGPU(kStruct.GPUID);
            }
            catch(Exception)
            {

            }
        }
    }



    /// <summary>
    /// Called for each discovered device. It records the MAC in LocalFileData and returns true only
    /// if that MAC was already known with the same model. A known MAC gets its connect count raised
    /// and, on a model mismatch, ModelState cleared. An unknown MAC is appended with count 1 and
    /// returns false.
    /// </summary>
    public static Boolean CheckDSPsearch(string mac, int modelID)
    {
        // Restarting the count here delays the next send. ServCheckTimer sends only when the count
        // passes five, so the send comes about three minutes after the last device report.
        ServCheckCount = 0;

        if(tmrServCheck != null && !tmrServCheck.Enabled)
        {
            tmrServCheck.Start();
        }

        Boolean match = false;
        bool have = false;
        int mCount = LocalFileData.Length;
        for (int i = 0; i < mCount; i++)
        {
            if(mac == LocalFileData[i].dsp_MAC)
            {
                have = true;
                LocalFileData[i].connectCount++;
                if (LocalFileData[i].ModelID == modelID)
                {
                    match = true;
                }
                else
                {
                    LocalFileData[i].ModelState = false;
                }
                break;
            }
        }
        if (!have)
        {
            // The list grows by one for each new MAC; MACs are compared as exact strings.
            Array.Resize(ref LocalFileData, mCount + 1);
            LocalFileData[mCount]= new tag_dsp_local_file();
            LocalFileData[mCount].dsp_MAC = mac;
            LocalFileData[mCount].dsp_SN = "";
            LocalFileData[mCount].connectCount = 1;
            LocalFileData[mCount].ModelID = modelID;
            LocalFileData[mCount].ModelState = true;
            LocalFileData[mCount].Status = 0;            
        }

        return match;
       
    }

    /// <summary>
    /// Counts 30 s ticks and sends the search records once the count passes five, doing nothing
    /// until DLL_StartupSuccess. Trace: ticks give 1, 2, 3, 4, 5; the sixth gives 6, which is over
    /// five and not 3, so it resets to 0 and sends.
    /// </summary>
    private static void ServCheckTimer(Object source, ElapsedEventArgs e)
    {
        if (!DLL_StartupSuccess) return;

        ServCheckCount++;

        if(ServCheckCount != 3 && ServCheckCount > 5)
        {
            ServCheckCount = 0;
        }

        if(ServCheckCount == 0)
        {
            try
            {
                Boolean sendAll = false;

                // Inside this branch the count is zero, so sendAll is true and every record is
                // sent, including those already marked complete.
                if(ServCheckCount == 0)
                {
                    sendAll = true;
                }

                SendDSPsearchFile(sendAll);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Restores LocalFileData when the header version equals kStruct.dspLocalFileVer; otherwise the
    /// list keeps its current contents. The layers are the reverse of SaveDSPsearchFile: the
    /// whole-buffer key-5 pass, then each record.
    /// </summary>
    static void LoadDSPsearchFile()
    {
        string fileName = "";
            fileName = appPath + "/" + kStruct.ConsData[12];
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_dsp_local_file));

        if (File.Exists(fileName))
        {
            byte[] buff = File.ReadAllBytes(fileName);

            buff = enCodeFileByte(buff, 5);

            if (buff.Length < headerSize) return;

            byte[] WaveData = new byte[headerSize];


            Array.Copy(buff, WaveData, headerSize);

            // This local shadows the static SelfDSPdb, so the serial-table header is not touched.
            tag_DSP_db SelfDSPdb = (tag_DSP_db)TConvert.BytesToStuct(WaveData, typeof(tag_DSP_db));

            if (SelfDSPdb.ver == kStruct.dspLocalFileVer)
            {
                Array.Resize(ref LocalFileData, SelfDSPdb.dsp_count);

                for (int i = 0; i < SelfDSPdb.dsp_count; i++)
                {
                    byte[] flashData = new byte[bodySize];
                    DataStruct.memcpy(buff, headerSize + (i * bodySize), flashData, 0, bodySize);
                    flashData = enCodeFileByte(flashData);

                    tag_dsp_local_file flash = (tag_dsp_local_file)TConvert.BytesToStuct(flashData, typeof(tag_dsp_local_file));

                    LocalFileData[i] = flash;
                }

                kDebug(DebugType.INITIAL, DebugSubType.INITIAL_NETWORK, "Stage 2.5.1 = LoadDSPsearchFile Load Complete DSP Count = " + SelfDSPdb.dsp_count);
            }

        }

    }

    /// <summary>
    /// Posts each record in order, awaiting each post before the next. With sendAll false, only
    /// records not yet SEND_COMPLETE are sent. The first network failure stops the loop and leaves
    /// the later records for the next run. After each reply the file is rewritten, so progress
    /// survives a restart.
    /// </summary>
    public static async void SendDSPsearchFile(Boolean sendAll)
    {
        int DSPcount = LocalFileData.Length;

        for (int i = 0; i < DSPcount; i++)
        {
            tag_dsp_local_file nowData = LocalFileData[i];
            if(nowData.Status != (byte)LocalFileSaveStatus.SEND_COMPLETE || sendAll)
            {
                            NameValueCollection post_data = new NameValueCollection();
                        post_data["RRD"] = kStruct.ConsData[4];
                        post_data["swt"] = kStruct.SWtype.ToString();
                        post_data["cnt"] = nowData.connectCount.ToString();
                        post_data["sn"] = nowData.dsp_SN;
                        post_data["mc"] = nowData.dsp_MAC;
                        post_data["mod"] = nowData.ModelID.ToString();
                        post_data["stat"] = nowData.Status.ToString();

                        byte[] ret = new byte[0];

                        var isServRes = false;

                        await Task.Run(() =>
                        {
                            try
                            {
                                ret = sendServer(post_data);
                                kStruct.OnlineRDY = true;
                                isServRes = true;
                            }
                            catch (Exception)
                            {
                                kStruct.OnlineRDY = false;
                            }
                        });

                        if (!isServRes) break;

                        try
                        {
                            if(ret != null && ret.Length != 0)
                            {
                                // Only a reply whose first byte is 8 marks the record complete;
                                // any other reply leaves it to be sent again.
                                if (ret[0] == 8)
                                {
                                    LocalFileData[i].Status = (byte)LocalFileSaveStatus.SEND_COMPLETE;
                                }
                            }

                            SaveDSPsearchFile();
                        }
                        catch (Exception) { }
            }


        }
    }

    /// <summary>
    /// Writes LocalFileData with a header holding dspLocalFileVer and the record count; each record
    /// is encoded on its own, then the whole buffer with key 5.
    /// </summary>
    static void SaveDSPsearchFile()
    {
        string fileName = "";
            fileName = appPath + "/" + kStruct.ConsData[12];
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_dsp_local_file));

        int num = LocalFileData.Length;
        byte[] buff = new byte[headerSize + (bodySize * num)];

        tag_DSP_db dbBuff = new tag_DSP_db();

        dbBuff.ver = kStruct.dspLocalFileVer;
        dbBuff.dsp_count = num;

        byte[] buffHeader = TConvert.StructToBytes(dbBuff);

        Array.Copy(buffHeader, 0, buff, 0, headerSize);

        for (int i = 0; i < num; i++)
        {
            Array.Copy(enCodeFileByte(TConvert.StructToBytes(LocalFileData[i])), 0, buff, headerSize + (bodySize * i), bodySize);
        }

        buff = enCodeFileByte(buff, 5);

        File.WriteAllBytes(fileName, buff);

    }

    /// <summary>
    /// Attaches the serial of device dspID to its search record, matched by MAC. A record still at
    /// NONE takes the serial and becomes MARK. A marked record becomes REMARK when its stored
    /// serial and the device serial are both non-empty and differ, and it keeps its old serial.
    /// Either change moves the record off SEND_COMPLETE, so the next send includes it; unknown MACs
    /// are ignored.
    /// </summary>
    public static void SetDSPsearchFile(int dspID)
    {
        int mCount = LocalFileData.Length;
        
        for (int i = 0; i < mCount; i++)
        {
            if (LocalFileData[i].dsp_MAC == DSPdata.arrDevice[dspID].devMACstring)
            {
                if(LocalFileData[i].Status == (byte)LocalFileSaveStatus.NONE)
                {
                    LocalFileData[i].dsp_SN = DSPdata.arrDevice[dspID].DSPsn;
                    LocalFileData[i].Status = (byte)LocalFileSaveStatus.MARK;
                }
                else
                {
                    if((LocalFileData[i].dsp_SN != DSPdata.arrDevice[dspID].DSPsn) && (LocalFileData[i].dsp_SN != "") && (DSPdata.arrDevice[dspID].DSPsn != ""))
                    {
                        LocalFileData[i].Status = (byte)LocalFileSaveStatus.REMARK;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Reads the internal list file, applies the whole-buffer pass, then the per-record pass to
    /// each of the dbBuff.dsp_count records in turn.
    /// </summary>
    public static void UpdateDSPlist()
    {
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_Internal_DSP_file));

        string fileName = appPath + "/" + kStruct.ConsData[10];

        if (File.Exists(fileName))
        {
            byte[] buff = File.ReadAllBytes(fileName);

            buff = enCodeFileByte(buff);

            if (buff.Length < headerSize) return;

            byte[] buffHeader = new byte[headerSize];


            Array.Copy(buff, buffHeader, headerSize);
            tag_DSP_db dbBuff = (tag_DSP_db)TConvert.BytesToStuct(buffHeader, typeof(tag_DSP_db));

            for (int i = 0; i < dbBuff.dsp_count; i++)
            {
                byte[] flashData = new byte[bodySize];
                DataStruct.memcpy(buff, headerSize + (i * bodySize), flashData, 0, bodySize);
                flashData = enCodeFileByte(flashData);
            }
        }

    }

    /// <summary>
    /// Starts at most one upload thread at a time and only while online; SendingDSPtoServ blocks
    /// overlapping starts until SaveDSPfile clears it.
    /// </summary>
    public static void SaveDSPtoServer()
    {
        if (!OnlineRDY) return;
        if (SendingDSPtoServ) return;
        SendingDSPtoServ = true;

        Thread myThread = new Thread(new ThreadStart(SaveDSPfile));
        myThread.Start();
    }

    /// <summary>
    /// Waits about 3 s, then polls every 10 ms, up to 1000 times, until every device has a serial.
    /// It then posts each device's serial, MAC, IP and model name one after another. The worst case
    /// is 3050 ms plus 1000 × 10 ms, about 13 s, after which it uploads whatever serials exist.
    /// </summary>
    static async void SaveDSPfile()
    {
        Thread.Sleep(3050);
        for (int i = 0; i < 1000; i++)
        {
            Boolean state = true;
            Thread.Sleep(10);
            for (int j = 0; j < DSPdata.devCount; j++)
            {
                if(DSPdata.arrDevice[j].DSPsn == "")
                {
                    state = false;
                }
            }
            if(state)
            {
                break;
            }
        }

        string fileName = appPath + "/" + kStruct.ConsData[11];

        if (!OnlineRDY) return;

        for(int i = 0; i < DSPdata.devCount; i++)
        {
                        NameValueCollection post_data = new NameValueCollection();
                    post_data["SND"] = kStruct.ConsData[3];
                    post_data["DSPsn"] = DSPdata.arrDevice[i].DSPsn;
                    post_data["devMACstring"] = DSPdata.arrDevice[i].devMACstring;
                    post_data["devIPstring"] = DSPdata.arrDevice[i].devIPstring;
                    post_data["ModelName"] = DSPdata.arrDevice[i].ModelData.ModelName;

            await Task.Run(() =>
            {
                try
                {
                    sendServer(post_data);
                    kStruct.OnlineRDY = true;

                }
                catch
                {
                    kStruct.OnlineRDY = false;
                }
            });

        }

        SendingDSPtoServ = false;
    }

    /// <summary>
    /// Starts a thread that posts one log entry once device startup has finished; without network
    /// nothing is started.
    /// </summary>
    public static void CreateServLOG()
    {
        if(!kStruct.NetworkRDY)
        {
            return;
        }

        Thread myThread = new Thread(new ThreadStart(createLOG));
        myThread.Start();
    }

    /// <summary>
    /// Polls with 1 ms sleeps, up to 6522 times, for DSP startup success or ClosedStart, then sends
    /// the log post unless the program is closing. If neither happens within the loop, the post is
    /// still sent.
    /// </summary>
    static async void createLOG()
    {
        for (int i = 0; i < 6522; i++)
        {
            Thread.Sleep(1);

            if(DSPdata.DSPtask.StartupRDY == kSTATE.Success || kStruct.ClosedStart)
            {
                break;
            }

        }

        if(kStruct.ClosedStart)
        {
            return;
        }

        NameValueCollection post_data = new NameValueCollection();
            post_data["LOG"] = kStruct.ConsData[7];

            await Task.Run(() =>
            {
                try
                {
                    sendServer(post_data);
                    kStruct.OnlineRDY = true;
                }
                catch
                {
                    kStruct.OnlineRDY = false;
                }
            });
    }


    /// <summary>
    /// Uploads the current settings of the device addressed by hdr as a compressed, Base64-encoded
    /// preset, together with user, manufacturer and model details. A successful post sets
    /// ServResData, and the reply is decoded as the device-preset list, so the local list reflects
    /// the server after the upload.
    /// </summary>
    public static async void UploadDevicePreset(tag_module_header hdr, string PresetID, string PresetName, byte state, string comment)
    {
        string encodedData = Convert.ToBase64String(TConvert.DataCompress(DSPdata.getDeviceData(hdr, 0)));

        kStruct.Device_Model myModel = DSPdata.GETmodelData(hdr);

        NameValueCollection post_data = new NameValueCollection();
        post_data["SDD"] = "sfs";
        post_data["user_id"] = ConfigService.GetUserData().ID.ToString();
        post_data["user_name"] = ConfigService.GetUserData().user_name;
        post_data["mf_id"] = UserManufacturer.id.ToString();
        post_data["preset_id"] = PresetID;
        post_data["preset_name"] = PresetName;
        post_data["comment"] = comment;
        post_data["Model_ID"] = myModel.ID.ToString();
        post_data["preset_status"] = state.ToString();
        post_data["BinaryData"] = encodedData;

        var res = new byte[0];
        var isServRes = false;

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);
                isServRes = true;
                            kStruct.OnlineRDY = true;
                            ServResData = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }
        });

        try
        {
            if (isServRes)
            {
                ManagePreset.DecodeDSPpreset(res);
            }
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Fetches the device-preset list. ServResData is set only after decoding, so
    /// WaitPresetServerResponse saves the preset file with the new data already in place; a decode
    /// error is swallowed and still sets the flag.
    /// </summary>
    public static async void REQ_DevicePreset()
    {
        NameValueCollection post_data = new NameValueCollection();
        post_data["SDD"] = "sff";

        var res = new byte[0];

        var isServRes = false;

        await Task.Run(() =>
        {
            try
            {
                res = SendServerWithTiming(post_data, "REQ_DevicePreset");
                isServRes = true;
                kStruct.OnlineRDY = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }
        });

        try
        {
            if (isServRes)
            {
                ManagePreset.DecodeDSPpreset(res);
            }
        }
        catch (Exception)
        {

        }

        if (isServRes) ServResData = true;

    }

    /// <summary>
    /// Raised once per GET_SERV_PresetData call, with Success only when all three preset requests
    /// answered in time.
    /// </summary>
    public static event TrigEVN evnPresetRES;

    /// <summary>
    /// Starts reqThread and polls ServResData every 1 ms, up to WaitServer times, running onSuccess
    /// on this thread on the first hit. The request methods are async void, so the thread ends at
    /// their first await, and polling the flag is how the end of the work is detected. Returns
    /// false on timeout; onSuccess is then skipped even if the data arrives later.
    /// </summary>
    static Boolean WaitPresetServerResponse(Thread reqThread, Action onSuccess, string reqName)
    {
        ServResData = false;
        reqThread.Start();

        var sw = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < WaitServer; i++)
        {
            Thread.Sleep(1);

            if (ServResData)
            {
                sw.Stop();
                onSuccess();
                return true;
            }
        }

        sw.Stop();
        return false;
    }

    /// <summary>
    /// Runs the manufacturer, speaker-preset and device-preset requests one after another, each
    /// with its own wait and save, and reports Success only when all three answered in time. When
    /// offline it reports Fail without sending anything.
    /// </summary>
    public static void GET_SERV_PresetData()
    {
        if (!OnlineRDY)
        {
            if (evnPresetRES != null)
            {
                evnPresetRES(kSTATE.Fail);
            }
            return;
        }

        int sCount = 0;
        if (WaitPresetServerResponse(new Thread(new ThreadStart(REQ_ManufacturerData)), SaveManufacturerFile, "GET_SERVER MANUFACTURER DATA")) sCount++;
        if (WaitPresetServerResponse(new Thread(new ThreadStart(REQ_SpeakerPreset)), ManagePreset.SavePresetFile, "GET_SERVER SPEAKER PRESET")) sCount++;
        if (WaitPresetServerResponse(new Thread(new ThreadStart(REQ_DevicePreset)), ManagePreset.SavePresetFile, "GET_SERVER DEVICE PRESET")) sCount++;

        kSTATE myState = kSTATE.Fail;
        if (sCount == 3) myState = kSTATE.Success;

        if (evnPresetRES != null)
        {
            evnPresetRES(myState);
        }
    }

    /// <summary>
    /// Uploads a speaker preset twice over, as dash-separated hex from BitConverter.ToString and as
    /// Base64 of the same bytes, with speaker type and size fixed at 0. The reply is decoded as the
    /// speaker-preset list.
    /// </summary>
    public static async void SaveSpeakerModel(string ModelID, string ModelName, int dspID, int presetStauts, string Comment, byte[] PresetData)
    {
        string hexOut = BitConverter.ToString(PresetData);
        string encodedData = Convert.ToBase64String(PresetData);


        NameValueCollection post_data = new NameValueCollection();
        post_data["SDL"] = "ssd";
        post_data["mf_id"] = UserManufacturer.id.ToString();
        post_data["Model_ID"] = ModelID;
        post_data["UserID"] = "";
        post_data["dspID"] = dspID.ToString();
        post_data["Model_name"] = ModelName;
        post_data["spk_type"] = "0";
        post_data["spk_size"] = "0";
        post_data["preset_status"] = presetStauts.ToString();
        post_data["comment"] = Comment;
        post_data["presetData"] = hexOut;
        post_data["BinaryData"] = encodedData;

        var res = new byte[0];
        var isServRes = false;

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);
                isServRes = true;
                kStruct.OnlineRDY = true;
                ServResData = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }
        });

        try
        {
            if (isServRes)
            {
                ManagePreset.DecodeSpeakerData(res);
            }
        }
        catch (Exception)
        {

        }


    }

    /// <summary>
    /// Reads the manufacturer list written by SaveManufacturerFile: plain struct bytes with no
    /// encoding or compression. A header version other than tag_manufacturer_ver leaves
    /// kStruct.Manufacturer unchanged.
    /// </summary>
    static void LoadManufacturerFile()
    {
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_manufacturer));

        string fileName = appPath + "/" + kStruct.pgmManufacturerFile;

        if (File.Exists(fileName))
        {
            byte[] buff = File.ReadAllBytes(fileName);

            byte[] buffHeader = new byte[headerSize];

            Array.Copy(buff, buffHeader, headerSize);
            tag_DSP_db dbBuff = new tag_DSP_db();
            dbBuff = (tag_DSP_db)TConvert.BytesToStuct(buffHeader, typeof(tag_DSP_db));
            if (dbBuff.ver != kStruct.tag_manufacturer_ver)
            {
                return;
            }
            kStruct.Manufacturer = new tag_manufacturer[dbBuff.dsp_count];

            for(int i = 0; i < dbBuff.dsp_count; i++)
            {
                byte[] buffBody = new byte[bodySize];

                Array.Copy(buff, headerSize + (i * bodySize), buffBody, 0, bodySize);
                kStruct.Manufacturer[i] = new tag_manufacturer();
                kStruct.Manufacturer[i] = (tag_manufacturer)TConvert.BytesToStuct(buffBody, typeof(tag_manufacturer));
            }
        }

    }

    /// <summary>
    /// Writes kStruct.Manufacturer as a header with the current version and count, followed by one
    /// fixed-size record per entry.
    /// </summary>
    static void SaveManufacturerFile()
    {
        int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_DSP_db));
        int bodySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_manufacturer));

        tag_DSP_db dbBuff = new tag_DSP_db();

        dbBuff.dsp_count = kStruct.Manufacturer.Length;
        dbBuff.ver = kStruct.tag_manufacturer_ver;

        byte[] dbBuffIn = TConvert.StructToBytes(dbBuff);

        byte[] buff = new byte[headerSize + (bodySize * dbBuff.dsp_count)];

        Array.Copy(dbBuffIn, 0, buff, 0, headerSize);

        for(int i = 0; i < dbBuff.dsp_count; i++)
        {
            byte[] dbBuffInBody = TConvert.StructToBytes(kStruct.Manufacturer[i]);
            Array.Copy(dbBuffInBody, 0, buff, headerSize + (i * bodySize), bodySize);
        }

        System.IO.File.WriteAllBytes(appPath + "/" + kStruct.pgmManufacturerFile, buff);

    }

    /// <summary>
    /// Fetches the speaker-preset list and sets ServResData only after decoding, so the waiting
    /// caller saves the preset file with the new data.
    /// </summary>
    static async void REQ_SpeakerPreset()
    {
        NameValueCollection post_data = new NameValueCollection();
        post_data["SDL"] = "rjd";

        var res = new byte[0];
        var isServRes = false;

        await Task.Run(() =>
        {
            try
            {
                res = SendServerWithTiming(post_data, "REQ_SpeakerPreset");
                isServRes = true;
                kStruct.OnlineRDY = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }
        });

        try
        {
            if (isServRes)
            {
                ManagePreset.DecodeSpeakerData(res);
            }
        }
        catch (Exception)
        {

        }

        if (isServRes) ServResData = true;

    }

    /// <summary>
    /// Starts the dealer manufacturer request and waits up to 1000 one-millisecond sleeps for
    /// ServResData, returning on timeout too. REQ_UserMFdata sets the flag right after the post and
    /// before decoding, so this wait can end before UserManufacturer is filled.
    /// </summary>
    public static void GET_SERV_UserMFdata()
    {
        ServResData = false;

        Thread myThread = new Thread(new ThreadStart(REQ_UserMFdata));
        myThread.Start();

        for (int i = 0; i < 1000; i++)
        {
            Thread.Sleep(1);

            if (ServResData)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Posts and then decodes the list inside the same pool task, and only afterwards sets
    /// ServResData, so the waiter's SaveManufacturerFile writes the fresh list. On a failed post
    /// the empty reply still reaches the decoder, whose error is swallowed.
    /// </summary>
    static async void REQ_ManufacturerData()
    {
        var res = new byte[0];
        var isServRes = false;

        NameValueCollection post_data = new NameValueCollection();
        post_data["ADB"] = "slt";
        await Task.Run(() =>
        {
            try
            {
                res = SendServerWithTiming(post_data, "REQ_ManufacturerData");
                kStruct.OnlineRDY = true;
                isServRes = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }

            try
            {
                DecodeManufacturerData(res, "arghae");
            }
            catch (Exception)
            { }

            if (isServRes) ServResData = true;

        });


    }

    /// <summary>
    /// a[1] sizes kStruct.Manufacturer, and rows follow from a[2]. Each field longer than two
    /// characters is split into id, full name, present name, preset count and two state bytes. The
    /// slot index advances for every field, including short ones that are skipped, so a short field
    /// leaves its slot empty.
    /// </summary>
    private static void DecodeManufacturerData(byte[] data, string pwd)
    {
        string[] a = TConvert.ConvertWebByte(data, pwd);

        if (a.Length == 0) return;

        kStruct.Manufacturer = new tag_manufacturer[int.Parse(a[1])];

        int cnt = 0;

        for (int i = 2; i < a.Length; i++)
        {
            if (a[i].Length > 2)
            {
                string[] b = TConvert.ConvertWebByte(a[i]);
                {

                    kStruct.Manufacturer[cnt] = new tag_manufacturer();

                    kStruct.Manufacturer[cnt].id = int.Parse(b[0]);
                    kStruct.Manufacturer[cnt].FullName = b[1];
                    kStruct.Manufacturer[cnt].PresentName = b[2];
                    kStruct.Manufacturer[cnt].PresetCount = int.Parse(b[3]);
                    kStruct.Manufacturer[cnt].Visible = (kSTATE)byte.Parse(b[4]);
                    kStruct.Manufacturer[cnt].ManufacturerState = (kSTATE)byte.Parse(b[5]);
                }
            }
            cnt++;
        }

    }

    static async void REQ_UserMFdata()
    {
        var res = new byte[0];

        NameValueCollection post_data = new NameValueCollection();
        post_data["ADB"] = "sls";

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);

                kStruct.OnlineRDY = true;
                ServResData = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }

        });

        try
        {
            // Replies of eight bytes or fewer are ignored, including the empty array left by a
            // failed post.
            if (res.Length > 8)
            {
                DecoderUserMFdata(res, "gsmfwod");
            }
        }
        catch (Exception) { }

    }

    /// <summary>
    /// Updates kStruct.UserManufacturer field by field; a reply with fewer than five fields throws
    /// into the caller's catch after the earlier fields have been written.
    /// </summary>
    private static void DecoderUserMFdata(byte[] data, string pwd)
    {
        string[] a = TConvert.ConvertWebByte(data, pwd);

        if (a.Length == 0) return;

                kStruct.UserManufacturer.id = int.Parse(a[1]);
                kStruct.UserManufacturer.FullName = DecodeUTF8(a[2]);
                kStruct.UserManufacturer.PresentName = DecodeUTF8(a[3]);
                kStruct.UserManufacturer.create_user = int.Parse(a[4]);

    }

    /// <summary>
    /// Returns the text unchanged, so the server fields reach UserManufacturer exactly as
    /// ConvertWebByte produced them.
    /// </summary>
    public static string DecodeUTF8(string source)
    {
        return source;
    }

    /// <summary>
    /// Returns 1 when the server confirms the login, and 0 otherwise, including when offline or
    /// when decoding throws. kStruct.OnlineRDY, set by the post itself, decides whether decoding is
    /// tried.
    /// </summary>
    public static async Task<byte> CheckUserlogin(string user, string passwd)
    {
        NameValueCollection post_data = new NameValueCollection();
        post_data["PEC"] = "chr";
        post_data["usr"] = user;
        post_data["pwd"] = passwd;
        var res = new byte[0];

        await Task.Run(() =>
        {
            try
            {
                res = sendServer(post_data);

                kStruct.OnlineRDY = true;
            }
            catch (Exception)
            {
                kStruct.OnlineRDY = false;
            }

        });

        if (!kStruct.OnlineRDY) return 0;

        try
        {
            return DecoderUserLogin(res, user, passwd);
        }
        catch(Exception)
        {

        }

        return 0;
    }

    /// <summary>
    /// Accepts the reply only when it echoes the password in a[0] and the user name in a[5], and
    /// a[1] is exactly the single digit 1; anything else logs the user out. On success it copies
    /// id, class, type, client id and manufacturer id into the stored user, enables EQH for type
    /// values of 5 and above, fetches dealer manufacturer data, saves the config and tells ConnDSP
    /// to refresh user data.
    /// </summary>
    private static byte DecoderUserLogin(byte[] data, string user, string pwd)
    {
        string[] a = TConvert.ConvertWebByte(data, pwd);

        if (a.Length == 0)
        {
            UserLogout();
            return 0;
        }

        // The one-character check rejects values such as 01 that int.Parse would also read as 1.
        if (a[0] == pwd && a[5] == user && a[1].Length == 1 && int.Parse(a[1]) == 1)
        {
            kStruct.tag_UserData nowUser = ConfigService.GetUserData();
            nowUser.ID = Convert.ToInt32(a[7]);
            nowUser.user_name = a[5];
            nowUser.user_class = (USER_CLASS)(byte)int.Parse(a[3]);
            nowUser.user_type = (USER_TYPE)(byte)int.Parse(a[4]);
            nowUser.client_id = a[6];
            nowUser.ManufacturerID = Convert.ToInt32(a[8]);
            ConfigService.UpdateUserData(nowUser);

            if (int.Parse(a[4]) >= 5) EnableEQH = true;

            if (ConfigService.GetUserData().user_type == USER_TYPE.DEALER)
            {
                // Blocks for up to about a second while the dealer's manufacturer data is
                // requested.
                GET_SERV_UserMFdata();
            }

            ConfigService.Save();
            ConnDSP.frmRes = Frm_Responce.UPDATE_USER_DATA;

            return 1;
        }

        UserLogout();
        return 0;
    }

    /// <summary>
    /// Resets the stored user and the dealer manufacturer to empty values, saves, and sends ConnDSP
    /// the same update signal that a successful login sends.
    /// </summary>
    public static void UserLogout()
    {
        ConfigService.UpdateUserData(new tag_UserData(0));
        UserManufacturer = new tag_manufacturer();
        ConfigService.Save();
        ConnDSP.frmRes = Frm_Responce.UPDATE_USER_DATA;
    }

    /// <summary>
    /// Returns an empty array for every devID.
    /// </summary>
    public static byte[] CreateDevicePreset(int devID)
    {
        return new byte[0];
    }

}
}
