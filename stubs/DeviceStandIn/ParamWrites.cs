// Part of DeviceStandIn: a stand-in for a DSP device (see Program.cs), not a device.
using System;
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DeviceStandIn
{
    /// <summary>
    /// Applies one parameter write (MSG_PARAM_CTRL_REQ, a DataStruct.Cmd) to the state and gives
    /// back the Cmd the device reports in MSG_PARAM_CTRL_RES. The value layout is the library's:
    /// val[0] side, val[1] channel, val[2] value (or band for EQ/GEQ), val[3] EQ value.
    /// </summary>
    public static class ParamWrites
    {
        static bool Is(byte proc, ProcID id) => proc == (byte)id;

        public static Cmd Apply(DeviceState s, Cmd c)
        {
            short side = c.val[0], ch = c.val[1], v2 = c.val[2], v3 = c.val[3];
            byte proc = c.proc_id;
            IOside io = (IOside)(byte)side;
            bool eqLike = Is(proc, ProcID.ID_EQ) || Is(proc, ProcID.ID_GEQ) || Is(proc, ProcID.ID_EQ_PRE);
            s.ParamTable[(proc, c.cmd, side, ch, eqLike ? v2 : (short)0)] = c;
            s.ParamWrites++;

            // The system mute is written as ID_SYSTEM and reported as ID_SYS_MUTE, the process id
            // the library's reply parser reads it under; the value is in the band slot.
            if (Is(proc, ProcID.ID_SYS_MUTE) || Is(proc, ProcID.ID_SYSTEM))
            {
                s.SysMute = (kMUTE)(byte)v2;
                return Reply(c, (byte)ProcID.ID_SYS_MUTE);
            }
            if (Is(proc, ProcID.ID_GROUP_ID) || Is(proc, ProcID.PROC_GROUP))
            {
                s.GroupID = (byte)v2;
                return Reply(c, (byte)ProcID.ID_GROUP_ID);
            }
            if (Is(proc, ProcID.PROC_DEIVE))
            {
                // Preset name: val[2] is the preset number, the name travels in Cmd.name.
                if (v2 >= 0 && v2 < s.PresetNames.Length) s.PresetNames[v2] = DeviceState.Str(c.name);
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_DIGITAL_FILTER)) { s.DigitalFilter = c.cmd; return Reply(c, proc); }

            if (Is(proc, ProcID.ID_INPUT))
            {
                var cmd = (InputCmd)c.cmd;
                if (io == IOside.PORT_ANA_INPUT || io == IOside.PORT_DIGITAL_INPUT)
                {
                    var ports = io == IOside.PORT_ANA_INPUT ? s.PortInA : s.PortInD;
                    if (!InRange(ports, ch)) return Reply(c, proc);
                    if (cmd == InputCmd.INPUT_GAIN) ports[ch].gain = v2;
                    else if (cmd == InputCmd.INPUT_MUTE) ports[ch].mute = (byte)v2;
                    else if (cmd == InputCmd.INPUT_POL) ports[ch].phase = (byte)v2;
                    else if (cmd == InputCmd.INPUT_PHANTOM) ports[ch].phantom = (byte)v2;
                    else if (cmd == InputCmd.INPUT_NAME) ports[ch].name = DeviceState.Fit(c.name, MAX_NAME_CHAR);
                    else if (cmd == InputCmd.INPUT_LINK) ports[ch].Link = (byte)v2;
                    return Reply(c, proc);
                }
                if (!InRange(s.In, ch)) return Reply(c, proc);
                if (cmd == InputCmd.INPUT_GAIN) s.In[ch].gain = v2;
                else if (cmd == InputCmd.INPUT_MUTE) s.In[ch].Mute = (byte)v2;
                else if (cmd == InputCmd.INPUT_POL) s.In[ch].pol = (byte)v2;
                else if (cmd == InputCmd.INPUT_SELECT) s.In[ch].input_select = (byte)v2;
                else if (cmd == InputCmd.INPUT_LINK) s.In[ch].Link = (byte)v2;
                else if (cmd == InputCmd.INPUT_NAME) s.In[ch].name = DeviceState.Fit(c.name, MAX_NAME_CHAR);
                else if (cmd == InputCmd.INPUT_PHANTOM) s.In[ch].Phantom = (byte)v2;
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_OUTPUT))
            {
                var cmd = (OutputCmd)c.cmd;
                if (io == IOside.PORT_ANA_OUTPUT || io == IOside.PORT_DIGITAL_OUTPUT)
                {
                    var ports = io == IOside.PORT_ANA_OUTPUT ? s.PortOutA : s.PortOutD;
                    if (!InRange(ports, ch)) return Reply(c, proc);
                    if (cmd == OutputCmd.OUTPUT_GAIN) ports[ch].gain = v2;
                    else if (cmd == OutputCmd.OUTPUT_MUTE) ports[ch].mute = (byte)v2;
                    else if (cmd == OutputCmd.OUTPUT_POL) ports[ch].phase = (byte)v2;
                    else if (cmd == OutputCmd.OUTPUT_NAME) ports[ch].name = DeviceState.Fit(c.name, MAX_NAME_CHAR);
                    else if (cmd == OutputCmd.OUTPUT_LINK) ports[ch].Link = (byte)v2;
                    return Reply(c, proc);
                }
                if (!InRange(s.Out, ch)) return Reply(c, proc);
                if (cmd == OutputCmd.OUTPUT_GAIN) s.Out[ch].Gain = v2;
                else if (cmd == OutputCmd.OUTPUT_MUTE) s.Out[ch].Mute = (byte)v2;
                else if (cmd == OutputCmd.OUTPUT_POL) s.Out[ch].pol = (byte)v2;
                else if (cmd == OutputCmd.OUTPUT_LINK) s.Out[ch].Link = (byte)v2;
                else if (cmd == OutputCmd.OUTPUT_NAME) s.Out[ch].name = DeviceState.Fit(c.name, MAX_NAME_CHAR);
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_DELAY))
            {
                var cmd = (DelayCmd)c.cmd;
                if (side == 0 && InRange(s.In, ch))
                {
                    if (cmd == DelayCmd.DELAY_BYPASS) s.In[ch].Delay.bypass = (byte)v2; else if (cmd == DelayCmd.DELAY_MSEC) s.In[ch].Delay.ms = (ushort)v2;
                }
                else if (side != 0 && InRange(s.Out, ch))
                {
                    if (cmd == DelayCmd.DELAY_BYPASS) s.Out[ch].Delay.bypass = (byte)v2; else if (cmd == DelayCmd.DELAY_MSEC) s.Out[ch].Delay.ms = (ushort)v2;
                }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_EQ) || Is(proc, ProcID.ID_EQ_PRE))
            {
                bool pre = Is(proc, ProcID.ID_EQ_PRE) || io == IOside.EQH || io == IOside.EQHin;
                bool input = io == IOside.INPUT || io == IOside.EQHin || io == IOside.EQ_TONE;
                if (input && InRange(s.In, ch))
                {
                    if (pre || io == IOside.EQ_TONE) ApplyEq(ref s.In[ch].EQH, (PeqCmd)c.cmd, v2, v3);
                    else ApplyEq(ref s.In[ch].EQ, (PeqCmd)c.cmd, v2, v3);
                }
                else if (!input && InRange(s.Out, ch))
                {
                    if (pre) ApplyEq(ref s.Out[ch].EQH, (PeqCmd)c.cmd, v2, v3);
                    else ApplyEq(ref s.Out[ch].EQ, (PeqCmd)c.cmd, v2, v3);
                }
                else if (io == IOside.INSERT_PORT_INPUT && InRange(s.PortInPEQ, ch))
                    ApplyEq(ref s.PortInPEQ[ch], (PeqCmd)c.cmd, v2, v3);
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_GEQ))
            {
                tag_geq[] g = io == IOside.INPUT ? s.InGEQ : s.OutGEQ;
                if (InRange(g, ch))
                {
                    var cmd = (PeqCmd)c.cmd;
                    if (cmd == PeqCmd.EQ_BYPASS_ALL) g[ch].bypass = (byte)v3;
                    else if (InRange(g[ch].eqSection, v2))
                    {
                        if (cmd == PeqCmd.EQ_FREQ) g[ch].eqSection[v2].freq = (ushort)v3;
                        else if (cmd == PeqCmd.EQ_GAIN) g[ch].eqSection[v2].gain = v3;
                        else if (cmd == PeqCmd.EQ_QVALUE) g[ch].eqSection[v2].q = (ushort)v3;
                        else if (cmd == PeqCmd.EQ_TYPE) g[ch].eqSection[v2].type = (byte)v3;
                        else if (cmd == PeqCmd.EQ_BYPASS) g[ch].eqSection[v2].bypass = (byte)v3;
                    }
                }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_MIXER))
            {
                // MIXER_SWITCH: val[0] input, val[1] output, val[2] on/off.
                if ((MixerCmd)c.cmd == MixerCmd.MIXER_SWITCH && InRange(s.In, side) && ch >= 0 && ch < 64)
                {
                    if (v2 != 0) s.In[side].SendTO |= 1UL << ch; else s.In[side].SendTO &= ~(1UL << ch);
                }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_XOVER))
            {
                if (InRange(s.Out, ch))
                {
                    switch ((XoverCmd)c.cmd)
                    {
                        case XoverCmd.XOVER_HIGHPASS_BYPASS: s.Out[ch].XOVER.highpass.bypass = (byte)v2; break;
                        case XoverCmd.XOVER_HIGHPASS_TYPE: s.Out[ch].XOVER.highpass.type = (byte)v2; break;
                        case XoverCmd.XOVER_HIGHPASS_FREQ: s.Out[ch].XOVER.highpass.freq = (ushort)v2; break;
                        case XoverCmd.XOVER_LOWPASS_BYPASS: s.Out[ch].XOVER.lowpass.bypass = (byte)v2; break;
                        case XoverCmd.XOVER_LOWPASS_TYPE: s.Out[ch].XOVER.lowpass.type = (byte)v2; break;
                        case XoverCmd.XOVER_LOWPASS_FREQ: s.Out[ch].XOVER.lowpass.freq = (ushort)v2; break;
                    }
                }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_RMS_LIMIT))
            {
                if (InRange(s.Out, ch))
                {
                    switch ((RMS_LimitCmd)c.cmd)
                    {
                        case RMS_LimitCmd.RMS_LIMIT_BYPASS: s.Out[ch].rms_limit.bypass = (byte)v2; s.OutRMS[ch].bypass = (byte)v2; break;
                        case RMS_LimitCmd.RMS_LIMIT_THERSHOLD: s.Out[ch].rms_limit.threshold = v2; s.OutRMS[ch].threshold = v2; break;
                        case RMS_LimitCmd.RMS_LIMIT_RMS_TC: s.Out[ch].rms_limit.rms_tc = (ushort)v2; break;
                        case RMS_LimitCmd.RMS_LIMIT_DECAY: s.Out[ch].rms_limit.decay = (ushort)v2; s.OutRMS[ch].release = (ushort)v2; break;
                    }
                }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_PEAK_LIMIT))
            {
                if (InRange(s.Out, ch))
                {
                    switch ((PeakLimitCmd)c.cmd)
                    {
                        case PeakLimitCmd.PEAK_LIMIT_BYPASS: s.Out[ch].peak_limit.bypass = (byte)v2; s.OutPeak[ch].bypass = (byte)v2; break;
                        case PeakLimitCmd.PEAK_LIMIT_THERSHOLD: s.Out[ch].peak_limit.threshold = v2; s.OutPeak[ch].threshold = v2; break;
                        case PeakLimitCmd.PEAK_LIMIT_HOLD: s.Out[ch].peak_limit.hold = (ushort)v2; s.OutPeak[ch].hold = (ushort)v2; break;
                        case PeakLimitCmd.PEAK_LIMIT_DECAY: s.Out[ch].peak_limit.decay = (ushort)v2; s.OutPeak[ch].release = (ushort)v2; break;
                    }
                }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_FIR))
            {
                if ((FIR_Cmd)c.cmd == FIR_Cmd.FIR_BYPASS && InRange(s.Out, ch)) { s.Out[ch].FirBypass = (byte)v2; s.OutFIR[ch].bypass = (byte)v2; }
                return Reply(c, proc);
            }
            if (Is(proc, ProcID.ID_DYNAMICS))
            {
                // val[3] picks the block: 0 the RMS dynamics, otherwise the peak dynamics.
                tag_dynamic_exp[] arr = side == 0 ? (v3 == 0 ? s.InRMS : s.InPeak) : (v3 == 0 ? s.OutRMS : s.OutPeak);
                if (InRange(arr, ch))
                {
                    switch ((DynamicsCMD)c.cmd)
                    {
                        case DynamicsCMD.DYNAMICS_BYPASS: arr[ch].bypass = (byte)v2; break;
                        case DynamicsCMD.DYNAMICS_THRESHOLD: arr[ch].threshold = v2; break;
                        case DynamicsCMD.DYNAMICS_RATIO: arr[ch].ratio = (ushort)v2; break;
                        case DynamicsCMD.DYNAMICS_ATTACK: arr[ch].attack = (ushort)v2; break;
                        case DynamicsCMD.DYNAMICS_HOLD: arr[ch].hold = (ushort)v2; break;
                        case DynamicsCMD.DYNAMICS_RELEASE: arr[ch].release = (ushort)v2; break;
                        case DynamicsCMD.DYNAMICS_KNEE: arr[ch].knee = (ushort)v2; break;
                        case DynamicsCMD.DYNAMICS_OUTPUT_GAIN: arr[ch].makeup_gain = v2; break;
                        case DynamicsCMD.DYNAMICS_TYPE: arr[ch].type = (byte)v2; break;
                        case DynamicsCMD.DYNAMICS_MODE: arr[ch].mode = (byte)v2; break;
                    }
                }
                return Reply(c, proc);
            }
            // Any other process (pitch shift, signal generator, audio mode, ...) is kept in the
            // parameter table only and acknowledged as written.
            return Reply(c, proc);
        }

        static void ApplyEq(ref tag_eq eq, PeqCmd cmd, short band, short value)
        {
            if (cmd == PeqCmd.EQ_BYPASS_ALL) { eq.bypass = (byte)value; return; }
            if (!InRange(eq.eqSection, band)) return;
            switch (cmd)
            {
                case PeqCmd.EQ_BYPASS: eq.eqSection[band].bypass = (byte)value; break;
                case PeqCmd.EQ_FREQ: eq.eqSection[band].freq = (ushort)value; break;
                case PeqCmd.EQ_GAIN: eq.eqSection[band].gain = value; break;
                case PeqCmd.EQ_QVALUE: eq.eqSection[band].q = (ushort)value; break;
                case PeqCmd.EQ_TYPE: eq.eqSection[band].type = (byte)value; break;
                case PeqCmd.EQ_RESET: eq.eqSection[band].gain = 0; eq.eqSection[band].bypass = 1; break;
            }
        }

        static bool InRange(Array a, int i) => a != null && i >= 0 && i < a.Length;

        /// <summary>The reply carries what is now stored: the same side, channel and values, and the name.</summary>
        static Cmd Reply(Cmd c, byte procOut)
        {
            short[] v = new short[4];
            Array.Copy(c.val, v, 4);
            return new Cmd(procOut, c.cmd, v, DeviceState.Fit(c.name, MAX_NAME_CHAR));
        }
    }
}
