/*
 * Code-behind for a user control that only loads its XAML layout through InitializeComponent and
 * holds no logic of its own.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.FormsData
{
    /// <summary>
    /// Interaction logic for ctrWait.xaml
    /// </summary>
    public partial class ctrWait : UserControl
    {
        public ctrWait()
        {
            InitializeComponent();
        }
    }
}
