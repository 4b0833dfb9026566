/*
 * Shows one connected PC as a row, filled from ConnPC.PCdata by index. Index 0 is treated as this
 * machine: it always gets the "pc_my" status and is marked master when the local PC runs in master
 * mode. The other rows are online or offline depending on their alive count. The two-argument
 * UpdateData sets the index before the row number so that the tooltip shows the right index.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using SyvoRio.lib;

namespace DSP.Controls.Device {
    public partial class pcColumn : UserControl, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public string PCno {
            get;
            set;
        } = "";
        public string PCtooltip {
            get;
            set;
        } = "";
        public string PCip {
            get;
            set;
        } = "";
        public string PCname {
            get;
            set;
        } = "";
        public bool isMaster {
            get;
            set;
        }
        public string PCstatus {
            get;
            // Starts as the local-machine state until UpdateData sets it.
            set;
        } = "pc_my";


        private int PCid;
        private int ROW;


        public pcColumn() {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// The tooltip uses the PCid stored at the time of the call, so it must follow the
        /// assignment of PCid, as in UpdateData(int, int).
        /// </summary>
        public void RowIND(int ind) {
            ROW = ind;
            PCno = ROW.ToString() + "#";
            PCtooltip = "PC Index = " + PCid.ToString();
            OnPropertyChanged("PCno");
            OnPropertyChanged("PCtooltip");
        }

        public void UpdateData(int pcID) {
            PCid = pcID;
            PCname = ConnPC.PCdata[PCid].Name;
            UpdateStatus(pcID);

            if (ConnPC.PCdata[pcID].pcMode == kStruct.PC_MODE.MASTER)
                isMaster = true;
            else
                isMaster = false;

            // The local master flag overrides the stored mode only for index 0, the row for this
            // machine.
            if ((ConnPC.MyPCdata.pcMode == kStruct.PC_MODE.MASTER) && (PCid == 0)) {
                isMaster = true;
            }

            if (PCid == 0)
                PCstatus = "pc_my";
            else {
                // An alive count of 255 is shown as offline; any other value counts as online.
                if (ConnPC.PCdata[pcID].AliveCount == 255)
                    PCstatus = "pc_offline";
                else
                    PCstatus = "pc_online";
            }
            OnPropertyChanged("PCname");
            OnPropertyChanged("isMaster");
            OnPropertyChanged("PCstatus");
        }

        /// <summary>
        /// Sets PCid first so that RowIND builds its tooltip from the new index, then fills the
        /// rest of the row.
        /// </summary>
        public void UpdateData(int pcID, int ind) {
            PCid = pcID;
            RowIND(ind);
            UpdateData(pcID);
        }

        /// <summary>
        /// Reads the address for the stored PCid and announces it; UpdateData calls this just after
        /// it stores the new index.
        /// </summary>
        public void UpdateStatus(int pcID) {
            PCip = ConnPC.PCdata[PCid].ipString;
            OnPropertyChanged("PCip");
        }
    }
}
