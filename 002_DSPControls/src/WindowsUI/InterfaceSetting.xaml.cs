/*
 * Lets the user pick the network adapter the program uses. ShowCboNetworkInterface fills the combo
 * box from ManageNetwork.networkAdapters, one item per adapter in array order, and selects the
 * index stored under USER_INTERFACE. Because of that shared order, the selection handler and the
 * save button index the adapter array directly with the combo index. Saving stores the chosen
 * adapter's MAC string, tells the user to restart and then raises evnSaveSetting.
 */
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for InterfaceSetting.xaml
    /// </summary>
    public partial class InterfaceSetting : UserControl
    {
        public delegate void SaveSetting();
        public event SaveSetting evnSaveSetting;

        public InterfaceSetting()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Setting a different index raises SelectionChanged, which refreshes the detail labels.
        /// </summary>
        public void SelInterface(int InterfaceIndex)
        {
            cboInterface.SelectedIndex = InterfaceIndex;
        }
        public void ShowCboNetworkInterface()
        {
            
            // With no adapters the combo box keeps whatever items it already had.
            if (SyvoRio.lib.ManageNetwork.InterfaceCount > 0)
            {
                cboInterface.Items.Clear();

                for (int i=0;i< SyvoRio.lib.ManageNetwork.InterfaceCount;i++)
                {
                    string strType = "";
                    // Adapter types not listed here leave the suffix empty, so the item is the
                    // adapter name followed by a single space.
                    switch (SyvoRio.lib.ManageNetwork.networkAdapters[i].iType)
                    {
                        
                        case SyvoRio.lib.kStruct.Interface_Type.LAN:
                            strType = @"(LAN)"; break;
                        case SyvoRio.lib.kStruct.Interface_Type.Gbps_LAN:
                            strType = @"(Gbps LAN)"; break;
                        case SyvoRio.lib.kStruct.Interface_Type.Wireless:
                            strType = @"(Wireless)"; break;
                        case SyvoRio.lib.kStruct.Interface_Type.Loopback:
                            strType = @"(Loopback)"; break;
                        case SyvoRio.lib.kStruct.Interface_Type.Tunnel:
                            strType = @"(Tunnel)"; break;
                    }

                    cboInterface.Items.Add(SyvoRio.lib.ManageNetwork.networkAdapters[i].AdapterName+" "+ strType);
                }
                byte index = SyvoRio.lib.ConfigService.GetByte(SyvoRio.lib.ConfigKey.USER_INTERFACE);
                cboInterface.SelectedIndex = index;
            }
           

        }

        private void cboInterface_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the items are
            // cleared.
            if (cboInterface.SelectedIndex < 0)
                return;
            labInterfaceName.Content = SyvoRio.lib.ManageNetwork.networkAdapters[cboInterface.SelectedIndex].AdapterName;

            labIPaddress.Content = SyvoRio.lib.ManageNetwork.networkAdapters[cboInterface.SelectedIndex].ipString;
            labMacAddress.Content = SyvoRio.lib.ManageNetwork.networkAdapters[cboInterface.SelectedIndex].MACstring;
            labInterfaceDes.Content = SyvoRio.lib.ManageNetwork.networkAdapters[cboInterface.SelectedIndex].AdapterDescription;

            double speed = SyvoRio.lib.ManageNetwork.networkAdapters[cboInterface.SelectedIndex].Speed;
            // Speed is scaled to one unit: 1000000000 shows "1Gbps", 2500000000 shows "2.5Gbps",
            // and 100000000 shows "100Mbps".
            if (speed >= 1000000000)
                labInterfaceSpeed.Content = (speed / 1000000000).ToString()+"Gbps";
            else
                labInterfaceSpeed.Content = (speed / 1000000).ToString()+"Mbps";
        }

        private void cmdSaveInterface_Click(object sender, RoutedEventArgs e)
        {
            if (cboInterface.SelectedIndex < 0)
                return;
            byte index = (byte)cboInterface.SelectedIndex;
            SyvoRio.lib.ConfigService.SetValue(SyvoRio.lib.ConfigKey.USER_INTERFACE_MAC, SyvoRio.lib.ManageNetwork.networkAdapters[index].MACstring);
            // The message box is modal, so evnSaveSetting fires only after the user closes it.
            MessageBox.Show(@"Changeing Interface Please Restart Program", "Interface Change", MessageBoxButton.OK);
            if (evnSaveSetting != null)
                evnSaveSetting.Invoke();
        }
    }
}
