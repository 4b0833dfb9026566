/*
 * Holds the delay setting of one input or output channel for data binding. Its properties read and
 * write a ushort delay in hundredths of a millisecond and a bypass byte directly in shared static
 * device data. That data is ManageGroup.arrGroupDevice when the header's GroupID is above 0 and
 * DSPdata.arrDevice otherwise, and every write is copied to the linked channels in chLink. Step
 * and set methods store the new value, then SendCurrentData starts a timer whose tick calls
 * ManageDSP.DELAY_SEND and raises evnDataChange. The bYPASS, ToggleBypass and DelayMS setters send
 * through ManageDSP at once instead.
 */
using static SyvoRio.lib.kStruct;
namespace SyvoRio.lib.ViewModels
{
    using System.ComponentModel;
    using System.Timers;

    public class Delay_DATA : INotifyPropertyChanged
    {
        /// <summary>
        /// Flood-control timer: the first change starts it and its own tick stops it, so edits made
        /// while it runs lead to one DELAY_SEND call rather than one per edit. It stays null after
        /// the parameterless constructor.
        /// </summary>
        private Timer tmrSendData;
        /// <summary>
        /// Only the header constructor sets this; while it is false, MaxDelay reports a fixed 100
        /// ms.
        /// </summary>
        public bool NewSession;

        /// <summary>
        /// GroupID, DeviceID, IOside and chindex of this header pick the storage slot that every
        /// property reads and writes.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);

        /// <summary>
        /// Indices of channels linked to this one on the same side; it stays empty until the header
        /// constructor fills it, so the copy loops skip.
        /// </summary>
        public int[] chLink = new int[0];

        /// <summary>
        /// Scroll step for INCdelay and DECdelay, in the stored unit of hundredths of a
        /// millisecond.
        /// </summary>
        ushort ScrollStep;

        #region [Event]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Signature of evnDataChange: the header of the module that was sent and its module type.
        /// </summary>
        public delegate void DataChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType);

        public event DataChange evnDataChange;
        #endregion

