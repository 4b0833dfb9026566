/*
 * Builds a detail window from an array of title and content pairs, giving each entry one
 * fixed-height grid row with a bold title in a 150-wide left column and its content beside it.
 * Titles flagged for highlighting turn red. The remaining handlers close the window and let it be
 * dragged with the left button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JALRENOR.Controls.WindowsUI
{
    public partial class frmDetail : Window
    {
        private TextBlock[] txtTitle;

        private TextBlock[] txtContent;

        public frmDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null array throws on Length, while an empty one yields the two columns and no rows.
        /// </summary>
        public frmDetail(DetailData[] DataDetail)
        {
            InitializeComponent();
            int nLength = DataDetail.Length;
            txtTitle = new TextBlock[nLength];
            txtContent = new TextBlock[nLength];
            grdDetail.ColumnDefinitions.Add(new ColumnDefinition());
            grdDetail.ColumnDefinitions.Add(new ColumnDefinition());
            // The second column keeps its default star width, so it fills whatever space remains
            // after the fixed 150.
            grdDetail.ColumnDefinitions[0].Width = new GridLength(150.0);
            for(int i = 0; i < nLength; i++)
            {
                grdDetail.RowDefinitions.Add(new RowDefinition());
                // Row i is indexed right after being added, which matches only if grdDetail starts
                // with no row definitions.
                grdDetail.RowDefinitions[i].Height = new GridLength(20.0);
                txtTitle[i] = new TextBlock();
                txtTitle[i].Text = DataDetail[i].Title;
                txtTitle[i].FontWeight = FontWeights.Bold;
                if (DataDetail[i].Hilight)
                {
                    txtTitle[i].Foreground = (Brush)Brushes.Red;
                }

                Grid.SetRow(txtTitle[i], i);
                Grid.SetColumn(txtTitle[i], 0);
                txtContent[i] = new TextBlock();
                txtContent[i].Text = DataDetail[i].Content;
                Grid.SetRow(txtContent[i], i);
                Grid.SetColumn(txtContent[i], 1);
                grdDetail.Children.Add(txtTitle[i]);
                grdDetail.Children.Add(txtContent[i]);
            }
        }

        private void FormHeader_evnExit()
        {
            Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove requires the left button to be down, hence the check first.
                DragMove();
            }
        }

        public struct DetailData
        {
            public string Title;

            public string Content;

            public bool Hilight;

            public DetailData(string title, string content)
            {
                Title = title;
                Content = content;
                Hilight = false;
            }

            public DetailData(string title, string content, bool hilight)
            {
                Title = title;
                Content = content;
                Hilight = hilight;
            }
        }
    }

}
