using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    /// <summary>
    /// State of one network-map device as the map control reads it.
    /// </summary>
    public enum DeviceStatus : byte
    {
        NON_STATUS = 0,
        DEVICE_UPDATED,
        CREATED_FORM,
        SUB_LIST_UPDATED,
        REMOTE_CHANGED,
        LOCAL_CHANGED,
    }

    public struct tag_Point
    {
        public double X;
        public double Y;
        public tag_Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// One audio channel of a network device. For a receive channel, ReciveDevice and ReciveFromCH
    /// name the transmitting device and channel ("" when not subscribed).
    /// </summary>
    public class tag_DnetChannel
    {
        public string ChannelName = "";
        public string ReciveDevice = "";
        public string ReciveFromCH = "";
    }

    public class tag_DnetCheck
    {
        public bool CreateUI;
    }

    public class tag_DnetDevice
    {
        /// <summary>
        /// Name the device announces on the network; devices are found again by it.
        /// </summary>
        public string ConstName = "";
        public string IP = "";
        public int DevicePosID = -1;
        public DeviceStatus Status = DeviceStatus.NON_STATUS;
        public tag_DnetChannel[] rxChanData = new tag_DnetChannel[0];
        public tag_DnetChannel[] txChanData = new tag_DnetChannel[0];
        public tag_DnetCheck CheckList = new tag_DnetCheck();
        public int AliveCount;
    }

    /// <summary>
    /// Network map of the audio-network (Dante) devices. Devices are found with the mDNS query for
    /// "_netaudio-arc._udp.local" and listed by the name they announce. The map keeps the block
    /// positions and the subscriptions set on it; it does not speak the device control protocol, so
    /// channel lists stay as they are and a subscription is only recorded here.
    /// </summary>
    public static class Dnet
    {
        public delegate void NotifyDnetData(DeviceStatus sta, int devID);
        public static event NotifyDnetData evnDnetData;

        public static tag_DnetDevice[] DnetDevices = new tag_DnetDevice[0];
        public static int DAPdeviceCount { get { return DnetDevices.Length; } }

        public static bool GetTXchannelName;
        public static bool CreateDnetUI;

        private static readonly List<tag_Point> PosList = new List<tag_Point>();
        private static readonly object lockDev = new object();
        private static UdpClient mdnsClient;
        private static bool searchEnable;
        private static int tickCount;

        private const string ServiceName = "_netaudio-arc._udp.local";
        private static readonly IPEndPoint mdnsEP = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);
        /// <summary>
        /// AliveTick calls between two searches.
        /// </summary>
        private const int SearchInterval = 10;

        /// <summary>
        /// Saved position (percent of the map) of posID; (0, 0) when none was saved.
        /// </summary>
        public static tag_Point GetPos(int posID)
        {
            if (posID < 0 || posID >= PosList.Count) return new tag_Point(0, 0);
            return PosList[posID];
        }

        public static void SetPos(int posID, double perX, double perY)
        {
            if (posID < 0) return;
            while (PosList.Count <= posID) PosList.Add(new tag_Point(0, 0));
            PosList[posID] = new tag_Point(perX, perY);
        }

        /// <summary>
        /// Index of the device announcing name, or -1.
        /// </summary>
        public static int SearchDeviceName(string name)
        {
            for (int i = 0; i < DnetDevices.Length; i++)
            {
                if (DnetDevices[i].ConstName == name) return i;
            }
            return -1;
        }

        /// <summary>
        /// Index of the transmit channel chName of device devID, or -1.
        /// </summary>
        public static int SearchTXchName(int devID, string chName)
        {
            if (devID < 0 || devID >= DnetDevices.Length) return -1;
            for (int i = 0; i < DnetDevices[devID].txChanData.Length; i++)
            {
                if (DnetDevices[devID].txChanData[i].ChannelName == chName) return i;
            }
            return -1;
        }

        /// <summary>
        /// Marks the device's subscriptions as asked for; the map already holds what is known.
        /// </summary>
        public static void dnet_subscription_query(int devID)
        {
            if (devID < 0 || devID >= DnetDevices.Length) return;
            DnetDevices[devID].Status = DeviceStatus.CREATED_FORM;
        }

        /// <summary>
        /// Records a route between two channels: the RIGHT side is a transmit channel and the LEFT
        /// side a receive channel, whichever end the drag started from.
        /// </summary>
        public static void dnet_Set_Subscription(tag_module_header from, tag_module_header to)
        {
            tag_module_header tx = from, rx = to;
            if (from.IOside == IOside.LEFT) { tx = to; rx = from; }
            if (tx.IOside != IOside.RIGHT || rx.IOside != IOside.LEFT) return;
            if (tx.DeviceID < 0 || tx.DeviceID >= DnetDevices.Length || rx.DeviceID < 0 || rx.DeviceID >= DnetDevices.Length) return;
            if (tx.chindex < 0 || tx.chindex >= DnetDevices[tx.DeviceID].txChanData.Length) return;
            if (rx.chindex < 0 || rx.chindex >= DnetDevices[rx.DeviceID].rxChanData.Length) return;

            DnetDevices[rx.DeviceID].rxChanData[rx.chindex].ReciveDevice = DnetDevices[tx.DeviceID].ConstName;
            DnetDevices[rx.DeviceID].rxChanData[rx.chindex].ReciveFromCH = DnetDevices[tx.DeviceID].txChanData[tx.chindex].ChannelName;
            evnDnetData?.Invoke(DeviceStatus.LOCAL_CHANGED, rx.DeviceID);
        }

        /// <summary>
        /// Thread body: opens the mDNS socket and adds every device that answers the search.
        /// </summary>
        public static void DAPconnect()
        {
            try
            {
                mdnsClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                // The search goes out on the adapter the program uses (ManageNetwork.CurrentAdapter).
                mdnsClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, ManageNetwork.CurrentAdapter.IP.GetAddressBytes());
                SendQuery();
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = mdnsClient.Receive(ref from);
                    ReadResponse(data, from.Address.ToString());
                }
            }
            catch (Exception)
            {
                // The socket is closed or the network is gone; searching stops.
            }
        }

        public static void DAPsearchEnable()
        {
            searchEnable = true;
            SendQuery();
        }

        /// <summary>
        /// Called from the keep-alive loop; repeats the search every SearchInterval calls.
        /// </summary>
        public static void AliveTick()
        {
            if (!searchEnable) return;
            tickCount++;
            if (tickCount >= SearchInterval)
            {
                tickCount = 0;
                SendQuery();
            }
        }

        public static void DAPdeviceClear()
        {
            lock (lockDev)
            {
                DnetDevices = new tag_DnetDevice[0];
            }
        }

        private static void SendQuery()
        {
            if (mdnsClient == null) return;
            List<byte> pkt = new List<byte>(new byte[12]);
            pkt[5] = 1; // one question
            foreach (string label in ServiceName.Split('.'))
            {
                pkt.Add((byte)label.Length);
                pkt.AddRange(Encoding.ASCII.GetBytes(label));
            }
            pkt.Add(0);
            pkt.AddRange(new byte[] { 0, 12, 0, 1 }); // PTR, IN
            try
            {
                mdnsClient.Send(pkt.ToArray(), pkt.Count, mdnsEP);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Takes every PTR record for the service from an mDNS answer; the device name is the first
        /// label of the instance name and the address is the one the answer came from.
        /// </summary>
        private static void ReadResponse(byte[] data, string ip)
        {
            if (data.Length < 12) return;
            int qd = (data[4] << 8) | data[5];
            int rr = ((data[6] << 8) | data[7]) + ((data[8] << 8) | data[9]) + ((data[10] << 8) | data[11]);
            int pos = 12;
            for (int i = 0; i < qd; i++)
            {
                ReadName(data, ref pos);
                pos += 4;
            }
            for (int i = 0; i < rr && pos + 10 <= data.Length; i++)
            {
                string name = ReadName(data, ref pos);
                if (pos + 10 > data.Length) return;
                int type = (data[pos] << 8) | data[pos + 1];
                int len = (data[pos + 8] << 8) | data[pos + 9];
                pos += 10;
                int next = pos + len;
                if (type == 12 && string.Equals(name, ServiceName, StringComparison.OrdinalIgnoreCase))
                {
                    int p = pos;
                    string instance = ReadName(data, ref p);
                    int dot = instance.IndexOf('.');
                    AddDevice(dot > 0 ? instance.Substring(0, dot) : instance, ip);
                }
                pos = next;
            }
        }

        private static string ReadName(byte[] data, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            int p = pos;
            bool jumped = false;
            int guard = 0;
            while (p < data.Length && guard++ < 128)
            {
                int len = data[p];
                if (len == 0) { p++; break; }
                if ((len & 0xC0) == 0xC0)
                {
                    if (p + 1 >= data.Length) break;
                    if (!jumped) pos = p + 2;
                    jumped = true;
                    p = ((len & 0x3F) << 8) | data[p + 1];
                    continue;
                }
                if (p + 1 + len > data.Length) break;
                if (sb.Length > 0) sb.Append('.');
                sb.Append(Encoding.UTF8.GetString(data, p + 1, len));
                p += len + 1;
            }
            if (!jumped) pos = p;
            return sb.ToString();
        }

        private static void AddDevice(string name, string ip)
        {
            int index;
            lock (lockDev)
            {
                index = SearchDeviceName(name);
                if (index >= 0)
                {
                    DnetDevices[index].AliveCount = 0;
                    if (DnetDevices[index].IP == ip) return;
                    DnetDevices[index].IP = ip;
                    DnetDevices[index].Status = DeviceStatus.DEVICE_UPDATED;
                }
                else
                {
                    tag_DnetDevice dev = new tag_DnetDevice();
                    dev.ConstName = name;
                    dev.IP = ip;
                    dev.DevicePosID = DnetDevices.Length;
                    dev.Status = DeviceStatus.DEVICE_UPDATED;
                    tag_DnetDevice[] list = DnetDevices;
                    Array.Resize(ref list, list.Length + 1);
                    list[list.Length - 1] = dev;
                    DnetDevices = list;
                    index = list.Length - 1;
                    CreateDnetUI = true;
                }
            }
            evnDnetData?.Invoke(DeviceStatus.SUB_LIST_UPDATED, index);
        }
    }
}
