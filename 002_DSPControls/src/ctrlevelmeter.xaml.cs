/*
 * Draws a segmented level meter as a WPF user control: a grid of rectangles, one per block, whose
 * fill and outline colours show a level and an optional limit marker. drawVU rebuilds the grid,
 * the step sizes and the per-block colour caches when a layout property changes. Each posvalue
 * write runs RenderVU, which turns the level into a count of lit blocks through a held value that
 * falls by a fixed step per update. The codes kept in old_stroke and old_fill let the RenderBlock
 * overloads assign brushes only to blocks whose state changed. Writing kBYPASS to isEnable blanks
 * the meter and stops RenderVU from drawing until another state is written.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrLevelMeter.xaml
    /// </summary>
    public partial class ctrLevelMeter : UserControl
    {
        #region class task / control
        /// <summary>
        /// isEnable and RenderVU compare only against kBYPASS, so any other byte, not just
        /// kUNBYPASS, leaves the meter drawing.
        /// </summary>
        const byte kBYPASS = 0;
		const byte kUNBYPASS = 1;

        /// <summary>
        /// drawVU runs after InitializeComponent because it fills grdLevel; the meter starts with
        /// the default 12 blocks until a property callback rebuilds it.
        /// </summary>
        public ctrLevelMeter()
        {
            this.InitializeComponent();


            drawVU();
        }

        
        /// <summary>
        /// Index 0 is the block that lights first: a block is lit when its index is below the top
        /// value from CalcTopBlock. drawVU replaces this array, so its initial size never reaches
        /// the screen.
        /// </summary>
        Rectangle[] vublock = new Rectangle[DefaultBloackNum];


        private const int DefaultBloackNum = 12;

        /// <summary>
        /// Colour codes last written to each block: Stroke uses 0 background, 1 limit, 2 clip; Fill
        /// uses 0 unlit, 1 normal, 2 limit, 3 clip. drawVU recreates them as zeros, which matches
        /// the background stroke and unlit fill it gives every new rectangle, so the caches agree
        /// with the screen.
        /// </summary>
        private byte[] old_stroke;
        private byte[] old_fill ;

        private byte[] old_blockVisible;

        //色設定
        public static SolidColorBrush DefaultBrush = Brushes.Blue;
        public static SolidColorBrush DefaultLimitBrush = new SolidColorBrush(Color.FromRgb(255, 255, 0));
        public static SolidColorBrush DefaultLightBrush = new SolidColorBrush(Color.FromRgb(255, 155, 0));
        public static SolidColorBrush DefaultClipBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        public static SolidColorBrush DefaultBackBrush = Brushes.Black;

        //ブロックセグメント数
        public static int DefaultLimitSegNum = 3;
        public static int DefaultClipSegNum = 2;
        /// <summary>
        /// First block index of the clip zone and of the limit zone, set at the end of drawVU and
        /// read by both RenderBlock overloads to pick the fill of a lit block.
        /// </summary>
        private int ClipBlockPos;
        private int LimitBlockPos;

        //数値合わせパラメータ
        private double BlockValue;
        /// <summary>
        /// Held level: it jumps up to posvalue at once and falls back by SoftBlockValue per update,
        /// which gives the meter its fall-off.
        /// </summary>
        private int SoftValue;
        private int SoftBlockValue;
        private int tempLevel;
        /// <summary>
        /// Held limit level that CalcLimitTopBlock raises to LimitValue and then lets fall.
        /// </summary>
        private int tmpLimitValue;

        /// <summary>
        /// Starts enabled, so RenderVU draws from the first posvalue write.
        /// </summary>
        private byte EnableProperty = kUNBYPASS;
        /// <summary>
        /// Top positions from the last draw. Both start at 0, which matches a freshly built meter
        /// with every block unlit, so a first level of 0 draws nothing.
        /// </summary>
        private ushort OldTopLimit;
        private ushort OldTopValue;
        private bool FirstRender = true;
        #endregion


        #region ブロック数
        [System.ComponentModel.Category("VUsetting")]
        public int BlockNumber
        {
            get
            {
                return (int)GetValue(BlockNumberProperty);
            }
            set
            {
                SetValue(BlockNumberProperty, value);
               
            }
        }

        /// <summary>
        /// Runs when BlockNumber changes by any route, including bindings and styles that bypass
        /// the CLR setter. Writing back the new value raises no second change because it equals the
        /// current one; drawVU then rebuilds the blocks, caches and step sizes for the new count.
        /// </summary>
        private static void onBlockNumberChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrLevelMeter LevelMeter = obj as ctrLevelMeter;

            if (LevelMeter != null)
            {
                LevelMeter.BlockNumber = (int)args.NewValue;
                LevelMeter.drawVU();
            }

            
        }

        public static readonly DependencyProperty BlockNumberProperty =
                                               DependencyProperty.Register(
                                                             "BlockNumber",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DefaultBloackNum,
                                                                   FrameworkPropertyMetadataOptions.AffectsRender,onBlockNumberChange)
                                                             );
        #endregion


        #region VUのMAX値とLevelとの関係値
        [System.ComponentModel.Category("VUsetting")]
        public int Maximum
        {
            get
            {
                return (int)GetValue(MaxminumProperty);
            }
            set
            {

                SetValue(MaxminumProperty, value);
            }
        }

        /// <summary>
        /// Maximum only feeds BlockValue and SoftBlockValue, but drawVU rebuilds every block, so a
        /// change also returns all blocks to unlit.
        /// </summary>
        private static void MaximunChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrLevelMeter LevelMeter = obj as ctrLevelMeter;

            if (LevelMeter != null)
            {
                LevelMeter.Maximum = (int)args.NewValue;
                LevelMeter.drawVU();
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so these default fields must stay above the
        /// Register calls that read them; moved below, a registration would read 0, false or null.
        /// DefaultBloackNum is a const and has no such constraint.
        /// </summary>
        public static int DefaultMaximum = 96;

        public static readonly DependencyProperty MaxminumProperty =
                                               DependencyProperty.Register(
                                                             "Maximum",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DefaultMaximum,
                                                                   FrameworkPropertyMetadataOptions.AffectsRender, MaximunChange)
                                                             );
        #endregion

        #region VUのMIN値とLevelとの関係値
        [System.ComponentModel.Category("VUsetting")]
        public int Minimum
        {
            get
            {
                return (int)GetValue(MinminumProperty);
            }
            set
            {

                SetValue(MinminumProperty, value);
            }
        }

        public static readonly DependencyProperty MinminumProperty =
                                               DependencyProperty.Register(
                                                             "Minimum",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(0));
        #endregion

        #region VU背景色
        /// <summary>
        /// Read when drawVU builds a block and when a block's stroke code returns to 0; with no
        /// change callback, a new brush reaches blocks already drawn only on their next stroke
        /// change or on a rebuild.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public SolidColorBrush BackBroundBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(BackBroundBrushProperty);
            }
            set
            {
                this.SetValue(BackBroundBrushProperty, value);
            }
        }

        public static readonly DependencyProperty BackBroundBrushProperty =
                                               DependencyProperty.Register(
                                                             "BackBroundBrush",
                                                             typeof(SolidColorBrush),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultBackBrush));
        #endregion

        #region　ARB32以上色
        /// <summary>
        /// Fill of lit blocks at or above ClipBlockPos, and outline of every block once the top
        /// reaches BlockNumber. Like the other brushes, it is applied only when a block's code
        /// changes or the meter is rebuilt.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public SolidColorBrush ClipBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(ClipBrushProperty);
            }
            set
            {
                SetValue(ClipBrushProperty, value);
            }
        }

        public static readonly DependencyProperty ClipBrushProperty =
                                               DependencyProperty.Register(
                                                             "ClipBrush",
                                                             typeof(SolidColorBrush),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultClipBrush));
        #endregion

        #region 設定値90以上色

        /// <summary>
        /// Fill of lit blocks in the limit zone and, while isLimit is true, outline of blocks at or
        /// above the limit marker.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public SolidColorBrush LimitBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(LimitBrushProperty);
            }
            set
            {
                SetValue(LimitBrushProperty, value);
            }
        }

        public static readonly DependencyProperty LimitBrushProperty =
                                               DependencyProperty.Register(
                                                             "LimitBrush",
                                                             typeof(SolidColorBrush),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultLimitBrush));
        #endregion

        #region 正常表示色

        /// <summary>
        /// Fill of lit blocks below LimitBlockPos.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public SolidColorBrush LightNormalBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(LightNormalBrushProperty);
            }
            set
            {
                SetValue(LightNormalBrushProperty, value);
            }
        }

        public static readonly DependencyProperty LightNormalBrushProperty =
                                               DependencyProperty.Register(
                                                             "LightNormalBrush",
                                                             typeof(SolidColorBrush),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultLightBrush));
        #endregion

        #region 消灯色
        /// <summary>
        /// Fill of unlit blocks and of every block drawVU creates.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public SolidColorBrush UnlightBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(UnlightBrushProperty);
            }
            set
            {
                SetValue(UnlightBrushProperty, value);
            }
        }

        public static readonly DependencyProperty UnlightBrushProperty =
                                               DependencyProperty.Register(
                                                             "UnlightBrush",
                                                             typeof(SolidColorBrush),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultBrush));
        #endregion

        #region 設定値のセグメント数
        /// <summary>
        /// If LimitSegNum plus ClipSegNum exceeds BlockNumber, LimitBlockPos goes negative and
        /// every lit block below the clip zone takes the limit colour.
        /// </summary>
        public int LimitSegNum
        {
            get
            {
                return (int)GetValue(LimitSegNumProperty);
            }
            set
            {
                SetValue(LimitSegNumProperty, value);
            }
        }

        public static readonly DependencyProperty LimitSegNumProperty =
                                               DependencyProperty.Register(
                                                             "LimitSegNum",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultLimitSegNum, LayoutChange));
        #endregion

        #region　Clip以上のセグメント数
        /// <summary>
        /// A value of 0 makes ClipBlockPos equal BlockNumber, so no block fills in the clip colour,
        /// though the clip outline at full scale still appears.
        /// </summary>
        public int ClipSegNum
        {
            get
            {
                return (int)GetValue(ClipSegNumProperty);
            }
            set
            {
                SetValue(ClipSegNumProperty, value);
            }
        }

        public static readonly DependencyProperty ClipSegNumProperty =
                                               DependencyProperty.Register(
                                                             "ClipSegNum",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new PropertyMetadata(DefaultClipSegNum, LayoutChange));
        #endregion

        #region VUのレベル
        /// <summary>
        /// Every write through this setter runs RenderVU even when the value is unchanged, so
        /// posting the same level repeatedly still lets the held level fall.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public int posvalue
        {
            get
            {
                return (int)GetValue(posvalueProperty);
            }
            set
            {
                SetValue(posvalueProperty, value);
                RenderVU();
            }
        }

        /// <summary>
        /// Bindings and animations set the property without the CLR setter; sending the new value
        /// back through posvalue makes those updates reach RenderVU too. A bound value equal to the
        /// current one raises no callback, so by that route the held level only moves when the
        /// value changes.
        /// </summary>
        private static void onPosValueChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrLevelMeter LevelMeter = obj as ctrLevelMeter;

            if (LevelMeter != null)
            {
                LevelMeter.posvalue = (int)args.NewValue;
            }
        }
        private static int DefaultPosValue = 0;

        public static readonly DependencyProperty posvalueProperty =
                                               DependencyProperty.Register(
                                                             "posvalue",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DefaultPosValue,
                                                                   FrameworkPropertyMetadataOptions.AffectsRender, onPosValueChange)
                                                             );
        #endregion

        #region LimitButtonのレベル
        /// <summary>
        /// No change callback: a new value shows only on the next posvalue update and only while
        /// isLimit is true. A larger value marks more blocks down from the top; see
        /// CalcLimitTopBlock.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public int LimitValue
        {
            get
            {
                return (int)GetValue(limitValueProperty);
            }
            set
            {
                SetValue(limitValueProperty, value);
               
            }
        }

        private static int DefaultLimitValue = 0;

        public static readonly DependencyProperty limitValueProperty =
                                               DependencyProperty.Register(
                                                             "LimitValue",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DefaultLimitValue, FrameworkPropertyMetadataOptions.None)
                                                             );
        #endregion

        #region リミット表示ON/OFF
        /// <summary>
        /// Read only in RenderVU, where it picks the RenderBlock overload, so switching it takes
        /// effect on the next posvalue update.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public bool isLimit
        {
            get
            {
                return (bool)GetValue(isLimitProperty);
            }
            set
            {
                SetValue(isLimitProperty, value);
            }
        }

        static bool DeafultIsLimit = false;

        public static readonly DependencyProperty isLimitProperty =
                                               DependencyProperty.Register(
                                                             "isLimit",
                                                             typeof(bool),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DeafultIsLimit, FrameworkPropertyMetadataOptions.None)
                                                             );
        #endregion

        #region リバースチェック
        /// <summary>
        /// Changes which end block index 0 sits at, so the meter fills from the opposite end.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public bool ReverseVU
        {
            get
            {
                return (bool)GetValue(ReverseVUProperty);
            }
            set
            {
                SetValue(ReverseVUProperty, value);
            }
        }

        /// <summary>
        /// ReverseVU, ClipSegNum and LimitSegNum are read only when the blocks are built, so a
        /// change of any of them rebuilds the meter.
        /// </summary>
        private static void LayoutChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrLevelMeter LevelMeter = obj as ctrLevelMeter;

            if (LevelMeter != null)
            {
                LevelMeter.drawVU();
            }
        }

        static bool DefaultReverseVU = false;

        public static readonly DependencyProperty ReverseVUProperty =
                                               DependencyProperty.Register(
                                                             "ReverseVU",
                                                             typeof(bool),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DefaultReverseVU, FrameworkPropertyMetadataOptions.None, LayoutChange)
                                                             );
        #endregion

        #region 縦向きチェック
        /// <summary>
        /// false lays the blocks out as rows of one vertical column, true as columns of one
        /// horizontal row.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public bool vuOrientation
        {
            get
            {
                return (bool)GetValue(vuOrientationProperty);
            }
            set
            {
                SetValue(vuOrientationProperty, value);
            }
        }

        private static void vuOrientationChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrLevelMeter LevelMeter = obj as ctrLevelMeter;

            if (LevelMeter != null)
            {
                LevelMeter.vuOrientation = (bool)args.NewValue;
                LevelMeter.drawVU();
            }
        }

        static bool DefaultvuOrientation = false;

        public static readonly DependencyProperty vuOrientationProperty =
                                               DependencyProperty.Register(
                                                             "vuOrientation",
                                                             typeof(bool),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(DefaultvuOrientation, FrameworkPropertyMetadataOptions.AffectsRender, vuOrientationChange)
                                                             );
        #endregion

        #region 枠線値を設定する
        /// <summary>
        /// Stroke thickness given to each block when drawVU builds it; a change rebuilds the meter,
        /// which also returns all blocks to unlit.
        /// </summary>
        [System.ComponentModel.Category("VUsetting")]
        public int vuBlockBorder
        {
            get
            {
                return (int)GetValue(vuBlockBorderProperty);
            }
            set
            {
                SetValue(vuBlockBorderProperty, value);
            }
        }

        private static void vuBlockBorderChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrLevelMeter LevelMeter = obj as ctrLevelMeter;

            if (LevelMeter != null)
            {
                LevelMeter.vuBlockBorder = (int)args.NewValue;
                LevelMeter.drawVU();
            }
        }

        public static readonly DependencyProperty vuBlockBorderProperty =
                                               DependencyProperty.Register(
                                                             "vuBlockBorder",
                                                             typeof(int),
                                                             typeof(ctrLevelMeter),
                                                             new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsRender, vuBlockBorderChange)
                                                             );
        #endregion

        /// <summary>
        /// Rebuilds the whole meter from the current properties: step sizes, one new Rectangle per
        /// block, zeroed colour caches and fresh grid rows or columns. Every block comes back unlit
        /// with a background outline, whatever level was showing.
        /// </summary>
        void drawVU()
        {
            // The float casts force real division: 96 / 12 gives 8, and 100 / 12 gives about 8.33
            // rather than the integer 8.
            BlockValue = (float)Maximum / (float)BlockNumber;
            // SoftBlockValue is the decay step per update, one unit more than a block's worth.
            // Below 2 units per block the step is BlockValue minus 2, which can be zero or
            // negative. A step that is not positive makes CalcTopBlock snap a falling level to
            // the input at once.
            if (BlockValue >= 2)
            {
                SoftBlockValue = (int)BlockValue + 1;
            }
            else
            {
                SoftBlockValue = (int)BlockValue-2;
            }
            
            // vublock and the three caches are sized together here, so every per-block loop can
            // run to BlockNumber.
            vublock = new Rectangle[BlockNumber];

            old_stroke = new byte[BlockNumber];
            old_fill = new byte[BlockNumber];
            old_blockVisible = new byte[BlockNumber];

            // Clearing children and definitions first keeps the old layout from adding to the new
            // one.
            grdLevel.Children.Clear();
            grdLevel.RowDefinitions.Clear();
            grdLevel.ColumnDefinitions.Clear();
            int j = 0;

            // i is the grid position counted from the bottom or the left, j the block index.
            // Without ReverseVU they match; with it, block 0 lands at the far end, so with 12
            // blocks position 0 holds block 11.
            for (int i = 0; i < BlockNumber; i++)
            {
                if (ReverseVU)
                {
                    j = BlockNumber - 1 - i;
                }
                else
                {
                    j = i;
                }

                vublock[j] = new Rectangle();

                vublock[j].Fill = UnlightBrush;
                vublock[j].Stroke = BackBroundBrush;
                vublock[j].StrokeThickness = vuBlockBorder;

                if (vuOrientation)
                {
                    ColumnDefinition maincolumn = new ColumnDefinition();
                    grdLevel.ColumnDefinitions.Add(maincolumn);
                    Grid.SetColumn(vublock[j], i);
                }
                else
                {
                    RowDefinition mainRow = new RowDefinition();
                    grdLevel.RowDefinitions.Add(mainRow);
                    // Row 0 is the top of the grid, so position i goes to row BlockNumber-1-i to
                    // put position 0 at the bottom; columns need no flip because column 0 is
                    // already the leftmost.
                    Grid.SetRow(vublock[j], BlockNumber - 1 - i);

                }


                grdLevel.Children.Add(vublock[j]);

                
            }

            // The top ClipSegNum blocks use the clip colour and the LimitSegNum blocks below them
            // use the limit colour. With 12 blocks, clip 2 and limit 3: blocks 10–11 are clip and
            // blocks 7–9 are limit. A change to ClipSegNum or LimitSegNum rebuilds through
            // LayoutChange, so these positions follow it.
            ClipBlockPos = BlockNumber - ClipSegNum;
            LimitBlockPos = ClipBlockPos - LimitSegNum;

            base.InvalidateVisual();
        }
        /// <summary>
        /// Zeroes the held level before posvalue, so the render that posvalue's setter triggers
        /// drops straight to 0 lit blocks instead of falling step by step. Draws nothing while
        /// bypassed, since RenderVU then returns at once.
        /// </summary>
        public void DisableVU()
        {
            SoftValue = 0;
            posvalue = 0;
            tmpLimitValue = 0;
            LimitValue = 0;
        }

        /// <summary>
        /// Write-only, and a write equal to the current state does nothing. On a move to kBYPASS,
        /// SoftValue and posvalue are cleared while EnableProperty still holds the old state, so
        /// the render from posvalue's setter blanks the meter before drawing stops; storing the
        /// state first would leave the last level frozen on screen.
        /// </summary>
        public byte isEnable
        {
            set
            {
                if (this.EnableProperty != value)
                {
                    if (value == kBYPASS)
                    {
                        this.SoftValue = 0;
                        this.posvalue = 0;
                    }
                    this.EnableProperty = value;
                }
            }
        }

        /// <summary>
        /// Turns the current level into top positions and redraws only when one of them changed
        /// since the last draw.
        /// </summary>
        private void RenderVU()
        {
            // Bypassed meters compute nothing, so the held values do not decay either.
            if (EnableProperty == kBYPASS)
                return;
            // CalcTopBlock and CalcLimitTopBlock run before the comparison, so the held values
            // keep decaying on every call even when nothing is redrawn. CalcTopBlock never returns
            // below 0 because SoftValue is clamped.
            ushort nextValue = (ushort)CalcTopBlock();
            if (isLimit)
            {
                ushort nextLimit = (ushort)CalcLimitTopBlock();
                if (OldTopValue == nextValue && OldTopLimit == nextLimit)
                    return;
                OldTopValue = nextValue;
                OldTopLimit = nextLimit;
                RenderBlock(nextValue, nextLimit);
            }
            else
            {
                if (nextValue == OldTopValue)
                    return;
                OldTopValue = nextValue;
                RenderBlock(nextValue);
            }
        }

        /// <summary>
        /// Attack is instant and release is linear: while the input is below the held value,
        /// SoftValue drops by SoftBlockValue per call, and once it is within one step of the input
        /// it snaps to it. With Maximum 96 and 12 blocks (BlockValue 8, step 9) and the input
        /// falling from 96 to 0, SoftValue runs 96, 87, 78, … 24, 15, 6, 0 and the returned top 12,
        /// 10, 9, … 3, 1, 0.
        /// </summary>
        private int CalcTopBlock()
        {
            if (posvalue > SoftValue)
            {
                SoftValue = posvalue;
            }
            else
            {
                // posvalue + diff equals SoftValue - SoftBlockValue; a diff not above 0 means one
                // more step would reach or pass the input.
                int diff = (SoftValue - posvalue) - SoftBlockValue;
                if (diff > 0 && SoftBlockValue > 0)
                    SoftValue = posvalue + diff;
                else
                    SoftValue = posvalue;
                // Negative input ends here at 0, so the count of lit blocks is never negative.
                if (SoftValue < 0)
                    SoftValue = 0;
            }

            // Truncation: SoftValue 95 with BlockValue 8 gives 11, so the last block lights only
            // when the held level reaches Maximum.
            return (int)(SoftValue / BlockValue);
        }

        /// <summary>
        /// Holds the limit as CalcTopBlock holds the level, but counts from the top and returns the
        /// first block index of the marker. tmpLimitValue jumps up to LimitValue and otherwise
        /// falls by 2 per call while above one block's worth, by 1 at or below it. With 12 blocks
        /// and BlockValue 8, a held 24 gives 12 - 3 = 9, so blocks 9 to 11 get the limit outline; a
        /// held 0 gives 12, which marks none.
        /// </summary>
        private int CalcLimitTopBlock()
        {
            if (tmpLimitValue < LimitValue)
            {
                tmpLimitValue = LimitValue;
            }
            else if (tmpLimitValue > BlockValue)
            {
                tmpLimitValue -= 2;
            }
            else
            {
                tmpLimitValue--;
            }
            return BlockNumber - (int)(tmpLimitValue / BlockValue);
        }

        private int slowvu(int inputLevel)
        {
            if (inputLevel > tempLevel)
            {
                tempLevel = inputLevel;
            }
            else if (tempLevel > 80)
            {
                tempLevel -= 5;
            }
            else if (tempLevel > 60)
            {
                tempLevel -= 4;
            }
            else if (tempLevel > 40)
            {
                tempLevel -= 3;
            }
            else if (tempLevel > 20)
            {
                tempLevel -= 2;
            }
            else
            {
                tempLevel--;
            }
            return tempLevel;
        }
        private void SetBlockColor()
        {
            for (int i = 0; i < BlockNumber; i++)
            {
                byte bcolor = 0;
                if (i >= ClipBlockPos)
                {
                    bcolor = 3;
                }
                else if (i >= LimitBlockPos)
                {
                    bcolor = 2;
                }
                else
                {
                    bcolor = 1;
                }

                if (bcolor == 0)
                {
                    vublock[i].Fill = this.UnlightBrush;

                }
                else if (bcolor == 1)
                {
                    vublock[i].Fill = this.LightNormalBrush;

                }
                else if (bcolor == 2)
                {
                    vublock[i].Fill = this.LimitBrush;

                }
                else if (bcolor == 3)
                {
                    vublock[i].Fill = this.ClipBrush;
                }
                old_blockVisible[i] = 0;
                vublock[i].Visibility = Visibility.Hidden;
            }
        }
        private void RenderBlock(ushort vuTop, bool empty)
        {
            if (FirstRender)
            {
                FirstRender = false;
                SetBlockColor();
            }
            for (int i = 0; i < BlockNumber; i++)
            {
                if (i < vuTop)
                {
                    old_blockVisible[i] = 1;
                    if (vublock[i].Visibility != Visibility.Visible)
                    {
                        vublock[i].Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    old_blockVisible[i] = 0;
                    if (vublock[i].Visibility != Visibility.Hidden)
                    {
                        vublock[i].Visibility = Visibility.Hidden;

                    }
                }
            }
        }
        /// <summary>
        /// Used when isLimit is off. Outlines are all background, or all clip colour once vuTop
        /// reaches BlockNumber; stroke code 1 never arises here. Lit blocks fill by zone: with 12
        /// blocks, clip 2, limit 3 and vuTop 9, blocks 0 to 6 fill normal, 7 and 8 limit, and 9 to
        /// 11 stay unlit.
        /// </summary>
        private void RenderBlock(ushort vuTop)
        {
            for (int i = 0; i < BlockNumber; i++)
            {
                byte sColor = 0;
                // Full scale: a top of 12 with 12 blocks turns every outline to the clip colour.
                if (vuTop >= BlockNumber)
                {
                    sColor = 2;
                }
                if (old_stroke[i] != sColor)
                { 
                    old_stroke[i] = sColor;
                    {
                        if (sColor == 0)
                        {
                            vublock[i].Stroke = this.BackBroundBrush;
                        }
                        else if (sColor == 1)
                        {
                            vublock[i].Stroke = this.LimitBrush;

                        }
                        else if (sColor == 2)
                        {
                            vublock[i].Stroke = this.ClipBrush;

                        }
                    }
                }
                byte fColor = 0;

                //Lightable
                if (i < vuTop)
                {
                    if (i >= ClipBlockPos)
                    {
                        fColor = 3;
                    }
                    else if (i >= LimitBlockPos)
                    {
                        fColor = 2;
                    }
                    else
                    {
                        fColor = 1;
                    }
                }
                // Assigning Fill only when the code changed keeps each update from reassigning
                // brushes on blocks that look the same.
                if (old_fill[i] != fColor)
                {
                    old_fill[i] = fColor;
                    {
                        if (fColor == 0)
                        {
                            vublock[i].Fill = this.UnlightBrush;
                        }
                        else if (fColor == 1)
                        {
                            vublock[i].Fill = this.LightNormalBrush;
                            
                        }
                        else if (fColor == 2)
                        {
                            vublock[i].Fill = this.LimitBrush;
                            
                        }
                        else if (fColor == 3)
                        {
                            vublock[i].Fill = this.ClipBrush;
                           
                        }
                    }


                }
            }
        }
        /// <summary>
        /// Same as the overload above, except that below full scale the blocks at or above limitTop
        /// get the limit outline; the full-scale clip outline takes precedence over it. Fill does
        /// not depend on limitTop, so the marker shows on lit and unlit blocks alike.
        /// </summary>
        private void RenderBlock(ushort vuTop, ushort limitTop)
        {
            
            for (int i = 0; i < BlockNumber; i++)
            {
                byte sColor = 0;
                if (vuTop >= BlockNumber)
                {
                    sColor = 2;
                }
                else if (i >= limitTop)
                {
                    sColor = 1;
                }
                if (old_stroke[i] != sColor)
                {
                    old_stroke[i] = sColor;
                    {
                        if (sColor == 0)
                        {
                            vublock[i].Stroke = this.BackBroundBrush;
                        }
                        else if (sColor == 1)
                        {
                            vublock[i].Stroke = this.LimitBrush;

                        }
                        else if (sColor == 2)
                        {
                            vublock[i].Stroke = this.ClipBrush;

                        }
                    }
                }

                byte fColor = 0;

                //Lightable
                if (i < vuTop)
                {
                    if (i >= ClipBlockPos)
                    {
                        fColor = 3;
                    }
                    else if (i >= LimitBlockPos)
                    {
                        fColor = 2;
                    }
                    else
                    {
                        fColor = 1;
                    }
                }
                if (old_fill[i] != fColor)
                {
                    old_fill[i] = fColor;

                    {
                        if (fColor == 0)
                        {
                            vublock[i].Fill = this.UnlightBrush;
                        }
                        else if (fColor == 1)
                        {
                            vublock[i].Fill = this.LightNormalBrush;

                        }
                        else if (fColor == 2)
                        {
                            vublock[i].Fill = this.LimitBrush;

                        }
                        else if (fColor == 3)
                        {
                            vublock[i].Fill = this.ClipBrush;

                        }
                    }
                }
            }
        }
    }
}
