using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.WindowsUI
{
	/// <summary>
	/// Interaction logic for frmMeters.xaml
	/// </summary>
	public partial class frmMeters : Window
	{
		/// <summary>
		/// Only loads the markup; the window has no logic or content.
		/// </summary>
		public frmMeters()
		{
			InitializeComponent();
		}
	}
}
