/*
 * A WPF user control for one DSP device: it shows four level meters and firmware-update progress,
 * and passes button clicks and dialog actions to its owner through events that carry DeviceID. All
 * device data comes from the static SyvoRio.lib.DSPdata arrays, indexed by DeviceID. The
 * parameterless UpdateVU picks which level array to read, pushes each channel through
 * UpdateVU(level, ch), and then refreshes progress while a firmware update runs. Mouse handlers on
 * labStatus set the shared DSPtrigger.DeviceIdentity only while a button is held, and a
 * right-click builds the firmware context menu. The control is its own DataContext, but only
 * bSerial raises PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.ComponentModel;

namespace DigitDSP.DSPcontrol
{
    public partial class ctrDEVsn : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Relayed unchanged from the device-setting dialog's evnUpdate through UPDate.
        /// </summary>
        public delegate void ValuePath(string ip, string firmwarepath, int dspID);
        public event ValuePath? evnUpdate;

        /// <summary>
        /// Raised by ShowEQ_Panel only once the device reports a loaded scene.
        /// </summary>
        public delegate void DeviceFrmSetting(SyvoRio.lib.kStruct.tag_module_header hdr);
        public event DeviceFrmSetting? evnDeviceSetting;

        /// <summary>
        /// Each regTrig event is raised by one button handler and passes this control's DeviceID.
        /// </summary>
        public delegate void regTrig(int devID);
        public event regTrig? evnRegis;
        public event regTrig? evnUpdateFW;
        public event regTrig? evnUpdatePA;
        public event regTrig? evnUpdateBIN;

        /// <summary>
        /// Used as the index into DSPdata.DeviceAr and arrDevice, so it must hold a valid device
        /// index before UpdateVU, UpdateProgress or any click handler runs; the initial -1 would be
        /// out of range.
        /// </summary>
        int DeviceID = -1;
        /// <summary>
        /// If inputNum is greater than zero, the parameterless UpdateVU shows inputNum input
        /// channels; otherwise it shows outputNum output channels.
        /// </summary>
        int inputNum = 0;
        int outputNum = 0;
        /// <summary>
        /// A nonzero inputVU selects HAlevel over INPUT_AFLlevel; a nonzero outputVU selects
        /// OUTPUT_AFLlevel over OUTPUT_PFLlevel.
        /// </summary>
        byte inputVU;
        byte outputVU;
        /// <summary>
        /// Holds the last level drawn on each meter, so unchanged values skip the ProgressBar
        /// update; entries 0–3 match prg0–prg3.
        /// </summary>
        sbyte[] tmpVU = new sbyte[4];

        /// <summary>
        /// Resized to the firmware count by CreateFWcontext; ctxCreated stops the menu from being
        /// rebuilt once it has been filled.
        /// </summary>
        MenuItem[] fwMnu = new MenuItem[] { };
        bool ctxCreated = false;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ctrDEVsn()
        {
            InitializeComponent();
            
            // Set data context
            this.DataContext = this;
            
            cmdRegister.Visibility = Visibility.Collapsed;
            cmdUpdateFW.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The thread-pool task blocks on Dispatcher.Invoke until the UI thread has applied the
        /// level, so awaiting this means the meter is already set; the result is always true.
        /// </summary>
        public async Task<bool> UpdateVU(sbyte level, int ch)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (tmpVU[ch] != level)
                    {
                        tmpVU[ch] = level;
                        if (ch == 0)
                            prg0.Value = level;
                        else if (ch == 1)
                            prg1.Value = level;
                        else if (ch == 2)
                            prg2.Value = level;
                        else if (ch == 3)
                            prg3.Value = level;
                    }
                });
            });
            return true;
        }

        public async Task<bool> UpdateProgress()
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Example: UpdateProgress 42.5, pktNo 85 and pktTotal 200 give "42.5% ( 85 /
                    // 200 )"; a progress of 0 formats as an empty string under "#.##", giving "% (
                    // 0 / 200 )".
                    prgUpdate.Value = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].UpdateProgress;
                    string newText = SyvoRio.lib.DSPdata.DeviceAr[DeviceID].UpdateProgress.ToString("#.##") + "% ( "
                        + SyvoRio.lib.DSPdata.DeviceAr[DeviceID].pktNo + " / " + SyvoRio.lib.DSPdata.DeviceAr[DeviceID].pktTotal + " )";
                    // Notifies only when the text changes, so repeated polls with the same values
                    // do not refresh the binding.
                    if (bSerial != newText)
                    {
                        bSerial = newText;
                        OnPropertyChanged(nameof(bSerial));
                    }
                });
            });
            return true;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; inside, the channels update one after
        /// another because each UpdateVU call is awaited.
        /// </summary>
        public async void UpdateVU()
        {
            if (inputNum > 0)
            {
                if (inputVU > 0)
                {
                    for (int i = 0; i < inputNum; i++)
                        await UpdateVU(SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel.HAlevel[i], i);
                }
                else
                {
                    for (int i = 0; i < inputNum; i++)
                        await UpdateVU(SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel.INPUT_AFLlevel[i], i);
                }
            }
            else
            {
                if (outputVU > 0)
                {
                    for (int i = 0; i < outputNum; i++)
                        await UpdateVU(SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel.OUTPUT_AFLlevel[i], i);
                }
                else
                {
                    for (int i = 0; i < outputNum; i++)
                        await UpdateVU(SyvoRio.lib.DSPdata.arrDevice[DeviceID].DSPlevel.OUTPUT_PFLlevel[i], i);
                }
            }

            if (SyvoRio.lib.DSPdata.DeviceAr[DeviceID].isFirmwareUpdate == true)
                await UpdateProgress();
        }

        /// <summary>
        /// Plain auto-properties with no change notification, so bindings see later assignments
        /// only for bSerial, which is raised explicitly.
        /// </summary>
        public string bName { get; set; }
        public string bVer { get; set; }
        public string bIP { get; set; }
        public string bMAC { get; set; }
        public string bSerial { get; set; }
        public string bModel { get; set; }

        public delegate void UpdateFW(int DevID, int FwID);
        public event UpdateFW? evnUpdateFirmwareList;
        /// <summary>
        /// Builds the labStatus context menu from the device's firmware list, one item per entry
        /// with data.
        /// </summary>
        private void CreateFWcontext(int ctxID)
        {
            if (ctxCreated == true) return;

            int totalFw = SyvoRio.lib.DSPdata.DeviceAr[ctxID].DeviceFirmwareList.Length;
            Array.Resize(ref fwMnu, totalFw);

            System.Windows.Controls.ContextMenu ctxMenu = new ContextMenu();
            labStatus.ContextMenu = ctxMenu;
            labStatus.ContextMenu.Items.Clear();
            // An empty list returns before ctxCreated is set, so the next right-click tries again.
            if (totalFw == 0) return;
            
            for (int a = 0; a < totalFw; a++)
            {
                // Entries with DataSize 0 get no item, and their fwMnu slot stays null.
                if (SyvoRio.lib.DSPdata.DeviceAr[ctxID].DeviceFirmwareList[a].DataSize != 0)
                {
                    string tmpText = SyvoRio.lib.DSPdata.DeviceAr[ctxID].DeviceFirmwareList[a].FirmwareVer.ToString()
                        + "  Build " + SyvoRio.lib.DSPdata.DeviceAr[ctxID].DeviceFirmwareList[a].FirmwareBuild
                        + "  Type " + SyvoRio.lib.DSPdata.DeviceAr[ctxID].DeviceFirmwareList[a].FirmwareType;
                    fwMnu[a] = new MenuItem();
                    fwMnu[a].Header = tmpText;
                    // The unboxing cast in FwMnu_Click needs id to be an int.
                    fwMnu[a].Tag = SyvoRio.lib.DSPdata.DeviceAr[ctxID].DeviceFirmwareList[a].id;
                    fwMnu[a].Click += FwMnu_Click;
                    labStatus.ContextMenu.Items.Add(fwMnu[a]);
                }
            }

            ctxCreated = true;
        }

        private void FwMnu_Click(object? sender, RoutedEventArgs e)
        {
            // Sets the status text before raising evnUpdateFirmwareList with this device and the
            // chosen firmware id.
            int FwID = (int)((MenuItem)sender).Tag;
            bSerial = "Update Firmware Starting Boot Mode";
            OnPropertyChanged(nameof(bSerial));
            if (evnUpdateFirmwareList != null)
                evnUpdateFirmwareList(DeviceID, FwID);
        }

        public void updateData(int devID)
        {
        }

        private void cmdRegister_Click(object? sender, RoutedEventArgs e)
        {
            evnRegis?.Invoke(DeviceID);
        }

        private void cmdUpdateFW_Click(object? sender, RoutedEventArgs e)
        {
            evnUpdateFW?.Invoke(DeviceID);
        }

        private void cmdUpdatePW_Click(object? sender, RoutedEventArgs e)
        {
            evnUpdatePA?.Invoke(DeviceID);
        }

        private void cmdUpdateBIN_Click(object? sender, RoutedEventArgs e)
        {
            evnUpdateBIN?.Invoke(DeviceID);
        }

        private void labStatus_MouseDoubleClick(object? sender, MouseButtonEventArgs e)
        {
            // Opens the device-setting dialog modally; its two events are routed to UPDate and
            // ShowEQ_Panel, which re-raise them on this control.
            DSP.Controls.WindowsUI.frmDeviceSetting DeviceForm = new DSP.Controls.WindowsUI.frmDeviceSetting(DeviceID);
            DeviceForm.evnUpdate += new DSP.Controls.WindowsUI.frmDeviceSetting.ValuePath(UPDate);
            DeviceForm.evnShowPanelEQ += new DSP.Controls.WindowsUI.frmDeviceSetting.ShowSubFrm(ShowEQ_Panel);
            DeviceForm.ShowDialog();
        }

        private void UPDate(string ip, string firmwarepath, int dspID)
        {
            evnUpdate?.Invoke(ip, firmwarepath, dspID);
        }

        private void ShowEQ_Panel(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            // While SceneLoad is 0, requests to show the EQ panel are dropped.
            if (SyvoRio.lib.DSPdata.DeviceAr[DeviceID].Response.SceneLoad == 0)
                return;
            evnDeviceSetting?.Invoke(hdr);
        }

        private void labStatus_MouseDown(object? sender, MouseButtonEventArgs e)
        {
            // A left press marks this device as selected in the shared DSPtrigger; any other
            // button builds the firmware menu instead.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SyvoRio.lib.DSPtrigger.DeviceIdentity = DeviceID;
            }
            else
            {
                CreateFWcontext(DeviceID);
            }
        }

        private void labStatus_MouseUp(object? sender, MouseButtonEventArgs e)
        {
            // -1 means no device is selected, so the selection lasts only while the button is
            // held on the label.
            SyvoRio.lib.DSPtrigger.DeviceIdentity = -1; // Unselect
        }

        private void labStatus_MouseLeave(object? sender, MouseEventArgs e)
        {
            // Leaving the label also clears the selection, so dragging off it ends the hold.
            SyvoRio.lib.DSPtrigger.DeviceIdentity = -1;
        }
    }
}
