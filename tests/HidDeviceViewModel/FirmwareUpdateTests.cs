using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalsaRen.Renvenex.Hid;
using Xunit;

namespace Program.Tests.HidDeviceViewModelTests
{
    /// <summary>
    /// The firmware job without its window: DfuDeviceManager starts BrimeDex/DalriNor.exe, whose
    /// simulated DFU devices are the subfolders of SHARPCUBE_SIM_DEVICES.
    /// </summary>
    [Collection("DalriNor")]
    public class FirmwareUpdateTests
    {
        const string Hex = ":020000040800F2\n:0400000001020304F2\n:00000001FF\n";

        /// <summary>Runs the job (manager, wheel name, devices folder) with the given simulated devices.</summary>
        static async Task WithDfuDevices(string[] serials, Func<DfuDeviceManager, string, string, Task> job)
        {
            var root = Path.Combine(Path.GetTempPath(), "hid-dfu-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            foreach (var serial in serials)
            {
                Directory.CreateDirectory(Path.Combine(root, serial));
            }
            // Mono's file patterns are case-sensitive; the manager looks for the upper-case name.
            var wheel = "hidtest" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub", "CalsaRen");
            var firmware = Path.Combine(folder, $"Artura_{wheel.ToUpper()}_FW_V9.9.hex");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("SHARPCUBE_SIM_DEVICES", root);
            // The test runner's current directory is the output folder, which holds BrimeDex/.
            Assert.True(File.Exists(Path.Combine("BrimeDex", "DalriNor.exe")));
            // Mono starts a relative path like BrimeDex/DalriNor.exe only when it is executable.
            if (Type.GetType("Mono.Runtime") != null)
            {
                System.Diagnostics.Process.Start("chmod", "+x BrimeDex/DalriNor.exe").WaitForExit();
            }
            try
            {
                var dfu = new DfuDeviceManager();
                Assert.False(dfu.ShouldUpdateFirmware(wheel));
                File.WriteAllText(firmware, Hex);
                Assert.True(dfu.ShouldUpdateFirmware(wheel));
                await job(dfu, wheel, root);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SHARPCUBE_SIM_DEVICES", null);
                File.Delete(firmware);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// On Mono the pipe is a socket that a helper whose client left still listens on until it
        /// exits (500 ms later); a client connecting then is reset, so the next call waits.
        /// </summary>
        static Task DalriNorGone() => Task.Delay(1500);

        [Fact]
        public async Task FirmwareIsFlashedToTheDfuDeviceAndItsFileDeleted()
        {
            var progress = new List<int>();
            var logs = new List<string>();
            await WithDfuDevices(new[] { "SN0001" }, async (dfu, wheel, root) =>
            {
                Assert.True(await dfu.DFUDeviceIsConnectedAsync());
                await DalriNorGone();
                dfu.OnFirmwareProgress += progress.Add;
                dfu.OnFirmwareLog += logs.Add;

                var result = await dfu.PerformFirmwareUpdateAsync(wheel);

                Assert.True(result.success, result.message);
                Assert.True(dfu.DeleteFirmwareFile(wheel));
                Assert.False(dfu.ShouldUpdateFirmware(wheel));
                Assert.Equal(100, progress.Last());
                Assert.Contains(logs, l => l.Contains("File download complete"));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(root, "SN0001", "flash.bin")));
            });
        }

        [Fact]
        public async Task WithoutDfuDeviceTheUpdateFails()
        {
            await WithDfuDevices(new string[0], async (dfu, wheel, root) =>
            {
                Assert.False(await dfu.DFUDeviceIsConnectedAsync());
                await DalriNorGone();
                Assert.False((await dfu.PerformFirmwareUpdateAsync(wheel)).success);
            });
        }
    }
}
