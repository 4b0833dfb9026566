using SyvoRio.lib;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// One device block of the network map (DnetMAP): name and IP in the header, then one 16-pixel
    /// row per channel, receive channels on the left and transmit channels on the right. Row ch is
    /// centred 45 + ch * 16 pixels below the block top, as DnetMAP draws the lines.
    /// </summary>
    public class DnetDevice : UserControl
    {
        public delegate void DeviceMouse(int id, IOside side, int ch);
        public event DeviceMouse evnMouseDown;
        public event DeviceMouse evnMouseUp;

        private const int HeaderHeight = 45;
        private const int RowHeight = 16;
        private const double BlockWidth = 240;
        /// <summary>
        /// Width of the channel hit zone on each side, as DnetMAP tests it.
        /// </summary>
        private const double SideZone = 100;

        private int devID;
        private TextBlock txtName = new TextBlock();
        private TextBlock txtIP = new TextBlock();
        private StackPanel stkRX = new StackPanel();
        private StackPanel stkTX = new StackPanel();

        /// <summary>
        /// Top-left and bottom-right corners in DnetMAP coordinates.
        /// </summary>
        public Point pos;
        public Point endPos;
        /// <summary>
        /// Number of receive channels, one route line each.
        /// </summary>
        public int rxNum;
        /// <summary>
        /// Number of transmit channels, the rows on the right side.
        /// </summary>
        public int txNum;
        /// <summary>
        /// Index of this device's first route line in DnetMAP; set by DnetMAP.
        /// </summary>
        public int rxOffset;

        public DnetDevice(int id)
        {
            devID = id;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            Width = BlockWidth;

            txtName.FontWeight = FontWeights.Bold;
            txtName.Foreground = Brushes.White;
            txtIP.Foreground = Brushes.LightGray;
            StackPanel header = new StackPanel();
            header.Height = HeaderHeight - RowHeight / 2;
            header.Margin = new Thickness(4, 2, 4, 0);
            header.Children.Add(txtName);
            header.Children.Add(txtIP);

            Grid body = new Grid();
            body.ColumnDefinitions.Add(new ColumnDefinition());
            body.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(stkTX, 1);
            body.Children.Add(stkRX);
            body.Children.Add(stkTX);

            DockPanel dock = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            dock.Children.Add(header);
            dock.Children.Add(body);
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(48, 48, 48)),
                BorderBrush = Brushes.Gray,
                Child = dock
            };

            MouseLeftButtonDown += (s, e) => RaiseMouse(evnMouseDown, e);
            MouseLeftButtonUp += (s, e) => RaiseMouse(evnMouseUp, e);
        }

        /// <summary>
        /// The header and the middle give side NONE (the block is dragged); a row in a side zone
        /// gives that side and the row's channel.
        /// </summary>
        private void RaiseMouse(DeviceMouse evn, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            IOside side = IOside.NONE;
            int ch = -1;
            if (p.Y >= HeaderHeight - RowHeight / 2)
            {
                ch = (int)((p.Y - HeaderHeight + RowHeight / 2) / RowHeight);
                if (p.X < SideZone && ch < stkRX.Children.Count)
                    side = IOside.LEFT;
                else if (p.X > BlockWidth - SideZone && ch < stkTX.Children.Count)
                    side = IOside.RIGHT;
                else
                    ch = -1;
            }
            evn?.Invoke(devID, side, ch);
        }

        public void UpdateDevice(int id)
        {
            devID = id;
            txtName.Text = Dnet.DnetDevices[devID].ConstName;
            txtIP.Text = Dnet.DnetDevices[devID].IP;
            UpdateCHname();
        }

        public Task UpdateDevice()
        {
            return Dispatcher.InvokeAsync(() => UpdateDevice(devID)).Task;
        }

        /// <summary>
        /// Network-map devices report no levels; the block keeps its look.
        /// </summary>
        public Task UpdateVU()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds the channel rows from the device's channel lists. A receive row shows its
        /// source as "device:channel" when subscribed.
        /// </summary>
        public void UpdateCHname()
        {
            Dispatcher.Invoke(() =>
            {
                tag_DnetDevice dev = Dnet.DnetDevices[devID];
                stkRX.Children.Clear();
                stkTX.Children.Clear();
                foreach (tag_DnetChannel rx in dev.rxChanData)
                {
                    string text = rx.ChannelName;
                    if (rx.ReciveDevice != "")
                        text += " < " + rx.ReciveFromCH + "@" + rx.ReciveDevice;
                    stkRX.Children.Add(ChannelRow(text, HorizontalAlignment.Left));
                }
                foreach (tag_DnetChannel tx in dev.txChanData)
                    stkTX.Children.Add(ChannelRow(tx.ChannelName, HorizontalAlignment.Right));
                rxNum = dev.rxChanData.Length;
                txNum = dev.txChanData.Length;
                int rows = System.Math.Max(dev.rxChanData.Length, dev.txChanData.Length);
                Height = HeaderHeight - RowHeight / 2 + rows * RowHeight + 4;
                endPos = new Point(pos.X + Width, pos.Y + Height);
            });
        }

        private TextBlock ChannelRow(string text, HorizontalAlignment align)
        {
            return new TextBlock
            {
                Text = text,
                Height = RowHeight,
                Padding = new Thickness(4, 0, 4, 0),
                Foreground = Brushes.White,
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                TextAlignment = align == HorizontalAlignment.Left ? TextAlignment.Left : TextAlignment.Right
            };
        }

        public void MoveDevice(double x, double y)
        {
            pos = new Point(x, y);
            endPos = new Point(x + Width, y + (double.IsNaN(Height) ? HeaderHeight : Height));
            Margin = new Thickness(x, y, 0, 0);
        }

        /// <summary>
        /// Highlights the row under the mouse; side NONE or ch -1 clears the highlight.
        /// </summary>
        public void SetMouseOverCH(IOside side, int ch)
        {
            foreach (TextBlock row in stkRX.Children)
                row.Background = Brushes.Transparent;
            foreach (TextBlock row in stkTX.Children)
                row.Background = Brushes.Transparent;
            StackPanel stk = side == IOside.LEFT ? stkRX : side == IOside.RIGHT ? stkTX : null;
            if (stk != null && ch >= 0 && ch < stk.Children.Count)
                ((TextBlock)stk.Children[ch]).Background = Brushes.SteelBlue;
        }

        public void SetMouseUP()
        {
            SetMouseOverCH(IOside.NONE, -1);
        }
    }
}
