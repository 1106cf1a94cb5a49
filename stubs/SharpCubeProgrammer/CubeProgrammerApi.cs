// Stand-in for SharpCubeProgrammer's CubeProgrammerApi (the STM32 programmer library) together
// with the DFU devices it drives: each subfolder of the folder named by SHARPCUBE_SIM_DEVICES is
// one STM32 in DFU mode (VID 0x0483, PID 0xdf11), named by its serial number; its flash, from
// 0x08000000 on, is the file flash.bin in that subfolder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SharpCubeProgrammer.Enum;
using SharpCubeProgrammer.Interface;
using SharpCubeProgrammer.Struct;

namespace SharpCubeProgrammer
{
    public class CubeProgrammerApi : ICubeProgrammerApi, IDisposable
    {
        private const string DevicesVariable = "SHARPCUBE_SIM_DEVICES";
        private const string FlashFile = "flash.bin";
        private const int DfuVid = 0x0483, DfuPid = 0xdf11;
        private const uint FlashBase = 0x08000000, FlashSize = 0x200000;

        private readonly ILogger<CubeProgrammerApi> _logger;
        private DisplayCallBacks _callbacks;
        private string _device;   // folder of the connected device, null when none

        public CubeProgrammerApi(ILogger<CubeProgrammerApi> logger)
        {
            _logger = logger;
        }

        public void SetDisplayCallbacks(DisplayCallBacks callbacks)
        {
            _callbacks = callbacks;
        }

        // The simulated device sends only messages shown at every level.
        public void SetVerbosityLevel(VerbosityLevel level)
        {
        }

        // USB indexes follow the serial numbers' ordinal order.
        public IEnumerable<DfuDeviceInfo> GetDfuDeviceList(int pid, int vid)
        {
            // Only the ST DFU ids find anything in this stub, while the library searches the USB
            // bus for whichever ids it is given.
            if (pid != DfuPid || vid != DfuVid)
            {
                return new List<DfuDeviceInfo>();
            }
            // The serial number comes from the folder name and the DFU version is always "1.1a",
            // where the library reads both from each connected device.
            return DeviceFolders().Select((folder, i) => new DfuDeviceInfo
            {
                UsbIndex = i.ToString(CultureInfo.InvariantCulture),
                SerialNumber = Path.GetFileName(folder),
                DfuVersion = "1.1a"
            }).ToList();
        }

        public CubeProgrammerError ConnectDfuBootloader(string usbIndex)
        {
            string[] folders = DeviceFolders();
            if (!int.TryParse(usbIndex, NumberStyles.None, CultureInfo.InvariantCulture, out int i) || i >= folders.Length)
            {
                return Fail(CubeProgrammerError.CubeprogrammerErrorNoDevice, "No DFU device on USB index " + usbIndex);
            }
            _device = folders[i];
            Log(MessageType.Info, "Connected to DFU device " + Path.GetFileName(_device));
            return CubeProgrammerError.CubeprogrammerNoError;
        }

        // Writes an Intel HEX file; address and binFilePath serve only binary files, which the
        // simulated device does not take.
        public CubeProgrammerError DownloadFile(string filePath, string address, uint skipErase, uint verify, string binFilePath)
        {
            if (_device == null)
            {
                return Fail(CubeProgrammerError.CubeprogrammerErrorNotConnected, "No device connected");
            }
            Log(MessageType.Info, "Opening and parsing file: " + Path.GetFileName(filePath));
            List<KeyValuePair<uint, byte[]>> records = ReadHex(filePath);
            if (records == null)
            {
                return CubeProgrammerError.CubeprogrammerErrorFile;
            }
            if (records.Any(r => r.Key < FlashBase || r.Key + r.Value.Length > FlashBase + FlashSize))
            {
                return Fail(CubeProgrammerError.CubeprogrammerErrorFile, "File data lies outside the flash");
            }

            string flashPath = Path.Combine(_device, FlashFile);
            byte[] old = File.Exists(flashPath) ? File.ReadAllBytes(flashPath) : new byte[0];
            long end = records.Select(r => r.Key - FlashBase + r.Value.Length).DefaultIfEmpty(0).Max();
            byte[] flash = Enumerable.Repeat((byte)0xFF, (int)Math.Max(old.Length, end)).ToArray();
            if (skipErase != 0)
            {
                Array.Copy(old, flash, old.Length);
            }
            else
            {
                Log(MessageType.Info, "Erasing internal memory sectors");
            }

            Log(MessageType.Info, "Download in Progress:");
            _callbacks.InitProgressBar?.Invoke();
            for (int i = 0; i < records.Count; i++)
            {
                Array.Copy(records[i].Value, 0, flash, records[i].Key - FlashBase, records[i].Value.Length);
                _callbacks.LoadBar?.Invoke(i + 1, records.Count);
            }
            File.WriteAllBytes(flashPath, flash);
            Log(MessageType.GreenInfo, "File download complete");

            if (verify != 0)
            {
                // Verification reads flash.bin back right after writing it, where the library
                // reads the device's memory.
                byte[] readBack = File.ReadAllBytes(flashPath);
                foreach (var record in records)
                {
                    if (!record.Value.SequenceEqual(readBack.Skip((int)(record.Key - FlashBase)).Take(record.Value.Length)))
                    {
                        return Fail(CubeProgrammerError.CubeprogrammerErrorVerify, $"Verify failed at 0x{record.Key:X8}");
                    }
                }
                Log(MessageType.GreenInfo, "Download verified successfully");
            }
            return CubeProgrammerError.CubeprogrammerNoError;
        }

