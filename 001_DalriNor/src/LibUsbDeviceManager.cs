/*
 * Probes USB devices through LibUsbDotNet and reports the results as JSON. One method checks
 * whether a device with a fixed vendor and product id can be opened. The other lists the name and
 * ids of each device that opens. Each opened device is closed before the method returns.
 */
using System;
using System.Collections.Generic;
using LibUsbDotNet.Main;

using LibUsbDotNet;

using Newtonsoft.Json;

namespace DalriNor
{
    public class UsbDeviceInfo
    {
        public string Name { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
    }

    public class LibUsbDeviceManager
    {
        public string GetDevices()
        {
            // These decimal values equal 0x0483 and 0xDF11, the pair CubeProgrammerDeviceManager
            // filters on.
            int VendorId = 1155, ProductId = 57105;
            UsbDevice myUsbDevice = UsbDevice.OpenUsbDevice(new UsbDeviceFinder(VendorId, ProductId));
            if (myUsbDevice == null)
            {
                Console.WriteLine("Device not found.");
                return "{ \"status\": \"error\", \"error\": \"Device not found\" }";
            }
            myUsbDevice.Close();
            return "{ \"status\": \"success\" }";
        }

        public string GetAllDevices()
        {
            List<UsbDeviceInfo> infos = new List<UsbDeviceInfo>();
            foreach (UsbRegistry usbRegistry in UsbDevice.AllDevices)
            {
                UsbDevice usbDevice;
                // Devices that fail to open are left out of the list without any message.
                if (usbRegistry.Open(out usbDevice))
                {
                    try
                    {
                        var info = new UsbDeviceInfo
                        {
                            Name = usbRegistry.FullName,
                            VendorId = usbDevice.Info.Descriptor.VendorID,
                            ProductId = usbDevice.Info.Descriptor.ProductID,

                        };
                        infos.Add(info);
                    }
                    finally
                    {
                        // In finally, so the device is closed even if reading its descriptor
                        // throws.
                        usbDevice.Close();
                    }
                }
            }
            return JsonConvert.SerializeObject(infos, Formatting.Indented);
        }
    }
}
