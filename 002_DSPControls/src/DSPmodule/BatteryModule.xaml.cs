/*
 * Displays one module's battery voltage as formatted text and through the ctrBvu child control.
 * Callers feed readings into SetVolt, which refreshes only when the voltage or the module's detail
 * state at slot 9 changes. UpdateVolt then turns the reading into a display value, using high and
 * low thresholds fetched from DSPdata for the stored header. Results reach the XAML through
 * DisplayVolt and bVolt, which raise PropertyChanged, and through ctrBvu.posvalue.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using SyvoRio.lib;

namespace DSP.Controls.DSPmodule
{
	/// <summary>
	/// Interaction logic for BatteryModule.xaml
	/// </summary>
	public partial class BatteryModule : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Module header: its DeviceID indexes DSPdata.arrDetail in SetVolt, and it is passed to
        /// both threshold lookups.
        /// </summary>
        public kStruct.tag_module_header moddata;
        // Dependency Property  변수 선언
        public static readonly DependencyProperty LowVoltProperty = DependencyProperty.Register
                                                                   ("LowVolt", typeof(double), typeof(BatteryModule),
                                                                    new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onVoltLowChange)));
        public double LowVolt
        {
            get { return (double)GetValue(LowVoltProperty); }
            set { SetValue(LowVoltProperty, value); }
        }
        private static void onVoltLowChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule? abat = obj as BatteryModule;
            if (abat !=null) abat.LowVolt = (double)args.NewValue;
        }

        /// <summary>
        /// Registered under the name "HightVolt", which is the name WPF bindings and styles see;
        /// the CLR wrapper is named HighVolt.
        /// </summary>
        public static readonly DependencyProperty HightVoltProperty = DependencyProperty.Register
                                                                   ("HightVolt", typeof(double), typeof(BatteryModule),
                                                                    new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onVoltHighChange)));
        public double HighVolt
        {
            get { return (double)GetValue(HightVoltProperty); }
            set { SetValue(HightVoltProperty, value); }
        }
        private static void onVoltHighChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule? abat = obj as BatteryModule;
            if (abat != null) abat.HighVolt = (double)args.NewValue;
        }

        public static readonly DependencyProperty VoltProperty = DependencyProperty.Register
                                                                  ("Volt", typeof(double), typeof(BatteryModule),
                                                                   new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onVoltChange), null));
        public double Volt
        {
            get { return (double)GetValue(VoltProperty); }
            set { SetValue(VoltProperty, value); }
        }
        private static void onVoltChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule? abat = obj as BatteryModule;
            if (abat != null) abat.Volt = (double)args.NewValue;
        }

        public static readonly DependencyProperty LevelBlockProperty = DependencyProperty.Register
                                                                      ("LevelBlock", typeof(int), typeof(BatteryModule),
                                                                       new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLevelBlockChange), null));
        public int LevelBlock
        {
            get { return (int)GetValue(LevelBlockProperty); }
            set { SetValue(LevelBlockProperty, value); }
        }
        /// <summary>
        /// Also pushes the new count to ctrBvu.BlockNumber. WPF does not run this callback for the
        /// default of 5, so ctrBvu only receives a count once a different value is set.
        /// </summary>
        private static void onLevelBlockChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule? abat = obj as BatteryModule;
            if (abat != null)
            {
                abat.LevelBlock = (int)args.NewValue;
                abat.ctrBvu.BlockNumber = abat.LevelBlock;
            }
        }
        /// <summary>
        /// Backing field for DisplayVolt, whose setter raises PropertyChanged on every assignment.
        /// </summary>
        private double DisplayVoltProperty;
        public double DisplayVolt
        {
            get { return DisplayVoltProperty; }
            set
            {
                DisplayVoltProperty = value;
                OnPropertyChanged("DisplayVolt");
            }
        }
        /// <summary>
        /// Voltage text such as "12.50V"; it is an auto-property, so UpdateVolt raises
        /// PropertyChanged for it by hand.
        /// </summary>
        public string bVolt { get; set; } = "";
        /// <summary>
        /// Last voltage that was rendered, so UpdateVolt notices a new reading even when the
        /// computed display value is unchanged.
        /// </summary>
        private double CurrentVolt = 0.0;
        /// <summary>
        /// Last seen state of detail slot 9, starting at READY.
        /// </summary>
        kSTATE BattDataState = kSTATE.READY;
        public BatteryModule()
        {
			InitializeComponent();
			// Makes XAML bindings resolve against this control's own properties.
			DataContext = this;
		}

        public BatteryModule(kStruct.tag_module_header hdr)
        {
			InitializeComponent();
			DataContext = this;
            moddata = hdr;
            // Thresholds are read once here; UpdateVolt reloads them only while HighVolt is still
            // 0.
            HighVolt = DSPdata.GetDstackHighVoltage(moddata);
            LowVolt = DSPdata.GetDstackLowVoltage(moddata);
        }

        public void SetVolt(double volSET)
        {
            // Fixed slot in DSP_Detail_State that this control watches.
            byte batteryIndex = 9;
            if (volSET != this.Volt)
            {
                this.Volt = volSET;
                UpdateVolt();
            }
            else
            {
                // For a repeated reading, refresh only if the slot's state moved. For example,
                // 12.0 V arriving again after the state leaves READY caches the new state and
                // calls UpdateVolt.
                if (BattDataState != DSPdata.arrDetail[moddata.DeviceID].DSP_Detail_State[(int)batteryIndex].state)
                {
                    BattDataState = DSPdata.arrDetail[moddata.DeviceID].DSP_Detail_State[(int)batteryIndex].state;
                    this.UpdateVolt();
                }
            }
        }

        public void UpdateVolt()
        {
            // A HighVolt of 0 counts as not yet loaded. This happens after the parameterless
            // constructor, where moddata is still the default header.
            if (this.HighVolt == 0)
            {
                HighVolt = DSPdata.GetDstackHighVoltage(moddata);
                LowVolt = DSPdata.GetDstackLowVoltage(moddata);
            }
            double display = TConvert.BatteryCalc(this.Volt, this.HighVolt, this.LowVolt);
            // Skips all updates when both the display value and the voltage match the last render.
            if ((DisplayVolt != display)|| (CurrentVolt != this.Volt))
            {
                CurrentVolt = Volt;
                DisplayVolt = display;
                bVolt = this.Volt.ToString("0.00V");
                OnPropertyChanged("bVolt");
                // The cast truncates toward zero, so a display value of 63.9 sets posvalue to 63.
                ctrBvu.posvalue = (int)display;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name only when no argument is given; the callers here pass
        /// names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
