/*
 * Draws a network map with one DnetDevice block for each entry in Dnet.DnetDevices on the grdDnet
 * grid, plus one line for each receive channel. Each line runs from a source device's transmit row
 * on its right edge to the receiving device's row on its left edge. Dnet.evnDnetData events reach
 * DnetResponse, which calls UpdateBlock to keep the blocks in step with Dnet.DnetDevices and
 * ArrangeLine to rebuild the lines. Dragging a block's header moves it and stores its position,
 * while dragging from a channel row to a channel row on a block sends a subscription through
 * Dnet.dnet_Set_Subscription. Each line keeps its endpoints in its Uid as source device, source
 * channel, target device and target channel indices.
 */
using SyvoRio.lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// DnetMAP.xaml 的互動邏輯
    /// </summary>
    public partial class DnetMAP : UserControl
    {
        /// <summary>
        /// Blocks are indexed like Dnet.DnetDevices, so slot i shows device i; a slot may stay null
        /// while DeviceNum still counts it.
        /// </summary>
        private DnetDevice[] devDNET = new DnetDevice[0];
        private int DeviceNum = 0;

        /// <summary>
        /// When false, DnetResponse ignores every Dnet event, so the blocks and lines stop
        /// following device changes.
        /// </summary>
        public bool formEnable = true;

        /// <summary>
        /// This rubber-band line is shown only while dragging from a channel row; it is added to
        /// grdDnet on press and removed on release.
        /// </summary>
        private Line tmpLine = new Line();
        /// <summary>
        /// Holds one line for each receive channel of every device, in device order starting at
        /// each block's rxOffset; a line whose Uid is "--" is kept hidden.
        /// </summary>
        private Line[] subLine = new Line[0];
        public event ToolsCommand evnTools;

        private const byte ColorAlpha = 255;
        private Color DragLineBrush;
        private Color[] SourceLineBrush;

        /// <summary>
        /// Holds the index of the pressed block, or -1 when no press is active; the move and
        /// release handlers branch on it.
        /// </summary>
        private int isMouseDown = -1;
        /// <summary>
        /// Side where the press began: NONE means the header was grabbed and the block moves, while
        /// LEFT or RIGHT starts a connection drag.
        /// </summary>
        private IOside ioMouseDown = IOside.NONE;
        private int chMouseDown = -1;
        private bool isFrmLoaded = false;
        /// <summary>
        /// Counts the lines in subLine that exist and sit in grdDnet; only ArrangeLine raises it,
        /// and ClearDevice and a shrinking UpdateBlock reset it to zero.
        /// </summary>
        private int currentLine = 0;

        /// <summary>
        /// These give the channel row pitch and the header height above the first row; line ends
        /// and hit tests both use Y = pos.Y + 45 + ch * 16, so for a block at pos.Y 100, channel 3
        /// lies at 193.
        /// </summary>
        private int txtBlockHeight = 16;
        private int HeaderHeight = 45;

        /// <summary>
        /// Holds the last pointer position seen while a block is moved; it is updated on each move
        /// so the block follows step-by-step deltas.
        /// </summary>
        private Point MouseDownPoint;

        private IOside mouseOverSide = IOside.NONE;
        private int mouseOverCH = -1;
        /// <summary>
        /// Index of the block currently showing a hover highlight, or -1; the mouse handlers clear
        /// that highlight before picking a new block.
        /// </summary>
        private int mouseOverDev = -1;

        public DnetMAP()
        {
            InitializeComponent();
            // Subscribes to a static event, so every Dnet change reaches DnetResponse.
            Dnet.evnDnetData += new Dnet.NotifyDnetData(DnetResponse);
            // The colours must exist before tmpLine takes DragLineBrush as its stroke.
            CreateLineColor();

            tmpLine = new Line();
            tmpLine.Stroke = new SolidColorBrush(DragLineBrush);
            tmpLine.StrokeThickness = 3;
            tmpLine.Visibility = System.Windows.Visibility.Collapsed;
        }


        /// <summary>
        /// isFrmLoaded is set first because ArrangeLine does nothing until it is true; blocks are
        /// placed before lines so the line ends use the new positions.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isFrmLoaded = true;
            ArrangeBlock();
            ArrangeLine();
        }

        /// <summary>
        /// Drops every block and line and empties grdDnet, which also removes tmpLine if it is
        /// present; the next UpdateBlock sees DeviceNum 0 and builds all blocks again.
        /// </summary>
        public void ClearDevice()
        {
            DeviceNum = 0;
            devDNET = new DnetDevice[0];
            subLine = new Line[0];
            currentLine = 0;
            mouseOverDev = -1;
            grdDnet.Children.Clear();
        }

        private void CreateLineColor()
        {
            DragLineBrush = Color.FromArgb(ColorAlpha, 255, 255, 255);
            // Colours are picked per device in ArrangeLine and repeat from the start of this
            // table after the 33rd device.
            SourceLineBrush = new Color[33];
            SourceLineBrush[0] = Color.FromArgb(ColorAlpha, 255, 50, 50);
            SourceLineBrush[1] = Color.FromArgb(ColorAlpha, 0, 140, 255);
            SourceLineBrush[2] = Color.FromArgb(ColorAlpha, 255, 202, 50);
            SourceLineBrush[3] = Color.FromArgb(ColorAlpha, 255, 0, 255);
            SourceLineBrush[4] = Color.FromArgb(ColorAlpha, 28, 255, 97);
            SourceLineBrush[5] = Color.FromArgb(ColorAlpha, 58, 110, 165);
            SourceLineBrush[6] = Color.FromArgb(ColorAlpha, 255, 100, 100);
            SourceLineBrush[7] = Color.FromArgb(ColorAlpha, 50, 255, 180);
            SourceLineBrush[8] = Color.FromArgb(ColorAlpha, 100, 100, 227);
            SourceLineBrush[9] = Color.FromArgb(ColorAlpha, 233, 100, 100);
            SourceLineBrush[10] = Color.FromArgb(ColorAlpha, 233, 252, 227);
            SourceLineBrush[11] = Color.FromArgb(ColorAlpha, 140, 252, 227);
            SourceLineBrush[12] = Color.FromArgb(ColorAlpha, 110, 110, 227);
            SourceLineBrush[13] = Color.FromArgb(ColorAlpha, 233, 25, 227);
            SourceLineBrush[14] = Color.FromArgb(ColorAlpha, 233, 252, 30);
            SourceLineBrush[15] = Color.FromArgb(ColorAlpha, 233, 252, 227);
            SourceLineBrush[16] = Color.FromArgb(ColorAlpha, 20, 252, 227);
            SourceLineBrush[17] = Color.FromArgb(ColorAlpha, 100, 252, 100);
            SourceLineBrush[18] = Color.FromArgb(ColorAlpha, 233, 100, 227);
            SourceLineBrush[19] = Color.FromArgb(ColorAlpha, 233, 252, 50);
            SourceLineBrush[20] = Color.FromArgb(ColorAlpha, 233, 140, 227);
            SourceLineBrush[21] = Color.FromArgb(ColorAlpha, 140, 50, 227);
            SourceLineBrush[22] = Color.FromArgb(ColorAlpha, 233, 70, 100);
            SourceLineBrush[23] = Color.FromArgb(ColorAlpha, 90, 252, 30);
            SourceLineBrush[24] = Color.FromArgb(ColorAlpha, 233, 30, 100);
            SourceLineBrush[25] = Color.FromArgb(ColorAlpha, 100, 200, 227);
            SourceLineBrush[26] = Color.FromArgb(ColorAlpha, 100, 50, 100);
            SourceLineBrush[27] = Color.FromArgb(ColorAlpha, 233, 90, 227);
            SourceLineBrush[28] = Color.FromArgb(ColorAlpha, 233, 252, 90);
            SourceLineBrush[29] = Color.FromArgb(ColorAlpha, 90, 252, 227);
            SourceLineBrush[30] = Color.FromArgb(ColorAlpha, 233, 252, 227);
            SourceLineBrush[31] = Color.FromArgb(ColorAlpha, 28, 163, 97);
            SourceLineBrush[32] = Color.FromArgb(ColorAlpha, 0, 255, 0);

        }

        /// <summary>
        /// Refreshes each existing block one after another and skips null slots; because the method
        /// is async void, callers cannot wait for it to finish.
        /// </summary>
        public async void UpdateBlockData()
        {
            for (int loop1 = 0; loop1 < DeviceNum; loop1++)
            {
                if (devDNET[loop1] != null)
                    await devDNET[loop1].UpdateDevice();
            }
        }

        /// <summary>
        /// Makes the same sequential, null-skipping pass as UpdateBlockData, but for the level
        /// meters.
        /// </summary>
        public async void UpdateVU()
        {
            for (int loop1 = 0; loop1 < DeviceNum; loop1++)
            {
                if (devDNET[loop1] != null)
                    await devDNET[loop1].UpdateVU();
            }
        }

        /// <summary>
        /// Brings the blocks in line with Dnet.DnetDevices and returns true when the block set
        /// changed or a missing block was created, which tells DnetResponse to lay out again.
        /// Dispatcher.Invoke waits for each lambda, so every lambda sees the loop index of its own
        /// iteration.
        /// </summary>
        public bool UpdateBlock()
        {
            int _count = Dnet.DnetDevices.Length;
            bool add = false;

            if (_count != DeviceNum)
            {
                // When devices disappear, the surplus blocks are removed along with every line,
                // because line slots follow rxOffset values that shift with the device list;
                // ArrangeLine recreates the lines later.
                if (_count < DeviceNum)
                {
                    Dispatcher.Invoke(() =>
                    {
                        for (int loop1 = _count; loop1 < DeviceNum; loop1++)
                        {
                            if (devDNET[loop1] != null)
                                grdDnet.Children.Remove(devDNET[loop1]);
                        }
                        for (int loop1 = 0; loop1 < currentLine; loop1++)
                            grdDnet.Children.Remove(subLine[loop1]);
                        subLine = new Line[0];
                        currentLine = 0;
                        mouseOverDev = -1;
                    });
                }
                // Growing keeps the existing blocks; each new slot gets a block wired to the press
                // handlers, and its device is marked CREATED_FORM. With 3 blocks known and 5
                // devices reported, blocks 3 and 4 are created.
                Array.Resize(ref devDNET, _count);
                for (int loop1 = DeviceNum; loop1 < _count; loop1++)
                {
                    Dispatcher.Invoke(() =>
                    {
                        devDNET[loop1] = new DnetDevice(loop1);
                        devDNET[loop1].evnMouseDown += dev_evnMouseDown;
                        devDNET[loop1].evnMouseUp += dev_evnMouseUP;
                        grdDnet.Children.Add(devDNET[loop1]);
                        devDNET[loop1].UpdateDevice(loop1);
                        Dnet.DnetDevices[loop1].Status = DeviceStatus.CREATED_FORM;
                    });


                }
                DeviceNum = _count;
                add = true;
            }
            else
            {
                // When the count is unchanged, only devices flagged DEVICE_UPDATED are refreshed
                // and then marked CREATED_FORM.
                for (int loop1 = 0; loop1 < DeviceNum; loop1++)
                {
                    if (Dnet.DnetDevices[loop1].Status == DeviceStatus.DEVICE_UPDATED)
                    {

                        if (devDNET[loop1] != null)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                devDNET[loop1].UpdateDevice(loop1);
                            });

                            Dnet.DnetDevices[loop1].Status = DeviceStatus.CREATED_FORM;
                        }
                        else
                        {
                            // A missing block is created here without UpdateDevice and its status
                            // stays DEVICE_UPDATED, so the next call finds the block and refreshes
                            // it.
                            Dispatcher.Invoke(() =>
                            {
                                devDNET[loop1] = new DnetDevice(loop1);
                                devDNET[loop1].evnMouseDown += dev_evnMouseDown;
                                devDNET[loop1].evnMouseUp += dev_evnMouseUP;
                                grdDnet.Children.Add(devDNET[loop1]);
                                return;
                            });


                            add = true;

                        }



                    }

                }
            }
            return add;

        }

        /// <summary>
        /// A device with a stored position gets that position, scaled by TConvert.percent against
        /// the grid's actual size; the other blocks flow left to right with 10-pixel gaps. Null
        /// slots and devices without a ConstName are left where they are.
        /// </summary>
        public void ArrangeBlock()
        {
            double lastWidth = 0;
            double lastHeight = 0;
            double horizontalGap = 10;
            double verticalGap = 10;

            for (int loop1 = 0; loop1 < DeviceNum; loop1++)
            {
                if (devDNET[loop1] != null && Dnet.DnetDevices[loop1].ConstName != null && !(Dnet.DnetDevices[loop1].ConstName == ""))
                {
                    tag_Point GetPos = new tag_Point(0, 0);
                    if (Dnet.DnetDevices[loop1].DevicePosID >= 0)
                    {
                        GetPos = Dnet.GetPos(Dnet.DnetDevices[loop1].DevicePosID);
                    }

                    // A stored X or Y of zero or less counts as no saved position, so that block
                    // joins the flow layout.
                    if (GetPos.X > 0 && GetPos.Y > 0)
                    {
                        double perX = TConvert.percent(GetPos.X, grdDnet.ActualWidth);
                        double perY = TConvert.percent(GetPos.Y, grdDnet.ActualHeight);

                        devDNET[loop1].MoveDevice(perX, perY);

                    }
                    else
                    {
                        devDNET[loop1].MoveDevice(lastWidth + horizontalGap, lastHeight + verticalGap);
                        lastWidth = devDNET[loop1].endPos.X;
                        // Wraps when another block as wide as this one would pass the grid's right
                        // edge; the next flowing block then starts back at the left.
                        if (lastWidth + (devDNET[loop1].endPos.X - devDNET[loop1].pos.X) > grdDnet.ActualWidth)
                        {
                            lastWidth = 0;
                            lastHeight += devDNET[loop1].endPos.Y + verticalGap;
                        }
                    }

                }

            }

        }

        /// <summary>
        /// Rebuilds the connection lines from each device's receive channel data and redraws them
        /// all; it does nothing before the control is loaded.
        /// </summary>
        public void ArrangeLine()
        {
            if (isFrmLoaded == false)
                return;

            // rxOffset is the running total of receive channels: with rxNum 4, 2 and 8 the offsets
            // are 0, 4 and 6, and 14 lines are needed.
            int LineCount = 0;
            for (int loop1 = 0; loop1 < DeviceNum; loop1++)
            {
                devDNET[loop1].rxOffset = LineCount;
                LineCount += devDNET[loop1].rxNum;
            }

            // Lines are only ever added here, never removed, and each new one starts hidden with
            // Uid "--". Colours are set per receiving device, so every line into block 1 takes the
            // second table colour.
            if (currentLine < LineCount)
            {
                Array.Resize<Line>(ref subLine, LineCount);

                for (int loop1 = currentLine; loop1 < LineCount; loop1++)
                {
                    subLine[loop1] = new Line();
                    subLine[loop1].StrokeThickness = 3;
                    subLine[loop1].Opacity = 0.5;
                    subLine[loop1].Visibility = System.Windows.Visibility.Collapsed;
                    subLine[loop1].Uid = "--";
                    grdDnet.Children.Add(subLine[loop1]);
                }
                currentLine = LineCount;

                int colorIndex = 0;
                int offset = 0;
                for (int loop1 = 0; loop1 < DeviceNum; loop1++)
                {
                    for (int loop2 = 0; loop2 < devDNET[loop1].rxNum; loop2++)
                    {
                        subLine[offset].Stroke = new SolidColorBrush(SourceLineBrush[colorIndex % SourceLineBrush.Length]);
                        offset++;
                    }
                    colorIndex++;
                }
            }

            // Each receive channel that names a source device gets a Uid made of the source index,
            // the transmit channel index, its own device index and its channel. If the source
            // device or channel name is not found, the Uid keeps its previous value.
            for (int loop1 = 0; loop1 < DeviceNum; loop1++)
            {
                for (int loop2 = 0; loop2 < devDNET[loop1].rxNum; loop2++)
                {
                    if (devDNET[loop1].rxOffset + loop2 < currentLine)
                    {
                        if (Dnet.DnetDevices[loop1].rxChanData[loop2].ReciveDevice != "")
                        {
                            int devID = Dnet.SearchDeviceName(Dnet.DnetDevices[loop1].rxChanData[loop2].ReciveDevice);
                            if (devID >= 0)
                            {

                                int chID = Dnet.SearchTXchName(devID, Dnet.DnetDevices[loop1].rxChanData[loop2].ReciveFromCH);
                                if (chID >= 0)
                                {
                                    subLine[devDNET[loop1].rxOffset + loop2].Uid = devID.ToString() + "-" + chID.ToString() + "-" + loop1.ToString() + "-" + loop2.ToString();
                                }
                            }
                        }
                        else
                        {
                            // An empty source name marks the line as unused, so DrawLine hides it.
                            subLine[devDNET[loop1].rxOffset + loop2].Uid = "--";

                        }
                    }
                }
            }

            // DrawLine then recomputes the end points of every line from the new Uids.
            DrawLine();

        }

        /// <summary>
        /// Places every used line from the source block's right edge at its transmit row to the
        /// target block's left edge at its receive row. A Uid of "2-1-0-3" runs from block 2 row 1
        /// to block 0 row 3.
        /// </summary>
        private void DrawLine()
        {
            for (int loop1 = 0; loop1 < currentLine; loop1++)
            {
                if (subLine[loop1].Uid == "--")
                {
                    subLine[loop1].Visibility = System.Windows.Visibility.Collapsed;
                    continue;
                }

                string[] DevInfo = subLine[loop1].Uid.Split('-');
                int sourceDevID = int.Parse(DevInfo[0]);
                int sourceChID = int.Parse(DevInfo[1]);
                int targetDevID = int.Parse(DevInfo[2]);
                int targetChID = int.Parse(DevInfo[3]);

                subLine[loop1].X1 = devDNET[sourceDevID].endPos.X;
                subLine[loop1].Y1 = devDNET[sourceDevID].pos.Y + HeaderHeight + sourceChID * txtBlockHeight;

                subLine[loop1].X2 = devDNET[targetDevID].pos.X;
                subLine[loop1].Y2 = devDNET[targetDevID].pos.Y + HeaderHeight + targetChID * txtBlockHeight;
                subLine[loop1].Visibility = System.Windows.Visibility.Visible;

            }


        }

        /// <summary>
        /// Uses the same geometry as DrawLine but only moves lines that touch devID, so dragging a
        /// block updates just its own lines.
        /// </summary>
        private void DrawLine(int devID)
        {
            for (int loop1 = 0; loop1 < currentLine; loop1++)
            {
                if (subLine[loop1].Uid == "--")
                {
                    subLine[loop1].Visibility = System.Windows.Visibility.Collapsed;
                    continue;
                }

                string[] DevInfo = subLine[loop1].Uid.Split('-');
                int sourceDevID = int.Parse(DevInfo[0]);
                int sourceChID = int.Parse(DevInfo[1]);
                int targetDevID = int.Parse(DevInfo[2]);
                int targetChID = int.Parse(DevInfo[3]);

                if (sourceDevID == devID || targetDevID == devID)
                {
                    subLine[loop1].X1 = devDNET[sourceDevID].endPos.X;
                    subLine[loop1].Y1 = devDNET[sourceDevID].pos.Y + HeaderHeight + sourceChID * txtBlockHeight;

                    subLine[loop1].X2 = devDNET[targetDevID].pos.X;
                    subLine[loop1].Y2 = devDNET[targetDevID].pos.Y + HeaderHeight + targetChID * txtBlockHeight;
                    subLine[loop1].Visibility = System.Windows.Visibility.Visible;

                }
            }
        }

        /// <summary>
        /// Removes and re-adds every line so the lines follow the blocks in grdDnet.Children; with
        /// equal ZIndex a later child of a WPF panel renders on top, so the lines stay visible over
        /// newly added blocks.
        /// </summary>
        private void ReDrawLine()
        {
            for (int loop1 = 0; loop1 < currentLine; loop1++)
            {
                grdDnet.Children.Remove(subLine[loop1]);
            }
            for (int loop1 = 0; loop1 < currentLine; loop1++)
            {
                grdDnet.Children.Add(subLine[loop1]);
            }
        }

        /// <summary>
        /// Handles a Dnet event for device devID; changes to the grid go through Dispatcher.Invoke.
        /// </summary>
        private void DnetResponse(DeviceStatus sta, int devID)
        {
            if (formEnable == false)
                return;

            if (sta == DeviceStatus.SUB_LIST_UPDATED)
            {

                // Only a changed block set triggers a subscription query with transmit channel
                // names requested, a fresh layout and restacked lines, after which
                // CheckList.CreateUI is set for devID.
                if (UpdateBlock() == true)
                {
                    Dnet.GetTXchannelName = true;
                    Dnet.dnet_subscription_query(devID);

                    Dispatcher.Invoke(() =>
                    {
                        ArrangeBlock();
                        ReDrawLine();
                        return;
                    });
                    Dnet.DnetDevices[devID].CheckList.CreateUI = true;
                }
            }
            else if (sta == DeviceStatus.DEVICE_UPDATED)
            {

                UpdateBlock();

            }
            else if (DeviceStatus.REMOTE_CHANGED == sta)
            {
                // A channel name change refreshes the block's labels and rebuilds the lines,
                // because lines are matched by device and channel names; REMOTE_CHANGED also
                // clears Dnet.CreateDnetUI.
                devDNET[devID].UpdateCHname();

                Dispatcher.Invoke(() =>
                {
                    ArrangeLine();
                    return;
                });

                Dnet.CreateDnetUI = false;
            }
            else if (DeviceStatus.LOCAL_CHANGED == sta)
            {
                devDNET[devID].UpdateCHname();
                Dispatcher.Invoke(() =>
                {
                    ArrangeLine();
                    return;
                });

            }

        }

        /// <summary>
        /// A block calls this when pressed on its header (side NONE) or on a channel row. For a row
        /// press, the rubber-band line starts at the left edge for LEFT or the right edge for
        /// RIGHT, at that row's height, with zero length until the pointer moves.
        /// </summary>
        private void dev_evnMouseDown(int id, IOside side, int ch)
        {
            isMouseDown = id;
            ioMouseDown = side;
            chMouseDown = ch;
            MouseDownPoint = Mouse.GetPosition(this);
            if (side == IOside.NONE)
            {

            }
            else if (side == IOside.LEFT)
            {
                tmpLine.Visibility = System.Windows.Visibility.Visible;
                tmpLine.X1 = devDNET[id].pos.X;
                tmpLine.Y1 = devDNET[id].pos.Y + HeaderHeight + ch * txtBlockHeight;
                tmpLine.X2 = tmpLine.X1;
                tmpLine.Y2 = tmpLine.Y1;
                if (grdDnet.Children.Contains(tmpLine) == false)
                    grdDnet.Children.Add(tmpLine);
            }
            else if (side == IOside.RIGHT)
            {
                tmpLine.Visibility = System.Windows.Visibility.Visible;
                tmpLine.X1 = devDNET[id].endPos.X;
                tmpLine.Y1 = devDNET[id].pos.Y + HeaderHeight + ch * txtBlockHeight;
                tmpLine.X2 = tmpLine.X1;
                tmpLine.Y2 = tmpLine.Y1;

                if (grdDnet.Children.Contains(tmpLine) == false)
                    grdDnet.Children.Add(tmpLine);
            }

        }

        /// <summary>
        /// The block's own release only hides and detaches the rubber-band line; connecting and
        /// saving happen in UserControl_MouseUp.
        /// </summary>
        private void dev_evnMouseUP(int id, IOside side, int ch)
        {
            tmpLine.Visibility = System.Windows.Visibility.Collapsed;
            if (grdDnet.Children.Contains(tmpLine) == true)
                grdDnet.Children.Remove(tmpLine);
        }

        /// <summary>
        /// Returns the lowest index whose block strictly contains p, so overlapping blocks resolve
        /// to the earlier one; it returns -1 over empty space.
        /// </summary>
        private int GetDeviceID(Point p)
        {
            for (int loop1 = 0; loop1 < DeviceNum; loop1++)
            {
                if (devDNET[loop1].pos.X < p.X &&
                    devDNET[loop1].endPos.X > p.X &&
                    devDNET[loop1].pos.Y < p.Y &&
                    devDNET[loop1].endPos.Y > p.Y)
                {
                    return loop1;
                }

            }

            return -1;
        }

        /// <summary>
        /// Below the header, the 100 pixels from the left edge count as LEFT and the 100 pixels
        /// before the right edge as RIGHT; the middle and the header give NONE. On a block narrower
        /// than 200 pixels the overlap goes to LEFT, which is tested first.
        /// </summary>
        private IOside getIOSide(int devid, Point p)
        {
            if (devid < 0)
                return IOside.NONE;

            if (p.Y < devDNET[devid].pos.Y + HeaderHeight)
                return IOside.NONE;

            if (p.X < devDNET[devid].pos.X + 100)
                return IOside.LEFT;

            if (p.X > devDNET[devid].endPos.X - 100)
                return IOside.RIGHT;

            return IOside.NONE;
        }

        private int getChID(int devID, Point p)
        {
            // Returns -1 when no device is given, when the point is in the header, or when the row
            // is past the channel count.
            if (devID < 0)
                return -1;

            if (p.Y < devDNET[devID].pos.Y + HeaderHeight)
                return -1;

            // Adding half a row before dividing rounds to the nearest row. At 30 pixels below the
            // header, (30 + 8) / 16 gives row 2. Rows are bounded by rxNum on the left (receive)
            // side and by txNum on the right (transmit) side.
            int devCH = (int)((p.Y - devDNET[devID].pos.Y - HeaderHeight + txtBlockHeight / 2) / txtBlockHeight);
            if (devCH >= (getIOSide(devID, p) == IOside.RIGHT ? devDNET[devID].txNum : devDNET[devID].rxNum))
                return -1;
            if (devCH < 0)
                devCH = -1;

            return devCH;
        }

        /// <summary>
        /// With no press active this is hover: the old highlight is cleared, and the block under
        /// the pointer shows the side and row found there, where chID -1 means none.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {

            if (isMouseDown < 0)
            {
                Point tmp = Mouse.GetPosition(this);
                int devID = GetDeviceID(tmp);

                if (mouseOverDev >= 0)
                {
                    devDNET[mouseOverDev].SetMouseOverCH(IOside.NONE, -1);
                    mouseOverDev = -1;
                }
                if (devID < 0)
                    return;

                mouseOverDev = devID;

                int chID = -1;
                IOside side = IOside.NONE;
                side = getIOSide(devID, tmp);
                chID = getChID(devID, tmp);

                devDNET[devID].SetMouseOverCH(side, chID);

            }
            else
            {
                Point tmp = Mouse.GetPosition(this);
                if (ioMouseDown == IOside.NONE)
                {
                    // Moves the block by the delta since the last event and stores the new point,
                    // so the deltas do not add up; going from (200,100) to (205,98) shifts the
                    // block 5 right and 2 up.
                    double moveX = tmp.X - MouseDownPoint.X;
                    double moveY = tmp.Y - MouseDownPoint.Y;
                    MouseDownPoint = tmp;
                    devDNET[isMouseDown].MoveDevice(moveX + devDNET[isMouseDown].pos.X, moveY + devDNET[isMouseDown].pos.Y);
                    DrawLine(isMouseDown);

                }
                else if (ioMouseDown == IOside.LEFT)
                {
                    tmpLine.X2 = tmp.X;
                    tmpLine.Y2 = tmp.Y;

                    int devID = GetDeviceID(tmp);

                    if (devID >= 0)
                    {
                        mouseOverDev = devID;
                        int chID = -1;
                        IOside side = IOside.NONE;

                        side = getIOSide(devID, tmp);

                        // A drag that started on a LEFT row ignores the LEFT side of any block and
                        // leaves the hover unchanged there; the RIGHT branch below mirrors this.
                        if (side == IOside.LEFT)
                            return;

                        chID = getChID(devID, tmp);

                        devDNET[devID].SetMouseOverCH(side, chID);
                    }
                    else
                    {
                        if (mouseOverDev >= 0)
                        {
                            devDNET[mouseOverDev].SetMouseOverCH(IOside.NONE, -1);
                            mouseOverDev = -1;
                        }
                    }

                }
                else if (ioMouseDown == IOside.RIGHT)
                {
                    tmpLine.X2 = tmp.X;
                    tmpLine.Y2 = tmp.Y;

                    int devID = GetDeviceID(tmp);

                    if (devID >= 0)
                    {
                        mouseOverDev = devID;
                        int chID = -1;
                        IOside side = IOside.NONE;

                        side = getIOSide(devID, tmp);

                        if (side == IOside.RIGHT)
                            return;

                        chID = getChID(devID, tmp);

                        devDNET[devID].SetMouseOverCH(side, chID);
                    }
                    else
                    {
                        if (mouseOverDev >= 0)
                        {
                            devDNET[mouseOverDev].SetMouseOverCH(IOside.NONE, -1);
                            mouseOverDev = -1;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Ends a press. A header drag stores the block's position through Dnet.SetPos, converted
        /// with TConvert.percent against the grid size, and raises evnTools with a CONFIG command.
        /// A channel drag released on a LEFT or RIGHT channel row sends a subscription from the
        /// pressed row to that row.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isMouseDown < 0)
                return;

            if (ioMouseDown == IOside.NONE)
            {
                double perX = TConvert.percent(devDNET[isMouseDown].pos.X, grdDnet.ActualWidth, 0);
                double perY = TConvert.percent(devDNET[isMouseDown].pos.Y, grdDnet.ActualHeight, 0);
                Dnet.SetPos(Dnet.DnetDevices[isMouseDown].DevicePosID, perX, perY);
                if (evnTools is not null)
                    evnTools(new kStruct.tag_module_header(), kStruct.MODULE_TYPE.DNET, kCOMMAND.CONFIG);
            }
            else
            {
                Point p = Mouse.GetPosition(this);

                IOside s = IOside.NONE;
                int ch = -1;
                int devID = GetDeviceID(p);
                if (devID >= 0)
                {
                    s = getIOSide(devID, p);
                    ch = getChID(devID, p);

                    if (s != IOside.NONE && ch >= 0)
                    {

                        // t holds the pressed block, row and side, and f holds the block, row and
                        // side under the release point.
                        kStruct.tag_module_header t = new kStruct.tag_module_header(isMouseDown, chMouseDown, 0, ioMouseDown);
                        kStruct.tag_module_header f = new kStruct.tag_module_header(devID, ch, 0, s);

                        Dnet.dnet_Set_Subscription(t, f);
                    }
                }
                if (grdDnet.Children.Contains(tmpLine) == true)
                    grdDnet.Children.Remove(tmpLine);

                // Every block gets SetMouseUP, whether or not a subscription was sent.
                for (int loop1 = 0; loop1 < DeviceNum; loop1++)
                {
                    devDNET[loop1].SetMouseUP();
                }

            }
            isMouseDown = -1;
        }



        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Leaving the control cancels the press, so a later MouseUp returns at once: a moved
        /// block's position is not stored and no subscription is sent.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseDown = -1;
        }

        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
