using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using GameReaderCommon;

namespace CalsaRen.Plugin.Services
{
    /// <summary>
    /// Keeps the latest game data received through the plugin's DataUpdated event, and publishes
    /// the on-track flag and the current car's RPM list as SimHub properties.
    /// </summary>
    class CustomSimhubProperties : ViewModelBase
    {
        private StatusDataBase? _statusDataBase = null;

        private GameData? _gameData = null;
        private readonly IModifySimHub _plugin;
        private readonly HidDeviceViewModel _wheel;
        private GameCarProperties? _gameCarProperties;

        public CustomSimhubProperties(IModifySimHub plugin, HidDeviceViewModel wheel) : base()
        {
            this._plugin = plugin;
            _plugin.DataUpdated += OnPluginDataUpdated;
            this._wheel = wheel;
            AddCustomProperties();
        }

        /// <summary>
        /// Unsubscribing drops the plugin's reference to this instance through the event.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _plugin.DataUpdated -= OnPluginDataUpdated;
                _gameCarProperties?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Overwritten on every update, so only the most recent snapshot is kept.
        /// </summary>
        private void OnPluginDataUpdated(object? sender, EventArgs.NotifyDataUpdatedEventArgs e)
        {
            _gameData = e.Data;
            _statusDataBase = e.Data.NewData;
        }

        /// <summary>
        /// True only while a game runs with data present, outside menus, unpaused, and neither in
        /// pit lane nor in the pit.
        /// </summary>
        bool OnTrack(GameData data)
        {
            return data.GameRunning && data.NewData != null && !data.GameInMenu && !data.GamePaused && data.NewData.IsInPitLane == 0 && data.NewData.IsInPit == 0;
        }

        /// <summary>
        /// The getters read the latest snapshot and RPM list on every query. Before the first
        /// update the car is not on track.
        /// </summary>
        private void AddCustomProperties()
        {
            _gameCarProperties = new GameCarProperties(_plugin.Manager);
            _plugin.AttachDelegate("Status.OnTrack", () => _gameData != null && OnTrack(_gameData));
            _plugin.AttachDelegate("Car.Rpm", () => _gameCarProperties.RpmAsStringArray());
        }
    }
}
