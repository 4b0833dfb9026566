/*
 * A small dialog that asks which way to copy DSP parameter data, device to group or group to
 * device. It reports the choice through evnTransValue and then closes. The Lang dependency
 * property switches the button and header captions between English and Thai, and its change
 * callback triggers the relabelling.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    public partial class frmGroupTransfer : Window
    {
        // DP
        private static readonly DependencyProperty LangProperty =
            DependencyProperty.Register("Lang", typeof(LangType), typeof(frmGroupTransfer),
            new FrameworkPropertyMetadata(LangType.English, FrameworkPropertyMetadataOptions.AffectsRender, onLangChange));

        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }

        /// <summary>
        /// The callback writes the new value back to Lang and then calls UpdateLang so the captions
        /// follow the property.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var thisControl = obj as frmGroupTransfer;
            if (thisControl != null)
            {
                thisControl.Lang = (LangType)args.NewValue;
                thisControl.UpdateLang();
            }
        }

        /// <summary>
        /// Only English and Thai are handled; any other LangType leaves the current captions
        /// unchanged.
        /// </summary>
        private void UpdateLang()
        {
            if (Lang == LangType.English)
            {
                cmdD2G.Content = "Device --> Group";
                cmdG2D.Content = "Group --> Device";
                labHdr.Content = "Transfer DSP Parameter DATA";
            }
            else if (Lang == LangType.Thai)
            {
                cmdD2G.Content = "อุปกรณ์ --> กลุ่ม";
                cmdG2D.Content = "กลุ่ม --> อุปกรณ์";
                labHdr.Content = "ส่งข้อมูลการตั้งค่าเสียง";
            }
        }//---------------------------------------------------

        public frmGroupTransfer()
        {

            InitializeComponent();
        }
        // Event
        public delegate void TransValue(Transfer_TYPE TransType);
        public event TransValue evnTransValue;


        //-------------------------------

        private void cmdG2D_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified before the window closes. With no subscriber, the click
            // only closes the window.
            if (evnTransValue != null)
                evnTransValue(Transfer_TYPE.GroupToDevice);
            Close();
        }

        private void cmdD2G_Click(object sender, RoutedEventArgs e)
        {
            if (evnTransValue != null)
                evnTransValue(Transfer_TYPE.DeviceToGroup);
            Close();
        }
    }
}
