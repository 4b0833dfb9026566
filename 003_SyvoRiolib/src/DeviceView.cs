/*
 * Holds one device's display values and class ID strings for a UI bound through
 * INotifyPropertyChanged. Each Update method maps a numeric state to a class string and raises
 * PropertyChanged for that property only when the state differs from the last one, using private
 * fields as a cache of the last applied value. UpdateDSPlabel instead always raises change events
 * for all three label properties.
 */
using SyvoRio.lib;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib
{
    public class DeviceView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string devModelName { get; set; } = "";
        public string devName { get; set; } = "";
        public string devIP { get; set; } = "";
        public string? btnEditClassID { get; set; }
        public string? labStatusClassID { get; set; }
        public string? stsClassID { get; set; }

        /// <summary>
        /// These hold the last state applied by UpdateButton and UpdateLabel; they start at 0, so a
        /// first call with 0 returns early and leaves the matching class ID null.
        /// </summary>
        private byte btnState = 0;
        private byte dspState = 0;

        private string oldSTS = "";

        public void UpdateButton(byte state)
        {
            if (state == btnState) return;

            btnState = state;
            if (state == 1)
                btnEditClassID = "online";
            else if (state == 2)
                btnEditClassID = "edit";
            else
                btnEditClassID = "offline";

            OnPropertyChanged(nameof(btnEditClassID));
        }

        public void UpdateLabel(byte state)
        {
            if (dspState == state) return;

            dspState = state;
            if (dspState == 1)
                labStatusClassID = "online";
            else if (dspState == 3)
                labStatusClassID = "wait";
            else
                labStatusClassID = "offline";

            OnPropertyChanged(nameof(labStatusClassID));
        }

        public void UpdateStatus(byte blink)
        {
            string var = "off";

            // The prefix comes from the shared kStruct.OnlineRDY flag, so the result can change
            // even when blink stays the same.
            if (kStruct.OnlineRDY) var = "on";

            // Only blink 0, 3 and 4 add a suffix: with OnlineRDY true, blink 3 gives on3 and blink
            // 1 gives plain on.
            if (blink == 0) var = var + "0";
            else if (blink == 3) var = var + "3";
            else if (blink == 4) var = var + "4";

            if (oldSTS != var)
            {
                oldSTS = var;
                stsClassID = oldSTS;
                OnPropertyChanged(nameof(stsClassID));
            }
        }

        public void UpdateDSPlabel(string model, string name, string ip)
        {
            devModelName = model;
            devName = name;
            devIP = ip;

            OnPropertyChanged(nameof(devModelName));
            OnPropertyChanged(nameof(devName));
            OnPropertyChanged(nameof(devIP));
        }
    }
}
