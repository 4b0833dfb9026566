/*
 * Re-raises a WPF button click, received in cmdButton_Click, as the parameterless evnClick event,
 * dropping sender and routed arguments.
 */
namespace JALRENOR.Controls
{
    /// <summary>
    /// Interaction logic for ctrCMDbutton.xaml
    /// </summary>
    public partial class ctrCMDbutton : System.Windows.Controls.UserControl
    {
        public delegate void cmdClick();
        public event cmdClick evnClick;

        public ctrCMDbutton()
        {
            InitializeComponent();
        }
        private void cmdButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscribers the event is null, so the click is ignored instead of throwing.
            if (evnClick != null)
                evnClick();
        }
    }
}
