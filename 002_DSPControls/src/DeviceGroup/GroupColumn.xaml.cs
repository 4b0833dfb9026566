/*
 * Row control for one device group. It shows fields from ManageGroup.arrGroupDevice[GroupID] and
 * sets the mute button's Tag. The edit button raises evnEDIT and the mute button calls
 * ManageDSP.SYS_MUTE_GROUP and then refreshes the row. Two mouse-downs on the border within about
 * one second raise evnSetting. Call RowIND before UpdateData so the displayed number is correct.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyvoRio.lib;

namespace DSP.Controls.DeviceGroup
{
    /// <summary>
    /// GroupColumn.xaml 的互動邏輯
    /// </summary>
    public partial class GroupColumn : UserControl
    {
        /// <summary>
        /// Used as the index into ManageGroup.arrGroupDevice, so it must be valid before UpdateData
        /// runs.
        /// </summary>
        private int GroupID;
        /// <summary>
        /// The row number shown in tbxNo; the GroupID appears only in the tooltip.
        /// </summary>
        private int ROW =0;

        /// <summary>
        /// Counts mouse-downs within the current one-second window.
        /// </summary>
        private int ck = 0;
        private System.Timers.Timer ckTimer = new System.Timers.Timer();

        public GroupColumn()
        {
            InitializeComponent();
            // Elapsed fires on a thread-pool thread, and the handler only resets the counter and
            // the timer.
            ckTimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            ckTimer.Interval = 1000; 
        }
        public event ctrCMD evnEDIT;
        public event ctrCMD evnSetting;

        public delegate void ctrCMD(int grpID);

        public void RowIND(int ind)
        {
            this.ROW = ind;
        }
        public void UpdateData(int GrID)
        {
            this.GroupID = GrID;
            this.UpdateData();
        }

        public void UpdateData()
        {
            tbxNo.Text = this.ROW.ToString();
            tbxNo.ToolTip = "Group ID=" + GroupID.ToString();
            tbxName.Text = ManageGroup.arrGroupDevice[GroupID].Name;
            tbxDetail.Text = ManageGroup.arrGroupDevice[GroupID].Detail;
            tbxType.Text = ManageGroup.arrGroupDevice[GroupID].gType;
            tbxModel.Text = ManageGroup.arrGroupDevice[GroupID].ModelData.ModelName; 
            tbxMemberNum.Text = ManageGroup.arrGroupDevice[GroupID].MemberCount.ToString();
            tbxStatus.Text = ManageGroup.arrGroupDevice[GroupID].Status.ToString();
            // The Tag reflects the group's current sys_mute state.
            if (ManageGroup.arrGroupDevice[GroupID].Parameter.sys_mute == kStruct.kMUTE.MUTE)
                cmdMute.Tag = "mute"; else
                cmdMute.Tag = "un_mute";
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            if (evnEDIT != null) evnEDIT(GroupID);
        }

        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            ManageDSP.SYS_MUTE_GROUP(GroupID);
            // Re-reading the group after the mute call updates the button Tag.
            UpdateData();
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            ck = 0;
            ckTimer.Stop();
        }

        private void borCol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Example: a click at 0 s starts the timer and sets ck to 1, and a click at 0.4 s
            // makes ck 2, which raises evnSetting and resets ck to 0. If the next click comes at
            // 0.7 s, ck becomes 1, but the timer resets it at 1 s, so that click is not paired
            // with a later one.
            if (!ckTimer.Enabled) ckTimer.Start();
            ck++;
            if(ck>1)
            {
                if (evnSetting != null) evnSetting(GroupID);
                this.ck = 0;
            }
        }
    }
}
