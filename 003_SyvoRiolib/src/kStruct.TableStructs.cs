/*
 * Fixed-layout records for a device serial table, internal serial file entries, manufacturer
 * entries and a send record that puts a packet status ahead of device data and detail. Sequential
 * layout with Pack = 1 removes all padding, and the ByValTStr strings sit inline as fixed-width
 * buffers. Each struct is therefore a byte-exact record that Marshal can copy to and from raw
 * buffers. With the default Ansi character set, tag_DSP_SN takes 4 + 18 + 32 + 4 = 58 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SyvoRio.lib
{
    public partial class kStruct
    {
        /////////////////////////////////////////////////////////////////
        /// server serial table
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_DSP_SN
        {
            public int ID;
            /// <summary>
            /// ByValTStr reserves 18 characters inline, and one of them holds the terminating NUL.
            /// At most 17 characters of the string survive marshalling; longer strings are cut.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string dsp_MAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dsp_SN;
            public int dsp_Model;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_Internal_DSP_file
        {
            /// <summary>
            /// Same widths as dsp_MAC and dsp_SN in tag_DSP_SN, without the ID and model fields: 18
            /// + 32 = 50 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string dsp_MAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dsp_SN;
        }

        /////////////////////////////////////////////////////////////////
        /// manufacturer
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_manufacturer
        {
            public int id;
            /// <summary>
            /// Both names get fixed 64-character buffers, so each keeps at most 63 characters after
            /// marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string FullName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string PresentName;
            public int PresetCount;
            public kSTATE Visible;
            public kSTATE ManufacturerState;
            public int create_user;
        }

        /////////////////////////////////////////////////////////////////
        /// PC to PC packets
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SendPKTstatus
        {
            public int ID;
            public int Count;
            public int PKT_no;
            public int PKT_total;

            public SendPKTstatus(int n)
            {
                ID = 0;
                Count = 0;
                PKT_no = 0;
                PKT_total = 0;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_DSP_send
        {
            /// <summary>
            /// SendPKTstatus comes first, so its four ints (16 bytes with Pack = 1) lead the
            /// record, ahead of the device data and detail.
            /// </summary>
            public SendPKTstatus SendStatus;
            public tag_Device DSPdata;
            public tag_Device_Detail DSPdetail;
        }
    }
}
