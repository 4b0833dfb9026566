/*
 * A crossover block with high-pass and low-pass buttons, backed by an Xover_DATA that is built
 * from a module header. InitialData must run before UpdateButton or either right-click handler,
 * because they read xoverData without a check. UpdateLink alone returns silently when xoverData is
 * missing. A left click on either button raises evnShowFrm. A right click sets that filter's
 * bypass state to SeriesStart, refreshes both button tags and raises evnValueChanged with
 * MODULE_TYPE.EQ.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// Interaktionslogik für BlockXover.xaml
    /// </summary>
    public partial class BlockXover : UserControl
    {
        public delegate void ValueChanged(tag_module_header hdr, MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;

        // Ereignisdefinition hinzufügen
        public delegate void ButtonTick(); // Delegate definieren
        public event ButtonTick evnButtonTick; // Ereignis definieren
        public event ButtonTick evnShowFrm; // Ereignis definieren

        private tag_module_header modData;
        private Xover_DATA xoverData;

        public BlockXover()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This keeps the header and wraps it in a new Xover_DATA. Any link set through UpdateLink
        /// before this call stays on the replaced object.
        /// </summary>
        public void InitialData(tag_module_header hdr)
        {
            modData = hdr;
            xoverData = new Xover_DATA(modData);
        }

        public void UpdateLink(int[] chl)
        {
            // Calls made before InitialData are dropped, so links must be set after it.
            if (xoverData == null) { return; }
            xoverData.chLink = chl;
        }

        public void UpdateButton()
        {
            // Only kBYPASS.Bypass shows the off tag; any other value, including SeriesStart, shows
            // the on tag.
            if (xoverData.HPFbypassState == kBYPASS.Bypass)
            {
                cmdHPF.Tag = "eq_off_small";
            }
            else { cmdHPF.Tag = "eq_on_small"; }

            if (xoverData.LPFbypassState == kBYPASS.Bypass)
            {
                cmdLPF.Tag = "eq_off_small";
            }
            else { cmdLPF.Tag = "eq_on_small"; }
        }

        private void cmdHPF_Click(object sender, RoutedEventArgs e)
        {
            if (evnShowFrm != null)
            {
                evnShowFrm(); // Ereignis auslösen
            }
        }

        private void cmdLPF_Click(object sender, RoutedEventArgs e)
        {
            if (evnShowFrm != null)
            {
                evnShowFrm(); // Ereignis auslösen
            }
        }

        private void cmdHPF_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            xoverData.HPFbypassState = kBYPASS.SeriesStart;
            UpdateButton();
            if (evnValueChanged != null) { evnValueChanged(modData, MODULE_TYPE.EQ); }
        }

        private void cmdLPF_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            xoverData.LPFbypassState = kBYPASS.SeriesStart;
            UpdateButton();
            if (evnValueChanged != null) { evnValueChanged(modData, MODULE_TYPE.EQ); }
        }
    }
}
