/*
 * Subscribes to kStruct.evnDebug and appends each non-empty message, stamped with
 * hour:minute:second.millisecond, to a rich text box on the UI thread; a clear button empties the
 * box.
 */
using System;
using SyvoRio.lib;

namespace JALRENOR.Controls.WindowsUI
{
    /// <summary>
    /// frmDebug.xaml 的互動邏輯
    /// </summary>
    public partial class frmDebug
    {
        public frmDebug()
        {
            InitializeComponent();
            kStruct.evnDebug += recDebug;
        }

        private void recDebug(string txt)
        {
            if (txt is null)
                return;
            if (!(txt != string.Empty))
                return;
            if (rtbDebug is null)
                return;
            // Invoke blocks the calling thread until the append finishes, so messages raised from
            // worker threads still reach the control.
            Dispatcher.Invoke(() =>
            {
                rtbDebug.AppendText($"[{DateTime.Now.ToString("HH:mm:ss.fff")}] {txt}");
                // The Unicode line separator ends each entry, so the next one starts on its own
                // line.
                rtbDebug.AppendText("\u2028");
                // 在UI線程上執行
                if (chkAutoScroll.IsChecked.GetValueOrDefault())
                    rtbDebug.ScrollToEnd();
            });
        }

        private void btnClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Removes every block, discarding all logged entries.
                rtbDebug.Document.Blocks.Clear();
            });
        }
    }
}
