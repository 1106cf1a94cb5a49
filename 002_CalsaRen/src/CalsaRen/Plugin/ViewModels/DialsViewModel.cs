using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CalsaRen.Common;
using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Models;
using CalsaRen.Plugin.Views;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// The dials workspace: the position labels of both dials, kept in the plugin's settings, and
    /// the capture of a custom modifier pair for one dial.
    /// </summary>
    internal class DialsViewModel : SavesSettingsViewModel<Dials>
    {
        private RenvenexHidDevice? _subscribedDevice;

        public DialsViewModel(IModifySimHub plugin, HidDeviceViewModel hid) : base("Dials Setup", plugin, hid)
        {
            // The parameter names the dial: "Left" or "Right".
            CaptureCustomModifierCommand = new RelayCommand<string>(
                side => new CustomModifierCaptureWindow(HidDeviceService, isLeft: side == "Left").ShowDialog(),
                _ => HidDeviceService.HasActiveDevice);

            HidDeviceService.PropertyChanged += HidDeviceService_PropertyChanged;
            AttachDevice();
        }

        public RenvenexDial LeftDial => Entity.LeftDial;

        public RenvenexDial RightDial => Entity.RightDial;

        public ICommand CaptureCustomModifierCommand { get; }

        /// <summary>
        /// The modifier modes the active device's profile supports; every mode without a device.
        /// </summary>
        public IReadOnlyList<RenvenexRotarySwitchModifierMode> ModifierModes =>
            Enum.GetValues(typeof(RenvenexRotarySwitchModifierMode)).Cast<RenvenexRotarySwitchModifierMode>()
                .Where(m => !HidDeviceService.HasActiveDevice || !HidDeviceService.ActiveDevice.Profile.UnsupportedModifierModes.Contains(m))
                .ToList();

        /// <summary>
        /// The custom input pair of each dial as text; null without a device or a custom modifier.
        /// </summary>
        public string? LeftCustomAssignmentText =>
            HidDeviceService.HasActiveDevice ? HidDeviceService.ActiveDevice.GetCustomAssignmentText(isLeft: true) : null;

        public string? RightCustomAssignmentText =>
            HidDeviceService.HasActiveDevice ? HidDeviceService.ActiveDevice.GetCustomAssignmentText(isLeft: false) : null;

        private void HidDeviceService_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HidDeviceViewModel.ActiveDevice))
                AttachDevice();
        }

        /// <summary>
        /// Moves the settings handler to the active device, then raises the device-dependent
        /// properties.
        /// </summary>
        private void AttachDevice()
        {
            var device = HidDeviceService.HasActiveDevice ? HidDeviceService.ActiveDevice : null;
            if (!ReferenceEquals(device, _subscribedDevice))
            {
                if (_subscribedDevice != null)
                    _subscribedDevice.PropertyChanged -= Device_PropertyChanged;

                _subscribedDevice = device;

                if (_subscribedDevice != null)
                    _subscribedDevice.PropertyChanged += Device_PropertyChanged;
            }

            NotifyPropertyChanged(nameof(ModifierModes));
            NotifyCustomAssignmentTexts();
        }

        private void Device_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The device relays every change of its settings under this name.
            if (e.PropertyName == nameof(RenvenexHidDevice.ConfigSettings))
                NotifyCustomAssignmentTexts();
        }

        private void NotifyCustomAssignmentTexts()
        {
            NotifyPropertyChanged(nameof(LeftCustomAssignmentText));
            NotifyPropertyChanged(nameof(RightCustomAssignmentText));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HidDeviceService.PropertyChanged -= HidDeviceService_PropertyChanged;

                if (_subscribedDevice != null)
                {
                    _subscribedDevice.PropertyChanged -= Device_PropertyChanged;
                    _subscribedDevice = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
