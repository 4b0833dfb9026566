/*
 * Draws a segmented level meter with one DrawingVisual per block, held in a VisualCollection that
 * the control exposes as its visual children. RebuildLayers works out every block's rectangle from
 * the control's actual size and recreates the visuals. CheckValue turns posvalue and LimitValue
 * into a count of lit blocks and a start index for limit borders. SyncVisuals then redraws,
 * through UpdateBlockDrawing, only the blocks whose lit or border state changed, using the tmp
 * fields and the BlockVal/BorderVal arrays as shared state. UpdateVisuals and UpdateLimitVisuals
 * smooth raw levels separately and only return the result.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DSP.Controls.Meter;

public class FastVUMeter : FrameworkElement
{
    private VisualCollection visuals;
    private DrawingVisual[] BlockLayer;
    private readonly Brush _defaultBorder = Brushes.Black;
    private readonly Brush _limitBorder = Brushes.Yellow;
    /// <summary>
    /// Total inset across both sides of a block, set in RebuildLayers to twice the whole-number
    /// part of vuBlockBorder; a cell not larger than this in both directions gets no inner fill.
    /// </summary>
    private int BlockBor = 2;

    #region dependency property

    // double
    public static readonly DependencyProperty posvalueProperty = DependencyProperty.Register(nameof(posvalue),
        typeof(double),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.None));
    /// <summary>
    /// The setter clamps to [Minimum, Maximum] and then calls CheckValue to recompute the lit
    /// blocks; the registered metadata has no change callback, so the refresh runs from this
    /// setter. Math.Clamp throws if Minimum is greater than Maximum.
    /// </summary>
    public double posvalue
    {
        get => (double)GetValue(posvalueProperty);
        set
        {
            SetValue(posvalueProperty, Math.Clamp(value, Minimum, Maximum));
            CheckValue();
        }
    }

    public static readonly DependencyProperty LimitValueProperty = DependencyProperty.Register(nameof(LimitValue),
        typeof(double),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.None));
    /// <summary>
    /// Clamped like posvalue but without calling CheckValue, so a new limit is applied on the next
    /// posvalue assignment, or by DisableVU's SyncVisuals when it drops to zero.
    /// </summary>
    public double LimitValue { get => (double)GetValue(LimitValueProperty); set => SetValue(LimitValueProperty, Math.Clamp(value, Minimum, Maximum)); }

    public static readonly DependencyProperty MaxminumProperty = DependencyProperty.Register(nameof(Maximum),
        typeof(double),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(96.0, FrameworkPropertyMetadataOptions.None));
    public double Maximum { get => (double)GetValue(MaxminumProperty); set => SetValue(MaxminumProperty, value); }

    public static readonly DependencyProperty MinminumProperty = DependencyProperty.Register(nameof(Minimum),
        typeof(double),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.None));
    public double Minimum { get => (double)GetValue(MinminumProperty); set => SetValue(MinminumProperty, value); }

    public static readonly DependencyProperty vuBlockBorderProperty = DependencyProperty.Register(nameof(vuBlockBorder),
    typeof(double),
    typeof(FastVUMeter),
    new PropertyMetadata(
        1.0, (d, e) =>
        {
            var ctrl = (FastVUMeter)d;
            // Block insets are precomputed into BlockRect, so a new border width needs a full
            // rebuild.
            ctrl.RebuildLayers();
        }));
    public double vuBlockBorder { get => (double)GetValue(vuBlockBorderProperty); set => SetValue(vuBlockBorderProperty, value); }

    // bool

    public static readonly DependencyProperty vuOrientationProperty = DependencyProperty.Register(nameof(vuOrientation),
        typeof(bool),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            false,
        FrameworkPropertyMetadataOptions.AffectsRender));

    public bool vuOrientation { get => (bool)GetValue(vuOrientationProperty); set => SetValue(vuOrientationProperty, value); }

    private static bool DefaultReverseVU = false;
    public static readonly DependencyProperty ReverseVUProperty = DependencyProperty.Register(nameof(ReverseVU),
        typeof(bool),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            DefaultReverseVU,
            FrameworkPropertyMetadataOptions.AffectsRender));
    public bool ReverseVU { get => (bool)GetValue(ReverseVUProperty); set => SetValue(ReverseVUProperty, value); }

    // int
    public static readonly DependencyProperty BlockNumberProperty = DependencyProperty.Register(nameof(BlockNumber),
        typeof(int),
        typeof(FastVUMeter),
        new PropertyMetadata(15, (d, e) =>
        {
            var ctrl = (FastVUMeter)d;

            // Every per-block array is sized by BlockNumber, so a change has to reallocate all of
            // them and recreate the visuals.
            ctrl.RebuildLayers();
        }));
    public int BlockNumber { get => (int)GetValue(BlockNumberProperty); set => SetValue(BlockNumberProperty, value); }

    public static int DefaultClipSegNum = 2;
    public static readonly DependencyProperty ClipSegNumProperty = DependencyProperty.Register(nameof(ClipSegNum),
        typeof(int),
        typeof(FastVUMeter),
        new PropertyMetadata(
            DefaultClipSegNum));
    /// <summary>
    /// ClipSegNum and LimitSegNum are read only when a block is redrawn, so a change shows as
    /// blocks change state rather than at once.
    /// </summary>
    public int ClipSegNum { get => (int)GetValue(ClipSegNumProperty); set => SetValue(ClipSegNumProperty, value); }

    public static int DefaultLimitSegNum = 3;
    public static readonly DependencyProperty LimitSegNumProperty = DependencyProperty.Register(nameof(LimitSegNum),
        typeof(int),
        typeof(FastVUMeter),
        new PropertyMetadata(DefaultLimitSegNum));
    public int LimitSegNum { get => (int)GetValue(LimitSegNumProperty); set => SetValue(LimitSegNumProperty, value); }

    // SolidColorBrush
    public static SolidColorBrush DefaultLightBrush = new SolidColorBrush(Color.FromRgb(0, 255, 0));
    public static readonly DependencyProperty LightNormalBrushProperty = DependencyProperty.Register(nameof(LightNormalBrush),
        typeof(SolidColorBrush),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            DefaultLightBrush,
            FrameworkPropertyMetadataOptions.AffectsRender));
    public SolidColorBrush LightNormalBrush { get => (SolidColorBrush)GetValue(LightNormalBrushProperty); set => SetValue(LightNormalBrushProperty, value); }

    public static SolidColorBrush DefaultLimitBrush = new SolidColorBrush(Color.FromRgb(255, 255, 0));
    public static readonly DependencyProperty LimitBrushProperty = DependencyProperty.Register(nameof(LimitBrush),
    typeof(SolidColorBrush),
    typeof(FastVUMeter),
    new PropertyMetadata(
        DefaultLimitBrush));
    public SolidColorBrush LimitBrush { get => (SolidColorBrush)GetValue(LimitBrushProperty); set => SetValue(LimitBrushProperty, value); }

    public static SolidColorBrush DefaultClipBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
    public static readonly DependencyProperty ClipBrushProperty = DependencyProperty.Register(nameof(ClipBrush),
        typeof(SolidColorBrush),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            DefaultClipBrush, FrameworkPropertyMetadataOptions.AffectsRender));
    public SolidColorBrush ClipBrush { get => (SolidColorBrush)GetValue(ClipBrushProperty); set => SetValue(ClipBrushProperty, value); }

    public static SolidColorBrush DefaultUnlightBrush = Brushes.Gray;
    public static readonly DependencyProperty UnlightBrushProperty = DependencyProperty.Register(nameof(UnlightBrush),
        typeof(SolidColorBrush),
        typeof(FastVUMeter),
        new FrameworkPropertyMetadata(
            DefaultUnlightBrush,
            FrameworkPropertyMetadataOptions.AffectsRender));
    public SolidColorBrush UnlightBrush { get => (SolidColorBrush)GetValue(UnlightBrushProperty); set => SetValue(UnlightBrushProperty, value); }

    #endregion

    private bool[] BlockVal, BorderVal;
    private Rect[] LimitRect, BlockRect;

    #region dependency data
    /// <summary>
    /// Gap between cells in pixels, read by CalculateRect; setting it does not rebuild, so it takes
    /// effect at the next RebuildLayers.
    /// </summary>
    public double Spacing { get; set; }

    /// <summary>
    /// Both start at -1, so the first CheckValue always sees a difference and triggers a sync.
    /// </summary>
    private int tmpActiveSegments = -1; // 追蹤當前亮起段數
    private int tmpLimitBorderStartAt = -1; // 追蹤黃色邊框開始位置

    #endregion 

    #region value smoothen
    private double _currentDisplayValue = 0;
    private double _currentDisplayLimitValue = 0;
    private const double SmoothFactor = 0.25; // 數值越高回落越快，越低回落越慢
    #endregion

    public FastVUMeter()
    {
        _limitBorder.Freeze();
        _defaultBorder.Freeze();
        visuals = new VisualCollection(this);
        // ActualWidth and ActualHeight are still zero here, so the first rectangles are empty;
        // OnRenderSizeChanged rebuilds them once layout assigns a size.
        RebuildLayers();
    }

    /// <summary>
    /// Throws away all block visuals and per-block state, builds them again from BlockNumber,
    /// vuBlockBorder and the current size, then syncs.
    /// </summary>
    private void RebuildLayers()
    {
        visuals.Clear();
        BlockLayer = new DrawingVisual[BlockNumber];
        BlockVal = new bool[BlockNumber];
        BorderVal = new bool[BlockNumber];
        BlockRect = new Rect[BlockNumber];
        LimitRect = new Rect[BlockNumber];
        BlockBor = (int)vuBlockBorder * 2;

        for (int i = 0; i < BlockNumber; i++)
        {
            // With the tmp fields still at -1 and LimitValue at 0, every block's target is unlit
            // and unbordered, so starting these flags true makes SyncVisuals redraw all of them.
            BlockVal[i] = true; // 強制第一次一定會畫一次
            BorderVal[i] = true;
            BlockLayer[i] = new DrawingVisual();
            var rect = CalculateRect(i);
            // LimitRect keeps the whole cell and is painted in the border colour; BlockRect is the
            // inner fill drawn over it.
            LimitRect[i] = rect;
            BlockRect[i] = rect;
            if (vuBlockBorder > 0)
            {
                // 極小尺寸保護：防止繪圖時出現 "size too small" 錯誤
                double w = rect.Width - BlockBor;
                double h = rect.Height - BlockBor;

                if (w < 0 || h < 0)
                {
                    // A cell smaller than the inset keeps its full size here instead of getting a
                    // negative width or height.
                    BlockRect[i] = new Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                }
                else
                {
                    // Example: a 20×10 cell with vuBlockBorder 1 gives BlockBor 2 and an inner
                    // rect offset by 1 on each side, sized 18×8; coordinates are truncated to
                    // whole pixels.
                    BlockRect[i] = new Rect((int)rect.X + vuBlockBorder, (int)rect.Y + vuBlockBorder, (int)w, (int)h);
                }
            }
            else
            {
                BlockRect[i] = new Rect((int)rect.X, (int)rect.Y, (int)rect.Width + 1, (int)rect.Height);
            }

            visuals.Add(BlockLayer[i]);
        }
        SyncVisuals();
    }

    /// <summary>
    /// Block i is lit when i is below tmpActiveSegments, and bordered when i is at or above
    /// tmpLimitBorderStartAt while LimitValue is positive, so a zero limit hides every border
    /// whatever start index is stored.
    /// </summary>
    private void SyncVisuals()
    {
        for (int i = 0; i < BlockNumber; i++)
        {
            // 判斷這一格「現在」應該是什麼狀態
            bool shouldBeOn = i < tmpActiveSegments;
            bool shouldBorder = i >= tmpLimitBorderStartAt && LimitValue > 0;

            // 只有狀態真的改變了，才重新生成 DrawingVisual
            if (BlockVal[i] != shouldBeOn || BorderVal[i] != shouldBorder)
            {
                UpdateBlockDrawing(i, shouldBeOn, shouldBorder);
                BlockVal[i] = shouldBeOn;
                BorderVal[i] = shouldBorder;
            }
        }
    }

    /// <summary>
    /// RenderOpen replaces the visual's earlier content, so each call draws the block from scratch:
    /// the whole cell in yellow or black, then the inner fill if the cell is larger than BlockBor
    /// both ways.
    /// </summary>
    private void UpdateBlockDrawing(int index, bool isOn, bool isLimitBorder)
    {
        using (DrawingContext dc = BlockLayer[index].RenderOpen())
        {
            // 繪製框框本身
            var cRect = LimitRect[index];
            // Border：只要是 Limit 範圍內的格子都先鋪黃色底色
            var cBrush = isLimitBorder ? Brushes.Yellow : Brushes.Black;
            dc.DrawRectangle(cBrush, null, cRect);
            // 只有當尺寸足夠時才畫內部填充，防止 1px 邊框重疊
            if (cRect.Width > BlockBor && cRect.Height > BlockBor)
            {
                // 內部色塊顏色邏輯
                Brush fillColor = UnlightBrush;
                if (isOn)
                {
                    // Colour zones count down from the top: with 15 blocks, ClipSegNum 2 and
                    // LimitSegNum 3, clipStartIdx is 13 and limitStartIdx is 10, so lit indices
                    // 13–14 use ClipBrush, 10–12 LimitBrush and 0–9 LightNormalBrush.
                    int clipStartIdx = BlockNumber - ClipSegNum;
                    int limitStartIdx = clipStartIdx - LimitSegNum;

                    if (index >= clipStartIdx) fillColor = ClipBrush;
                    else if (index >= limitStartIdx) fillColor = LimitBrush;
                    else fillColor = LightNormalBrush;
                }
                dc.DrawRectangle(fillColor, null, BlockRect[index]);
            }
        }
    }

    /// <summary>
    /// Splits the control's length into BlockNumber equal cells separated by Spacing; index 0 sits
    /// at the left when horizontal and at the bottom when vertical, unless ReverseVU flips it.
    /// </summary>
    private Rect CalculateRect(int i)
    {
        // 處理反轉邏輯：決定數學 index
        // 如果 ReverseVU 為 true，則 reversedIndex = 3 - 0 = 3 (畫最右/上端)
        int reversedIndex = ReverseVU ? (BlockNumber - 1 - i) : i;

        double thickness;
        if (vuOrientation) // 橫向 VU
        {
            thickness = (ActualWidth - (Spacing * (BlockNumber - 1))) / BlockNumber;
            // 使用反轉後的 reversedIndex 進行 X 座標位移
            return new Rect(reversedIndex * (thickness + Spacing), 0, thickness, ActualHeight);
        }
        else // 縱向 VU
        {
            // Example: height 150, Spacing 0 and 15 blocks give a thickness of 10, and
            // reversedIndex 0 lands at y = 150 − 10 + 0 = 140, the bottom cell.
            thickness = (ActualHeight - (Spacing * (BlockNumber - 1))) / BlockNumber;
            // 使用反轉後的 reversedIndex 進行 Y 座標位移
            return new Rect(0,
                ActualHeight - ((reversedIndex + 1) * (thickness + Spacing)) + Spacing,
                ActualWidth,
                thickness);
        }
    }

    /// <summary>
    /// posvalue's setter runs CheckValue while LimitValue still holds its old value, and
    /// LimitValue's setter does not refresh, so the closing SyncVisuals is what clears the borders
    /// once LimitValue is zero.
    /// </summary>
    public void DisableVU()
    {
        posvalue = 0;
        LimitValue = 0;
        SyncVisuals();
    }

    #region value smoothen
    /// <summary>
    /// A rising input is taken at once, while a falling one closes a quarter of the gap per call:
    /// from 50 toward 10 it gives 40, then 32.5. Values under 0.1 snap to 0. The result is only
    /// returned, so the meter changes only when the caller assigns it to posvalue.
    /// </summary>
    public double UpdateVisuals(double rawAudioValue)
    {
        // 回落時的插值算法：Current = Current - (Current - Target) * SmoothFactor

        if (rawAudioValue >= _currentDisplayValue)
        {
            // 攻擊 (Attack): 直接跟上新數值
            _currentDisplayValue = rawAudioValue;
        }
        else
        {
            // 衰減 (Release): 較慢速下降
            // 每次下降比例為 SmoothFactor
            _currentDisplayValue -= (_currentDisplayValue - rawAudioValue) * SmoothFactor;

            // 防止過小的一直不歸零 (底線檢查)
            if (_currentDisplayValue < 0.1) _currentDisplayValue = 0;
        }

        return _currentDisplayValue;
    }

    /// <summary>
    /// Same attack and release rule as UpdateVisuals, but with its own field, so the two levels
    /// smooth independently.
    /// </summary>
    public double UpdateLimitVisuals(double rawAudioValue)
    {
        // 回落時的插值算法：Current = Current - (Current - Target) * SmoothFactor

        if (rawAudioValue >= _currentDisplayLimitValue)
        {
            // 攻擊 (Attack): 直接跟上新數值
            _currentDisplayLimitValue = rawAudioValue;
        }
        else
        {
            // 衰減 (Release): 較慢速下降
            // 每次下降比例為 SmoothFactor
            _currentDisplayLimitValue -= (_currentDisplayLimitValue - rawAudioValue) * SmoothFactor;

            // 防止過小的一直不歸零 (底線檢查)
            if (_currentDisplayLimitValue < 0.1) _currentDisplayLimitValue = 0;
        }

        return _currentDisplayLimitValue;
    }
    #endregion

    /// <summary>
    /// Example with Minimum 0, Maximum 96 and 15 blocks: posvalue 48 gives 0.5 × 15 = 7.5,
    /// truncated to 7 lit blocks (0–6); LimitValue 80 gives 12.5, truncated to 12, so borders start
    /// at 15 − 12 = 3 and cover blocks 3–14.
    /// </summary>
    private void CheckValue()
    {
        // 1. 預先計算比率（減少迴圈內的除法）
        double postRatio = (posvalue - Minimum) / (Maximum - Minimum);
        double limitRatio = (LimitValue - Minimum) / (Maximum - Minimum);

        // 2. 計算目標索引
        int newActive = (int)(postRatio * BlockNumber);

        // 從上往下數，計算 Limit 起始點
        int newLimitStart = BlockNumber - (int)(limitRatio * BlockNumber);

        // 3. 只有當數值真正跨越了格子門檻時才更新
        if (newActive != tmpActiveSegments || newLimitStart != tmpLimitBorderStartAt)
        {
            tmpActiveSegments = newActive;
            tmpLimitBorderStartAt = newLimitStart;
            SyncVisuals();
        }
    }

    /// <summary>
    /// Every rectangle depends on ActualWidth and ActualHeight, so any size change rebuilds all
    /// blocks.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) => RebuildLayers();
    /// <summary>
    /// These two overrides expose the block visuals to WPF; without them the DrawingVisuals would
    /// be neither rendered nor hit-tested.
    /// </summary>
    protected override int VisualChildrenCount => visuals.Count;
    protected override Visual GetVisualChild(int index) => visuals[index];
}
