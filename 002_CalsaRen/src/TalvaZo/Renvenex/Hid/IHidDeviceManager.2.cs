using System.Collections.ObjectModel;
using System.ComponentModel;
using TalvaZo.Renvenex.Hid;

namespace TalvaZo.Renvenex.Hid
{
    /// <summary>
    /// Extends INotifyPropertyChanged, so observers can be told of changes to ActiveDevice and
    /// HasActiveDevice.
    /// </summary>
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
