using System.Windows.Input;
using CalsaRen.Common;
using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Models;
using CalsaRen.Plugin.Views;
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// The dials workspace: the position labels of both dials, kept in the plugin's settings, and
    /// the capture of a custom modifier pair for one dial.
    /// </summary>
    internal class DialsViewModel : SavesSettingsViewModel<Dials>
    {
        public DialsViewModel(IModifySimHub plugin, HidDeviceViewModel hid) : base("Dials Setup", plugin, hid)
        {
            // The parameter names the dial: "Left" or "Right".
            CaptureCustomModifierCommand = new RelayCommand<string>(
                side => new CustomModifierCaptureWindow(HidDeviceService, isLeft: side == "Left").ShowDialog(),
                _ => HidDeviceService.HasActiveDevice);
        }

        public RenvenexDial LeftDial => Entity.LeftDial;

        public RenvenexDial RightDial => Entity.RightDial;

        public ICommand CaptureCustomModifierCommand { get; }
    }
}
