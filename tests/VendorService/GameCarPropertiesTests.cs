/*
 * Tests the car RPM lists that GameCarProperties and CustomSimhubProperties fetch from the vendor
 * service when the game or car changes, and the on-track status of CustomSimhubProperties. Fetches
 * finish in the background, so the tests poll until a value shows or time runs out. The service
 * address comes from an environment variable the fixture sets; one test points it at a closed port
 * to check that a failed fetch is logged and that the previous list is kept.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CalsaRen.Common.Services;
using CalsaRen.Plugin.Services;
using GameReaderCommon;
using Program.Tests.Support;
using SimHub.Plugins;
using TalvaZo.Renvenex.Hid;
using Xunit;

namespace Program.Tests.VendorService
{
    /// <summary>
    /// Classes in this collection run one at a time, which matters because one test swaps a
    /// process-wide environment variable and Console.Out.
    /// </summary>
    [Collection("VendorService")]
    public class GameCarPropertiesTests
    {
        [Theory]
        [InlineData("IRacing", "mx5 mx52016", "[6200,6500,6700,6900]")]
        [InlineData("AssettoCorsaCompetizione", "bmw_m4_gt3", "[6500,6800,7000,\"shift\"]")]
        [InlineData("IRacing", "bmw_m4_gt3", "[]")] // the service has no list for that car in that game
        public async Task CarChangeFetchesRpmList(string game, string car, string expected)
        {
            var manager = new PluginManager();
            manager.UpdateStatus(new GameData());
            using (var properties = new GameCarProperties(manager))
            {
                // Same running state and status as before, so only CarChanged is raised.
                manager.UpdateStatus(new GameData { GameName = game, NewData = new StatusDataBase { CarModel = car } });

                Assert.True(await VendorServiceFixture.WaitUntil(properties, () => properties.Rpm != null));
                // Rpm becomes non-null even for a car without a list, and RpmAsStringArray renders
                // that list as [].
                Assert.Equal(expected, properties.RpmAsStringArray());
            }
        }

        [Fact]
        public async Task UnreachableServiceIsLoggedAndKeepsThePreviousList()
        {
            var manager = new PluginManager();
            manager.UpdateStatus(new GameData { GameName = "IRacing", NewData = new StatusDataBase { CarModel = "mx5 mx52016" } });
            using (var properties = new GameCarProperties(manager))
            {
                // Waits for the first car's list so that the later failed fetch has a list to
                // keep.
                Assert.True(await VendorServiceFixture.WaitUntil(properties, () => properties.Rpm?.Count > 0));
                // A port that was just free: nothing listens there.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                string closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // The served address and Console.Out are saved so that the finally block can
                // restore them for later tests in the collection.
                string served = Environment.GetEnvironmentVariable(VendorServiceFixture.Variable);
                var log = new StringWriter();
                TextWriter console = Console.Out;
                Environment.SetEnvironmentVariable(VendorServiceFixture.Variable, closed);
                Console.SetOut(log);
                try
                {
                    manager.UpdateStatus(new GameData { GameName = "IRacing", NewData = new StatusDataBase { CarModel = "bmw_m4_gt3" } });
                    // SimHub's log is the console here; the failure is logged instead of thrown.
                    for (int i = 0; i < 100 && !log.ToString().Contains("Error fetching RPM data"); i++)
                    {
                        await Task.Delay(100);
                    }
                }
                finally
                {
                    Console.SetOut(console);
                    Environment.SetEnvironmentVariable(VendorServiceFixture.Variable, served);
                }

                Assert.Contains("Error fetching RPM data", log.ToString());
                // The list from the first car is still reported after the fetch for the second car
                // failed.
                Assert.Equal("[6200,6500,6700,6900]", properties.RpmAsStringArray());
            }
        }
    }

    [Collection("VendorService")]
    public class CustomSimhubPropertiesTests
    {
        /// <summary>
        /// Builds the properties on the plugin double, with a view model over a mocked device
        /// manager given two 64-byte buffers.
        /// </summary>
        private static CustomSimhubProperties Create(SimHubPluginDouble plugin) =>
            new CustomSimhubProperties(plugin, new HidDeviceViewModel(plugin, new MockedHidDeviceManager(new byte[64], new byte[64])));

        [Theory]
        [InlineData(false, 0, true)]
        [InlineData(false, 1, false)] // in the pits
        [InlineData(true, 0, false)]  // game paused
        public void OnTrackFollowsLatestUpdate(bool paused, int inPit, bool expected)
        {
            var plugin = new SimHubPluginDouble();
            using (Create(plugin))
            {
                // Status.OnTrack is true for a running, unpaused game with IsInPit 0, and false
                // when the game is paused or the car is in the pits.
                plugin.RaiseDataUpdated(new GameData { GameRunning = true, GamePaused = paused, NewData = new StatusDataBase { IsInPit = inPit } });

                Assert.Equal(expected, plugin.GetProperty("Status.OnTrack"));
            }
        }

        [Fact]
        public async Task RpmPropertyListsCurrentCar()
        {
            var plugin = new SimHubPluginDouble();
            using (Create(plugin))
            {
                // The status goes straight to the double's Manager rather than through
                // RaiseDataUpdated.
                plugin.Manager.UpdateStatus(new GameData { GameName = "AssettoCorsaCompetizione", GameRunning = true, NewData = new StatusDataBase { CarModel = "bmw_m4_gt3" } });

                // The list arrives in the background; the property is read until it shows, for at most 10 s.
                for (int i = 0; i < 100 && (string?)plugin.GetProperty("Car.Rpm") == "[]"; i++)
                {
                    await Task.Delay(100);
                }
                Assert.Equal("[6500,6800,7000,\"shift\"]", plugin.GetProperty("Car.Rpm"));
            }
        }
    }
}
