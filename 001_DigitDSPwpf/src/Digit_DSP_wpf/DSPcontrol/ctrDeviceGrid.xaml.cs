/*
 * Builds a row of nine fixed-width header labels for a device table and places them in stkHeader.
 * The labels are rebuilt from scratch in the constructor and again when the grid loads, and each
 * rebuild takes the current HeaderBrush as background. HeaderBrush is a dependency property whose
 * change callback stores the brush and asks for a redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Digit_DSP_wpf.DSPcontrol
{
    /// <summary>
    /// ctrDeviceGrid.xaml 的互動邏輯
    /// </summary>
    public partial class ctrDeviceGrid : UserControl
    {
        public SolidColorBrush HeaderBrush
        {
            get { return (SolidColorBrush)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private static SolidColorBrush DefaultHeaderBrush = System.Windows.Media.Brushes.Gray;
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("HeaderBrush", typeof(SolidColorBrush), typeof(ctrDeviceGrid), new FrameworkPropertyMetadata(DefaultHeaderBrush,
            FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(onHeaderBrushChange)));
        private static void onHeaderBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrDeviceGrid dt = (obj as ctrDeviceGrid);
            if (dt != null)
            {
                // Assigning the new value again does not re-enter this callback, since WPF raises
                // no change when the value is equal.
                dt.HeaderBrush = (SolidColorBrush)args.NewValue;
                // Redraw only invalidates the control's visual; the label backgrounds set in
                // LoadDeviceTableHeader keep the brush they were built with.
                dt.Redraw();
            }
        }

        /// <summary>
        /// Both arrays are indexed by column, so ColWidth[i] is the pixel width of ColHeader[i].
        /// </summary>
        readonly System.Windows.Controls.Label[] ColHeader = new Label[9];
        readonly int[] ColWidth = new int[9];

        public ctrDeviceGrid()
        {
            InitializeComponent();
            LoadDeviceTableHeader();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs again after load, so the labels pick up HeaderBrush values applied after the
            // constructor.
            LoadDeviceTableHeader();
        }

        private void LoadDeviceTableHeader()
        {
            // The widths total 810 pixels across the nine columns.
            ColWidth[0]= 40;
            ColWidth[1]= 150;
            ColWidth[2]= 100;
            ColWidth[3]= 120;
            ColWidth[4]= 120;
            ColWidth[5]= 100;
            ColWidth[6]= 60;
            ColWidth[7]= 60;
            ColWidth[8]= 60;

            for (int i = 0; i < ColHeader.Length; i++)
            {
                ColHeader[i] = new System.Windows.Controls.Label();
                ColHeader[i].Background = HeaderBrush;
                ColHeader[i].Foreground = System.Windows.Media.Brushes.White;
                ColHeader[i].BorderBrush = System.Windows.Media.Brushes.White;
                ColHeader[i].BorderThickness = new Thickness(1);
                ColHeader[i].FontSize = 10;
                ColHeader[i].FontWeight = System.Windows.FontWeights.UltraBold;
                ColHeader[i].Width = ColWidth[i];
            }
            ColHeader[0].Content = ("NO.");
            ColHeader[1].Content = ("Device Name");
            ColHeader[2].Content = ("IP");
            ColHeader[3].Content = ("MAC");
            ColHeader[4].Content = ("Group");
            ColHeader[5].Content = ("Model");
            ColHeader[6].Content = ("Status");
            ColHeader[7].Content = ("Edit");
            ColHeader[8].Content = ("Mute");
            
            // Clearing first keeps the second call from leaving two rows of headers in stkHeader.
            stkHeader.Children.Clear();
            for (int i = 0; i < ColHeader.Length; i++) 
                stkHeader.Children.Add(ColHeader[i]);

        }

        public void Redraw()
        {
            this.InvalidateVisual();
        }
    }
}
