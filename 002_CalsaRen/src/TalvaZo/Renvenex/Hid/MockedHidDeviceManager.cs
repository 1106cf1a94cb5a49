using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalvaZo.Renvenex.Hid
{
    /// <summary>
    /// Manager that works without hardware. It holds one GT4 device built from the given config and
    /// button bytes, keeps it active, and never talks to HID. Start only raises the notifications a
    /// real start would cause, and the other operations do nothing or report success.
    /// </summary>
    public class MockedHidDeviceManager : IHidDeviceManager
    {
        public ObservableCollection<RenvenexHidDevice> Devices { get; }
        public RenvenexHidDevice ActiveDevice { get; private set; }
        public bool HasActiveDevice => ActiveDevice != null;

        public MockedHidDeviceManager(byte[] configSettings, byte[] buttonMapping)
        {
            var device = new RenvenexHidDevice(
                HidConstants.VendorId, HidConstants.ArturaGt4ProductId,
                "MOCK123456", "Mock Renvenex Wheel");
            device.ConfigSettings.Bytes = configSettings;
            device.ButtonMappings.Bytes = buttonMapping;

            Devices = new ObservableCollection<RenvenexHidDevice> { device };
            // Set without a notification; views bound before Start see the device once Start
            // raises the change events.
            ActiveDevice = device;
        }

        public void Start()
        {
            // Raised so views bound before Start pick up the device, because the constructor sets
            // it silently.
            NotifyPropertyChanged(nameof(Devices));
            NotifyPropertyChanged(nameof(ActiveDevice));
            NotifyPropertyChanged(nameof(HasActiveDevice));
        }

        public void RefreshDataForActiveDevice()
        {
            // nothing to refresh in the mock
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reports success so callers follow their success path without a device.
        /// </summary>
        public bool RequestCustomBootloaderJump()
        {
            // mocked: nothing to send
            return true;
        }
    }
}
