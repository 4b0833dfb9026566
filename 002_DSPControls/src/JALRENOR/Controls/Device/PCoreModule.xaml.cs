/*
 * A WPF control that shows one DataResponseList row per register of the device chosen by ID, with
 * the register count read from PowerCore.PowerCoreAr. The device-ID constructor sets up the view
 * model and builds the rows. Each UpdateValue call checks the device's DataRegister_res value;
 * when it has changed, every row is refreshed and the view model blinks. Clicking the settings
 * image opens a modal dialog and then rebuilds the rows.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.PCoreModule;
using DSP.Controls.WindowsUI;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.kStruct;

namespace JALRENOR.Controls.Device;

/// <summary>
/// Interaction logic for PCoreModule.xaml
/// </summary>
public partial class PCoreModule : UserControl, INotifyPropertyChanged
{
    public class PCoreModelList
    {
        public int ModelID { get; set; }
        public string? ModelName { get; set; }
    }

    private tag_module_header moddata;
    private PCoreModuleViewModel viewModel = new();
    /// <summary>
    /// Register count from the last rebuild; UpdateValue loops up to it, so it must match
    /// RegResponseBlock's length.
    /// </summary>
    int totalRegis;
    private DataResponseList[] RegResponseBlock = [];
    /// <summary>
    /// Last DataRegister_res seen; it starts at 0, so a device still reporting 0 triggers no
    /// refresh.
    /// </summary>
    int tmpModbusRes = 0;
    int tmpBlk = 0;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public PCoreModule()
    {
        InitializeComponent();
    }

    public PCoreModule(int devID)
    {
        moddata.DeviceID = devID;
        viewModel = new PCoreModuleViewModel(devID);
        DataContext = viewModel;
        InitializeComponent();
        // Must follow InitializeComponent, which creates stkResponseList.
        CreateDataResponseBlock();
    }

    private void CreateDataResponseBlock()
    {
        stkResponseList.Children.Clear();
        totalRegis = PowerCore.PowerCoreAr[moddata.DeviceID].TotalRegister;
        RegResponseBlock = new DataResponseList[totalRegis];
        for (int i = 0; i < totalRegis; i++)
        {
            RegResponseBlock[i] = new DataResponseList(moddata.DeviceID, i);
            stkResponseList.Children.Add(RegResponseBlock[i]);
        }
    }

    public void UpdateValue()
    {
        if (tmpModbusRes != PowerCore.PowerCoreAr[moddata.DeviceID].PCoreRes.DataRegister_res)
        {
            tmpModbusRes = PowerCore.PowerCoreAr[moddata.DeviceID].PCoreRes.DataRegister_res;
            viewModel.Blink(true);
            tmpBlk = 0;
            for (int i = 0; i < totalRegis; i++)
            {
                RegResponseBlock[i].UpdateValue();
            }
        }
        // After a change, tmpBlk runs 1 to 5 over five calls; the sixth call turns the blink off.
        if (tmpBlk < 5) { tmpBlk++; } else { viewModel.Blink(false); }
    }

    private void imgSetting_MouseDown(object sender, MouseButtonEventArgs e)
    {
        new frmPowerCoreSetting(moddata.DeviceID).ShowDialog();
        // The dialog may change TotalRegister, so the rows are rebuilt.
        CreateDataResponseBlock();
        viewModel.UpdateModuleData();
    }
}
