/*
 * Shows a channel-link selector backed by a Link_DATA built from the module header, with the
 * control as its own DataContext so XAML binds to LinkData. InitialData makes one of two layouts
 * visible based on the channel count. Any combo box selection change raises evnValueChanged with
 * SOFT_LINK_RX, leaving the subscriber to act on the new selection.
 */
using SyvoRio.lib.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockLink.xaml 的互動邏輯
    /// </summary>
    public partial class BlockLink : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public BlockLink()
        {
            InitializeComponent();
            DataContext = this;
        }
        public delegate void ValueChanged(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;
        SyvoRio.lib.kStruct.tag_module_header modData;
        public Link_DATA LinkData { set; get; }
        public void InitialData(SyvoRio.lib.kStruct.tag_module_header hdr, int ChannelNum)
        {
            modData = hdr;
            LinkData = new Link_DATA(modData);
            // LinkData is replaced on every InitialData call, so bindings must be told to re-read
            // it.
            OnPropertyChanged("LinkData");

            // XAML DataBinding 得用 field or property cant use fun
            if (ChannelNum > 2)
            {
                // More than two channels shows the group layout and otherwise the dual layout, so
                // ChannelNum 2 gives dual and 4 gives group.
                grdGroupLink.Visibility = System.Windows.Visibility.Visible;
                grdDualLink.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                grdGroupLink.Visibility = System.Windows.Visibility.Collapsed;
                grdDualLink.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reads nothing from the event args and only signals that the link choice changed.
            evnValueChanged?.Invoke(modData, SyvoRio.lib.kStruct.MODULE_TYPE.SOFT_LINK_RX);
        }
    }
}
