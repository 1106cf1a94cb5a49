using System;
using System.Threading.Tasks;
using CalsaRen.Plugin.Services;
using CalsaRen.Plugin.ViewModels;
using Program.Tests.Support;
using Xunit;

namespace Program.Tests.VendorService
{
    [Collection("VendorService")]
    public class PluginUpdateTests
    {
        private readonly VendorServiceFixture _fixture;

        public PluginUpdateTests(VendorServiceFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task HeaderOffersNewestStableReleaseForPluginVersion()
        {
            // The plugin assembly is 1.0.0.0; the stand-in's stable channel has 1.1.0 and 1.2.0 above it.
            var header = new HeaderViewModel(new SimHubPluginDouble(), null);
            var service = header.PluginUpdateService;

            // The message is set last, so the link is in place once it arrives.
            Assert.True(await VendorServiceFixture.WaitUntil(service, () => service.PluginUpdateAvailable && service.PluginUpdateMessage != "----"));
            Assert.Equal("https://www.wheelvendor.example/simhub/releases/1.2.0", service.PluginUpdateURL);
            Assert.StartsWith("Version 1.2.0 is available", service.PluginUpdateMessage);
        }

        [Theory]
        [InlineData("1.2.0.0", "")]         // up to date: no newer release
        [InlineData("1.0.0.0", "/nowhere")] // a 404 text page instead of the service's JSON
        public async Task CheckClearsNoticeWithoutUsableUpdate(string version, string pathAfterBase)
        {
            var service = new PluginUpdateService { PluginUpdateAvailable = true, PluginUpdateURL = "old", PluginUpdateMessage = "old" };
            Environment.SetEnvironmentVariable(VendorServiceFixture.Variable, _fixture.Server.BaseAddress + pathAfterBase);
            try
            {
                await service.CheckForPluginUpdates(version);
            }
            finally
            {
                Environment.SetEnvironmentVariable(VendorServiceFixture.Variable, _fixture.Server.BaseAddress);
            }

            Assert.False(service.PluginUpdateAvailable);
            Assert.Null(service.PluginUpdateURL);
            Assert.Null(service.PluginUpdateMessage);
        }
    }
}
