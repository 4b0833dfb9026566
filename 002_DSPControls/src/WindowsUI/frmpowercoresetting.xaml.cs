/*
 * Edits one power-core device's name and sub-model and sends Wi-Fi host credentials to it. The
 * devID constructor fills a model list from the shared library's Modbus model table and reads the
 * device's current sub-model. It then makes the window its own DataContext, so bindings read
 * PCoreModel and bSubmodel from it. Saving writes the trimmed name into the device detail and
 * saves the config to the device's IP. The sub-model register is pushed to the device only when
 * the sub-model changed.
 */
using SyvoRio.lib;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI;

/// <summary>
/// Interaction logic for frmPowerCoreSetting.xaml
/// </summary>
public partial class frmPowerCoreSetting : Window, System.ComponentModel.INotifyPropertyChanged
{
	public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    public List<PCoreModelList> PCoreModel => _PCoreModels;
    private List<PCoreModelList> _PCoreModels = new List<PCoreModelList>();
    /// <summary>
    /// Stays -1 until the devID constructor sets it; every handler uses it to index the shared
    /// device arrays.
    /// </summary>
    public int PCoreID = -1;

    public class PCoreModelList
    {
        public int ModelID { get; set; }
        public string ModelName { get; set; }
    }
    /// <summary>
    /// Starts at -1, then CreateData replaces it with the device's stored sub-model; on save it is
    /// cast to byte for comparison and storage.
    /// </summary>
    public int bSubmodel { get; set; } = -1;

    public frmPowerCoreSetting()
    {
        InitializeComponent();
    }

    public frmPowerCoreSetting(int devID)
    {
        PCoreID = devID;
        // Runs before InitializeComponent, so the model list and sub-model are already filled when
        // the XAML bindings first read them; no PropertyChanged is raised for them.
        CreateData();
        this.DataContext = this;
        this.InitializeComponent();

        // txtDeviceName exists only after InitializeComponent, so this line must stay after it.
        txtDeviceName.Text = SyvoRio.lib.PowerCore.arrPowerCore[PCoreID].devName;
    }


    private void CreateData()
    {
        // Cleared first so a repeat call does not duplicate entries.
        _PCoreModels.Clear();
        for (int i = 0; i < SyvoRio.lib.PowerCore.ModbusModelnum; i++)
        {
            PCoreModelList MList = new PCoreModelList()
            {
                ModelID = SyvoRio.lib.PowerCore.ModbusModelLIB[i].ID,
                ModelName = SyvoRio.lib.PowerCore.ModbusModelLIB[i].DeviceName
            };
            _PCoreModels.Add(MList);
        }
        bSubmodel = SyvoRio.lib.PowerCore.arrPowerCore[PCoreID].DeviceDetail.SubModel;
    }

    private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            this.DragMove();
        }
    }

    private void cmdClose_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void cmdSave_Click(object sender, RoutedEventArgs e)
    {
        bool bChange = false;
        var devTag = SyvoRio.lib.PowerCore.arrPowerCore[PCoreID].DeviceDetail;        
        devTag.deviceName = SyvoRio.lib.kStruct.trimStringtoChar(txtDeviceName.Text);
        SyvoRio.lib.PowerCore.arrPowerCore[PCoreID].devName = txtDeviceName.Text; // Update Device Name

        // Compared as bytes, matching how SubModel is stored.
        if (devTag.SubModel != (byte)bSubmodel)
        {
            devTag.SubModel = (byte)bSubmodel;
            SyvoRio.lib.PowerCore.arrPowerCore[PCoreID].DeviceDetail.SubModel = (byte)bSubmodel;
            bChange = true;
        }
        // The config is saved on every Save, even when only the name changed; the register write
        // below runs only when the sub-model differed.
        SyvoRio.lib.ManageDSP.SaveDeviceConfig(SyvoRio.lib.PowerCore.arrPowerCore[PCoreID].DeviceIP, devTag);

        if (bChange) // set Device Register
        {
            // Passes the int value; the byte-cast copy was stored above.
            SyvoRio.lib.PowerCore.PowerCoreAr[PCoreID].SetDeviceRegister(bSubmodel, 1);
        }
        this.Close();
    }

    private void cmdSaveWifiHost_Click(object sender, RoutedEventArgs e)
    {
        SyvoRio.lib.PowerCore.SetDeviceWIFIhost(PCoreID, txtHostSSID.Text, txtHostPass.Text);
    }
}
