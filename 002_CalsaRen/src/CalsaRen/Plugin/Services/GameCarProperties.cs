/*
 * Keeps an RPM list for the current game and car, fetched over HTTP and exposed both as a
 * change-notifying property and as a JSON-style array string. All three PluginManager events lead
 * into UpdateGameAndCar, which starts a request only when the car model or game name differs from
 * the last one seen. Each request is numbered so that a slow, older response cannot overwrite the
 * result of a newer one. Dispose must run to unsubscribe from the PluginManager.
 */
using CalsaRen.Common.ViewModels;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using System.Collections.Generic;
using System.Text;
using System;
using System.Net.Http;
using System.Linq;
using SimHub.Logging;

namespace CalsaRen.Plugin.Services
{
    public class GameCarProperties : ViewModelBase
    {
        /// <summary>
        /// Car and Game hold the last values compared by UpdateGameAndCar; both start null, so a
        /// starting state with no car and no game sends no request.
        /// </summary>
        private string Car;
        private string Game;
        private PluginManager PluginManager;
        /// <summary>
        /// Shared counter; updateRPMProperty bumps it before a request and compares against it
        /// after awaiting the response.
        /// </summary>
        private int latestRequest;

        private List<object>? _rpm;
        public List<object>? Rpm
        {
            get => _rpm;
            private set
            {
                // Notifies only when null-ness changes or the elements differ; SequenceEqual
                // compares boxed ints by value, so a new list [6000, 7000] replacing an equal one
                // raises nothing.
                if ((value == null && _rpm != null) ||
                    (_rpm == null && value != null) ||
                    (_rpm != null && value != null && !_rpm.SequenceEqual(value)))
                {
                    _rpm = value;
                    NotifyPropertyChanged(nameof(Rpm));
                }
            }
        }

        /// <summary>
        /// Returns "[]" before any list exists or for an empty one, otherwise joins the elements
        /// with commas; strings already carry quotes from the parser, so {6500, "\"x\""} yields
        /// [6500,"x"].
        /// </summary>
        public string RpmAsStringArray()
        {
            if (Rpm == null)
            {
                return "[]";
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[");
            foreach (var item in Rpm)
            {
                stringBuilder.Append(item.ToString());
                stringBuilder.Append(",");
            }

            if (Rpm.Count > 0)
            {
                // Drops the trailing comma; guarded because an empty list wrote only "[" and has
                // nothing to remove.
                stringBuilder.Length -= 1;
            }
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        public GameCarProperties(PluginManager pluginManager) : base()
        {
            this.PluginManager = pluginManager;
            PluginManager.GameStateChanged += PluginManager_GameStateChanged;
            PluginManager.GameStatusChanged += PluginManager_GameStatusChanged;
            PluginManager.CarChanged += PluginManager_CarChanged;

            // Fetches for whatever car is already loaded, since no event may fire until the next
            // change.
            UpdateGameAndCar("Init");
        }

        /// <summary>
        /// Unsubscribing drops the PluginManager's reference to this instance, so no further
        /// requests are made.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PluginManager.GameStateChanged -= PluginManager_GameStateChanged;
                PluginManager.GameStatusChanged -= PluginManager_GameStatusChanged;
                PluginManager.CarChanged -= PluginManager_CarChanged;
            }
            base.Dispose(disposing);
        }

        private void PluginManager_GameStatusChanged(GameReaderCommon.Enums.GAME_STATUS status, PluginManager manager)
        {
            UpdateGameAndCar("PluginManager_GameStatusChanged");
        }

        private void PluginManager_CarChanged(string newCar, PluginManager manager)
        {
            UpdateGameAndCar("PluginManager_CarChanged");
        }

        private void PluginManager_GameStateChanged(bool running, PluginManager manager)
        {
            UpdateGameAndCar("PluginManager_GameStateChanged");
        }

        private void UpdateGameAndCar(string source)
        {
            string? newCar = PluginManager.Status?.NewData?.CarModel;
            string? newGame = PluginManager.GameName;
            // Repeated events for the same car and game cause no new request.
            if (newCar != this.Car || newGame != this.Game)
            {
                this.Car = newCar;
                this.Game = newGame;
                updateRPMProperty();
            }
        }

        /// <summary>
        /// Overlapping calls can complete in any order; only the response to the latest call sets Rpm.
        /// </summary>
        private async void updateRPMProperty()
        {
            int request = System.Threading.Interlocked.Increment(ref this.latestRequest);
            // Without a car the list becomes empty at once; the increment above still makes any
            // response pending for an earlier car be dropped.
            if (this.Car == null)
            {
                this.Rpm = new List<object>();
                return;
            }

            // Both values are escaped so names with spaces or & stay inside their parameter; a
            // missing game is sent as an empty value.
            string url = $"{VendorApi.BaseAddress}/car-data?car={Uri.EscapeDataString(this.Car)}&game={Uri.EscapeDataString(this.Game ?? string.Empty)}&property=rpm";
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        string? responseBody = await response.Content.ReadAsStringAsync();
                        List<object> rpm = ParseRpmFromApiResponseBody(responseBody);
                        // A response whose number is no longer the latest is parsed but dropped,
                        // because a newer car or game has been requested since.
                        if (request == this.latestRequest)
                        {
                            this.Rpm = rpm;
                        }
                    }
                    else
                    {
                        // A non-success status only logs; Rpm keeps its previous value.
                        Current.Error($"[Renvenex] Error fetching RPM data: {response.StatusCode}");
                    }
                }
                catch (Exception ex)
                {
                    // An unreachable service or an unreadable answer also keeps the previous value.
                    Current.Error($"[Renvenex] Error fetching RPM data: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Expects a JSON object with an "rpm" array; a body that is not an object makes
        /// JObject.Parse throw, which the caller catches. Integer tokens stay boxed ints, while
        /// anything else, such as 7.5, fails int.TryParse and is kept as a quoted string.
        /// </summary>
        private List<object> ParseRpmFromApiResponseBody(string responseBody)
        {
            // Parse the JSON
            JObject jObject = JObject.Parse(responseBody);

            // Extract the "rpm" array
            if (jObject["rpm"] is JArray jArrayRpm)
            {
                return jArrayRpm.Select(token =>
                {
                    if (int.TryParse(token.ToString(), out int intValue))
                    {
                        return (object)intValue; // Box the int directly
                    }
                    else
                    {
                        return (object)$"\"{token}\""; // Add quotes to the string
                    }
                }).ToList();
            }
            // A missing or non-array "rpm" field yields an empty list rather than null.
            return new List<object>();
        }
    }
}
