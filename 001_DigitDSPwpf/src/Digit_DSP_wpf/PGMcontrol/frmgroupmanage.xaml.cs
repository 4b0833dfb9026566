/*
 * A WPF dialog for adding or editing a group of devices tied to one model. The caller sets groupID
 * and TAGgroup before showing it. Window_Loaded then fills the fields from TAGgroup and lists the
 * named models, and later edits to the fields enable the save button. A nonzero groupID selects
 * edit mode, where the delete button raises evnDelete with that ID and closes the window; zero
 * selects add mode, where the delete area is collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyvoRio.lib;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// frmGroupManage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class frmGroupManage : Window
    {      
        public int frmType;
        /// <summary>
        /// Zero means add mode in Window_Loaded; any other value means edit mode and is the ID
        /// passed to evnDelete.
        /// </summary>
        public int groupID = 0;
        public kStruct.tag_Group TAGgroup = new kStruct.tag_Group();
        public delegate void evnDelGroup(object Sender, int groupID);
        public event evnDelGroup evnDelete;

        public frmGroupManage()
        {
            InitializeComponent();
        }
   
        private void CmdSave_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtTitle.Text = this.Title;
            // In edit mode save stays disabled until a handler below sees a change; add mode
            // enables it straight away.
            cmdSave.IsEnabled = false;
            if (this.groupID != 0)
            {//수정모드.
                cmdDel.Visibility = Visibility.Visible;
                this.txtGroupName.Text = this.TAGgroup.Name;
                this.txtGroupName.Tag = this.TAGgroup.Name;
                this.txtGroupDetail.Text = this.TAGgroup.Detail;
                this.txtGroupType.Text = this.TAGgroup.ModelData.ModelName;
            }
            else
            {//추가모드.
                this.cmdDel.Visibility = Visibility.Hidden;
                // A zero margin and zero height collapse the delete border so it leaves no empty
                // gap in the layout.
                this.borDEL.Margin = new Thickness(0, 0, 0, 0);
                this.borDEL.Height = 0;
                cmdSave.IsEnabled = true;
            }

            for (int i = 0; i < kStruct.DeviceModelLIB.Length; i++)
            {//전체 모델 목록.
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = DSPdata.GETmodelData(i).ModelName;
                cbi.Tag = DSPdata.GETmodelData(i).ID;
                // Only models with a nonempty name become combo items, so skipped entries do not
                // take a position in the list.
                if (DSPdata.GETmodelData(i).ModelName != "") this.cboModel.Items.Add(cbi);
            }
            // The model ID is used as a position in the combo list, which counts only the named
            // models added above.
            this.cboModel.SelectedIndex = (int)TAGgroup.ModelData.ID;
            // Once a group has members, its model can no longer be changed in this dialog.
            if (TAGgroup.MemberCount >= 1)
            {//멤버있으면..
                this.cboModel.IsEnabled = false;
            }
            txtGroupName.Focus();
        }

        private void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CmdDel_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, pressing delete only closes the window.
            if (evnDelete != null)
            {
                evnDelete(this, this.groupID);
            }
            Close();
        }
        private void CmbColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void CboModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }


        private void TxtGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Save is enabled only when the name differs from the stored one, but it is not
            // disabled again if the original name is typed back.
            if (this.txtGroupName.Text != this.TAGgroup.Name)
            {
                cmdSave.IsEnabled = true;
            }
        }
        private void TxtGroupDetail_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void TxtGroupType_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts dragging the window from its header.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
