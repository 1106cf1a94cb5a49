/*
 * Asks the update endpoint whether a newer stable build exists for a given plugin version and
 * exposes the answer through three change-notifying properties for binding. A response listing at
 * least one update sets the flag, the first update's info URL and the server message; anything
 * else, including a failed request, resets all three to false and null.
 */
using CalsaRen.Common.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SimHub.Logging;


namespace CalsaRen.Plugin.Services
{
    public class PluginUpdateService : ViewModelBase
    {
        /// <summary>
        /// "----" shows only until the first check finishes; afterwards the message is either the
        /// server's text or null.
        /// </summary>
        private string _pluginUpdateMessage = "----";
        private bool _pluginUpdateAvailable;

        public bool PluginUpdateAvailable
        {
            get => _pluginUpdateAvailable;
            set
            {
                if (value != _pluginUpdateAvailable)
                {
                    _pluginUpdateAvailable = value;
                    NotifyPropertyChanged(nameof(PluginUpdateAvailable));
                }
            }
        }

        private string _pluginUpdateURL;

        public string PluginUpdateURL
        {
            get => _pluginUpdateURL;
            set
            {
                if (value != _pluginUpdateURL)
                {
                    _pluginUpdateURL = value;
                    NotifyPropertyChanged(nameof(PluginUpdateURL));
                }
            }
        }

        public string PluginUpdateMessage
        {
            get => _pluginUpdateMessage;
            set
            {
                if (value != _pluginUpdateMessage)
                {
                    _pluginUpdateMessage = value;
                    NotifyPropertyChanged(nameof(PluginUpdateMessage));
                }
            }
        }

        public async Task CheckForPluginUpdates(string pluginVersion)
        {
            Current.Info("[Renvenex] Checking for plugin updates with version " + pluginVersion + "...");
            string url = $"{VendorApi.BaseAddress}/downloads/simhub?channel=stable&version={pluginVersion}";

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // GetStringAsync throws on a non-success status, so HTTP errors reach the
                    // catch block as well as malformed JSON does.
                    string responseBody = await client.GetStringAsync(url);
                    PluginUpdateResponse updateResponse = JsonConvert.DeserializeObject<PluginUpdateResponse>(responseBody);

                    // A body of "null" deserializes to null, and an empty updates array counts as
                    // no update.
                    if (updateResponse?.Updates != null && updateResponse.Updates.Count > 0)
                    {
                        Current.Info("[Renvenex] there are plugin updates");
                        PluginUpdateAvailable = true;
                        // Only the first entry is used when several updates are listed.
                        PluginUpdateURL = updateResponse.Updates[0].InfoUrl;
                        PluginUpdateMessage = updateResponse.Message;
                    }
                    else
                    {
                        Current.Info("[Renvenex] there are no plugin updates");
                        PluginUpdateAvailable = false;
                        PluginUpdateURL = null;
                        PluginUpdateMessage = null;
                    }
                }
                catch (Exception ex)
                {
                    // Resetting here stops a positive result from an earlier check from surviving
                    // a failed one.
                    Current.Error("Oops, couldn't deserialize the plugin updates response :-/ " + ex.Message);
                    PluginUpdateAvailable = false;
                    PluginUpdateURL = null;
                    PluginUpdateMessage = null;
                }
            }
        }
    }
    /// <summary>
    /// Matches a body like {"message": "...", "updates": [{"info-url": "..."}]}; other fields are
    /// ignored.
    /// </summary>
    public class PluginUpdateResponse
    {
        [JsonProperty("message")]
        public string? Message { get; set; }
        [JsonProperty("updates")]
        public List<PluginUpdateInfo>? Updates { get; set; }
    }

    public class PluginUpdateInfo
    {
        [JsonProperty("info-url")]
        public string? InfoUrl { get; set; }
    }
}
