// Stand-in for SharpCubeProgrammer's structs: display callbacks, DFU device info and option bytes.
using System;

namespace SharpCubeProgrammer.Struct
{
    public struct DisplayCallBacks
    {
        public Action InitProgressBar;
        public Action<int, string> LogMessage;
        public Action<int, int> LoadBar;
    }

    public struct DfuDeviceInfo
    {
        public string UsbIndex { get; set; }
        public string SerialNumber { get; set; }
        public string DfuVersion { get; set; }
    }

    public struct OptionBytes
    {
        public OptionBytesBank[] Banks;
    }

    public struct OptionBytesBank
    {
        public OptionBytesCategory[] Categories;
    }

    public struct OptionBytesCategory
    {
        public OptionBytesBit[] Bits;
    }

    /// <summary>
    /// Only Access is kept, while the library's bit also has a name, offsets and a value.
    /// </summary>
    public struct OptionBytesBit
    {
        public byte Access;
    }
}
