/*
 * Implements IModifySimHub over its own SimHub PluginManager so plugin services can run in tests.
 * RaiseDataUpdated feeds the DataUpdated subscribers, and property delegates are registered and
 * read back through Manager. Settings reads return the provider's value, and the remaining members
 * do nothing.
 */
using System;
using CalsaRen.Plugin.EventArgs;
using CalsaRen.Plugin.Interfaces;
using GameReaderCommon;
using SimHub.Plugins;

namespace Program.Tests.Support
{
    /// <summary>
    /// Stands in for BrimeDex (which can't load under Mono): forwards to the SimHub stand-in's
    /// PluginManager as BrimeDex does, under this type's name instead of "BrimeDex".
    /// </summary>
    public class SimHubPluginDouble : IModifySimHub
    {
        public event EventHandler<NotifyDataUpdatedEventArgs>? DataUpdated;

        public PluginManager Manager { get; } = new PluginManager();

        /// <summary>
        /// The host's part of BrimeDex.DataUpdate: the update reaches the DataUpdated subscribers.
        /// </summary>
        public void RaiseDataUpdated(GameData data) =>
            DataUpdated?.Invoke(this, new NotifyDataUpdatedEventArgs(data, PluginManager.IsSimHubLicenceValid));

        /// <summary>
        /// Delegates are registered under typeof(SimHubPluginDouble), the same type GetProperty
        /// reads with, so a property attached here can be read back by its name alone.
        /// </summary>
        public void AttachDelegate<T>(string propertyName, Func<T> valueProvider) =>
            Manager.AttachDelegate(propertyName, typeof(SimHubPluginDouble), valueProvider,
                displayName: null, valueCanBeSet: false, supportedVersions: SupportStatus.OK);

        public void DetachDelegate(string propertyName) => Manager.DetachDelegate(propertyName, typeof(SimHubPluginDouble));

        public object? GetProperty(string propertyName) => Manager.GetPropertyValue<SimHubPluginDouble>(propertyName);

        /// <summary>
        /// Nothing is stored, so every read returns valueProvider(), and SaveSettings keeps nothing
        /// to read later.
        /// </summary>
        public T ReadSettings<T>(string settingsName, Func<T> valueProvider) => valueProvider();

        public void AddAction(string actionName, Action<PluginManager, string> action) { }

        public void AddAction(string actionName, Action<PluginManager, string> actionOn, Action<PluginManager, string> actionOff) { }

        public void AddProperty(string propertyName, object defaultValue) { }

        public void AddInputMapping(string inputMappingName, Action<PluginManager, string> actionOn, Action<PluginManager, string> actionOff) { }

        public void LogException(Exception exception) { }

        public void LogDebug(string message) { }

        public void SaveSettings<T>(string settingsName, T settings) { }

        public void SetProperty(string propertyName, object value) { }
    }
}
