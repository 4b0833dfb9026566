// Part of DeviceStandIn: a stand-in for a DSP device (see Program.cs), not a device.
using System;
using System.Collections.Generic;
using System.Text;
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DeviceStandIn
{
    /// <summary>
    /// Everything the stand-in remembers about itself. Replies are built from this state, and
    /// requests change it. Layouts are the library's own structs, so what the library writes is
    /// what it reads back.
    /// </summary>
    public class DeviceState
    {
        // identity
        public string IP;
        public byte[] MAC = new byte[6];
        public string Serial;
        public byte ModelID;
        public string ModelName;
        public string Version = "SI-1.0";
        public string Name;
        public int Inputs, Outputs, PresetCount;
        public byte VolumeType;
        public byte SubModel;
        public byte HardwareModel = 1;
        public bool OtaAbility = true;
        /// <summary>Levels in the variable layout (MSG_NEW_TYPE_LEVEL_RES) instead of tag_level.</summary>
        public bool UseNewLevel;

        // running state
        public bool Connected;
        public bool BootMode;
        public byte LedState;
        public byte IdentifyLed;
        public kMUTE SysMute = kMUTE.UNMUTE;
        public byte GroupID;
        public byte DigitalFilter = (byte)DigitalFilterCmd.SHORT_DELAY_SHARP_ROLL_OFF;
        public byte CurrentPreset;
        public tag_color Color = new tag_color(0);
        public byte Brightness = 128;
        public byte WifiEnable;
        /// <summary>Access points a Wi-Fi search finds (none unless a test sets them).</summary>
        public byte WifiAPs;
        public byte[] Battery = new byte[2];
        public byte[] Memory = new byte[256];
        public byte[] IdList = new byte[16];
        public byte[] GPI = new byte[8];
        public byte[] GPO = new byte[8];
        public int Handshakes, Heartbeats, LevelRequests, ParamWrites;

        // audio state
        public tag_new_input[] In;
        public tag_new_output[] Out;
        public tag_port[] PortInA, PortOutA, PortInD, PortOutD;
        public tag_geq[] InGEQ, OutGEQ;
        public tag_fir[] OutFIR;
        public tag_dynamic_exp[] InRMS, InPeak, OutRMS, OutPeak;
        public tag_eq[] PortInPEQ;
        public string[] PresetNames;
        /// <summary>Presets saved by the library, by preset number. 0 is the current scene.</summary>
        public Dictionary<int, tag_parameters_send> Presets = new Dictionary<int, tag_parameters_send>();
        /// <summary>Every parameter write, keyed by process, command, side, channel and band.</summary>
        public Dictionary<(byte, byte, short, short, short), Cmd> ParamTable = new Dictionary<(byte, byte, short, short, short), Cmd>();

        // firmware
        public int FwPacketsTotal, FwPacketsSeen, FwBytes, FwUpdates;
        public byte[] FwImage = new byte[0];
        public bool[] FwSeen = new bool[0];
        public int OtaUpdates, OtaBytes;

        public DeviceState(string ip, byte model, string name, string serial, int inputs, int outputs, int presets)
        {
            IP = ip;
            byte[] ipb = System.Net.IPAddress.Parse(ip).GetAddressBytes();
            MAC = MacFor(ipb);
            ModelID = model;
            ModelName = "STANDIN";
            Name = name ?? ("StandIn " + ipb[3]);
            Serial = serial ?? ("SI" + ipb[1].ToString("D3") + ipb[2].ToString("D3") + ipb[3].ToString("D3"));
            if (Serial.Length > 16) Serial = Serial.Substring(0, 16);
            Inputs = inputs; Outputs = outputs; PresetCount = presets;
            Reset();
        }

        /// <summary>
        /// Locally administered MAC made from the address: 02 'S' 'I' and three printable ASCII bytes
        /// (0x21..0x7E) counting the last three octets in base 94; distinct for every address in
        /// 127.0.0.0/12. The library names a device by its MAC as "02:53:49:…" (kStruct.trimBytetoString).
        /// </summary>
        public static byte[] MacFor(byte[] ipb)
        {
            int v = (ipb[1] << 16) | (ipb[2] << 8) | ipb[3];
            return new byte[] { 0x02, 0x53, 0x49, (byte)(0x21 + v / 8836 % 94), (byte)(0x21 + v / 94 % 94), (byte)(0x21 + v % 94) };
        }

        /// <summary>Factory state: every channel at its library default, names numbered.</summary>
        public void Reset()
        {
            In = new tag_new_input[Inputs];
            Out = new tag_new_output[Outputs];
            // Each input starts routed to the output of the same number.
            for (int i = 0; i < Inputs; i++) { In[i] = new tag_new_input(1); In[i].chID = (byte)i; In[i].name = Chars("Input " + (i + 1), MAX_NAME_CHAR); if (i < Outputs) In[i].SendTO = 1UL << i; }
            for (int i = 0; i < Outputs; i++) { Out[i] = new tag_new_output(1); Out[i].chID = (byte)i; Out[i].name = Chars("Output " + (i + 1), MAX_NAME_CHAR); Out[i].Mute = 0; }
            PortInA = Ports(Inputs, "AnaIn "); PortOutA = Ports(Outputs, "AnaOut ");
            PortInD = Ports(Inputs, "DigIn "); PortOutD = Ports(Outputs, "DigOut ");
            InGEQ = new tag_geq[Inputs]; OutGEQ = new tag_geq[Outputs];
            for (int i = 0; i < Inputs; i++) InGEQ[i] = new tag_geq((byte)MAX_GEQ_SECTION);
            for (int i = 0; i < Outputs; i++) OutGEQ[i] = new tag_geq((byte)MAX_GEQ_SECTION);
            OutFIR = new tag_fir[Outputs];
            for (int i = 0; i < Outputs; i++) { OutFIR[i] = new tag_fir(0); OutFIR[i].fir_coefs[0] = 1.0f; }
            InRMS = Dyn(Inputs); InPeak = Dyn(Inputs); OutRMS = Dyn(Outputs); OutPeak = Dyn(Outputs);
            PortInPEQ = new tag_eq[Inputs * 2];
            for (int i = 0; i < PortInPEQ.Length; i++) PortInPEQ[i] = new tag_eq(0);
            PresetNames = new string[PresetCount + 1];
            PresetNames[0] = "Current";
            for (int i = 1; i <= PresetCount; i++) PresetNames[i] = "Preset " + i;
            Presets.Clear();
            ParamTable.Clear();
            SysMute = kMUTE.UNMUTE;
            GroupID = 0;
            CurrentPreset = 0;
        }

        static tag_port[] Ports(int n, string prefix)
        {
            var p = new tag_port[n];
            for (int i = 0; i < n; i++) { p[i] = new tag_port(0); p[i].port_id = (byte)i; p[i].port_num = (byte)i; p[i].name = Chars(prefix + (i + 1), MAX_NAME_CHAR); }
            return p;
        }

        static tag_dynamic_exp[] Dyn(int n)
        {
            var d = new tag_dynamic_exp[n];
            for (int i = 0; i < n; i++) d[i] = new tag_dynamic_exp(0);
            return d;
        }

        public static char[] Chars(string s, int len)
        {
            char[] c = new char[len];
            for (int i = 0; i < len && i < s.Length; i++) c[i] = s[i];
            return c;
        }

        public static string Str(char[] c)
        {
            if (c == null) return "";
            var sb = new StringBuilder();
            foreach (char ch in c) { if (ch == '\0') break; sb.Append(ch); }
            return sb.ToString();
        }

        public static char[] Fit(char[] c, int len)
        {
            char[] r = new char[len];
            if (c != null) Array.Copy(c, r, Math.Min(len, c.Length));
            return r;
        }

        /// <summary>The search reply: the device record the library lists.</summary>
        public tag_dev BuildDev()
        {
            tag_dev d = new tag_dev(ModelID);
            d.deviceName = Chars(Name, MAX_NAME_CHAR + 1);
            d.modelName = Chars(ModelName, 8);
            d.ver = Chars(Version, 8);
            d.VolumeType = VolumeType;
            d.outputNumDSPuse = (byte)Outputs;
            d.SubModel = SubModel;
            d.ipaddr = System.Net.IPAddress.Parse(IP).GetAddressBytes();
            d.mac = (byte[])MAC.Clone();
            return d;
        }

        /// <summary>The serial as the 16 bytes the device reports in its handshake and id replies.</summary>
        public byte[] SerialBytes()
        {
            byte[] b = new byte[16];
            byte[] s = Encoding.ASCII.GetBytes(Serial);
            Array.Copy(s, b, Math.Min(16, s.Length));
            return b;
        }

        public tag_status BuildStatus()
        {
            tag_status s = new tag_status(8, 8);
            for (int i = 0; i < Inputs && i < 8; i++) s.inMute[i] = In[i].Mute;
            for (int i = 0; i < Outputs && i < 8; i++) { s.outMute[i] = Out[i].Mute; s.temp[i] = 35; }
            s.vdc = 0; s.vac = 1;
            s.sys_mute = SysMute;
            s.GroupID = GroupID;
            return s;
        }

        /// <summary>
        /// Meter value of a channel, worked out from its state: a notional -18 dBFS signal moved by
        /// the channel gain (tenths of a dB), -60 when the channel or the system is muted.
        /// </summary>
        public sbyte Meter(bool muted, int gainTenths)
        {
            if (muted || SysMute == kMUTE.MUTE) return -60;
            int v = -18 + gainTenths / 10;
            if (v > 0) v = 0; if (v < -60) v = -60;
            return (sbyte)v;
        }

        public sbyte InMeter(int i) => Meter(In[i].Mute != 0, In[i].gain);
        public sbyte OutMeter(int o)
        {
            // An output carries the loudest input routed to it (SendTO bit), plus its own gain.
            int best = -60;
            for (int i = 0; i < Inputs; i++)
                if (((In[i].SendTO >> o) & 1UL) != 0) best = Math.Max(best, InMeter(i));
            if (best <= -60 || Out[o].Mute != 0) return -60;
            int v = best + Out[o].Gain / 10;
            if (v > 0) v = 0; if (v < -60) v = -60;
            return (sbyte)v;
        }

        public tag_level BuildLevel()
        {
            tag_level l = new tag_level(MAX_INPUT_NUM, MAX_OUTPUT_NUM);
            for (int i = 0; i < Inputs && i < MAX_INPUT_NUM; i++) l.input_meter[i] = InMeter(i);
            for (int o = 0; o < Outputs && o < MAX_OUTPUT_NUM; o++)
            {
                l.out_meter[o] = OutMeter(o);
                // Limiter meter: how far the output sits above the RMS limiter threshold (tenths).
                int over = l.out_meter[o] - OutRMS[o].threshold / 10;
                l.limit_meter[o] = (sbyte)(OutRMS[o].bypass == 0 && over > 0 ? -over : 0);
            }
            return l;
        }

        /// <summary>Level record of the variable layout (VUType.DSPicoRACK): HA, input, output, limit.</summary>
        public byte[] BuildNewLevel()
        {
            var b = new List<byte> { (byte)VUType.DSPicoRACK, (byte)Inputs, (byte)Inputs, (byte)Outputs, (byte)Outputs };
            for (int i = 0; i < Inputs; i++) b.Add((byte)Meter(false, PortInA[i].gain));
            for (int i = 0; i < Inputs; i++) b.Add((byte)InMeter(i));
            for (int o = 0; o < Outputs; o++) b.Add((byte)OutMeter(o));
            for (int o = 0; o < Outputs; o++) b.Add(0);
            return b.ToArray();
        }

        /// <summary>The classic whole-scene record (4 in / 4 out) built from the current state.</summary>
        public tag_parameters BuildParameters()
        {
            tag_parameters p = new tag_parameters(1);
            p.preset_name = Chars(PresetNames[0], MAX_NAME_CHAR);
            for (int i = 0; i < MAX_INPUT_NUM; i++)
            {
                p.input[i].name = new char[MAX_NAME_CHAR];
                p.in_eq[i] = new tag_eq(0);
                if (i >= Inputs) continue;
                p.input[i].mute = In[i].Mute;
                p.input[i].gain = In[i].gain;
                p.input[i].pol = In[i].pol;
                p.input[i].input_select = In[i].input_select;
                p.input[i].LinkGroup = In[i].Link;
                p.input[i].name = Fit(In[i].name, MAX_NAME_CHAR);
                p.in_delay[i] = In[i].Delay;
                p.in_eq[i] = CopyEq(In[i].EQ);
                for (int o = 0; o < MAX_OUTPUT_NUM; o++) p.matrix[i * MAX_OUTPUT_NUM + o] = (byte)((In[i].SendTO >> o) & 1UL);
            }
            for (int o = 0; o < MAX_OUTPUT_NUM; o++)
            {
                p.output[o].name = new char[MAX_NAME_CHAR];
                p.out_eq[o] = new tag_eq(0);
                p.out_eq_pre[o] = new tag_eq(0);
                if (o >= Outputs) continue;
                p.outxover[o] = Out[o].XOVER;
                p.out_eq[o] = CopyEq(Out[o].EQ);
                p.out_eq_pre[o] = CopyEq(Out[o].EQH);
                p.out_delay[o] = Out[o].Delay;
                p.rms_limit[o] = Out[o].rms_limit;
                p.peak_limit[o] = Out[o].peak_limit;
                p.fir_bypass[o] = Out[o].FirBypass;
                p.output[o].mute = Out[o].Mute;
                p.output[o].gain = Out[o].Gain;
                p.output[o].pol = Out[o].pol;
                p.output[o].LinkGroup = Out[o].Link;
                p.output[o].name = Fit(Out[o].name, MAX_NAME_CHAR);
            }
            p.digitalFilter = DigitalFilter;
            p.volume_mode = VolumeType;
            p.sys_mute = SysMute;
            p.GroupID = GroupID;
            return p;
        }

        /// <summary>The current state in the layout the library saves scenes and presets in.</summary>
        public tag_parameters_send BuildParametersSend()
        {
            tag_parameters p0 = BuildParameters();
            tag_parameters_send p = new tag_parameters_send(1);
            p.preset_name = p0.preset_name;
            p.input = p0.input; p.in_delay = p0.in_delay; p.in_eq = p0.in_eq; p.matrix = p0.matrix;
            p.outxover = p0.outxover; p.out_eq = p0.out_eq; p.out_delay = p0.out_delay;
            p.rms_limit = p0.rms_limit; p.peak_limit = p0.peak_limit; p.output = p0.output;
            p.out_eq_pre = p0.out_eq_pre;
            for (int o = 0; o < Outputs && o < MAX_OUTPUT_NUM; o++)
            {
                p.out_fir[o].bypass = OutFIR[o].bypass;
                Array.Copy(OutFIR[o].fir_coefs, p.out_fir[o].fir_coefs, Math.Min(FIR_TAPS, OutFIR[o].fir_coefs.Length));
            }
            p.digitalFilter = DigitalFilter;
            p.audio_mode = VolumeType;
            p.sys_mute = SysMute;
            p.GroupID = GroupID;
            return p;
        }

        /// <summary>Takes a scene the library saved (tag_parameters_send) into the current state.</summary>
        public void ApplyParameters(tag_parameters_send p)
        {
            if (p.preset_name != null) PresetNames[0] = Str(p.preset_name);
            for (int i = 0; i < Inputs && i < MAX_INPUT_NUM; i++)
            {
                if (p.input != null)
                {
                    In[i].Mute = p.input[i].mute; In[i].gain = p.input[i].gain; In[i].pol = p.input[i].pol;
                    In[i].input_select = p.input[i].input_select; In[i].Link = p.input[i].LinkGroup;
                    if (p.input[i].name != null) In[i].name = Fit(p.input[i].name, MAX_NAME_CHAR);
                }
                if (p.in_delay != null) In[i].Delay = p.in_delay[i];
                if (p.in_eq != null && p.in_eq[i].eqSection != null) In[i].EQ = CopyEq(p.in_eq[i]);
                if (p.matrix != null)
                {
                    ulong mask = 0;
                    for (int o = 0; o < MAX_OUTPUT_NUM; o++) if (p.matrix[i * MAX_OUTPUT_NUM + o] != 0) mask |= 1UL << o;
                    In[i].SendTO = mask;
                }
            }
            for (int o = 0; o < Outputs && o < MAX_OUTPUT_NUM; o++)
            {
                if (p.outxover != null) Out[o].XOVER = p.outxover[o];
                if (p.out_eq != null && p.out_eq[o].eqSection != null) Out[o].EQ = CopyEq(p.out_eq[o]);
                if (p.out_eq_pre != null && p.out_eq_pre[o].eqSection != null) Out[o].EQH = CopyEq(p.out_eq_pre[o]);
                if (p.out_delay != null) Out[o].Delay = p.out_delay[o];
                if (p.rms_limit != null) Out[o].rms_limit = p.rms_limit[o];
                if (p.peak_limit != null) Out[o].peak_limit = p.peak_limit[o];
                if (p.out_fir != null && p.out_fir[o].fir_coefs != null)
                {
                    OutFIR[o].bypass = p.out_fir[o].bypass;
                    Array.Copy(p.out_fir[o].fir_coefs, OutFIR[o].fir_coefs, Math.Min(OutFIR[o].fir_coefs.Length, p.out_fir[o].fir_coefs.Length));
                    Out[o].FirBypass = p.out_fir[o].bypass;
                }
                if (p.output != null)
                {
                    Out[o].Mute = p.output[o].mute; Out[o].Gain = p.output[o].gain; Out[o].pol = p.output[o].pol;
                    Out[o].Link = p.output[o].LinkGroup;
                    if (p.output[o].name != null) Out[o].name = Fit(p.output[o].name, MAX_NAME_CHAR);
                }
            }
            DigitalFilter = p.digitalFilter;
            VolumeType = p.audio_mode;
            SysMute = p.sys_mute;
            GroupID = p.GroupID;
        }

        public static tag_eq CopyEq(tag_eq e)
        {
            tag_eq r = new tag_eq(0);
            r.bypass = e.bypass;
            if (e.eqSection != null)
                for (int i = 0; i < r.eqSection.Length && i < e.eqSection.Length; i++) r.eqSection[i] = e.eqSection[i];
            return r;
        }
    }
}
