/*
 * Shows one PCoreModule for each device counted by PowerCore.PdevCount in wrpPanels, adding
 * modules only for devices past those already built; ClearAllDevice empties the panel and
 * counters.
 */
using DSP.Controls.Device;
using SyvoRio.lib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.ControlBlock
{
    using PCoreModule = JALRENOR.Controls.Device.PCoreModule;
    /// <summary>
    /// PowerCoreMAP.xaml 的互動邏輯
    /// </summary>
    public partial class PowerCoreMAP : UserControl
    {
        private PCoreModule[] devPcore = new PCoreModule[0];

        //Device count
        private int tmpDevCount = 0;
        /// <summary>
        /// Counts the modules created, which bounds the UpdateVU loop; tmpDevCount holds the device
        /// count they were built for.
        /// </summary>
        private int rdyDevCount = 0;

        public PowerCoreMAP()
        {
            InitializeComponent();
        }

        public void UpdateVU()
        {
            if (rdyDevCount == 0)
                return;

            for (int loop1 = 0; loop1 < rdyDevCount; loop1++)
            {

                    devPcore[loop1].UpdateValue();
            }
        }

        public void UpdateBlockData(bool isShow)
        {
            if (tmpDevCount < PowerCore.PdevCount)
                CreatePowerCoreModule();

        }

        /// <summary>
        /// Builds modules from the previous count up to PowerCore.PdevCount, so going from 2 to 5
        /// adds modules 2, 3 and 4, then sets ConnDSP.CreateDeviceModule.
        /// </summary>
        private void CreatePowerCoreModule()
        {
            int preDevCount = tmpDevCount;
            tmpDevCount = PowerCore.PdevCount; //device num
            for (int i = preDevCount; i < tmpDevCount; i++)
            {
                int device_id = i;
                Array.Resize<PCoreModule>(ref devPcore, tmpDevCount);

                devPcore[device_id] = new PCoreModule(device_id);

                wrpPanels.Children.Add(devPcore[i]);

                rdyDevCount++;
            }


            ConnDSP.CreateDeviceModule = true;

        }

        public void ClearAllDevice()
        {
            wrpPanels.Children.Clear();
            devPcore = new PCoreModule[0];

            tmpDevCount = 0;
            rdyDevCount = 0;
        }
    }
}
