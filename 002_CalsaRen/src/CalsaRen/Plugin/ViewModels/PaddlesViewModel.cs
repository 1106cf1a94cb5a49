using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// Workspace holding one chart per paddle. Both charts share the same plugin and HID device
    /// view model.
    /// </summary>
    class PaddlesViewModel : ViewModelBase
    {
        public PaddleChartViewModel LeftPaddleChart { get; }
        public PaddleChartViewModel RightPaddleChart { get; }

        public PaddlesViewModel(IModifySimHub plugin, HidDeviceViewModel hid) : base("Paddles Setup", plugin, hid)
        {
            LeftPaddleChart = new PaddleChartViewModel(isLeftPaddleChart: true, plugin: plugin, hid: hid);
            RightPaddleChart = new PaddleChartViewModel(isLeftPaddleChart: false, plugin: plugin, hid: hid);
        }
    }
}
