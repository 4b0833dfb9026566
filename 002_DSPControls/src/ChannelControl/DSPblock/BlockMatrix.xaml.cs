/*
 * Shows one button per matrix input and marks each button from that input's SendTO flag.
 * InitialData must run first, since it builds the Matrix_DATA wrapper and the buttons. A click
 * flips the clicked input's entry through FlipMTX, then UpdateData sets each button's Tag to "M"
 * when the flag is set and to "U" when it is not.
 */
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using static System.Array;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockMatrix.xaml 的互動邏輯
    /// </summary>
    public partial class BlockMatrix : UserControl
    {
        private tag_module_header modData;
        private Matrix_DATA MatrixData;
        private Button[] cmdMatrix = new Button[0];
        private int inputNum;

        public BlockMatrix()
        {
            InitializeComponent();
        }

        public void InitialData(tag_module_header hdr)
        {
            modData = hdr;
            MatrixData = new Matrix_DATA(modData);

            // 有多少個input數量
            inputNum = MatrixData.inputNum;
            Resize(ref cmdMatrix, inputNum);

            stkMatrix.Children.Clear();

            // 依照input數量，產生矩陣 button
            for (int i = 0; i < inputNum; i++)
            {
                // Labels count from 1 while array positions count from 0, so the third button
                // shows "3" and maps to index 2.
                cmdMatrix[i] = new Button();
                cmdMatrix[i].Content = (i + 1).ToString();
                cmdMatrix[i].Uid = i.ToString();
                cmdMatrix[i].Click += CmdMatrix_Click;
                stkMatrix.Children.Add(cmdMatrix[i]);
            }
        }

        public void UpdateData()
        {
            // This guard lets UpdateData be called before InitialData without failing.
            if (MatrixData == null)
                return;

            bool[] data = MatrixData.SendTO;
            for (int i = 0; i < data.Length; i++)
            {
                // SendTO may hold more entries than there are buttons, and entries past inputNum
                // are skipped.
                if (i < inputNum)
                {
                    if (data[i] == true)
                        cmdMatrix[i].Tag = "M";
                    else
                        cmdMatrix[i].Tag = "U";
                }
            }
        }

        private void CmdMatrix_Click(object sender, RoutedEventArgs e)
        {
            Button btn = e.Source as Button;
            // The clicked button's position in cmdMatrix is the input index that FlipMTX toggles.
            int index = IndexOf(cmdMatrix, btn);
            MatrixData.FlipMTX(index);
            UpdateData();
        }
    }
}
