/*
 * Two view models expose the graphic EQ settings of one channel for data binding. They read and
 * write shared arrays directly: ManageGroup.arrGroupDevice when GroupID > 0, otherwise
 * DSPdata.arrDetail by DeviceID. IOside 0 selects Input_GEQ and any other value selects
 * Output_GEQ, and chindex selects the channel. Each setter copies its value to the linked channels
 * cached in chLink, so UpdateLink must be called after links change. GEQ_Master_DATA sends master
 * bypass changes at once, while GEQ_Section_DATA counts freq, gain and Q edits and lets a timer
 * send them at most one command per tick.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.ConfigService;

using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels;

/// <summary>
/// Wraps the master bypass byte of one GEQ channel, found through the stored module header, and
/// sends changes to the device with section 0.
/// </summary>
public class GEQ_Master_DATA : INotifyPropertyChanged
{
    /// <summary>
    /// Holds the header values that pick the group or device, the input or output side and the
    /// channel that every property resolves against.
    /// </summary>
    private kStruct.tag_module_header modData = new(0);
    /// <summary>
    /// Lists the channel indices that receive a copy of each bypass write. Only the header
    /// constructor and UpdateLink assign it.
    /// </summary>
    public int[] chLink;
    /// <summary>
    /// Holds the band count from DSPdata.GetGEQband, read once at construction.
    /// </summary>
    public int GEQbandNum;

    public GEQ_Master_DATA() { }



    /// <summary>
    /// Takes the header and caches the link list and band count. Later link changes need
    /// UpdateLink.
    /// </summary>
    public GEQ_Master_DATA(kStruct.tag_module_header hdr)
    {
        modData = hdr;
        chLink = ManageDSP.GetChannelLink(modData);
        GEQbandNum = DSPdata.GetGEQband(modData);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this,
            new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Casts the stored bypass byte to kBYPASS. A group entry takes precedence over the device
    /// entry whenever GroupID is positive.
    /// </summary>
    public kBYPASS MasterBypass
    {
        get
        {
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0)
                    return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].bypass;
                return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].bypass;
            }
            if (modData.IOside == 0)
                return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].bypass;
            return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].bypass;
        }

        // Writes the own channel first and then the same byte to every linked channel on the same
        // side, so linked channels stay equal. It does not send anything or raise a change.
        set
        {
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].bypass = (byte)value;
                else
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].bypass = (byte)value;
            }
            else if (modData.IOside == 0)
                DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].bypass = (byte)value;
            else
                DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].bypass = (byte)value;

            // An empty link list skips mirroring and leaves only the own channel changed.
            if (chLink.Length != 0)
                for (var i = 0; i < chLink.Length; i++)
                    if (modData.GroupID > 0)
                    {
                        if (modData.IOside == 0)
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[chLink[i]].bypass = (byte)value;
                        else
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[chLink[i]].bypass = (byte)value;
                    }
                    else if (modData.IOside == 0)
                        DSPdata.arrDetail[modData.DeviceID].Input_GEQ[chLink[i]].bypass = (byte)value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_GEQ[chLink[i]].bypass = (byte)value;
        }
    }

    /// <summary>
    /// Gives a boolean view of the bypass for a bound switch. The getter is true whenever the
    /// stored value is nonzero.
    /// </summary>
    public bool ToggleBypass
    {
        get => MasterBypass == 0 ? false : true;
        // Compares the request with whether the bypass currently equals UNBYPASS. When they
        // already match, nothing is stored, raised or sent, which keeps repeated binding writes
        // from resending.
        set
        {
            var flag = false;
            if (MasterBypass == kBYPASS.UNBYPASS)
                flag = true;

            if (flag != value)
            {
                if (value)
                    MasterBypass = kBYPASS.UNBYPASS;
                else
                    MasterBypass = kBYPASS.BYPASS;
                // The change is raised before the command is sent, so the bound control updates
                // even if sending is slow.
                OnPropertyChanged(nameof(ToggleBypass));
                ManageDSP.SEND_GEQ(modData, 0, EQ_CMD.MASTER_BYPASS);
            }
        }
    }

    /// <summary>
    /// Turns a zero bypass into UNBYPASS and any other value into BYPASS. It changes only local
    /// data and linked channels, with no notification and no send.
    /// </summary>
    public void FlipMasterBypass()
    {
        if (MasterBypass == 0)
            MasterBypass = kBYPASS.UNBYPASS;
        else
            MasterBypass = kBYPASS.BYPASS;
    }

    /// <summary>
    /// Flips the bypass the same way and also sends the master-bypass command at once. It raises no
    /// property change, so callers that need the view updated also call UpdateBypass.
    /// </summary>
    public void FlipMasterBypass(bool SendNow)
    {
        if (MasterBypass == 0)
            MasterBypass = kBYPASS.UNBYPASS;
        else
            MasterBypass = kBYPASS.BYPASS;
        ManageDSP.SEND_GEQ(modData, 0, EQ_CMD.MASTER_BYPASS);
    }

    /// <summary>
    /// Lets external code that changed the bypass refresh the bound switch.
    /// </summary>
    public void UpdateBypass()
    {
        OnPropertyChanged(nameof(ToggleBypass));
    }

    public void UpdateLink()
    {
        chLink = ManageDSP.GetChannelLink(modData);
    }

}
/// <summary>
/// Represents one band (Section) of a channel's GEQ. It keeps frequency, gain and Q as indices into
/// the FFTConstaint tables, which lets controls step or type values. Index edits set the stored
/// value, queue a send and raise the matching display strings.
/// </summary>
public class GEQ_Section_DATA : INotifyPropertyChanged
{
    private kStruct.tag_module_header modData = new(0);
    /// <summary>
    /// These are static, so every instance shares them. Each constructor call overwrites them with
    /// the real table lengths.
    /// </summary>
    private static short MaxFreqTable = (short)FreqTableNum;
    private static short MaxQtable = (short)QVTableNum;
    /// <summary>
    /// Starts empty so the mirroring loops do nothing for an instance made with the parameterless
    /// constructor.
    /// </summary>
    public int[] chLink = new int[0];
    public int MaxGain { get; } = 18;

    private int _q_idx;
    private int _gain_idx;
    private int _freq_idx;
    private int _type_idx;

    public int MinGain { get; } = -18;
    /// <summary>
    /// Gives the number of gain table entries. Valid gain indices run from 0 to MaxGainTable - 1.
    /// </summary>
    public static int MaxGainTable = kStruct.EQgainTableNum;
    public int TotalBand;
    public int Section;
    public EQbandDSP EQbandData = new();
    public int idxGainNum => MaxGainTable;

    /// <summary>
    /// Gives the band's Q in hundredths, so 431 reads back as q_Value 4.31. The setter mirrors the
    /// value to linked channels and stores it in EQbandData.Q_DSP without sending.
    /// </summary>
    public ushort q
    {
        get
        {
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0) return ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].q;
                return ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].q;
            }
            if (modData.IOside == 0) return DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].q;
            return DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].q;
        }
        set
        {
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].q = value;
                else
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].q = value;
            }
            else if (modData.IOside == 0)
                DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].q = value;
            else
                DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].q = value;

            if (chLink.Length != 0)
                for (var i = 0; i < chLink.Length; i++)
                    if (modData.GroupID > 0)
                    {
                        if (modData.IOside == 0)
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[chLink[i]].eqSection[Section].q = value;
                        else
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[chLink[i]].eqSection[Section].q = value;
                    }
                    else if (modData.IOside == 0)
                        DSPdata.arrDetail[modData.DeviceID].Input_GEQ[chLink[i]].eqSection[Section].q = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_GEQ[chLink[i]].eqSection[Section].q = value;

            // Keeps the DSP snapshot in step with the stored value so a later send uses the new Q.
            EQbandData.Q_DSP = value;
        }
    }

    /// <summary>
    /// Holds the index into the frequency table, not a frequency in hertz.
    /// </summary>
    public ushort freq
    {
        get
        {
            ushort fin = 0;
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0) fin = ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].freq;
                else fin = ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].freq;
            }
            else
            {
                if (modData.IOside == 0) fin = DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].freq;
                else fin = DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].freq;
            }

            // Reads an out-of-range stored index as 0, so freq_str can always index
            // FFTConstaint.FreqTable.
            return fin < EQconstaint.FreqTableLength ? fin : (ushort)0;
        }
        set
        {
            ushort fin = 0;
            // A value at or above EQconstaint.FreqTableLength is stored as 0, not clamped to the
            // top entry.
            if (value < EQconstaint.FreqTableLength) fin = value;

            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].freq = fin;
                else
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].freq = fin;
            }
            else if (modData.IOside == 0)
                DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].freq = fin;
            else
                DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].freq = fin;

            if (chLink.Length != 0)
                for (var i = 0; i < chLink.Length; i++)
                    if (modData.GroupID > 0)
                    {
                        if (modData.IOside == 0)
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[chLink[i]].eqSection[Section].freq = fin;
                        else
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[chLink[i]].eqSection[Section].freq = fin;
                    }
                    else if (modData.IOside == 0)
                        DSPdata.arrDetail[modData.DeviceID].Input_GEQ[chLink[i]].eqSection[Section].freq = fin;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_GEQ[chLink[i]].eqSection[Section].freq = fin;

            EQbandData.Freq_DSP = fin;
        }
    }

    /// <summary>
    /// Holds the gain in hundredths of a dB, so -350 means -3.5 dB. It is written to the own
    /// channel and the linked channels and copied into EQbandData.Gain_DSP.
    /// </summary>
    public short gain
    {
        get
        {
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0) return ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].gain;
                return ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].gain;
            }
            if (modData.IOside == 0) return DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].gain;
            return DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].gain;
        }
        set
        {
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].gain = value;
                else
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].gain = value;
            }
            else if (modData.IOside == 0)
                DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].gain = value;
            else
                DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].gain = value;

            if (chLink.Length != 0)
                for (var i = 0; i < chLink.Length; i++)
                    if (modData.GroupID > 0)
                    {
                        if (modData.IOside == 0)
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[chLink[i]].eqSection[Section].gain = value;
                        else
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[chLink[i]].eqSection[Section].gain = value;
                    }
                    else if (modData.IOside == 0)
                        DSPdata.arrDetail[modData.DeviceID].Input_GEQ[chLink[i]].eqSection[Section].gain = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_GEQ[chLink[i]].eqSection[Section].gain = value;

            EQbandData.Gain_DSP = value;
        }
    }

    /// <summary>
    /// Holds the filter type code of this band. The getter and setter both turn any value at or
    /// above EQconstaint.EQtypeLength into 0.
    /// </summary>
    public byte EQtype
    {
        get
        {
            byte fin = 0;
            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0) fin = ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].type;
                else fin = ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].type;
            }
            else
            {
                if (modData.IOside == 0) fin = DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].type;
                else fin = DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].type;
            }

            return fin < EQconstaint.EQtypeLength ? fin : (byte)0;
        }
        set
        {
            byte fin = 0;
            if (value < EQconstaint.EQtypeLength) fin = value;

            if (modData.GroupID > 0)
            {
                if (modData.IOside == 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].eqSection[Section].type = fin;
                else
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].eqSection[Section].type = fin;
            }
            else if (modData.IOside == 0)
                DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].eqSection[Section].type = fin;
            else
                DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].eqSection[Section].type = fin;

            if (chLink.Length != 0)
                for (var i = 0; i < chLink.Length; i++)
                    if (modData.GroupID > 0)
                    {
                        if (modData.IOside == 0)
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[chLink[i]].eqSection[Section].type = fin;
                        else
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[chLink[i]].eqSection[Section].type = fin;
                    }
                    else if (modData.IOside == 0)
                        DSPdata.arrDetail[modData.DeviceID].Input_GEQ[chLink[i]].eqSection[Section].type = fin;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_GEQ[chLink[i]].eqSection[Section].type = fin;

            EQbandData.Type_DSP = fin;
        }
    }

    /// <summary>
    /// Gives Q as a number rounded to two decimals, for example stored 214 gives 2.14.
    /// </summary>
    public double q_Value
    {
        get => Math.Round(q / 100f, 2);
    }

    public string q_str
    {
        get => Math.Round((q / 100f), 2).ToString();
    }

    /// <summary>
    /// Looks up the hertz value for the stored index and formats it through TConvert.KiloFormat.
    /// </summary>
    public string freq_str
    {
        get => TConvert.KiloFormat(FFTConstaint.FreqTable[freq]);
    }

    public string gain_str
    {
        get => gain_db.ToString();
    }

    public string gain_str_db
    {
        get => gain_db.ToString() + "dB";
    }

    /// <summary>
    /// Converts between dB and the stored hundredths. The setter truncates toward zero, so 2.345 dB
    /// becomes 234.
    /// </summary>
    public double gain_db
    {
        get => (double)gain / 100;
        set => gain = (short)(value * 100d);
    }

    /// <summary>
    /// The getter recomputes the index from the current gain through DSPdata.GetGainIndex and
    /// caches it in _gain_idx. The setter compares against that cache, so a value equal to the last
    /// read index is ignored.
    /// </summary>
    public int gain_idx
    {
        get
        {
            _gain_idx = DSPdata.GetGainIndex(gain_db);
            return _gain_idx;
        }
        set
        {
            if (value == _gain_idx)
                return;

            // An index at or above the table size is ignored. Otherwise the table gain is stored,
            // a send is queued and both gain strings are raised.
            if (value < MaxGainTable)
            {
                gain_db = FFTConstaint.EqGain[value];
                SendData(EQ_CMD.GAIN);
                OnPropertyChanged(nameof(gain_str));
                OnPropertyChanged(nameof(gain_str_db));
            }
        }
    }

    /// <summary>
    /// The getter maps q_Value to a table index and caches it. The setter turns a table entry into
    /// hundredths, for example 2.14 becomes 214.
    /// </summary>
    public int q_idx
    {
        get
        {
            _q_idx = DSPdata.GetQindex(q_Value);
            return _q_idx;
        }
        set
        {
            if (value == _q_idx)
                return;

            // An index past the end of the table takes the last entry. Any new index then queues a
            // Q send and raises q_str.
            if (value <= MaxQtable - 1)
                q = (ushort)(FFTConstaint.QVFactorTable[value] * 100d);
            else if (value > MaxQtable - 1)
                q = (ushort)(FFTConstaint.QVFactorTable[MaxQtable - 1] * 100d);

            SendData(EQ_CMD.Q);
            OnPropertyChanged(nameof(q_str));
        }
    }


    /// <summary>
    /// Reads the frequency index straight from freq and caches it for the change check in the
    /// setter.
    /// </summary>
    public int freq_idx
    {
        get
        {
            _freq_idx = freq;
            return _freq_idx;
        }
        set
        {
            if (value == _freq_idx)
                return;

            // The index must be below MaxFreqTable here, and the freq setter then also zeroes
            // anything at or above EQconstaint.FreqTableLength.
            if (value < MaxFreqTable)
            {
                freq = (ushort)value;
                SendData(EQ_CMD.FREQ);
                OnPropertyChanged(nameof(freq_str));
            }
        }
    }


    /// <summary>
    /// Maps the stored type to an index. An accepted change is sent at once, because SendData sends
    /// TYPE directly, and no property change is raised.
    /// </summary>
    public int type_idx
    {
        get
        {
            _type_idx = EQtype;
            return _type_idx;
        }
        set
        {
            if (value == _type_idx)
                return;

            // Only the indices 0 to 3 are accepted, and anything else is ignored silently.
            if (value < 4)
            {
                EQtype = (byte)value;
                SendData(EQ_CMD.TYPE);
            }
        }
    }

    /// <summary>
    /// Sets gain from the table without sending or notifying. An index at or above the table size
    /// takes the last entry.
    /// </summary>
    public void SetGain_idx(int idx)
    {
        if (idx >= idxGainNum) idx = idxGainNum - 1;
        gain_db = FFTConstaint.EqGain[idx];
    }

    /// <summary>
    /// Refreshes the EQbandData snapshot from the stored values, for callers that changed the
    /// arrays outside these setters.
    /// </summary>
    public void GetDSPdata()
    {
        EQbandData.Freq_DSP = freq;
        EQbandData.Gain_DSP = gain;
        EQbandData.Q_DSP = q;
        EQbandData.Band = Section;
        EQbandData.Type_DSP = EQtype;
    }

    /// <summary>
    /// Parses typed text and applies it through the index properties, so a valid entry snaps to a
    /// table entry, queues a send and raises changes. It returns false only for empty, null or
    /// unparsable text.
    /// </summary>
    public bool StrTOvalue(string raw, EQ_CMD cmd)
    {
        if (raw == "") return false;
        if (raw == null) return false;
        if (double.TryParse(raw, out var dbl) == false)
            return false;

        // Uses GetIndex on the matching FFTConstaint table to choose the index. Other commands
        // leave the data unchanged but still return true.
        if (cmd == EQ_CMD.GAIN)
            gain_idx = GetIndex(dbl, FFTConstaint.EqGain);
        else if (cmd == EQ_CMD.FREQ)
            freq_idx = GetIndex(dbl, FFTConstaint.FreqTable);
        else if (cmd == EQ_CMD.Q)
            q_idx = GetIndex(dbl, FFTConstaint.QVFactorTable);
        return true;
    }

    /// <summary>
    /// Steps gain, frequency or Q one table entry up. At the last entry it does nothing. Each step
    /// goes through the index setter, so it also queues a send and raises changes.
    /// </summary>
    public void INC(EQ_CMD cmd)
    {
        if (cmd == EQ_CMD.GAIN)
        {
            // Reading gain_idx here refreshes the cached index, so the following increment is
            // compared against the current value.
            if (gain_idx < MaxGainTable - 1)
            {
                gain_idx++;
                return;
            }
        }
        else if (cmd == EQ_CMD.FREQ)
        {
            if (freq_idx < MaxFreqTable - 1)
            {
                freq_idx++;
                return;
            }
        }
        else if (cmd == EQ_CMD.Q && q_idx < MaxQtable - 1)
        {
            q_idx++;
        }
    }

    /// <summary>
    /// Steps one table entry down and stops at index 0, mirroring INC.
    /// </summary>
    public void DEC(EQ_CMD cmd)
    {
        if (cmd == EQ_CMD.GAIN)
        {
            if (gain_idx > 0)
            {
                gain_idx--;
                return;
            }
        }
        else if (cmd == EQ_CMD.FREQ)
        {
            if (freq_idx > 0)
            {
                freq_idx--;
                return;
            }
        }
        else if (cmd == EQ_CMD.Q && q_idx > 0)
        {
            q_idx--;
        }
    }

    /// <summary>
    /// Restores one parameter to its default. Gain becomes 0 dB and type becomes 0, while frequency
    /// and Q depend on whether the channel has more than 15 bands. SelfSend controls whether the
    /// device is told.
    /// </summary>
    public void RESET_EQ(EQ_CMD cmd, bool SelfSend)
    {
        if (cmd == EQ_CMD.GAIN)
        {
            gain = 0;
        }
        else if (cmd == EQ_CMD.FREQ)
        {
            // The default frequency tables are indexed by Section, so Section must lie within the
            // chosen 31-band or 15-band table.
            if (TotalBand > 15)
                freq = EQconstaint.DefaultGEQfreq31[Section];
            else
                freq = EQconstaint.DefaultGEQfreq15[Section];
        }
        else if (cmd == EQ_CMD.Q)
        {
            // In hundredths these are Q 4.31 for more than 15 bands and 2.14 otherwise.
            if (TotalBand > 15)
                q = 431;
            else
                q = 214;
        }
        else if (cmd == EQ_CMD.TYPE)
        {
            EQtype = 0;
        }

        // Change notifications are raised even when SelfSend is false, so the view shows the reset
        // value either way.
        if (SelfSend)
            SendData(cmd);
        UpdateDataChange(cmd);
    }

    /// <summary>
    /// Raises the display properties tied to one command. TYPE and any other command fall to the
    /// last branch, which raises all the strings and q_Value but not gain_idx.
    /// </summary>
    public void UpdateDataChange(EQ_CMD cmd)
    {
        if (cmd == EQ_CMD.Q)
        {
            OnPropertyChanged(nameof(q_str));
            OnPropertyChanged(nameof(q_Value));
        }
        else if (cmd == EQ_CMD.FREQ)
        {
            OnPropertyChanged(nameof(freq_str));
        }
        else if (cmd == EQ_CMD.GAIN)
        {
            OnPropertyChanged(nameof(gain_idx));
            OnPropertyChanged(nameof(gain_str));
            OnPropertyChanged(nameof(gain_str_db));
        }
        else
        {
            // This is the catch-all path used for TYPE and any other command.
            OnPropertyChanged(nameof(q_str));
            OnPropertyChanged(nameof(q_Value));
            OnPropertyChanged(nameof(freq_str));
            OnPropertyChanged(nameof(gain_str));
            OnPropertyChanged(nameof(gain_str_db));
        }
    }

    /// <summary>
    /// Re-reads the linked channels for this header. Setters use whatever list was cached last.
    /// </summary>
    public void UpdateLink()
    {
        chLink = ManageDSP.GetChannelLink(modData);
    }

    /// <summary>
    /// Freq, gain and Q changes only bump a pending counter atomically, so fast dragging collapses
    /// into fewer device commands. TYPE bypasses this and is sent at once.
    /// </summary>
    public void SendData(EQ_CMD cmd)
    {
        var step = true;
        if (cmd == EQ_CMD.FREQ)
            System.Threading.Interlocked.Increment(ref FreqCount);
        else if (cmd == EQ_CMD.GAIN)
            System.Threading.Interlocked.Increment(ref GainCount);
        else if (cmd == EQ_CMD.Q)
            System.Threading.Interlocked.Increment(ref Qcount);
        else if (cmd == EQ_CMD.TYPE)
        {
            ManageDSP.SEND_GEQ(modData, Section, EQ_CMD.TYPE);
            return;
        }

        // When tmrCount is 0 no timer has been started from this path, so one is created, and the
        // counter marks it as running.
        if (tmrCount == 0 & step)
        {
            tmrCount++;

            // The due time of 0 fires the first tick at once. The period is the whole FloodTime
            // in milliseconds.
            TickTimmer = new System.Threading.Timer(tmrTick,
                null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
        }
    }

    /// <summary>
    /// Holds the periodic timer whose callback runs tmrTick on a thread-pool thread. It is disposed
    /// after enough idle ticks.
    /// </summary>
    private System.Threading.Timer TickTimmer;
    /// <summary>
    /// Skip a send when the previous tick's send of the same kind is still running, since timer
    /// callbacks can overlap.
    /// </summary>
    private bool SendingFreq, SendingGain, SendingQ;
    /// <summary>
    /// The three counters hold the edits not yet sent for each kind. tmrCount is zero when no timer
    /// is running from SendData and otherwise counts idle ticks.
    /// </summary>
    private int FreqCount, GainCount, Qcount, tmrCount;

    /// <summary>
    /// Each tick sends at most one command, checking frequency first, then gain, then Q. With all
    /// three pending it takes three ticks to send everything.
    /// </summary>
    private void tmrTick(object timState)
    {
        if (FreqCount > 0)
        {
            if (!SendingFreq)
            {
                SendingFreq = true;
                // Takes a snapshot of the count before sending and subtracts only that. If 3 edits
                // were pending and 2 more arrive during the send, 2 remain and go out on the next
                // tick.
                var sent = FreqCount;
                ManageDSP.SEND_GEQ(modData, Section, EQ_CMD.FREQ);
                SendingFreq = false;
                System.Threading.Interlocked.Add(ref FreqCount, -sent);
            }
        }
        else if (GainCount > 0)
        {
            if (!SendingGain)
            {
                SendingGain = true;
                var sent = GainCount;
                ManageDSP.SEND_GEQ(modData, Section, EQ_CMD.GAIN);
                SendingGain = false;
                System.Threading.Interlocked.Add(ref GainCount, -sent);
            }
        }
        else if (Qcount > 0)
        {
            if (!SendingQ)
            {
                SendingQ = true;
                var sent = Qcount;
                ManageDSP.SEND_GEQ(modData, Section, EQ_CMD.Q);
                SendingQ = false;
                System.Threading.Interlocked.Add(ref Qcount, -sent);
            }
        }
        else
        {
            // Idle ticks keep incrementing tmrCount and ticks that send do not reset it. Once it
            // passes 300 the timer is disposed, and the reset to 0 lets the next SendData create a
            // new one.
            if (tmrCount > 300)
            {
                TickTimmer.Dispose();
                tmrCount = 0;
            }
            else
            {
                tmrCount++;
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this,
            new PropertyChangedEventArgs(propertyName));
    }

    public GEQ_Section_DATA() { }

    /// <summary>
    /// Binds the instance to one channel and band. It refreshes the shared table limits, caches the
    /// link list, the gain index and the band count, and fills EQbandData with the stored values
    /// and a bypass of 1.
    /// </summary>
    public GEQ_Section_DATA(kStruct.tag_module_header hdr, int section)
    {
        modData = hdr;
        chLink = ManageDSP.GetChannelLink(modData);
        Section = section;

        // These writes replace the static limits for all instances with the actual FFTConstaint
        // table lengths.
        MaxFreqTable = (short)FFTConstaint.FreqTable.Length;
        MaxQtable = (short)FFTConstaint.QVFactorTable.Length;
        // Seeds the cache so that a first gain_idx write equal to the current index is ignored.
        _gain_idx = DSPdata.GetGainIndex(gain_db);

        TotalBand = DSPdata.GetGEQband(modData);

        EQbandData.Freq_DSP = freq;
        EQbandData.Gain_DSP = gain;
        EQbandData.Q_DSP = q;
        EQbandData.Band = Section;
        EQbandData.Bypass_DSP = 1;
        EQbandData.Type_DSP = EQtype;
        // Starts the tick timer immediately with a FloodTime period while tmrCount stays 0.
        TickTimmer = new System.Threading.Timer(tmrTick,
            null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
    }
}
