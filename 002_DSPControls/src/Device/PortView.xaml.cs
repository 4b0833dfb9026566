/*
 * Builds a device's port panel from a tag_Device_Port description. It creates one BlockPort per
 * analog and digital port, stacks the inputs in stkPort and the outputs in stkPortOut, and gives
 * each block its own tag_module_header. Every block's evnDataChange goes to BlockDataChange, which
 * refreshes either all blocks on the changed side or only the blocks named by channel index. The
 * UpdateData overloads and UpdateVU push settings and meter levels into the blocks, and their
 * loops run to the port counts that the hdr constructor also uses to size the block arrays.
 */
using System.Windows.Controls;

using DSP.Controls.ControlBlock;

using SyvoRio.lib;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device;

/// <summary>
/// Interaction logic for PortView.xaml
/// </summary>
public partial class PortView : UserControl
{
    /// <summary>
    /// Header of the device shown here. Its DeviceID goes into every port header, and its GroupID
    /// decides which table subModel reads.
    /// </summary>
    private tag_module_header moddata;
    private tag_Device_Port DevicePort;
    /// <summary>
    /// Index offset for digital inputs: 4 when the digital input type is Dante, otherwise 0. It
    /// shifts both the port index in each digital block's header and the level index read in
    /// UpdateVU.
    /// </summary>
    private int InputDigitalExtra = 0;
    /// <summary>
    /// The same offset for digital outputs, keyed on the digital output type.
    /// </summary>
    private int OutputDigitalExtra = 0;


