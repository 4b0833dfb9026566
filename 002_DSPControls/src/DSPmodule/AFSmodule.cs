/*
 * A control that edits one AFS value and its bypass state on a shared device or group record, and
 * sends changes to the hardware through ManageDSP. Knob moves update the percent text at once, but
 * the write to the store and the send wait for a DispatcherTimer tick, so a burst of moves becomes
 * one send. The Lang property switches the header text between Thai and English.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SyvoRio.lib;

namespace DSP.Controls.DSPmodule
{
    public partial class AFSmodule : UserControl
    {
        /// <summary>
        /// Supplies GroupID, DeviceID and chindex, which select the record that every accessor
        /// below reads and writes; it must be set before UpdateData or any knob event runs.
        /// </summary>
        public SyvoRio.lib.kStruct.tag_module_header modData;
        public int[] chLink;
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(SyvoRio.lib.LangType), typeof(AFSmodule),
        new FrameworkPropertyMetadata(SyvoRio.lib.LangType.English, FrameworkPropertyMetadataOptions.AffectsRender, onLangChange));

        public SyvoRio.lib.LangType Lang
        {
            get { return (SyvoRio.lib.LangType)GetValue(LangProperty); }
            set
            {
                SetValue(LangProperty, value);
                UpdateLang();
            }
        }

        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            AFSmodule s = obj as AFSmodule;
            if (s != null)
            {
                s.Lang = (SyvoRio.lib.LangType)args.NewValue;
            }
        }

        private void UpdateLang()
        {
            if (Lang == LangType.Thai) { txtHeader.Text = "กันเสียงหอน"; }
            else { txtHeader.Text = "AFS"; }
        }

        /// <summary>
        /// A GroupID above zero selects the group array indexed by GroupID; zero or below falls
        /// back to the per-device array indexed by DeviceID. chindex then picks the channel's AFS
        /// entry.
        /// </summary>
        private DataStruct.tag_afs AFSdata
        {
            get
            {
                if (modData.GroupID > 0)
                { return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex]; }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex]; }
            }
            set
            {
                if (modData.GroupID > 0)
                { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex] = value; }
                else
                { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex] = value; }
            }
        }

        /// <summary>
        /// Reads and writes only the val field of the same record that AFSdata selects.
        /// </summary>
        private short AFSvalue
        {
            get
            {
                if (modData.GroupID > 0)
                { return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex].val; }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex].val; }
            }
            set
            {
                if (modData.GroupID > 0)
                { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex].val = value; }
                else
                { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex].val = value; }
            }
        }
        /// <summary>
        /// Throttles sends: it starts on the first knob change, and its tick sends the knob's
        /// latest value one FloodTime interval later.
        /// </summary>
        System.Windows.Threading.DispatcherTimer tmrAFSvalue = new System.Windows.Threading.DispatcherTimer();
        public AFSmodule()
        {
            InitializeComponent();
            tmrAFSvalue.Tick += new System.EventHandler(tmrTick);
            tmrAFSvalue.Interval = ConfigService.FloodTime;
            knbValue.MaximumValue = 1000;
            knbValue.MinimumValue = -1000;
        }

        public void UpdateData(int[] chli)
        {
            chLink = chli;
            knbValue.Value = AFSdata.val;
            // The stored value is tenths of a percent, so 255 shows as "25.50%", and the knob's
            // -1000 to 1000 range shows as -100.00% to 100.00%.
            double db = knbValue.Value / 10;
            txtValue.Text = db.ToString("0.00") + "%";
            if (AFSdata.bypass == 0x00)
            { cmdBypass.Tag = "eq_off_small"; }
            else
            { cmdBypass.Tag = "eq_on_small"; }
        }
        private void knbValue_evnValueChange(int DeviceID, double Value)
        {
            DataStruct.tag_afs data = AFSdata;
            if (data.val != (short)Value)
            {
                data.val = (short)Value;
                // A tick already pending is not restarted, so later moves in the same interval
                // only update the text.
                if (!tmrAFSvalue.IsEnabled) { tmrAFSvalue.Start(); }
                double db = Value / 10;
                txtValue.Text = db.ToString("0.00") + "%";
            }
        }

        private void tmrTick(object sender, EventArgs e)
        {
            tmrAFSvalue.Stop();
            // The knob's value at tick time is what reaches the store, not the first value that
            // started the timer.
            AFSvalue = (short)knbValue.Value;
            ManageDSP.PITCH_SHIFT(modData, DataStruct.Pitch_ShiftCmd.SetValue);

        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // The tag is chosen after the call, so the button shows the bypass byte the call
            // leaves in the store.
            ManageDSP.PITCH_SHIFT(modData, DataStruct.Pitch_ShiftCmd.BypassUpdate);
            if (AFSdata.bypass == 0x00)
            { cmdBypass.Tag = "eq_off_small"; }
            else
            { cmdBypass.Tag = "eq_on_small"; }
        }
    }
}
