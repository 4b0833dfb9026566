using System;
using System.Windows;
using System.Windows.Controls;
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

        /// <summary>
        /// The row itself (name, mute button, level bar) is a ctrVUstatus.
        /// </summary>
        private ctrVUstatus vuRow = new ctrVUstatus();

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

            vuRow.Margin = new Thickness(2);
            vuRow.evnMute += vuRow_evnMute;
            Content = vuRow;
            UpdateData();
        }

        private void vuRow_evnMute(int Channel)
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
            vuRow.chContent = trimChartoString(p.name);
            vuRow.Mute = p.mute;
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
            vuRow.UpdateDbVU(level);
        }
    }
}
