/*
 * A WPF control that edits one limiter's threshold, hold, release and bypass settings through
 * three knobs, a level grid and a button, and keeps them in a Limiter_DATA built from a module
 * header. CreateLimit is the setup that sets chLink and isCreated; until it has run, UpdateData
 * does nothing. Each user edit writes the new value into LimitData and then raises evnDataChange
 * with chLink and the parameter type, so subscribers can read the new value from LimitData. A
 * threshold change from either the knob or the grid moves the grid's threshold marker.
 */
namespace DSP.Controls.Dynamics {
    using SyvoRio.lib;
    using static SyvoRio.lib.kStruct;
    using SyvoRio.lib.ViewModels;
    using DSP.Controls.Knob;
    using DSP.Controls;
    using DSP.Controls.Themes;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;


    /// <summary>
    /// Peak limiter block
    /// </summary>
    public partial class DynamicBlock : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Copied from LimitData only in CreateLimit and sent with every evnDataChange, so it stays
        /// null if only the constructor with a header was used.
        /// </summary>
        public int[] chLink;
        public SyvoRio.lib.kStruct.tag_module_header modData;
        public Limiter_DATA LimitData { get; set; }
        /// <summary>
        /// Set only by CreateLimit, and checked by UpdateData.
        /// </summary>
        bool isCreated = false;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds "eq_on_small" when PeakBypassToggle is true and "eq_off_small" when it is false;
        /// it raises no change notice itself, so code that sets it calls OnPropertyChanged
        /// afterwards.
        /// </summary>
        public string bBypass { get; set; } = "eq_off_small";

        /// <summary>
        /// Carries the linked channels and which limiter parameter changed.
        /// </summary>
        public delegate void LimitEvent(int[] chl, Limiter_Param_Type type);
        public event LimitEvent evnDataChange;

        public DynamicBlock() {
            InitializeComponent();
            // Makes XAML bindings such as bBypass resolve against this control.
            DataContext = this;
        }

        public DynamicBlock(SyvoRio.lib.kStruct.tag_module_header hdr) {
            InitializeComponent();
            DataContext = this;
            modData = hdr;
            LimitData = new Limiter_DATA(modData);

            #region Knobs

            knbThresh.MinValue = LimitData.PeakThreshMin;
            knbThresh.MaxValue = LimitData.PeakThreshMax;

            knbHold.MinValue = LimitData.PeakHoldMin;
            knbHold.MaxValue = LimitData.PeakHoldMax;

            knbRel.MinValue = LimitData.PeakRelMin;
            knbRel.MaxValue = LimitData.PeakRelMax;
            #endregion
            LimitGrid.DynamicLevleType = DrawerType.Comp24DB;
            // Dropping local resources and merging the current theme makes theme lookups come from
            // ThemeControl.CurrentTheme.
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }
        /// <summary>
        /// CreateLimit
        /// </summary>
        public void CreateLimit(SyvoRio.lib.kStruct.tag_module_header hdr) {
            if (SyvoRio.lib.kStruct.OEMid == OEMname.VELVELIN) {
                // Throws if the resource is missing, since FindResource does not return null.
                Color ph_load = (Color)FindResource("phantom_LoadCMD");
                knbThresh.KnobColor = ph_load;
            }
            modData = hdr;
            LimitData = new Limiter_DATA(modData);
            chLink = LimitData.chLink;
            #region Knobs

            knbThresh.MinValue = LimitData.PeakThreshMin;
            knbThresh.MaxValue = LimitData.PeakThreshMax;

            knbHold.MinValue = LimitData.PeakHoldMin;
            knbHold.MaxValue = LimitData.PeakHoldMax;

            knbRel.MinValue = LimitData.PeakRelMin;
            knbRel.MaxValue = LimitData.PeakRelMax;
            #endregion
            LimitGrid.DynamicLevleType = DrawerType.Comp24DB;
            isCreated = true;
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }
        /// <summary>
        /// Sets Current Theme
        /// </summary>
        public void ThemeChange() {
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }
        /// <summary>
        /// Updates Current Data Block
        /// </summary>
        public void UpdateData() {
            if (!isCreated) return;
            // Knobs and grid take their values from LimitData before LimitData.UpdateData is
            // called.
            knbThresh.Value = LimitData.peakThresh;
            knbHold.Value = LimitData.peakHold;
            knbRel.Value = LimitData.peakDecay;
            LimitGrid.ThresholdPos = LimitData.peakThresh;
            LimitData.UpdateData();
            if (LimitData.PeakBypassToggle) bBypass = "eq_on_small"; else bBypass = "eq_off_small";

            OnPropertyChanged(nameof(bBypass));
        }

        private void knbThresh_evnValueChange(int DeviceID, double Value) {
            // The cast drops the fraction toward zero, e.g. -6.7 becomes -6, so the grid marker
            // and LimitData hold whole numbers.
            LimitData.peakThresh = (short)Value;
            LimitGrid.ThresholdPos = LimitData.peakThresh;
            if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.peak_thresh);
        }

        private void knbHold_evnValueChange(int DeviceID, double Value) {
            // The ushort cast drops the fraction, e.g. 12.9 becomes 12.
            LimitData.peakHold = (ushort)Value;
            if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.peak_hold);
        }

        private void knbRel_evnValueChange(int DeviceID, double Value) {
            LimitData.peakDecay = (ushort)Value;
            if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.peak_decay);
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e) {
            LimitData.PeakBypassToggle = !LimitData.PeakBypassToggle;
            // bBypass is refreshed from the new toggle state before the change event is raised.
            if (LimitData.PeakBypassToggle) bBypass = "eq_on_small"; else bBypass = "eq_off_small";
            OnPropertyChanged(nameof(bBypass));
            if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.peak_toggle);
        }

        private void LimitGrid_evnValueChange(int DeviceID, double Value) {
            LimitData.peakThresh = (short)Value;
            LimitGrid.ThresholdPos = LimitData.peakThresh;
            // The grid path also moves the threshold knob, so knob, grid and data show the same
            // truncated value.
            knbThresh.Value = LimitData.peakThresh;
            if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.peak_thresh);

        }
    }
}
