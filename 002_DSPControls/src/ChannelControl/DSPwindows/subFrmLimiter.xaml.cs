using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.Dynamics;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPwindows
{
    /// <summary>
    /// The RMS and peak limiters of one output channel, one GraphLimiter for each the model has.
    /// Their data sends each change through ManageDSP.LIMITER_SEND.
    /// </summary>
    public partial class subFrmLimiter : Window
    {
        tag_module_header modData;
        GraphLimiter[] limiters = new GraphLimiter[0];

        public delegate void ValueChanged(tag_module_header hdr, MODULE_TYPE modType);
        /// <summary>
        /// Raised after a change, with RMS_LIMIT or PEAK_LIMIT.
        /// </summary>
        public event ValueChanged evnValueChanged;

        public subFrmLimiter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run once before UpdateData.
        /// </summary>
        public void InitialData(tag_module_header hdr)
        {
            modData = hdr;
            Device_Model model = DSPdata.GETmodelData(modData);
            if ((int)model.Output_limit_rms > 0) AddLimiter(LimiterType.LIMIT_RMS, MODULE_TYPE.RMS_LIMIT);
            if ((int)model.Output_limit_peak > 0) AddLimiter(LimiterType.LIMIT_PEAK, MODULE_TYPE.PEAK_LIMIT);
            UpdateData();
        }

        private void AddLimiter(LimiterType typ, MODULE_TYPE mod)
        {
            GraphLimiter lim = new GraphLimiter(modData, typ);
            lim.evnDataChange += (chl, param) => evnValueChanged?.Invoke(modData, mod);
            Array.Resize(ref limiters, limiters.Length + 1);
            limiters[limiters.Length - 1] = lim;
            stkLimit.Children.Add(lim);
        }

        /// <summary>
        /// Shows the stored limiters, after a reply or a linked channel's change.
        /// </summary>
        public void UpdateData()
        {
            for (int i = 0; i < limiters.Length; i++)
            {
                limiters[i].UpdateData();
            }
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
