/*
 * Text prompt window: the caller builds it with an optional default text and a kind, shows it,
 * then reads ResultType and ResultText after it closes. The Save button or the Enter key copies
 * the text box into ResultText, sets ResultType to true and closes. Closing through the header
 * exit leaves ResultType false and ResultText empty. UpdateLabel picks the header, label and
 * button captions from the kind and the ConfigService language setting, but only the two-argument
 * constructor calls it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using SyvoRio.lib;
using static SyvoRio.lib.ConfigService;

namespace DSP.Controls.WindowsUI {
    /// <summary>
    /// Interaction logic for frmInputBox.xaml
    /// </summary>
    public partial class frmInputBox : Window, INotifyPropertyChanged {
        /// <summary>
        /// UpdateLabel reads InputType to choose a caption set.
        /// </summary>
        public  enum InputBoxType { Preset, ChannelName, Custom }
        public InputBoxType InputType = InputBoxType.Preset;
        /// <summary>
        /// Stays false unless the user confirms, so callers can tell confirm from cancel.
        /// </summary>
        public bool ResultType = false;

        /// <summary>
        /// Holds the text box contents at the moment of confirmation.
        /// </summary>
        public string ResultText = "";

        public frmInputBox() {
            InitializeComponent();
        }
        /// <summary>
        /// UpdateLabel is not called here, so the captions keep their property defaults.
        /// </summary>
        public frmInputBox(string defaultText) {
            InitializeComponent();
            InputType = InputBoxType.Preset;
            // An empty default leaves the text box as the XAML defines it.
            if (defaultText != "") {
                txtInput.Text = defaultText;
            }

        }
        public frmInputBox(string defaultText, InputBoxType typ) {
            InitializeComponent();
            InputType = typ;
            // This runs before the default text is applied, and it is the only constructor that
            // picks captions by kind.
            UpdateLabel();
            

            if (defaultText != "") {
                txtInput.Text = defaultText;
            }

        }

        /// <summary>
        /// The header and content arguments replace the XAML text unless they are empty.
        /// </summary>
        public frmInputBox(string defaultText, string Header, string content) {
            InitializeComponent();
            InputType = InputBoxType.Custom;
            if (Header != "") {
                txtHeader.Text = Header;
            }

            if (content != "") {
                txtContent.Text = content;
            }


            if (defaultText != "") {
                txtInput.Text = defaultText;
            }

            // The 24-character input limit is set only in this constructor.
            txtInput.MaxLength = 24;
        }       

        /// <summary>
        /// For example, ChannelName with SWlang set to TH sets Thai channel-name captions. Custom
        /// sets only the button caption, so the header and label keep their current values.
        /// </summary>
        void UpdateLabel() {
            if (InputType == InputBoxType.Preset) {
                if (SWlang == LangType.TH) {
                    bInputLabel = "ชื่อ พรีเซ็ต";
                    bInputHeader = "บันทึก ข้อมูลพรีเซ็ต";
                    bSaveButton = "บันทึก";
                }
                else {
                    bInputLabel = "Preset Name";
                    bInputHeader = "Preset Data";
                    bSaveButton = "Save";
                }
            } else if (InputType == InputBoxType.ChannelName) {
                if (SWlang == LangType.TH) {
                    bInputLabel = "ชื่อช่อง";
                    bInputHeader = "บันทึกชื่อช่อง";
                    bSaveButton = "บันทึก";
                } else {
                    bInputLabel = "Channel Name";
                    bInputHeader = "Save Channel Name";
                    bSaveButton = "Save";
                }

            }else if (InputType == InputBoxType.Custom) {
                if (SWlang == LangType.TH) {
                    bSaveButton = "บันทึก";
                } else {
                    bSaveButton = "Save";
                }

            }

        }
        /// <summary>
        /// These defaults remain in effect whenever UpdateLabel does not run.
        /// </summary>
        public string bInputLabel { get; set; } = "Input Preset Name";
        public string bInputHeader { get; set; } = "Input Data";
        public string bSaveButton { get; set; } = "Save";

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Closing here skips the result assignment, so ResultType stays false.
        /// </summary>
        private void FormHeader_evnExit() {
            Close();
        }

        private void cmdSave_Click(object sender, RoutedEventArgs e) {
            ResultText = txtInput.Text;
            ResultType = true;
            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }

        /// <summary>
        /// Enter confirms the same way Save does, and other keys are ignored.
        /// </summary>
        private void txtInput_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                ResultText = txtInput.Text;
                ResultType = true;
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            txtInput.Focus();
        }
    }
}
