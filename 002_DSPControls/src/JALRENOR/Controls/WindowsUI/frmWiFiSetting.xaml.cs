/*
 * Holds one wireless network list entry as settable properties, carrying both an image path string
 * and a loaded image source for its signal.
 */
using System.Windows;
using System.Runtime.Versioning;
using System.Windows.Media;

namespace JALRENOR.Controls.WindowsUI
{
    public class Wifi_SSID_item
    {
        public byte ID { get; set; }

        public string Name { get; set; }

        public string Singal { get; set; }

        public string SignalIMG { get; set; }
        public ImageSource imgSource { get; set; }

        public string Encrypt { get; set; }
    }
}
