/*
 * Aliases three kStruct types and declares SideStruct, an empty class with no members.
 */
using static SyvoRio.lib.kStruct;

namespace Digit_DSP_wpf.SideControl
{
    using tag_FFTBand = SyvoRio.lib.kStruct.tag_FFTBand;
    using tag_FFTCurve = SyvoRio.lib.kStruct.tag_FFTCurve;
    using tag_signal_parameter = SyvoRio.lib.kStruct.tag_signal_parameter;

    public class SideStruct
    {
    }
}
