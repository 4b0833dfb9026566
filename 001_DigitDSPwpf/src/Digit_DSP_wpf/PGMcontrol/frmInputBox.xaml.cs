/*
 * A text-entry dialog whose caller sets Title, txtDetail, defaultString, maxChar and Preset before
 * showing it. On load those values fill the header, label and text box, and Save passes the typed
 * text and Preset to evnSave before closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Interaction logic for frmInputBox.xaml
    /// </summary>
    public partial class frmInputBox : Window
    {
        public frmInputBox()
        {
            InitializeComponent();

            // maxChar is still 0 here because callers set it after construction, and a MaxLength
            // of 0 means no limit.
            txtINPUT.MaxLength = maxChar;

        }
        public int maxChar;
        public string txtDetail;
        public string defaultString;
        public int Preset;

        public delegate void SaveEVN(string Inputtxt, int presetNum);
        /// <summary>
        /// Raised only by Save; the close button closes without raising it.
        /// </summary>
        public event SaveEVN? evnSave;

        //Loaded event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            txtTitle.Text = this.Title;
            labDetail.Content = txtDetail;
            txtINPUT.Text = defaultString;
            if (maxChar > 0)
            {
                txtINPUT.MaxLength = maxChar;
            }

        }
        

        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            if (evnSave != null)
            {
                evnSave(txtINPUT.Text, Preset);
            }

            this.Close();
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Drag control
        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // DragMove only works while the left button is held down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

        }

    }
}
