/*
 * Shows one device's stored details in an editable window, previews digital-filter changes on the
 * hardware, and on Save writes the filter, IP mode, address, name, model and colour back to the
 * shared device table through ManageDSP.editDevice. The caller must set TAGdevice and DSPid before
 * the window loads, because Window_Loaded fills every control from them. Group changes, firmware
 * updates and factory resets are not done here; they are raised as events for the owner to carry
 * out. Cancel resends the device's original filter to undo any preview.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using Microsoft.Win32;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Interaction logic for frmDeviceManage.xaml
    /// </summary>
    public partial class frmDeviceManage : Window
    {
        /// <summary>
        /// Chosen through the frmTransfer dialog during Save and then passed to evnGroupEdit.
        /// </summary>
        private Transfer_TYPE TransType;//0 main 1-Inside 2-outside
        /// <summary>
        /// Index into DSPdata.arrDevice used when reading and saving parameters. Colour writes use
        /// TAGdevice.devID instead.
        /// </summary>
        public int DSPid = 0;
        /// <summary>
        /// Snapshot of the device that fills the controls. Its Parameter.digitalFilter is the value
        /// Cancel and filter changes restore.
        /// </summary>
        public tag_Device TAGdevice = new tag_Device();
        /// <summary>
        /// Parallel to cboGroupName: slot i holds the group ID for combo item i, so Save looks the
        /// ID up by SelectedIndex.
        /// </summary>
        public int[] cboGroupIndex = new int[ManageGroup.groupCount];
        public string[] cboGroupName = new string[ManageGroup.groupCount];

        /// <summary>
        /// Raised with the device IP, the chosen firmware file path and the device ID.
        /// </summary>
        public delegate void ValuePath(string ip, string firmwarepath, int dspID);
        public event ValuePath evnUpdate;
        /// <summary>
        /// The first argument receives the device MAC string, not its IP.
        /// </summary>
        public delegate void ValueGroupEdit(string ip, int newGroupID, Transfer_TYPE TransType);
        public event ValueGroupEdit evnGroupEdit;

        public delegate void ValueID(int dspID);
        public event ValueID evnFreset;
        /// <summary>
        /// Colour picked for the device; copied into devColor on Save.
        /// </summary>
        private Color selColor;
        //==================
        private tag_module_header modData = new tag_module_header();//func header
        //==================
        public frmDeviceManage()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            char[] name = new char[20];

            // Replaces the 20-char buffer with the device's own array; trimChartoString then trims
            // the text shown.
            name = TAGdevice.DeviceDetail.deviceName;
            String devName = new String(name);


            modData.DeviceID = TAGdevice.devID;
            modData.GroupID = 0;
            modData.IOside = IOside.out_iotype;  //1;//Output

            txtDeviceName.Text = kStruct.trimChartoString(devName);
            txtMac.Text = TAGdevice.devMACstring;
            txtModel.Text = TAGdevice.ModelData.ModelName;
            txtMaxINdelay.Text = TAGdevice.DeviceDetail.maxIndelay.ToString();
            txtMaxOUTdelay.Text = TAGdevice.DeviceDetail.maxOutdelay.ToString();
            txtEQinputBand.Text = TAGdevice.ModelData.Input_EQ.ToString();
            txtEQoutputBand.Text = TAGdevice.ModelData.Output_EQ.ToString();
            txtFirTabs.Text = TAGdevice.ModelData.Output_FIR.ToString();
            devName = new String(TAGdevice.DeviceDetail.ver);
            txtVersion.Text = kStruct.trimChartoString(devName);

            // Parse throws if devIPstring is not a valid address, and the four octet boxes assume
            // an IPv4 address.
            byte[] ipArray = IPAddress.Parse(TAGdevice.devIPstring).GetAddressBytes();
            int sel_menu_index = 0;
            ip0.Text = ipArray[0].ToString();
            ip1.Text = ipArray[1].ToString();
            ip2.Text = ipArray[2].ToString();
            ip3.Text = ipArray[3].ToString();

            int ii = 0;
            //======================
            for (int count = 0; count < 100; count++)
            {
                if (ManageGroup.arrGroupDevice[count].Status == GROUP_STATUS.READY)
                {
                    if (TAGdevice.ModelData.ID == ManageGroup.arrGroupDevice[count].ModelData.ID || count == 0)
                    {
                        cboGroupIndex[ii] = ManageGroup.arrGroupDevice[count].ID;  //mark ID
                        cboGroupName[ii] = ManageGroup.arrGroupDevice[count].Name; //name list
                        ii++;

                    }
                }

            }
            for (int count = 0; count < ii; count++)
            {
                ComboBoxItem combI = new ComboBoxItem();
                combI.Content = cboGroupName[count];
                combI.TabIndex = cboGroupIndex[count]; //hidden id
                cboGroup.Items.Add(combI);

                // Preselects the group matching the device's GroupID; if none matches, the first
                // item stays selected.
                if (cboGroupIndex[count] == Convert.ToInt32(TAGdevice.Parameter.GroupID))
                {
                    sel_menu_index = count;
                }


            }
            cboGroup.SelectedIndex = sel_menu_index;
            // Filter codes start at 16, so combo index = code − 16: code 20 selects index 4. Codes
            // below 16 fall back to index 18. Save and previews add 16 back.
            if ((TAGdevice.Parameter.digitalFilter - 16) < 0)
            {
                cboDfilter.SelectedIndex = 18;
            }
            else
            {
                cboDfilter.SelectedIndex = TAGdevice.Parameter.digitalFilter - 16;
            }

            if (TAGdevice.DeviceDetail.iptype == kIP_STATE.STATIC_IP)//STATIC_IP
            {
                rdoStatic.IsChecked = true;
                txtIPEnable(true);
            }
            else
            {
                rdoDHCP.IsChecked = true;
                txtIPEnable(false);//depend
            }

            // An enable byte of 255 means the custom colour is on; any other value means off.
            if (TAGdevice.devColor.enable == 255)//FF color
            {
                chkColor.IsChecked = true;
            }
            else
            {
                chkColor.IsChecked = false;
            }

            selColor = Color.FromRgb(TAGdevice.devColor.R, TAGdevice.devColor.G, TAGdevice.devColor.B);
            byte selR = TAGdevice.devColor.R;
            byte selG = TAGdevice.devColor.G;
            byte selB = TAGdevice.devColor.B;

            byte selO = 0xFF;
            // R+G+B above 0x1F4 (500) gives black button text, otherwise white. For example,
            // 200,200,200 sums to 600, so the text is black.
            int LUMINENCE = selR + selG + selB;
            //background luminance


            if ((LUMINENCE) > 0x01F4)
            {

                selO = 0x00;
            }

            cmdSelColor.Background = new SolidColorBrush(Color.FromRgb(selR, selG, selB));
            cmdSelColor.Foreground = new SolidColorBrush(Color.FromRgb(selO, selO, selO));

        }
        /// <summary>
        /// Static IP makes the four octet boxes editable; DHCP locks them.
        /// </summary>
        private void txtIPEnable(bool enable)
        {
            ip0.IsEnabled = enable;
            ip1.IsEnabled = enable;
            ip2.IsEnabled = enable;
            ip3.IsEnabled = enable;
        }



        private void CmdSave_Click(object sender, RoutedEventArgs e)
        {
            // An empty octet aborts the save silently, with nothing written.
            if (ip0.Text == "") { return; }
            if (ip1.Text == "") { return; }
            if (ip2.Text == "") { return; }
            if (ip3.Text == "") { return; }
            // An address that does not parse also aborts the save before any change is made.
            IPAddress checkedIP;
            if (!IPAddress.TryParse(ip0.Text + "." + ip1.Text + "." + ip2.Text + "." + ip3.Text, out checkedIP)) { return; }
            tag_Device deviceData = new tag_Device();

            // Group handling runs only when the selection differs from the device's current
            // GroupID. A non-zero target asks for the transfer type in a modal dialog; target 0 is
            // always a removal.
            if (cboGroup.SelectedIndex >= 0)
            {
                if (cboGroupIndex[cboGroup.SelectedIndex] != Convert.ToInt32(TAGdevice.Parameter.GroupID))
                {
                    if (cboGroupIndex[cboGroup.SelectedIndex] != 0)
                    {
                        // Reset first, so the value 0 is passed if the dialog closes without
                        // raising its event.
                        TransType = 0;

                        frmTransfer frmTrans = new frmTransfer();

                        frmTrans.evnTransValue += value => TransType = value;
                        frmTrans.Title = "";
                        frmTrans.Owner = this;
                        frmTrans.ShowDialog();
                    }
                    if (cboGroupIndex[cboGroup.SelectedIndex] == 0)
                    {
                        TransType = Transfer_TYPE.Trans_Remove;
                    }

                    if (evnGroupEdit != null)
                    {
                        evnGroupEdit(TAGdevice.devMACstring, cboGroupIndex[cboGroup.SelectedIndex], TransType);

                    }
                }
            }
            //=============
            deviceData = DSPdata.arrDevice[DSPid];//read data
            // Reverses the load mapping: index 4 is stored as code 20.
            deviceData.Parameter.digitalFilter = (byte)(cboDfilter.SelectedIndex + 16);


            // If neither radio is checked, the stored iptype is kept.
            if (rdoStatic.IsChecked == true)
            {
                deviceData.DeviceDetail.iptype = kIP_STATE.STATIC_IP;//0
            }
            else if (rdoDHCP.IsChecked == true)
            {
                deviceData.DeviceDetail.iptype = kIP_STATE.DHCP_IP;//1
            }
            deviceData.DeviceDetail.deviceName = kStruct.trimStringtoChar(txtDeviceName.Text);
            deviceData.DeviceDetail.modelName = kStruct.trimStringtoChar(txtModel.Text);
            // Rebuilt from the same octets that passed TryParse above.
            string newIP = ip0.Text + ".";
            newIP += ip1.Text + ".";
            newIP += ip2.Text + ".";
            newIP += ip3.Text;
            // The address was checked at the start of the save, so Parse succeeds here.
            byte[] ipArray = IPAddress.Parse(newIP).GetAddressBytes();
            deviceData.DeviceDetail.ipaddr = ipArray;
            deviceData.devIPstring = newIP;
            // Hands the modified copy to ManageDSP under DSPid.
            ManageDSP.editDevice(DSPid, deviceData);
            //==================
            DSPdata.arrDevice[TAGdevice.devID].devColor.R = (byte)selColor.R;
            DSPdata.arrDevice[TAGdevice.devID].devColor.G = (byte)selColor.G;
            DSPdata.arrDevice[TAGdevice.devID].devColor.B = (byte)selColor.B;
            if (chkColor.IsChecked == true)
            {
                DSPdata.arrDevice[TAGdevice.devID].devColor.enable = 0xFF;
            }
            else
            {
                DSPdata.arrDevice[TAGdevice.devID].devColor.enable = 0x0;
            }
            //=================
            MainWindow.EditComplete = true;
            this.Close();
        }

        /// <summary>
        /// Makes the same assignment as the lambda Save attaches to frmTransfer.evnTransValue.
        /// </summary>
        private void GetTransType(Transfer_TYPE value)
        {
            TransType = value;
        }
        /// <summary>
        /// The window closes only when a handler receives the update request. With no handler,
        /// choosing a file does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) // Firmware button
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = kStruct.FirmwareFileDialogFilter;
            if (openFileDialog.ShowDialog() == true)
            {
                if (evnUpdate != null)
                {

                    evnUpdate(TAGdevice.devIPstring, openFileDialog.FileName, TAGdevice.devID);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Sends the selected code (index + 16) to the device at once as a preview. It then puts
        /// the stored value back to the original, so the table changes only on Save.
        /// </summary>
        private void cboDfilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ManageDSP.OUTPUT_D_FILETER(TAGdevice.devIPstring, false, (byte)(cboDfilter.SelectedIndex + 16), modData);
            DSPdata.arrDevice[DSPid].Parameter.digitalFilter = TAGdevice.Parameter.digitalFilter;

        }

        private void rdoDHCP_Checked(object sender, RoutedEventArgs e)
        {
            txtIPEnable(false);
        }

        private void rdoStatic_Checked(object sender, RoutedEventArgs e)
        {
            txtIPEnable(true);
        }

        private void cmdRESET_Click(object sender, RoutedEventArgs e)
        {
            // On Yes the window closes even when no reset handler is attached.
            if (MessageBox.Show("Are you sure you want to perform a factory reset ?", "FACTORY RESET", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (evnFreset != null)
                {
                    evnFreset(TAGdevice.devID);

                }
                this.Close();
            }
        }

        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Choosing a colour also ticks chkColor, so the colour is enabled on Save.
        /// </summary>
        private void cmdSelColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog myDialog = new System.Windows.Forms.ColorDialog();
            if (myDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                cmdSelColor.Background = new SolidColorBrush(Color.FromRgb(myDialog.Color.R, myDialog.Color.G, myDialog.Color.B));

                selColor = Color.FromRgb(myDialog.Color.R, myDialog.Color.G, myDialog.Color.B);
                chkColor.IsChecked = true;
            }
        }
        /// <summary>
        /// The cast throws if the brush is not a SolidColorBrush.
        /// </summary>
        Color getColor(Brush br)
        {
            return ((SolidColorBrush)br).Color;
        }
        /// <summary>
        /// Copies only RGB; FromRgb sets alpha to fully opaque.
        /// </summary>
        Brush getBrush(Color col)
        {
            return new SolidColorBrush(Color.FromRgb(col.R, col.G, col.B));
        }
        private void chkColor_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Resends the device's original filter code, undoing any preview sent by
        /// cboDfilter_SelectionChanged.
        /// </summary>
        private void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            ManageDSP.OUTPUT_D_FILETER(TAGdevice.devIPstring, false, (byte)TAGdevice.Parameter.digitalFilter, modData);
            DSPdata.arrDevice[DSPid].Parameter.digitalFilter = TAGdevice.Parameter.digitalFilter;

            this.Close();
        }
    }
}
