using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DSP.Controls.Meter;
using SyvoRio.lib;

namespace DSP.Controls
{
    /// <summary>
    /// One meter row of the device meter: channel name, a mute button and a level bar. The mute
    /// button only reports its channel through evnMute; the owner sends the mute and writes Mute
    /// back.
    /// </summary>
    public class ctrVUstatus : UserControl
    {
        public delegate void muteChannel(int Channel);
        public event muteChannel evnMute;

        public int vuChannel;
        /// <summary>
        /// Limit outline on the bar; only the two-level updates use it.
        /// </summary>
        public bool isLimit;

        private TextBlock txtName = new TextBlock();
        private Button btnMute = new Button();
        private FastVUMeter vuLevel = new FastVUMeter();
        private byte mute = 1;

        public ctrVUstatus()
        {
            Grid grd = new Grid();
            grd.Height = 16;
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });
            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(22) });
            grd.ColumnDefinitions.Add(new ColumnDefinition());

            txtName.Foreground = Brushes.White;
            txtName.VerticalAlignment = VerticalAlignment.Center;
            txtName.TextTrimming = TextTrimming.CharacterEllipsis;

            btnMute.Content = "M";
            btnMute.FontSize = 9;
            btnMute.Padding = new Thickness(0);
            btnMute.Margin = new Thickness(1);
            btnMute.Click += (s, e) => { if (evnMute != null) evnMute(vuChannel); };

            vuLevel.vuOrientation = true;
            vuLevel.BlockNumber = 12;
            vuLevel.Minimum = 0;
            vuLevel.Maximum = 96;
            vuLevel.Width = 80;
            vuLevel.Margin = new Thickness(2);

            Grid.SetColumn(txtName, 0);
            Grid.SetColumn(btnMute, 1);
            Grid.SetColumn(vuLevel, 2);
            grd.Children.Add(txtName);
            grd.Children.Add(btnMute);
            grd.Children.Add(vuLevel);
            base.Content = grd;
            ShowMute();
        }

        /// <summary>
        /// Channel name shown left of the meter.
        /// </summary>
        public string chContent
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// The channel name, as chContent.
        /// </summary>
        public new string Content
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// Stored mute byte of the channel: 0 is muted (kMUTE.MUTE), anything else is not.
        /// </summary>
        public byte Mute
        {
            get { return mute; }
            set { mute = value; ShowMute(); }
        }

        private void ShowMute()
        {
            if (mute == (byte)kStruct.kMUTE.MUTE)
                btnMute.Background = Brushes.Red;
            else
                btnMute.Background = Brushes.DimGray;
        }

        private static double Clamp96(double v)
        {
            if (v > 96) v = 96;
            if (v < 0) v = 0;
            return v;
        }

        /// <summary>
        /// Level as meter position 0..96 (dB scale).
        /// </summary>
        public void UpdateDbVU(sbyte level)
        {
            vuLevel.posvalue = vuLevel.UpdateVisuals(Clamp96(level));
        }

        public void UpdateDbVU(sbyte level, sbyte limit)
        {
            vuLevel.LimitValue = isLimit ? vuLevel.UpdateLimitVisuals(Clamp96(limit)) : 0;
            UpdateDbVU(level);
        }

        /// <summary>
        /// Level mapped through the display scale chosen in kStruct.dBdisplay.
        /// </summary>
        public void UpdateLogVU(sbyte level)
        {
            vuLevel.posvalue = vuLevel.UpdateVisuals(Clamp96(ToLog(level)));
        }

        public void UpdateLogVU(sbyte level, sbyte limit)
        {
            vuLevel.LimitValue = isLimit ? vuLevel.UpdateLimitVisuals(Clamp96(ToLog(limit))) : 0;
            UpdateLogVU(level);
        }

        private static double ToLog(sbyte level)
        {
            return TConvert.Value2VU(level + kStruct.dBdisplay.ValueMin, kStruct.dBdisplay);
        }
    }
}
