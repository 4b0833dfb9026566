/*
 * Shows a header strip for one DSP module. The control starts hidden and is its own binding
 * source. UpdateData stores the module header, makes the control visible, fills the b* text
 * properties from the global device and detail tables, and raises a change notification for each
 * one so the XAML bindings refresh. The Setting and Preset buttons pass the stored header to
 * evnTools subscribers, asking to READ either the device-setting module or the preset module.
 */
using SyvoRio.lib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// DSPheaderLabel.xaml 的互動邏輯
    /// </summary>
    public partial class DSPheaderLabel : UserControl, INotifyPropertyChanged
    {
        #region event

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised with the header from the last UpdateData call, a module type and a command;
        /// nothing is raised when there are no subscribers.
        /// </summary>
        public event SyvoRio.lib.ToolsCommand? evnTools;


        #endregion

        #region data
        /// <summary>
        /// These are plain auto-properties that raise no notification of their own, so UpdateData
        /// has to announce each change by name.
        /// </summary>
        public string bHeader { get; set; }
        public string bDeviceID { get; set; }
        public string bDeviceName { get; set; }
        public string bModelName { get; set; }
        public string bPresetName { get; set; }
        public string bIP { get; set; }
        public string bMAC { get; set; }

        public SyvoRio.lib.kStruct.tag_module_header moddata;

        #endregion

        #region class
        public DSPheaderLabel()
        {
            InitializeComponent();

            // Pointing DataContext at the control itself lets the XAML bind straight to bHeader,
            // bDeviceID and the other b* properties.
            DataContext = this;
            this.Visibility = Visibility.Hidden;
        }
        #endregion

        #region external interface

        public void UpdateData(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            moddata = hdr;
            this.Visibility = Visibility.Visible;
            // For a group header only the caption changes; the device fields keep whatever values
            // an earlier call set.
            if (hdr.GroupID > 0)
            {
                bHeader = @"Group ID. ";
            }
            else
            {
                bHeader = @"Device ID. ";

                // hdr.DeviceID is used directly as the index into both DSPdata.arrDevice and
                // DSPdata.arrDetail, so it must lie within both arrays.
                bDeviceID = hdr.DeviceID.ToString();
                bDeviceName = SyvoRio.lib.DSPdata.arrDevice[hdr.DeviceID].devName;
                bModelName = SyvoRio.lib.DSPdata.arrDevice[hdr.DeviceID].ModelData.ModelName;
                bIP = SyvoRio.lib.DSPdata.arrDevice[hdr.DeviceID].devIPstring;
                bMAC = SyvoRio.lib.DSPdata.arrDevice[hdr.DeviceID].devMACstring;
                // Remove(0, 2) drops the first two characters of the first preset name, so that
                // name must have at least two characters.
                bPresetName = SyvoRio.lib.DSPdata.arrDetail[hdr.DeviceID].Preset_name[0].Name_String.Remove(0, 2);

            }

            // Each name is raised by hand; dropping one leaves its bound text showing the old
            // value.
            OnPropertyChanged("bHeader");
            OnPropertyChanged("bDeviceID");
            OnPropertyChanged("bDeviceName");
            OnPropertyChanged("bModelName");
            OnPropertyChanged("bPresetName");
            OnPropertyChanged("bIP");
            OnPropertyChanged("bMAC");
        }
        #endregion

        #region event

        private void cmdSetting_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                // moddata holds the default struct until UpdateData has run once.
                evnTools.Invoke(moddata, kStruct.MODULE_TYPE.DEVICE_SETTING, kCOMMAND.READ);
            }
        }

        private void cmdPreset_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
            {
                evnTools.Invoke(moddata, kStruct.MODULE_TYPE.PRESET, kCOMMAND.READ);
            }
        }
        #endregion
    }
}
