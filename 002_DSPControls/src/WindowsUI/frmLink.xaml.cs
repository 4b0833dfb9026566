/*
 * Asks which way to link two channels and reports the choice through evnDirection before closing.
 * The header exit sends 0, the first button sends 1 (A to B) and the second sends 2 (B to A). Call
 * setCHname first so the buttons show the channel names.
 */
using System.Windows;

namespace DSP.Controls.WindowsUI {
    /// <summary>
    /// Interaction logic for frmLink.xaml
    /// </summary>
    public partial class frmLink : Window {
        public delegate void ValueDirection(int Direction);
        public event ValueDirection evnDirection;
        public frmLink() {
            InitializeComponent();
        }

        public void setCHname(string channelA, string channelB) {
            cmdLinkTypeA.Content = channelA + "  ->  " + channelB;
            cmdLinkTypeB.Content = channelB + "  ->  " + channelA;
        }

        private void cmdHeader_evnExit() {
            // If no handler is attached, the window still closes without reporting anything.
            if (evnDirection != null) {
                this.evnDirection(0);
            }
            Close();
        }

        private void cmdLinkTypeA_Click(object sender, RoutedEventArgs e) {
            if (evnDirection != null) {
                this.evnDirection(1);
            }
            Close();
        }

        private void cmdLinkTypeB_Click(object sender, RoutedEventArgs e) {
            if (evnDirection != null) {
                this.evnDirection(2);
            }
            Close();
        }
    }
}
