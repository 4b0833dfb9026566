/*
 * Shows a mute toggle button for one input or output channel, chosen by the header passed to
 * InitialModule. Mutedata reads that channel's mute byte from group data or device data, and
 * UpdateButton turns it into a tag and localized text that the XAML binds to. A click inverts the
 * mute through ManageDSP, raises evnMuteChange with the stored link array, then redraws the
 * button. InitialModule or ThemeChange must run before the text is useful, because the button
 * strings stay empty until the theme resources are loaded.
 */
using System.Windows;
using System.Windows.Controls;
using SyvoRio.lib;
using DSP.Controls.Themes;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    public partial class MuteModule : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        // data
        kStruct.tag_module_header modData = new();
        /// <summary>
        /// Only stored here and handed to evnMuteChange subscribers; it stays null until UpdateData
        /// is called.
        /// </summary>
        public int[] chLink;

        // internal
        string bMute = "";
        string bUnMute = "";

        public MuteModule()
        {
            InitializeComponent();
            // Bindings in the XAML resolve bButtonContent and bButtonTag on this control.
            DataContext = this;
        }

        public void InitialModule(kStruct.tag_module_header mod)
        {
            modData = mod;

            // ⭐ 1. Theme
            Resources.Clear();
            // Clearing first keeps only one theme dictionary merged, so the FindResource calls
            // below read the current theme's strings.
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);

            // ⭐ 2. language
            bMute = FindResource("mutMute") as string;
            // FindResource throws when the key is missing; with "as", a non-string resource gives
            // null text.
            bUnMute = FindResource("mutUN_Mute") as string;

            // button
            UpdateButton();
        }

        /// <summary>
        /// Same steps as InitialModule minus storing the header, so the text follows a theme or
        /// language switch.
        /// </summary>
        public void ThemeChange()
        {
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);

            // ⭐ 2. language
            bMute = FindResource("mutMute") as string;
            bUnMute = FindResource("mutUN_Mute") as string;

            // button
            UpdateButton();
        }
        public void UpdateData(int[] chli)
        {
            chLink = chli;
            // Refreshes the button from the stored data; it does not write anything to the
            // channel.
            UpdateButton();
        }
        byte Mutedata
        {
            get
            {
                // A GroupID above zero reads the group copy by GroupID; zero or below reads the
                // device copy by DeviceID. Both use chindex and IOside.
                if (modData.GroupID > 0)
                {
                    return (modData.IOside == IOside.Input) ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute :
                           ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Mute;
                }
                else
                {
                    return (modData.IOside == IOside.Input) ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute :
                            DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Mute;
                }
            }
        }

        // bind
        public string? bButtonContent { get; set; }
        public string? bButtonTag { get; set; }
        private void UpdateButton()
        {
            // A zero byte gives tag "mute" with the mutMute text; any other value, such as 1,
            // gives "un_mute" with the mutUN_Mute text.
            if (Mutedata == 0)
            {
                bButtonTag = "mute";
                bButtonContent = bMute;
            }
            else
            {
                bButtonTag = "un_mute";
                bButtonContent = bUnMute;
            }
            // The bound properties are plain auto-properties, so bindings only refresh when these
            // notifications are raised.
            OnPropertyChanged(nameof(bButtonTag));
            OnPropertyChanged(nameof(bButtonContent));
        }
        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            if (modData.IOside == IOside.Input)
            {
                ManageDSP.INPUT_MUTE(modData, kMUTE.INVERT);
            }
            else
            {
                ManageDSP.OUTPUT_MUTE(modData, kMUTE.INVERT);
            }

            // Raised after ManageDSP has inverted the mute, so handlers see the new state.
            // Handlers get chLink, which can be null.
            if (evnMuteChange != null) { evnMuteChange(chLink, kStruct.MODULE_TYPE.MUTE); }
            // Re-reads Mutedata so the button shows whatever state the inversion left.
            UpdateButton();
        }

        // 委派宣告
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        // 事件宣告
        public event ctrDataChange? evnMuteChange;
        // INotifyPropertyChanged 需要
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
