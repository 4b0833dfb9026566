/*
 * Builds one ChannelEditer per channel of a device module and keeps those editors in step with
 * each other. SetDevicePanel stores the header, works out the channel count, and CreateChannel
 * rebuilds the editors inside stkChannel. Each editor's change events come back here and are
 * passed on as BlockUpdate or EQupdate calls to the channels named in the event. Tool commands are
 * forwarded through evnTools. ChannelNum bounds every loop, so the other methods do nothing until
 * SetDevicePanel has run.
 */
using DSP.Controls.Device;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl
{
    /// <summary>
    /// Interaction logic for DevicePanel.xaml
    /// </summary>
    public partial class DevicePanel : UserControl
    {
        /// <summary>
        /// Starts empty so that loops bounded by ChannelNum, which is zero until SetDevicePanel
        /// runs, do nothing; CreateChannel resizes the array to ChannelNum.
        /// </summary>
        ChannelEditer[] channelEditers = new ChannelEditer[0];
        kStruct.tag_module_header modData;
        kStruct.Device_Model Device_Model;
        public DevicePanel()
        {
            InitializeComponent();
        }

        public void UpdateVU()
        {
            for(int index = 0; index < ChannelNum; index++)
            {
                channelEditers[index].UpdateVU();
            }
        }

        /// <summary>
        /// Count of channels shown; it is set only in SetDevicePanel and is the bound for every
        /// loop here.
        /// </summary>
        int ChannelNum;
        public void SetDevicePanel(kStruct.tag_module_header hdr)
        {
            modData = hdr;

            Device_Model = DSPdata.GETmodelData( modData );


            if (modData.IOside == IOside.Input)
                ChannelNum = DSPdata.GetInputPort(modData);
            else
                ChannelNum = DSPdata.GetOutputPort(modData);
            
            // For a processing unit, the port count read first is cast to byte and passed to a
            // DstackModel, and the final count is that model's InputPort or OutputPort for the
            // same side.
            if (Device_Model.DeviceTYPE == kStruct.Device_TYPE.PROCESSING_UNIT)
            {
                kStruct.DstackModel dstk = new kStruct.DstackModel( (byte)ChannelNum);

                if (modData.IOside == IOside.Input)
                    ChannelNum = dstk.InputPort;
                else
                    ChannelNum = dstk.OutputPort;
            }

            
            CreateChannel();
        }

        void CreateChannel()
        {
            Array.Resize(ref channelEditers, ChannelNum);

            // Clearing first removes editors left from an earlier SetDevicePanel call, since their
            // array slots are overwritten below.
            stkChannel.Children.Clear();
            

            
            for (int index = 0; index < ChannelNum; index++)
            {
                int ch = index;
                // Each editor gets its own header, with the panel's device, group and side but its
                // own channel index.
                channelEditers[ch] = new ChannelEditer(new kStruct.tag_module_header(modData.DeviceID, ch, modData.GroupID, modData.IOside));
                channelEditers[ch].Margin = new Thickness(0, 5, 0, 5);

                channelEditers[ch].evnValueChanged += UpdateBlockModule;
                channelEditers[ch].evnEQvalueChanged += UpdateEQblock;
                
                channelEditers[ch].evnTools += cmd_evnTools;

                stkChannel.Children.Add(channelEditers[ch]);
            }

            // Runs only after every editor is created and wired, so that each module block on each
            // channel is refreshed once.
            UpdateBlockModule(SyvoRio.lib.kStruct.MODULE_TYPE.ALL);
        }

        public void UpdateBlockModule(SyvoRio.lib.kStruct.MODULE_TYPE modType)
        {
            for(int chindex = 0; chindex < ChannelNum; chindex++)
            {
                channelEditers[chindex].BlockUpdate(modType);
            }
        }

        private void UpdateBlockModule(kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType, int[] chl)
        {
            // An EQ3_MULTIL change refreshes all channels and ignores chl; any other type
            // refreshes only the listed indexes, and each of those must be below ChannelNum.
            if(modType == kStruct.MODULE_TYPE.EQ3_MULTIL)
            {
                for(int index=0; index<ChannelNum; index++)
                {
                    channelEditers[index].BlockUpdate(modType);
                }

                return;
            }

            for(int index=0; index<chl.Length; index++)
                channelEditers[chl[index]].BlockUpdate(modType);
        }

        private void UpdateEQblock(kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.EQ_CMD cmd, int Section, int[] chl)
        {
            for (int index = 0; index < chl.Length; index++)
                channelEditers[chl[index]].EQupdate(cmd, Section);
        }

        public void ParamResponse(kStruct.Ctr_Responce res, int chindex)
        {
            if (chindex >= ChannelNum)
                return;

            
        }

        public event ToolsCommand evnTools;
        private void cmd_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, SyvoRio.lib.kCOMMAND cmd)
        {
            // Subscribers receive the command before the local refresh below.
            if (evnTools != null)
                evnTools(hdr, mod, cmd);


            // A channel-link command refreshes the module block on each channel index that
            // ManageDSP returns for this header.
            if( cmd == kCOMMAND.MODBUSxCHLINK)
            {
                int[] chs = ManageDSP.GetChannelLink(hdr);

                for (int index = 0; index < chs.Length; index++)
                    channelEditers[chs[index]].BlockUpdate(mod);
            }
        }
    }
}
