using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPwindows
{
    /// <summary>
    /// High-pass and low-pass filter of one output channel, hosted as PicoRackEditor hosts them.
    /// </summary>
    public partial class subFrmXover : Window
    {
        tag_module_header modData;

        public delegate void ValueChanged(tag_module_header hdr, MODULE_TYPE modType);
        /// <summary>
        /// Raised after a change was sent, with HPF or LPF.
        /// </summary>
        public event ValueChanged evnValueChanged;
        public event ToolsCommand evnTools;

        public subFrmXover()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run once before UpdateData.
        /// </summary>
        public void InitialData(tag_module_header hdr)
        {
            modData = hdr;
            xovHPF.chLink = ManageDSP.GetChannelLink(modData);
            xovLPF.chLink = xovHPF.chLink;
            xovHPF.CreateXover(modData);
            xovLPF.CreateXover(modData);
        }

        /// <summary>
        /// Shows the stored crossover, after a reply or a linked channel's change.
        /// </summary>
        public void UpdateData()
        {
            xovHPF.UpdateDSPdata(modData);
            xovLPF.UpdateDSPdata(modData);
        }

        private void xovHPF_evnXover(EQ_CMD cmd)
        {
            ManageDSP.OUTPUT_XOVER(modData, cmd);
            evnValueChanged?.Invoke(modData, MODULE_TYPE.HPF);
        }

        private void xovLPF_evnXover(EQ_CMD cmd)
        {
            ManageDSP.OUTPUT_XOVER(modData, cmd);
            evnValueChanged?.Invoke(modData, MODULE_TYPE.LPF);
        }

        private void xov_evnTools(tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            evnTools?.Invoke(modData, mod, cmd);
        }

        private void frmHeader_evnExit()
        {
            Close();
        }

        private void frmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
