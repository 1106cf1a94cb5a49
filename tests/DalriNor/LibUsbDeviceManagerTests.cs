/*
 * Checks LibUsbDeviceManager against a fake sysfs device tree, which it finds through the
 * LIBUSBDOTNET_SYSFS_ROOT environment variable. xUnit builds a new instance for each test, so
 * every test gets its own tree in a unique temp folder. Dispose clears the process-wide variable
 * and deletes that folder.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.DalriNor
{
    // Each test builds a fake /sys/bus/usb/devices tree: a mouse, an interface folder and,
    // when asked, the STM32 in DFU mode.
    public class LibUsbDeviceManagerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "sysfs-" + Guid.NewGuid().ToString("N"));

        public LibUsbDeviceManagerTests()
        {
            AddDevice("1-2", "046d", "c52b", "USB Receiver");
            // This interface folder has no id files; the count of 2 in
            // GetAllDevices_ListsDevicesWithIds shows it is not listed as a device.
            Directory.CreateDirectory(Path.Combine(_root, "1-2:1.0"));
            Environment.SetEnvironmentVariable("LIBUSBDOTNET_SYSFS_ROOT", _root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LIBUSBDOTNET_SYSFS_ROOT", null);
            Directory.Delete(_root, true);
        }

        private void AddDevice(string name, string vendorId, string productId, string product)
        {
            string folder = Path.Combine(_root, name);
            Directory.CreateDirectory(folder);
            // Each value ends in a newline, the way sysfs attribute files are written.
            File.WriteAllText(Path.Combine(folder, "idVendor"), vendorId + "\n");
            File.WriteAllText(Path.Combine(folder, "idProduct"), productId + "\n");
            File.WriteAllText(Path.Combine(folder, "product"), product + "\n");
        }

        [Fact]
        public void GetDevices_FindsStm32DfuDevice()
        {
            var manager = new global::DalriNor.LibUsbDeviceManager();
            Assert.Equal("error", (string)JObject.Parse(manager.GetDevices())["status"]);
            AddDevice("1-1", "0483", "df11", "STM32  BOOTLOADER");
            // The same manager instance turns from error to success once the 0483:df11 folder
            // exists, so the tree is read again on each call.
            Assert.Equal("success", (string)JObject.Parse(manager.GetDevices())["status"]);
        }

        [Fact]
        public void GetAllDevices_ListsDevicesWithIds()
        {
            AddDevice("1-1", "0483", "df11", "STM32  BOOTLOADER");
            var devices = JArray.Parse(new global::DalriNor.LibUsbDeviceManager().GetAllDevices());
            Assert.Equal(2, devices.Count);
            // 1-1 comes first although it was added after 1-2. The ids are read as hex, so 0483
            // becomes 1155 and df11 becomes 57105.
            Assert.Equal("STM32  BOOTLOADER", (string)devices[0]["Name"]);
            Assert.Equal(0x0483, (int)devices[0]["VendorId"]);
            Assert.Equal(0xdf11, (int)devices[0]["ProductId"]);
            Assert.Equal(0x046d, (int)devices[1]["VendorId"]);
        }
    }
}
