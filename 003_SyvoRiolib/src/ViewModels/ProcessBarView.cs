/*
 * Tracks a multi-step operation as a percentage capped at 100, plus a step counter and a
 * ProcessState. Start, Start(int) or StartWithTabNumber reset the texts and counter and enable
 * progress. After that, INCtab adds one step's share (TabValue) and counts it, and INC adds any
 * amount. Finish forces 100 and turns progress off. While progress is off, every increment is
 * ignored until the next Clear.
 */
using SyvoRio.lib;
using System.ComponentModel;
using static SyvoRio.lib.kStruct;
namespace SyvoRio.lib.ViewModels
{
    public class ProcessBarView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string ? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        tag_module_header modData = new tag_module_header(0);
        public string Header { get; set; }
        public string Content { get; set; }
        public string Detail { get; set; }
        public string DetailSUB1 { get; set; }
        public string DetailSUB2 { get; set; }
        public double Value
        {
            get
            {
                return ValueProperty;
            }
            // Only the upper bound is enforced; values below zero are stored as given.
            set
            {
                if (value > 100)
                    ValueProperty = 100;
                else
                    ValueProperty = value;
            }
        }
        public double TabValue { get; set; }
        public ProcessState State { get; set; }
        public ProcessBarType PSBtype;
        private double ValueProperty;
        /// <summary>
        /// Reading this has a side effect: once Value reaches 100, State is switched to Finish.
        /// Value is capped, so this is true only at exactly 100.
        /// </summary>
        public bool FinishState
        {
            get
            {

                if (Value >= 100)
                {
                    State = ProcessState.Finish;
                    return true;
                }
                return false;
            }
        }
        public byte ProcessScreenShow = 0;
        /// <summary>
        /// Starts false, so increments before the first Clear or Start do nothing.
        /// </summary>
        private bool UsingProgress;
        private int ProcessCounterProperty = 0;
        public int Counter { get { return ProcessCounterProperty; } }
        public void CounterINC()
        {
            ProcessCounterProperty++;
        }
        public void INCtab()
        {
            if (!UsingProgress)
                return;

            // Rounding can keep the sum just under 100. With 3 steps TabValue is 100f/3, about
            // 33.333332, and three additions give about 99.999996, so FinishState stays false
            // until Finish is called.
            Value += TabValue;
            CounterINC();
            State = ProcessState.Waiting;
        }
        public void INCtab(string work)
        {
            if (!UsingProgress)
                return;

            Value += TabValue;
            CounterINC();
            State = ProcessState.Waiting;
        }
        public void INC(double val)
        {
            if (!UsingProgress)
                return;

            Value += val;
            State = ProcessState.Waiting;
        }
        public void Start()
        {

            State = ProcessState.Start;
            Clear();
        }
        public void Start(int TabNumber)
        {
            // As in SetTabNumber, TabNumber steps fill the bar. Clear leaves TabValue alone, so
            // the value set here survives.
            State = ProcessState.Start;
            // For example, 4 steps give 25 per step. Zero steps give infinity, so the first INCtab
            // jumps straight to the 100 cap.
            TabValue = 100f / TabNumber;
            Clear();
        }
        public void SetTabNumber(int tab)
        {
            TabValue = 100f / tab;
        }
        /// <summary>
        /// Takes a double, so fractional counts work: 2.5 gives 40 per step. Clear runs first here,
        /// while Start(int) sets TabValue before calling Clear.
        /// </summary>
        public void StartWithTabNumber(double tab)
        {
            Clear();
            State = ProcessState.Start;
            TabValue = (double)100.0 / tab;
        }
        public void Finish()
        {
            // Progress is turned off first, so increments that arrive later cannot change the
            // final 100.
            UsingProgress = false;
            Value = 100;
            State = ProcessState.Finish;
        }
        public void Finish(DebugUItype typ)
        {
            UsingProgress = false;
            Value = 100;
            State = ProcessState.Finish;
        }
        public void Finish(DebugUItype typ, string message)
        {
            UsingProgress = false;
            Value = 100;
            State = ProcessState.Finish;
        }
        /// <summary>
        /// TabValue is left as it is, so a step size set earlier still applies after the reset.
        /// UsingProgress is turned back on here.
        /// </summary>
        public void Clear()
        {
            ProcessCounterProperty = 0;
            State = SyvoRio.lib.kStruct.ProcessState.Start;
            Value = 0;
            Header = "";
            Content = "";
            Detail = "";
            DetailSUB1 = "";
            DetailSUB2 = "";
            UsingProgress = true;
        }

    }


}