        #region Property Get Set
        /// <summary>
        /// Upper limit in milliseconds, taken from the model data of the group or the device;
        /// callers multiply it by 100 before comparing it with Delay.
        /// </summary>
        public double MaxDelay
        {
            get
            {
                if (!NewSession)
                    return 100;
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_Delay;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_Delay;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        return DSPdata.arrDevice[modData.DeviceID].ModelData.Input_Delay;
                    else
                        return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_Delay;
                }
            }
        }
        /// <summary>
        /// Raw bypass byte of this channel, where 0 is what bYPASS reports as kBYPASS.BYPASS; a
        /// write also reaches every linked channel but sends nothing to the device.
        /// </summary>
        public byte DelayBypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.bypass;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.bypass;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.bypass;
                    else
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.bypass;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.bypass = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.bypass = value;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.bypass = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.bypass = value;
                }

                // Linked channels receive the same byte in the array for the same side.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].Delay.bypass = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Delay.bypass = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].Delay.bypass = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Delay.bypass = value;
                        }
                    }//for chanel link
                }
            }
        }
        /// <summary>
        /// Delay in hundredths of a millisecond, so 250 means 2.5 ms; a write reaches linked
        /// channels but is only sent once SendCurrentData has run the timer.
        /// </summary>
        public ushort Delay
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.ms;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.ms;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.ms;
                    else
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.ms;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.ms = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.ms = value;
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.ms = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.ms = value;
                }

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].Delay.ms = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Delay.ms = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].Delay.ms = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Delay.ms = value;
                        }
                    }//for chanel link
                }
            }
        }

        /// <summary>
        /// Enum view of the bypass byte; the setter also hands the new byte to ManageDSP straight
        /// away, with no timer.
        /// </summary>
        public kBYPASS bYPASS
        {
            get
            {
                if (DelayBypass == 0) return kBYPASS.BYPASS;
                else return kBYPASS.UNBYPASS;
            }
            set
            {
                if (value == kBYPASS.BYPASS)
                    DelayBypass = 0;
                else if (value == kBYPASS.UNBYPASS)
                    DelayBypass = 1;
                else
                {
                    // Any kBYPASS value other than BYPASS and UNBYPASS flips the byte: 0 becomes
                    // 1, and anything else becomes 0.
                    if (DelayBypass == 0)
                        DelayBypass = 1;
                    else
                        DelayBypass = 0;
                }

                // Writes the linked channels again with the byte read back through DelayBypass,
                // whose setter has already copied it to them.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].Delay.bypass = DelayBypass;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Delay.bypass = DelayBypass;
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].Delay.bypass = DelayBypass;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Delay.bypass = DelayBypass;
                        }
                    }//for chanel link
                }

                if (modData.IOside == IOside.INPUT)
                    ManageDSP.INPUT_DELAY_BYPASS(modData, DelayBypass);
                else
                    ManageDSP.OUTPUT_DELAY_BYPASS(modData, DelayBypass);

            }
        }
        /// <summary>
        /// Cache of the last value read or set; each DelayMS read refreshes it, and the setter
        /// compares against it rather than the stored Delay.
        /// </summary>
        private double DelayMS_val;
        public double DelayMS
        {
            get
            {
                // Converts hundredths to milliseconds and rounds to two places to hide float
                // error, so a stored 1234 gives 12.34.
                DelayMS_val = System.Math.Round((double)(Delay / 100.0f), 2);
                return DelayMS_val;
            }
            set
            {
                var temp = System.Math.Round(value, 2);
                if (DelayMS_val != temp)
                {
                    DelayMS_val = temp;
                    // Back to hundredths, so 2.5 ms gives 250; the value is passed to ManageDSP
                    // here rather than written through the Delay property.
                    ushort newDelay = (ushort)((float)DelayMS_val * 100f);

                    if (modData.IOside == IOside.INPUT)
                        ManageDSP.INPUT_DELAY(modData, newDelay);
                    else
                        ManageDSP.OUTPUT_DELAY(modData, newDelay);

                    // Only the string is announced; DelayMS itself is recomputed on its next read.
                    OnPropertyChanged("DelayMS_str");
                }
            }
        }
        /// <summary>
        /// Two decimals with the current culture's separator, so 12.34 shows as "12.34 ms".
        /// </summary>
        public string DelayMS_str
        {
            get
            {
                return DelayMS.ToString("0.00") + " ms";
            }
        }

        /// <summary>
        /// Bypass byte as last read or set through ToggleBypass; it is 0 until then.
        /// </summary>
        private byte DelayBypass_val;
        /// <summary>
        /// True when the stored bypass byte is non-zero, which is the state bYPASS reports as
        /// UNBYPASS.
        /// </summary>
        public bool ToggleBypass
        {
            get
            {
                DelayBypass_val = DelayBypass;
                if (DelayBypass_val == 0)
                    return false;
                else
                    return true;
            }
            set
            {
                byte temp;
                if (value == true)
                    temp = 1;
                else
                    temp = 0;

                // Sends only when the value differs from the cached byte, and passes it to
                // ManageDSP without going through the DelayBypass property.
                if (DelayBypass_val != temp)
                {
                    DelayBypass_val = temp;
                    if (modData.IOside == IOside.INPUT)
                        ManageDSP.INPUT_DELAY_BYPASS(modData, temp);
                    else
                        ManageDSP.OUTPUT_DELAY_BYPASS(modData, temp);
                }
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Leaves NewSession false, chLink empty and the timer null, so SendCurrentData and the
        /// methods that call it need the header constructor.
        /// </summary>
        public Delay_DATA()
        {
        }
        /// <summary>
        /// Binds the instance to one module: loads its linked channels, switches MaxDelay to model
        /// lookups, and builds the send timer.
        /// </summary>
        public Delay_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;

            chLink = ManageDSP.GetChannelLink(modData);

            NewSession = true;
            // Converts the configured step from milliseconds to stored hundredths; a step of 0.5
            // would give 50.
            ScrollStep = (ushort)(kStruct.delayScrollmsStep * 100);

            // Same interval rule as the gain model: the whole of FloodTime in milliseconds, and
            // not started until the first change.
            tmrSendData = new Timer(ConfigService.FloodTime.TotalMilliseconds);
            tmrSendData.Elapsed += tmr_Tick;
        }
        /// <summary>
        /// Clamps a millisecond value to 0..MaxDelay, stores it in hundredths and starts the send
        /// timer. With a MaxDelay of 100, 12.345 stores 1234 after truncation, and 150 stores
        /// 10000.
        /// </summary>
        public void SetDelay(double delayMS)
        {
            ushort temp;

            temp = (ushort)(System.Math.Min(delayMS, MaxDelay) * 100);
            if (temp > (MaxDelay * 100))
                temp = (ushort)(MaxDelay * 100);
            // The check is on the input rather than on temp, so whatever the cast of a negative
            // product yields is replaced by 0.
            if (delayMS < 0)
                temp = 0;

            Delay = temp;

            SendCurrentData();
        }
        
        /// <summary>
        /// Adds one ScrollStep and clamps the result to MaxDelay; with a step of 50 and a MaxDelay
        /// of 100, 9980 becomes 10000.
        /// </summary>
        public void INCdelay()
        {
            ushort temp = (ushort)(Delay + ScrollStep);
            if (temp > (MaxDelay * 100))
                temp = (ushort)(MaxDelay * 100);

            Delay = temp;

            SendCurrentData();
        }
        
        /// <summary>
        /// Subtracts in int so that a result below zero can be clamped to 0 before the cast back:
        /// 30 minus 50 gives -20, which is stored as 0.
        /// </summary>
        public void DECdelay()
        {
            int temp = Delay - ScrollStep;

            if (temp < 0)
                temp = 0;

            Delay = (ushort)temp;

            SendCurrentData();
        }

        /// <summary>
        /// Starts the timer only when it is idle, so a countdown that is already running is left as
        /// is; the bound properties refresh at once either way.
        /// </summary>
        public void SendCurrentData()
        {
            if (!tmrSendData.Enabled)
            {
                tmrSendData.Start();
            }
            UpdateData();
        }

        /// <summary>
        /// Raises change notices for DelayMS and DelayMS_str so that bound views re-read the stored
        /// value.
        /// </summary>
        public void UpdateData()
        {
            OnPropertyChanged("DelayMS");
            OnPropertyChanged("DelayMS_str");
        }
        #endregion

        #region flood control
        /// <summary>
        /// With no SynchronizingObject set, this runs on a thread-pool thread. It stops the timer
        /// first so each started countdown fires once, then sends the module and raises
        /// evnDataChange on that thread.
        /// </summary>
        private void tmr_Tick(object source, ElapsedEventArgs e)
        {
            tmrSendData.Stop();
            ManageDSP.DELAY_SEND(modData);
            if (evnDataChange != null)
                evnDataChange(modData, kStruct.MODULE_TYPE.DELAY);
        }
        #endregion

    }
}
