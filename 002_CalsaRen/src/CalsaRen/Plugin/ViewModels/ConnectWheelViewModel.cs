using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// The workspace shown while no wheel is connected.
    /// </summary>
    internal class ConnectWheelViewModel : ViewModelBase
    {
        public ConnectWheelViewModel(IModifySimHub plugin, HidDeviceViewModel hid) : base("Connect Wheel", plugin, hid)
        {
        }
    }
}
