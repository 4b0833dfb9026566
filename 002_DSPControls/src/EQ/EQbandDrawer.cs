/*
 * A WPF control that stores a band's Q, frequency and gain as display strings, plus a command, in
 * dependency properties so they can be bound.
 */
using System.Windows.Input;

namespace DSP.Controls.EQ
{
    public class EQbandDrawer : System.Windows.Controls.Control
    {
        /// <summary>
        /// Bindings and XAML call SetValue directly, so logic added to these wrappers would not run
        /// for them.
        /// </summary>
        public string qString { 
            get => (string)GetValue(qStringProperty); 
            set => SetValue(qStringProperty, value); 
        }

        public string FreqString
        {
            get => (string)GetValue(FreqStringProperty);
            set => SetValue(FreqStringProperty, value);
        }

        public string GainString
        {
            get => (string)GetValue(GainStringProperty);
            set => SetValue(GainStringProperty, value);
        }

        public ICommand QupCMD
        {
            get => (ICommand)GetValue(QupCommandProperty);
            set => SetValue(QupCommandProperty, value);
        }

        /// <summary>
        /// These local values override the registered defaults and style setters, so a new instance
        /// shows Q 2, frequency 200 and gain 1.00, not 3, 100 and 0.00.
        /// </summary>
        public EQbandDrawer()
        {
            qString = "2";
            FreqString = "200";
            GainString = "1.00";
        }

        /// <summary>
        /// AffectsRender makes each change trigger a new render pass.
        /// </summary>
        public static readonly System.Windows.DependencyProperty qStringProperty =
            System.Windows.DependencyProperty.Register(
                nameof(qString),   
                typeof(string),
                typeof(EQbandDrawer),
                new System.Windows.FrameworkPropertyMetadata((string)"3", System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly System.Windows.DependencyProperty FreqStringProperty =
    System.Windows.DependencyProperty.Register(
        nameof(FreqString),
        typeof(string),
        typeof(EQbandDrawer),
        new System.Windows.FrameworkPropertyMetadata((string)"100", System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly System.Windows.DependencyProperty GainStringProperty =
    System.Windows.DependencyProperty.Register(
        nameof(GainString),
        typeof(string),
        typeof(EQbandDrawer),
        new System.Windows.FrameworkPropertyMetadata((string)"0.00", System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// With null metadata the command defaults to null and changing it forces no render.
        /// </summary>
        public static readonly System.Windows.DependencyProperty QupCommandProperty =
            System.Windows.DependencyProperty.Register(
                nameof(QupCMD),
                typeof(ICommand),
                typeof(EQbandDrawer),
                null);
    }
}
