/*
 * Code-behind for a user control whose constructor only loads its XAML layout and holds no logic
 * of its own.
 */
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.HeadAmp
{
    /// <summary>
    /// Interaction logic for MuteGroup.xaml
    /// </summary>
    public partial class MuteGroup : UserControl
    {
        public MuteGroup()
        {
            InitializeComponent();
        }

    }
}
