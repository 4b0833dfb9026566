/*
 * A dialog for creating, editing or deleting a device group. The constructor fills the model combo
 * box from the device model library, filtered by software type and OEM settings, and each item
 * stores its library index in DataContext. Before showing the window, the caller sets groupID (0
 * means a new group) and TAGgroup. Window_Loaded fills the fields, lists the members through
 * DrawGroupMember and starts with Save disabled. Save either adds a group through ManageGroup or
 * updates DSPdata.GroupAr[groupID], while Delete removes the group and raises evnDelete.
 */
using SyvoRio.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmGroupManage.xaml
    /// </summary>
    public partial class frmGroupManage : Window
    {
        /// <summary>
        /// กำหนดประเภทของฟอร์ม (0-ใหม่, 1-แก้ไข)
        /// </summary>
        public int frmType;
        /// <summary>
        /// กำหนดเลขที่ประจำกลุ่ม
        /// </summary>
        public int groupID;

        /// <summary>
        /// A snapshot of the group being edited. Window_Loaded reads its name, detail, model and
        /// member count, so it must be set before loading whenever groupID is not 0.
        /// </summary>
        public tag_Group TAGgroup;
        /// <summary>
        /// Event ลบกลุ่ม parameter Sender, Group ID
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="groupID"></param>
        public delegate void evnDelGroup(object Sender,int groupID);
        /// <summary>
        /// Event ลบกลุ่ม parameter Sender, Group ID
        /// </summary>
        public event evnDelGroup evnDelete;
        public frmGroupManage()
        {
            // These empty arrays keep the member fields non-null until DrawGroupMember sizes them.
            memberStack = new StackPanel[0];
            memberDel = new Button[0];
            memberName = new TextBlock[0];
            memberID = new TextBlock[0];
            
            InitializeComponent();

            cboModel.Items.Clear();

            // Only models with a non-zero ModelStatus are listed. Each item's DataContext holds
            // the library index i, which CmdSave_Click and Window_Loaded read back.
            for (int i = 0; i < DeviceModelLIB.Length; i++)
            {
                Device_Model m = DSPdata.GETmodelData(i);

                if (m.ModelStatus != 0)
                {

                    // In OEM builds, a positive OEMid lists only the model whose ID matches it;
                    // otherwise only models with a positive group_device are listed. OEM items
                    // show ProductName.
                    if (kStruct.SWtype == SoftwareType.OEM)
                    {

                        if (kStruct.OEMid > 0)
                        {
                            if (m.ID == (ushort)kStruct.OEMid)
                            {
                                ComboBoxItem
                                 itmcboModel = new ComboBoxItem();

                                itmcboModel.Content = m.ProductName;
                                itmcboModel.DataContext = i;
                                itmcboModel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                itmcboModel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                                itmcboModel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                itmcboModel.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                                cboModel.Items.Add(itmcboModel);
                            }

                        }
                        else
                        {   // For OEM ที่ไม่ระบุรุ่นชัดเจน จะสร้างเฉพาะที่ใช้งานได้กลุ่มใหญ่่เท่านั้น
                            if (m.group_device > 0)
                            {
                                ComboBoxItem
                                itmcboModel = new ComboBoxItem();

                                itmcboModel.Content = m.ProductName;
                                itmcboModel.DataContext = i;
                                itmcboModel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                itmcboModel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                                itmcboModel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                itmcboModel.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                                cboModel.Items.Add(itmcboModel);
                            }
                        }
                    }
                    else
                    {
                        // Non-OEM builds list every active model and label it with ModelName.
                        ComboBoxItem
                                itmcboModel = new ComboBoxItem();

                        itmcboModel.Content = m.ModelName;
                        itmcboModel.DataContext = i;
                        itmcboModel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        itmcboModel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                        itmcboModel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        itmcboModel.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                        cboModel.Items.Add(itmcboModel);
                    }

                }

            }
        }

        private StackPanel[] memberStack;
        private Button[] memberDel;
        private TextBlock[] memberName;
        private TextBlock[] memberID;

        private void CmdSave_Click(object sender, RoutedEventArgs e)
        {
            // This needs a selected model. The stored library index is passed on as the model
            // type.
            int ModelType = Convert.ToInt32(((ComboBoxItem)cboModel.SelectedItem).DataContext);

            // For a new group, an empty name becomes "New Group" before AddNewGroup is called. For
            // an existing group, the entry is updated in place, and the type text box is not
            // written back.
            if (groupID == 0)
            {
                if (txtGroupName.Text == "")
                    txtGroupName.Text = "New Group";
                ManageGroup.AddNewGroup(txtGroupName.Text, txtGroupDetail.Text, txtGroupType.Text, ModelType);
                Close();
            }
            else
            {
                DSPdata.GroupAr[groupID].SetGroupName(txtGroupName.Text);
                DSPdata.GroupAr[groupID].SetGroupDetail(txtGroupDetail.Text);
                DSPdata.GroupAr[groupID].SetGroupModel(ModelType);
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtTitle.Text = Title;

            // Save starts disabled, and the change handlers below enable it.
            cmdSave.IsEnabled = false;

            if (groupID != 0) // อัพเดท
            {
                cmdDel.Visibility = Visibility.Visible;
                txtGroupName.Text = TAGgroup.Name;
                txtGroupName.Tag = TAGgroup.Name;
                txtGroupDetail.Text = TAGgroup.Detail;

                txtGroupType.Text = TAGgroup.ModelData.ModelName;

                // Items are selected in turn until one's stored library index equals the group's
                // model ID. If none matches, the last item stays selected.
                for (int i = 0; i < cboModel.Items.Count; i++)
                {
                    cboModel.SelectedIndex = i;
                    if (Convert.ToInt32(((ComboBoxItem)cboModel.SelectedItem).DataContext) == TAGgroup.ModelData.ID)
                        break;
                }

                // The model is locked once the group has at least one member.
                if (TAGgroup.MemberCount >= 1)
                    cboModel.IsEnabled = false;

                DrawGroupMember();
            }
            else  // สร้างใหม่
            {
                // A new group has no members, so the member list is hidden, Save is enabled at
                // once and the first model is preselected.
                cmdDel.Visibility = Visibility.Collapsed;

                borMember.Visibility = Visibility.Hidden;
                cmdSave.IsEnabled = true;
                cboModel.SelectedIndex = 0;
            }

            txtGroupName.Focus();
        }

        private void DrawGroupMember()
        {

            // The list is rebuilt from ManageGroup.arrGroupDevice rather than TAGgroup, so it
            // reflects removals made by DelMember. Each row holds an ID label, a name and a DEL
            // button.
            int MemberQtt = SyvoRio.lib.ManageGroup.arrGroupDevice[groupID].MemberCount;
            memberStack = new StackPanel[MemberQtt];
            memberDel = new Button[MemberQtt];
            memberName = new TextBlock[MemberQtt];
            memberID = new TextBlock[MemberQtt];
            stkMember.Children.Clear();
            for (int i = 0; i < MemberQtt; i++)
            {
                string devmac = ManageGroup.arrGroupDevice[groupID].MemberData[i].MACstring;
                // A negative ID means the MAC matched no known device. The row then shows its
                // 1-based position and the raw MAC, so an unmatched third member shows "3#" and
                // its MAC.
                int devID = DSPdata.SearchIDFromMAC(devmac);
                memberID[i] = new TextBlock();
                if (devID < 0)
                    memberID[i].Text = (i + 1).ToString() + "#";
                else
                    memberID[i].Text = devID.ToString() + "#";
                memberID[i].VerticalAlignment = VerticalAlignment.Bottom;
                memberID[i].Width = 30;
                memberID[i].FontWeight = FontWeights.Bold;
                memberID[i].Foreground = Brushes.White;

                memberName[i] = new TextBlock();
                memberName[i].ToolTip = devmac;
                if (devID < 0)
                    memberName[i].Text = devmac;
                else
                    memberName[i].Text = DSPdata.arrDevice[devID].devName;
                memberName[i].Width = 120;
                memberName[i].Foreground = Brushes.White;

                memberDel[i] = new Button();
                memberDel[i].Content = "DEL";
                // The button carries the MAC in ToolTip and the device ID in Uid, and DelMember
                // reads both back.
                memberDel[i].ToolTip = devmac;
                memberDel[i].Uid = devID.ToString();
                memberDel[i].Click += DelMember;
                memberDel[i].Width = 45;
                memberDel[i].Height = 20;
                memberDel[i].Tag = "mute";
                memberDel[i].Style = TryFindResource("CL5Button") as Style;

                memberStack[i] = new StackPanel();
                memberStack[i].Margin = new Thickness(2);
                memberStack[i].Orientation = Orientation.Horizontal;
                memberStack[i].Children.Add(memberID[i]);
                memberStack[i].Children.Add(memberName[i]);
                memberStack[i].Children.Add(memberDel[i]);

                stkMember.Children.Add(memberStack[i]);
            }
        }

        private void DelMember(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string MAC = btn.ToolTip.ToString();
            // Rows whose MAC matched no device (negative Uid) ignore the click.
            if (int.Parse(btn.Uid.ToString()) < 0)
                return;
            // This moves the device to group 0 with the OnlineToMember transfer type, then redraws
            // the list from the updated group data.
            ManageGroup.editDeviceGroupSelect(MAC, 0, Transfer_TYPE.OnlineToMember);

            DrawGroupMember();
        }

        private void CmdDel_Click(object sender, RoutedEventArgs e)
        {
            // The group is deleted first, then listeners are told its ID, then the window closes.
            DSPdata.GroupAr[groupID].DeleteGroup();
            if (evnDelete != null)
                evnDelete(this, groupID);
            Close();
        }

        private void CmbColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void CboModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void TxtGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Name edits enable Save only when the text differs from the stored group name, so
            // restoring the original name does not enable it.
            if (txtGroupName.Text != TAGgroup.Name)
            {
                cmdSave.IsEnabled = true;
            }
        }

        private void TxtGroupDetail_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void TxtGroupType_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void cmdHeader_evnExit()
        {
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        // move windows form
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        // add device maunual for debug
        private void cmdDebug_Click(object sender, RoutedEventArgs e)
        {
            // This appends a member by raising MemberCount and writing the text box value as the
            // MAC of the new last entry. It needs MemberData to have room at that index.
            ManageGroup.arrGroupDevice[groupID].MemberCount += 1;
            ManageGroup.arrGroupDevice[groupID].MemberData[ManageGroup.arrGroupDevice[groupID].MemberCount - 1].MACstring = txtDebugIP.Text;
            DrawGroupMember();
        }
    }
}
