/*
 * Holds the gain of one channel for data binding. Gain reads and writes a short in hundredths of a
 * dB in shared static device data; GroupID chooses group or device storage, IOside chooses the
 * field, and every write is copied to the linked channels. Gain_db and Gain_sli translate that
 * value into decibels and into a slider position, using the model's limits from
 * DSPdata.GetGainParam. Slider and step changes start a timer whose tick calls ManageDSP.GAIN_SEND
 * and raises evnGainChange, while gainString and RSTgain send at once.
 */
using static SyvoRio.lib.kStruct;
namespace SyvoRio.lib.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Timers;

    public class Gain_DATA : INotifyPropertyChanged
    {
        /// <summary>
        /// Flood-control timer built by each header constructor and started by the first change;
        /// its tick stops it, so all changes made during the interval lead to one GAIN_SEND call.
        /// </summary>
        private Timer tmrSendData;
        /// <summary>
        /// Every header constructor sets this; while it is false, Gain reads 0 and the Gain_sli
        /// setter does nothing.
        /// </summary>
        public bool NewSession;
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// Linked channel indices; they are null after the parameterless constructor, so writing
        /// Gain requires one of the header constructors.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Index into kStruct.DeviceModelLIB that chooses the gain parameter set for the input or
        /// output side.
        /// </summary>
        public int ModelID;

        #region [Event]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Signature of evnGainChange: the module header and its module type.
        /// </summary>
        public delegate void gainChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType);

        public event gainChange evnGainChange;

        #endregion

        #region Property Get Set

        /// <summary>
        /// Gain step of the side's parameter set; the int cast drops any fraction before the value
        /// is returned as a double. Sides other than INPUT and OUTPUT use parameter set 0.
        /// </summary>
        public double StepGain
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                {
                    return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Input_gain_type).GainStep;
                }
                else if (modData.IOside == IOside.OUTPUT)
                    return (int)DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Output_gain_type).GainStep;
                else
                    return (int)DSPdata.GetGainParam(0).GainStep;
            }
        }

        /// <summary>
        /// Lower gain limit in dB, taken from the model's input or output gain type, or from set 0
        /// for other sides; it is also the low end of the slider mapping.
        /// </summary>
        public int MinGain
        {
            get
            {          
                if (modData.IOside == IOside.INPUT)
                    return DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Input_gain_type).MinGain;
                else if (modData.IOside == IOside.OUTPUT)
                    return DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Output_gain_type).MinGain;
                else
                    return DSPdata.GetGainParam(0).MinGain;
            }
        }

        /// <summary>
        /// Upper limit in dB, chosen the same way as MinGain; any side that is neither INPUT nor
        /// OUTPUT reaches the final return.
        /// </summary>
        public int MaxGain
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                    return DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Input_gain_type).MaxGain;
                else if (modData.IOside == IOside.OUTPUT)
                    return DSPdata.GetGainParam(kStruct.DeviceModelLIB[ModelID].Output_gain_type).MaxGain; ;
                    return DSPdata.GetGainParam(0).MaxGain;
            }
        }

        /// <summary>
        /// Slider range used by Gain_sli, 0 to 100 unless a caller changes it.
        /// </summary>
        public int MaxSlider { set; get; } = 100;
        public int MinSlider { set; get; }
        /// <summary>
        /// Stored gain in hundredths of a dB, so -1250 means -12.5 dB. INPUT, AUXin and BTin use
        /// the gain, Volume and DCA fields of InputData; PORT_ANA_INPUT uses PortInputAnalog; any
        /// other side uses OutputData.Gain. For devices, PORT_ANA_INPUT is read from
        /// DSPdata.arrDetail rather than arrDevice.
        /// </summary>
        public short Gain
        {
            get
            {
                if (!NewSession)
                    return 0;
                 
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain;
                    else if (modData.IOside == IOside.AUXin)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Volume;
                    else if (modData.IOside == IOside.BTin)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].DCA;
                    else if (modData.IOside == IOside.PORT_ANA_INPUT)
                        return ManageGroup.arrGroupDevice[modData.GroupID].PortInputAnalog[modData.chindex].gain;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain;
                    else if (modData.IOside == IOside.AUXin)
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Volume;
                    else if (modData.IOside == IOside.BTin)
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].DCA;
                    else if (modData.IOside == IOside.PORT_ANA_INPUT)
                        return DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].gain;
                    else
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain;
                }
            }
            // Writes this channel and then every linked channel, using the same field choice;
            // nothing is sent to the device here.
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain = value;
                    else if (modData.IOside == IOside.AUXin)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Volume = value;
                    else if (modData.IOside == IOside.BTin)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].DCA = value;
                    else if (modData.IOside == IOside.PORT_ANA_INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].PortInputAnalog[modData.chindex].gain = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain = value;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain = value;
                    else if (modData.IOside == IOside.AUXin)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Volume = value;
                    else if (modData.IOside == IOside.BTin)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].DCA = value;
                    else if (modData.IOside == IOside.PORT_ANA_INPUT)
                        DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].gain = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain = value;
                }

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].gain = value;
                            else if (modData.IOside == IOside.AUXin)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].Volume = value;
                            else if (modData.IOside == IOside.BTin)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].DCA = value;
                            else if (modData.IOside == IOside.PORT_ANA_INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].PortInputAnalog[chLink[i]].gain = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Gain = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].gain = value;
                            else if (modData.IOside == IOside.AUXin)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].Volume = value;
                            else if (modData.IOside == IOside.BTin)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].DCA = value;
                            else if (modData.IOside == IOside.PORT_ANA_INPUT)
                                DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].gain = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Gain = value;
                        }
                    }
                }

            }
        }
        public string Gain_str
        {
            get
            {
                // Two decimals with the current culture's separator, so -12.5 shows as "-12.50
                // db".
                return Gain_db.ToString("0.00") + " db";
            }
        }

        public string Gain_str_short
        {
            get
            {
                return Gain_db.ToString("0.00");
            }
        }
        /// <summary>
        /// Each Gain_db read refreshes this cache, and the setter compares against it rather than
        /// the stored Gain.
        /// </summary>
        private double Gain_db_val;
        public double Gain_db
        {
            get
            {
                // Hundredths to dB: -1250 gives -12.5.
                Gain_db_val = (double)(Gain / 100.0f);
                return Gain_db_val;
            }
            set
            {
                if (Gain_db_val != value)
                {
                    Gain_db_val = value;
                    // Truncates to hundredths, so 3.5 dB stores 350; this path neither clamps to
                    // the limits nor starts the send timer.
                    Gain = (short)(value * 100);
                    OnPropertyChanged("Gain_str");
                    OnPropertyChanged("Gain_str_short");
                }
            }
        }
        /// <summary>
        /// Last slider position read or set; the setter skips all work when the same value arrives
        /// again.
        /// </summary>
        private double Gain_sli_val;
        public double Gain_sli
        {
            get
            {
                // Maps the current dB onto MinSlider..MaxSlider with TConvert, using
                // MinGain..MaxGain as the dB range.
                Gain_sli_val = TConvert.db2Value(Gain_db, MinSlider, MaxSlider, MinGain, MaxGain);
                return Gain_sli_val;
            }
            set
            {
                if (!NewSession)
                {
                    return;
                }

                if (Gain_sli_val != value)
                {
                    Gain_sli_val = value;
                    // Converts the slider position to dB and rounds it to 0.1 dB before storing,
                    // so -12.46 becomes -12.5 and is stored as -1250.
                    double gainDB = TConvert.Value2db(Gain_sli_val, MinSlider, MaxSlider, MinGain, MaxGain);
                    gainDB = Math.Round(gainDB, 1);
                    Gain = (short)(gainDB * 100);
                    // The send waits for the timer, yet subscribers are told now, and again when
                    // the tick sends.
                    SendCurrentGain();

                    if (evnGainChange != null)
                        evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
                }
            }
        }

        #endregion

        #region Function
        /// <summary>
        /// Leaves the timer and chLink null and NewSession false; only the header constructors make
        /// the object usable for edits.
        /// </summary>
        public Gain_DATA()
        {
        }
       
        /// <summary>
        /// Looks up the linked channels and the model ID from the header itself.
        /// </summary>
        public Gain_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);
            ModelID = DSPdata.GETmodelData(modData).ID;
            Gain_db_val = 0;
            NewSession = true;
            // No handler can be attached while the constructor runs, so these notices reach
            // nobody; they do not touch the timer, which is created afterwards.
            UpdateData();

            // The interval is the whole of FloodTime in milliseconds, so a FloodTime of 1.25 s
            // gives a 1250 ms interval. The timer is not started here; the
            // first change starts it.
            tmrSendData = new Timer(ConfigService.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }
        /// <summary>
        /// Takes the linked channels and the model ID from the caller instead of looking them up.
        /// </summary>
        public Gain_DATA(kStruct.tag_module_header hdr, int[] chl, int modelID)
        {
            modData = hdr;
            chLink = chl;
            ModelID = modelID;
            Gain_db_val = 0;
            NewSession = true;
            UpdateData();

            tmrSendData = new Timer(ConfigService.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }
        /// <summary>
        /// Same as the three-argument form, except that IO_Side replaces the header's side, so
        /// every property branch follows it.
        /// </summary>
        public Gain_DATA(kStruct.tag_module_header hdr, int[] chl, int modelID, IOside IO_Side)
        {
            modData = hdr;
            modData.IOside = IO_Side;
            chLink = chl;
            ModelID = modelID;
            Gain_db_val = 0;
            NewSession = true;
            UpdateData();

            tmrSendData = new Timer(ConfigService.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }

        /// <summary>
        /// Parses typed dB text with the current culture, clamps it to MinGain..MaxGain, and sends
        /// it at once with GAIN_SEND, without the Gain property or the timer. Text that fails to
        /// parse is ignored. With a MaxGain of 12, "20" sends 1200.
        /// </summary>
        public void gainString(string GainStr)
        {
            double tempgain;

            if (double.TryParse(GainStr,out tempgain))
            {
                if (tempgain > MaxGain)
                    tempgain = MaxGain;
                if (tempgain < MinGain)
                    tempgain = MinGain;
                var tempshort = (short)(tempgain * 100);

                ManageDSP.GAIN_SEND(modData, tempshort);
                UpdateData();

                if (evnGainChange != null)
                    evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
            }
            return;
        }

        /// <summary>
        /// Starts the countdown only when the timer is idle, and refreshes the bound properties at
        /// once.
        /// </summary>
        public void SendCurrentGain()
        {
            if (!tmrSendData.Enabled)
            {
                tmrStart();
            }
            UpdateData();
        }
        /// <summary>
        /// Sends 0 dB at once through ManageDSP, without writing the stored Gain here or touching
        /// the timer.
        /// </summary>
        public void RSTgain()
        {
            ManageDSP.GAIN_SEND(modData, 0);
            UpdateData();
            if (evnGainChange != null)
                evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
        }
        /// <summary>
        /// Raises the gain in 1 dB steps while it is below -12 dB and in 0.1 dB steps from there
        /// on, then clamps to MaxGain: -1250 becomes -1150, and -1200 becomes -1190.
        /// </summary>
        public void INCgain()
        {
            if (Gain_db < MaxGain)
            {
                if (Gain < -1200)
                    Gain += 100;
                else
                    Gain += 10;

                // The clamp comes after the step, so a step that overshoots lands exactly on the
                // limit.
                if (Gain > (MaxGain * 100))
                    Gain = (short)(MaxGain * 100);

                if (!tmrSendData.Enabled)
                {
                    tmrSendData.Start();
                }
                UpdateData();
            }
        }
        /// <summary>
        /// Mirror of INCgain with the boundary on the other side: above -12 dB it steps 0.1 dB, and
        /// at or below it steps 1 dB, so -1200 becomes -1300 and -1150 becomes -1160.
        /// </summary>
        public void DECgain()
        {
            if (Gain_db > MinGain)
            {
                if (Gain > -1200)
                    Gain -= 10;
                else
                    Gain -= 100;

                // A step that goes past the lower limit is pulled back to MinGain exactly.
                if (Gain < (MinGain * 100))
                    Gain = (short)(MinGain * 100);

                if (!tmrSendData.Enabled)
                {
                    tmrSendData.Start();
                }
                UpdateData();
            }
        }
       
        /// <summary>
        /// Notifies all four derived views so that bindings re-read Gain through them.
        /// </summary>
        public void UpdateData()
        {
            OnPropertyChanged("Gain_str");
            OnPropertyChanged("Gain_str_short");
            OnPropertyChanged("Gain_sli");
            OnPropertyChanged("Gain_db");
        }
        #endregion

        #region flood control
        /// <summary>
        /// SendCurrentGain checks Enabled before calling this.
        /// </summary>
        private void tmrStart()
        {
            tmrSendData.Start();
        }

        /// <summary>
        /// Stops the timer and releases it with Close, after which this instance can no longer
        /// start it.
        /// </summary>
        private void tmrStop()
        {
            if (tmrSendData != null)
            {
                tmrSendData.Stop();
                tmrSendData.Close();
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, this runs on a thread-pool thread. It stops first so
        /// one countdown gives one GAIN_SEND for the header, then raises evnGainChange on that
        /// thread.
        /// </summary>
        private void tmr_Tick(object source, ElapsedEventArgs e)
        {
            tmrSendData.Stop();
            ManageDSP.GAIN_SEND(modData);
            if (evnGainChange != null)
                evnGainChange(modData, kStruct.MODULE_TYPE.GAIN);
        }
        #endregion
    }


}
