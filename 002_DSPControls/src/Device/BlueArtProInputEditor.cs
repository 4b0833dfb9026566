using System.Windows;
using System.Windows.Controls;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Input editor of a Blue Art PRO unit: the Blue Art input editor plus a port view of the
    /// unit's analog and digital ports under it.
    /// </summary>
    public class BlueArtProInputEditor : BlueArtInputEditor
    {
        /// <summary>
        /// Sub-model name shown in the header.
        /// </summary>
        public string devSubModel
        {
            get { return SubModelName; }
            set { SubModelName = value; }
        }

        tag_module_header portHdr;
        PortView ctrPort;

        public new void CreateChannel(tag_module_header hdr)
        {
            portHdr = hdr;
            base.CreateChannel(hdr);
        }

        /// <summary>
        /// Adds the port view in a new bottom row when the unit has any input port.
        /// </summary>
        public void CreatePort(int portCount)
        {
            if (portCount <= 0 || !(Content is Grid grid))
                return;
            ctrPort = new PortView(portHdr);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(ctrPort, grid.RowDefinitions.Count - 1);
            grid.Children.Add(ctrPort);
        }

        public new void UpdateData(MODULE_TYPE mtype)
        {
            base.UpdateData(mtype);
            ctrPort?.UpdateData(mtype);
        }

        public new void UpdateVU(tag_dsp_level level)
        {
            base.UpdateVU(level);
            ctrPort?.UpdateVU(level);
        }
    }
}
