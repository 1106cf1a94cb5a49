// Stand-in for LibUsbDotNet.Main's UsbDeviceFinder and UsbRegistry, over one sysfs device folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        internal int VendorId { get; }
        internal int ProductId { get; }
    }

    public class UsbRegistry
    {
        private readonly string _folder;

        internal UsbRegistry(string folder)
        {
            _folder = folder;
        }

        // "manufacturer product" from sysfs, or the folder name when neither is there.
        public string FullName
        {
            get
            {
                string name = string.Join(" ", new[] { "manufacturer", "product" }.Select(Read).Where(s => s != null));
                return name.Length > 0 ? name : Path.GetFileName(_folder);
            }
        }

        // False when the ids cannot be read (device gone or folder malformed).
        public bool Open(out UsbDevice device)
        {
            device = null;
            if (!ushort.TryParse(Read("idVendor"), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort vendorId)
                || !ushort.TryParse(Read("idProduct"), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort productId))
            {
                return false;
            }
            device = new UsbDevice(vendorId, productId);
            return true;
        }

        private string Read(string attribute)
        {
            string path = Path.Combine(_folder, attribute);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
