/*
 * Shows one preset as a row that binds to itself, since DataContext is the control. The two data
 * constructors copy a stored speaker preset or a device preset record into the row's dependency
 * properties. Each dependency property has a change callback that writes the new value back
 * through its CLR wrapper. This way, values set by binding or XAML still run the wrapper's side
 * effects: refreshing bID, raising PropertyChanged or recolouring StateColor. An edit click is
 * reported upward through evnCMD.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DSP.Controls.FormsData
{
    /// <summary>
    /// Interaction logic for PresetRow.xaml
    /// </summary>
    public partial class PresetRow : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Caller-supplied index, kept separate from the displayed ID; it is the value sent with
        /// evnCMD, so handlers identify the row by the caller's numbering rather than the preset
        /// number.
        /// </summary>
        public int DataID;

        public delegate void CMDid(int id, SyvoRio.lib.kCOMMAND cmd);
        /// <summary>
        /// Raised only by cmdEdit_Click here, always with DBGET.
        /// </summary>
        public event CMDid? evnCMD;
        /// <summary>
        /// Text copy of ID that starts at "255" to match the ID property's default, because the
        /// setter that refreshes it never runs for the default value.
        /// </summary>
        public string bID { get; set; } = "255";
        /// <summary>
        /// A plain property, not a dependency property, so bindings see a new brush only through
        /// the PropertyChanged raised in SetUIstate; White matches the READY default.
        /// </summary>
        public SolidColorBrush StateColor { get; set; } = new SolidColorBrush(Colors.White);

        // 定义一个依赖属性 ID
        private static readonly DependencyProperty IDproperty = DependencyProperty.Register(
            "ID", typeof(int), typeof(PresetRow), new FrameworkPropertyMetadata(255, FrameworkPropertyMetadataOptions.AffectsRender, onIDchange));
        /// <summary>
        /// Runs when ID changes by binding, style or XAML, and routes the value through the CLR
        /// setter so bID follows. That setter's SetValue stores the same value again, and WPF only
        /// calls change callbacks when the value actually changes, so the chain stops there.
        /// </summary>
        private static void onIDchange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetRow? cont = obj as PresetRow;
            if (cont != null)
            {
                cont.ID = (int)args.NewValue;
            }
        }
        public int ID
        {
            get
            {
                return (int)GetValue(IDproperty);
            }
            set
            {
                SetValue(IDproperty, value);
                // bID is a plain property, so the notification on the next line is what updates
                // its bindings.
                bID = value.ToString();
                OnPropertyChanged("bID");
            }
        }
        // 定义一个依赖属性 PresetName
        private static readonly DependencyProperty PresetNameProperty = DependencyProperty.Register(
            "PresetName", typeof(string), typeof(PresetRow), new FrameworkPropertyMetadata("Preset Name", FrameworkPropertyMetadataOptions.AffectsRender, onNameChange));
        private static void onNameChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetRow? cont = obj as PresetRow;
            if (cont != null)
            {
                cont.PresetName = (string)args.NewValue;
            }
        }
        public string PresetName
        {
            get
            {
                return (string)GetValue(PresetNameProperty);
            }
            set
            {
                SetValue(PresetNameProperty, value);
                OnPropertyChanged("PresetName");
            }
        }
        // 定义一个依赖属性 Comment
        private static readonly DependencyProperty CommentProperty = DependencyProperty.Register(
            "Comment", typeof(string), typeof(PresetRow), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, onCommentChange));
        private static void onCommentChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetRow? cont = obj as PresetRow;
            if (cont != null)
            {
                cont.Comment = (string)args.NewValue;
            }
        }
        public string Comment
        {
            get
            {
                return (string)GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
                OnPropertyChanged("Comment");
            }
        }
        // 定义一个依赖属性 STATE
        private static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State", typeof(SyvoRio.lib.kSTATE), typeof(PresetRow), new FrameworkPropertyMetadata(SyvoRio.lib.kSTATE.READY, FrameworkPropertyMetadataOptions.AffectsRender, onStateChange));
        private static void onStateChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PresetRow? cont = obj as PresetRow;
            if (cont != null)
            {
                // The property is registered as "State", so bindings and XAML use that name while
                // code uses the wrapper sTATE.
                cont.sTATE = (SyvoRio.lib.kSTATE)args.NewValue;
            }
        }
        public SyvoRio.lib.kSTATE sTATE
        {
            get
            {
                return (SyvoRio.lib.kSTATE)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
                // Called directly rather than only from the callback, so the colour is refreshed
                // even when the assigned state equals the current one.
                SetUIstate(value);
            }
        }
        /// <summary>
        /// Each case creates a new brush so the changed reference is what bindings pick up. A
        /// kSTATE outside these four keeps the previous brush, but the notification is still
        /// raised.
        /// </summary>
        void SetUIstate(SyvoRio.lib.kSTATE stat)
        {
            if (stat == SyvoRio.lib.kSTATE.READY)
            {
                StateColor = new SolidColorBrush(Colors.White);
            }
            else if(stat == SyvoRio.lib.kSTATE.UNKNOWN)
            {
                StateColor = new SolidColorBrush(Colors.Gray);
            }
            else if (stat == SyvoRio.lib.kSTATE.NONE)
            {
                StateColor = new SolidColorBrush(Colors.CadetBlue);
            }
            else if (stat == SyvoRio.lib.kSTATE.ERROR)
            {
                StateColor = new SolidColorBrush(Colors.Red);
            }
            OnPropertyChanged("StateColor");

        }
        public PresetRow()
        {
            InitializeComponent();
            DataContext = this;
        }
        //保存的预设数据
        public PresetRow(SyvoRio.lib.ManagePreset.tag_Speaker_preset PresetData, int id)
        {
            InitializeComponent();
            DataContext = this;
            DataID = id;
            ID = PresetData.PresetID;
            PresetName = PresetData.PresetName;
            Comment = PresetData.Comment;
            // Maps the numeric status to a state, for example 2 gives UNKNOWN and a Gray row. Any
            // other number leaves State at its READY default and the colour White.
            switch (PresetData.Status)
            {
                case 0:
                    sTATE = SyvoRio.lib.kSTATE.NONE;
                    break;
                case 1:
                    sTATE = SyvoRio.lib.kSTATE.READY;
                    break;
                case 2:
                    sTATE = SyvoRio.lib.kSTATE.UNKNOWN;
                    break;
                case 3:
                    sTATE = SyvoRio.lib.kSTATE.ERROR;
                    break;
                default:
                    break;
            }
        }
        //DSP 数据
        public PresetRow(SyvoRio.lib.ManagePreset.tag_Device_Preset_Data PresetData, int id)
        {
            InitializeComponent();
            DataContext = this;
            DataID = id;
            ID = PresetData.ID;
            PresetName = PresetData.Preset_name;
            Comment = PresetData.comment;
            // Device data already carries a kSTATE, so no numeric mapping is needed.
            sTATE = PresetData.Preset_status;
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            // Sends DataID, not the displayed ID, so a listener can find the source record by the
            // index it gave the constructor.
            evnCMD?.Invoke(DataID, SyvoRio.lib.kCOMMAND.DBGET);
        }
    }
}
