/*
 * Exposes device, meter and progress state to data-bound views, mostly by reading the shared
 * DSPdata arrays at a stored device index. SoftVUmeter turns raw levels into a smoothed meter
 * value: it converts each level to the minVU..maxVU range, then applies a fast attack and a
 * stepped decay. ProcessBarView tracks a percentage capped at 100. Its increments only take effect
 * between Clear, which each Start overload calls, and Finish. Device_DATA loads a model once in
 * its header constructor and then builds a preset picker list from DSPdata.arrDetail.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using SyvoRio.lib;

namespace SyvoRio.lib
{
    /// <summary>
    /// This is for XAML presentation only
    /// </summary>
    public class DSPdeviceBlock : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// A negative value means no device, and each getter below then returns "No Device". Any
        /// other value must be a valid index into DSPdata.arrDevice.
        /// </summary>
        public int DeviceID = -1;
        public string DeviceName
        {
            get { if (DeviceID < 0) return "No Device"; return DSPdata.arrDevice[DeviceID].devName; }
        }
        public string DeviceIP
        {
            get { if (DeviceID < 0) return "No Device"; return DSPdata.arrDevice[DeviceID].devIPstring; }
        }
        public string DeviceMAC
        {
            get { if (DeviceID < 0) return "No Device"; return DSPdata.arrDevice[DeviceID].devMACstring; }
        }
        public string DeviceVersion
        {
            // The version is stored as a char array, so it is turned into a string and passed
            // through kStruct.trimChartoString before display.
            get { if (DeviceID < 0) return "No Device"; return kStruct.trimChartoString(new string(DSPdata.arrDevice[DeviceID].DeviceDetail.ver)); }
        }
        public string DeviceModelName
        {
            get { if (DeviceID < 0) return "No Device"; return DSPdata.arrDevice[DeviceID].ModelData.ModelName; }
        }

        public void UpdateVU()
        {

        }
        /// <summary>
        /// Pass -1 to create a block that shows placeholder text.
        /// </summary>
        public DSPdeviceBlock(int DevID)
        {
            DeviceID = DevID;
        }
    }

    public class SoftVUmeter : INotifyPropertyChanged
    {
        /// <summary>
        /// Output range of the meter. Setting either bound recomputes the attack and decay
        /// thresholds in CalcSoftValue.
        /// </summary>
        private float _minVU;
        public float minVU
        {
            get { return _minVU; }
            set { _minVU = value; CalcSoftValue(); }
        }
        private float _maxVU = 1f;
        public float maxVU
        {
            get { return _maxVU; }
            set { _maxVU = value; CalcSoftValue(); }
        }
        /// <summary>
        /// Input level range, passed with minVU and maxVU to TConvert.db2Slide.
        /// </summary>
        public sbyte minLevel=0, maxLevel=96;
        /// <summary>
        /// The setter raises nothing, so UpdateVU raises PropertyChanged for it explicitly after
        /// assigning.
        /// </summary>
        public float BindingVU { get; set; }
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// tmpLevel is the last input level and tmpRES is the held peak that decays over calls.
        /// SoftRES is the previous output, used for averaging while decaying.
        /// </summary>
        private sbyte tmpLevel=0;
        private float tmpRES = 0f;
        private float SoftRES = 0f;
        /// <summary>
        /// These defaults match a 0..1 range: 15% peak jump, decay bands at 80% and 50%, and steps
        /// of 1%, 2% and 4%. CalcSoftValue rescales them for other ranges.
        /// </summary>
        private double PeakDiffValue = 0.15;
        private double relValue1 = 0.8;
        private double relValue2 = 0.5;
        private double decValue1 = 0.02;
        private double decValue2 = 0.03;
        private double decValue3 = 0.04;
        /// <summary>
        /// GetVUdata returns an already completed task, so the await continues synchronously within
        /// this call.
        /// </summary>
        public async void UpdateVU(sbyte DSPlevel) 
        {
            BindingVU = await GetVUdata(DSPlevel);
            OnPropertyChanged(nameof(this.BindingVU));
        }

        /// <summary>
        /// All work runs synchronously. The result is wrapped in a completed task only to fit the
        /// awaitable signature.
        /// </summary>
        public Task<float> GetVUdata(sbyte DSPlevel)
        {
            TaskCompletionSource<float> result = new TaskCompletionSource<float>();
            float NEWresult = 0f;
            // When the level is unchanged and tmpRES is zero or below, the block is skipped and 0
            // is returned. An unchanged level with tmpRES above zero still runs, so the decay can
            // continue.
            if (tmpLevel != DSPlevel || tmpRES > 0)
            {
                tmpLevel = DSPlevel;
                float NEWvalue = (float)TConvert.db2Slide(DSPlevel, minVU, maxVU, minLevel, maxLevel);
                // Rising: a small rise moves halfway. For example, tmpRES 0.2 and NEWvalue 0.3
                // differ by 0.1, which is not above 0.15, giving 0.25. A rise to 0.5 differs by
                // 0.3 and jumps straight to 0.5. In both cases the peak becomes NEWvalue.
                if (NEWvalue > tmpRES)
                {
                    NEWresult = NEWvalue - tmpRES;
                    if (NEWresult > PeakDiffValue)
                        NEWresult = NEWvalue;
                    else
                        NEWresult = (NEWresult / 2) + tmpRES;
                    tmpRES = NEWvalue;
                }
                else if (NEWvalue < tmpRES)
                {
                    // Falling: the held peak drops by a step chosen from its own height. Above
                    // relValue1 the step is decValue1, above relValue2 it is decValue2, otherwise
                    // decValue3. With the defaults, 0.9 drops by 0.01 and 0.3 drops by 0.04.
                    if (tmpRES > this.relValue1)
                        tmpRES -= (float)decValue1;
                    else if (tmpRES > this.relValue2)
                        tmpRES -= (float)decValue2;
                    else
                        tmpRES -= (float)decValue3;
                    // The decay never undershoots the current target level.
                    if (tmpRES < NEWvalue) tmpRES = NEWvalue;
                    // The output averages the previous output with the decayed peak. For example,
                    // SoftRES 0.6 and tmpRES 0.7 give 0.65. If the peak has reached zero or below,
                    // the output stays 0.
                    if (tmpRES > 0)
                        NEWresult = (float)((SoftRES + tmpRES) / 2.0f);
                }
                else
                {
                    // An equal value is returned unchanged.
                    NEWresult = NEWvalue;
                }
            }
            // Stored for the next call's decay averaging, including a 0 result from a skipped
            // update.
            SoftRES = NEWresult;
            result.SetResult(NEWresult);
            return result.Task;
        }

        private void CalcSoftValue()
        {
            // For example, minVU 0 and maxVU 2 give PeakDiffValue 0.3, relValue1 1.6, relValue2
            // 1.0 and steps of 0.02, 0.04 and 0.08. The bands are compared with the absolute
            // tmpRES and are not offset by minVU.
            float totalValue = this.maxVU - this.minVU;

            PeakDiffValue = (float)((totalValue * 15f) / 100f);
            relValue1 = (float)((totalValue * 80f) / 100f);
            relValue2 = (float)(totalValue * 50f) / 100f;
            decValue1 = (float)((totalValue * 1) / 100f);
            decValue2 = (float)((totalValue * 2) / 100f);
            decValue3 = (float)((totalValue * 4) / 100f);
        }
    }

    public class ProcessBarView : INotifyPropertyChanged
    {
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        public ProcessBarType PSBtype;
        public string Header { get; set; }
        public string Content { get; set; }
        public string Detail { get; set; }
        public string DetailSUB1 { get; set; }
        public string DetailSUB2 { get; set; }
        private double ValueProperty;
        /// <summary>
        /// Values above 100 are clamped to 100. Values below 0 are kept as given.
        /// </summary>
        public double Value { set { if (value>100) ValueProperty = 100; else ValueProperty = value; } get { return ValueProperty; } }
        public byte ProcessScreenShow;
        /// <summary>
        /// Increment used by INCtab, set to 100 divided by the step count. For example, 4 steps
        /// give 25 per step.
        /// </summary>
        public double TabValue { get; set; } = 0;
        private bool UsingProgress = false;
        public ProcessState State { get; set; }
        /// <summary>
        /// Reading this property has a side effect: once Value reaches 100 it also sets State to
        /// Finish.
        /// </summary>
        public bool FinishState
        {
            get
            {
                if (Value >= 100)
                {
                    this.State = ProcessState.Finish;
                    return true;
                }
                return false;
            }
        }
        private int ProcessCounterProperty;
        public int Counter { get { return ProcessCounterProperty; } }
        public void CounterINC()
        {
            ProcessCounterProperty++;
        }

        public void INCtab()
        {
            // Ignored unless UsingProgress is true. Clear sets that flag and Finish resets it.
            if (!UsingProgress) return;
            this.Value += TabValue;
            CounterINC();
            this.State = ProcessState.Waiting;
        }
        public void INC(double val)
        {
            if (!UsingProgress) return;
            this.Value += val;
            this.State = ProcessState.Waiting;
        }
        public void Start()
        {
            this.State = ProcessState.Start;
            Clear();
        }
        /// <summary>
        /// TabValue is set before Clear, and Clear does not reset it, so it survives. The division
        /// is floating point, so a TabNumber of 0 gives infinity rather than an exception.
        /// </summary>
        public void Start(int TabNumber)
        {
            this.State = ProcessState.Start;
            this.TabValue = 100f / TabNumber;
            Clear();
        }
        public void SetTabNumber(int tab)
        {
            this.TabValue = 100f / tab;
        }
        /// <summary>
        /// Here Clear runs first. Because tab is a double, the division is done in double, so 3
        /// steps give about 33.33.
        /// </summary>
        public void StartWithTabNumber(double tab)
        {
            Clear();
            this.State = ProcessState.Start;
            this.TabValue = (double)(100 / tab);
        }
        /// <summary>
        /// Turning progress off first means later INC or INCtab calls leave Value at 100.
        /// </summary>
        public void Finish()
        {
            UsingProgress = false;
            this.Value = 100;
            this.State = ProcessState.Finish;
        }
        /// <summary>
        /// Resets the counter, texts and value, and enables progress. TabValue is left untouched.
        /// </summary>
        public void Clear()
        {
            this.ProcessCounterProperty = 0;
            this.State = ProcessState.Start;
            this.Value = 0;
            this.Header = "";
            this.Content = "";
            this.Detail = "";
            this.DetailSUB1 = "";
            this.DetailSUB2 = "";
            this.UsingProgress = true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class InputView : INotifyPropertyChanged
    {
        public int[] chLink;
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        public HA_DATA HA;
        /// <summary>
        /// The header is kept and used to build the HA_DATA exposed through HA.
        /// </summary>
        public InputView(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            HA = new HA_DATA(modData);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// this class will link the device property to DSPdata
    /// for dynamic update function
    /// </summary>
    public class Device_DATA : INotifyPropertyChanged
    {
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        private kStruct.Device_Model _DSPmodel;
        public kStruct.Device_Model DSPmodel
        {
            // Until the header constructor has run, each read returns a new default model instead
            // of the cached one.
            get {
                if(isLoaded)
                return _DSPmodel;
                return new kStruct.Device_Model();
            }
        }
        private bool isLoaded = false;
        public string DeviceName
        {
            get
            {
                if (!isLoaded) return "No Device";
                return DSPdata.arrDevice[modData.DeviceID].devName;
            }
        }
        public string DeviceVersion
        {
            get
            {
                if (!isLoaded) return "No Device";
                return kStruct.trimChartoString(new string(DSPdata.arrDevice[modData.DeviceID].DeviceDetail.ver));
            }
        }
        public string DeviceIP
        {
            get
            {
                if (!isLoaded) return "0.0.0.0";
                return DSPdata.arrDevice[modData.DeviceID].devIPstring;
            }
        }
        public string DeviceModelName
        {
            get
            {
                if (!isLoaded) return "No Device";
                return DSPdata.arrDevice[modData.DeviceID].ModelData.ModelName;
            }
        }
        public string DeviceMAC
        {
            get
            {
                if (!isLoaded) return "No Device";
                return DSPdata.arrDevice[modData.DeviceID].devMACstring;
            }
        }
        public kStruct.Device_Model DeviceModel
        {
            get
            {
                if (!isLoaded) return new kStruct.Device_Model();
                return DSPdata.arrDevice[modData.DeviceID].ModelData;
            }
        }
        /// <summary>
        /// Unlike the other properties, this one does not check isLoaded. It reads and writes
        /// DSPdata.arrDevice at whatever DeviceID modData holds.
        /// </summary>
        public byte VolumeType
        {
            set { DSPdata.arrDevice[modData.DeviceID].DeviceDetail.VolumeType = value; }
            get { return DSPdata.arrDevice[modData.DeviceID].DeviceDetail.VolumeType; }
        }

        private System.Collections.Generic.List<PickerList_cls> _PresetList = new System.Collections.Generic.List<PickerList_cls>();
            
        /// <summary>
        /// Always returns the same list instance, which UpdatePresetList rebuilds in place without
        /// raising PropertyChanged.
        /// </summary>
        public System.Collections.Generic.List<PickerList_cls> PresetList { get { return _PresetList; }}

        public Device_DATA() { }
        /// <summary>
        /// isLoaded is set after the model is cached and before UpdatePresetList runs, because the
        /// preset loop reads PresetNum through the isLoaded-guarded DSPmodel getter.
        /// </summary>
        public Device_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            this._DSPmodel = DSPdata.GETmodelData(modData);
            isLoaded = true;
            UpdatePresetList();
        }
        public void UpdatePresetList()
        {
            _PresetList.Clear();
            // Each preset index becomes both the picker ID and the index into the device's
            // Preset_name array in DSPdata.arrDetail.
            for (byte i = 0; i < this.DSPmodel.PresetNum; i++)
            {
                string Name= DSPdata.arrDetail[modData.DeviceID].Preset_name[i].Name_String;
                _PresetList.Add(new PickerList_cls { ID = i, Name = Name });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
