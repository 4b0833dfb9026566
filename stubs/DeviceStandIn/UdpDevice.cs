// Part of DeviceStandIn: a stand-in for a DSP device (see Program.cs), not a device.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DeviceStandIn
{
    /// <summary>
    /// The device side of the library's UDP protocol (port 6001). Frames are the library's
    /// DataStruct.Msg / Msg_m / Msg_l: a 16-byte header (magic, MAC, data_len, pkt_total_num,
    /// pkt_no, msg_type, preset_no) and a payload slot of 256, 512 or 1024 bytes. Every reply
    /// is built from the request and the device state.
    /// </summary>
    public class UdpDevice
    {
        public const int DevicePort = 6001;
        public DeviceState S;
        /// <summary>Levels go out with every handshake reply, as the library expects: it never asks for them (no MSG_LEVEL_GET_REQ sender) and counts level replies per alive tick.</summary>
        public bool PushLevels = true;
        public Action<string> Log = Console.WriteLine;
        /// <summary>A search request is answered after this pause (ms), long enough for the search progress bar to finish.</summary>
        public int SearchReplyDelay = 2000;

        UdpClient udp;
        UdpClient mcast;
        CancellationTokenSource cts = new CancellationTokenSource();

        class Part { public byte[] Buf = new byte[0]; public int Slot; public int Total; public int Seen; public int Len; }
        readonly Dictionary<byte, Part> parts = new Dictionary<byte, Part>();

        public UdpDevice(DeviceState s) { S = s; }

        public void Start()
        {
            Bind(S.IP);
            // The multicast group the library uses (ConnDSP.MultIP), joined on the loopback
            // interface only. Failing to join is not fatal: only line-check and by-MAC messages
            // come that way.
            try
            {
                mcast = new UdpClient(AddressFamily.InterNetwork);
                mcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                mcast.Client.Bind(new IPEndPoint(ConnDSP.mcastAddress, DevicePort));
                mcast.JoinMulticastGroup(ConnDSP.mcastAddress, IPAddress.Loopback);
                _ = Task.Run(() => Loop(mcast, true));
            }
            catch (Exception e) { Log("multicast " + ConnDSP.MultIP + " not joined on loopback: " + e.Message); mcast = null; }
        }

        void Bind(string ip)
        {
            var ep = new IPEndPoint(IPAddress.Parse(ip), DevicePort);
            if (!IPAddress.IsLoopback(ep.Address)) throw new ArgumentException("the stand-in only binds loopback addresses (127.0.0.0/8): " + ip);
            var u = new UdpClient(AddressFamily.InterNetwork);
            u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            u.Client.Bind(ep);
            var old = udp;
            udp = u;
            old?.Close();
            _ = Task.Run(() => Loop(u, false));
            Log("listening on " + ep);
        }

        public void Stop()
        {
            cts.Cancel();
            udp?.Close();
            mcast?.Close();
        }

        async Task Loop(UdpClient u, bool isMulticast)
        {
            while (!cts.IsCancellationRequested)
            {
                UdpReceiveResult r;
                try { r = await u.ReceiveAsync(cts.Token); }
                catch (OperationCanceledException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (u != udp && u != mcast) return; continue; }
                try { Handle(r.Buffer, r.RemoteEndPoint, isMulticast); }
                catch (Exception e) { Log("error handling datagram: " + e); }
            }
        }

        // ------------------------------------------------------------------ framing

        /// <summary>Splits a payload into 256-byte Msg packets and sends them to the requester.</summary>
        public void Send(MsgType t, byte[] payload, byte preset, IPEndPoint to)
        {
            int total = Math.Max(1, (payload.Length + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
            for (int i = 0; i < total; i++)
            {
                int len = Math.Min(MSG_DATA_LEN, payload.Length - i * MSG_DATA_LEN);
                if (len < 0) len = 0;
                SendPacket(t, payload, i * MSG_DATA_LEN, len, (ushort)total, (ushort)i, preset, to);
                if (total > 8) Thread.Sleep(1);
            }
        }

        public void SendPacket(MsgType t, byte[] src, int offset, int len, ushort total, ushort no, byte preset, IPEndPoint to)
        {
            Msg m = new Msg(t, (ushort)len, total, no, preset);
            Array.Copy(S.MAC, m.dsp_MAC, 6);
            if (len > 0) Array.Copy(src, offset, m.data, 0, len);
            byte[] bytes = TConvert.StructToBytes(m);
            udp.Send(bytes, MSG_HEADER_LEN + len, to);
        }

        static byte[] Bytes(object o) => TConvert.StructToBytes(o);
        static T Parse<T>(byte[] b, int offset = 0) => (T)TConvert.BytesToStuct(b, offset, typeof(T));
        static int Size<T>() => Marshal.SizeOf(typeof(T));

        static bool Is(MsgType t, params MsgType[] names)
        {
            foreach (var n in names) if (t == n) return true;
            return false;
        }

        // ------------------------------------------------------------------ receive

        void Handle(byte[] b, IPEndPoint from, bool viaMulticast)
        {
            if (b.Length < MSG_HEADER_LEN) return;
            int magic = b[0] | (b[1] << 8);
            int slot;
            if (magic == MSG_MAGIG) slot = MSG_DATA_LEN;
            else if (magic == MSG_MAGIC_M) slot = MSG_DATA_LEN_M;
            else if (magic == MSG_MAGIC_L) slot = MSG_DATA_LEN_L;
            else return;
            byte[] mac = new byte[6]; Array.Copy(b, 2, mac, 0, 6);
            int dataLen = b[8] | (b[9] << 8);
            int total = b[10] | (b[11] << 8);
            int no = b[12] | (b[13] << 8);
            MsgType t = (MsgType)b[14];
            byte preset = b[15];
            int have = Math.Min(dataLen, b.Length - MSG_HEADER_LEN);
            if (have < 0) have = 0;
            byte[] data = new byte[have];
            Array.Copy(b, MSG_HEADER_LEN, data, 0, have);

            // By-MAC messages (multicast) concern only the device whose MAC is in the header.
            bool zeroMac = Array.TrueForAll(mac, x => x == 0);
            if (viaMulticast && !zeroMac && !Same(mac, S.MAC)) return;

            // Multi-packet requests are put together first; acknowledgements that the library
            // paces its sending on go out per packet.
            if (total > 1)
            {
                Part p;
                if (!parts.TryGetValue((byte)t, out p) || no == 0 || p.Total != total || p.Slot != slot)
                {
                    p = new Part { Buf = new byte[total * slot], Slot = slot, Total = total };
                    parts[(byte)t] = p;
                }
                if ((long)no * slot + have <= p.Buf.Length) Array.Copy(data, 0, p.Buf, no * slot, have);
                p.Seen++;
                if (no == total - 1) p.Len = (total - 1) * slot + have;
                PacketAck(t, no, total, preset, data, from);
                if (no != total - 1) return;
                data = new byte[p.Len];
                Array.Copy(p.Buf, data, p.Len);
                int seen = p.Seen;
                parts.Remove((byte)t);
                Complete(t, data, preset, from, seen, total);
                return;
            }
            PacketAck(t, no, total, preset, data, from);
            Complete(t, data, preset, from, 1, total);
        }

        static bool Same(byte[] a, byte[] c) { for (int i = 0; i < 6; i++) if (a[i] != c[i]) return false; return true; }

        /// <summary>
        /// Per-packet answers of paced transfers: scene/preset saves and FIR data are echoed
        /// with the packet number (the library sends the next one on it), waited sends
        /// (channel data, input/output saves) get the reply type right after the request type,
        /// and firmware packets are read back from what was written.
        /// </summary>
        void PacketAck(MsgType t, int no, int total, byte preset, byte[] data, IPEndPoint from)
        {
            if (Is(t, MsgType.MSG_SCENE_SAVE_REQ))
                SendPacket(MsgType.MSG_SCENE_SAVE_RES, data, 0, Math.Min(1, data.Length), (ushort)total, (ushort)no, preset, from);
            else if (Is(t, MsgType.MSG_PRESET_SAVE_REQ))
                SendPacket(MsgType.MSG_PRESET_SAVE_RES, data, 0, Math.Min(1, data.Length), (ushort)total, (ushort)no, preset, from);
            else if (Is(t, MsgType.MSG_FIR_DATA_SAVE_RES))
                SendPacket(MsgType.MSG_FIR_DATA_RES, data, 0, Math.Min(1, data.Length), (ushort)total, (ushort)no, preset, from);
            else if (Is(t, MsgType.MSG_CHANNEL_DATA_SAVE_REQ))
                SendPacket(MsgType.MSG_CHANNEL_DATA_SAVE_RES, new byte[] { (byte)no }, 0, 1, 1, 0, preset, from);
            else if (Is(t, MsgType.MSG_INPUT_SAVE_REQ))
                SendPacket(MsgType.MSG_INPUT_SAVE_RES, new byte[] { (byte)no }, 0, 1, 1, 0, preset, from);
            else if (Is(t, MsgType.MSG_OUTPUT_SAVE_REQ))
                SendPacket(MsgType.MSG_OUTPUT_SAVE_RES, new byte[] { (byte)no }, 0, 1, 1, 0, preset, from);
            else if (Is(t, MsgType.MSG_FIRMWARE_UPDATE_RES, MsgType.MSG_FIRMWARE_UPDATE_REQ))
                FirmwarePacket(no, total, data, from);
        }

        // ------------------------------------------------------------------ requests

        void Complete(MsgType t, byte[] data, byte preset, IPEndPoint from, int seen, int total)
        {
            // ---- search, connection, keep-alive
            if (Is(t, MsgType.MSG_DEV_SEARCH_REQ))
            {
                // Answered after SearchReplyDelay: the library drops search answers while the
                // search progress bar still steps (DSPreciver.CheckSearchRES).
                Task.Delay(SearchReplyDelay).ContinueWith(_ => { if (!cts.IsCancellationRequested) Send(MsgType.MSG_DEV_SEARCH_RES, Bytes(S.BuildDev()), 0, from); });
            }
            else if (Is(t, MsgType.MSG_PING_REQ, MsgType.MSG_DEV_CONN_REQ))
            {
                S.Connected = true;
                // data[0]: ability byte the library's AbilityCheck reads (panel EQ).
                Send(MsgType.MSG_DEV_CONN_RES, new byte[] { 0 }, S.BootMode ? (byte)DEVICE_TAG : (byte)0, from);
            }
            else if (Is(t, MsgType.MSG_DEV_DISCONN_REQ, MsgType.MSG_LINECHECK_REQ))
            {
                // Line check before a search (multicast): the device drops its connection and
                // waits to be found again. The library parses no reply to it.
                S.Connected = false;
            }
            else if (Is(t, MsgType.MSG_HANDSHAKE_REQ))
            {
                S.Handshakes++;
                S.LedState = preset;
                // 16 bytes of the device's unique id (its serial); the library decodes them with
                // the checksum it sent and checks the serial against the server's table.
                Send(MsgType.MSG_HANDSHAKE_RES, S.SerialBytes(), S.BootMode ? (byte)DEVICE_TAG : (byte)0, from);
                if (PushLevels) SendLevels(from);
            }
            else if (Is(t, MsgType.MSG_HEARTBEAT_REQ))
            {
                S.Heartbeats++;
                Send(MsgType.MSG_HEARTBEAT_RES, BitConverter.GetBytes(S.Heartbeats), 0, from);
            }
            else if (Is(t, MsgType.MSG_STATUS_REQ))
            {
                Send(MsgType.MSG_STATUS_RES, Bytes(S.BuildStatus()), 0, from);
            }
            else if (Is(t, MsgType.MSG_STATUS_SET))
            {
                if (data.Length >= Size<tag_status>())
                {
                    var st = Parse<tag_status>(data);
                    for (int i = 0; i < S.Inputs && i < 8; i++) S.In[i].Mute = st.inMute[i];
                    for (int o = 0; o < S.Outputs && o < 8; o++) S.Out[o].Mute = st.outMute[o];
                    S.SysMute = st.sys_mute; S.GroupID = st.GroupID;
                }
                Send(MsgType.MSG_STATUS_RES, Bytes(S.BuildStatus()), 0, from);
            }
            else if (Is(t, MsgType.MSG_LEVEL_GET_REQ))
            {
                S.LevelRequests++;
                SendLevels(from);
            }
            // ---- identity checks (the library keeps them; the device only reports)
            else if (Is(t, MsgType.MSG_DBID_REQ, MsgType.MSG_DBID_GET))
            {
                Send(MsgType.MSG_DBID_RES, S.SerialBytes(), 0, from);
            }
            else if (Is(t, MsgType.MSG_DBID_SET, MsgType.MSG_IPLIST_SAVE_REQ))
            {
                Array.Copy(data, S.IdList, Math.Min(16, data.Length));
                if (Is(t, MsgType.MSG_DBID_SET)) Send(MsgType.MSG_DBID_RES, S.SerialBytes(), 0, from);
            }
            // ---- names
            else if (Is(t, MsgType.MSG_SCENE_NAME_REQ, MsgType.MSG_NAME_REQ))
            {
                // The fixed name record holds 4 inputs, 4 outputs and 7 presets; a larger device
                // answers with the counted record.
                if (S.Inputs <= MAX_INPUT_NUM && S.Outputs <= MAX_OUTPUT_NUM && S.PresetCount < MAX_PRESET)
                    Send(MsgType.MSG_NAME_RES, Bytes(OldNames()), 0, from);
                else
                    Send(MsgType.MSG_NEW_PARAM_NAME_RES, NewNames(), 0, from);
            }
            else if (Is(t, MsgType.MSG_NEW_PARAM_NAME_REQ))
            {
                Send(MsgType.MSG_NEW_PARAM_NAME_RES, NewNames(), 0, from);
            }
            // ---- parameter writes and reads
            else if (Is(t, MsgType.MSG_PARAM_CTRL_REQ))
            {
                if (data.Length < Size<Cmd>()) { Log("short parameter write ignored"); return; }
                Cmd c = Parse<Cmd>(data);
                Cmd r = ParamWrites.Apply(S, c);
                Send(MsgType.MSG_PARAM_CTRL_RES, Bytes(r), 0, from);
            }
            else if (Is(t, MsgType.MSG_PARAM_GET_REQ))
            {
                Send(MsgType.MSG_SCENE_LOAD_RES, Bytes(S.BuildParameters()), 0, from);
            }
            else if (Is(t, MsgType.MSG_SCENE_LOAD_REQ, MsgType.Header_ctrl_DspParamDownloadReq, MsgType.MSG_PRESET_LOAD_REQ))
            {
                // Preset 0 reads the current scene; another preset number recalls that preset.
                // The library keeps the last recalled number in every later header
                // (DSPdata.preset_num), so asking for the preset already in use is a read too.
                if (Is(t, MsgType.MSG_SCENE_LOAD_REQ) && (preset == 0 || preset == S.CurrentPreset))
                    Send(MsgType.MSG_SCENE_LOAD_RES, Bytes(S.BuildParameters()), 0, from);
                else
                {
                    tag_parameters_send p;
                    if (S.Presets.TryGetValue(preset, out p)) S.ApplyParameters(p);
                    S.CurrentPreset = preset;
                    Send(MsgType.MSG_PRESET_LOAD_RES, new byte[] { preset }, preset, from);
                }
            }
            else if (Is(t, MsgType.Header_ctrl_DspParamDownloadReqDspIn1, MsgType.MSG_INPUT_LOAD_REQ))
            {
                int ch = Channel(data, preset);
                if (ch < 0 || ch >= S.Inputs) { Log("input " + ch + " does not exist"); return; }
                var x = S.In[ch]; x.chID = (byte)ch; x.preset_no = S.CurrentPreset;
                Send(MsgType.MSG_INPUT_LOAD_RES, Bytes(x), 0, from);
            }
            else if (Is(t, MsgType.Header_ctrl_DspParamDownloadReqDspOut1, MsgType.MSG_OUTPUT_LOAD_REQ))
            {
                int ch = Channel(data, preset);
                if (ch < 0 || ch >= S.Outputs) { Log("output " + ch + " does not exist"); return; }
                var x = S.Out[ch]; x.chID = (byte)ch; x.preset_no = S.CurrentPreset;
                Send(MsgType.MSG_OUTPUT_LOAD_RES, Bytes(x), 0, from);
            }
            else if (Is(t, MsgType.MSG_INPUT_SAVE_REQ))
            {
                if (data.Length >= Size<tag_new_input>()) { var x = Parse<tag_new_input>(data); if (x.chID < S.Inputs) S.In[x.chID] = x; }
            }
            else if (Is(t, MsgType.MSG_OUTPUT_SAVE_REQ))
            {
                if (data.Length >= Size<tag_new_output>()) { var x = Parse<tag_new_output>(data); if (x.chID < S.Outputs) S.Out[x.chID] = x; }
            }
            // ---- scenes and presets
            else if (Is(t, MsgType.MSG_SCENE_SAVE_REQ, MsgType.MSG_PRESET_SAVE_REQ))
            {
                if (data.Length < Size<tag_parameters_send>() || seen != total) { Log(t + ": " + seen + "/" + total + " packets, " + data.Length + " bytes; not stored"); return; }
                var p = Parse<tag_parameters_send>(data);
                S.Presets[preset] = p;
                if (preset < S.PresetNames.Length && p.preset_name != null && DeviceState.Str(p.preset_name) != "") S.PresetNames[preset] = DeviceState.Str(p.preset_name);
                if (preset == 0) S.ApplyParameters(p);
                Log((preset == 0 ? "scene saved" : "preset " + preset + " saved") + " (" + total + " packets)");
            }
            else if (Is(t, MsgType.MSG_CURRENT_PRESET_SAVE_REQ, MsgType.DSP_CTRL_SAVE_REQ))
            {
                // Saves the current scene as preset preset_no (0: the preset in use); a Cmd
                // payload names it.
                byte target = preset != 0 ? preset : S.CurrentPreset;
                S.Presets[target] = S.BuildParametersSend();
                if (data.Length >= Size<Cmd>() && target < S.PresetNames.Length)
                {
                    string n = DeviceState.Str(Parse<Cmd>(data).name);
                    if (n != "") S.PresetNames[target] = n;
                }
                Send(MsgType.MSG_CURRENT_PRESET_SAVE_RES, new byte[] { target }, target, from);
            }
            else if (Is(t, MsgType.MSG_BACKUP_REQ, MsgType.BelvoRix_BACKUP_PARAMS))
            {
                for (int p = 0; p <= S.PresetCount; p++)
                {
                    tag_parameters_send ps;
                    if (!S.Presets.TryGetValue(p, out ps)) ps = S.BuildParametersSend();
                    Send(MsgType.MSG_BACKUP_RES, Bytes(ps), (byte)p, from);
                }
            }
            // ---- channel data blocks (GEQ, FIR, ports, dynamics, insert PEQ)
            else if (Is(t, MsgType.MSG_CHANNEL_DATA_REQ))
            {
                if (data.Length < SizeMSG_Channel) return;
                var h = Parse<msg_Channel>(data);
                byte[] body = ChannelBlock(h, null);
                if (body == null) { Log("channel data " + h.DataType + " " + h.IO_type + " " + h.Channel_num + " not held"); return; }
                h.DataSize = body.Length;
                byte[] head = Bytes(h);
                byte[] all = new byte[head.Length + body.Length];
                Array.Copy(head, all, head.Length); Array.Copy(body, 0, all, head.Length, body.Length);
                Send(MsgType.MSG_CHANNEL_DATA_RES, all, 0, from);
            }
            else if (Is(t, MsgType.MSG_CHANNEL_DATA_SAVE_REQ))
            {
                if (data.Length < SizeMSG_Channel) return;
                var h = Parse<msg_Channel>(data);
                byte[] body = new byte[data.Length - SizeMSG_Channel];
                Array.Copy(data, SizeMSG_Channel, body, 0, body.Length);
                if (ChannelBlock(h, body) == null) Log("channel data " + h.DataType + " " + h.IO_type + " " + h.Channel_num + " not stored");
            }
            else if (Is(t, MsgType.MSG_FIR_DATA_SAVE_RES))
            {
                // FIR coefficients for output `preset`, sent packet by packet.
                if (preset < S.Outputs && data.Length >= Size<tag_fir>()) { S.OutFIR[preset] = Parse<tag_fir>(data); S.Out[preset].FirBypass = S.OutFIR[preset].bypass; }
            }
            else if (Is(t, MsgType.DSP_FIR_REQ, MsgType.MSG_FIR_REQ))
            {
                var all = new List<byte>();
                for (int o = 0; o < S.Outputs; o++) all.AddRange(Bytes(S.OutFIR[o]));
                Send(MsgType.MSG_FIR_RES, all.ToArray(), 0, from);
            }
            // ---- GPIO
            else if (Is(t, MsgType.MSG_FP_READ, MsgType.MSG_GPI_GET_REQ))
                Send(MsgType.MSG_GPI_GET_RES, S.GPI, 0, from);
            else if (Is(t, MsgType.MSG_GPIO_READ, MsgType.MSG_GPO_GET_REQ))
                Send(MsgType.MSG_GPO_GET_RES, S.GPO, 0, from);
            else if (Is(t, MsgType.MSG_GPIO_SET_REQ, MsgType.BelvoRix_RESP_GPI))
            {
                Array.Copy(data, S.GPO, Math.Min(S.GPO.Length, data.Length));
                if (Is(t, MsgType.MSG_GPIO_SET_REQ)) Send(MsgType.MSG_GPIO_SET_RES, S.GPO, 0, from);
            }
            // ---- config records (ability, battery, hardware model, Wi-Fi list, settings)
            else if (Is(t, MsgType.MSG_CONFIG_GET))
            {
                if (data.Length < Size<Cfg>()) return;
                foreach (var r in ConfigGet(Parse<Cfg>(data))) Send(MsgType.MSG_CONFIG_RES, Bytes(r), 0, from);
            }
            else if (Is(t, MsgType.MSG_CONFIG_SET))
            {
                if (data.Length < Size<Cfg>()) return;
                Cfg c = Parse<Cfg>(data);
                ConfigSet(c);
                Send(MsgType.MSG_CONFIG_RES, Bytes(c), 0, from);
            }
            else if (Is(t, MsgType.MSG_WIFI_CTRL_REQ, MsgType.WIFI_STATUS, MsgType.MSG_WIFI_CONFIG_REQ))
            {
                // preset_no is the Wi-Fi sub-command: 0 off, 1 on, 2 read state, 3/5 passwords.
                if (preset == kWIFIoff) S.WifiEnable = 0; else if (preset == kWIFIon) S.WifiEnable = 1;
                Send(MsgType.MSG_WIFI_CONFIG_RES, new byte[] { S.WifiEnable }, S.WifiEnable, from);
            }
            // ---- panel: volume type, brightness, colour, identify
            else if (Is(t, MsgType.VOLUME_TYPE, MsgType.MSG_DISABLE_VOLUME_REQ))
            {
                S.VolumeType = preset;
                Send(MsgType.MSG_DISABLE_VOLUME_RES, new byte[] { S.VolumeType }, S.VolumeType, from);
            }
            else if (Is(t, MsgType.PANEL_BRIGHTNESS, MsgType.MSG_BRIGHTNESS_SET_REQ))
            {
                if (preset == 1 && data.Length > 0) S.Brightness = data[0];
                Send(MsgType.MSG_BRIGHTNESS_SET_RES, new byte[] { S.Brightness }, 0, from);
            }
            else if (Is(t, MsgType.GET_DSP_COLOR, MsgType.MSG_COLOR_GET, MsgType.MSG_COLOR_SETTING_REQ))
            {
                Send(MsgType.MSG_COLOR_RES, Bytes(S.Color), 0, from);
            }
            else if (Is(t, MsgType.SET_DSP_COLOR, MsgType.MSG_COLOR_SET, MsgType.MSG_COLOR_SETTING_SAVE_REQ))
            {
                if (data.Length >= Size<tag_color>()) S.Color = Parse<tag_color>(data);
                Send(MsgType.MSG_COLOR_RES, Bytes(S.Color), 0, from);
            }
            else if (Is(t, MsgType.DEV_CMD_IDENTIFY))
            {
                S.IdentifyLed = preset;
            }
            else if (Is(t, MsgType.DISPLAY_CTRL_REQ))
            {
                Send(MsgType.MSG_COLOR_RES, Bytes(S.Color), 0, from);
            }
            // ---- device edit (name, sub-model, volume type, address)
            else if (Is(t, MsgType.DEVICECONFIG_SET, MsgType.SET_DEVICE_DETAIL, MsgType.MSG_DEV_CONFIG_REQ))
            {
                if (data.Length < Size<tag_dev>()) return; // a by-MAC request without a record: nothing to change
                var d = Parse<tag_dev>(data);
                S.Name = DeviceState.Str(d.deviceName);
                S.SubModel = d.SubModel;
                S.VolumeType = d.VolumeType;
                Log("device edited: name \"" + S.Name + "\"");
                Send(MsgType.MSG_DEV_CONFIG_RES, new byte[] { 1 }, 0, from);
                if (d.ipaddr != null && d.ipaddr.Length == 4 && d.ipaddr[0] == 127 && d.ipaddr[3] != 0 && d.ipaddr[3] != 255)
                {
                    string nip = new IPAddress(d.ipaddr).ToString();
                    if (nip != S.IP && nip != "127.0.0.1") { S.IP = nip; Bind(nip); }
                }
            }
            // ---- memory
            else if (Is(t, MsgType.MSG_MEMORY_GET_REQ, MsgType.MSG_MEMORY_GET))
                Send(MsgType.MSG_MEMORY_RES, S.Memory, 0, from);
            else if (Is(t, MsgType.MSG_MEMORY_SET_REQ, MsgType.MSG_MEMORY_SET))
            {
                Array.Copy(data, S.Memory, Math.Min(S.Memory.Length, data.Length));
                Send(MsgType.MSG_MEMORY_RES, S.Memory, 0, from);
            }
            // ---- resets
            else if (Is(t, MsgType.MSG_FACTORY_RESET_REQ))
            {
                S.Reset();
                Send(MsgType.MSG_FACTORY_RESET_RES, new byte[] { 1 }, 0, from);
            }
            else if (Is(t, MsgType.BelvoRix_SYSTEM_RESET))
            {
                S.Connected = false; // "reboots": answers again on the next search
                Log("reset requested");
            }
            // ---- bootloader firmware path
            else if (Is(t, MsgType.MSG_DSP_BACK_DOOR, MsgType.MSG_RUN_BOOTMODE_REQ))
            {
                S.BootMode = true;
                S.FwPacketsSeen = 0; S.FwPacketsTotal = 0; S.FwBytes = 0; S.FwImage = new byte[0];
                Log("boot mode");
                Send(MsgType.MSG_RUN_BOOTMODE_RES, new byte[] { 1 }, DEVICE_TAG, from);
            }
            else if (Is(t, MsgType.MSG_RUN_APP_REQ))
            {
                S.BootMode = false;
                Send(MsgType.MSG_RUN_APP_RES, new byte[] { 1 }, 0, from);
            }
            else if (Is(t, MsgType.MSG_FIRMWARE_UPDATE_RES, MsgType.MSG_FIRMWARE_UPDATE_REQ))
            {
                // handled per packet in FirmwarePacket
            }
            else
            {
                Log("no reply for " + t + " (" + (byte)t + "), " + data.Length + " bytes");
            }
        }

        static int Channel(byte[] data, byte preset)
        {
            // The library's per-channel download request carries {preset, channel, 0, device}
            // in a Cmd's values.
            if (data.Length >= Size<Cmd>()) return ((Cmd)TConvert.BytesToStuct(data, 0, typeof(Cmd))).val[1];
            return preset;
        }

        void SendLevels(IPEndPoint to)
        {
            if (S.UseNewLevel) Send(MsgType.MSG_NEW_TYPE_LEVEL_RES, S.BuildNewLevel(), 0, to);
            else Send(MsgType.MSG_LEVEL_GET_RES, Bytes(S.BuildLevel()), 0, to);
        }

        byte[] NewNames()
        {
            int presets = S.PresetCount + 1;
            var b = new List<byte> { (byte)S.Inputs, (byte)S.Outputs, (byte)presets };
            for (int i = 0; i < S.Inputs; i++) b.AddRange(Name15(DeviceState.Str(S.In[i].name)));
            for (int o = 0; o < S.Outputs; o++) b.AddRange(Name15(DeviceState.Str(S.Out[o].name)));
            for (int p = 0; p < presets; p++) b.AddRange(Name15(S.PresetNames[p]));
            return b.ToArray();
        }

        static byte[] Name15(string s)
        {
            byte[] r = new byte[MAX_NAME_CHAR];
            for (int i = 0; i < MAX_NAME_CHAR && i < s.Length; i++) r[i] = (byte)s[i];
            return r;
        }

        tag_param_name OldNames()
        {
            var n = new tag_param_name { input_name = new tag_name[MAX_INPUT_NUM], output_name = new tag_name[MAX_OUTPUT_NUM], preset_name = new tag_name[MAX_PRESET] };
            for (int i = 0; i < MAX_INPUT_NUM; i++) n.input_name[i].name = i < S.Inputs ? DeviceState.Fit(S.In[i].name, MAX_NAME_CHAR) : new char[MAX_NAME_CHAR];
            for (int o = 0; o < MAX_OUTPUT_NUM; o++) n.output_name[o].name = o < S.Outputs ? DeviceState.Fit(S.Out[o].name, MAX_NAME_CHAR) : new char[MAX_NAME_CHAR];
            for (int p = 0; p < MAX_PRESET; p++) n.preset_name[p].name = DeviceState.Chars(p < S.PresetNames.Length ? S.PresetNames[p] : "", MAX_NAME_CHAR);
            return n;
        }

        /// <summary>Reads (body == null) or writes one channel block; null when the device has no such block.</summary>
        byte[] ChannelBlock(msg_Channel h, byte[] body)
        {
            int ch = h.Channel_num;
            var type = h.DataType;
            if (type == tag_Channel_Data_type.GEQ || type == tag_Channel_Data_type.GEQ_80BAND)
            {
                tag_geq[] g = h.IO_type == IOside.INPUT ? S.InGEQ : h.IO_type == IOside.OUTPUT ? S.OutGEQ : null;
                if (g == null || ch >= g.Length) return null;
                if (body != null) { if (body.Length < Size<tag_geq>()) return null; g[ch] = Parse<tag_geq>(body); }
                return Bytes(g[ch]);
            }
            if (type == tag_Channel_Data_type.FIR)
            {
                if (ch >= S.Outputs) return null;
                if (body != null) { if (body.Length < Size<tag_fir>()) return null; S.OutFIR[ch] = Parse<tag_fir>(body); S.Out[ch].FirBypass = S.OutFIR[ch].bypass; }
                return Bytes(S.OutFIR[ch]);
            }
            if (type == tag_Channel_Data_type.PORT_DATA)
            {
                tag_port[] p = h.IO_type == IOside.PORT_ANA_INPUT ? S.PortInA : h.IO_type == IOside.PORT_ANA_OUTPUT ? S.PortOutA
                    : h.IO_type == IOside.PORT_DIGITAL_INPUT ? S.PortInD : h.IO_type == IOside.PORT_DIGITAL_OUTPUT ? S.PortOutD : null;
                if (p == null || ch >= p.Length) return null;
                if (body != null) { if (body.Length < Size<tag_port>()) return null; p[ch] = Parse<tag_port>(body); }
                return Bytes(p[ch]);
            }
            if (type == tag_Channel_Data_type.RMS_DYNAMIC || type == tag_Channel_Data_type.PEAK_DYNAMIC)
            {
                bool rms = type == tag_Channel_Data_type.RMS_DYNAMIC;
                tag_dynamic_exp[] d = h.IO_type == IOside.INPUT ? (rms ? S.InRMS : S.InPeak) : h.IO_type == IOside.OUTPUT ? (rms ? S.OutRMS : S.OutPeak) : null;
                if (d == null || ch >= d.Length) return null;
                if (body != null) { if (body.Length < Size<tag_dynamic_exp>()) return null; d[ch] = Parse<tag_dynamic_exp>(body); }
                return Bytes(d[ch]);
            }
            if (type == tag_Channel_Data_type.PEQ)
            {
                if (h.IO_type != IOside.INSERT_PORT_INPUT || ch >= S.PortInPEQ.Length) return null;
                if (body != null) { if (body.Length < Size<tag_eq>()) return null; S.PortInPEQ[ch] = Parse<tag_eq>(body); }
                return Bytes(S.PortInPEQ[ch]);
            }
            return null;
        }

        IEnumerable<Cfg> ConfigGet(Cfg q)
        {
            Cfg r = new Cfg(0);
            r.cmd = q.cmd; r.typ = q.typ;
            if (q.id == cfg_ID.GT_PARAM || q.id == cfg_ID.ID_ABILITY)
            {
                r.id = cfg_ID.ID_ABILITY;
                int n = 0;
                if (S.OtaAbility) r.Bdata[n++] = (byte)cfg_Ability.OTA_UPDATE;
                r.Bdata[n++] = (byte)cfg_Ability.SEND_EQ_TAG;
                yield return r;
            }
            else if (q.id == cfg_ID.GT_BAT || q.id == cfg_ID.ID_BATTERY)
            {
                r.id = cfg_ID.ID_BATTERY;
                r.Bdata[0] = S.Battery[0]; r.Bdata[1] = S.Battery[1];
                yield return r;
            }
            else if (q.id == cfg_ID.GT_GENERAL || q.id == cfg_ID.ID_HARDWARE_MODEL)
            {
                r.id = cfg_ID.ID_HARDWARE_MODEL;
                r.Bdata[0] = S.HardwareModel;
                yield return r;
            }
            else if (q.id == cfg_ID.GT_WIFI || q.id == cfg_ID.ID_WIFI_SSID_LIST)
            {
                // Record 0 of WifiAPs + 1 opens the list; records 1..WifiAPs are the access points,
                // named "AP" and their number.
                r.id = cfg_ID.ID_WIFI_SSID_LIST;
                r.Bdata[1] = (byte)(S.WifiAPs + 1);
                for (int i = 0; i <= S.WifiAPs; i++)
                {
                    r.Bdata[0] = (byte)i; r.Idata[0] = -60; r.str1 = DeviceState.Chars("AP" + i, 64);
                    yield return r;
                }
            }
            else if (q.id == cfg_ID.ID_SUB_MODEL)
            {
                r.id = cfg_ID.ID_SUB_MODEL;
                r.Bdata[0] = S.SubModel;
                yield return r;
            }
            else
            {
                r.id = q.id;
                yield return r;
            }
        }

        void ConfigSet(Cfg c)
        {
            if (c.id == cfg_ID.Device_BATTERY_CFG || c.id == cfg_ID.ID_BATTERY) { S.Battery[0] = c.Bdata[0]; S.Battery[1] = c.Bdata[1]; }
            else if (c.id == cfg_ID.Device_BatteryATT_CFG || c.id == cfg_ID.ID_SUB_MODEL) S.SubModel = c.Bdata[0];
            else if (c.id == cfg_ID.DEVICE_WIFIMODE || c.id == cfg_ID.ID_WIFI) S.WifiEnable = 1;
        }

        // ------------------------------------------------------------------ firmware (bootloader over 6001)

        /// <summary>
        /// One firmware packet: written into the image at pkt_no * 256, counted, and answered
        /// with the bytes read back from the image and the write result in preset_no (1 = written).
        /// After the last packet the device reports the update result (data[0], 1 = every packet
        /// arrived) and leaves boot mode.
        /// </summary>
        void FirmwarePacket(int no, int total, byte[] data, IPEndPoint from)
        {
            if (!S.BootMode) { Log("firmware packet outside boot mode ignored"); return; }
            if (S.FwImage.Length != total * MSG_DATA_LEN) { S.FwImage = new byte[total * MSG_DATA_LEN]; S.FwSeen = new bool[total]; S.FwPacketsSeen = 0; S.FwBytes = 0; }
            S.FwPacketsTotal = total;
            Array.Copy(data, 0, S.FwImage, no * MSG_DATA_LEN, Math.Min(data.Length, MSG_DATA_LEN));
            // Counted once per packet number; a packet sent again replaces the earlier copy.
            if (!S.FwSeen[no]) { S.FwSeen[no] = true; S.FwPacketsSeen++; S.FwBytes += data.Length; }
            SendPacket(MsgType.MSG_FIRMWARE_UPDATE_RES, S.FwImage, no * MSG_DATA_LEN, MSG_DATA_LEN, (ushort)total, (ushort)no, 1, from);
            if (no == total - 1)
            {
                byte ok = (byte)(S.FwPacketsSeen >= total ? 1 : 0);
                if (ok == 1) S.FwUpdates++;
                Log("firmware: " + S.FwPacketsSeen + " packets for " + total + ", " + (ok == 1 ? "complete" : "incomplete"));
                Send(MsgType.MSG_UPDATE_SUCCESS_RES, new byte[] { ok }, 0, from);
                S.BootMode = false;
                S.Connected = false;
            }
        }
    }
}
