/*
 * Contract for both the HID-backed and the mocked managers: a device list, an active device,
 * change notifications, start, refresh and a bootloader jump request.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TalvaZo.Renvenex.Hid
{
    public interface IHidDeviceManager : INotifyPropertyChanged
    {
        ObservableCollection<RenvenexHidDevice> Devices { get; }
        RenvenexHidDevice ActiveDevice { get; }
        bool HasActiveDevice { get; }
        void Start();
        void RefreshDataForActiveDevice();
        bool RequestCustomBootloaderJump();
    }
}
