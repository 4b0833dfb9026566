using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DSP.Controls.Meter;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// One device port in PortView: name, mute button and level bar. A mute toggle goes through
    /// Port_DATA and is reported by evnDataChange with the linked channels.
    /// </summary>
    public class BlockPort : UserControl
    {
        public delegate void DataChange(int[] chl, MODULE_TYPE mod, IOside side);
        public event DataChange evnDataChange;

        private tag_module_header modData;
        private PortType portType;
        private Port_DATA portData;

        private TextBlock txtName = new TextBlock();
        private Button btnMute = new Button();
        private FastVUMeter vuLevel = new FastVUMeter();

        /// <summary>
        /// hdr.IOside is INPUT/OUTPUT for analog ports and DANTEinput/DANTEoutput for digital
        /// ones; Port_DATA addresses analog ports as PORT_ANA_INPUT/PORT_ANA_OUTPUT.
        /// </summary>
        public BlockPort(tag_module_header hdr, PortType ptype)
        {
            modData = hdr;
            portType = ptype;
            tag_module_header portHdr = hdr;
            if (hdr.IOside == IOside.INPUT) portHdr.IOside = IOside.PORT_ANA_INPUT;
            else if (hdr.IOside == IOside.OUTPUT) portHdr.IOside = IOside.PORT_ANA_OUTPUT;
            portData = new Port_DATA(portHdr);

            Grid grd = new Grid();
            grd.Height = 20;
            grd.Margin = new Thickness(2);
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(24) });
            grd.ColumnDefinitions.Add(new ColumnDefinition());

            txtName.Foreground = Brushes.White;
            txtName.VerticalAlignment = VerticalAlignment.Center;
            txtName.TextTrimming = TextTrimming.CharacterEllipsis;

            btnMute.Content = "M";
            btnMute.Padding = new Thickness(0);
            btnMute.Margin = new Thickness(1);
            btnMute.Click += btnMute_Click;

            vuLevel.vuOrientation = true;
            vuLevel.BlockNumber = 12;
            vuLevel.Minimum = 0;
            vuLevel.Maximum = 96;
            vuLevel.Margin = new Thickness(2);

            Grid.SetColumn(txtName, 0);
            Grid.SetColumn(btnMute, 1);
            Grid.SetColumn(vuLevel, 2);
            grd.Children.Add(txtName);
            grd.Children.Add(btnMute);
            grd.Children.Add(vuLevel);
            Content = grd;
            UpdateData();
        }

        private void btnMute_Click(object sender, RoutedEventArgs e)
        {
            portData.Mute = kMUTE.FLIP;
            UpdateData();
            if (evnDataChange != null) evnDataChange(portData.chLink, MODULE_TYPE.MUTE, modData.IOside);
        }

        private tag_port Port
        {
            get
            {
                if (modData.IOside == IOside.INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex];
                else if (modData.IOside == IOside.OUTPUT) return DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex];
                else if (modData.IOside == IOside.DANTEinput) return DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex];
                else return DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex];
            }
        }

        /// <summary>
        /// Redraws name and mute from the stored port data.
        /// </summary>
        public void UpdateData()
        {
            tag_port p = Port;
            txtName.Text = trimChartoString(p.name);
            btnMute.Background = (p.mute == (byte)kMUTE.MUTE) ? Brushes.Red : Brushes.DimGray;
        }

        /// <summary>
        /// Every module change redraws the whole block.
        /// </summary>
        public void UpdateData(MODULE_TYPE mtype)
        {
            UpdateData();
        }

        /// <summary>
        /// Level as meter position 0..96.
        /// </summary>
        public void UpdateVU(sbyte level)
        {
            double v = level;
            if (v > 96) v = 96;
            if (v < 0) v = 0;
            vuLevel.posvalue = vuLevel.UpdateVisuals(v);
        }
    }
}
