/*
 * A WPF editor for one band's frequency, gain, Q and phase, plus a type selection. Each numeric
 * TextBox can also be stepped with the Up/Down keys or the mouse wheel, with Ctrl held for a
 * larger step, and the new value is clamped and written back as text. Every change goes through
 * NotifyChange, which first pushes all bound control values to their sources and then raises
 * ValuesChanged. Arrow keys reach a tunnelling handler on the whole control before any per-box
 * handler, and once that handler steps a value the per-box arrow handlers either skip the key or
 * are not called. The text boxes themselves hold the state, and GetCurrentParams parses them
 * afresh on each call.
 */
using System.Text.RegularExpressions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SyvoRio.lib;

namespace DSP.Controls.EQ;

public partial class FIRband : UserControl
{
    /// <summary>
    /// Carries no values in its arguments; listeners get this control as sender and read the
    /// numbers through GetCurrentParams or the bound sources.
    /// </summary>
    public event EventHandler? ValuesChanged;
    public EQbandParam Param = new EQbandParam();

    public FIRband()
    {
        // Must run before the wiring below, because it creates the txtFreq, txtGain, txtQ,
        // txtPhase and cboType elements that the handlers attach to.
        InitializeComponent();


        // 1. Frequency control
        txtFreq.LostFocus += Control_Changed;
        txtFreq.KeyDown += (s, e) =>
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (double.TryParse(txtFreq.Text, out double val))
                {
                    // Ctrl-hold = 100Hz, otherwise 10Hz
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                  Keyboard.IsKeyDown(Key.RightCtrl)
                                  ? 100
                                  : 10;
                    // Example: 995 with Up and no Ctrl becomes 1005; 19995 with Ctrl held becomes
                    // 20095, which the next line clamps to 20000.
                    val += e.Key == Key.Up ? step : -step;
                    if (val < 20) val = 20;
                    else if (val > 20000) val = 20000;
                    txtFreq.Text = val.ToString("F0");
                    NotifyChange();
                }
                // Marked handled even when the text does not parse, so an arrow key over invalid
                // text does nothing further.
                e.Handled = true;
            }
            else NotifyChange();
        };
        txtFreq.PreviewMouseWheel += (s, e) =>
        {
            if (double.TryParse(txtFreq.Text, out double val))
            {
                double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                              Keyboard.IsKeyDown(Key.RightCtrl)
                              ? 100
                              : 10;
                // Only the sign of Delta matters, so one wheel event moves exactly one step
                // however large the delta is.
                val += e.Delta > 0 ? step : -step;
                if (val < 20) val = 20;
                else if (val > 20000) val = 20000;
                txtFreq.Text = val.ToString("F0");
                NotifyChange();
            }
            // Always handled, so the wheel never also scrolls an enclosing element while the
            // pointer is over the box.
            e.Handled = true;
        };

        // 2. Gain control
        txtGain.LostFocus += Control_Changed;
        // Control_Changed takes RoutedEventArgs, so it also accepts KeyDown; every key that
        // reaches this bubbling handler raises a notification.
        txtGain.KeyDown += Control_Changed;
        // Added without handledEventsToo, so WPF does not call it for keys that
        // FIRband_PreviewKeyDown has already stepped and marked handled.
        txtGain.PreviewKeyDown += (s, e) =>
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (double.TryParse(txtGain.Text, out double val))
                {
                    // Ctrl-hold = 1dB, otherwise 0.1dB
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                  Keyboard.IsKeyDown(Key.RightCtrl)
                                  ? 1.0
                                  : 0.1;
                    val += e.Key == Key.Up ? step : -step;
                    if (val < -24) val = -24;
                    else if (val > 24) val = 24;

                    // Rewriting with F1 and re-parsing on the next step keeps binary rounding from
                    // building up; for example 0.1 plus 0.2 shows as "0.3".
                    txtGain.Text = val.ToString("F1");
                    NotifyChange();
                }
                e.Handled = true;
            }
        };
        txtGain.PreviewMouseWheel += (s, e) =>
        {
            if (double.TryParse(txtGain.Text, out double val))
            {
                // Ctrl-hold = 1dB, otherwise 0.1dB
                double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                              Keyboard.IsKeyDown(Key.RightCtrl)
                              ? 1.0
                              : 0.1;
                val += e.Delta > 0 ? step : -step;
                if (val < -24) val = -24;
                else if (val > 24) val = 24;
                txtGain.Text = val.ToString("F1");
                NotifyChange();
            }
            e.Handled = true;
        };

        // 3. Q control
        txtQ.LostFocus += Control_Changed;
        txtQ.KeyDown += Control_Changed;
        // Added with handledEventsToo, so it also sees keys the control-level handler has
        // already stepped; those are skipped so each key steps only once.
        txtQ.AddHandler(PreviewKeyDownEvent, new KeyEventHandler((s, e) =>
        {
            if (e.Handled) return;
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (double.TryParse(txtQ.Text, out double val))
                {
                    // Ctrl-hold = 1, otherwise 0.1
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                  Keyboard.IsKeyDown(Key.RightCtrl)
                                  ? 1.0
                                  : 0.1;
                    val += e.Key == Key.Up ? step : -step;
                    // Q stays within 0.1 to 10; for example 0.1 with Down gives 0.0, which is
                    // raised back to 0.1.
                    if (val < 0.1) val = 0.1; else if (val > 10) val = 10;
                    txtQ.Text = val.ToString("F1");
                    NotifyChange();
                }
                e.Handled = true;
            }
        }), true);
        txtQ.PreviewMouseWheel += (s, e) =>
        {
            if (double.TryParse(txtQ.Text, out double val))
            {
                // Ctrl-hold = 1, otherwise 0.1
                double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                              Keyboard.IsKeyDown(Key.RightCtrl)
                              ? 1.0
                              : 0.1;
                val += e.Delta > 0 ? step : -step;
                if (val < 0.1) val = 0.1;
                else if (val > 10) val = 10;
                txtQ.Text = val.ToString("F1");
                NotifyChange();
            }
            e.Handled = true;
        };

        // 4. Phase control
        txtPhase.LostFocus += Control_Changed;
        txtPhase.KeyDown += Control_Changed;
        // Added with handledEventsToo, so it also sees keys the control-level handler has
        // already stepped; those are skipped so each key steps only once.
        txtPhase.AddHandler(PreviewKeyDownEvent, new KeyEventHandler((s, e) =>
        {
            if (e.Handled) return;
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (double.TryParse(txtPhase.Text, out double val))
                {
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                  Keyboard.IsKeyDown(Key.RightCtrl)
                                  ? 10
                                  : 1;
                    val += e.Key == Key.Up ? step : -step;
                    // Phase is clamped to plus or minus 180 rather than wrapped; for example 175
                    // with Ctrl and Up gives 185, which becomes 180.
                    if (val < -180) val = -180;
                    else if (val > 180) val = 180;
                    txtPhase.Text = val.ToString("F0");
                    NotifyChange();
                }
                e.Handled = true;
            }
        }), true);
        txtPhase.PreviewMouseWheel += (s, e) =>
        {
            if (double.TryParse(txtPhase.Text, out double val))
            {
                double step = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                              Keyboard.IsKeyDown(Key.RightCtrl)
                              ? 10
                              : 1;
                val += e.Delta > 0 ? step : -step;
                if (val < -180) val = -180;
                else if (val > 180) val = 180;
                txtPhase.Text = val.ToString("F0");
                NotifyChange();
            }
            e.Handled = true;
        };

        // 5. Type combobox
        cboType.SelectionChanged += Internal_ValuesChanged;

        // 6. Global keyboard handler for Up/Down arrows
        AddHandler(PreviewKeyDownEvent, new KeyEventHandler(FIRband_PreviewKeyDown), true);
    }

    /// <summary>
    /// Used for the type combo box; it raises ValuesChanged directly, without the binding commit
    /// that NotifyChange performs first.
    /// </summary>
    private void Internal_ValuesChanged(object sender, EventArgs e)
    {
        ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Registered on the UserControl with handledEventsToo. Because PreviewKeyDown tunnels, it runs
    /// before the per-box preview handlers. It marks the key handled only when the text parses, so
    /// over invalid text the key moves on to the per-box handlers.
    /// </summary>
    private void FIRband_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Up && e.Key != Key.Down) return;

        // The source is matched by reference against the four boxes; arrow keys from the combo box
        // or any other element pass through untouched.
        if (e.OriginalSource is TextBox tbox)
        {
            if (tbox == txtFreq)
            {
                if (double.TryParse(txtFreq.Text, out double val))
                {
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 100 : 10;
                    val += (e.Key == Key.Up ? step : -step);
                    if (val < 20) val = 20; else if (val > 20000) val = 20000;
                    txtFreq.Text = val.ToString("F0");
                    NotifyChange();
                    e.Handled = true;
                }
            }
            else if (tbox == txtGain)
            {
                if (double.TryParse(txtGain.Text, out double val))
                {
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 1.0 : 0.1;
                    val += (e.Key == Key.Up ? step : -step);
                    if (val < -24) val = -24; else if (val > 24) val = 24;
                    txtGain.Text = val.ToString("F1");
                    NotifyChange();
                    e.Handled = true;
                }
            }
            else if (tbox == txtQ)
            {
                if (double.TryParse(txtQ.Text, out double val))
                {
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 1.0 : 0.1;
                    val += (e.Key == Key.Up ? step : -step);
                    if (val < 0.1) val = 0.1; else if (val > 10) val = 10;
                    txtQ.Text = val.ToString("F1");
                    NotifyChange();
                    
                    e.Handled = true;
                }
            }
            else if (tbox == txtPhase)
            {
                if (double.TryParse(txtPhase.Text, out double val))
                {
                    double step = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 10 : 1;
                    val += (e.Key == Key.Up ? step : -step);
                    if (val < -180) val = -180; else if (val > 180) val = 180;
                    txtPhase.Text = val.ToString("F0");
                    NotifyChange();
                    
                    e.Handled = true;
                }
            }
        }
    }

    private void Internal_keyDown(object sender, KeyEventArgs e)
    {
        ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Bindings are committed before the event is raised, so a listener that reads the bound source
    /// sees the value just written, not the previous one.
    /// </summary>
    private void NotifyChange()
    {
        CommitBindingSources();
        ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    private void CommitBindingSources()
    {
        // TextBox.Text bindings update their source on LostFocus by default, so text set in code
        // would not reach the source without this call; the null-conditional skips boxes that have
        // no binding.
        txtFreq.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        txtGain.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        txtQ.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        txtPhase.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        cboType.GetBindingExpression(Selector.SelectedItemProperty)?.UpdateSource();
    }

    private void Control_Changed(object sender, RoutedEventArgs e)
    {
        NotifyChange();
    }

    public EQbandParam GetCurrentParams()
    {
        // Each field falls back to its own default when the text does not parse: 1000, 0, 3, 0,
        // and 0 for the type. No clamping happens here, so a typed gain of "50" is returned as 50.
        // TypeIndex is read from the numeric text of the selected ComboBoxItem's content; a null
        // selection, a non-ComboBoxItem or non-numeric content gives 0.
        return new EQbandParam
        {
            Freq = double.TryParse(txtFreq.Text, out var f) ? f : 1000.0,
            Gain = double.TryParse(txtGain.Text, out var g) ? g : 0.0,
            QValue = double.TryParse(txtQ.Text, out var q) ? q : 3.0,
            PhaseShift = double.TryParse(txtPhase.Text, out var p) ? p : 0.0,
            TypeIndex = int.TryParse((cboType.SelectedItem as ComboBoxItem)?.Content?.ToString(), out var type) ? type : 0
        };
    }
    /// <summary>
    /// Selects the whole text of whichever TextBox raised the event, so the next typed value
    /// replaces it.
    /// </summary>
    private void SelectAddress(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox tb)
        {
            tb.SelectAll();
        }
    }
    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
        // Blocks any composed text that contains a character other than a digit, a dot or a minus.
        // For example "a" is rejected, while "-" and "." are accepted at any position.
        Regex regex = new Regex("[^0-9.-]+");
        e.Handled = regex.IsMatch(e.Text);
    }
    private void NumberFreqValidationTextBox(object sender, TextCompositionEventArgs e)
    {
        // The frequency box accepts digits only, which matches the whole-number F0 format used
        // when stepping it.
        Regex regex = new Regex("[^0-9]");
        e.Handled = regex.IsMatch(e.Text);
    }
    private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
    {
        // A click on a box that lacks keyboard focus is swallowed and only focuses it, so the
        // click does not place the caret inside the text.
        if (sender is TextBox tb && !tb.IsKeyboardFocusWithin)
        {
            e.Handled = true;
            tb.Focus();
        }
    }

}
