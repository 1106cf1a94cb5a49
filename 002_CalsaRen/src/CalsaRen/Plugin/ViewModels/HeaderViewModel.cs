using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Services;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// The page header: the active wheel (through HidDeviceService) and the plugin update notice.
    /// </summary>
    internal class HeaderViewModel : ViewModelBase
    {
        public HeaderViewModel(IModifySimHub plugin, HidDeviceViewModel hid) : base("Header", plugin, hid)
        {
            // Runs in the background; the notice appears once the answer is in.
            _ = PluginUpdateService.CheckForPluginUpdates(typeof(HeaderViewModel).Assembly.GetName().Version.ToString());
        }

        public PluginUpdateService PluginUpdateService { get; } = new PluginUpdateService();
    }
}
