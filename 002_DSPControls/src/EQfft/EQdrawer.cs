/*
 * Draws an audio equalizer view as a WPF control and turns mouse drags on it into table-index
 * events. Callers push data in first: per-band response curves, the overall magnitude and phase
 * response for up to two channels, and each band's frequency, gain, Q and type. On each render it
 * draws the background and grid, then filled band curves, the overall lines and the draggable band
 * handles. All of these share one log-frequency x mapping and one -36 to +36 gain y mapping. Mouse
 * handlers hit-test the same handle positions and report drags through events rather than changing
 * band data themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SyvoRio.lib;

namespace DSP.Controls.EQfft;

/// <summary>
/// Per-band arrays sized 66 hold two channels: index eindex is the first channel and eindex + 33
/// the second. Bands 31 and 32 are the high-pass and low-pass handles.
/// </summary>
public class EQdrawer : DrawerControl
{
    /// <summary>
    /// Stays false until the first OnRender, so that first pass draws only the background and grid.
    /// </summary>
    public bool DrawPlots;
    private const byte ColorAlpha = 134;
    /// <summary>
    /// True only while OnRender runs.
    /// </summary>
    public bool Rendering;
    /// <summary>
    /// When set, DrawGrid adds phase labels and DrawGlobalLine draws PhaseArray before the
    /// magnitude line.
    /// </summary>
    public bool isPhase;
    private const double DefaultMasterGain = 0;
    private const bool DefaultHasHLPF = false;
    private const bool DefaultDrawWave = true;
    private const bool DefaultSupportMutiLine = false;
    private const double QDefaultRatio = 0.4;
    /// <summary>
    /// True between mouse down and mouse up; OnMouseMove uses it to choose between hover and drag.
    /// </summary>
    private bool isTouched;
    /// <summary>
    /// Holds MaxQvalue when the left Q handle is grabbed and MaxQvalue + 1 for the right one;
    /// OnMouseMove uses it to pick the side.
    /// </summary>
    private int QMoveOrignal;
    private const double Qdistance = 2;
    private const int MaxQvalue = 100;
    private int MaxBand = 33;
    private int MaxBandX2 = 66;
    public int HPFband = 31;
    public int LPFband = 32;
    /// <summary>
    /// Rows are channel 0 and channel 1, each filled with 1024 samples by InitialProperty.
    /// </summary>
    private double[][] PointArray = new double[2][];
    private double[][] PhaseArray = new double[2][];
    /// <summary>
    /// One 1024-sample curve per band and channel, filled by set_CurveEQData and read by DrawWave.
    /// </summary>
    private double[][] curvePointArray = new double[66][];
    /// <summary>
    /// A true entry hides that band's main handle and its Q handles.
    /// </summary>
    private bool[] curveFlats = new bool[66];
    private double[] FreqTemp = new double[66];
    private double[] GainTemp = new double[66];
    /// <summary>
    /// Position of each band's Q within EQconstaint.QVFactorTable. It sets how far apart the Q
    /// handles sit.
    /// </summary>
    private int[] qIndexTemp = new int[66];
    private int[] typTemp = new int[66];
    private Color[] BandColor = new Color[33];
    private Color[] curveColor = new Color[33];
    private SolidColorBrush txtBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
    /// <summary>
    /// 255 means no single band is requested. Any other value makes the next drawAllPlots fill only
    /// that band, then resets to 255.
    /// </summary>
    public byte selBandDraw = 255;
    /// <summary>
    /// Band index of the grabbed Q handle within the active line, or -1 when none is grabbed.
    /// </summary>
    private int PKMouSelectingQindex = -1;
    /// <summary>
    /// Middle index of the gain table; OnMouseMove forces HPF and LPF drags to this gain.
    /// </summary>
    private int HalfGain = EQconstaint.GainTableLength / 2;

    public EQdrawer()
    {
        InitialProperty();
    }

    #region  Not

    /// <summary>
    /// Called from the constructor. It must run before any set method, because it allocates the
    /// 1024-sample rows those methods copy into.
    /// </summary>
    protected void InitialProperty()
    {
        // Every band color uses the same alpha, so the filled curves stay see-through where they
        // overlap.
        BandColor[0] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0xE3);//'light green
        BandColor[1] = Color.FromArgb(ColorAlpha, 0x00, 0x8C, 0xF5);//'Blue
        BandColor[2] = Color.FromArgb(ColorAlpha, 0xA6, 0xCA, 0xF0);//'light blue
        BandColor[3] = Color.FromArgb(ColorAlpha, 0xFF, 0x00, 0xFF);//'purple
        BandColor[4] = Color.FromArgb(ColorAlpha, 0x1C, 0xA3, 0x61);//'Green
        BandColor[5] = Color.FromArgb(ColorAlpha, 0x3A, 0x6E, 0xA5);//'Deep blue
        BandColor[6] = Color.FromArgb(ColorAlpha, 0xFF, 0x00, 0x00);//'Red
        BandColor[7] = Color.FromArgb(ColorAlpha, 0xFF, 0xFF, 0x00);//'Yellow
        BandColor[8] = Color.FromArgb(ColorAlpha, 0x64, 0x64, 0xE3);
        BandColor[9] = Color.FromArgb(ColorAlpha, 0xE9, 0x64, 0x64);
        BandColor[10] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0xE3);//'light green
        BandColor[11] = Color.FromArgb(ColorAlpha, 0x8C, 0xFC, 0xE3);
        BandColor[12] = Color.FromArgb(ColorAlpha, 0x6E, 0x6E, 0xE3);
        BandColor[13] = Color.FromArgb(ColorAlpha, 0xE9, 0x19, 0xE3);
        BandColor[14] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0x1E);
        BandColor[15] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0xE3);//'light green
        BandColor[16] = Color.FromArgb(ColorAlpha, 0x14, 0xFC, 0xE3);
        BandColor[17] = Color.FromArgb(ColorAlpha, 0x64, 0xFC, 0x64);
        BandColor[18] = Color.FromArgb(ColorAlpha, 0xE9, 0x64, 0xE3);
        BandColor[19] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0x32);
        BandColor[20] = Color.FromArgb(ColorAlpha, 0xE9, 0x8C, 0xE3);
        BandColor[21] = Color.FromArgb(ColorAlpha, 0x8C, 0x32, 0xE3);
        BandColor[22] = Color.FromArgb(ColorAlpha, 0xE9, 0x46, 0x64);
        BandColor[23] = Color.FromArgb(ColorAlpha, 0x5A, 0xFC, 0x1E);
        BandColor[24] = Color.FromArgb(ColorAlpha, 0xE9, 0x1E, 0x64);
        BandColor[25] = Color.FromArgb(ColorAlpha, 0x64, 0xC8, 0xE3);
        BandColor[26] = Color.FromArgb(ColorAlpha, 0x64, 0x32, 0x64);
        BandColor[27] = Color.FromArgb(ColorAlpha, 0xE9, 0x5A, 0xE3);
        BandColor[28] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0x5A);
        BandColor[29] = Color.FromArgb(ColorAlpha, 0x5A, 0xFC, 0xE3);
        BandColor[30] = Color.FromArgb(ColorAlpha, 0xE9, 0xFC, 0xE3);//'light green
        BandColor[31] = Color.FromArgb(ColorAlpha, 0x1C, 0xA3, 0x61);
        BandColor[32] = Color.FromArgb(ColorAlpha, 0x00, 0xFF, 0x00);
        // curveColor starts as a copy of BandColor, and DrawWave fills with curveColor.
        for (int i = 0; i < MaxBand; i++)
            curveColor[i] = BandColor[i];
        if (PointArray == null) PointArray = new double[2][];
        for (int i = 0; i < 2; i++) PointArray[i] = new double[1024];
        if (PhaseArray == null) PhaseArray = new double[2][];
        for (int i = 0; i < 2; i++) PhaseArray[i] = new double[1024];
        if (curvePointArray == null) curvePointArray = new double[MaxBandX2][];
        for (int i = 0; i < MaxBandX2; i++) curvePointArray[i] = new double[1024];
        if (FreqTemp == null) FreqTemp = new double[MaxBandX2];
        if (GainTemp == null) GainTemp = new double[MaxBandX2];
    }

    /// <summary>
    /// Order matters: background, then grid, then plots, so the curves and handles paint over the
    /// grid.
    /// </summary>
    protected override void OnRender(System.Windows.Media.DrawingContext dc)
    {
        Rendering = true;

        base.OnRender(dc);
        double w = ActualWidth;
        double h = ActualHeight;

        // draw bakcground of plot rectangle
        dc.DrawRectangle(BackBrush, new Pen(penBrush, BorderThick),
            new Rect(0, 0, w, h));

        DrawGrid(dc);

        // On the first render DrawPlots is false, so plots are skipped once and start on the next
        // render.
        if (DrawPlots) drawAllPlots(dc);
        else
            DrawPlots = true;

        Rendering = false;
    }

    #endregion

    #region EQDrawer

    private static readonly CultureInfo CIR = CultureInfo.CurrentCulture;

    private static SolidColorBrush DefaultCurveBrushII = Brushes.Blue;

    private static SolidColorBrush DefaultGridHeadBrush = new SolidColorBrush(Color.FromRgb(0, 0xFF, 0));

    private static SolidColorBrush DefaultGridBrush = Brushes.LightBlue;

    private static SolidColorBrush DefaultLineBrush = Brushes.Red, DefaultLineBrushII = Brushes.White,
        DefaultpLineBrush = Brushes.Blue;

    private static SolidColorBrush DefaultBackBrush = Brushes.Black, DefaultPenBrush = Brushes.Black;

    private static SolidColorBrush DefaultTextBrush = Brushes.White;

    private static SolidColorBrush DefaultFilBrush = Brushes.Transparent;

    /// ///
    /// SolidColorBrush to use for text of the grid header.
    /// ///
    public SolidColorBrush GridHeaderBrush
    {
        // Registered without a change callback, so setting it does not call Redraw by itself.
        get { return (SolidColorBrush)GetValue(GridHeaderBrushProperty); }
        set { SetValue(GridHeaderBrushProperty, value); }
    }

    /// ///
    /// SolidColorBrush to use for the grid lines.
    /// ///
    public SolidColorBrush GridBrush
    {
        get { return (SolidColorBrush)GetValue(GridBrushProperty); }
        set { SetValue(GridBrushProperty, value); }
    }

    /// <summary>
    /// Writes the new brush back to the property and calls the inherited Redraw. The same pattern
    /// appears in every change callback below.
    /// </summary>
    private static void onGridBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.GridBrush = (SolidColorBrush)args.NewValue;
            ff.Redraw();
        }
    }

    /// <summary>
    /// No change callback is registered, unlike GridBrushProperty.
    /// </summary>
    public static readonly DependencyProperty GridHeaderBrushProperty =
        DependencyProperty.Register("GridHeaderBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new PropertyMetadata(DefaultGridHeadBrush));

    public SolidColorBrush gLineBrush
    {
        get { return (SolidColorBrush)GetValue(gLineBrushProperty); }
        set { SetValue(gLineBrushProperty, value); }
    }

    private static void onLineBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.gLineBrush = (SolidColorBrush)args.NewValue;
            ff.Redraw();
        }
    }

    public SolidColorBrush gLineBrushII
    {
        get { return (SolidColorBrush)GetValue(gLineBrushIIProperty); }
        set { SetValue(gLineBrushIIProperty, value); }
    }

    private static void onLineBrushIIChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.gLineBrushII = (SolidColorBrush)args.NewValue;
            ff.Redraw();
        }
    }

    public SolidColorBrush pLineBrush
    {
        get { return (SolidColorBrush)GetValue(pLineBrushProperty); }
        set { SetValue(pLineBrushProperty, value); }
    }

    private static void onpLineBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.pLineBrush = (SolidColorBrush)args.NewValue;
            ff.Redraw();
        }
    }

    public static readonly DependencyProperty GridBrushProperty =
        DependencyProperty.Register("GridBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultGridBrush, FrameworkPropertyMetadataOptions.None,
                onGridBrushChange));

    /// ///
    /// SolidColorBrush to use for the border pen.
    /// ///
    public SolidColorBrush penBrush
    {
        get { return (SolidColorBrush)GetValue(penBrushProperty); }
        set { SetValue(penBrushProperty, value); }
    }

    /// ///
    /// SolidColorBrush to use for the background.
    /// ///
    public SolidColorBrush BackBrush
    {
        get { return (SolidColorBrush)GetValue(BackBrushProperty); }
        set { SetValue(BackBrushProperty, value); }
    }

    private static void onBackBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.BackBrush = (SolidColorBrush)args.NewValue;
            ff.Redraw();
        }
    }

    public static readonly DependencyProperty gLineBrushProperty =
        DependencyProperty.Register("gLineBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultLineBrush, FrameworkPropertyMetadataOptions.None,
                onLineBrushChange));

    public static readonly DependencyProperty gLineBrushIIProperty =
        DependencyProperty.Register("gLineBrushII", typeof(SolidColorBrush), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultLineBrushII,
                FrameworkPropertyMetadataOptions.None, onLineBrushIIChange));

    public static readonly DependencyProperty pLineBrushProperty =
        DependencyProperty.Register("pLineBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultpLineBrush, FrameworkPropertyMetadataOptions.None,
                onpLineBrushChange));

    /// <summary>
    /// Registered without a change callback. The new pen brush shows up only when something else
    /// triggers a render.
    /// </summary>
    public static readonly DependencyProperty penBrushProperty =
        DependencyProperty.Register("penBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new PropertyMetadata(DefaultPenBrush));

    public static readonly DependencyProperty BackBrushProperty =
        DependencyProperty.Register("BackBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultBackBrush, FrameworkPropertyMetadataOptions.None,
                onBackBrushChange));

    /// <summary>
    /// drawSquareMainBlock_withUpText overwrites this during render when isSupportMutiLine is set.
    /// </summary>
    public static readonly DependencyProperty textBlockBrushProperty =
        DependencyProperty.Register("textBlockBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new PropertyMetadata(DefaultTextBrush));

    public SolidColorBrush textBlockBrush
    {
        get { return (SolidColorBrush)GetValue(textBlockBrushProperty); }
        set { SetValue(textBlockBrushProperty, value); }
    }

    public static readonly DependencyProperty fillBlockBrushProperty =
        DependencyProperty.Register("fillBlockBrush", typeof(SolidColorBrush), typeof(EQdrawer),
            new PropertyMetadata(DefaultFilBrush));

    public SolidColorBrush fillBlockBrush
    {
        get { return (SolidColorBrush)GetValue(fillBlockBrushProperty); }
        set { SetValue(fillBlockBrushProperty, value); }
    }

    /// <summary>
    /// Controls whether drawAllPlots draws the Q handles and whether the mouse handlers hit-test
    /// them.
    /// </summary>
    public static readonly DependencyProperty DrawQblockProperty =
        DependencyProperty.Register("DrawQblock", typeof(bool), typeof(EQdrawer),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public bool DrawQblock
    {
        get { return (bool)GetValue(DrawQblockProperty); }
        set { SetValue(DrawQblockProperty, value); }
    }

    public static readonly DependencyProperty DrawFblockProperty =
        DependencyProperty.Register("DrawFblock", typeof(bool), typeof(EQdrawer),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public bool DrawFblock
    {
        get { return (bool)GetValue(DrawFblockProperty); }
        set { SetValue(DrawFblockProperty, value); }
    }

    public static readonly DependencyProperty DrawHighResGlineProperty =
        DependencyProperty.Register("DrawHighResGline", typeof(bool), typeof(EQdrawer),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public bool DrawHighResGline
    {
        get { return (bool)GetValue(DrawHighResGlineProperty); }
        set { SetValue(DrawHighResGlineProperty, value); }
    }

    /// <summary>
    /// Sets how many regular bands are drawn and hit-tested on hover. The second-channel offset in
    /// DrawWave also uses this value.
    /// </summary>
    public static readonly DependencyProperty BandNumberProperty =
        DependencyProperty.Register("BandNumber", typeof(int), typeof(EQdrawer),
            new PropertyMetadata(33));

    public int BandNumber
    {
        get { return (int)GetValue(BandNumberProperty); }
        set { SetValue(BandNumberProperty, value); }
    }

    /// <summary>
    /// Offset in dB added to every channel-0 gain before it is mapped to screen y; masterGainII
    /// does the same for channel 1.
    /// </summary>
    public static readonly DependencyProperty masterGainIProperty =
        DependencyProperty.Register("masterGainI", typeof(double), typeof(EQdrawer),
            new PropertyMetadata(DefaultMasterGain));

    public double masterGainI
    {
        get { return (double)GetValue(masterGainIProperty); }
        set { SetValue(masterGainIProperty, value); }
    }

    public static readonly DependencyProperty masterGainIIProperty =
        DependencyProperty.Register("masterGainII", typeof(double), typeof(EQdrawer),
            new PropertyMetadata(DefaultMasterGain));

    public double masterGainII
    {
        get { return (double)GetValue(masterGainIIProperty); }
        set { SetValue(masterGainIIProperty, value); }
    }

    /// <summary>
    /// When false, HPF and LPF curves are not filled, and their handles are hidden wherever their
    /// index is at or beyond BandNumber.
    /// </summary>
    public static readonly DependencyProperty isHasHLPFProperty =
        DependencyProperty.Register("isHasHLPF", typeof(bool), typeof(EQdrawer),
            new PropertyMetadata(DefaultHasHLPF));

    public bool isHasHLPF
    {
        get { return (bool)GetValue(isHasHLPFProperty); }
        set { SetValue(isHasHLPFProperty, value); }
    }

    public static readonly DependencyProperty isDrawWaveProperty =
        DependencyProperty.Register("isDrawWave", typeof(bool), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultDrawWave, FrameworkPropertyMetadataOptions.None,
                onIsNeedWaveChange));

    public bool isDrawWave
    {
        get { return (bool)GetValue(isDrawWaveProperty); }
        set { SetValue(isDrawWaveProperty, value); }
    }

    private static void onIsNeedWaveChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.isDrawWave = (bool)args.NewValue;
            ff.Redraw();
        }
    }

    /// <summary>
    /// When true, a second line is drawn, and the Right value of activeLine moves hit-testing to
    /// the second-channel indices.
    /// </summary>
    public static readonly DependencyProperty isSupportMutiLineProperty =
        DependencyProperty.Register("isSupportMutiLine", typeof(bool), typeof(EQdrawer),
            new PropertyMetadata(DefaultSupportMutiLine));

    public bool isSupportMutiLine
    {
        get { return (bool)GetValue(isSupportMutiLineProperty); }
        set { SetValue(isSupportMutiLineProperty, value); }
    }

    public static readonly DependencyProperty TableStyleProperty =
        DependencyProperty.Register("TableStyle", typeof(EQtableStyle), typeof(EQdrawer),
            new FrameworkPropertyMetadata(EQtableStyle.Mini, FrameworkPropertyMetadataOptions.None,
                onTableStyleChange));

    public EQtableStyle TableStyle
    {
        get { return (EQtableStyle)GetValue(TableStyleProperty); }
        set { SetValue(TableStyleProperty, value); }
    }

    private static void onTableStyleChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.TableStyle = (EQtableStyle)args.NewValue;
            ff.Redraw();
        }
    }

    public static readonly DependencyProperty isDrawGainLabelProperty =
        DependencyProperty.Register("isDrawGainLabel", typeof(bool), typeof(EQdrawer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                onisDrawGainLabelChange));

    public bool isDrawGainLabel
    {
        get { return (bool)GetValue(isDrawGainLabelProperty); }
        set { SetValue(isDrawGainLabelProperty, value); }
    }

    private static void onisDrawGainLabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.isDrawGainLabel = (bool)args.NewValue;
            ff.Redraw();
        }
    }

    public static readonly DependencyProperty gLineWidthProperty =
        DependencyProperty.Register("gLineWidth", typeof(double), typeof(EQdrawer),
            new PropertyMetadata(DefaultGLineWidth));

    public double gLineWidth
    {
        get { return (double)GetValue(gLineWidthProperty); }
        set { SetValue(gLineWidthProperty, value); }
    }

    public static readonly DependencyProperty BorderThickProperty =
        DependencyProperty.Register("BorderThick", typeof(double), typeof(EQdrawer),
            new FrameworkPropertyMetadata(DefaultBorderThick, FrameworkPropertyMetadataOptions.None,
                onBorderThickChange));

    public double BorderThick
    {
        get { return (double)GetValue(BorderThickProperty); }
        set { SetValue(BorderThickProperty, value); }
    }

    private static void onBorderThickChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var ff = obj as EQdrawer;
        if (ff != null)
        {
            ff.BorderThick = (double)args.NewValue;
            ff.Redraw();
        }
    }

    /// <summary>
    /// Band index within the active line of the main handle grabbed on mouse down, or -1 when none
    /// is grabbed.
    /// </summary>
    public static readonly DependencyProperty PKMouseIndexProperty =
        DependencyProperty.Register("PKMouseIndex", typeof(int), typeof(EQdrawer),
            new PropertyMetadata(DefaultPKMouseIndex));

    public int PKMouseIndex
    {
        get { return (int)GetValue(PKMouseIndexProperty); }
        set { SetValue(PKMouseIndexProperty, value); }
    }

    public static readonly DependencyProperty activeLineProperty =
        DependencyProperty.Register("activeLine", typeof(FFT_LINE), typeof(EQdrawer),
            new PropertyMetadata(DefaultLineType));

    public FFT_LINE activeLine
    {
        get { return (FFT_LINE)GetValue(activeLineProperty); }
        set { SetValue(activeLineProperty, value); }
    }

    /// <summary>
    /// Half the side of the square hit box, in pixels, around handle centers. The default of 6
    /// gives a 12 by 12 target.
    /// </summary>
    public static readonly DependencyProperty CaptureRadiusProperty =
        DependencyProperty.Register("CaptureRadius", typeof(double), typeof(EQdrawer),
            new PropertyMetadata(DefaultCaptureRadius));

    public double CaptureRadius
    {
        get { return (double)GetValue(CaptureRadiusProperty); }
        set { SetValue(CaptureRadiusProperty, value); }
    }

    /// <summary>
    /// Band whose Q handles are drawn. Hovering over a handle changes it.
    /// </summary>
    public static readonly DependencyProperty activeSelectBlockIndexProperty =
        DependencyProperty.Register("activeSelectBlockIndex", typeof(int), typeof(EQdrawer),
            new PropertyMetadata(DefaultSelIndex));

    public int activeSelectBlockIndex
    {
        get { return (int)GetValue(activeSelectBlockIndexProperty); }
        set { SetValue(activeSelectBlockIndexProperty, value); }
    }

    public static readonly DependencyProperty BlockDiameterProperty =
        DependencyProperty.Register("BlockDiameter", typeof(double), typeof(EQdrawer),
            new PropertyMetadata(DefaultBlockDiameter));

    public double BlockDiameter
    {
        get { return (double)GetValue(BlockDiameterProperty); }
        set { SetValue(BlockDiameterProperty, value); }
    }

    /// <summary>
    /// Pixels of extra handle spacing per step of Q index. With 0.4, a Q index of 50 pushes each
    /// handle 20 pixels outward.
    /// </summary>
    public static readonly DependencyProperty QShiftRatioProperty =
        DependencyProperty.Register("QShiftRatio", typeof(double), typeof(EQdrawer),
            new PropertyMetadata(QDefaultRatio));

    public double QShiftRatio
    {
        get { return (double)GetValue(QShiftRatioProperty); }
        set { SetValue(QShiftRatioProperty, value); }
    }

    /// <summary>
    /// Any TableStyle other than Mini, Normal or Medium, Big included, falls through to the Full
    /// table.
    /// </summary>
    private double[] GridFreqTable
    {
        get
        {
            if (TableStyle == EQtableStyle.Mini) return EQconstaint.GridFreqTableMINI;
            if (TableStyle == EQtableStyle.Normal) return EQconstaint.GridFreqTableNormal;
            if (TableStyle == EQtableStyle.Medium) return EQconstaint.GridFreqTableMedium;
            return EQconstaint.GridFreqTableFull;
        }
    }

    /// <summary>
    /// Gives the label strings that pair index by index with GridFreqTable.
    /// </summary>
    private string[] strGridFreqTable
    {
        get
        {
            if (TableStyle == EQtableStyle.Mini) return EQconstaint.strGridFreqTableMINI;
            if (TableStyle == EQtableStyle.Normal) return EQconstaint.strGridFreqTableNormal;
            if (TableStyle == EQtableStyle.Medium) return EQconstaint.strGridFreqTableMedium;
            return EQconstaint.strGridFreqTableFull;
        }
    }

    /// <summary>
    /// Input that is null or not exactly 1024 long is ignored without a message. eindex is not
    /// checked and must lie in 0 to 65.
    /// </summary>
    public void set_CurveEQData(int eindex, double[] eData)
    {
        if (eData == null || eData.Length != 1024) return;
        Array.Copy(eData, 0, curvePointArray[eindex], 0, 1024);
    }

    /// <summary>
    /// Only channels 0 and 1 are accepted. Other input is silently ignored.
    /// </summary>
    public void setGlobalEQData(double[] gData, int chindex)
    {
        if (gData == null || gData.Length != 1024 || chindex >= 2 || chindex < 0) return;
        Array.Clear(PointArray[chindex], 0, 1024);
        Array.Copy(gData, PointArray[chindex], 1024);
    }

    public void setGlobalPhaseData(double[] pData, int chindex)
    {
        if (pData == null || pData.Length != 1024 || chindex >= 2 || chindex < 0) return;
        Array.Clear(PhaseArray[chindex], 0, 1024);
        Array.Copy(pData, PhaseArray[chindex], 1024);
    }

    /// <summary>
    /// Frequency, gain and type are stored as given. Q is stored as a position in the Q table found
    /// by searchArray, so later drawing works with the table index, not the raw Q.
    /// </summary>
    public void setBlockData(double freq, double gain, double qvalue, int typ, int eindex)
    {
        FreqTemp[eindex] = freq;
        GainTemp[eindex] = gain;
        typTemp[eindex] = typ;
        int index = searchArray(EQconstaint.QVFactorTable, EQconstaint.QTableLength, qvalue);

        // If the search gives a negative result, the band keeps its earlier Q index.
        if (index >= 0)
            qIndexTemp[eindex] = index;
    }

    /// <summary>
    /// isRedraw lets a caller change several bands and redraw only once at the end.
    /// </summary>
    public void setCureFlat(bool isFlat, int eindex, bool isRedraw)
    {
        curveFlats[eindex] = isFlat;
        if (isRedraw) Redraw();
    }

    public void drawAllPlots(DrawingContext dc)
    {
        if (isDrawWave)
        {
            if (selBandDraw != 255)
            {
                DrawWave(dc, selBandDraw, 0);
                selBandDraw = 255;
            }
            else
            {
                // Bands with zero gain and type 0 are skipped, so bands left at their defaults add
                // no fill.
                for (int icon = 0; icon < BandNumber; icon++)
                    if (GainTemp[icon] != 0 || typTemp[icon] != 0) DrawWave(dc, icon, 0);
            }
            if (isHasHLPF)
            {
                DrawWave(dc, HPFband, 0);
                DrawWave(dc, LPFband, 0);
            }
        }

        if (isSupportMutiLine) DrawGlobalLine(dc, 1);
        DrawGlobalLine(dc, 0);
        // Main handles are drawn for channel 0 only.
        if (DrawFblock)
            for (int icon = 0; icon < BandNumber; icon++) drawSquareMainBlock_withUpText(dc, icon, 0);
        if (isHasHLPF)
        {
            drawSquareMainBlock_withUpText(dc, HPFband, 0);
            drawSquareMainBlock_withUpText(dc, LPFband, 0);
        }

        // activeLine is cast to a channel number, so Left gives channel 0 and any other value
        // picks the second-channel offset in drawSquareQBlock_withLine.
        if (DrawQblock) drawSquareQBlock_withLine(dc, activeSelectBlockIndex, (int)activeLine);
    }

    #region Draw Function

    /// <summary>
    /// Sets the minimum size on each call, then draws the gain lines, the optional phase labels and
    /// the frequency lines with their labels.
    /// </summary>
    protected void DrawGrid(System.Windows.Media.DrawingContext cvs)
    {
        MinWidth = 100;
        MinHeight = 80;
        double w = ActualWidth;
        double h = ActualHeight;
        double xBase = 12;
        double logY;

        // Lines sit at -24, -12, 0, 12 and 24 dB. The 0 dB line is skipped here and drawn after
        // the phase labels.
        for (int i = 0; i < 5; i++)
        {
            logY = logValue_ToFFTScreenY(-36 + xBase * (i + 1));
            if (i != 2)
                cvs.DrawLine(new Pen(GridBrush, 1), new Point(0, logY), new Point(w, logY));
            if (isDrawGainLabel)
            {
                var txt = new FormattedText(EQconstaint.strGridGainTable[i],
                    CIR, FlowDirection.LeftToRight, new Typeface("Verdana"),
                    DefaultBlockDiameter, txtBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                if (TableStyle == EQtableStyle.Big)
                    cvs.DrawText(txt, new Point(-22, logY - 5));
                else
                    cvs.DrawText(txt, new Point(1, logY - 0));
            }
        }

        // Phase labels cover seven steps from -24 to 48. They are pulled 5 percent toward
        // mid-height and, outside the Big style, moved down by 16 percent of the height less 6
        // pixels.
        if (isPhase)//only L have phase output
        {
            const double yBase = 12;
            double top = ActualHeight / 2;
            for (int i = 0; i < 7; i++)
            {
                logY = top + (logValue_ToFFTScreenY(-36 + yBase * (i + 1)) - top) * 0.95;
                FormattedText pGain = new FormattedText(EQconstaint.strGridPhaseTable[i],
                    CIR, FlowDirection.LeftToRight, new Typeface("Verdana"),
                    DefaultBlockDiameter, txtBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                if (TableStyle == EQtableStyle.Big)
                    cvs.DrawText(pGain, new Point(ActualWidth - 22, logY - 5));
                else
                {
                    double ph = ActualHeight * 0.16 - 6;
                    cvs.DrawText(pGain, new Point(ActualWidth - 30, logY + ph));
                }
            }
        }

        // xBase * 3 - 36 is 0, so this draws the 0 dB line left out of the loop.
        logY = logValue_ToFFTScreenY(-36 + xBase * 3);
        cvs.DrawLine(new Pen(GridBrush, 1), new Point(0, logY), new Point(w, logY));
        for (int i = 0; i < GridFreqTable.Length; i++)
        {
            // Frequency goes through the log position and then to screen x, the same mapping
            // getBlockPosX uses, so handles line up with the grid.
            var t = freqToLogPosX(GridFreqTable[i]);
            var fftx = logPosXToFFTScreenPos(t);
            cvs.DrawLine(new Pen(GridBrush, 1), new Point(fftx, 0), new Point(fftx, h));
            var txt = new FormattedText(strGridFreqTable[i],
                CIR, FlowDirection.LeftToRight, new Typeface("Verdana"),
                DefaultBlockDiameter, txtBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            cvs.DrawText(txt, new Point(fftx - DefaultBlockDiameter, h - DefaultBlockDiameter));
        }
    }

    /// <summary>
    /// CalcFFT contains no await, so it finishes synchronously, and these awaits continue at once,
    /// still inside OnRender while dc is valid.
    /// </summary>
    private async void DrawGlobalLine(System.Windows.Media.DrawingContext dc, int chindex)
    {
        double gMaster = 0;
        Pen mPen;
        if (chindex == 0)
        {
            mPen = new Pen(gLineBrush, gLineWidth);
            gMaster = masterGainI;
        }
        else
        {
            mPen = new Pen(gLineBrushII, gLineWidth);
            gMaster = masterGainII;
        }

        // Freezing the pen lets the many DrawLine calls below share one unchangeable pen.
        mPen?.Freeze();

        CreateLogPosXfft();

        // Controls narrower than 1024 pixels use every second sample, so 512 points are mapped
        // instead of 1024.
        int resolution = 1;
        if (ActualWidth < 1024) resolution = 2;

        if (isPhase)
        {
            var P = await CalcFFT(resolution, 0, PhaseArray[chindex]);
            int count = P.Length;

            // Returning here also skips the magnitude line below for this channel.
            if (count < 2) return;
            for (int i = 0; i < count - 1; i++)
                dc.DrawLine(new Pen(pLineBrush, 2), P[i], P[i + 1]);
        }

        var Pp = await CalcFFT(resolution, gMaster, PointArray[chindex]);
        int countp = Pp.Length;
        if (countp > 1)
            for (int i = 0; i < countp - 1; i++)
                dc.DrawLine(mPen, Pp[i], Pp[i + 1]);
    }

    /// <summary>
    /// Maps each sample index through the cached log x table and the gain y mapping plus gMaster.
    /// It drops points outside the control, then thins flat runs with ArrangeDrawPoint.
    /// </summary>
    private async Task<Point[]> CalcFFT(int reso, double gMaster, double[] fftPoint)
    {
        var points = new List<Point>();
        for (int i = 0; i < 1024; i += reso)
        {
            float logY = FlogValue_ToFFTScreenY((float)(fftPoint[i] + gMaster));
            var p = new Point(LogPosXglobalFFT[i], Math.Round(logY, 1));
            if (isPointInRect(p)) points.Add(p);
        }

        return ArrangeDrawPoint(points.ToArray());
    }

    /// <summary>
    /// Together with tmpWidth this caches the x tables; they are rebuilt only when ActualWidth
    /// changes.
    /// </summary>
    private bool LogPosXfftIsCreated;
    private double tmpWidth;

    /// <summary>
    /// Treats each sample index as a log position. With width 783, index 233 maps to x 0 and index
    /// 1016 to x 783, so lower indices give negative x.
    /// </summary>
    private void CreateLogPosXfft()
    {
        if (LogPosXfftIsCreated && tmpWidth == ActualWidth)
            return;

        tmpWidth = ActualWidth;

        for (int i = 0; i < 1024; i++)
        {
            LogPosXglobalFFT[i] = FlogPosXToFFTScreenPos(i);
            // LogPosXfft clamps those negative x values to 0, while LogPosXglobalFFT keeps them,
            // so CalcFFT drops them and DrawWave piles them on the left edge.
            if (LogPosXglobalFFT[i] < 0) LogPosXfft[i] = 0;
            else LogPosXfft[i] = LogPosXglobalFFT[i];
        }

        LogPosXfftIsCreated = true;
    }

    private float[] LogPosXglobalFFT = new float[1024];
    private double[] LogPosXfft = new double[1024];

    const double DefaultGLineWidth = 2.8;
    const double DefaultBorderThick = 0.5;
    const int DefaultPKMouseIndex = -1;
    const FFT_LINE DefaultLineType = FFT_LINE.Left;
    const double DefaultCaptureRadius = 6;
    const int DefaultSelIndex = 0;
    const double DefaultBlockDiameter = 10;

    /// <summary>
    /// Builds a closed filled shape for one band: the curve points, then a line to the right edge
    /// and back to the left edge at the 0 dB level shifted by the master gain.
    /// </summary>
    private void DrawWave(DrawingContext dc, int eindex, int chindex)
    {
        var curveTmp = new double[1024];
        double gMaster = 0;
        if (chindex == 0)
        {
            Array.Copy(curvePointArray[eindex], 0, curveTmp, 0, 1024);
            gMaster = masterGainI;
        }
        else
        {
            // The second-channel row is found by adding BandNumber, not the fixed 33 used
            // elsewhere.
            Array.Copy(curvePointArray[eindex + BandNumber], 0, curveTmp, 0, 1024);
            gMaster = masterGainII;
        }

        CreateLogPosXfft();
        var curveFigure = new PathFigure();
        var points = new List<Point>();

        int resolution = 1;
        if (ActualWidth < 1024) resolution = 2;

        for (int i = 0; i < 1024; i += resolution)
        {
            var logY = logValue_ToFFTScreenY(curveTmp[i] + gMaster);
            var logPt = new Point(LogPosXfft[i], Math.Round(logY, 1));
            // Clamping to the bottom keeps values below -36 dB in the shape. Points above the top
            // are still dropped by isPointInRect.
            if (logPt.Y > ActualHeight) logPt.Y = ActualHeight;
            if (isPointInRect(logPt)) points.Add(logPt);
        }

        var points1 = ArrangeDrawPoint(points.ToArray());
        var count = points1.Length;
        for (int i = 0; i < count; i++)
        {
            PathSegment grapSeg = new LineSegment(points1[i], true);
            curveFigure.Segments.Add(grapSeg);
        }

        // Closing edge at 0 dB plus master gain, so the fill spans the area between the curve and
        // that level.
        double Logpoint0 = logValue_ToFFTScreenY(0 + gMaster);
        Point rp = new Point(ActualWidth, Logpoint0);
        if (rp.Y > ActualHeight) rp.Y = ActualHeight;
        var lineSeg = new LineSegment(rp, true);
        curveFigure.Segments.Add(lineSeg);

        Point rpe = new Point(0, Logpoint0);
        if (rpe.Y > ActualHeight) rpe.Y = ActualHeight;
        PathSegment lineSeg2 = new LineSegment(rpe, true);
        curveFigure.Segments.Add(lineSeg2);

        var drawPth = new PathGeometry(new[] { curveFigure });

        // No pen is passed, so only the translucent fill is drawn.
        dc.DrawGeometry(new SolidColorBrush(curveColor[eindex]), null, drawPth);
    }

    /// <summary>
    /// Draws one main handle and its label: a circle labeled HPF or LPF for those bands, otherwise
    /// a square numbered eindex + 1.
    /// </summary>
    public void drawSquareMainBlock_withUpText(DrawingContext cvs, int eindex, int chindex)
    {
        int val = chindex == 0 ? eindex : eindex + BandNumber;
        // Indices at or beyond BandNumber are drawn only for HPF and LPF, and only when isHasHLPF
        // is true.
        if (val >= BandNumber && !isHasHLPF) return;
        if ((eindex != HPFband && eindex != LPFband) && val >= BandNumber) return;

        if (!curveFlats[val])
        {
            var BlockPosX = getBlockPosX(val);
            var BlockPosY = getBlockPosY(val);
            string h2 = (eindex + 1).ToString();
            double txtSize = DefaultBlockDiameter, xAsis = 3, yAsis = 17, blk = DefaultBlockDiameter;
            var white = Brushes.White;


            if (isSupportMutiLine)
                textBlockBrush = chindex == 0 ? gLineBrush : gLineBrushII;

            if (eindex == HPFband)
            {
                h2 = "HPF";
                txtSize = 9;
                xAsis = 4;
                yAsis = 18;
                if (BlockPosY <= ActualHeight)
                    cvs.DrawEllipse(fillBlockBrush, new Pen(white, 1), new Point(BlockPosX, BlockPosY), 7, 7);
            }
            else if (eindex == LPFband)
            {
                h2 = "LPF";
                txtSize = 9;
                xAsis = 4;
                yAsis = 18;
                if (BlockPosY <= ActualHeight)
                    cvs.DrawEllipse(fillBlockBrush, new Pen(white, 1), new Point(BlockPosX, BlockPosY), 7, 7);
            }
            else
            {
                var txt1 = new Rect(BlockPosX - blk / 2, BlockPosY - blk / 2, blk, blk);
                if (BlockPosY <= ActualHeight) cvs.DrawRectangle(fillBlockBrush, new Pen(white, 1), txt1);
            }

            var txt = new FormattedText(h2,
                CIR, FlowDirection.LeftToRight, new Typeface("Verdana"),
                txtSize, textBlockBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // Handles below the bottom edge get no shape and no label.
            if (BlockPosY > ActualHeight) return;
            // Two-digit labels, 10 and up, start 3 pixels further left so they stay centered.
            if (eindex > 8) xAsis += 3;
            cvs.DrawText(txt, new Point(BlockPosX - xAsis, BlockPosY - yAsis));
        }
    }

    /// <summary>
    /// Draws two squares on either side of the selected handle, joined by a red line. Their
    /// distance from the center grows with the band's Q index; HPF and LPF, 31 and up, get no Q
    /// handles.
    /// </summary>
    public void drawSquareQBlock_withLine(DrawingContext cvs, int eindex, int chindex)
    {
        if (eindex < 0 || eindex >= BandNumber) return;
        int val = chindex == 0 ? eindex : eindex + 33;

        if (!curveFlats[val])
        {
            var BlockPosX = getBlockPosX(val);
            var BlockPosY = getBlockPosY(val);
            var blk = DefaultBlockDiameter;
            var white = Brushes.White;
            if (eindex < 31)
            {
                double val1 = QShiftRatio * qIndexTemp[val];
                // With blk 10 the left square spans X-17-val1 to X-7-val1, so its center is
                // X-12-val1, where the red line ends.
                var txt = new Rect(BlockPosX - 1.5 * blk - 2 - val1, BlockPosY - blk / 2, blk, blk);
                var txt1 = new Rect(BlockPosX + blk / 2 + 2 + val1, BlockPosY - blk / 2, blk, blk);


                var txtP = BlockPosX - blk / 2 - 2 - blk / 2 - val1;
                var txtP1 = BlockPosX + blk / 2 + 2 + blk / 2 + val1;


                if (BlockPosY <= ActualHeight)
                {
                    cvs.DrawLine(new Pen(Brushes.Red, 1), new Point(txtP, BlockPosY), new Point(txtP1, BlockPosY));
                    cvs.DrawRectangle(Brushes.Black, new Pen(white, 2), txt);
                    cvs.DrawRectangle(Brushes.Black, new Pen(white, 2), txt1);
                }
            }
        }
    }

    #endregion

    #endregion

    /// <summary>
    /// Raised with the pointer position when a main handle is pressed.
    /// </summary>
    public delegate void fftDrawMouseDown(Point px, MouseButtonEventArgs e);

    /// <summary>
    /// Gives frequency and gain table indices, a Q index and the band index within the active line.
    /// </summary>
    public delegate void fftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e);

    public delegate void fftDrawMouseUp(Point px, MouseButtonEventArgs e);

    public event fftDrawMouseMove onFFTMouseMoveEvent;
    public event fftDrawMouseDown onFFTMouseDownEvent;
    public event fftDrawMouseUp onFFTMouseUpEvent;

    /// <summary>
    /// Scans the active line's handles in order; the first hit wins. A main-handle hit starts a
    /// frequency and gain drag, and a hit on a Q handle of the same band starts a Q drag.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        isTouched = true;
        int mSta1 = 0, mSta2 = 0;
        double blk = DefaultBlockDiameter;
        if (isSupportMutiLine && activeLine == FFT_LINE.Right)
        {
            mSta1 = MaxBand;
            mSta2 = MaxBandX2;
        }
        else
        {
            mSta1 = 0;
            mSta2 = MaxBand;
        }

        for (int i = mSta1; i < mSta2; i++)
        {
            var fx = getBlockPosX(i);
            var fy = getBlockPosY(i);
            var ep = e.GetPosition(this);
            // Hit box is a square with half-side CaptureRadius around the handle center.
            if (Math.Abs(fx - ep.X) <= CaptureRadius && Math.Abs(fy - ep.Y) <= CaptureRadius)
            {
                Mouse.SetCursor(Cursors.Hand);
                PKMouseIndex = i >= MaxBand ? i - MaxBand : i;
                // MaxBand - 2 is 31, so grabbing HPF or LPF does not change which band shows Q
                // handles.
                if (PKMouseIndex >= 0 && PKMouseIndex < MaxBand - 2)
                {
                    activeSelectBlockIndex = PKMouseIndex;
                }

                onFFTMouseDownEvent?.Invoke(e.GetPosition(this), e);
                break;
            }
            else if (DrawQblock)
            {
                // Recomputes the Q handle centers with the same formula as
                // drawSquareQBlock_withLine, so the hit area matches what is drawn.
                double val1 = QShiftRatio * qIndexTemp[i];
                double txtCLeft = fx - blk / 2 - 2 - blk / 2 - val1;
                double txtCRight = fx + blk / 2 + 2 + blk / 2 + val1;
                if (Math.Abs(txtCLeft - ep.X) <= CaptureRadius && Math.Abs(fy - ep.Y) <= CaptureRadius)
                {
                    QMoveOrignal = MaxQvalue;
                    PKMouSelectingQindex = i >= MaxBand ? i - MaxBand : i;
                    break;
                }
                else if (Math.Abs(txtCRight - ep.X) <= CaptureRadius && Math.Abs(fy - ep.Y) <= CaptureRadius)
                {
                    QMoveOrignal = MaxQvalue + 1;
                    PKMouSelectingQindex = i >= MaxBand ? i - MaxBand : i;
                    Mouse.SetCursor(Cursors.Hand);
                    break;
                }
            }

            // Jumps from the last regular band to the HPF and LPF slots. With BandNumber 10, i
            // becomes 30 at 9, and the loop goes on with 31 and 32.
            if (i == BandNumber - 1 && i < HPFband - 1) i = HPFband - 1;
        }
    }

    /// <summary>
    /// Clears both grab indices and the touch flag. The up event and Redraw happen only when a
    /// handler is subscribed.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        isTouched = false;
        PKMouseIndex = -1;
        PKMouSelectingQindex = -1;
        Mouse.SetCursor(Cursors.None);
        if (onFFTMouseUpEvent != null)
        {
            onFFTMouseUpEvent(e.GetPosition(this), e);
            Redraw();
        }
    }

    /// <summary>
    /// Hover mode, when nothing is held, makes the handle under the pointer the active block. Drag
    /// mode turns the pointer position into table indices and raises onFFTMouseMoveEvent.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (!isTouched || (PKMouseIndex == -1 && PKMouSelectingQindex == -1))
        {
            int mSta1 = 0, mSta2 = 0;
            int icon;
            if (isSupportMutiLine && activeLine == FFT_LINE.Right)
            {
                // The right-line offset here is BandNumber, while OnMouseDown uses MaxBand.
                mSta1 = BandNumber;
                mSta2 = BandNumber * 2;
            }
            else
            {
                mSta1 = 0;
                mSta2 = BandNumber;
            }

            for (icon = mSta1; icon < mSta2; icon++)
            {
                var fx = getBlockPosX(icon);
                var fy = getBlockPosY(icon);
                var p = e.GetPosition(this);
                if (Math.Abs(fx - p.X) <= CaptureRadius && Math.Abs(fy - p.Y) <= CaptureRadius)
                {
                    Mouse.SetCursor(Cursors.Hand);
                    int index = icon >= BandNumber ? icon - BandNumber : icon;
                    if (index < 0 || index >= BandNumber) break;
                    activeSelectBlockIndex = index;
                    Redraw();
                    break;
                }
            }

            if (isHasHLPF)
            {
                for (icon = HPFband; icon <= LPFband; icon++)
                {
                    var fx = getBlockPosX(icon);
                    var fy = getBlockPosY(icon);
                    var p = e.GetPosition(this);
                    if (Math.Abs(fx - p.X) <= CaptureRadius && Math.Abs(fy - p.Y) <= CaptureRadius)
                    {
                        if (icon != HPFband && icon != LPFband) break;
                        activeSelectBlockIndex = icon;
                        Redraw();
                        break;
                    }
                }
            }
        }
        else
        {
            // A drag whose button was released outside the control ends here, since no mouse up
            // may have arrived.
            if (e.LeftButton == MouseButtonState.Released)
            {
                isTouched = false;
                PKMouseIndex = -1;
                PKMouSelectingQindex = -1;
                Mouse.SetCursor(Cursors.None);
                return;
            }

            Mouse.SetCursor(Cursors.Hand);
            var p = e.GetPosition(this);
            var px = p.X;
            var py = p.Y;
            if (PKMouseIndex >= 0)
            {
                var mFreq = fftScreenPosXToFreq(px);
                double gMaster = 0;
                if (isSupportMutiLine && activeLine == FFT_LINE.Right)
                    gMaster = masterGainII;
                else gMaster = masterGainI;

                // Removes the master gain, so the reported gain is the band's own gain, matching
                // how getBlockPosY adds it.
                var mGain = fftScreenY_ToLogValueY(py) - gMaster;

                var th1 = searchArray(EQconstaint.FreqTable, EQconstaint.FreqTableLength, mFreq);
                var th2 = searchArray(EQconstaint.EqGain, EQconstaint.GainTableLength, mGain);
                if (th1 >= 0 && th1 < EQconstaint.FreqTableLength)
                {
                    if (th2 >= 0 && th2 < EQconstaint.GainTableLength)
                    {
                        if (isHasHLPF)
                        {
                            // HPF and LPF drags always report the middle gain index, so only their
                            // frequency moves.
                            if (PKMouseIndex == HPFband || PKMouseIndex == LPFband)
                                th2 = HalfGain;
                        }

                        // -100 fills the Q slot, which never matches a Q index from limitQvalue (0
                        // to 100).
                        onFFTMouseMoveEvent?.Invoke(th1, th2, -100, PKMouseIndex,
                            e);
                    }
                }
            }

            if (PKMouSelectingQindex >= 0 && DrawQblock)
            {
                var PKMouseIndexR = PKMouSelectingQindex;
                if (activeLine == FFT_LINE.Right) PKMouseIndexR += MaxBand;
                var ritem = getBlockPosX(PKMouseIndexR);
                double _rX = 0;
                // The reference point sits BlockDiameter + 2 pixels left or right of the band
                // center, depending on which Q handle was grabbed.
                if (QMoveOrignal == MaxQvalue || QMoveOrignal == MaxQvalue + 1)
                {
                    if (QMoveOrignal == MaxQvalue)
                        _rX = ritem - BlockDiameter - 2;
                    else
                        _rX = ritem + BlockDiameter + 2;


                    // Moving outward gives the Q index. Example: right handle, center 200,
                    // BlockDiameter 10, so the reference is 212; pointer at 232 gives 20 / 0.4 =
                    // 50. Movement past the reference toward the center is cut to 0.
                    double mQ = (px - _rX) / QShiftRatio;
                    if (QMoveOrignal == MaxQvalue && mQ > 0) mQ = 0;
                    else if (QMoveOrignal == MaxQvalue + 1 && mQ < 0) mQ = 0;
                    mQ = Math.Abs(Math.Round(mQ));
                    var Qvalue = limitQvalue((int)mQ);
                    // -101 and -102 fill the frequency and gain slots, outside any table index
                    // range, so only Q is reported.
                    onFFTMouseMoveEvent?.Invoke(-101, -102,
                        Qvalue, PKMouSelectingQindex, e);
                }
            }
        }
    }

    /// <summary>
    /// Collapses each run of equal Y into its first and last points. Y values 5,5,5,6 keep points
    /// 0, 2 and 3. The final point is always kept, and fewer than two points give an empty array.
    /// </summary>
    public static Point[] ArrangeDrawPoint(Point[] src)
    {
        var result = new List<Point>();
        bool changed = true;
        int last = src.Length - 1;
        if (last < 1) return new Point[0];
        for (int i = 0; i < last; i++)
        {
            if (src[i].Y == src[i + 1].Y)
            {
                if (changed)
                {
                    result.Add(src[i]);
                    changed = false;
                }
            }
            else if (!changed)
            {
                result.Add(src[i]);
                changed = true;
            }
            else
            {
                result.Add(src[i]);
            }
        }

        result.Add(src[src.Length - 1]);
        return result.ToArray();
    }

    /// <summary>
    /// Edges count as inside, so points exactly on the border are kept.
    /// </summary>
    public bool isPointInRect(Point pt)
    {
        return pt.X >= 0 && pt.X <= ActualWidth && pt.Y >= 0 && pt.Y <= ActualHeight;
    }

    /// <summary>
    /// Maps -36 dB to the bottom and +36 dB to the top. With height 200, 12 dB gives 200 -
    /// 200*48/72 = 66.7.
    /// </summary>
    public double logValue_ToFFTScreenY(double y)
    {
        double h = ActualHeight;
        return h - h * (y + 36) / 72;
    }

    /// <summary>
    /// Float version used by CalcFFT for the 1024-point lines.
    /// </summary>
    public float FlogValue_ToFFTScreenY(float y)
    {
        float h = (float)ActualHeight;
        return h - h * (y + 36f) / 72f;
    }

    public double logValue_ToPHASEScreenY(double y)
    {
        double h = ActualHeight;
        return h - h * (y + 36) / 72;
    }

    /// <summary>
    /// Log position 233 maps to x 0 and 1016 maps to x ActualWidth; values in between scale
    /// linearly.
    /// </summary>
    public double logPosXToFFTScreenPos(double x)
    {
        return ActualWidth * (x - 233) / 783;
    }

    public float FlogPosXToFFTScreenPos(float x)
    {
        return (float)ActualWidth * (x - 233f) / 783f;
    }

    /// <summary>
    /// 24000 Hz maps to 1024. 1000 Hz gives 3 / 4.38 * 1024, about 701, which is screen x 468 at
    /// width 783.
    /// </summary>
    public static double freqToLogPosX(double freq)
    {
        return Math.Log10(freq) / Math.Log10(24000) * 1024;
    }

    public double getBlockPosX(int eindex)
    {
        return freqToFFTScreenPosX(FreqTemp[eindex]);
    }

    /// <summary>
    /// Indices 33 and up use the second channel's master gain.
    /// </summary>
    public double getBlockPosY(int eindex)
    {
        double gMaster = masterGainI;
        if (eindex >= 33) gMaster = masterGainII;
        return logValue_ToFFTScreenY(GainTemp[eindex] + gMaster);
    }

    public double freqToFFTScreenPosX(double freq)
    {
        return logPosXToFFTScreenPos(freqToLogPosX(freq));
    }

    /// <summary>
    /// Inverse of freqToFFTScreenPosX, used to turn a dragged x back into Hz.
    /// </summary>
    public double fftScreenPosXToFreq(double x)
    {
        return logPosX_ToFreq(fftScreenPosX_ToLogPosX(x));
    }

    public static double logPosX_ToFreq(double screen)
    {
        return Math.Pow(10, screen / 1024 * Math.Log10(24000));
    }

    public double fftScreenPosX_ToLogPosX(double x)
    {
        double w = ActualWidth;
        return x * 783 / w + 233;
    }

    /// <summary>
    /// Inverse of logValue_ToFFTScreenY. y 0 gives +36 and y equal to the height gives -36.
    /// </summary>
    public double fftScreenY_ToLogValueY(double y)
    {
        double h = ActualHeight;
        return (h - y) * 72 / h - 36;
    }

    /// <summary>
    /// Keeps a Q index between 0 and MaxQvalue, 100.
    /// </summary>
    public int limitQvalue(int newvalue)
    {
        return Math.Max(0, Math.Min(MaxQvalue, newvalue));
    }

    /// <summary>
    /// Binary search over an ascending table. It returns the exact index on a match, otherwise the
    /// final low bound: for {1,2,4,8}, 5 gives 3 and 3 gives 2. Values past either end give 0 or
    /// length - 1, and an empty table gives 0.
    /// </summary>
    public int searchArray(double[] buf, int length, double mvalue)
    {
        int mid;
        int low = 0;
        int high = length - 1;
        while (low < high)
        {
            mid = (low + high) / 2;
            if (buf[mid] < mvalue) low = mid + 1;
            else if (buf[mid] > mvalue) high = mid - 1;
            else return mid;
        }

        return low;
    }
}
