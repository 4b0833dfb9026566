/*
 * Shows one GPI/GPO pair as two ellipses, each dim or bright green, with a text label for each,
 * driven by four WPF dependency properties. Setting gpiData or gpoData, directly or through a
 * binding, runs a change callback that repaints both ellipses via UpdateEll. Setting either name
 * runs a callback that rewrites both labels via UpdateLabel. Pressing the mouse on the GPO ellipse
 * raises evnGPO with this control's GPIONUM and leaves any action to subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrGPIO.xaml
    /// </summary>
    public partial class ctrGPIO : UserControl
    {
        /// <summary>
        /// Passed as the first argument of evnGPO so a handler shared by several controls can tell
        /// which one was pressed; it stays 0 until a caller sets it.
        /// </summary>
        public int GPIONUM;
        public const byte DefaultgpoStatus = 0;
        public const byte DefaultgpiStatus = 0;
        public const string DefaultgpiName = "GPI";
        public const string DefaultgpoName = "GPO";

        /// <summary>
        /// Dim green marks a 0x00 level and the bright green below marks 0xFF.
        /// </summary>
        private SolidColorBrush dataLowColor = new SolidColorBrush(Color.FromRgb(0,60,0));
        private SolidColorBrush dataHightColor = new SolidColorBrush(Color.FromRgb(0,255,0));

        /// <summary>
        /// Signature for evnGPO subscribers: the control's GPIONUM followed by a data byte.
        /// </summary>
        public delegate void GPOtrig(int num, byte Data);
        public event GPOtrig evnGPO;
        /// <summary>
        /// Only the exact values 0x00 and 0xFF change an ellipse; any other byte, such as 0x01,
        /// leaves that ellipse with the brush it already had. Both ellipses are refreshed on every
        /// call, whichever data property changed.
        /// </summary>
        private void UpdateEll()
        {
            if (gpiData == 0x00)
            { ellGPI.Fill = dataLowColor; }
            else
            if (gpiData == 0xFF)
            { ellGPI.Fill = dataHightColor; }

            if (gpoData == 0x00)
            { ellGPO.Fill = dataLowColor; }
            else
            if (gpoData == 0xFF)
            { ellGPO.Fill = dataHightColor; }
        }
        private void UpdateLabel()
        {
            labGPI.Content = gpiName;
            labGPO.Content = gpoName;
        }
        public byte gpoData
        {
            get { return (byte)GetValue(gpoDataProperty); }
            set { SetValue(gpoDataProperty, value); }
        }
        /// <summary>
        /// The default is 0, so the GPO level counts as low until a value arrives; AffectsRender
        /// requests a new render pass on each change.
        /// </summary>
        public static readonly DependencyProperty gpoDataProperty =
            DependencyProperty.Register("gpoData", typeof(byte), typeof(ctrGPIO),
            new FrameworkPropertyMetadata
            ((byte)DefaultgpiStatus, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onGPOdataChange)));
        /// <summary>
        /// Runs after WPF has stored the new value, so args.NewValue already holds a byte. The "as"
        /// check skips the repaint when the sender is not a ctrGPIO.
        /// </summary>
        public static void onGPOdataChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrGPIO ctrDev = obj as ctrGPIO;
            if (ctrDev != null)
            {
                ctrDev.gpoData = (byte)args.NewValue;
                ctrDev.UpdateEll();
            }
        }

        public byte gpiData
        {
            get { return (byte)GetValue(gpiDataProperty); }
            set { SetValue(gpiDataProperty, value); }
        }
        public static readonly DependencyProperty gpiDataProperty =
            DependencyProperty.Register("gpiData", typeof(byte), typeof(ctrGPIO),
            new FrameworkPropertyMetadata
            ((byte)DefaultgpiStatus, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onGPIdataChange)));
        public static void onGPIdataChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrGPIO ctrDev = obj as ctrGPIO;
            if (ctrDev != null)
            {
                ctrDev.gpiData = (byte)args.NewValue;
                ctrDev.UpdateEll();
            }
        }
        public string gpiName
        {
            get { return (string)GetValue(gpiNameProperty); }
            set { SetValue(gpiNameProperty, value); }
        }
        /// <summary>
        /// The callback runs only on a change, so the default "GPI" is not written to labGPI by
        /// itself; until a name is set, the label keeps its initial content.
        /// </summary>
        public static readonly DependencyProperty gpiNameProperty =
            DependencyProperty.Register("gpiName", typeof(string), typeof(ctrGPIO),
            new FrameworkPropertyMetadata
            ((string)DefaultgpiName, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onGPInameChange)));
        public static void onGPInameChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrGPIO ctrDev = obj as ctrGPIO;
            if (ctrDev != null)
            {
                ctrDev.gpiName = (string)args.NewValue;
                ctrDev.UpdateLabel();
            }
        }
        public string gpoName
        {
            get { return (string)GetValue(gpoNameProperty); }
            set { SetValue(gpoNameProperty, value); }
        }
        public static readonly DependencyProperty gpoNameProperty =
            DependencyProperty.Register("gpoName", typeof(string), typeof(ctrGPIO),
            new FrameworkPropertyMetadata
            ((string)DefaultgpoName, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onGPOnameChange)));
        public static void onGPOnameChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrGPIO ctrDev = obj as ctrGPIO;
            if (ctrDev != null)
            {
                ctrDev.gpoName = (string)args.NewValue;
                ctrDev.UpdateLabel();
            }
        }
        public ctrGPIO()
        {
            InitializeComponent();
        }

        private void ellGPO_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Always sends 0 as the data byte, whatever gpoData holds; the null check skips raising
        /// the event when nothing has subscribed.
        /// </summary>
        private void ellGPO_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (evnGPO != null)
            { evnGPO(GPIONUM, 0); }
        }
    }
}