        // Leaves DFU mode and starts the application: the device notes the start address in "started".
        public CubeProgrammerError Execute(string address)
        {
            if (_device == null)
            {
                return Fail(CubeProgrammerError.CubeprogrammerErrorNotConnected, "No device connected");
            }
            File.WriteAllText(Path.Combine(_device, "started"), address);
            Log(MessageType.GreenInfo, "Start of the application at " + address);
            return CubeProgrammerError.CubeprogrammerNoError;
        }

        public void Disconnect()
        {
            // This only forgets the folder, while the library's Disconnect ends the connection to
            // the device.
            _device = null;
        }

        // Flash never written reads as erased (0xFF).
        public (CubeProgrammerError, byte[]) ReadMemory(string address, int size)
        {
            if (_device == null)
            {
                return (CubeProgrammerError.CubeprogrammerErrorNotConnected, null);
            }
            string flashPath = Path.Combine(_device, FlashFile);
            byte[] flash = File.Exists(flashPath) ? File.ReadAllBytes(flashPath) : new byte[0];
            long start = (long)HexConverterToUint(address) - FlashBase;
            byte[] buffer = new byte[size];
            for (int i = 0; i < size; i++)
            {
                buffer[i] = start + i >= 0 && start + i < flash.Length ? flash[start + i] : (byte)0xFF;
            }
            return (CubeProgrammerError.CubeprogrammerNoError, buffer);
        }

        // "0x08000000" or "08000000".
        public uint HexConverterToUint(string hex)
        {
            return Convert.ToUInt32(hex.Trim(), 16);
        }

        // The simulated device has no option bytes.
        public OptionBytes? InitOptionBytesInterface()
        {
            return null;
        }

        public void Dispose()
        {
            Disconnect();
            _callbacks = default(DisplayCallBacks);
        }

        private static string[] DeviceFolders()
        {
            string root = Environment.GetEnvironmentVariable(DevicesVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return new string[0];
            }
            string[] folders = Directory.GetDirectories(root);
            Array.Sort(folders, StringComparer.Ordinal);
            return folders;
        }

        // The data records (absolute address, bytes) of an Intel HEX file, or null when the file
        // is missing or a record, its checksum or the end-of-file record is wrong.
        private List<KeyValuePair<uint, byte[]>> ReadHex(string filePath)
        {
            if (!File.Exists(filePath))
            {
                Fail(CubeProgrammerError.CubeprogrammerErrorFile, "File not found: " + filePath);
                return null;
            }
            var records = new List<KeyValuePair<uint, byte[]>>();
            uint upper = 0;
            string[] lines = File.ReadAllLines(filePath);
            for (int n = 0; n < lines.Length; n++)
            {
                if (lines[n].Trim().Length == 0)
                {
                    continue;
                }
                byte[] record = ParseRecord(lines[n].Trim());
                byte type = record == null ? (byte)0xFF : record[3];
                byte[] data = record?.Skip(4).Take(record[0]).ToArray();
                if (type == 0x00)
                {
                    records.Add(new KeyValuePair<uint, byte[]>(upper + (uint)(record[1] << 8 | record[2]), data));
                }
                else if (type == 0x01)
                {
                    return records;
                }
                else if ((type == 0x02 || type == 0x04) && data.Length == 2)
                {
                    upper = (uint)(data[0] << 8 | data[1]) << (type == 0x02 ? 4 : 16);
                }
                else if (type != 0x03 && type != 0x05)
                {
                    Fail(CubeProgrammerError.CubeprogrammerErrorFile, $"Invalid hex record at line {n + 1}");
                    return null;
                }
            }
            Fail(CubeProgrammerError.CubeprogrammerErrorFile, "No end-of-file record");
            return null;
        }

        // The bytes of one ":LLAAAATT...CC" record, or null when its text, length or checksum is wrong.
        private static byte[] ParseRecord(string line)
        {
            if (line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
            {
                return null;
            }
            byte[] bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            byte sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            return bytes.Length == bytes[0] + 5 && sum == 0 ? bytes : null;
        }

        private CubeProgrammerError Fail(CubeProgrammerError error, string message)
        {
            _logger?.LogError("{Message} ({Error})", message, error);
            Log(MessageType.Error, message);
            return error;
        }

        private void Log(MessageType type, string message)
        {
            _callbacks.LogMessage?.Invoke((int)type, message);
        }
    }
}
