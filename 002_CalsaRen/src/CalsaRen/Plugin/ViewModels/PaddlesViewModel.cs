/*
 * Groups two paddle chart view models, one per side, under a workspace titled "Paddles Setup";
 * both charts share the plugin and HID device service passed in by the caller.
 */
using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;

namespace CalsaRen.Plugin.ViewModels
{
    class PaddlesViewModel : ViewModelBase
    {
        public PaddleChartViewModel LeftPaddleChart { get; }
        public PaddleChartViewModel RightPaddleChart { get; }

        public PaddlesViewModel(IModifySimHub plugin, HidDeviceViewModel hid) : base("Paddles Setup", plugin, hid)
        {
            LeftPaddleChart = new PaddleChartViewModel(left: true, plugin: plugin, hid: hid);
            RightPaddleChart = new PaddleChartViewModel(left: false, plugin: plugin, hid: hid);
        }
    }
}
