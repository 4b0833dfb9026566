/*
 * Builds the control's content by placing a single 60 by 30 header button in the stkCol panel when
 * the control is constructed.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrDeviceList.xaml
    /// </summary>
    public partial class ctrDeviceList : UserControl
    {

        Button headerCOL = new Button();

        public ctrDeviceList()
        {
            InitializeComponent();
            DrawTable();
        }


        private void DrawTable()
        {
            // Clearing first stops a repeated call from adding headerCOL a second time while it
            // already has a parent, which WPF rejects.
            stkCol.Children.Clear();

            headerCOL.Width = 60;
            headerCOL.Height = 30;
            headerCOL.Content = "TESTTT";
            stkCol.Children.Add(headerCOL);
        }
    }
}
