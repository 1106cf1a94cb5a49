// Stand-in for SimHub's plugin manager (SimHub.Plugins): keeps the plugins' properties, actions and
// input mappings, and raises the game events from the host's calls.
using System;
using System.Collections.Generic;
using GameReaderCommon;
using GameReaderCommon.Enums;

namespace SimHub.Plugins
{
    public enum SupportStatus
    {
        OK,
        NotSupported
    }

    public class PluginManager
    {
        private readonly Dictionary<string, Func<object?>> _properties = new Dictionary<string, Func<object?>>();
        private readonly Dictionary<string, Action<PluginManager, string>?[]> _actions = new Dictionary<string, Action<PluginManager, string>?[]>();

        /// <summary>
        /// The host's licence check. This stand-in has no licence, so it always answers false.
        /// </summary>
        public static bool IsSimHubLicenceValid => false;

        public string? GameName { get; private set; }

        public GameData? Status { get; private set; }

        public event Action<bool, PluginManager>? GameStateChanged;
        public event Action<GAME_STATUS, PluginManager>? GameStatusChanged;
        public event Action<string?, PluginManager>? CarChanged;

        /// <summary>
        /// The host's part on each data update: keeps the game data and raises the events for what
        /// changed since the last call.
        /// </summary>
        public void UpdateStatus(GameData data)
        {
            var old = Status;
            Status = data;
            GameName = data.GameName;
            if (old == null || old.GameRunning != data.GameRunning)
            {
                GameStateChanged?.Invoke(data.GameRunning, this);
            }
            if (old == null || StatusOf(old) != StatusOf(data))
            {
                GameStatusChanged?.Invoke(StatusOf(data), this);
            }
            if (old?.NewData?.CarModel != data.NewData?.CarModel)
            {
                CarChanged?.Invoke(data.NewData?.CarModel, this);
            }
        }

        private static GAME_STATUS StatusOf(GameData data) =>
            !data.GameRunning ? GAME_STATUS.NotRunning
            : data.GamePaused ? GAME_STATUS.Paused
            : data.GameInMenu ? GAME_STATUS.InMenu
            : GAME_STATUS.Running;

        private static string FullName(Type pluginType, string name) => pluginType.Name + "." + name;

        public void AddProperty(string propertyName, Type pluginType, object? defaultValue)
        {
            _properties[FullName(pluginType, propertyName)] = () => defaultValue;
        }

        public void SetPropertyValue<TPlugin>(string propertyName, object? value)
        {
            _properties[FullName(typeof(TPlugin), propertyName)] = () => value;
        }

        public void AttachDelegate<T>(string propertyName, Type pluginType, Func<T> valueProvider,
            string? displayName = null, bool valueCanBeSet = false, SupportStatus supportedVersions = SupportStatus.OK)
        {
            _properties[FullName(pluginType, propertyName)] = () => valueProvider();
        }

        public void DetachDelegate(string propertyName, Type pluginType)
        {
            _properties.Remove(FullName(pluginType, propertyName));
        }

        public object? GetPropertyValue<TPlugin>(string propertyName) => GetPropertyValue(FullName(typeof(TPlugin), propertyName));

        /// <summary>
        /// Reads a property by its full name, "PluginType.Property"; null when no plugin has it.
        /// </summary>
        public object? GetPropertyValue(string fullName) =>
            _properties.TryGetValue(fullName, out var provider) ? provider() : null;

        public void AddAction<TPlugin>(string actionName, Action<PluginManager, string> actionStart,
            Action<PluginManager, string>? actionOff, bool allowsDoubleClick = false)
        {
            _actions[FullName(typeof(TPlugin), actionName)] = new[] { actionStart, actionOff };
        }

        public void AddInputMapping<TPlugin>(string inputMappingName, Action<PluginManager, string> actionStart,
            Action<PluginManager, string>? actionOff, bool allowsDoubleClick = false)
        {
            AddAction<TPlugin>(inputMappingName, actionStart, actionOff, allowsDoubleClick);
        }

        /// <summary>
        /// The host's part when a mapped control is pressed or released.
        /// </summary>
        public void TriggerAction(string fullName, bool pressed)
        {
            if (_actions.TryGetValue(fullName, out var pair))
            {
                pair[pressed ? 0 : 1]?.Invoke(this, fullName);
            }
        }
    }
}
