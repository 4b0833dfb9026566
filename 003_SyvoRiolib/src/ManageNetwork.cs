/*
 * Discovers the host's IPv4 network adapters, picks one as CurrentAdapter, and derives the
 * broadcast address and local PC data from it before the UDP and TCP links start.
 * InitializeNetwork runs the sequence on a pool thread: adapter enumeration (with a two-second
 * limit and a host-name fallback), then selection by software type, then a readiness check. Each
 * step runs only if the previous one returned an empty string. All state is static and shared,
 * chiefly networkAdapters, CurrentAdapter and the inherited NetworkRDY flag, which the selection
 * steps set and the later steps read. StartNetworkConnection belongs after a successful
 * initialization, since it does nothing while NetworkRDY is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class ManageNetwork : kStruct
    {
        /// <summary>
        /// Adapters gathered by net_adapters and GetLocalIPv4 and deduplicated through
        /// DrawNetworkAdapters; SetNetworkState clears the list.
        /// </summary>
        public static List<tag_network> networkAdapters = new List<tag_network>();
        /// <summary>
        /// The selected adapter, whose address, mask and MAC feed SetPcdataNetwork; it keeps its
        /// earlier value when no selection rule matches.
        /// </summary>
        public static tag_network CurrentAdapter = new tag_network("0.0.0.0");

        public static int InterfaceCount { get { return networkAdapters.Count; } }
        /// <summary>
        /// Recomputed by SetPcdataNetwork from the selected adapter's address and mask.
        /// </summary>
        public static string boardcastIP = "192.168.1.255";
        /// <summary>
        /// Mask bytes of the selected adapter, written by SetPcdataNetwork.
        /// </summary>
        public static byte[] HostSubnetByte = new byte[4];

        static bool isNet_adaptor = true;
        private static Timer? LoopTimmer;
        private static Thread? UDPdspThread;
        private static Thread? UDPpcThread;
        /// <summary>
        /// Counter bumped for each adapter added in DrawNetworkAdapters and for each state change
        /// in SetNetworkState(bool, string).
        /// </summary>
        public static int NetworkResponse = 0;
        /// <summary>
        /// True while InitializeNetwork runs, so the timer callback returns early.
        /// </summary>
        private static bool isInitialNetwork = false;
        /// <summary>
        /// Set when adapter enumeration times out; the first timer tick after initialization then
        /// disposes the timer.
        /// </summary>
        private static bool isNICerror = false;
        /// <summary>
        /// Period in milliseconds, read when InitializeNetwork creates the timer; changing it later
        /// does not alter a timer that is already running.
        /// </summary>
        private static int tmrPeriod = 1000;
        /// <summary>
        /// Does nothing during initialization; once a NIC timeout has been flagged it disposes
        /// LoopTimmer, so no further ticks arrive.
        /// </summary>
        static async void LoopTimmerFunction(Object? timerState)
        {
            if (isInitialNetwork) return;

            if (isNICerror)
            {
                LoopTimmer.Dispose();
                return;
            }
        }

        #region :===  Initialize Network Interface ===========================================
        /// <summary>
        /// Returns the first non-empty error text from the three steps, or an empty string. The
        /// Finish or Error report depends only on NetworkRDY, so a failing CheckPCdata on a ready
        /// network still reports Finish.
        /// </summary>
        public static async Task<string> InitializeNetwork()
        {
            ReportCoreProc(kStartupOrder.Initial_Network, ProcessState.Start);

            string ret = "";
            // Set before the timer is created, because a due time of 0 fires the first callback at
            // once and that callback must see initialization in progress.
            isInitialNetwork = true;
            LoopTimmer = new Timer(LoopTimmerFunction, null, 0, tmrPeriod);

            await Task.Run(async () =>
            {
                isInitialNetwork = true;
                ret = await GetAdapterInterface(true);
                if (ret == "") ret = SetAdapterInterface(SWtype);
                if (ret == "") ret = CheckAdapterInterface();

                if (NetworkRDY) ReportCoreProc(kStartupOrder.Initial_Network, ProcessState.Finish);
                else ReportCoreProc(kStartupOrder.Initial_Network, ProcessState.Error);

                isInitialNetwork = false;
            });
            return ret;
        }

        /// <summary>
        /// Enumerates adapters through net_adapters and stops waiting after two seconds. On
        /// TimeoutException it flags isNICerror and registers the host-name addresses instead. The
        /// result of GetLocalIPv4 is discarded, so a timeout leaves ret empty and initialization
        /// continues. WaitAsync ends only the waiting, not the enumeration task itself.
        /// </summary>
        private static async Task<string> GetAdapterInterface(bool deb)
        {
            string ret = "";
            if (isNet_adaptor || SWtype != SoftwareType.DSMobile_iOS)
            {
                try
                {
                    ret = await net_adapters(deb).WaitAsync(TimeSpan.FromSeconds(2));
                }
                catch (TimeoutException)
                {
                    isNICerror = true;
                    GetLocalIPv4();
                }
            }
            else GetLocalIPv4();

            ProcBar.INCtab();

            if (ret != "") return ret;
            return ret;
        }

        #region :--- for DSpilot ----
        /// <summary>
        /// Builds one tag_network for each interface that supports IPv4 and passes it to
        /// DrawNetworkAdapters, which decides whether it is added; returns an empty string.
        /// </summary>
        public static async Task<string> net_adapters(bool deb)
        {
            await Task.Run(() =>
            {
                foreach (NetworkInterface nics in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nics.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        tag_network ip= default;
                        // Four zero bytes remain when the interface has no IPv4 unicast address.
                        ip.IPbyte = new byte[4];

                        IPInterfaceProperties nicProps = nics.GetIPProperties();
                        PhysicalAddress add = nics.GetPhysicalAddress();
                        ip.MAC = add.GetAddressBytes();
                        // A MAC that is not six bytes long, such as an empty one, becomes six zero
                        // bytes, so the formatted string always has six pairs.
                        if (ip.MAC.Length != 6) ip.MAC = new byte[6];
                        // Formats upper-case hex pairs joined by colons; for example, bytes 00 1A
                        // 2B 3C 4D 5E give "00:1A:2B:3C:4D:5E".
                        ip.MACstring = string.Join(":", ip.MAC.Select((z) => z.ToString("X2")).ToArray());
                        ip.Speed = nics.Speed;
                        ip.AdapterName = nics.Name;
                        ip.AdapterDescription = nics.Description;
                        ip.OperationalStatus = nics.OperationalStatus;
                        // Each IPv4 address overwrites the previous one, so when there are several
                        // the last in the list is kept.
                        foreach (UnicastIPAddressInformation addrInfo in nicProps.UnicastAddresses)
                        {
                            if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ip.IP = addrInfo.Address;
                                ip.IPbyte = addrInfo.Address.GetAddressBytes();
                                ip.ipString = addrInfo.Address.ToString();
                                ip.subNetString = addrInfo.IPv4Mask.ToString();
                            }
                        }
                        // Interface types not listed map to NonType, which the type-based scans in
                        // WindowsSetnetwork and MobileSetnetwork skip.
                        switch (nics.NetworkInterfaceType)
                        {
                            case NetworkInterfaceType.Wireless80211:    ip.iType = Interface_Type.Wlan;     break;
                            case NetworkInterfaceType.Ethernet:         ip.iType = Interface_Type.LAN;      break;
                            case NetworkInterfaceType.GigabitEthernet:  ip.iType = Interface_Type.GbLAN;    break;
                            case NetworkInterfaceType.Loopback:         ip.iType = Interface_Type.Loopback; break;
                            case NetworkInterfaceType.Tunnel:           ip.iType = Interface_Type.Tunnel; break;
                            default:                                    ip.iType = Interface_Type.NonType; break;
                        }
                        DrawNetworkAdapters(ip);
                    }
                }
            });
            return "";
        }

        private static IPAddress GetLocalIP()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            return IPAddress.Any;
        }

        /// <summary>
        /// Registers every IPv4 address resolved for the host name as an adapter entry, marking
        /// loopback ones with DefaultMAC. Returns "Not Found" after a pass without exceptions, and
        /// "Error: " plus the message when resolution throws.
        /// </summary>
        public static string GetLocalIPv4()
        {
            try
            {
                IPAddress[] ip = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (IPAddress address in ip)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        tag_network ip2 = new(address);
                        if (IPAddress.IsLoopback(address)) { ip2.iType = Interface_Type.Loopback; ip2.MACstring = DefaultMAC; }
                        ip2.AdapterDescription = "Local IPv4 Address";
                        DrawNetworkAdapters(ip2);
                    }
                }
            }

            catch (Exception e)
            {
                return "Error: " + e.Message;
            }
            return "Not Found";
        }
        #endregion


        /// <summary>
        /// Chooses the adapter by software type, then fills the PC data from it. DSPICO and Factory
        /// use WindowsSetnetwork; the mobile types and DigitDspX use MobileSetnetwork; any other
        /// type skips selection and depends on NetworkRDY already being set. Each failure returns
        /// its own text starting with "Error:".
        /// </summary>
        private static string SetAdapterInterface(SoftwareType uiType)
        {
            if ((uiType == SoftwareType.DSPICO ) || uiType == SoftwareType.Factory)
            {
                try
                {
                    WindowsSetnetwork();
                    ProcBar.INCtab();
                }
                catch (Exception e)
                {
                    return "Error: nw-w " + e.Message;
                }
            }
            else if (uiType == SoftwareType.DSMobile_Androaid || uiType == SoftwareType.DSMobile_iOS || uiType == SoftwareType.DigitDspX)
            {
                try
                {
                    MobileSetnetwork();
                    ProcBar.INCtab();
                }
                catch (Exception e)
                {
                    return "Error: nw-m " + e.Message;
                }
            }

            // Selection can end without setting NetworkRDY, for example with an empty adapter
            // list; SetPcdataNetwork is then not reached.
            if (NetworkRDY==false)
                return "Error: nne Network Not rdy";

            try
            {
                SetPcdataNetwork(CurrentAdapter);
                ProcBar.INCtab();
            }
            catch (Exception e)
            {
                return "Error: nwi " + e.Message;
            }
            return "";
        }


        /// <summary>
        /// Selection order: first the adapter whose MAC equals the configured InterfaceMAC;
        /// otherwise a LAN, Wlan or GbLAN adapter in 192.168.x.x, then one in 169.254.x.x;
        /// otherwise the first entry that is neither loopback nor 127.x, or entry 0 if none
        /// qualifies. NetworkRDY becomes true whenever at least one adapter exists.
        /// </summary>
        private static void WindowsSetnetwork()
        {
            string mac = ConfigService.GetString(ConfigKey.InterfaceMAC);
            for (byte i = 0; i < InterfaceCount; i++)   //안에서 고정된 넷어댑터 자리있으면
            {
                // A configured value equal to DefaultMAC is accepted only on a loopback entry.
                if (mac == networkAdapters[i].MACstring && (mac != DefaultMAC || networkAdapters[i].iType == Interface_Type.Loopback))
                {
                    CurrentAdapter = new tag_network(networkAdapters[i]);
                    NetworkRDY = true;
                    return;
                }
            }
            // With no adapters, NetworkRDY is left unchanged and CurrentAdapter keeps its earlier
            // value.
            if (InterfaceCount == 0) return;
            int find = -1;
            for (byte j = 0; j < InterfaceCount; j++)
            {
                for (byte i = 0; i < InterfaceCount; i++)
                {   // ehternet GiGabit //
                    switch (networkAdapters[i].iType)
                    {
                        case Interface_Type.LAN:
                        case Interface_Type.Wlan:
                        case Interface_Type.GbLAN:
                            {
                                if (networkAdapters[i].IPbyte[0] == 192 && networkAdapters[i].IPbyte[1] == 168)
                                {
                                    find = i;
                                }
                            }
                            break;
                    }
                }
                if (find >= 0) break;
                for (byte i = 0; i < InterfaceCount; i++)
                {
                    // Checked at the top of each pass, so this scan stops right after the first
                    // 169.254 match, unlike the 192.168 scan.
                    if (find >= 0) break;
                    switch (networkAdapters[i].iType)
                    {
                        case Interface_Type.LAN:
                        case Interface_Type.Wlan:
                        case Interface_Type.GbLAN:
                            {
                                if (networkAdapters[i].IPbyte[0] == 169 && networkAdapters[i].IPbyte[1] == 254)
                                {
                                    find = i;
                                }
                            }
                            break;
                    }
                }
                if (find >= 0) break;
            }
            // FindIndex returns -1 when every entry is loopback or 127.x, and Math.Max turns that
            // into index 0.
            if (find < 0) find = Math.Max(0, networkAdapters.FindIndex(n => n.iType != Interface_Type.Loopback && n.IPbyte[0] != 127));
            CurrentAdapter = new tag_network(networkAdapters[find]);
            NetworkRDY = true; return;
        }

        /// <summary>
        /// Scans in list order and selects the first adapter whose name is in the first name set.
        /// Names in the second set, or MauiOnlineRDY reporting INTERNET, mark the network ready
        /// without selecting an adapter. Without a named match, the first Wlan, LAN or GbLAN entry
        /// is selected. If none exists, CurrentAdapter keeps its previous value while NetworkRDY
        /// may already be true.
        /// </summary>
        private static void MobileSetnetwork()
        {
            int adapterCount = InterfaceCount;
            bool found = false;
            for (byte i = 0; i < adapterCount; i++)
            {
                if (networkAdapters[i].AdapterName == "en0" || networkAdapters[i].AdapterName == "ap0" ||
                    networkAdapters[i].AdapterName == "wlan0" || networkAdapters[i].AdapterName == "eth0" ||
                    networkAdapters[i].AdapterName == "en1" || networkAdapters[i].AdapterName == "ap1" ||
                    networkAdapters[i].AdapterName == "wlan1" || networkAdapters[i].AdapterName == "eth1") //Wifi Hotspot //
                {
                    CurrentAdapter = new tag_network(networkAdapters[i]);
                    found = true;
                    NetworkRDY = true;
                    return;
                }
                else if (networkAdapters[i].AdapterName == "ccmni0" || networkAdapters[i].AdapterName == "ccmni1" || networkAdapters[i].AdapterName == "ccmni2" ||
                    networkAdapters[i].AdapterName == "rmnet0" || networkAdapters[i].AdapterName == "rmnet1" || networkAdapters[i].AdapterName == "rmnet2" ||
                    networkAdapters[i].AdapterName == "rmnet_data0" || networkAdapters[i].AdapterName == "rmnet_data1" || networkAdapters[i].AdapterName == "rmnet_data2" ||
                    networkAdapters[i].AdapterName == "pdp_ip0")
                {
                    NetworkRDY = true; //cellular network //
                }
            }
            if (MauiOnlineRDY == NetworkAccessType.INTERNET) NetworkRDY = true; //Maui Online Check; Wifi or Moblile data

            if (found == false)
            {
                for (byte i = 0; i < adapterCount; i++)
                {
                    switch (networkAdapters[i].iType)
                    {
                        case Interface_Type.Wlan:
                        case Interface_Type.LAN:
                        case Interface_Type.GbLAN:
                            CurrentAdapter = new tag_network(networkAdapters[i]);
                            NetworkRDY = true;
                            return;
                    }
                }

            }
        }

        private static void SetPcdataNetwork(tag_network InterfaceSel)
        {
            string[] ip = CurrentAdapter.ipString.Split('.');
            string[] subNet = CurrentAdapter.subNetString.Split('.');
            string[] br_ip = new string[4];

            for (int i = 0; i < 4; i++)
            {
                HostSubnetByte[i] = byte.Parse(subNet[i]);
                if (subNet[i] == "0") br_ip[i] = "255";
                else br_ip[i] = ip[i];
            }
            boardcastIP = br_ip[0] + "." + br_ip[1] + "." + br_ip[2] + "." + br_ip[3];
            ConnPC.MyPCdata.MAC = CurrentAdapter.MAC;
            ConnPC.MyPCdata.MACstring = CurrentAdapter.MACstring;
            if (ConnPC.MyPCdata.MACstring == null) ConnPC.MyPCdata.MACstring = "";
            ConnPC.MyPCdata.Name = Environment.MachineName;
            ConnPC.MyPCdata.ipString = CurrentAdapter.ipString;
            if (ConnPC.MyPCdata.ipString == null) ConnPC.MyPCdata.ipString = "";
            ConnPC.MyPCdata.GPUID = GPUID;
            ConnPC.boardcastIP = CurrentAdapter.IPbyte[0].ToString() + "." + CurrentAdapter.IPbyte[1].ToString() + "." + CurrentAdapter.IPbyte[2].ToString() + ".255";

        }
        /// <summary>
        /// Validates the filled PC data when the network is ready; otherwise it records erCode 8,
        /// sets ConnPC.tcpDisableNetwork and returns a not-ready message.
        /// </summary>
        private static string CheckAdapterInterface()
        {
            if (NetworkRDY)
            {
                try
                {
                    ConnPC.CheckPCdata(ConnPC.MyPCdata);
                }
                catch (Exception e)
                {
                    return "Error: nwr " + e.Message;
                }
            }
            else
            {
                erCode = 8;
                ConnPC.tcpDisableNetwork = true;
                return "ManageNetwork Not Ready";
            }
            return "";
        }
        #endregion

        /// <summary>
        /// Starts the UDP links to DSP and PC, then TCP to PC, then the DAP connection where it
        /// applies. When the network is not ready it returns an empty string and reports nothing.
        /// </summary>
        public static async Task<string> StartNetworkConnection()
        {
            if (NetworkRDY == false) return "";
            ReportCoreProc(kStartupOrder.Startup_Network, ProcessState.Start);
            // On the mobile types each UDPconnect runs on its own background thread and is not
            // awaited, so the method moves on to TCP at once; background threads do not keep the
            // process alive.
            if (SWtype == SoftwareType.DSMobile_Androaid || SWtype == SoftwareType.DSMobile_iOS)
            {
                UDPdspThread = new Thread(SyvoRio.lib.ConnDSP.UDPconnect);
                UDPdspThread.IsBackground = true;
                UDPdspThread.Start();

                UDPpcThread = new Thread(SyvoRio.lib.ConnPC.UDPconnect);
                UDPpcThread.IsBackground = true;
                UDPpcThread.Start();
            }
            else
            {
                 // On the other types the two UDPconnect calls run one after the other on a pool
                 // thread, and TCP starts only after both return.
                 await Task.Run(() =>
                {
                    ConnDSP.UDPconnect();
                    ConnPC.UDPconnect();
                });
            }
            await Task.Run(() => { ConnPC.TCPconnect(); });

            
            // The DAP connection starts only for DSPICO or Factory with DanteEnable set, on a
            // background thread that is not awaited.
            if(SWtype == SoftwareType.DSPICO || SWtype == SoftwareType.Factory)
            { if(DanteEnable)
                    { Thread DantaConn = new Thread(SyvoRio.lib.Dnet.DAPconnect);
                        DantaConn.IsBackground = true;
                        DantaConn.Start();
                    }
            }

            ReportCoreProc(kStartupOrder.Startup_Network, ProcessState.Finish);
            return "Network Connection Started";
        }


        #region ::: private Function :::==================================================================
        /// <summary>
        /// Adds nw unless an equivalent entry exists. An entry with the same ipString is replaced
        /// by nw only when it has Speed 0 and an empty description; either way nw is not added as a
        /// new entry. An entry with a different address but the same MAC and type also blocks nw,
        /// except when the MAC is all zeros, so adapters without a MAC are all kept. Each addition
        /// bumps NetworkResponse.
        /// </summary>
        private static void DrawNetworkAdapters(tag_network nw)
        {
            bool regist = true;
            for (int i = 0; i < InterfaceCount; i++)
            {
                if (networkAdapters[i].ipString == nw.ipString)
                {
                    if (networkAdapters[i].Speed == 0 && networkAdapters[i].AdapterDescription == "")
                        networkAdapters[i] = new tag_network(nw);
                    regist = false;
                    break;
                }
                else if (networkAdapters[i].MACstring == nw.MACstring)
                {
                    if (networkAdapters[i].iType == nw.iType && nw.MACstring != "00:00:00:00:00:00")
                    {
                        regist = false;
                        break;
                    }
                }
            }
            if (regist)
            {
                networkAdapters.Add(nw);
                NetworkResponse++;
            }
        }
        #endregion

        #region ::: MasterMode: Connedtion List Check :::========================================================
        public static bool CheckIPsubnet(string ip)
        {
            if (NetworkRDY == false) return false;
            if (ip == null) return false;
            if (ip == "") return false;
            if (ip == "0") return false;
            if (ip == ConnDSP.MultIP) return true;
            string[] text = ip.Split('.');
            int count = text.Length;
            if (count < 4) return false;
            byte[] devIP = new byte[count];
            byte.TryParse(text[0], out devIP[0]);             //IP from response device
            byte.TryParse(text[1], out devIP[1]);             //IP from response device
            byte.TryParse(text[2], out devIP[2]);             //IP from response device
            byte.TryParse(text[3], out devIP[3]);             //IP from response device
            return CheckIpGroup(devIP);
        }
        //==================================
        public static bool CheckIpGroup(byte[] devIP)
        {
            if (devIP[0] == 255 && devIP[1] == 255) return true;
            for (int i = 0; i < InterfaceCount; i++)
            {
                if (devIP[0] == networkAdapters[i].IPbyte[0] &&
                    devIP[1] == networkAdapters[i].IPbyte[1])
                    return true;
            }
            return false;
        }

        public static bool CheckSelfIP(string ip)
        {
            for (int i = 0; i < InterfaceCount; i++)
            {
                if (networkAdapters[i].ipString == ip) return true;
            }
            return false;
        }

        #endregion


        /// <summary>
        /// On a change of state it clears the adapter list and bumps NetworkResponse without
        /// enumerating again; going to false also clears OnlineRDY. Passing the current state does
        /// nothing.
        /// </summary>
        public static void SetNetworkState(bool state, string str)
        {
            if (state != NetworkRDY)
            {
            NetworkRDY = state;
                if (state == false) OnlineRDY = state;
                tmrPeriod = 1000;
                networkAdapters.Clear();
                NetworkResponse++;
            }
        }
        /// <summary>
        /// Performs the same reset as the overload above, then awaits InitializeNetwork to rebuild
        /// the adapter list and the selection.
        /// </summary>
        public static async Task SetNetworkState(bool state)
        {
            if (state != NetworkRDY)
            {
            NetworkRDY = state;
            if (state == false) OnlineRDY = state;
            tmrPeriod = 1000;
                networkAdapters.Clear();
                await InitializeNetwork();
            }
        }
    }
}