    /// <summary>
    /// Read from the group table when GroupID is above zero and from the device table otherwise.
    /// BlockDataChange maps channels past the analog ports onto digital blocks only when this is
    /// non-zero.
    /// </summary>
    private byte subModel
    {
        get
        {
            if (moddata.GroupID > 0)
                return (byte)ManageGroup.arrGroupDevice[moddata.DeviceID].SubModel;
            else
                return SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].DeviceDetail.SubModel;
        }
    }

    /// <summary>
    /// These start as empty arrays rather than null. The constructor replaces each one with an
    /// array of its port count when that count is above zero.
    /// </summary>
    BlockPort[] PortBlockInputAnalog = new BlockPort[0];
    BlockPort[] PortBlockInputDante = new BlockPort[0];
    BlockPort[] PortBlockOutputAnalog = new BlockPort[0];
    BlockPort[] PortBlockOutputDante = new BlockPort[0];

    public PortView()
    {
        this.InitializeComponent();
    }

    public PortView(tag_module_header hdr)
    {
        InitializeComponent();

        moddata = hdr;
        DevicePort = new tag_Device_Port(moddata);

        // The offsets must be set before the loops below, because those loops add them to each
        // digital port's index.
        if (DevicePort.PortInputDigitalType == DigitalPortType.Dante)
            InputDigitalExtra = 4;
        if (DevicePort.PortOutputDigitalType == DigitalPortType.Dante)
            OutputDigitalExtra = 4;

        stkPort.Children.Clear();
        if (DevicePort.PortInputAnalogNum > 0)
        {
            PortBlockInputAnalog = new BlockPort[DevicePort.PortInputAnalogNum];
            for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            {
                // Each analog block gets its own header: the device ID, the port's index within
                // its group, and the IOside that tells input from output.
                var port = new tag_module_header(this.moddata.DeviceID, i, 0, IOside.INPUT);
                PortBlockInputAnalog[i] = new BlockPort(port, PortType.Analog);
                PortBlockInputAnalog[i].evnDataChange += BlockDataChange;
                stkPort.Children.Add(PortBlockInputAnalog[i]);
                // Advances ProcBar once for each block created.
                ProcBar.INCtab();
            }
        }

        if (DevicePort.PortInputDigitalNum > 0)
        {
            PortBlockInputDante = new BlockPort[DevicePort.PortInputDigitalNum];
            for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            {
                // A digital header carries index i plus the offset, so with Dante the first
                // digital input block is index 4. Its port type comes from converting the digital
                // port type instead of being fixed to Analog.
                var port = new tag_module_header(this.moddata.DeviceID, i + InputDigitalExtra, 0, IOside.DANTEinput);
                PortBlockInputDante[i] = new BlockPort(port, TConvert.PortTypeConverter(DevicePort.PortInputDigitalType));
                PortBlockInputDante[i].evnDataChange += BlockDataChange;
                stkPort.Children.Add(PortBlockInputDante[i]);
                ProcBar.INCtab();
            }
        }

        if (DevicePort.PortOutputAnalogNum > 0)
        {
            PortBlockOutputAnalog = new BlockPort[DevicePort.PortOutputAnalogNum];
            for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            {
                var port = new tag_module_header(this.moddata.DeviceID, i, 0, IOside.OUTPUT);
                PortBlockOutputAnalog[i] = new BlockPort(port, PortType.Analog);
                PortBlockOutputAnalog[i].evnDataChange += BlockDataChange;
                stkPortOut.Children.Add(PortBlockOutputAnalog[i]);
                ProcBar.INCtab();
            }
        }
        if (DevicePort.PortOutputDigitalNum > 0)
        {
            PortBlockOutputDante = new BlockPort[DevicePort.PortOutputDigitalNum];
            for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            {
                var port = new tag_module_header(this.moddata.DeviceID, i + OutputDigitalExtra, 0, IOside.DANTEoutput);
                PortBlockOutputDante[i] = new BlockPort(port, TConvert.PortTypeConverter(DevicePort.PortOutputDigitalType));
                PortBlockOutputDante[i].evnDataChange += BlockDataChange;
                stkPortOut.Children.Add(PortBlockOutputDante[i]);
                ProcBar.INCtab();
            }
        }
    }

    /// <summary>
    /// Refreshes every block in all four groups, looping to the port counts, which match the array
    /// lengths the constructor set.
    /// </summary>
    public void UpdateData()
    {
        for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            this.PortBlockInputAnalog[i].UpdateData();
        for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            this.PortBlockInputDante[i].UpdateData();
        for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            this.PortBlockOutputAnalog[i].UpdateData();
        for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            this.PortBlockOutputDante[i].UpdateData();
    }

    /// <summary>
    /// Passes mtype on to each block's own UpdateData.
    /// </summary>
    public void UpdateData(MODULE_TYPE mtype)
    {
        for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
            PortBlockInputAnalog[i].UpdateData(mtype);
        for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
            PortBlockInputDante[i].UpdateData(mtype);
        for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
            PortBlockOutputAnalog[i].UpdateData(mtype);
        for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
            PortBlockOutputDante[i].UpdateData(mtype);
    }

    /// <summary>
    /// Refreshes one group only: INPUT and OUTPUT select the analog blocks, and DANTEinput and
    /// DANTEoutput the digital ones. Any other side does nothing.
    /// </summary>
    public void UpdateData(IOside side)
    {
        if (side == IOside.INPUT)
            for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
                this.PortBlockInputAnalog[i].UpdateData();
        else if (side == IOside.DANTEinput)
            for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
                this.PortBlockInputDante[i].UpdateData();
        else if (side == IOside.OUTPUT)
            for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
                this.PortBlockOutputAnalog[i].UpdateData();
        else if (side == IOside.DANTEoutput)
            for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
                this.PortBlockOutputDante[i].UpdateData();
    }

    /// <summary>
    /// Analog blocks read the level at their own index, and digital blocks at their index plus the
    /// offset. For example, with Dante inputs, digital block 0 reads INPUT_DIGITAL_PORT_level[4].
    /// </summary>
    public void UpdateVU(tag_dsp_level tmpLevel)
    {
        for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
        {
            var lv = tmpLevel.INPUT_ANALOG_PORT_level[i];
            this.PortBlockInputAnalog[i].UpdateVU(lv);
        }
        for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
        {
            var lv = tmpLevel.OUTPUT_ANALOG_PORT_level[i];
            this.PortBlockOutputAnalog[i].UpdateVU(lv);
        }
        for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
        {
            var lv = tmpLevel.INPUT_DIGITAL_PORT_level[i + InputDigitalExtra];
            this.PortBlockInputDante[i].UpdateVU(lv);
        }
        for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
        {
            var lv = tmpLevel.OUTPUT_DIGITAL_PORT_level[i + OutputDigitalExtra];
            this.PortBlockOutputDante[i].UpdateVU(lv);
        }
    }


    /// <summary>
    /// PORTLINE and GROUPgPORT changes refresh every analog and digital block on the changed side.
    /// Any other module type refreshes only the channels listed in chl, and an empty chl does
    /// nothing.
    /// </summary>
    private void BlockDataChange(int[] chl, MODULE_TYPE mod, IOside side)
    {
        if (mod == MODULE_TYPE.PORTLINE | mod == MODULE_TYPE.GROUPgPORT)
        {
            if (side == IOside.INPUT | side == IOside.DANTEinput)
            {
                for (int i = 0; i < DevicePort.PortInputAnalogNum; i++)
                    PortBlockInputAnalog[i].UpdateData(mod);
                for (int i = 0; i < DevicePort.PortInputDigitalNum; i++)
                    PortBlockInputDante[i].UpdateData(mod);
            }
            else if (side == IOside.OUTPUT | side == IOside.DANTEoutput)
            {
                for (int i = 0; i < DevicePort.PortOutputAnalogNum; i++)
                    PortBlockOutputAnalog[i].UpdateData(mod);
                for (int i = 0; i < DevicePort.PortOutputDigitalNum; i++)
                    PortBlockOutputDante[i].UpdateData(mod);
            }
        }
        else
        {
            if (chl.Length > 0)
            {
                if (side == IOside.INPUT | side == IOside.DANTEinput)
                {
                    for (int ch = 0; ch < chl.Length; ch++)
                    {
                        // A channel below the analog count is an analog block; otherwise, when
                        // subModel is non-zero, it maps to a digital block. With 8 analog inputs
                        // and the Dante offset of 4, channel 14 refreshes PortBlockInputDante[14 -
                        // 8 - 4], which is PortBlockInputDante[2].
                        if ((chl[ch]) < (DevicePort.PortInputAnalogNum))
                            PortBlockInputAnalog[chl[ch]].UpdateData(mod);
                        else if ((subModel > 0))
                            PortBlockInputDante[chl[ch] - DevicePort.PortInputAnalogNum - InputDigitalExtra].UpdateData(mod);
                    }
                }
                else if (side == IOside.OUTPUT | side == IOside.DANTEoutput)
                {
                    for (int ch = 0; ch < chl.Length; ch++)
                    {
                        if ((chl[ch]) < (DevicePort.PortOutputAnalogNum))
                            PortBlockOutputAnalog[chl[ch]].UpdateData(mod);
                        else if ((subModel > 0))
                            PortBlockOutputDante[chl[ch] - DevicePort.PortOutputAnalogNum - OutputDigitalExtra].UpdateData(mod);
                    }
                }
            }
        }

    }



}
