/*
 * Shows one device as a row: it copies name, address, model, group, mute and mode from the shared
 * DSPdata.arrDevice entry into bound string properties, then raises change notifications for them.
 * It fades in the first time it is filled. Pressing on the row is treated two ways, driven by a
 * one-second timer and a press counter: a single press identifies the device, and a second press
 * within the second raises the settings event. The device index and the row index are both set
 * from outside, and the displayed row number only changes on the next UpdateData.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;

using SyvoRio.lib;
using static SyvoRio.lib.kStruct;


namespace DSP.Controls.Device {
    public partial class DeviceColumn : UserControl, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// These are plain auto-properties with no notification of their own, so the view only sees
        /// a new value after an explicit OnPropertyChanged call; UpdateData pairs every assignment
        /// with one.
        /// </summary>
        public string devNumber {
            get;
            set;
        }
        public string devIDnum {
            get;
            set;
        }
        public string devName {
            get;
            set;
        }
        public string devIP {
            get;
            set;
        }
        public string devMAC {
            get;
            set;
        }
        public string devModel {
            get;
            set;
        }
        public string devGroup {
            get;
            set;
        }
        public string labStatusContent {
            get;
            set;
        } = "";
        public string cmdEditContext {
            get;
            set;
        }
        public string cmdMuteContext {
            get;
            set;
        }
        public string labStatusContext {
            get;
            set;
        }
        public string labLAG {
            get;
            set;
        }
        
        /// <summary>
        /// Both events carry the index this row was last updated with, so a handler can look the
        /// device up in DSPdata.arrDevice.
        /// </summary>
        public delegate void ctrCMD(int DeviceID);
        public event ctrCMD evnEDIT;
        public event ctrCMD evnSetting;

        /// <summary>
        /// Index into DSPdata.arrDevice; it must be set through UpdateData(int) before any click
        /// handler runs, because every handler reads it.
        /// </summary>
        private int DeviceID;
        private int ROW;
        /// <summary>
        /// Set only by the first fade tick, not when the fade is started, so UpdateData calls made
        /// before that tick call Start again.
        /// </summary>
        private bool FirstUpdate;
        /// <summary>
        /// Counts presses on the border inside the current one-second window.
        /// </summary>
        private int ck;
        private System.Timers.Timer ckTimer = new System.Timers.Timer();
        private DispatcherTimer tmrTransFrm = new DispatcherTimer();


        /// <summary>
        /// The row starts fully transparent and stays so until the first UpdateData starts the fade
        /// timer; the click timer fires once after 1000 ms.
        /// </summary>
        public DeviceColumn() {
            InitializeComponent();
            this.DataContext = this;
            ckTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);
            ckTimer.Interval = 1000;
            tmrTransFrm.Tick += new EventHandler(TransFrm_Tick);
            tmrTransFrm.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.Opacity = 0;
        }

        /// <summary>
        /// Only stores the index; devNumber is built from it on the next UpdateData, for example 3
        /// becomes "3#".
        /// </summary>
        public void RowIND(int ind) {
            ROW = ind;
        }

        private void TransFrm_Tick(object sender, EventArgs e) {
            this.FirstUpdate = true;
            // Each 10 ms tick adds 0.1, so the fade takes about ten ticks. Math.Min pins the value
            // to exactly 1 even when repeated 0.1 additions fall just short or overshoot, which is
            // what lets the equality test below stop the timer.
            this.Opacity = Math.Min(1, this.Opacity + 0.1);
            if (this.Opacity == 1)
                tmrTransFrm.Stop();
        }

        public void UpdateData(int devID) {
            DeviceID = devID;
            UpdateData();
        }

        /// <summary>
        /// Reads the device at DeviceID from the shared table, so DeviceID must already point at a
        /// valid entry.
        /// </summary>
        public void UpdateData() {
            if (FirstUpdate == false)
                tmrTransFrm.Start();

            // The lag text is only refreshed while the device is online; in every other mode the
            // last value stays on screen but is still announced.
            if (DSPdata.arrDevice[DeviceID].dev_Mode == kStruct.DEV_MODE.ONLINE) {
                labLAG = DSPdata.DeviceAr[DeviceID].DevLag.ToString();
            }
            OnPropertyChanged("labLAG");

            devNumber = ROW.ToString() + "#";
            devIDnum = "Device ID=" + DeviceID.ToString();
            devName = DSPdata.arrDevice[DeviceID].devName;
            devIP = DSPdata.arrDevice[DeviceID].devIPstring;
            devMAC = DSPdata.arrDevice[DeviceID].devMACstring;
            devModel = DSPdata.arrDevice[DeviceID].ModelData.ModelName;
            devGroup = DSPdata.arrDevice[DeviceID].devGroupName;
            OnPropertyChanged("devNumber");
            OnPropertyChanged("devIDnum");
            OnPropertyChanged("devName");
            OnPropertyChanged("devIP");
            OnPropertyChanged("devMAC");
            OnPropertyChanged("devModel");
            OnPropertyChanged("devGroup");

            // A device that belongs to a group (GroupID above 0) gets an empty edit state;
            // cmdEdit_Click checks the same test before raising evnEDIT.
            if (DSPdata.arrDevice[DeviceID].Parameter.GroupID > 0) {
                cmdEditContext = "";
            }
            else {
                cmdEditContext = "edit";
            }
            OnPropertyChanged("cmdEditContext");

            if (DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute == kMUTE.FALSE) {
                cmdMuteContext = "mute";
            }
            else {
                cmdMuteContext = "un_mute";
            }
            OnPropertyChanged("cmdMuteContext");

            // A mode not listed here leaves the previous status string in place.
            switch (DSPdata.arrDevice[DeviceID].dev_Mode) {
                case kStruct.DEV_MODE.BOOT:
                    labStatusContext = "bootmode";
                    break;
                case kStruct.DEV_MODE.IN_UPDATE:
                    labStatusContext = "update";
                    break;
                case kStruct.DEV_MODE.ONLINE:
                    labStatusContext = "online";
                    break;
                case kStruct.DEV_MODE.OFFLINE:
                    labStatusContext = "offline";
                    break;
                case kStruct.DEV_MODE.LOCK:
                    labStatusContext = "lock";
                    break;
                case kStruct.DEV_MODE.NOT_REGIS:
                    labStatusContext = "not_regis";
                    break;
            }
            OnPropertyChanged("labStatusContext");
        }

        /// <summary>
        /// The mute handling is left to ManageDSP; the button text changes only on the next
        /// UpdateData.
        /// </summary>
        private void cmdMute_Click(object sender, RoutedEventArgs e) {
            ManageDSP.SYS_MUTE(DeviceID);
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e) {
            if ((DSPdata.arrDevice[DeviceID].Parameter.GroupID == 0) && (evnEDIT != null))
                evnEDIT(DeviceID);
        }

        /// <summary>
        /// Runs on a timer thread when a second press did not arrive within one second: it resets
        /// the counter and asks DSPtrigger to identify the device.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            ck = 0;
            ckTimer.Stop();
            DSPtrigger.IdentityDevice(DeviceID);
        }

        /// <summary>
        /// The first press starts the one-second window. A second press inside it stops the timer
        /// before it fires, so the identify call is skipped and evnSetting is raised instead.
        /// </summary>
        private void borCol_MouseDown(object sender, MouseButtonEventArgs e) {
            if (!ckTimer.Enabled)
                ckTimer.Start();
            ck++;
            if (ck > 1) {
                ckTimer.Stop();
                if (evnSetting != null)
                    evnSetting(DeviceID);
                ck = 0;
            }
        }

        /// <summary>
        /// Releasing the button or leaving the row sets the shared identify target back to -1.
        /// </summary>
        private void borCol_MouseUp(object sender, MouseButtonEventArgs e) {
            DSPtrigger.DeviceIdentity = -1;
        }

        private void borCol_MouseLeave(object sender, MouseEventArgs e) {
            DSPtrigger.DeviceIdentity = -1;
        }
    }
}
