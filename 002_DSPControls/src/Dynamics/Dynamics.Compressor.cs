/*
 * A WPF user control with no logic beyond loading its XAML layout through InitializeComponent in
 * the constructor.
 */
namespace DSP.Controls.Dynamics {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// Compressor
    /// </summary>
    public partial class Compressor : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Compressor
        /// </summary>
        public Compressor() {
            this.InitializeComponent();
        }
    }
}
