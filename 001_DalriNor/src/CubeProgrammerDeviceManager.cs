/*
 * Lists DFU devices that match a fixed USB vendor and product id through the SharpCubeProgrammer
 * API, and flashes a firmware file to one of them. Every result goes back to the caller as a JSON
 * string. The constructor registers three display callbacks with the API. During UpdateFirmware
 * those callbacks turn the library's log, init and progress events into one-line JSON objects,
 * which are written to the StreamWriter the caller passed in. That writer is kept in a field only
 * while an update runs and is cleared on each return path. Outside an update, events are only
 * printed to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharpCubeProgrammer;
using SharpCubeProgrammer.Enum;
using SharpCubeProgrammer.Interface;
using SharpCubeProgrammer.Struct;

namespace DalriNor
{
    /// <summary>
    /// Holds one CubeProgrammerApi instance for its whole lifetime. UpdateFirmware calls must not
    /// overlap, because each call sets and clears the single shared progress writer field.
    /// </summary>
    public class CubeProgrammerDeviceManager
    {
        private const int STM32_DFU_USB_VID = 0x0483;
        private const int STM32_DFU_USB_PID = 0xdf11;

        private CubeProgrammerApi _cubeProgrammer;
        /// <summary>
        /// Non-null only between the start and end of UpdateFirmware; SendProgress uses it to
        /// forward callback events to the caller.
        /// </summary>
        private StreamWriter _progressWriter;

        public CubeProgrammerDeviceManager()
        {
            // The cast picks the constructor overload that takes an ILogger<CubeProgrammerApi> and
            // passes no logger instance.
            _cubeProgrammer = new CubeProgrammerApi((ILogger<CubeProgrammerApi>)null);
            DisplayCallBacks displayCallBacks = new DisplayCallBacks();
            // The library raises InitProgressBar, LogMessage and LoadBar events through these
            // delegates; each handler below prints to the console and then calls SendProgress.
            displayCallBacks.InitProgressBar = InitProgressBar;
            displayCallBacks.LogMessage = ReceiveMessage;
            displayCallBacks.LoadBar = ProgressBarUpdate;

            _cubeProgrammer.SetDisplayCallbacks(displayCallBacks);
            _cubeProgrammer.SetVerbosityLevel(VerbosityLevel.Level0);
        }

        /// <summary>
        /// Returns a JSON object with "error" and "devices" keys. For example, one device found
        /// gives error null and a one-element array with UsbIndex, SerialNumber and DfuVersion. An
        /// empty list gives an error message and an empty array instead.
        /// </summary>
        public string GetDevices()
        {
            string responseJson = "{}";

            IEnumerable<DfuDeviceInfo> dfuDeviceList = _cubeProgrammer.GetDfuDeviceList(STM32_DFU_USB_PID, STM32_DFU_USB_VID); 


            if (dfuDeviceList.Any())
            {
                List<object> dfuDevices = new List<object>();
                foreach (DfuDeviceInfo device in dfuDeviceList)
                {
                    dfuDevices.Add(
                        new
                        {
                            UsbIndex = device.UsbIndex,
                            SerialNumber = device.SerialNumber,
                            DfuVersion = device.DfuVersion
                        }
                    ) ;
                }
                string devices = JsonConvert.SerializeObject(dfuDevices);
                // The devices array is already serialized, so it is spliced into the wrapper text
                // as raw JSON rather than quoted.
                responseJson = "{ \"error\": null, \"devices\": " + devices + " }";
            }
            else
            {
                responseJson = "{ \"error\": \"No USB DFU available\", \"devices\": [] }";
            }
            return responseJson;
        }

        /// <summary>
        /// Returns a JSON object with "message" and "success". The steps are: confirm the index is
        /// present, connect, download the file with verification, execute at the same address, then
        /// disconnect. A failed check, connect or download returns early, and each path disconnects
        /// where a connection was attempted and clears the writer first.
        /// </summary>
        public string UpdateFirmware(string usbIndex, string filePath, StreamWriter progressWriter)
        {
            // Set before any API call so that messages and progress raised during connect and
            // download reach the caller's stream.
            _progressWriter = progressWriter;

            Console.WriteLine("UpdateFirmware started");
            // Enumerates again instead of trusting an earlier GetDevices result, so an index that
            // has gone away is rejected before connecting; the match ignores case.
            if (!_cubeProgrammer.GetDfuDeviceList(STM32_DFU_USB_PID, STM32_DFU_USB_VID).Where(d => string.Equals(d.UsbIndex, usbIndex, StringComparison.OrdinalIgnoreCase)).Any())
            {
                _progressWriter = null;
                return JsonConvert.SerializeObject(new { message = "Device not found", success = false });
            }
            var connectError = _cubeProgrammer.ConnectDfuBootloader(usbIndex);
            if (connectError != CubeProgrammerError.CubeprogrammerNoError)
            {
                // Disconnect is called even though the connection failed, before the error is
                // reported.
                _cubeProgrammer.Disconnect();
                _progressWriter = null;
                return JsonConvert.SerializeObject(new { message = $"Failed to Connect to DFU Bootloader on {usbIndex} ({connectError})", success = false });
            }

            var verify = true;
            uint skipErase = 0;
            // The verify flag is converted to 1u or 0u because the API takes these options as
            // uint; the same address string is passed to Execute afterwards.
            if (_cubeProgrammer.DownloadFile(filePath, "0x08000000", skipErase, (verify ? 1u : 0u), "") != CubeProgrammerError.CubeprogrammerNoError)
            {
                _cubeProgrammer.Disconnect();
                _progressWriter = null;
                return JsonConvert.SerializeObject(new { message = "Failed to transfer file to wheel", success = false });
            }
            // The returned message depends only on the connect and download steps; the value
            // Execute returns is not inspected.
            _cubeProgrammer.Execute("0x08000000");

            _cubeProgrammer.Disconnect();
            // Cleared so that callbacks raised later are not written to a stream the caller may
            // already have closed.
            _progressWriter = null;

            return JsonConvert.SerializeObject(new { message = "Firmware has been applied", success = true });
        }

        private int ReadMemory(ICubeProgrammerApi cubeProgrammerApi)
        {
            int sizeByte = 0x40;
            string startAddress = "0x08000000";

            var (readStatus, buffer) = cubeProgrammerApi.ReadMemory(startAddress, sizeByte);

            if (readStatus != CubeProgrammerError.CubeprogrammerNoError)
            {
                cubeProgrammerApi.Disconnect();
                return 0;
            }

            int i = 0;
            while (i < sizeByte)
            {
                int j = 0;
                uint memAddress = cubeProgrammerApi.HexConverterToUint(startAddress);
                while (j < 4 && i < sizeByte)
                {
                    byte[] tab = new byte[4];
                    Array.Copy(buffer, i, tab, 0, 4);
                    
                    j++;
                    i += 4;
                }
            }

            return 1;
        }

        private int ReadOptionBytes(ICubeProgrammerApi cubeProgrammerApi)
        {
            var nullableDevice = cubeProgrammerApi.InitOptionBytesInterface();
            if (!nullableDevice.HasValue)
            {
                cubeProgrammerApi.Disconnect();
                return 0;
            }

            int i = 0;

            foreach (var bank in nullableDevice.HasValue ? nullableDevice.Value.Banks : null)
            {
                i++;

                foreach (var category in bank.Categories)
                {
                    foreach (var bit in category.Bits)
                    {
                        if (bit.Access == 0)
                        {
                            continue;
                        }
                        var currentValue = bit.Access;
                    }
                }
            }

            return 1;
        }

        //---------------------------------------------------------
        //! Message Handler. Called when an message is emitted.
        //!
        //---------------------------------------------------------
        private void ReceiveMessage(int messageType, [MarshalAs(UnmanagedType.LPWStr)] string message)
        {
            // Removes only line feeds not preceded by a carriage return. For example, "a\nb"
            // becomes "ab" while "a\r\nb" is kept. A message made only of such line feeds becomes
            // empty and is dropped before it is printed or forwarded.
            message = Regex.Replace(message, "(?<!\r)\n", "");
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // The Verbosity1 to Verbosity3 types get a labelled prefix and the other listed types
            // share one prefix. A type with no case prints nothing, but it is still forwarded
            // below.
            switch ((MessageType)messageType)
            {
                case MessageType.Normal:
                    Console.WriteLine("Message: " + message);
                    break;
                case MessageType.Info:
                    Console.WriteLine("Message: " + message);
                    break;
                case MessageType.GreenInfo:
                    Console.WriteLine("Message: " + message);
                    break;
                case MessageType.Title:
                    Console.WriteLine("Message: " + message);
                    break;
                case MessageType.Warning:
                    Console.WriteLine("Message: " + message);
                    break;
                case MessageType.Error:
                    Console.WriteLine("Message: " + message);
                    break;
                case MessageType.Verbosity1:
                    Console.WriteLine("Verbosity1 Message: " + message);
                    break;
                case MessageType.Verbosity2:
                    Console.WriteLine("Verbosity2 Message: " + message);
                    break;
                case MessageType.Verbosity3:
                    Console.WriteLine("Verbosity3 Message: " + message);
                    break;
                case MessageType.GreenInfoNoPopup:
                case MessageType.WarningNoPopup:
                case MessageType.ErrorNoPopup:
                    Console.WriteLine("Message: " + message);
                    break;
            }

            // The numeric message type is forwarded as is, so the client sees the library's
            // integer codes rather than enum names.
            SendProgress(new
            {
                type = "log",
                messageType = messageType,
                message = message
            });
        }

        //---------------------------------------------------------
        //! Progress Bar Initialization Handler. Called when a new
        //!  progress bar is initialized.
        //!
        //---------------------------------------------------------
        private void InitProgressBar()
        {
            Console.WriteLine("InitProgressBar");

            SendProgress(new
            {
                type = "init"
            });
        }

        //---------------------------------------------------------
        //! Progress Bar Update Handler. Called when a progress bar
        //! is updated.
        //!
        //---------------------------------------------------------
        private void ProgressBarUpdate(int currentProgress, int total)
        {
            // A total of zero or less is skipped entirely, which avoids an infinite or NaN
            // percentage. For example, 30 of 120 gives 25.0, and 1 of 3 gives 33.33…, which the
            // int cast truncates to 33.
            if (total > 0)
            {
                float percent = (float)currentProgress * 100.0f / total;

                Console.WriteLine($"ProgressBarUpdate: {percent}");

                SendProgress(new
                {
                    type = "progress",
                    percent = (int)percent,
                    current = currentProgress,
                    total = total
                });
            }
        }

        private void SendProgress(object data)
        {
            try
            {
                // Each event becomes one JSON line. The null-conditional call makes this a no-op
                // when no update is running.
                _progressWriter?.WriteLine(JsonConvert.SerializeObject(data));
            }
            catch
            {
                // ignore write exceptions when client disconnected
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the API instance stays
        /// alive until then.
        /// </summary>
        ~CubeProgrammerDeviceManager()
        {
            Console.WriteLine($"{nameof(CubeProgrammerDeviceManager)} deconstructor called");
            if (_cubeProgrammer is object)
            {
                _cubeProgrammer.Dispose();
                _cubeProgrammer = null;
            }
        }
    }
}
