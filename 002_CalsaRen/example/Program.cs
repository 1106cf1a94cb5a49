using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CalsaRen.Plugin;
using GameReaderCommon;
using SimHub.Plugins;

namespace CalsaRen.Example
{
    /// <summary>
    /// Hosts the plugin as SimHub does: theme resources, a PluginManager, Init, data updates on a
    /// timer, the settings page in a window, and End when the window closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            // The accent colours SimHub's theme gives plugins; the paddle charts read them.
            application.Resources["AccentColor"] = Colors.DodgerBlue;
            application.Resources["AccentColor3"] = Colors.Orange;

            var pluginManager = new PluginManager();
            var plugin = new BrimeDex { PluginManager = pluginManager };
            plugin.Init(pluginManager);

            // SimHub updates its plugins 60 times a second; no game runs here.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000.0 / 60) };
            timer.Tick += (s, e) =>
            {
                var data = new GameData();
                pluginManager.UpdateStatus(data);
                plugin.DataUpdate(pluginManager, ref data);
            };

            var window = new Window
            {
                Title = plugin.LeftMenuTitle,
                Icon = plugin.PictureIcon,
                Width = 1200,
                Height = 800,
                Content = plugin.GetWPFSettingsControl(pluginManager)
            };
            window.Closed += (s, e) =>
            {
                timer.Stop();
                plugin.End(pluginManager);
            };

            timer.Start();
            application.Run(window);
        }
    }
}
