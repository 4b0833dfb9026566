/*
 * Binds one channel's gain to a UI. The value is stored as a short in hundredths of a dB in the
 * shared device or group arrays, and is shown as dB text, a dB number and a slider position.
 * GroupID chooses group or device storage. IOside chooses the field: INPUT uses gain, AUXin
 * Volume, BTin DCA, and any other side the output Gain. Every write also goes to the linked
 * channels. Slider and step changes start a timer that sends once when it elapses, while text
 * entry and reset send at once.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;

namespace SyvoRio.lib
{
    public class Gain_DATA : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created only by the constructors that take a header, so the sending and stepping methods
        /// need one of those constructors to have run.
        /// </summary>
        private Timer tmrSendData;
        /// <summary>
        /// While false, Gain reads as 0 and Gain_sli ignores writes; the header constructors set it
        /// to true.
        /// </summary>
        public bool NewSession;
        /// <summary>
        /// Channel indexes that receive every value written to Gain; must not be null when Gain is
        /// set.
        /// </summary>
        public int[] chLink;
        public int ModelID;

        /// <summary>
        /// Raised with the header and MODULE_TYPE.GAIN after text entry, reset, a slider change or
        /// a timer send.
        /// </summary>
        public delegate void gainChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType);
        public event gainChange evnGainChange;

        /// <summary>
        /// StepGain, MinGain and MaxGain take their limits from the model's gain type:
        /// Input_gain_type for INPUT, and Output_gain_type for AUXin, BTin and outputs alike. Each
        /// value is truncated to int.
        /// </summary>
        public double StepGain
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                    return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Input_gain_type).GainStep;
                else return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Output_gain_type).GainStep;
            }
        }

        public int MinGain
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                    return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Input_gain_type).MinGain;
                else return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Output_gain_type).MinGain;
            }
        }

        public int MaxGain
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                    return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Input_gain_type).MaxGain;
                else return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Output_gain_type).MaxGain;
            }
        }


        /// <summary>
        /// Slider range handed to TConvert together with MinGain and MaxGain; it defaults to 0 to
        /// 100.
        /// </summary>
        public int MinSlider { get; set; }
        public int MaxSlider { get; set; } = 100;       

        private kStruct.tag_module_header modData = new kStruct.tag_module_header((Byte)0);

        public short Gain
        {
            get
            {
                if (!NewSession) return 0;
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain;
                    }
                    else if (modData.IOside == IOside.AUXin)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Volume;
                    }
                    else if (modData.IOside == IOside.BTin)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].DCA;
                    }
                    else return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain;
                    }
                    else if (modData.IOside == IOside.AUXin)
                    {
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Volume;
                    }
                    else if (modData.IOside == IOside.BTin)
                    {
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].DCA;
                    }
                    else return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain = value;
                    }
                    else if (modData.IOside == IOside.AUXin)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Volume = value;
                    }
                    else if (modData.IOside == IOside.BTin)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].DCA = value;
                    }
                    else ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain = value;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain = value;
                    }
                    else if (modData.IOside == IOside.AUXin)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Volume = value;
                    }
                    else if (modData.IOside == IOside.BTin)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].DCA = value;
                    }
                    else DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain = value;
                }
                // Linked channels get the same raw value in the same kind of field as the primary
                // channel; an empty array skips this step.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].gain = value;
                            }
                            else if (modData.IOside == IOside.AUXin)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].Volume = value;
                            }
                            else if (modData.IOside == IOside.BTin)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].DCA = value;
                            }
                            else ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Gain = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].gain = value;
                            }
                            else if (modData.IOside == IOside.AUXin)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].Volume = value;
                            }
                            else if (modData.IOside == IOside.BTin)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].DCA = value;
                            }
                            else DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Gain = value;
                        }
                    }
                }
            }
        }
        public string Gain_str
        {
            get { return Gain_db.ToString("0.00") + " db"; }
        }
        public string Gain_str_short
        {
            get { return Gain_db.ToString("0.00"); }
        }

        private double Gain_db_val;
        public double Gain_db
        {
            get
            {
                // Hundredths to dB: a stored -1250 reads as -12.5. Each read also refreshes the
                // cached value that the setter compares against.
                Gain_db_val = Gain / 100f;
                return Gain_db_val;
            }
            set
            {
                // The setter only changes stored values and raises text notices; nothing is sent
                // to the device. The short cast truncates, so 3.456 dB is stored as 345.
                if (Gain_db_val != value)
                {
                    Gain_db_val = value;
                    Gain = (short)((value) * (100));
                    OnPropertyChanged("Gain_str");
                    OnPropertyChanged("Gain_str_short");
                }
            }
        }

        private double Gain_sli_val;
        public double Gain_sli
        {
            get
            {
                // Recomputed from the stored gain on every read, so the slider follows changes
                // made elsewhere once Gain_sli is notified.
                Gain_sli_val = TConvert.db2Value(Gain_db, MinSlider, MaxSlider, MinGain, MaxGain);
                return Gain_sli_val;
            }
            set
            {
                if (!NewSession) return;
                if (Gain_sli_val != value)
                {
                    Gain_sli_val = value;
                    // Slider position to dB, rounded to 0.1 dB, then stored in hundredths: a
                    // result of -6.04 becomes -6.0 and is stored as -600.
                    double d_gain = TConvert.Value2db(Gain_sli_val, MinSlider, MaxSlider, MinGain, MaxGain);                    
                    d_gain = Math.Round(d_gain,1);
                    Gain = (short)((d_gain) * (100));
                    // Listeners are told at once, although the device send waits until the timer
                    // elapses.
                    SendCurrentGain();
                    if (evnGainChange != null) evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
                }
            }
        }

        /// <summary>
        /// 文字列指示でgainを指定
        /// </summary>
        /// <param name="GainStr"></param>
        public void gainString(String GainStr)
        {
            // Parsing uses the current culture; text that does not parse changes and sends
            // nothing.
            double d_gain=0;
            if (!Double.TryParse(GainStr, out d_gain)) return;
            // Text is read as dB, and the cast truncates: "-3.456" gives -345. The value goes
            // straight to GAIN_SEND, bypassing the timer, and UpdateData then makes bindings
            // reread the stored gain.
            Int16 ngain = (Int16)(d_gain * 100);
            ManageDSP.GAIN_SEND(modData, ngain);
            UpdateData();
            if (evnGainChange != null) evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);

        }

        /// <summary>
        /// タイマー経由での送信用
        /// </summary>
        public void SendCurrentGain()
        {
            // A timer that is already running keeps its first start time, so a burst of calls
            // within FloodTime still leads to one send.
            if (!tmrSendData.Enabled) tmrSendData.Start();
            UpdateData();
        }

        /// <summary>
        /// Gainを0に戻す
        /// </summary>
        public void RSTgain()
        {
            // Gain is not written here; 0 is passed to GAIN_SEND and bindings are then asked to
            // reread.
            ManageDSP.GAIN_SEND(modData, 0);
            UpdateData();
            if (evnGainChange != null) evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
        }

        /// <summary>
        /// 現在のGainを増加させる（-12dB未満は1dB、それ以外は0.1dB）
        /// </summary>
        public void INCgain()
        {
            if (Gain_db < (MaxGain))
            {
                // Below -12 dB (stored -1200) a step is 1 dB, otherwise 0.1 dB: -1250 goes to
                // -1150, but -1200 goes to -1190.
                if (Gain < -1200) Gain += 100; else Gain += 10;
                // Clamped to the top of the range: with MaxGain 10, 995 plus 10 gives 1005, which
                // is stored as 1000. Each assignment also updates the linked channels.
                if (Gain > (MaxGain * 100)) Gain = (Int16)(MaxGain * 100);
                if (!tmrSendData.Enabled) tmrSendData.Start();
                UpdateData();
            }
        }

        /// <summary>
        /// 現在のGainを減少させる（-12dB以下は1dB、それ以外は0.1dB）
        /// </summary>
        public void DECgain()
        {
            if (Gain_db > MinGain)
            {
                // Mirrors INCgain with the boundary on the other side: -1200 steps down to -1300,
                // and -1190 steps down to -1200.
                if (Gain > -1200) Gain -= 10; else Gain -= 100;
                // Clamped to MinGain times 100, so the step never goes below the model's minimum.
                if (Gain < (MinGain * 100)) Gain = (Int16)(MinGain * 100);
                if (!tmrSendData.Enabled) tmrSendData.Start();
                UpdateData();
            }
        }

        /// <summary>
        /// Raises change notices for all four views so bound controls reread them from the stored
        /// gain; it sends nothing.
        /// </summary>
        public void UpdateData()
        {
            OnPropertyChanged("Gain_str");
            OnPropertyChanged("Gain_str_short");
            OnPropertyChanged("Gain_sli");
            OnPropertyChanged("Gain_db");
        }

        private void tmrStart()
        {
            tmrSendData.Start();
        }

        private void tmrStop()
        {
            // The parameterless constructor leaves the timer null, hence the check.
            if (tmrSendData != null)
            {
                tmrSendData.Stop();
                tmrSendData.Close();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so evnGainChange handlers may
        /// run off the UI thread. The timer is stopped first so a burst gives one send, then the
        /// one-argument GAIN_SEND sends the current stored gain.
        /// </summary>
        private void tmr_Tick(Object source, System.Timers.ElapsedEventArgs e)
        {
            tmrSendData.Stop();
            ManageDSP.GAIN_SEND(modData);
            if (evnGainChange != null) evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
        }

        /// <summary>
        /// Leaves the timer, chLink and the real header unset, so setting Gain or sending needs one
        /// of the other constructors.
        /// </summary>
        public Gain_DATA() { }
        /// <summary>
        /// Channel links and the model ID are looked up from the header. The send delay comes from
        /// FloodTime in the program configuration.
        /// </summary>
        public Gain_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);
            ModelID = DSPdata.GETmodelData(modData).ID;
            Gain_db_val = 0;
            NewSession = true;
            UpdateData();
            tmrSendData = new Timer(kStruct.pgmConfig.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }
        /// <summary>
        /// Takes the links and model ID from the caller instead of looking them up.
        /// </summary>
        public Gain_DATA(kStruct.tag_module_header hdr, int[] chl, int modelID)
        {
            modData = hdr;
            chLink = chl;
            ModelID = modelID;
            Gain_db_val = 0;
            NewSession = true;
            UpdateData();
            tmrSendData = new Timer(kStruct.pgmConfig.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }
        public Gain_DATA(kStruct.tag_module_header hdr, int[] chl, int modelID, IOside IO_Side)
        {
            modData = hdr;
            // Overrides IOside on the stored header, which decides both the stored field Gain uses
            // and the gain type that sets the limits.
            modData.IOside = IO_Side;
            chLink = chl;
            ModelID = modelID;
            Gain_db_val = 0;
            NewSession = true;
            UpdateData();
            tmrSendData = new Timer(kStruct.pgmConfig.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }
    }
}
