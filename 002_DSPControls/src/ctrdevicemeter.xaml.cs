/*
 * Shows one DSP device as a strip of controls: a level bar for each input and output channel, a
 * status cell for each output, power and system-mute buttons, and a GPIO panel. Setting DeviceID
 * runs CheckID. CheckID reads that device's entry in the shared DSPdata.arrDevice table, rebuilds
 * the child controls in drawVU, then fills in names, colour and status. The level setter,
 * updateStatus and updateContent all index the arrays that drawVU built, so drawVU must have run
 * for the current DeviceID first. Button clicks and child events are passed outward as ChannelMute
 * events that carry the DeviceID.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrDeviceMeter.xaml
    /// </summary>
    public partial class ctrDeviceMeter : UserControl
    {
        /// <summary>
        /// GPI and GPO counts, copied from the model data in drawVU.
        /// </summary>
        public int gpiNumber = 0;   //v2.070
        public int gpoNumber = 0;   //v2.070
        /// <summary>
        /// The larger of gpiNumber and gpoNumber, which sets how many ctrGPIO rows exist and bounds
        /// the GPIO loop in updateStatus.
        /// </summary>
        int gpioNum = 0; //v2.070

        /// <summary>
        /// Child controls rebuilt by drawVU, sized by inputNumber, outputNumber and gpioNum;
        /// outputStatus is only filled when the model type is not NONE.
        /// </summary>
        ctrVUstatus[] inputVUstatus;
        ctrVUstatus[] outputVUstatus;
        ctrStatus[] outputStatus;
        ctrGPIO[] ctrGPIOs;

        public const int DefaultModel = 0;
        /// <summary>
        /// -1 means no device is selected; drawVU returns at once for it, so the constructor draws
        /// nothing until a real DeviceID is set.
        /// </summary>
        public const int DefaultDeviceID = -1;
        /// <summary>
        /// Picks UpdateDbVU when true and UpdateLogVU when false as level frames arrive.
        /// </summary>
        bool vuType = false;

        /// <summary>
        /// Channel counts read in drawVU; they bound every per-channel loop in this class.
        /// </summary>
        public int inputNumber { get; set; }
        public int outputNumber { get; set; }
        public kStruct.Device_TYPE modelType { get; set; } //V2.01

        public int modelID
        {
            get { return (int)GetValue(ModelIDProperty); }
            set { SetValue(ModelIDProperty, value); }
        }

        // Using a DependencyProperty as the backing store for modelID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ModelIDProperty =
            DependencyProperty.Register("modelID", typeof(int), typeof(ctrDeviceMeter),
           new FrameworkPropertyMetadata(DefaultModel, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
           new PropertyChangedCallback(onModelChange)));


        /// <summary>
        /// Runs only when modelID gets a new value, and redraws the meters.
        /// </summary>
        private static void onModelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrDeviceMeter Dm = obj as ctrDeviceMeter;
            if (Dm != null)
            {
                Dm.outputNumber = (int)args.NewValue;   //Model
                Dm.drawVU();
            }
        }


        public int DeviceID
        {
            get { return (int)GetValue(DeviceIDproperty); }
            set { SetValue(DeviceIDproperty, value); }
        }

        // Using a DependencyProperty as the backing store for DeviceID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DeviceIDproperty =
            DependencyProperty.Register("DeviceID", typeof(int), typeof(ctrDeviceMeter),
           new FrameworkPropertyMetadata(DefaultDeviceID, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
           new PropertyChangedCallback(onDeviceIDchange)));

        /// <summary>
        /// Runs only when DeviceID gets a new value, so assigning or binding a device index reloads
        /// the whole strip through CheckID.
        /// </summary>
        private static void onDeviceIDchange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ctrDeviceMeter Dm = obj as ctrDeviceMeter;
            if (Dm != null)
            {
                Dm.DeviceID = (int)args.NewValue;   //DeviceID
                Dm.CheckID();
            }
        }

        public string DeviceIP { get; set; }


        /// <summary>
        /// Write-only: each assignment pushes one frame of readings into the bars. Input i reads
        /// input_meter[i], and output i reads out_meter[i] and limit_meter[i], so those arrays in
        /// value must hold at least inputNumber and outputNumber entries.
        /// </summary>
        public DataStruct.tag_level level  //V2.01
        {
            set
            {
                for (int i = 0; i < inputNumber; i++)
                {
                    if (vuType == true)
                    {
                        inputVUstatus[i].UpdateDbVU(value.input_meter[i]);
                    }
                    else
                    {
                        inputVUstatus[i].UpdateLogVU(value.input_meter[i]);
                    }
                }

                for (int i = 0; i < outputNumber; i++)
                {
                    // The limiter mark comes from the stored device parameters, not from the
                    // frame, so it follows the last rms_limit.bypass value held in DSPdata.
                    if (DSPdata.arrDevice[DeviceID].OutputData[i].rms_limit.bypass == 1)    //v2.059
                    {
                        outputVUstatus[i].isLimit = true;
                    }
                    else
                    {
                        outputVUstatus[i].isLimit = false;
                    }

                    if (vuType == true)
                    {
                        outputVUstatus[i].UpdateDbVU(value.out_meter[i], value.limit_meter[i]);
                    }
                    else
                    {
                        outputVUstatus[i].UpdateLogVU(value.out_meter[i], value.limit_meter[i]);
                    }
                }
            }
        }

        public ctrDeviceMeter()
        {
            InitializeComponent();
            drawVU();
        }

        /// <summary>
        /// Starts with the GPIO panel at zero width and only the show button visible.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cmdShowGPIO.Visibility = Visibility.Visible;
            cmdHideGPIO.Visibility = Visibility.Hidden;
            borGPIO.Width = 0;
        }


        /// <summary>
        /// DeviceID must be a valid index into DSPdata.arrDevice, because every step here reads
        /// that entry.
        /// </summary>
        public void CheckID()
        {
            modelID = DSPdata.arrDevice[DeviceID].ModelData.ID;
            // Called directly because the modelID callback fires only when the value changes; two
            // devices with the same ID value would otherwise keep the controls built for the
            // previous one.
            drawVU();
            string _name = new string(DSPdata.arrDevice[DeviceID].DeviceDetail.deviceName);
            labDeviceName.Content = kStruct.trimChartoString(_name);
            labDeviceIP.Content = DSPdata.arrDevice[DeviceID].devIPstring;

            labModelName.Content = DSPdata.arrDevice[DeviceID].ModelData.ModelName; //2.012


            if (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.DP242 ||
                DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.DP482||
                DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.DP302)
            {
                // vuType selects the dB scale for these models and is cleared for all others.
                vuType = true;
            }
            else
            {
                vuType = false;
            }

            // Both calls index the arrays drawVU has just rebuilt, so they must come after it.
            updateContent();
            updateStatus();

            // A GroupID of 0 is treated as no group, so the label is blanked.
            if (DSPdata.arrDevice[DeviceID].Parameter.GroupID != 0)
            {
                labGroupName.Content = DSPdata.arrDevice[DeviceID].devGroupName;
            }
            else
            {
                labGroupName.Content = "";
            }


        }


        public void drawVU()
        {

            // Returns before touching DSPdata, since -1 is not a table index; the existing
            // controls stay as they are.
            if (DeviceID == -1)
            {
                return;
            }

            inputNumber = DSPdata.arrDevice[DeviceID].ModelData.Input_DSP;   //v2.018
            outputNumber = DSPdata.arrDevice[DeviceID].ModelData.Output_DSP;   //v2.018
            modelType = DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE;   //2.012
            gpiNumber = DSPdata.arrDevice[DeviceID].ModelData.GPI;   //2.070
            gpoNumber = DSPdata.arrDevice[DeviceID].ModelData.GPO;   //2.070

            outputStatus = new ctrStatus[outputNumber];

            inputVUstatus = new ctrVUstatus[inputNumber];
            outputVUstatus = new ctrVUstatus[outputNumber];


            // Children and row definitions are cleared before refilling, so repeated calls do not
            // pile up rows.
            grdINPUT.Children.Clear();
            grdINPUT.RowDefinitions.Clear();
            grdINPUT.ColumnDefinitions.Clear();
            grdOUTPUT.Children.Clear();
            grdOUTPUT.RowDefinitions.Clear();
            grdOUTPUT.ColumnDefinitions.Clear();
            grdStatus.Children.Clear();
            grdStatus.RowDefinitions.Clear();
            grdStatus.ColumnDefinitions.Clear();

            // Row is the larger channel count, so all three grids get the same rows and line up:
            // with 4 inputs and 8 outputs, Row is 8 and the last 4 input rows stay empty.
            int Row = 0;

            if (inputNumber > outputNumber)
            {
                Row = inputNumber;
            }
            else if (outputNumber > inputNumber)
            {
                Row = outputNumber;
            }
            else
            {
                Row = outputNumber;
            }

            for (int i = 0; i < Row; i++)
            {
                RowDefinition rowDef1 = new RowDefinition();
                RowDefinition rowDef2 = new RowDefinition();
                RowDefinition rowDef3 = new RowDefinition();
                grdINPUT.RowDefinitions.Add(rowDef1);
                grdOUTPUT.RowDefinitions.Add(rowDef2);
                grdStatus.RowDefinitions.Add(rowDef3);
            }

            for (int i = 0; i < inputNumber; i++)
            {
                inputVUstatus[i] = new ctrVUstatus();
                inputVUstatus[i].vuChannel = i;
                // Each bar keeps its channel index, so a mute click reports it through
                // muteChannelInput, which adds the DeviceID.
                inputVUstatus[i].evnMute += new ctrVUstatus.muteChannel(muteChannelInput);
                Grid.SetRow(inputVUstatus[i], i);
                grdINPUT.Children.Add(inputVUstatus[i]);
            }

            for (int i = 0; i < outputNumber; i++)
            {
                outputVUstatus[i] = new ctrVUstatus();
                outputVUstatus[i].vuChannel = i;
                outputVUstatus[i].evnMute += new ctrVUstatus.muteChannel(muteChannelOutput);
                Grid.SetRow(outputVUstatus[i], i);
                grdOUTPUT.Children.Add(outputVUstatus[i]);
            }

            //v2.011
            if (modelType != kStruct.Device_TYPE.NONE)
            {
                for (int i = 0; i < outputNumber; i++)
                {
                    outputStatus[i] = new ctrStatus();
                    Grid.SetRow(outputStatus[i], i);
                    grdStatus.Children.Add(outputStatus[i]);
                }
                borVoltStatus.Visibility = Visibility.Visible;
                cmdPower.Visibility = Visibility.Visible;
            }
            else
            {
                borVoltStatus.Visibility = Visibility.Hidden;
                cmdPower.Visibility = Visibility.Hidden;

                cmdShowGPIO.Visibility = Visibility.Visible;
                cmdHideGPIO.Visibility = Visibility.Hidden;
            }

            //V2.070
            if (gpiNumber > gpoNumber)
            {
                gpioNum = gpiNumber;
            }
            else
            {
                gpioNum = gpoNumber;
            }

            stkGPIO.Children.Clear();
            ctrGPIOs = new ctrGPIO[gpioNum];

            for (int i = 0; i < gpioNum; i++)
            {
                ctrGPIOs[i] = new ctrGPIO();
                ctrGPIOs[i].GPIONUM = i;
                ctrGPIOs[i].evnGPO += new ctrGPIO.GPOtrig(gpoTick);
                // Labels use zero-based, three-digit numbers: index 7 gives GPI 007 and GPO 007.
                ctrGPIOs[i].gpiName = "GPI " + i.ToString("000");
                ctrGPIOs[i].gpoName = "GPO " + i.ToString("000");
                stkGPIO.Children.Add(ctrGPIOs[i]);
            }


            this.InvalidateVisual();
        }

        /// <summary>
        /// Copies mute, clip, protection, temperature, supply-voltage and GPIO states from DSPdata
        /// into the existing controls without redrawing, so drawVU must already match the device.
        /// </summary>
        public void updateStatus()
        {
            //sMuteSystem  v2.044
            if (DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute == kMUTE.MUTE_ON)
            {
                cmdSystemMute.Tag = "mute_small";
            }
            else
            {
                cmdSystemMute.Tag = "un_mute_small";
            }


            for (int i = 0; i < inputNumber; i++)
            {
                inputVUstatus[i].Mute = DSPdata.arrDevice[DeviceID].DSPstatus.inMute[i];
            }
            for (int i = 0; i < outputNumber; i++)
            {
                outputVUstatus[i].Mute = DSPdata.arrDevice[DeviceID].DSPstatus.outMute[i];
            }

            if (modelType != kStruct.Device_TYPE.NONE)   //2.012
            {
                for (int i = 0; i < outputNumber; i++)
                {
                    outputStatus[i].clip = DSPdata.arrDevice[DeviceID].DSPstatus.clip[i];
                    outputStatus[i].prot = DSPdata.arrDevice[DeviceID].DSPstatus.protec[i];
                    outputStatus[i].temp = DSPdata.arrDevice[DeviceID].DSPstatus.temp[i];
                }

                //v2.016                
                labVAC.Content = DSPdata.arrDevice[DeviceID].DSPstatus.vac.ToString();
                labVDC.Content = DSPdata.arrDevice[DeviceID].DSPstatus.vdc.ToString();



                // GPO[0] also acts as the power state: 0xff shows power_on and any other value
                // shows power_off; cmdPower_Click toggles the same byte.
                if (DSPdata.arrDevice[DeviceID].GPO[0] == 0xff)
                {
                    cmdPower.Tag = "power_on";
                }
                else
                {
                    cmdPower.Tag = "power_off";
                }
            }
            else
            {
                cmdPower.Tag = "power_off";
            }


            //V2.070
            for (int i = 0; i < gpioNum; i++)
            {
                ctrGPIOs[i].gpiData = DSPdata.arrDevice[DeviceID].GPI[i];
                ctrGPIOs[i].gpoData = DSPdata.arrDevice[DeviceID].GPO[i];
            }
        }

        /// <summary>
        /// Returns with no changes when the device has no IP string, so channel names and the
        /// background stay as they were.
        /// </summary>
        public void updateContent()
        {
            if (DSPdata.arrDevice[DeviceID].devIPstring == null)
            {
                return;
            }

            for (int i = 0; i < inputNumber; i++)
            {
                string _name = new string(DSPdata.arrDevice[DeviceID].InputData[i].name);
                inputVUstatus[i].Content = kStruct.trimChartoString(_name);
            }
            for (int i = 0; i < outputNumber; i++)
            {
                string _name = new string(DSPdata.arrDevice[DeviceID].OutputData[i].name);
                outputVUstatus[i].Content = kStruct.trimChartoString(_name);
            }


            //v2.017 device color code
            if (DSPdata.arrDevice[DeviceID].devColor.enable == 0xff)
            {
                byte _R = DSPdata.arrDevice[DeviceID].devColor.R;
                byte _G = DSPdata.arrDevice[DeviceID].devColor.G;
                byte _B = DSPdata.arrDevice[DeviceID].devColor.B;

                borBG.Background = new SolidColorBrush(Color.FromRgb(_R, _G, _B));
            }
            else
            {
                borBG.Background = (SolidColorBrush)(new BrushConverter().ConvertFromString("#FF6E6C6C"));

            }

        }

        /// <summary>
        /// Toggles the pressed output between 0 and 0xff, treating any nonzero byte as on. It then
        /// raises evnPower with channel 0; gpoNum is not passed on, so the listener has to read the
        /// new byte from DSPdata.
        /// </summary>
        void gpoTick(int gpoNum, byte data)
        {
            if (DSPdata.arrDevice[DeviceID].GPO[gpoNum] == 0)
            {
                DSPdata.arrDevice[DeviceID].GPO[gpoNum] = 0xff;
            }
            else
            {
                DSPdata.arrDevice[DeviceID].GPO[gpoNum] = 0;
            }

            if (evnPower != null)
            {
                this.evnPower(DeviceID, 0);
            }
        }

        /// <summary>
        /// Each event carries the DeviceID and a channel; evnSYSmute and evnPower always pass 0 as
        /// the channel.
        /// </summary>
        public event ChannelMute evnINPUTmute;
        public event ChannelMute evnOUTPUTmute;
        public event ChannelMute evnSYSmute;    //v2.045
        public event ChannelMute evnPower;      //v2.045

        public delegate void ChannelMute(int DeviceID, int channel);
        public delegate void GPOtick(int DeviceID, int gpoNum);

        /// <summary>
        /// Child bars report only their channel, so these wrappers add the DeviceID before
        /// forwarding.
        /// </summary>
        void muteChannelInput(int Channel)
        {
            if (evnINPUTmute != null)
            {
                this.evnINPUTmute(DeviceID, Channel);
            }
        }

        void muteChannelOutput(int Channel)
        {
            if (evnOUTPUTmute != null)
            {
                this.evnOUTPUTmute(DeviceID, Channel);
            }
        }

        //v2.045
        private void cmdSystemMute_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event; the mute icon changes when updateStatus next reads sys_mute.
            if (evnSYSmute != null)
            {
                this.evnSYSmute(DeviceID, 0);
            }

        }


        private void cmdPower_Click(object sender, RoutedEventArgs e)
        {
            // Unlike gpoTick, this tests for 0xff: 0xff becomes 0, and any other value becomes
            // 0xff, which updateStatus then shows as power_on.
            if (DSPdata.arrDevice[DeviceID].GPO[0] == 0xff)
            {
                DSPdata.arrDevice[DeviceID].GPO[0] = 0;
            }
            else
            {
                DSPdata.arrDevice[DeviceID].GPO[0] = 0xff;
            }

            if (evnPower != null)
            {
                this.evnPower(DeviceID, 0);
            }
        }

        /// <summary>
        /// Only swaps which of the two buttons is visible; borGPIO's width is not changed here.
        /// </summary>
        private void cmdShowGPIO_Click(object sender, RoutedEventArgs e)
        {
            cmdShowGPIO.Visibility = Visibility.Hidden;
            cmdHideGPIO.Visibility = Visibility.Visible;
        }

        private void cmdHideGPIO_Click(object sender, RoutedEventArgs e)
        {
            cmdHideGPIO.Visibility = Visibility.Hidden;
            cmdShowGPIO.Visibility = Visibility.Visible;
        }

    }

}
