// Stand-in for LibUsbDotNet's UsbDevice: lists the USB devices Linux shows under
// /sys/bus/usb/devices, or under the folder named by LIBUSBDOTNET_SYSFS_ROOT (for tests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public class UsbDevice
    {
        private const string RootVariable = "LIBUSBDOTNET_SYSFS_ROOT";

        internal UsbDevice(ushort vendorId, ushort productId)
        {
            Info = new UsbInfo { Descriptor = new UsbDescriptor { VendorID = vendorId, ProductID = productId } };
        }

        public UsbInfo Info { get; }

        // Device folders only: interface folders (like 1-1:1.0) have no idVendor.
        public static List<UsbRegistry> AllDevices
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(RootVariable);
                root = string.IsNullOrEmpty(root) ? "/sys/bus/usb/devices" : root;
                if (!Directory.Exists(root))
                {
                    return new List<UsbRegistry>();
                }
                return Directory.GetDirectories(root)
                    .Where(d => File.Exists(Path.Combine(d, "idVendor")))
                    .OrderBy(d => d, StringComparer.Ordinal)
                    .Select(d => new UsbRegistry(d))
                    .ToList();
            }
        }

        // The first device with the finder's vendor and product id, or null.
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            foreach (UsbRegistry registry in AllDevices)
            {
                if (registry.Open(out UsbDevice device)
                    && device.Info.Descriptor.VendorID == finder.VendorId
                    && device.Info.Descriptor.ProductID == finder.ProductId)
                {
                    return device;
                }
            }
            return null;
        }

        // Nothing is held open: sysfs is read when a device is opened.
        public bool Close()
        {
            return true;
        }
    }

    public class UsbInfo
    {
        public UsbDescriptor Descriptor { get; internal set; }
    }

    public class UsbDescriptor
    {
        public ushort VendorID { get; internal set; }
        public ushort ProductID { get; internal set; }
    }
}
