/*
 * Shows one input channel strip: a gain slider with a dB readout, mute and phantom buttons, an
 * identify button, a name box, a link selector, and EQ and DSP buttons. Dependency properties push
 * state into the child controls, either in their change callbacks or in ctrUpdate, which reapplies
 * all of them on Loaded and after name or link changes. User actions other than the gain slider
 * leave these properties unchanged. Each raises an event carrying DeviceID and the requested
 * value, so mute, phantom and name change on screen only when something sets the property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSAinput.xaml
    /// </summary>
    public partial class ctrSAinput : UserControl
    {
        public ctrSAinput()
        {
            InitializeComponent();
            // Fills the link list first so that ctrUpdate, which selects by index from ChLink, has
            // entries to select.
            CreateLinkCombo();
            // The button marks left presses and releases handled, so listen for handled ones too.
            cmdIden.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler((s, ev) => { if (ev.Handled) cmdIden_MouseDown(s, ev); }), true);
            // The Handled test keeps these from doubling the XAML-wired handlers, which only see
            // unhandled events, so each press or release reaches cmdIden_MouseDown or
            // cmdIden_MouseUp once.
            cmdIden.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler((s, ev) => { if (ev.Handled) cmdIden_MouseUp(s, ev); }), true);
        }
        //constant
        public static double DefaultGain = 0;
        //properties
        public static readonly DependencyProperty GainProperty = DependencyProperty.Register(
            "Gain", typeof(double),
            typeof(ctrSAinput),
            new FrameworkPropertyMetadata(DefaultGain, FrameworkPropertyMetadataOptions.AffectsRender, GainChange));

        public double Gain
        {
            get
            {
                return (double)GetValue(GainProperty);
            }
            set
            {
                SetValue(GainProperty, value);
            }
        }

        

        /// <summary>
        /// Mirrors Gain into the slider position and the readout, e.g. -6.5 shows as "-6.50 dB".
        /// </summary>
        static void GainChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ctrSAinput;
            if (control != null)
            {
                control.sldGain.dbValue = control.Gain;
                control.txtDB.Text = control.Gain.ToString("0.00 dB");
               
            }
        }

        private static bool DefaultMute = false;
        public static readonly DependencyProperty MuteProperty = DependencyProperty.Register(
            "Mute", typeof(bool),
            typeof(ctrSAinput),
            new FrameworkPropertyMetadata(DefaultMute, FrameworkPropertyMetadataOptions.AffectsRender, MuteChange));

        public bool Mute
        {
            get
            {
                return (bool)GetValue(MuteProperty);
            }
            set
            {
                SetValue(MuteProperty, value);
            }
        }

        /// <summary>
        /// Only the button's Tag string changes, and clicking the button does not flip Mute, so
        /// this runs when code or a binding sets the property.
        /// </summary>
        static void MuteChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ctrSAinput;
            if (control != null)
            {
                if ((bool)args.NewValue) control.cmdMute.Tag = "mute";
                else
                    control.cmdMute.Tag = "un_mute";
            }
        }

        private static bool DefaultIden = false;
        public static readonly DependencyProperty IdenProperty = DependencyProperty.Register(
            "Identity", typeof(bool),
            typeof(ctrSAinput),
            new FrameworkPropertyMetadata(DefaultIden, FrameworkPropertyMetadataOptions.AffectsRender, IdenChange));

        public bool Iden
        {
            get
            {
                return (bool)GetValue(IdenProperty);
            }
            set
            {
                SetValue(IdenProperty, value);
            }
        }

        static void IdenChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        public static bool DefaultPhantom = false;
        public static readonly DependencyProperty PhantomProperty = DependencyProperty.Register(
          "Phantom", typeof(bool),
          typeof(ctrSAinput),
          new FrameworkPropertyMetadata(DefaultPhantom, FrameworkPropertyMetadataOptions.AffectsRender, PhantomChange));

        public bool Phantom
        {
            get
            {
                return (bool)GetValue(PhantomProperty);
            }
            set
            {
                SetValue(PhantomProperty, value);
            }
        }

        /// <summary>
        /// Same scheme as MuteChange, with "phantom" and "un_phantom" as the Tag values.
        /// </summary>
        static void PhantomChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ctrSAinput;
            if (control != null)
            {
                if ((bool)args.NewValue) control.cmdPH.Tag = "phantom";
                else
                    control.cmdPH.Tag = "un_phantom";
            }
        }

        public static string DefaultChName = "CH Name";
        public static readonly DependencyProperty chNameProperty = DependencyProperty.Register(
        "chname", typeof(string),
        typeof(ctrSAinput),
         new FrameworkPropertyMetadata(DefaultChName, FrameworkPropertyMetadataOptions.AffectsRender, chNameChange));
        public string ChName
        {
            get
            {
                return (string)GetValue(chNameProperty);
            }
            set
            {
                SetValue(chNameProperty, value);
            }
        }
        /// <summary>
        /// A name change runs the full ctrUpdate, so every child is refreshed, not just the name
        /// box.
        /// </summary>
        static void chNameChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ctrSAinput;
            if (control != null)
            {
               control.ctrUpdate();
            }
        }

        public static int DefaultChLink = 0;
        public static readonly DependencyProperty chLinkProperty = DependencyProperty.Register(
        "chlink", typeof(int),
        typeof(ctrSAinput),
         new FrameworkPropertyMetadata(DefaultChLink, FrameworkPropertyMetadataOptions.AffectsRender, chLinkChange));
        public int ChLink
        {
            get
            {
                return (int)GetValue(chLinkProperty);
            }
            set
            {
                SetValue(chLinkProperty, value);
            }
        }
        /// <summary>
        /// The new index reaches cboLink through ctrUpdate, and a selection change there raises
        /// SelectionChanged and so evnLink as well.
        /// </summary>
        static void chLinkChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ctrSAinput;
            if (control != null)
            {
                control.ctrUpdate();
            }
        }
        
        /// <summary>
        /// Property callbacks fire only on changes, so this pass is what writes the default states,
        /// such as the mute Tag, "CH Name" and link index 0, into the children.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ctrUpdate();
        }

        public void ctrUpdate()
        {
            if (Mute) cmdMute.Tag = "mute";
                else
                    cmdMute.Tag = "un_mute";

            if (Phantom) cmdPH.Tag = "phantom";
                else
                    cmdPH.Tag = "un_phantom";

            sldGain.dbValue = Gain;
            txtDB.Text = Gain.ToString("0.00 dB");
            txtCHname.Text = ChName;
            // ChLink is an index into the list built by CreateLinkCombo: 0 selects "NO LINK", and
            // n selects "Link n-1".
            cboLink.SelectedIndex = ChLink;
        }

        /// <summary>
        /// Builds eleven entries, "NO LINK" at index 0 and then "Link 0" to "Link 9" at indexes 1
        /// to 10; clearing first keeps repeated calls from duplicating entries.
        /// </summary>
        private void CreateLinkCombo()
        {
            cboLink.Items.Clear();
            cboLink.Items.Add("NO LINK");
            for (int i = 0; i < 10; i++)
            {
                cboLink.Items.Add("Link " + i.ToString());
            }

        }


        public string dbText
        {
            get { return "tttt"; }
        }


        /// <summary>
        /// Identifies this strip and is the first argument of every event the control raises.
        /// </summary>
        public int DeviceID;

        public delegate void gainChange(int ID, double sldValue, double dbValue);
        public event gainChange evnGainChange;

        public delegate void ButtonChange(int ID, bool btnEnable);

        public event ButtonChange evnMute;
        public event ButtonChange evnPhantom;
        public event ButtonChange evnIdentity;

        public delegate void NameChange(int ID, string chName);
        public event NameChange evnChName;

        public delegate void LinkChange(int ID, int Link);
        public event LinkChange evnLink;

        public delegate void cmdButton(int ID);
        public event cmdButton evnEQ;
        public event cmdButton evnDSP;

        /// <summary>
        /// Stores the slider's logValue as Gain, which refreshes the readout through GainChange,
        /// then reports both the slider position and that value.
        /// </summary>
        private void sldGain_evnSldChange(double sldValue, double logValue)
        {
            Gain = logValue;
            if (evnGainChange != null) evnGainChange(DeviceID, sldValue, logValue);
        }

        /// <summary>
        /// Reports the current Mute, not a toggled one, and leaves the property unchanged.
        /// </summary>
        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            if (evnMute != null) evnMute(DeviceID, Mute);
        }

        private void cmdPH_Click(object sender, RoutedEventArgs e)
        {
            if (evnPhantom != null) evnPhantom(DeviceID, Phantom);
        }

        /// <summary>
        /// Reports an edited name only when it differs from ChName; ChName is not set here, so the
        /// box keeps the typed text until ChName is set and ctrUpdate rewrites it.
        /// </summary>
        private void txtCHname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ChName != txtCHname.Text)
                if (evnChName != null) evnChName(DeviceID, txtCHname.Text);
        }

        /// <summary>
        /// Enter moves focus to the identify button, which makes the name box lose focus and so
        /// runs the check in txtCHname_LostFocus.
        /// </summary>
        private void txtCHname_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) cmdIden.Focus();
        }

        /// <summary>
        /// Press sends true and release sends false, so identify stays on only while the button is
        /// held.
        /// </summary>
        private void cmdIden_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (evnIdentity != null) evnIdentity(DeviceID, true);
        }

        private void cmdIden_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (evnIdentity != null) evnIdentity(DeviceID, false);
        }

        private void cmdEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnEQ != null) evnEQ(DeviceID);
        }

        private void cmdDSP_Click(object sender, RoutedEventArgs e)
        {
            if (evnDSP != null) evnDSP(DeviceID);
        }

        /// <summary>
        /// Reports the selected index plus one, so "NO LINK" is sent as 1 and "Link 0" as 2, while
        /// ChLink uses the index itself.
        /// </summary>
        private void cboLink_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(evnLink != null) evnLink(DeviceID,cboLink.SelectedIndex+1);
        }
    }


}
