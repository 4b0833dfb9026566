/*
 * Shows one dialog that saves or loads a DSP preset, chosen by the module header's IOside:
 * FromLeft saves, and FromRight loads with the name box read-only. UpdateData must run before use;
 * it keeps the header and lists slots 1..PresetNum from the device's PresetName table. Each stored
 * name starts with a two-character slot number. Choosing a slot copies its name, minus that
 * prefix, into the text box. The button then renames and saves, or loads, that slot and closes.
 */
using SyvoRio.lib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmPresetBox.xaml
    /// </summary>
    public partial class frmPresetBox : Window
    {
        /// <summary>
        /// Holds the device ID and direction for the click and drop-down handlers; left at its
        /// default until UpdateData runs.
        /// </summary>
        public kStruct.tag_module_header modData;

        public frmPresetBox()
        {
            InitializeComponent();
        }

        public void UpdateData(kStruct.tag_module_header hdr)
        {
            modData = hdr;

            if (hdr.IOside == IOside.FromLeft)
            {
                txtHeader.Text = "Save Preset";
                cmdPreset.Content = "SAVE Preset";
                cmdPreset.Tag = "cmd";
            } else if (hdr.IOside == IOside.FromRight) 
            {
                txtHeader.Text = "Load Preset";
                cmdPreset.Content = "LOAD Preset";
                txtPresetName.IsReadOnly = true;
                cmdPreset.Tag = "ry";
            }

            // PresetName is read from index 1, so entry 0 is never listed.
            int numall = DSPdata.arrDevice[hdr.DeviceID].ModelData.PresetNum;
            cboPresetNum.Items.Clear();
            for (int i = 1; i < numall + 1; i++)
            {
                string rename = "";
                string tnum = "";
                // Example: stored "03Vocals" gives tnum "03" and rename "Vocals"; a name of length
                // 0 or 1 uses the counter instead, so i=7 shows "07 :  ".
                if (DSPdata.arrDevice[hdr.DeviceID].PresetName[i].name.Length > 1)
                {
                    tnum = DSPdata.arrDevice[hdr.DeviceID].PresetName[i].name.Remove(2);
                    rename = DSPdata.arrDevice[hdr.DeviceID].PresetName[i].name.Remove(0, 2);
                }
                else
                {
                    tnum = i.ToString("00");
                }
                ComboBoxItem citem = new ComboBoxItem();
                citem.Content = tnum+" :  "+ rename;
                citem.TabIndex = i;
                cboPresetNum.Items.Add(citem);
            }
            // Selecting slot 1 here does not fill txtPresetName; only DropDownClosed does that.
            cboPresetNum.SelectedIndex = 0;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void cmdHeader_evnExit()
        {
            this.Close();
        }

        private void cmdPreset_Click(object sender, RoutedEventArgs e)
        {
            // Maps the combo position to the 1-based slot; SelectedIndex -1 (nothing chosen) gives
            // 0, which is then forced to slot 1.
            byte idx = (byte)(cboPresetNum.SelectedIndex + 1);
            if (idx==0)
            {
                idx = 1;
            }
            if (modData.IOside == IOside.FromLeft)
            {
                // The name is stored with its two-digit slot prefix, e.g. slot 3 with "Vocals"
                // becomes "03Vocals", the form UpdateData splits.
                SyvoRio.lib.ManageDSP.PRESET_NAME(modData, idx, idx.ToString("00")+txtPresetName.Text);
                SyvoRio.lib.ConnDSP.SavePreset(modData, idx);
            }
            else if (modData.IOside == IOside.FromRight)
            {
                SyvoRio.lib.ConnDSP.LoadPreset(modData, idx);
            }
            this.Close();
        }

        private void cboPresetNum_DropDownClosed(object sender, EventArgs e)
        {
            // Adding 1 maps the combo position back to the 1-based PresetName table.
            string txtPreset = DSPdata.arrDevice[modData.DeviceID].PresetName[cboPresetNum.SelectedIndex + 1].name;
            txtPresetName.Text = txtPreset.Length > 1 ? txtPreset.Remove(0, 2) : "";
        }
    }


    public class cboPresetList
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string RealName { get; set; }
    }



}
