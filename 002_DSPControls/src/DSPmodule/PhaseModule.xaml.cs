/*
 * Shows a polarity button for one input or output channel, chosen by the header given to
 * InitialModule. PhaseData reads the channel's pol byte from group data when GroupID is above
 * zero, otherwise from device data. UpdateButton maps that byte to a bound tag and text, and the
 * tag also depends on the OEM setting. A click toggles polarity through ManageDSP, raises
 * evnPhaseChange with the stored link array and redraws the button. Unlike the mute button, this
 * one starts with built-in "Normal" and "Invert" text until the theme supplies localized strings.
 */
using System.Windows;
using System.Windows.Controls;
using SyvoRio.lib;
using DSP.Controls.Themes;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    public partial class PhaseModule : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        // 內部使用
        kStruct.tag_module_header modData = new();
        public int[] chLink;

        // internal
        string bNormal = "Normal";
        /// <summary>
        /// These defaults only last until ThemeChange loads phaNormal and phaInvert from the theme.
        /// </summary>
        string bInvert = "Invert";


        public PhaseModule()
        {
            InitializeComponent();
            // Lets the XAML bind to bButtonContent and bButtonTag on this instance.
            DataContext = this;
        }

        public void InitialModule(kStruct.tag_module_header mod)
        {
            // Must be stored before ThemeChange, because ThemeChange ends in UpdateButton, which
            // reads the channel through this header.
            modData = mod;

            // ⭐ 1. Theme
            ThemeChange();
        }

        // bind
        public string? bButtonContent { get; set; }
        public string? bButtonTag { get; set; }
        public void ThemeChange()
        {
            // Clearing then merging keeps a single theme dictionary, so the lookups below get the
            // current language.
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);

            // ⭐ 2. language
            bNormal = FindResource("phaNormal") as string;
            bInvert = FindResource("phaInvert") as string;

            // button
            UpdateButton();
        }
        /// <summary>
        /// chLink is not read here; it is only passed to evnPhaseChange subscribers and is null
        /// until this runs.
        /// </summary>
        public void UpdateData(int[] chli)
        {
            chLink = chli;
            UpdateButton();
        }

        byte PhaseData
        {
            get
            {
                // With GroupID 2, for example, the value comes from group slot 2 at chindex; with
                // GroupID 0 it comes from device DeviceID at chindex.
                if (modData.GroupID > 0)
                {
                    return (modData.IOside == IOside.Input) ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].pol :
                           ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].pol;
                }
                else
                {
                    return (modData.IOside == IOside.Input) ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].pol :
                            DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].pol;
                }
            }
        }

        private void UpdateButton()
        {
            // Zero selects the normal state and any nonzero pol the inverted state; only the tag
            // depends on the OEM.
            if (PhaseData == 0)
            {
                // For VELNORIA only the Tag changes, to "eq_off" or "mute". The text still comes
                // from bNormal or bInvert.
                if (kStruct.OEMid == OEMname.VELNORIA)
                {
                    bButtonTag = "eq_off";
                }
                else
                {
                    bButtonTag = "phase_nor";
                }

                bButtonContent = bNormal;
            }
            else
            {
                if (kStruct.OEMid == OEMname.VELNORIA)
                {
                    bButtonTag = "mute";
                }
                else
                {
                    bButtonTag = "phase_inv";
                }
                bButtonContent = bInvert;
            }
            // Needed because the bound properties raise no notification when they are set.
            OnPropertyChanged(nameof(bButtonContent));
            OnPropertyChanged(nameof(bButtonTag));
        }

        private void cmdPhase_Click(object sender, RoutedEventArgs e)
        {
            // No mode is passed here, unlike the mute button's INVERT; which polarity results is
            // decided by ManageDSP.
            if (modData.IOside == IOside.Input)
            {
                ManageDSP.INPUT_PHASE(modData);
            }
            else
            {
                ManageDSP.OUTPUT_PHASE(modData);
            }

            // Raised before the redraw; handlers receive chLink, which may still be null.
            if (evnPhaseChange != null) { evnPhaseChange(chLink, kStruct.MODULE_TYPE.PHASE); }
            UpdateButton();
        }


        // 委派宣告
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        // 事件宣告
        public event ctrDataChange? evnPhaseChange;

        // ⭐ INotifyPropertyChanged 需要
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
