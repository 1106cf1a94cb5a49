/*
 * Registers the CalsaRen SimHub plugin and links SimHub to MainPageViewModel. SimHub calls Init,
 * which creates the view model once and reads the general settings. It then calls DataUpdate for
 * each data frame, which forwards the game data to the view model and raises the DataUpdated
 * event. End saves the settings and disposes the view model. The explicit IModifySimHub members
 * wrap PluginManager calls and register every action, property and delegate under the BrimeDex
 * type, so the view model reaches SimHub through that interface. GetWPFSettingsControl gives
 * SimHub a MainPage bound to the same view model.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalsaRen.Plugin.EventArgs;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Properties;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using CalsaRen.Plugin.ViewModels;
using CalsaRen.Plugin.Views;
using Newtonsoft.Json;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;

namespace CalsaRen.Plugin
{
    [PluginDescription("Setup and control CalsaRen Wheels")]
    [PluginAuthor("CalsaRen")]
    [PluginName("CalsaRen")]
    public class BrimeDex : IModifySimHub, IDataPlugin, IWPFSettingsV2
    {

        /// <summary>
        /// Backing delegate for the explicit DataUpdated event. An explicitly implemented event
        /// cannot be raised by name, so DataUpdate invokes this field instead.
        /// </summary>
        private EventHandler<NotifyDataUpdatedEventArgs> _dataUpdated;
        private MainPageViewModel? _mainPageViewModel;
        public PluginManager PluginManager { get; set; }
        public DataPluginDemoSettings Settings;

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (_mainPageViewModel != null)
            {
                // This runs outside the try below. An exception from the view model's DataUpdate
                // therefore reaches SimHub, and DataUpdated is not raised for that frame.
                _mainPageViewModel.DataUpdate(pluginManager, ref data);
            }

            try
            {
                // Exceptions from subscribers are caught and logged. A throwing handler still
                // skips any handlers after it in the invocation list.
                _dataUpdated?.Invoke(this,
                    new NotifyDataUpdatedEventArgs(data, PluginManager.IsSimHubLicenceValid));
            }
            catch (Exception ex)
            {
                ((IModifySimHub)this)?.LogException(ex);
            }
        }

        public void End(PluginManager pluginManager)
        {
            // Saved under the same "GeneralSettings" key that Init reads.
            this.SaveCommonSettings<DataPluginDemoSettings>("GeneralSettings", Settings);
            if (_mainPageViewModel != null)
            {
                _mainPageViewModel.Dispose();
                // Cleared so that a later Init creates a new view model.
                _mainPageViewModel = null;
            }
        }

        public void Init(PluginManager pluginManager)
        {
            if (_mainPageViewModel == null)
            {
                _mainPageViewModel = new MainPageViewModel(this);
            }

            Settings = this.ReadCommonSettings<DataPluginDemoSettings>("GeneralSettings",
                () => new DataPluginDemoSettings());
        }

        /// <summary>
        /// Explicit accessors store subscribers in _dataUpdated, which DataUpdate invokes with the
        /// frame's data and the licence flag.
        /// </summary>
        event EventHandler<NotifyDataUpdatedEventArgs> IModifySimHub.DataUpdated
        {
            add { _dataUpdated += value; }
            remove { _dataUpdated -= value; }
        }

        PluginManager IModifySimHub.Manager => PluginManager;

        void IModifySimHub.AddAction(string actionName,
            Action<PluginManager, string> action)
        {
            // A single action is registered with no off-action and with double-click disabled,
            // unlike the on/off overload below.
            PluginManager.AddAction<BrimeDex>(actionName,
                action,
                actionOff: null,
                allowsDoubleClick: false);
        }

        void IModifySimHub.AddAction(string actionName, Action<PluginManager, string> actionOn,
            Action<PluginManager, string> actionOff)
        {
            PluginManager.AddAction<BrimeDex>(actionName,
                actionOn,
                actionOff,
                allowsDoubleClick: true);
        }

        void IModifySimHub.AddProperty(string propertyName, object defaultValue)
        {
            // The dynamic cast makes overload resolution happen at run time against the value's
            // actual type instead of object.
            PluginManager.AddProperty(propertyName, typeof(BrimeDex), (dynamic)defaultValue);
        }

        void IModifySimHub.AttachDelegate<T>(string propertyName, Func<T> valueProvider)
        {
            PluginManager.AttachDelegate(propertyName,
                typeof(BrimeDex),
                valueProvider,
                displayName: null,
                valueCanBeSet: false,
                supportedVersions: SupportStatus.OK);
        }

        void IModifySimHub.DetachDelegate(string propertyName)
        {
            PluginManager.DetachDelegate(propertyName, typeof(BrimeDex));
        }

        object IModifySimHub.GetProperty(string propertyName)
        {
            return PluginManager.GetPropertyValue<BrimeDex>(propertyName);
        }

        void IModifySimHub.AddInputMapping(string inputMappingName, Action<PluginManager, string> actionOn,
            Action<PluginManager, string> actionOff)
        {
            PluginManager.AddInputMapping<BrimeDex>(inputMappingName, actionOn, actionOff, allowsDoubleClick: false);
        }

        void IModifySimHub.LogException(Exception exception)
        {
            // Only the exception message is written, at Info level; the stack trace is not logged.
            SimHub.Logging.Current.Info("Exception in plugin (BrimeDex) : " + exception.Message);
        }

        void IModifySimHub.LogDebug(string message)
        {
            SimHub.Logging.Current.Info("BrimeDex: " + message);
        }

        T IModifySimHub.ReadSettings<T>(string settingsName, Func<T> valueProvider)
        {
            return this.ReadCommonSettings<T>(settingsName, valueProvider);
        }

        void IModifySimHub.SaveSettings<T>(string settingsName, T settings)
        {
            this.SaveCommonSettings<T>(settingsName, settings);
        }

        void IModifySimHub.SetProperty(string propertyName, object value)
        {
            PluginManager.SetPropertyValue<BrimeDex>(propertyName, (dynamic)value);
        }

        public string LeftMenuTitle => "CalsaRen";

        public System.Windows.Media.ImageSource PictureIcon => this.ToIcon(Resources.MenuIcon);

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // The view model is created in Init. Before Init the page gets a null DataContext, and
            // its activation and load handlers do nothing.
            return new MainPage() { DataContext = _mainPageViewModel };
        }
        
    }

    public class DataPluginDemoSettings
    {
        /// <summary>
        /// Default value used when no saved "GeneralSettings" exist yet.
        /// </summary>
        public int SpeedWarningLevel = 100;
    }
}
