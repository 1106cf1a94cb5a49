using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalsaRen.Common.Services;
using CalsaRen.Plugin.Interfaces;

namespace CalsaRen.Common.ViewModels
{
    /// <summary>
    /// Base of every view model and property service: change notification, disposal, and the
    /// plugin and HID device view model it was created with.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected HidDeviceViewModel? _hidDeviceService;

        protected ViewModelBase()
        {
        }

        protected ViewModelBase(string displayName, IModifySimHub plugin, HidDeviceViewModel? hid)
        {
            DisplayName = displayName;
            Plugin = plugin;
            _hidDeviceService = hid;
        }

        /// <summary>
        /// Shown as the workspace's tab title.
        /// </summary>
        public string DisplayName { get; }

        protected IModifySimHub Plugin { get; }

        public HidDeviceViewModel HidDeviceService => _hidDeviceService!;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
