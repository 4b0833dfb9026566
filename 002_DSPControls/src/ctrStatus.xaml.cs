/*
 * A WPF status indicator that shows a temperature byte as text and colours two borders, one for
 * protection and one for level clip, each either a warning brush or a normal brush. The temp, prot
 * and clip dependency properties each have a change callback that calls updateStatus, which pushes
 * all three values into the named XAML elements at once. The three brush properties are read only
 * inside updateStatus, so a new brush appears after the next status change or construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyvoRio.lib;

namespace DSP.Controls
{
    /// <summary>
    /// ctrStatus.xaml 的交互逻辑
    /// </summary>
    public partial class ctrStatus : UserControl
    {
        // Default Brush
        public static SolidColorBrush DefaultClipBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x00));
        /// <summary>
        /// Public static shared instances act as the registered defaults for every ctrStatus, so
        /// mutating one of these brushes affects all controls still using the default.
        /// </summary>
        public static SolidColorBrush DefaultProtecBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0x00));
        public static SolidColorBrush DefaultLightBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0x00));

        //Properties
        public static readonly DependencyProperty ClipBrushProperty =
            DependencyProperty.Register("ClipBrush", typeof(SolidColorBrush), typeof(ctrStatus), new PropertyMetadata(DefaultClipBrush));
        /// <summary>
        /// The value set through ProtecBrush is what updateStatus uses for the protection border
        /// when prot equals kClip.
        /// </summary>
        public static readonly DependencyProperty ProtecBrushProperty =
            DependencyProperty.Register("LimitBrush", typeof(SolidColorBrush), typeof(ctrStatus), new PropertyMetadata(DefaultProtecBrush));
        public static readonly DependencyProperty LightNormalBrushProperty =
            DependencyProperty.Register("LightNormalBrush", typeof(SolidColorBrush), typeof(ctrStatus), new PropertyMetadata(DefaultLightBrush));
        public SolidColorBrush ClipBrush
        {
            get { return (SolidColorBrush)GetValue(ClipBrushProperty); }
            set { SetValue(ClipBrushProperty, value); }
        }
        public SolidColorBrush ProtecBrush
        {
            get { return (SolidColorBrush)GetValue(ProtecBrushProperty); }
            set { SetValue(ProtecBrushProperty, value); }
        }
        public SolidColorBrush LightNormalBrush
        {
            get { return (SolidColorBrush)GetValue(LightNormalBrushProperty); }
            set { SetValue(LightNormalBrushProperty, value); }
        }

        //Property temp 温度
        public static byte DefaultTemp = 0;
        /// <summary>
        /// A byte, so the shown temperature is limited to 0 through 255 and is displayed as its
        /// plain decimal string.
        /// </summary>
        public static readonly DependencyProperty TempProperty =
            DependencyProperty.Register("temp", typeof(byte), typeof(ctrStatus),
                new FrameworkPropertyMetadata(DefaultTemp, FrameworkPropertyMetadataOptions.AffectsRender, onTempChange));
        public byte temp
        {
            get { return (byte)GetValue(TempProperty); }
            set { SetValue(TempProperty, value); }
        }
        /// <summary>
        /// WPF calls this only when the value actually changes. Setting the default value again
        /// triggers nothing, which is why the constructor refreshes the display explicitly.
        /// </summary>
        public static void onTempChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrStatus p = obj as ctrStatus;
            // The null check guards against the callback being invoked with an object that is not
            // a ctrStatus.
            if (p != null)
            {
                p.temp = (byte)args.NewValue;
                p.updateStatus();
            }
        }
        //End Property temp

        //Property Protection 保护
        public static byte DefaultProt = DataStruct.kUnClip;
        /// <summary>
        /// This is registered as "prot", matching the CLR wrapper prot.
        /// </summary>
        public static readonly DependencyProperty protectProperty =
            DependencyProperty.Register("prot", typeof(byte), typeof(ctrStatus),
                new FrameworkPropertyMetadata(DefaultProt, FrameworkPropertyMetadataOptions.AffectsRender, onProtChange));
        public byte prot
        {
            get { return (byte)GetValue(protectProperty); }
            set { SetValue(protectProperty, value); }
        }
        public static void onProtChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrStatus p = obj as ctrStatus;
            if (p != null)
            {
                p.prot = (byte)args.NewValue;
                p.updateStatus();
            }
        }
        //End Property Protection

        //Property Level Clip
        public static byte DefaultClip = DataStruct.kUnClip;
        /// <summary>
        /// Uses the same default and the same kClip comparison as prot, so both borders start in
        /// the normal colour.
        /// </summary>
        public static readonly DependencyProperty LevelClipProperty =
            DependencyProperty.Register("clip", typeof(byte), typeof(ctrStatus),
                new FrameworkPropertyMetadata(DefaultClip, FrameworkPropertyMetadataOptions.AffectsRender, onClipChange));
        public byte clip
        {
            get { return (byte)GetValue(LevelClipProperty); }
            set { SetValue(LevelClipProperty, value); }
        }

        public static void onClipChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrStatus p = obj as ctrStatus;
            if (p != null)
            {
                p.clip = (byte)args.NewValue;
                p.updateStatus();
            }
        }

        //End Property Level Clip

        public ctrStatus()
        {
            InitializeComponent();
            // Needed because default values never fire the change callbacks. Without it the label
            // and borders would keep their XAML appearance until the first property change. It
            // must come after InitializeComponent, which creates labTEMP, borProtec and borCLIP.
            updateStatus();
        }

        public void updateStatus()
        {
            this.labTEMP.Content = this.temp.ToString();
            // Only an exact match with kClip picks the warning brush. Any other byte value, for
            // example kUnClip or an unexpected 7, shows LightNormalBrush.
            this.borProtec.Background = (this.prot == DataStruct.kClip) ? this.ProtecBrush : this.LightNormalBrush;
            this.borCLIP.Background = (this.clip == DataStruct.kClip) ? this.ClipBrush : this.LightNormalBrush;
        }
    }
}
