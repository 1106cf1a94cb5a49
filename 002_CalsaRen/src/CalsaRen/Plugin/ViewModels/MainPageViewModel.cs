/*
 * Builds the plugin's main page: one HidDeviceViewModel is created and shared by the header, the
 * five workspaces and the two SimHub property publishers. AvailableWorkspaces holds every
 * workspace in a fixed order, and ActiveWorkspaces is rebuilt from it whenever the device service
 * reports a new ActiveDevice. Game data is forwarded to the device service, and loading or
 * activating the view starts its firmware update flow. Dispose tears down the service, the
 * publishers and every workspace.
 */
using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Services;
using GameReaderCommon;
using SimHub.Plugins;
using System.Collections.ObjectModel;

namespace CalsaRen.Plugin.ViewModels
{
    class MainPageViewModel : ViewModelBase
    {
        public ObservableCollection<ViewModelBase> AvailableWorkspaces { get; } = new ObservableCollection<ViewModelBase>();
        public ObservableCollection<ViewModelBase> ActiveWorkspaces { get; } = new ObservableCollection<ViewModelBase>();
        public MainPageViewModel(IModifySimHub plugin) : base("Main Page", plugin, null)
        {
            _hidDeviceService = new HidDeviceViewModel(plugin);
            Header = new HeaderViewModel(plugin: plugin, hid: _hidDeviceService);

            // Dials and LEDs are kept in locals because WheelSimhubProperties needs them as well
            // as the workspace list.
            var dialsViewModel = new DialsViewModel(plugin: plugin, hid: _hidDeviceService);
            // Insertion order here is the display order of ActiveWorkspaces and decides which view
            // is selected by default.
            AvailableWorkspaces.Add(new PaddlesViewModel(plugin: plugin, hid: _hidDeviceService));
            AvailableWorkspaces.Add(dialsViewModel);
            AvailableWorkspaces.Add(new ButtonMappingViewModel(plugin: plugin, hid: _hidDeviceService));
            var ledsViewModel = new LedsViewModel(plugin: plugin, hid: _hidDeviceService);
            AvailableWorkspaces.Add(ledsViewModel);
            AvailableWorkspaces.Add(new ConnectWheelViewModel(plugin: plugin, hid: _hidDeviceService));

            _wheelProperties = new WheelSimhubProperties(plugin: plugin, wheel: _hidDeviceService, dialsVM: dialsViewModel, ledsVM: ledsViewModel);
            _customProperties = new CustomSimhubProperties(plugin: plugin, wheel: _hidDeviceService);

            // Subscribing before the first rebuild means every later device change is seen; the
            // direct call sets the list for the state at construction.
            _hidDeviceService.PropertyChanged += HidDeviceService_PropertyChanged;
            UpdateActiveWorkspaces();
        }

        void HidDeviceService_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matched by name, so renaming the property on the device service would stop the list
            // from updating.
            if (e.PropertyName == "ActiveDevice")
            {
                UpdateActiveWorkspaces();
            }
        }

        public HeaderViewModel? Header { get; }

        ViewModelBase? _selectedWorkspace = null;

        public ViewModelBase? SelectedWorkspace
        {
            get => _selectedWorkspace;
            set
            {
                if (value != _selectedWorkspace)
                {
                    _selectedWorkspace = value;
                    NotifyPropertyChanged(nameof(SelectedWorkspace));
                }
            }
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // After Dispose the service is null and incoming data is ignored.
            if (_hidDeviceService != null)
            {
                _hidDeviceService.DataUpdate(pluginManager, ref data);
            }
        }

        public void OnViewLoaded()
        {
            // Runs on every load with no throttle, unlike OnViewActivated.
            _hidDeviceService!.StartFirmwareUpdateFlow();
        }

        /// <summary>
        /// MinValue lets the first activation always pass the throttle.
        /// </summary>
        private System.DateTime _lastActivatedUtc = System.DateTime.MinValue;
        private readonly System.TimeSpan _activatedThrottle = System.TimeSpan.FromSeconds(2.0);

        public void OnViewActivated()
        {
            var nowUtc = System.DateTime.UtcNow;

            // The window runs from the last activation that got through: calls at 0 s, 1.5 s and
            // 2.0 s start the flow at 0 s and 2.0 s, since a skipped call leaves the timestamp
            // unchanged.
            if (nowUtc - _lastActivatedUtc < _activatedThrottle)
            {
                return; // too soon since last activation
            }
            _lastActivatedUtc = nowUtc;
            
            _hidDeviceService?.StartFirmwareUpdateFlow();
        }

        private WheelSimhubProperties? _wheelProperties;

        private CustomSimhubProperties? _customProperties;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first means the page no longer reacts to the service; the field is
                // then cleared so DataUpdate does nothing.
                if (_hidDeviceService != null)
                {
                    _hidDeviceService.PropertyChanged -= HidDeviceService_PropertyChanged;
                    _hidDeviceService?.Dispose();
                    _hidDeviceService = null;
                }
                if (_wheelProperties != null)
                {
                    _wheelProperties?.Dispose();
                    _wheelProperties = null;
                }
                if (_customProperties != null)
                {
                    _customProperties?.Dispose();
                    _customProperties = null;
                }

                // Workspaces are disposed here, including any not currently active, before both
                // collections are emptied.
                foreach (var ws in AvailableWorkspaces)
                {
                    ws.Dispose();
                }
                AvailableWorkspaces.Clear();
                ActiveWorkspaces.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ConnectWheelViewModel shows only while no device is active; the other four depend on the
        /// device service's per-view checks, and a workspace of any other type would appear
        /// whenever a device is active.
        /// </summary>
        protected void UpdateActiveWorkspaces()
        {
            ActiveWorkspaces.Clear();

            foreach (var ws in AvailableWorkspaces)
            {
                if (ws is PaddlesViewModel)
                {
                    if (_hidDeviceService!.ShouldShowPaddlesView())
                    {
                        ActiveWorkspaces.Add(ws);
                    }
                }
                else if (ws is DialsViewModel)
                {
                    if (_hidDeviceService!.ShouldShowDialsView())
                    {
                        ActiveWorkspaces.Add(ws);
                    }
                }
                else if (ws is ButtonMappingViewModel)
                {
                    if (_hidDeviceService!.ShouldShowButtonMappingView())
                    {
                        ActiveWorkspaces.Add(ws);
                    }
                }
                else if (ws is LedsViewModel)
                {
                    if (_hidDeviceService!.ShouldShowLedsView())
                    {
                        ActiveWorkspaces.Add(ws);
                    }
                }
                else if (ws is ConnectWheelViewModel)
                {
                    if (!_hidDeviceService!.HasActiveDevice)
                    {
                        ActiveWorkspaces.Add(ws);
                    }
                }
                else
                {
                    if (_hidDeviceService!.HasActiveDevice)
                    {
                        ActiveWorkspaces.Add(ws);
                    }
                }
            }

            // If the selection was hidden, or nothing was selected yet, the first active workspace
            // is chosen; with an empty list the selection becomes null.
            if (!ActiveWorkspaces.Contains(SelectedWorkspace!))
            {
                SelectedWorkspace = ActiveWorkspaces.Count > 0 ? ActiveWorkspaces[0] : null;
            }
        }

    }

}
