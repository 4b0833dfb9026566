/*
 * Shows one group member as a model picture plus its group number and DSP input and output counts.
 * ModelID is a dependency property, and its change callback runs UpdateData, which rebuilds the
 * image and labels. GroupID, DeviceID, IP and DeviceName are plain fields, so changing them
 * redraws nothing until UpdateData is called.
 */
using System;
using DSP.Controls.Images;
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.DeviceGroup
{
    /// <summary>
    /// GroupStatus.xaml 的互動邏輯
    /// </summary>
    public partial class GroupStatus : UserControl
    {
        public int DeviceID = 0;
        public int GroupID = 0;
        public string IP;
        public string DeviceName;

        /// <summary>
        /// The property starts at this value, so the callback and redraw only happen once ModelID
        /// is set to a different number.
        /// </summary>
        public const int DefaultModelID = 255; // for end of Model

        // Dependency property for binding ModelID
        private static readonly DependencyProperty ModelIDproperty = DependencyProperty.Register(
            "ModelID",
            typeof(int),
            typeof(GroupStatus),
            new FrameworkPropertyMetadata(
                DefaultModelID,
                FrameworkPropertyMetadataOptions.AffectsRender,
                onModelChange));

        // property of .NET
        public int ModelID
        {
            get => (int)GetValue(ModelIDproperty);
            set => SetValue(ModelIDproperty, value);
        }

        // 靜態回呼方法，用來轉型並呼叫 UpdateData()
        private static void onModelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Ignores any object that is not a GroupStatus; for one that is, it redraws from the
            // new model number.
            if (obj is GroupStatus stat)
            {
                stat.ModelID = (int)args.NewValue;
                stat.UpdateData();
            }
        }

        public void UpdateData()
        {
            // load model image
            Uri? model = ImageManager.ModelImage((int)ModelID);

            // When no image is found for the model, the image that was shown before stays in
            // place.
            if (model != null)
            {
                imgDevice.Source = new System.Windows.Media.Imaging.BitmapImage(model);
            }

            // For example, GroupID 3 with a model of 8 DSP inputs and 4 outputs gives "3#" and
            // "8in  4out".
            labID.Content = GroupID.ToString() + "#";
            labIO.Content = DSPdata.GETmodelData(ModelID).Input_DSP.ToString() + "in" + "  " + DSPdata.GETmodelData(ModelID).Output_DSP.ToString() + "out";
        }



        public GroupStatus()
        {
            InitializeComponent();
        }
    }
}
