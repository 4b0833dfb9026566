/*
 * Shows and edits one equalizer band with frequency and Q text fields, a gain knob and a gain
 * label, and the control is its own data context. The two-argument constructor ties it to a module
 * header and band number and builds the band's Section_DATA. UpdateData then hands a command to
 * that data object and copies back only the values the command concerns, while a clear command
 * refreshes all four.
 */
using DSP.Controls.Knob;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for EQbandMini.xaml
    /// </summary>
    public partial class EQbandMini : UserControl, INotifyPropertyChanged
    {
       
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged with the calling member's name as the default, so a setter
            /// can call it with no argument; with no subscriber it does nothing.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            public int BandNumber = 0;
            public EQ_Section_DATA Section_DATA;
            /// <summary>
            /// Defaults to "BAND 0", and every change runs onLabelChange, which also raises
            /// PropertyChanged for bindings on this control.
            /// </summary>
            public static readonly DependencyProperty BandLabelProperty = DependencyProperty.Register("BandLabel", typeof(string), typeof(EQbandMini),
            new FrameworkPropertyMetadata("BAND 0", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLabelChange)));

            public string BandLabel
            {
                get { return (string)GetValue(BandLabelProperty); }
                set { SetValue(BandLabelProperty, value); }
            }

            static void onLabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
            {
                EQbandMini parent = obj as EQbandMini;
                parent.SetCurrentValue(BandLabelProperty, (string)args.NewValue);
                parent.OnPropertyChanged("BandLabel");
            }


        private tag_module_header modData = new tag_module_header(0);
        public EQbandMini()
        {
            
            
            InitializeComponent();

            this.DataContext = this;

        }         



        /// <summary>
        /// Section_DATA is created only here, so GetDSPdata and UpdateData depend on this
        /// constructor. The knob's maximum is the last index of the gain table, which makes its
        /// value a table index: with 25 entries it would run from 0 to 24.
        /// </summary>
        public EQbandMini(tag_module_header hdr,int BandNum)
        {
            InitializeComponent();
            modData = hdr;
            BandNumber = BandNum;
            this.DataContext  = this;
            Section_DATA = new EQ_Section_DATA(modData, BandNumber);
            knbG.MaxValue = FFTConstaint.EqGain.Length - 1;
        }


        public void GetDSPdata()
        {
           Section_DATA.UpdateEQband();
        }

        /// <summary>
        /// Each command refreshes only its own widgets. An unmatched command still goes to
        /// Section_DATA but leaves the display unchanged.
        /// </summary>
        public void UpdateData(SyvoRio.lib.kStruct.EQ_CMD cmd) 
        {
            Section_DATA.UpdateEQband(cmd);
            if (cmd == EQ_CMD.EQ_B_FREQ) 
            {
                tbxF.Text = Section_DATA.freq_str;
            } else if (cmd == EQ_CMD.EQ_B_GAIN) 
            { 
                knbG.Value = Section_DATA.gain_idx;
                txtGain.Text = Section_DATA.gain_str;
            } 
            else if (cmd == EQ_CMD.EQ_B_Q) 
            {
                tbxQ.Text = Section_DATA.q_str;
            }
            else if (cmd == EQ_CMD.EQ_B_CLEAR_DATA) 
            {
                tbxQ.Text = Section_DATA.q_str;
                tbxF.Text = Section_DATA.freq_str;
                knbG.Value = Section_DATA.gain_idx;
                txtGain.Text = Section_DATA.gain_str;
            }
        }
    }
}
