/*
 * Holds one entry's byte ID, display name and enabled flag as plain settable data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace JALRENOR.Controls.WindowsUI
{
    public class cboListModelType 
    {
        public byte ID { get; set; }

        public string Name { get; set; }
       
        public bool Enable { get; set; }
    }
    
}
