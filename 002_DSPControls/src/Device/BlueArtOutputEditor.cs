using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Output editor of a Blue Art unit: a ChannelEditer for one output side channel. In stereo
    /// mode editor i shows the pair 2i, 2i+1 through its first channel.
    /// </summary>
    public class BlueArtOutputEditor : ChannelEditer
    {
        /// <summary>
        /// Output channel this editor shows, matched against the device response channel.
        /// </summary>
        public int CHidx { get; }

        public BlueArtOutputEditor(tag_module_header hdr, byte index, byte subModel, bool stereo)
            : base(new tag_module_header(hdr.DeviceID, stereo ? index * 2 : index, hdr.GroupID, IOside.OUTPUT))
        {
            CHidx = stereo ? index * 2 : index;
        }

        /// <summary>
        /// ALL asks for a full refresh, which ChannelEditer names ALLDATA.
        /// </summary>
        public void UpdateData(MODULE_TYPE modType)
        {
            if (modType == MODULE_TYPE.ALL)
                modType = MODULE_TYPE.ALLDATA;
            BlockUpdate(modType);
        }

        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
        }

        /// <summary>
        /// The blocks read their levels from the device table, which holds the same levels.
        /// </summary>
        public void UpdateVU(tag_dsp_level level)
        {
            UpdateVU();
        }
    }

    /// <summary>
    /// Output editor of a Blue Art PRO unit: always one output channel per editor.
    /// </summary>
    public class BlueArtProOutputEditor : BlueArtOutputEditor
    {
        public delegate void ChannelModeType(int chindex, bool isStereo);
        /// <summary>
        /// Raised for every other channel in the old or new link list when this channel's link
        /// changes, so their editors can follow.
        /// </summary>
        public event ChannelModeType evnChannelModeType;

        public BlueArtProOutputEditor(tag_module_header hdr, byte index, byte subModel)
            : base(hdr, index, subModel, false)
        {
        }

        public new void UpdateData(MODULE_TYPE modType)
        {
            int[] oldLink = chLink;
            base.UpdateData(modType);
            if (modType == MODULE_TYPE.LINK_CH)
            {
                foreach (int ch in System.Linq.Enumerable.Union(oldLink, chLink))
                    if (ch != CHidx)
                        evnChannelModeType?.Invoke(ch, chLink.Length > 0);
            }
        }

        public void UpdateCHmode()
        {
            BlockUpdate(MODULE_TYPE.LINK_CH);
        }
    }
}
