/*
 * Implements a window title-bar control whose command buttons are shown or hidden through
 * dependency properties and whose button clicks are passed on as parameterless events. Each button
 * property has a change callback that calls UpdateButton. UpdateButton turns each CMDButtonType
 * into a bVisible flag and raises PropertyChanged for that flag. Because the control is its own
 * DataContext, its XAML bindings read those flags. The constructor runs UpdateButton once so the
 * flags match the registered defaults before any property is set. The cmdBackground property
 * copies its brush colour into the sldMain element rather than replacing a brush.
 */
using DSP.Controls;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for FormHeader.xaml
    /// </summary>
    public partial class FormHeader : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        // =========================
        // DEFAULT CONFIG
        // =========================
        public const CMDButtonType DefaultWindowsSize = CMDButtonType.Visible;
        public const CMDButtonType DefaultWindowsMin = CMDButtonType.Visible;
        public const CMDButtonType DefaultCloseButton = CMDButtonType.Visible;

        /// <summary>
        /// The search and group buttons default to Hidden, so a host must set them to another value
        /// before they appear.
        /// </summary>
        public const CMDButtonType DefaultCMDsearch = CMDButtonType.Hidden;
        public const CMDButtonType DefaultCMDgroup = CMDButtonType.Hidden;

        // =========================
        // EVENTS
        // =========================
        public delegate void cmdEvn();

        /// <summary>
        /// This event is raised only through OnPropertyChanged, which UpdateButton calls with
        /// explicit nameof names.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        // =========================
        // NOTIFY VISIBLE PROPERTIES
        // =========================
        public bool bVisibleMax { get; set; }
        /// <summary>
        /// These are plain auto-properties that raise no notification themselves. Bindings see a
        /// new value only when UpdateButton raises PropertyChanged for it.
        /// </summary>
        public bool bVisibleMin { get; set; }
        public bool bVisibleClose { get; set; }
        public bool bVisibleSearch { get; set; }
        public bool bVisibleAddGroup { get; set; }
        public bool bVisibleSaveGroup { get; set; }
        public bool bVisibleLoadGroup { get; set; }
        public bool bVisibleGroup { get; set; }

        // =========================
        // DEPENDENCY PROPERTIES
        // =========================
        private static readonly DependencyProperty FrmButtonOrientationProperty =
            DependencyProperty.Register("FrmButtonOrientation", typeof(Orientation), typeof(FormHeader),
                new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender, FrmButtonOrientationChange));

        /// <summary>
        /// The Category attribute groups this property with the other button settings in a
        /// designer's property grid.
        /// </summary>
        [System.ComponentModel.Category("cmdButton")]
        public Orientation FrmButtonOrientation
        {
            get { return (Orientation)GetValue(FrmButtonOrientationProperty); }
            set { SetValue(FrmButtonOrientationProperty, value); }
        }

        /// <summary>
        /// WPF calls this on every value change, including values set from XAML. UpdateButton does
        /// not read the orientation, so here the call only re-raises every visibility notification.
        /// </summary>
        private static void FrmButtonOrientationChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                fh.FrmButtonOrientation = (Orientation)args.NewValue;
                fh.UpdateButton();
            }
        }

        /// <summary>
        /// The registered name "maxButton" differs from the field name. Name-based lookups such as
        /// bindings must use "maxButton".
        /// </summary>
        private static readonly DependencyProperty WindowsSizeProperty =
            DependencyProperty.Register("maxButton", typeof(CMDButtonType), typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultWindowsSize, FrameworkPropertyMetadataOptions.AffectsRender, MaxButtonChange));

        [System.ComponentModel.Category("cmdButton")]
        public CMDButtonType maxButton
        {
            get { return (CMDButtonType)GetValue(WindowsSizeProperty); }
            set { SetValue(WindowsSizeProperty, value); }
        }

        /// <summary>
        /// Any change to maxButton, for example from Visible to Hidden, reaches UpdateButton and
        /// clears bVisibleMax.
        /// </summary>
        private static void MaxButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                fh.maxButton = (CMDButtonType)args.NewValue;
                fh.UpdateButton();
            }
        }

        private static readonly DependencyProperty WindowsMinProperty =
            DependencyProperty.Register("minButton", typeof(CMDButtonType), typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultWindowsMin, FrameworkPropertyMetadataOptions.AffectsRender, MinButtonChange));

        [System.ComponentModel.Category("cmdButton")]
        public CMDButtonType minButton
        {
            get { return (CMDButtonType)GetValue(WindowsMinProperty); }
            set { SetValue(WindowsMinProperty, value); }
        }

        private static void MinButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                fh.minButton = (CMDButtonType)args.NewValue;
                fh.UpdateButton();
            }
        }

        private static readonly DependencyProperty WindowsCloseProperty =
            DependencyProperty.Register("closeButton", typeof(CMDButtonType), typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultCloseButton, FrameworkPropertyMetadataOptions.AffectsRender, CloseButtonChange));

        [System.ComponentModel.Category("cmdButton")]
        public CMDButtonType closeButton
        {
            get { return (CMDButtonType)GetValue(WindowsCloseProperty); }
            set { SetValue(WindowsCloseProperty, value); }
        }

        private static void CloseButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                fh.closeButton = (CMDButtonType)args.NewValue;
                fh.UpdateButton();
            }
        }

        /// <summary>
        /// The registered name "SearchDeviceButton" matches the CLR wrapper, not the field name
        /// CMDsearchProperty.
        /// </summary>
        private static readonly DependencyProperty CMDsearchProperty =
            DependencyProperty.Register("SearchDeviceButton", typeof(CMDButtonType), typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultCMDsearch, FrameworkPropertyMetadataOptions.AffectsRender, SearchDeviceButtonChange));

        [System.ComponentModel.Category("cmdButton")]
        public CMDButtonType SearchDeviceButton
        {
            get { return (CMDButtonType)GetValue(CMDsearchProperty); }
            set { SetValue(CMDsearchProperty, value); }
        }

        private static void SearchDeviceButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                fh.SearchDeviceButton = (CMDButtonType)args.NewValue;
                fh.UpdateButton();
            }
        }

        /// <summary>
        /// Only this one group property exists. UpdateButton uses it to set bVisibleGroup.
        /// </summary>
        private static readonly DependencyProperty CMDgroupProperty =
            DependencyProperty.Register("GroupButton", typeof(CMDButtonType), typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultCMDgroup, FrameworkPropertyMetadataOptions.AffectsRender, GroupButtonChange));

        [System.ComponentModel.Category("cmdButton")]
        public CMDButtonType GroupButton
        {
            get { return (CMDButtonType)GetValue(CMDgroupProperty); }
            set { SetValue(CMDgroupProperty, value); }
        }

        private static void GroupButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                fh.GroupButton = (CMDButtonType)args.NewValue;
                fh.UpdateButton();
            }
        }

        // =========================
        // BACKGROUND PROPERTY
        // =========================
        private static System.Windows.Media.SolidColorBrush DefaultBackGround = Brushes.Gray;

        /// <summary>
        /// This field is public, unlike the button property fields, so outside code can reference
        /// it directly.
        /// </summary>
        public static readonly DependencyProperty cmdBackgroundProperty =
            DependencyProperty.Register("cmdBackground", typeof(SolidColorBrush), typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultBackGround, FrameworkPropertyMetadataOptions.AffectsRender, onBackGround));

        public System.Windows.Media.SolidColorBrush cmdBackground
        {
            get { return (SolidColorBrush)GetValue(cmdBackgroundProperty); }
            set { SetValue(cmdBackgroundProperty, value); }
        }

        /// <summary>
        /// WPF raises this callback only when the value changes. The Gray default is therefore
        /// never copied to sldMain, which keeps whatever colour the markup gives it until
        /// cmdBackground is assigned.
        /// </summary>
        private static void onBackGround(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader fh)
            {
                SolidColorBrush Newbrush = (System.Windows.Media.SolidColorBrush)args.NewValue;
                // Only the Color is taken from the new brush, so its other brush settings are not
                // carried over to sldMain.
                fh.sldMain.Color = Newbrush.Color;
            }
        }

        // =========================
        // CTOR
        // =========================
        public FormHeader()
        {
            this.InitializeComponent();
            // Setting DataContext to the control itself lets the XAML bind directly to the
            // bVisible flags.
            this.DataContext = this;
            // Runs after InitializeComponent and the DataContext assignment, so the loaded
            // bindings receive the initial flags.
            this.UpdateButton();
        }

        // =========================
        // UPDATE BUTTON STATES
        // =========================
        public void UpdateButton()
        {
            // Maximize
            bVisibleMax = maxButton != CMDButtonType.Hidden;
            // Any value other than Hidden counts as visible, so Visible gives true. Each flag is
            // assigned before its notification, so bound readers see the new value.
            OnPropertyChanged(nameof(bVisibleMax));

            // Minimize
            bVisibleMin = minButton != CMDButtonType.Hidden;
            OnPropertyChanged(nameof(bVisibleMin));

            // Close
            bVisibleClose = closeButton != CMDButtonType.Hidden;
            OnPropertyChanged(nameof(bVisibleClose));

            // Search
            bVisibleSearch = SearchDeviceButton != CMDButtonType.Hidden;
            OnPropertyChanged(nameof(bVisibleSearch));

            // Group
            bVisibleGroup = GroupButton != CMDButtonType.Hidden;
            OnPropertyChanged(nameof(bVisibleGroup));
        }

        /// <summary>
        /// cmdEvn takes no arguments, so subscribers are told only that a button was clicked, not
        /// which control sent it.
        /// </summary>
        public event cmdEvn? evnMinisize;
        public event cmdEvn? evnMaximize;
        public event cmdEvn? evnExit;

        public event cmdEvn? evnSearchDevice;
        public event cmdEvn? evnAddNewGroup;
        public event cmdEvn? evnSaveGroupFile;
        public event cmdEvn? evnLoadGroupFile;

        private void cmdMinisize_Click(object sender, RoutedEventArgs e)
        {
            // The null check means a click with no subscriber does nothing.
            if (this.evnMinisize != null) this.evnMinisize();
        }

        private void cmdMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.evnMaximize != null) this.evnMaximize();
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.evnExit != null) this.evnExit();
        }

        private void cmdSearchDevice_Click(object sender, RoutedEventArgs e)
        {
            if (this.evnSearchDevice != null) this.evnSearchDevice();
        }

        private void cmdAddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (this.evnAddNewGroup != null) this.evnAddNewGroup();
        }

        private void cmdSaveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (this.evnSaveGroupFile != null) this.evnSaveGroupFile();
        }

        private void cmdLoadGroup_Click(object sender, RoutedEventArgs e)
        {
            if (this.evnLoadGroupFile != null) this.evnLoadGroupFile();
        }
    }
}
