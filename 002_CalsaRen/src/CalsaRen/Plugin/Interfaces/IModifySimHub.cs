using System;
using CalsaRen.Plugin.EventArgs;
using SimHub.Plugins;

namespace CalsaRen.Plugin.Interfaces
{
    /// <summary>
    /// The plugin as its view models and property services see it: SimHub's properties, actions,
    /// settings and log, and the data updates it receives.
    /// </summary>
    public interface IModifySimHub
    {
        event EventHandler<NotifyDataUpdatedEventArgs> DataUpdated;

        PluginManager Manager { get; }

        void AddAction(string actionName, Action<PluginManager, string> action);

        void AddAction(string actionName, Action<PluginManager, string> actionOn, Action<PluginManager, string> actionOff);

        void AddProperty(string propertyName, object defaultValue);

        void AttachDelegate<T>(string propertyName, Func<T> valueProvider);

        void DetachDelegate(string propertyName);

        object GetProperty(string propertyName);

        void AddInputMapping(string inputMappingName, Action<PluginManager, string> actionOn, Action<PluginManager, string> actionOff);

        void LogException(Exception exception);

        void LogDebug(string message);

        T ReadSettings<T>(string settingsName, Func<T> valueProvider);

        void SaveSettings<T>(string settingsName, T settings);

        void SetProperty(string propertyName, object value);
    }
}
