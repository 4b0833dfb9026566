/*
 * Pairs an optional path geometry with an IOside value and source and target integers for one
 * routing path.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Media;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device
{
    public class RoutingPath
    {
        public PathGeometry? Geometry { get; set; }
        public IOside side { get; set; }
        public int source { get; set; }
        public int target { get; set; }

    }
}
