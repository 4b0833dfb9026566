/*
 * Draws one block of a WPF signal-flow diagram and keeps its labels, icons, position and mute
 * state in step with the dependency properties and calls that drive it. Setting ModuleType runs
 * ModuleTypeChange, which reads PortType and DirectPort to choose the block colour from resources,
 * the icons and the tag and content texts. It then raises PropertyChanged so XAML bindings against
 * the control itself pick up the new strings. MoveDevice places the block through its Margin and
 * recomputes the corner and joint points that connecting lines use. SetModdata wraps a module
 * header in Mute_DATA, which UpdateMute later reads. The edit and mute buttons report back through
 * evnEdit with a module type and ChannelIndex.
 */
using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyvoRio.lib.ViewModels;
namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// 模塊類型
    /// </summary>
    public partial class BlockModule : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 通道索引編號(讓不同模塊統一使用)
        /// </summary>
        public int ChannelIndex = 0;
        /// <summary>
        /// Cached ActualHeight and ActualWidth, refreshed in MoveDevice and SetModdata so the joint
        /// geometry uses the rendered size.
        /// </summary>
        public double ACTheight = 0;
        public double ACTwidth = 0;
        #region  - Data Binding-
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the name explicitly because they notify for plain properties such as
        /// ModuleTag from other methods, where CallerMemberName would give the caller's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region  - Event Trans-
        public event EventTransfer evnEdit;
        /// <summary>
        /// Listeners get a module type plus ChannelIndex; the mute button reuses this signature
        /// with MODULE_TYPE.ROUTE.
        /// </summary>
        public delegate void EventTransfer(MODULE_TYPE mod, int chindex);
        public event EventTransfer evnMuteChange;

        #endregion
        /// <summary>
        /// Only a change of this property (or the constructor) redraws the block, so PortType and
        /// DirectPort should hold their final values before ModuleType is set.
        /// </summary>
        public MODULE_TYPE ModuleType
        {
            get { return (MODULE_TYPE)GetValue(ModuleTypeProperty); }
            set { SetValue(ModuleTypeProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ModuleType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ModuleTypeProperty =
            DependencyProperty.Register("ModuleType", typeof(MODULE_TYPE), typeof(BlockModule),
                                        new FrameworkPropertyMetadata(MODULE_TYPE.MIX, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior, onModuleTypeChange));

        /// <summary>
        /// WPF raises this callback only when the value actually changes, so writing the same value
        /// back does not re-enter it; the redraw then runs with the new type.
        /// </summary>
        private static void onModuleTypeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlockModule mod)
            {
                mod.ModuleType = (MODULE_TYPE)e.NewValue;
                mod.ModuleTypeChange();
            }
        }

        public PortType PortType
        {
            get { return (PortType)GetValue(PortTypeProperty); }
            set { SetValue(PortTypeProperty, value); }
        }
        // Using a DependencyProperty as the backing store for PortType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PortTypeProperty =
            DependencyProperty.Register("PortType", typeof(PortType), typeof(BlockModule),
                                        new FrameworkPropertyMetadata(PortType.ADC, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior, onPortTypeChange));
        /// <summary>
        /// No redraw happens here; the new PortType only takes effect at the next ModuleTypeChange.
        /// </summary>
        private static void onPortTypeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlockModule mod)
            {
                mod.PortType=(PortType)e.NewValue;
            }
        }


        public int ChannelNum
        {
            get { return (int)GetValue(ChannelNumProperty); }
            set { SetValue(ChannelNumProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ChannelNum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChannelNumProperty =
            DependencyProperty.Register("ChannelNum", typeof(int), typeof(BlockModule),
                                        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior, onChannelNumChange));

        /// <summary>
        /// Builds the one-based label from the zero-based number, e.g. ChannelNum 0 gives "CH 1"
        /// and 3 gives "CH 4"; ChannelIndex, not this value, is what the events report.
        /// </summary>
        private static void onChannelNumChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlockModule mod)
            {
                mod.ChannelNum = (int)e.NewValue;
                mod.ModuleCHnum = "CH " + (mod.ChannelNum + 1).ToString();
                mod.OnPropertyChanged("ModuleCHnum");
            }
        }

        public string ChannelName
        {
            get { return (string)GetValue(ChannelNameProperty); }
            set { SetValue(ChannelNameProperty, value); }
        }
        /// <summary>
        /// Plain property with no notification of its own; writers must raise
        /// PropertyChanged("ModuleCHnum") themselves, as the ChannelNum callback does.
        /// </summary>
        public string ModuleCHnum { get; set; } = "CH 1";
        // Using a DependencyProperty as the backing store for ChannelName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChannelNameProperty =
            DependencyProperty.Register("ChannelName", typeof(string), typeof(BlockModule),
                                        new FrameworkPropertyMetadata("CH 1", FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior, onChannelNameChange));

        /// <summary>
        /// The name becomes ModuleContent, but a later ModuleTypeChange may overwrite it, e.g. with
        /// "" for DSP input and output modules or "ANALOG" for an ADC source.
        /// </summary>
        private static void onChannelNameChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlockModule mod)
            {
                mod.ModuleContent = (string)e.NewValue;
                mod.OnPropertyChanged("ModuleContent");
            }
        }
        /// <summary>
        /// 有區域出入口，要不ＲＯＵＴ模塊
        /// </summary>
        public bool DirectPort
        {
            get { return (bool)GetValue(DirectPortProperty); }
            set { SetValue(DirectPortProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DirectPort.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DirectPortProperty =
            DependencyProperty.Register("DirectPort", typeof(bool), typeof(BlockModule),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior, onDirectPortChange));

        /// <summary>
        /// DirectPort is read by ModuleTypeChange for INPUT_PORT and OUTPUT_PORT, where true
        /// replaces the arrow icons with the port-specific ones from SetIconOutput.
        /// </summary>
        private static void onDirectPortChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlockModule mod)
            {
                mod.DirectPort = (bool)e.NewValue;
            }
        }


        /// <summary>
        /// These strings are bound from XAML but do not notify when set; every method that changes
        /// one raises PropertyChanged for it by name.
        /// </summary>
        public string ModuleTag { get; set; }
        public string ModuleMute { get; set; } = "un_mute";
        public string ModuleContent { get; set; }
        public string ModuleLink { get; set; }

        private void ThemeChange(ResourceDictionary theme)
        {

        }


        /// <summary>
        /// 在上級畫面的座標
        /// </summary>
        public Point pos = new Point(0, 0);
        /// <summary>
        /// Bottom-right corner in parent coordinates, derived as pos plus the actual size.
        /// </summary>
        public Point endPos = new Point(0, 0);
        /// <summary>
        /// 線段的連結座標
        /// </summary>
        public Point JointLeft = new Point(0, 0);
        /// <summary>
        /// Right joint mirrors the left one at the same height, pulled Gap pixels inside the right
        /// edge.
        /// </summary>
        public Point JointRight = new Point(0, 0);
        /// <summary>
        /// Inset in pixels of both joints from the block's left and right edges.
        /// </summary>
        private double Gap = 3;
        tag_module_header modData = new tag_module_header(0);
        /// <summary>
        /// Mute state source polled by UpdateMute; replaced whenever SetModdata is called.
        /// </summary>
        private Mute_DATA MuteDATA = new Mute_DATA();
        /// <summary>
        /// 模塊對象
        /// </summary>
        public BlockModule()
        {
            InitializeComponent();

            // Set the DataContext to itself so bindings on this.ModuleType (and others) resolve.
            this.DataContext = this;

            // Before the first layout pass ActualHeight and ActualWidth are normally 0, so these
            // cached sizes only become meaningful once MoveDevice or SetModdata runs.
            ACTheight = this.ActualHeight;
            ACTwidth = this.ActualWidth;
            endPos.X = ACTheight;
            endPos.Y = ACTwidth;
            // Draws the block once for the default MIX type, which falls to the default branch and
            // tags it "MODULE".
            ModuleTypeChange();
        }

        /// <summary>
        /// 讓模塊移動⇒動態連結線跟著動作
        /// </summary>
        /// <param name="P"></param>
        public void MoveDevice(Point P)
        {
            // Convenience overload that unpacks the point into the X/Y version.
            this.MoveDevice(P.X, P.Y);
        }

        /// <summary>
        /// Example: X=100, Y=50 with a 120×40 block gives endPos (220,90), centerY 20, JointLeft
        /// (103,70) and JointRight (217,70).
        /// </summary>
        public void MoveDevice(double X, double Y)
        {
            ACTheight = this.ActualHeight;
            ACTwidth = this.ActualWidth;
            pos.X = X;
            pos.Y = Y;
            endPos.X = X + ACTwidth;
            endPos.Y = Y + ACTheight;
            double centerY = ACTheight / 2;
            JointLeft.X = X + Gap;
            JointLeft.Y = Y + centerY;
            JointRight.X = endPos.X - Gap;
            JointRight.Y = JointLeft.Y;
            // Dispatcher.Invoke runs the Margin change on the control's UI thread and waits for
            // it, so the block is placed before the method returns.
            this.Dispatcher.Invoke(() =>
            {
                this.Margin = new Thickness(X, Y, 0, 0);
            });
        }




        /// <summary>
        /// 根據模塊類型更新顯示
        /// </summary>
        private void ModuleTypeChange()
        {
            // Each case sets the colour from a named resource; FindResource throws if the key is
            // missing from the resource tree.
            switch (this.ModuleType)
            {
                //----------- IN/OUT 模塊
                case MODULE_TYPE.INPUT_NODE:
                    ModuleTag = "INPUT SOURCE";
                    clrBlock.Color = (Color)this.FindResource("BlockPORTinput");
                    // Port types without a branch here keep whatever images and ModuleContent they
                    // already had.
                    if (PortType == PortType.ADC)
                    {
                        imgDante.Visibility = Visibility.Hidden;
                        ModuleContent = "ANALOG";
                    }
                    else if (PortType == PortType.AES_INPUT)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        imgDante.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                        imgDante.Visibility = Visibility.Visible;
                        ModuleContent = "";
                    }
                    else if (PortType == PortType.DANTE_INPUT)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        imgDante.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                        imgDante.Visibility = Visibility.Visible;
                        ModuleContent = "";
                    }
                    else if (PortType == PortType.BT_INPUT)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/bluetooth.png", UriKind.Relative));
                        imgDante.Visibility = Visibility.Hidden;
                        ModuleContent = "Bluetooth";
                    }else if (PortType == PortType.DAC_STANDEN)
                    {
                        imgDante.Visibility = Visibility.Hidden;
                        ModuleContent = "AES/EBU";
                    }

                    // Every input source shows the double arrow on its outgoing side at a height
                    // of 25.
                    imgDest.Source = (ImageSource)this.FindResource("icnDoubleArrow");
                    imgDest.Height = 25;
                    break;
                //-----------DSP 模塊
                case MODULE_TYPE.INPUT_PORT:
                    clrBlock.Color = (Color)this.FindResource("BlockDSPinput");
                    // With a direct port the outgoing side shows the physical connector chosen by
                    // SetIconOutput; otherwise the incoming side shows a right arrow.
                    if (DirectPort)
                    {
                        SetIconOutput();
                    }
                    else
                    {
                        imgInputPort.Source = (ImageSource)this.FindResource("icnArrowRight");
                        imgInputPort.Height = 25;
                    }
                    imgDest.Source = (ImageSource)this.FindResource("icnDoubleArrow");
                    imgDest.Height = 25;
                    ModuleTag = "INPUT MODULE";
                    ModuleContent = "";
                    break;
                case MODULE_TYPE.OUTPUT_PORT:
                    clrBlock.Color = (Color)this.FindResource("BlockDSPoutput");
                    // Output modules take their input from the matrix, hence the matrix icon on
                    // the incoming side.
                    imgInputPort.Source = (ImageSource)this.FindResource("icnMatrix");
                    imgInputPort.Height = 25;
                    if (DirectPort)
                    {
                        SetIconOutput();
                    }
                    else
                    {
                        imgDest.Source = (ImageSource)this.FindResource("icnDoubleArrow");
                        imgDest.Height = 25;
                    }
                    ModuleTag = "OUTPUT MODULE";
                    ModuleContent = "";
                    break;
                case MODULE_TYPE.OUTPUT_NODE:
                    clrBlock.Color = (Color)this.FindResource("BlockPORToutput");
                    imgInputPort.Source = (ImageSource)this.FindResource("icnMatrix");
                    imgInputPort.Height = 25;
                    // Output ports always show the physical connector; ModuleContent is set only
                    // for port types SetIconOutput handles.
                    SetIconOutput();
                    ModuleTag = "OUTPUT PORT";
                    break;
                // EQ and crossover blocks change only their tag and keep the current colour, icons
                // and content.
                case MODULE_TYPE.EQaudio:
                    ModuleTag = "EQ";
                    break;
                case MODULE_TYPE.CrossOver:
                    ModuleTag = "XOVER";
                    break;
                default:
                    ModuleTag = "MODULE";
                    break;
            }
            // Both names are raised after every case, since any branch may have changed either
            // string.
            OnPropertyChanged("ModuleTag");
            OnPropertyChanged("ModuleContent");
        }

        /// <summary>
        /// 將模號連結過來，一啟動就自動更新。
        /// </summary>
        /// <param name="hdr"></param>
        public void SetModdata(tag_module_header hdr)
        {
            // The header is stored and wrapped in a new Mute_DATA, so UpdateMute reads mute state
            // from this header afterwards.
            modData = hdr;
            MuteDATA=new Mute_DATA(modData);
            ACTheight = this.ActualHeight;
            ACTwidth = this.ActualWidth;

        }
        /// <summary>
        ///  處理對外的連接圖示＝根據PORT類型來設置
        /// </summary>
        private void SetIconOutput()
        {
            // Only AES_INPUT, DANTE_INPUT, DAC_STANDEN and ADC have branches; other port types
            // such as BT_INPUT leave the icons and content unchanged.
            if (PortType == PortType.AES_INPUT)
            {
                imgDest.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                imgDest.Height = 35;
                imgDante.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                imgDante.Visibility = Visibility.Visible;
                ModuleContent = "";
            }
            else if (PortType == PortType.DANTE_INPUT)
            {
                imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                imgDante.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                imgDante.Visibility = Visibility.Visible;
                ModuleContent = "";
            }
            else if (PortType == PortType.DAC_STANDEN)
            {
                // Connector icons here use height 35, taller than the 25 used for arrow and matrix
                // icons.
                imgDest.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrM.png", UriKind.Relative));
                imgDest.Height = 35;
                ModuleContent = "AES/EBU";
            }
            else if (PortType == PortType.ADC)
            {
                imgDest.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrM.png", UriKind.Relative));
                imgDest.Height = 35;
                imgDante.Visibility = Visibility.Hidden;
                ModuleContent = "ANALOG";
            }
        }

        /// <summary>
        /// 更新連結號碼
        /// </summary>
        public void UpdateLink(byte LinkNum)
        {
            // Zero means no link, e.g. 0 gives "NO LINK" and 5 gives "LINK 5".
            if (LinkNum == 0)
            {
                ModuleLink = "NO LINK";
            }
            else
            {
                ModuleLink = "LINK " + LinkNum.ToString();
            }
            OnPropertyChanged("ModuleLink");
        }

        public void UpdateVU(sbyte mLevel)
        {
            // Runs synchronously on the meter's dispatcher so level updates can come from a worker
            // thread.
            vuDisplay.Dispatcher.Invoke(() =>
            {
                vuDisplay.posvalue = vuDisplay.UpdateVisuals(mLevel);
            });
        }

        public void UpdateVU(sbyte mLevel, sbyte LimLevel)
        {
            vuDisplay.Dispatcher.Invoke(() =>
            {
                // The limiter level is applied before the main level within the same dispatcher
                // call.
                vuDisplay.LimitValue = vuDisplay.UpdateLimitVisuals(LimLevel);
                vuDisplay.posvalue = vuDisplay.UpdateVisuals(mLevel);
            });
        }
        /// <summary>
        /// Last mute state shown; it starts as UNMUTE to match the initial ModuleMute text
        /// "un_mute".
        /// </summary>
        kMUTE blockMute = kMUTE.UNMUTE;
        /// <summary>
        /// 來判斷靜音狀態
        /// </summary>
        public void UpdateMute()
        {
            // Compares against the cached state so repeated polling raises PropertyChanged only
            // when the mute state actually flips.
            kMUTE v = MuteDATA.Mute;
            if (blockMute != v)
            {
                blockMute = v;
                if (blockMute == kMUTE.MUTE)
                {
                    ModuleMute = "mute";
                }
                else
                {
                    ModuleMute = "un_mute";
                }
                OnPropertyChanged("ModuleMute");
            }
        }

        /// <summary>
        /// Reports the current ModuleType and ChannelIndex to the edit handler; nothing happens if
        /// no handler is attached.
        /// </summary>
        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            if (evnEdit != null)
            {
                evnEdit(this.ModuleType, ChannelIndex);
            }
        }

        /// <summary>
        /// 按下ＭＵＴＥ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            // The stored mute state is set to UNMUTE and ROUTE is reported for this channel; the
            // displayed ModuleMute text changes only when UpdateMute next runs.
            MuteDATA.Mute = kMUTE.UNMUTE;
            if (evnEdit != null)
            {
                evnEdit(MODULE_TYPE.ROUTE, ChannelIndex);
            }
        }


    }

}
