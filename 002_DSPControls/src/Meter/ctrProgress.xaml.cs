/*
 * Shows progress as the animated width of the borProc element, passing ProgressValue with its
 * range minProgress to maxProgress to TConvert.Remap along with a width range from 28 to the
 * control's ActualWidth. A change to any of the three properties, and any size change, runs
 * CalculateProc. CalculateProc clamps out-of-range values, and otherwise animates from the last
 * target width to the new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SyvoRio.lib;

namespace DSP.Controls.Meter;

public partial class ctrProgress : UserControl
{
    private static float DefaultProgress = 0;
    private static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(nameof(ProgressValue), typeof(float), typeof(ctrProgress), new FrameworkPropertyMetadata(
        DefaultProgress,
        FrameworkPropertyMetadataOptions.AffectsRender, onValueChange));

    public float ProgressValue
    {
        get => (float)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    private static void onValueChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is ctrProgress c)
        {
            c.ProgressValue = (float)args.NewValue;
            // WPF calls this after ProgressValue changes; CalculateProc then does the clamping and
            // the animation.
            c.CalculateProc();
        }
    }

    private static float DefaultMaxProgress = 100;
    private static readonly DependencyProperty maxProgressProperty = DependencyProperty.Register(nameof(maxProgress), typeof(float), typeof(ctrProgress), new FrameworkPropertyMetadata(
        DefaultMaxProgress,
        FrameworkPropertyMetadataOptions.AffectsRender, onMaxProgressChange));
    public float maxProgress
    {
        get => (float)GetValue(maxProgressProperty);
        set => SetValue(maxProgressProperty, value);
    }
    private static void onMaxProgressChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is ctrProgress c)
        {
            c.maxProgress = (float)args.NewValue;
            c.CalculateProc();
        }
    }

    private static float DefaultMinProgress = 0;
    private static readonly DependencyProperty minProgressProperty = DependencyProperty.Register(nameof(minProgress), typeof(float), typeof(ctrProgress), new FrameworkPropertyMetadata(
        DefaultMinProgress,
        FrameworkPropertyMetadataOptions.AffectsRender, onMinProgressChange));
    public float minProgress
    {
        get => (float)GetValue(minProgressProperty);
        set => SetValue(minProgressProperty, value);
    }
    private static void onMinProgressChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is ctrProgress c)
        {
            c.minProgress = (float)args.NewValue;
            c.CalculateProc();
        }
    }

    public float bValueWidth { get; set; }
    /// <summary>
    /// Start width for the next animation, holding the last target; it begins at 28, the lower end
    /// of the width range.
    /// </summary>
    private float tmpWidth = 28;

    public ctrProgress()
    {
        InitializeComponent();
        // ActualWidth is the upper end of the width range, so a resize recomputes the target
        // width.
        SizeChanged += (s, e) => CalculateProc();
    }

    /// <summary>
    /// Clamping reassigns ProgressValue and returns without animating. That assignment raises
    /// onValueChange, which calls this method again with the in-range value, and the second pass
    /// animates. Example: with range 0–100, setting 130 stores 100, and the re-entrant call
    /// animates toward the full width.
    /// </summary>
    private void CalculateProc()
    {
        if (ProgressValue > maxProgress)
        {
            ProgressValue = maxProgress;
            return;
        }
        else if (ProgressValue < minProgress)
        {
            ProgressValue = minProgress;
            return;
        }
        bValueWidth = TConvert.Remap(
        ProgressValue,
        minProgress, maxProgress,
        28, (float)ActualWidth);
        // Each call animates from the previous target rather than from the width currently on
        // screen, and BeginAnimation replaces any animation still running on borProc's Width.
        var anim = new DoubleAnimation();
        anim.From = tmpWidth;
        anim.To = bValueWidth;
        anim.Duration = TimeSpan.FromSeconds(0.3);
        borProc.BeginAnimation(WidthProperty, anim);
        tmpWidth = bValueWidth;
        return;
    }
}
