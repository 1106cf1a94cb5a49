// Stand-in for SimHub's plugin SDK (SimHub.Plugins): the interfaces and attributes a plugin
// declares, and the settings and icon helpers the host gives it.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GameReaderCommon;
using Newtonsoft.Json;

namespace SimHub.Plugins
{
    public interface IPlugin
    {
        PluginManager PluginManager { get; set; }

        void Init(PluginManager pluginManager);

        void End(PluginManager pluginManager);
    }

    public interface IDataPlugin : IPlugin
    {
        void DataUpdate(PluginManager pluginManager, ref GameData data);
    }

    public interface IWPFSettingsV2 : IPlugin
    {
        string LeftMenuTitle { get; }

        ImageSource PictureIcon { get; }

        Control GetWPFSettingsControl(PluginManager pluginManager);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public PluginNameAttribute(string name) => Name = name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAuthorAttribute : Attribute
    {
        public PluginAuthorAttribute(string author) => Author = author;

        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDescriptionAttribute : Attribute
    {
        public PluginDescriptionAttribute(string description) => Description = description;

        public string Description { get; }
    }

    public static class PluginExtensions
    {
        /// <summary>
        /// Settings live as JSON files in PluginsData/Common under the host's current folder.
        /// </summary>
        private static string SettingsPath(IPlugin plugin, string settingsName) =>
            Path.Combine("PluginsData", "Common", plugin.GetType().Name + "." + settingsName + ".json");

        public static T ReadCommonSettings<T>(this IPlugin plugin, string settingsName, Func<T> defaultValue)
        {
            string path = SettingsPath(plugin, settingsName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : defaultValue();
        }

        public static void SaveCommonSettings<T>(this IPlugin plugin, string settingsName, T settings)
        {
            string path = SettingsPath(plugin, settingsName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        public static ImageSource ToIcon(this IPlugin plugin, System.Drawing.Bitmap bitmap)
        {
            var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }
    }
}
