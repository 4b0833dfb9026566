/*
 * Holds the state a device monitor keeps while polling a device: the request side and channel, a
 * level reading, how far acquisition has got and a set of received values. Most values are
 * properties whose setters also bump a counter, so callers can tell how many responses have
 * arrived by reading ParamRES, BypassRES, RESdetail or StatusRes instead of checking each value.
 * Every write counts, even one that stores the same number again. Because the type is a struct,
 * the counts advance only on the instance actually written, not on a copy of it.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{

    /// <summary>デバイス監視データ</summary>
    public struct tag_Device_RES
    {
        /// <param name="n">データ確認を行うチャンネル数</param>
        public tag_Device_RES(byte n)
        {
            // Plain fields assigned here touch no counter; only the property assignments below do.
            RESupdate = 0;
            RESside = IOside.INPUT;
            RESch = 0;
            RESchl = new int[0];
            RESwait = false;

            RESlevel = 0;
            CurrentProcess = ProcessState.Start;
            LevelSpeed = 0;

            SceneLoad = 0;

            // These go through setters, so InputGain, OutputGain, FIRdata, GPIdata and GPOdata
            // each add one to ParamRES. Starting from its default of zero, ParamRES is 5 when the
            // constructor returns.
            InputGain = 0;
            OutputGain = 0;

            FIRdata = 0;

            GPIdata = 0;
            GPOdata = 0;

            WifiSSIDlist = 0;

            RESdetail = 0;
            // The backing fields of NameRes and StatusRes are written directly, so RESdetail stays
            // at 0 after construction.
            _NameRes = 0;
            _StatusCount = 0;

            MainProcessTime = 0;
            SlowProcessTime = 0;
            MediumProcessTime = 0;
            FastProcessTime = 0;

            // This overwrites the earlier Start, so a new instance always leaves the constructor
            // in the Finish state.
            CurrentProcess = ProcessState.Finish;
        }

        /// <summary>デバイス固有情報データ取得の確認済データ数</summary>
        public int RESupdate;
        public IOside RESside;
        public short RESch;          // 要求チャンネル 特殊な機能を求める時に使用される 0x00 ~ 仕様に応じた要求番号
        /// <summary>
        /// Starts as an empty array rather than null, so reading its Length is valid on a new
        /// instance.
        /// </summary>
        public int[] RESchl;
        public bool RESwait;

        /// <summary>レベルメーターデータ</summary>
        public ushort RESlevel;
        /// <summary>データ取得の進行度</summary>
        public ProcessState CurrentProcess;
        /// <summary>データ取得を継続するタイミング</summary>
        public ushort LevelSpeed;

        /// <summary>シーンロードを通知する</summary>
        public int SceneLoad;

        /* RESchがゼロ指定の状態で各パラメータを求める */
        public int ParamRES;
        /// <summary>
        /// Counts writes to the bypass properties, while the parameter properties feed ParamRES
        /// instead.
        /// </summary>
        public int BypassRES;

        /// <summary>
        /// Each parameter property stores the value and adds one to ParamRES. Reading it has no
        /// side effect.
        /// </summary>
        public int InputGain
        {
            set
            {
                _InputGain = value;
                this.ParamRES++;
            }
            get { return _InputGain; }
        }
        private int _InputGain;

        public int OutputGain
        {
            set
            {
                _OutputGain = value;
                this.ParamRES++;
            }
            get { return _OutputGain; }
        }
        private int _OutputGain;

        public int GEQdata
        {
            set
            {
                _GEQdata = value;
                this.ParamRES++;
            }
            get { return _GEQdata; }
        }
        private int _GEQdata;

        /// <summary>
        /// Bypass setters like this one add to BypassRES only.
        /// </summary>
        public int GEQBypass
        {
            set
            {
                _GEQBypass = value;
                this.BypassRES++;
            }
            get { return _GEQBypass; }
        }
        private int _GEQBypass;

        public int PEQdata
        {
            set
            {
                _PEQdata = value;
                this.ParamRES++;
            }
            get { return _PEQdata; }
        }
        private int _PEQdata;

        /// <summary>
        /// Unlike the other bypass setters, this one adds one to both BypassRES and ParamRES, so a
        /// single write moves both counters.
        /// </summary>
        public int PEQBypass
        {
            set
            {
                _PEQBypass = value;
                this.BypassRES++;
                this.ParamRES++;
            }
            get { return _PEQBypass; }
        }
        private int _PEQBypass;

        public int InputDelay
        {
            set
            {
                _InputDelay = value;
                this.ParamRES++;
            }
            get { return _InputDelay; }
        }
        private int _InputDelay;

        public int InputDelayBypass
        {
            set
            {
                _InputDelayBypass = value;
                this.BypassRES++;
            }
            get { return _InputDelayBypass; }
        }
        private int _InputDelayBypass;

        public int OutputDelay
        {
            set
            {
                _OutputDelay = value;
                this.ParamRES++;
            }
            get { return _OutputDelay; }
        }
        private int _OutputDelay;

        public int OutputDelayBypass
        {
            set
            {
                _OutputDelayBypass = value;
                this.BypassRES++;
            }
            get { return _OutputDelayBypass; }
        }
        private int _OutputDelayBypass;

        public int FIRdata
        {
            set
            {
                _FIRdata = value;
                this.ParamRES++;
            }
            get { return _FIRdata; }
        }
        private int _FIRdata;

        public int FIRBypass
        {
            set
            {
                _FIRBypass = value;
                this.BypassRES++;
            }
            get { return _FIRBypass; }
        }
        private int _FIRBypass;

        public int PanelEQ
        {
            set
            {
                _PanelEQ = value;
                this.ParamRES++;
            }
            get { return _PanelEQ; }
        }
        private int _PanelEQ;

        public int Dynamic
        {
            set
            {
                _Dynamic = value;
                this.ParamRES++;
            }
            get { return _Dynamic; }
        }
        private int _Dynamic;

        public int DynamicBypass
        {
            set
            {
                _DynamicBypass = value;
                this.BypassRES++;
            }
            get { return _DynamicBypass; }
        }
        private int _DynamicBypass;

        public int GPIdata
        {
            set
            {
                _GPIdata = value;
                this.ParamRES++;
            }
            get { return _GPIdata; }
        }
        private int _GPIdata;

        public int GPOdata
        {
            set
            {
                _GPOdata = value;
                this.ParamRES++;
            }
            get { return _GPOdata; }
        }
        private int _GPOdata;

        /// <summary>
        /// A plain field, so writing it changes no counter.
        /// </summary>
        public int WifiSSIDlist;



        /* 以下は、設定値取得後に変更する可能性のない値の取得に使用する */
        public int RESdetail;

        /// <summary>
        /// Each write adds one to RESdetail.
        /// </summary>
        public int NameRes
        {
            set
            {
                _NameRes = value;
                RESdetail++;
            }
            get { return _NameRes; }
        }
        private int _NameRes;

        /// <summary>
        /// Stores the value without touching any counter, so writes here never show up in RESdetail
        /// or StatusRes.
        /// </summary>
        public int XoverRes
        {
            set
            {
                _XoverRes = value;
            }
            get { return _XoverRes; }
        }
        private int _XoverRes;

        /// <summary>
        /// StatusRes++ reads StatusRes and writes back one more through its setter, which also adds
        /// to RESdetail. From zero, writing LEDcoorRes and then BrightnessRes leaves StatusRes at 2
        /// and RESdetail at 2.
        /// </summary>
        public int LEDcoorRes
        {
            set
            {
                _LEDcoorRes = value;
                StatusRes++;
            }
            get { return _LEDcoorRes; }
        }
        private int _LEDcoorRes;

        public int BrightnessRes
        {
            set
            {
                _BrightnessRes = value;
                StatusRes++;
            }
            get { return _BrightnessRes; }
        }
        private int _BrightnessRes;

        /// <summary>
        /// Any write, even one that resets it to 0, adds one to RESdetail, so clearing StatusRes
        /// still moves RESdetail.
        /// </summary>
        public int StatusRes
        {
            set
            {
                _StatusCount = value;
                RESdetail++;
            }
            get { return _StatusCount; }
        }
        private int _StatusCount;


        /// <summary>タイマー割込みでの処理時間</summary>
        public int MainProcessTime;
        /// <summary>
        /// Plain fields with no setter logic, so like MainProcessTime they change no counter when
        /// written.
        /// </summary>
        public int SlowProcessTime;
        public int MediumProcessTime;
        public int FastProcessTime;
    }

}
