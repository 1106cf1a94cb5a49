using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using GameReaderCommon;
using SimHub.Plugins;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Common.Services
{
    /// <summary>
    /// SKELETON: behaviour to be written (issue "HidDeviceViewModel").
    /// </summary>
    public class HidDeviceViewModel : ViewModelBase
    {
        public delegate void ButtonListener(int outputId, bool pressed, double durationMs);

        private readonly IHidDeviceManager _manager;
        private readonly List<ButtonListener> _buttonListeners = new List<ButtonListener>();

        public HidDeviceViewModel(IModifySimHub plugin)
            : this(plugin, new HidDeviceManager(HidConstants.VendorId.ToString("X4")))
        {
        }

        public HidDeviceViewModel(IModifySimHub plugin, IHidDeviceManager manager) : base("HID Devices", plugin, null)
        {
            _manager = manager;
            _manager.PropertyChanged += Manager_PropertyChanged;
            _manager.Start();
        }

        private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        public RenvenexHidDevice ActiveDevice => _manager.ActiveDevice;

        public bool HasActiveDevice => _manager.HasActiveDevice;

        public bool ShouldShowPaddlesView() => HasActiveDevice;

        public bool ShouldShowDialsView() => HasActiveDevice;

        public bool ShouldShowButtonMappingView() => HasActiveDevice;

        public bool ShouldShowLedsView() => HasActiveDevice;

        public void SetFixedModifier(bool isLeft, RenvenexRotarySwitchModifierMode mode)
        {
        }

        public void SetCustomModifier(bool isLeft, int decreaseInputId, int increaseInputId)
        {
        }

        public void AddButtonListener(ButtonListener listener) => _buttonListeners.Add(listener);

        public void RemoveButtonListener(ButtonListener listener) => _buttonListeners.Remove(listener);

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
        }

        public void StartFirmwareUpdateFlow()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _manager.PropertyChanged -= Manager_PropertyChanged;
                _buttonListeners.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
