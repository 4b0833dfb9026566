/*
 * Draws a device's signal path as up to four columns of rounded blocks, from left to right: input
 * ports, DSP inputs, DSP outputs and output ports, with empty columns left out. Six DrawingVisuals
 * live in a VisualCollection that the visual-child overrides expose. The hdr/port constructor
 * loads the block colours from the theme, counts the non-empty columns in AddLayer, then calls
 * RebuildLayers. RebuildLayers runs again on every size change: it places the columns across
 * ActualWidth, has CalculateRecPoint space each column's blocks down ActualHeight, and redraws
 * each column's visual.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using DSP.Controls.Themes;

using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device;

public class RoutingMap : FrameworkElement
{
    VisualCollection? visuals;

    /// <summary>
    /// The layers are added to visuals in this order, so backgroundLayer is drawn beneath the rest.
    /// </summary>
    DrawingVisual backgroundLayer = new DrawingVisual();
    DrawingVisual connectionLayer = new DrawingVisual();
    DrawingVisual InputPortLayer = new DrawingVisual();
    DrawingVisual OutputPortLayer = new DrawingVisual();
    DrawingVisual InputDSPlayer = new DrawingVisual();
    DrawingVisual OutputDSPlayer = new DrawingVisual();

    SolidColorBrush bruInputPort = new SolidColorBrush();
    SolidColorBrush bruOutputPort = new SolidColorBrush();
    SolidColorBrush bruInputDSP = new SolidColorBrush();
    SolidColorBrush bruOutputDSP = new SolidColorBrush();

    public tag_module_header moddata;
    public tag_Device_Port portdata;

    /// <summary>
    /// Top-left corner of each block in a column, filled by CalculateRecPoint. Each array has 32
    /// entries, so a column's count must be at most 32.
    /// </summary>
    Point[] recInputPort = new Point[32];
    Point[] recInputDSP = new Point[32];
    Point[] recOutputDSP = new Point[32];
    Point[] recOutputPort = new Point[32];

    int BlockHeight = 62;
    int BlockWidth = 250;

    int roundness = 5;

    /// <summary>
    /// Number of non-empty columns, from 0 to 4.
    /// </summary>
    int TotalLayer;
    /// <summary>
    /// Column cursor that CalculateRecPoint uses as its index into LayerPosX, moving one step for
    /// each non-empty column.
    /// </summary>
    int CurrentBlock;
    /// <summary>
    /// Left edge X of each non-empty column, sized by AddLayer and filled by RebuildLayers.
    /// </summary>
    int[] LayerPosX;

    /// <summary>
    /// This constructor counts no layers, so TotalLayer stays 0 and RebuildLayers returns before
    /// drawing anything.
    /// </summary>
    public RoutingMap()
    {

        visuals = new VisualCollection(this);
    }
    public RoutingMap(tag_module_header hdr, tag_Device_Port port)
    {
        // FindResource throws when a key is missing, and each result is cast to Color, so the
        // theme must define these four keys as colours.
        Resources.Clear();
        Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        bruInputPort.Color = (Color)Application.Current.FindResource("BlockPORTinput");
        bruOutputPort.Color = (Color)Application.Current.FindResource("BlockPORToutput");
        bruInputDSP.Color = (Color)Application.Current.FindResource("BlockDSPinput");
        bruOutputDSP.Color = (Color)Application.Current.FindResource("BlockDSPoutput");

        moddata = hdr;
        portdata = port;

        // AddLayer must run before RebuildLayers, because it sizes LayerPosX.
        visuals = new VisualCollection(this);
        MouseDown += RoutingMap_MouseDown;
        AddLayer();
        RebuildLayers();
    }

    private void RoutingMap_MouseDown(object? sender, MouseButtonEventArgs e)
    {

    }

    // Provide a required override for the VisualChildrenCount property.
    protected override int VisualChildrenCount
    {
        get { return visuals.Count; }
    }

    // Provide a required override for the GetVisualChild method.
    protected override Visual GetVisualChild(int index)
    {
        if (index < 0 || index >= visuals.Count)
        {
            throw new ArgumentOutOfRangeException();
        }

        return visuals[index];
    }

    /// <summary>
    /// The layout depends on ActualWidth and ActualHeight, so every size change repositions and
    /// redraws all blocks.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        RebuildLayers();
    }

    private void AddLayer()
    {
        TotalLayer = 0;
        if (portdata.TotalInputPort > 0) TotalLayer++;
        if (portdata.DSPinputNum > 0) TotalLayer++;
        if (portdata.DSPoutputNum > 0) TotalLayer++;
        if (portdata.TotalOutputPort > 0) TotalLayer++;

        LayerPosX = new int[TotalLayer];

        visuals.Clear();
        visuals.Add(backgroundLayer);
        visuals.Add(connectionLayer);
        visuals.Add(InputPortLayer);
        visuals.Add(OutputPortLayer);
        visuals.Add(InputDSPlayer);
        visuals.Add(OutputDSPlayer);
    }

    private void RebuildLayers()
    {
        // With three or four columns, each outer column gets a fixed slot of BlockWidth plus 30 on
        // each side, and the middle columns split the rest evenly, each centred in its share. At
        // width 1200 with four columns, the slot is 310 and the remainder is 580/2 = 290, which
        // gives X = 30, 330, 620 and 920.
        if (TotalLayer > 2)
        {
            int xtab = 30;

            int firstColWidth = BlockWidth + (xtab * 2);

            int TheRest = (int)this.ActualWidth - firstColWidth - firstColWidth;
            TheRest = TheRest / (TotalLayer - 2);


            LayerPosX[0] = xtab;
            LayerPosX[TotalLayer - 1] = ((int)this.ActualWidth - firstColWidth) + (xtab);

            for (int i = 1; i < (TotalLayer - 1); i++)
            {
                LayerPosX[i] = (firstColWidth) + ((i - 1) * TheRest) + (TheRest / 2) - (BlockWidth / 2);
            }
        }
        else if (TotalLayer > 1)
        {
            // With two columns, each block is centred in its half: at width 1200 the positions are
            // (600 - 250)/2 = 175 and 175 + 600 = 775.
            LayerPosX[0] = (int)this.ActualWidth / 2;
            LayerPosX[0] = (LayerPosX[0] - BlockWidth) / 2;
            LayerPosX[1] = LayerPosX[0] + ((int)this.ActualWidth / 2);

        }
        else if (TotalLayer > 0)
        {
            // A single column is centred; at width 1200 it sits at X = 475.
            LayerPosX[0] = ((int)this.ActualWidth - BlockWidth) / 2;
        }
        else
            return;

        // The Y positions must be ready first, because the Update methods read the rec arrays.
        CalculateRecPoint();

        CurrentBlock = 0;
        if (portdata.TotalInputPort > 0)
            UpdateInputPortLayer();
        if (portdata.DSPinputNum > 0)
            UpdateInputDSPlayer();
        if (portdata.DSPoutputNum > 0)
            UpdateOutputDSPlayer();
        if (portdata.TotalOutputPort > 0)
            UpdateOutputPortLayer();
    }

    /// <summary>
    /// In each non-empty column, blocks start at Y = space and step by BlockHeight + space, where
    /// space is half of (ActualHeight / count, truncated to int, minus BlockHeight). At height 600
    /// with 4 blocks, space is (150 - 62)/2 = 44, so Y = 44, 150, 256 and 362.
    /// </summary>
    private void CalculateRecPoint()
    {
        int space = 0;
        Point oriPoint;
        oriPoint = new Point();
        CurrentBlock = 0;

        if (portdata.TotalInputPort > 0)
        {
            space = (int)(this.ActualHeight / portdata.TotalInputPort) - BlockHeight;
            space /= 2;
            oriPoint = new Point(LayerPosX[CurrentBlock], space);
            for (int i = 0; i < portdata.TotalInputPort; i++)
            {
                recInputPort[i] = oriPoint;
                oriPoint.Y = oriPoint.Y + BlockHeight + space;
            }
            CurrentBlock++;
        }

        if (portdata.DSPinputNum > 0)
        {
            space = (int)(this.ActualHeight / portdata.DSPinputNum) - BlockHeight;
            space /= 2;
            oriPoint = new Point(LayerPosX[CurrentBlock], space);
            for (int i = 0; i < portdata.DSPinputNum; i++)
            {
                recInputDSP[i] = oriPoint;
                oriPoint.Y = oriPoint.Y + BlockHeight + space;
            }
            CurrentBlock++;
        }

        if (portdata.DSPoutputNum > 0)
        {
            space = (int)(this.ActualHeight / portdata.DSPoutputNum) - BlockHeight;
            space /= 2;
            oriPoint = new Point(LayerPosX[CurrentBlock], space);
            for (int i = 0; i < portdata.DSPoutputNum; i++)
            {
                recOutputDSP[i] = oriPoint;
                oriPoint.Y = oriPoint.Y + BlockHeight + space;
            }
            CurrentBlock++;
        }

        if (portdata.TotalOutputPort > 0)
        {
            space = (int)(this.ActualHeight / portdata.TotalOutputPort) - BlockHeight;
            space /= 2;
            oriPoint = new Point(LayerPosX[CurrentBlock], space);
            for (int i = 0; i < portdata.TotalOutputPort; i++)
            {
                recOutputPort[i] = oriPoint;
                oriPoint.Y = oriPoint.Y + BlockHeight + space;
            }
        }

    }

    private void UpdateInputPortLayer()
    {
        // RenderOpen replaces the visual's previous drawing, so each rebuild redraws the blocks
        // instead of stacking new shapes on old ones.
        using (DrawingContext dc = InputPortLayer.RenderOpen())
        {
            Rect rec;
            for (int i = 0; i < portdata.TotalInputPort; i++)
            {
                rec = new Rect(recInputPort[i].X, recInputPort[i].Y, BlockWidth, BlockHeight);
                dc.DrawRoundedRectangle(bruInputPort,
                    null, rec, roundness, roundness);
            }
        }
        CurrentBlock++;
    }

    private void UpdateInputDSPlayer()
    {

        using (DrawingContext dc = InputDSPlayer.RenderOpen())
        {
            Rect rec;
            for (int i = 0; i < portdata.DSPinputNum; i++)
            {
                rec = new Rect(recInputDSP[i].X, recInputDSP[i].Y, BlockWidth, BlockHeight);
                dc.DrawRoundedRectangle(bruInputDSP,
                    null, rec, roundness, roundness);
            }
        }
        CurrentBlock++;
    }

    private void UpdateOutputDSPlayer()
    {
        using (DrawingContext dc = OutputDSPlayer.RenderOpen())
        {
            Rect rec;
            for (int i = 0; i < portdata.DSPoutputNum; i++)
            {
                rec = new Rect(recOutputDSP[i].X, recOutputDSP[i].Y, BlockWidth, BlockHeight);
                dc.DrawRoundedRectangle(bruOutputDSP,
                    null, rec, roundness, roundness);
            }
        }
        CurrentBlock++;
    }

    private void UpdateOutputPortLayer()
    {
        using (DrawingContext dc = OutputPortLayer.RenderOpen())
        {
            Rect rec;
            for (int i = 0; i < portdata.TotalOutputPort; i++)
            {
                rec = new Rect(recOutputPort[i].X, recOutputPort[i].Y, BlockWidth, BlockHeight);
                dc.DrawRoundedRectangle(bruOutputPort,
                    null, rec, roundness, roundness);
            }
        }
    }

}
