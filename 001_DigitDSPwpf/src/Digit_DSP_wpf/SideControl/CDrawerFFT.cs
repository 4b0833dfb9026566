/*
 * Declares CDrawerFFT, an empty class with no members.
 */
using static SyvoRio.lib.kStruct;
using SyvoRio.lib;
using System.Windows;

namespace Digit_DSP_wpf.SideControl
{
    public class CDrawerFFT
    {
    }
}
