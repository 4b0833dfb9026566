/*
 * Exposes an output channel's FIR bypass flag and coefficients for binding, reading and writing
 * them in shared device or group tables chosen by the header's GroupID. The header constructor
 * stores the header and fetches linked channels through ManageDSP.GetChannelLink. It then takes
 * the model's FIR tap limit for the header's side and copies coefficients through GetFirData.
 * Setting FIR_Bypass writes the flag to the channel and every linked channel, raises a change for
 * FIRbypassStyle, then calls ManageDSP.OUTPUT_FIR_BYPASS. Input-side headers read as BYPASS with
 * no coefficients, and their flag is never stored.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    public class FIR_DATA : INotifyPropertyChanged
    {
        /// <summary>
        /// Channel indexes that receive the same bypass value as this channel; assigned only by the
        /// header constructor.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Number of nonzero coefficients among those copied into firData, recounted from 0 by each
        /// GetFirData call.
        /// </summary>
        public int FirDataTap;
        /// <summary>
        /// The device model's tap limit for the header's side; GetFirData copies no more than this
        /// many coefficients.
        /// </summary>
        public int ModelFirTap;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public kBYPASS FIR_Bypass
        {
            set
            {
                byte val;

                // FLIP toggles the current value: 0 becomes 1, and any other value becomes 0.
                if (value == kBYPASS.FLIP)
                {
                    if ((byte)FIR_Bypass == 0) val = 1; else val = 0;
                }
                else
                {
                    val = (byte)value;
                }

                // Only OUTPUT channels are written, yet for an input header the change event and
                // OUTPUT_FIR_BYPASS still run.
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT) ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass = val;
                }
                else
                {
                    if (modData.IOside == IOside.OUTPUT) DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass = val;
                }

                // Each linked index is written in the same table as the main channel, group or
                // device, with the same val.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.OUTPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].FirBypass = val;
                        }
                        else
                        {
                            if (modData.IOside == IOside.OUTPUT)
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].FirBypass = val;
                        }
                    }
                }

                // FIRbypassStyle is derived from FIR_Bypass, so raising it refreshes the bound
                // style; no event is raised for FIR_Bypass itself.
                OnPropertyChanged("FIRbypassStyle");

                ManageDSP.OUTPUT_FIR_BYPASS(modData);
            }
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT)
                        return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass;
                    else
                        return kBYPASS.BYPASS;
                }
                else
                {
                    if (modData.IOside == IOside.OUTPUT)
                        return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass;
                    else
                        return kBYPASS.BYPASS;
                }
            }
        }
        public string FIRbypassStyle
        {
            get
            {
                string css;

                // A bypass value of 0 gives "fir_off"; any nonzero value, such as 1, gives
                // "fir_on".
                if ((byte)FIR_Bypass == 0) css = "fir_off"; else css = "fir_on";
                return css;
            }
        }

        /// <summary>
        /// Coefficients come from ManageGroup.arrFIRgroupData or DSPdata.arrFIRdata, selected by
        /// GroupID the same way as the bypass flag.
        /// </summary>
        public float[] raw_fir_data
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        return ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[modData.chindex].fir_coefs;
                    }
                    else
                    {
                        return new float[0];
                    }
                }
                else
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        return DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[modData.chindex].fir_coefs;
                    }
                    else
                    {
                        return new float[0];
                    }
                }
            }
        }

        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);

        /// <summary>
        /// Coefficients widened from float to double and cut to at most ModelFirTap entries; empty
        /// until GetFirData runs.
        /// </summary>
        public double[] firData = new double[0];

        public FIR_DATA()
        {
        }

        public FIR_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;

            chLink = ManageDSP.GetChannelLink(modData);

            // The tap limit is always read from DSPdata.arrDevice by DeviceID, even when the
            // channel belongs to a group.
            if ((byte)modData.IOside == (byte)IOside.INPUT)
            {
                ModelFirTap = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_FIR;
            }
            else
            {
                ModelFirTap = DSPdata.arrDevice[modData.DeviceID].ModelData.Output_FIR;
            }

            GetFirData();
        }
        public void GetFirData()
        {
            int firTap = raw_fir_data.Length;

            FirDataTap = 0;

            // Copies min(stored length, ModelFirTap) values: with 4096 stored and a limit of 2048,
            // firData gets 2048 entries, while 512 stored gives 512.
            if (firTap >= ModelFirTap)
            {
                firData = new double[ModelFirTap];

                for (int i = 0; i < ModelFirTap; i++)
                {
                    firData[i] = raw_fir_data[i];
                    // Zeros are copied but not counted, so [0.5, 0, 0.2] gives firData length 3
                    // and FirDataTap 2.
                    if (raw_fir_data[i] != 0) FirDataTap++;
                }
            }
            else
            {
                firData = new double[firTap];

                for (int i = 0; i < firTap; i++)
                {
                    firData[i] = raw_fir_data[i];
                    if (raw_fir_data[i] != 0) FirDataTap++;
                }
            }
        }
    }
}
