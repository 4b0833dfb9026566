/*
 * Backs the main page bindings: the device count, the database and program version strings, and
 * two observable lists rebuilt from the shared ManageNetwork and DSPdata tables. Each Update
 * method writes a property and raises PropertyChanged so bound UI refreshes. UpdateDBversion skips
 * the event when the version is unchanged, while the other methods raise it on every call. The
 * list methods clear and refill their collections in place, so bindings keep the same collection
 * instances.
 */
using SyvoRio.lib;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib
{
    public class MainPageView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<IFnetworkList> IFlist { get; set; } = new();
        public ObservableCollection<IFdeviceList> IFdevlist { get; set; } = new();
        public int DSPcount { get; set; }
        public string? DBversion { get; set; }
        public string? PGMversion { get; set; }


        private string? oldDBver;

        public void UpdateDSPcount(int num)
        {
            DSPcount = num;
            OnPropertyChanged(nameof(DSPcount));
        }

        public void UpdateDBversion(string ver)
        {
            if (oldDBver != ver)
            {
                oldDBver = ver;
                DBversion = ver;
                OnPropertyChanged(nameof(DBversion));
            }
        }

        public void UpdatePGMversion(string ver)
        {
            // A PC that is not in MASTER mode gets an S suffix, so 1.2 becomes 1.2 S; the event is
            // raised even when the text is unchanged.
            if (ConnPC.MyPCdata.pcMode != kStruct.PC_MODE.MASTER)
                PGMversion = ver + " S";
            else
                PGMversion = ver;
            OnPropertyChanged(nameof(PGMversion));
        }

        public void UpdateIFlist()
        {
            IFlist.Clear();

            // Reads only the first InterfaceCount adapters, and SelState starts empty for every
            // entry.
            for (int i = 0; i < ManageNetwork.InterfaceCount; i++)
            {
                string networkSelState = "";
                IFlist.Add(new IFnetworkList
                {
                    AdapterName = ManageNetwork.networkAdapters[i].AdapterName,
                    IPstring = ManageNetwork.networkAdapters[i].ipString,
                    SelState = networkSelState
                });
            }
            OnPropertyChanged(nameof(IFlist)); // UI에 변경사항 알림
        }

        public void UpdateIFdevlist()
        {
            // Clearing first makes the list hold exactly devCount entries after each call, with
            // none left over from a previous larger count.
            IFdevlist.Clear();
            for (int i = 0; i < DSPdata.devCount; i++)
            {
                string _state = "";
                // CONNECTED maps to online and any other mode maps to offline, matching the
                // strings DeviceView uses.
                if (DSPdata.arrDevice[i].dev_Mode == kStruct.DEV_MODE.CONNECTED)
                    _state = "online";
                else if (DSPdata.arrDevice[i].dev_Mode == kStruct.DEV_MODE.CONNECTED)
                    _state = "edit";
                else
                    _state = "offline";

                IFdevlist.Add(new IFdeviceList
                {
                    devModel = DSPdata.arrDevice[i].ModelData.ModelName,
                    devName = DSPdata.arrDevice[i].devName,
                    devIP = DSPdata.arrDevice[i].devIPstring,
                    devStatus = _state,
                });
            }
            OnPropertyChanged(nameof(IFdevlist)); // UI에 변경사항 알림
        }
    }
}
