/*
 * Finds firmware files for a wheel and flashes them onto a device in DFU mode through the external
 * DalriNor.exe helper. The firmware lookup scans Documents\SimHub\CalsaRen for a file named
 * Artura_<WHEEL>_FW_V*.hex, and ShouldUpdateFirmware and DeleteFirmwareFile build on that lookup.
 * The two async methods each start the helper, send "GetDevices" and parse the JSON device list.
 * PerformFirmwareUpdateAsync then sends UpdateFirmware for the first device and reads JSON lines,
 * raising OnFirmwareProgress and OnFirmwareLog, until a final result arrives; it then sends
 * "Exit". All pipe work runs on a thread-pool task, so the events fire off the calling thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using SimHub.Logging;

namespace CalsaRen.Renvenex.Hid
{
    /// <summary>
    /// Each public call starts its own DalriNor helper and talks to it over the "DalriNorPipe"
    /// named pipe, one text line per command or reply.
    /// </summary>
    public class DfuDeviceManager
    {
        /// <summary>
        /// The result of an update. It is also the JSON shape of the helper's final answer, which
        /// is deserialized straight into it.
        /// </summary>
        public struct UpdateFirmwareResponse
        {
            public bool success { get; set; }
            public string message { get; set; }
        }

        public DfuDeviceManager()
        {
        }
        
        private string PathToFirmwareForWheel(string wheelName)
        {
            wheelName = wheelName.ToUpper();  //although, files are lowercase, don't distinguish on upper/lower cases since FAT doesn't and only 1 at a time allowed anyway
            // Firmware is looked up in the user's Documents folder, under SimHub\CalsaRen.
            string userFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string outputFolder = Path.Combine(userFolder, "SimHub", "CalsaRen");
            // For wheelName "gt3" the pattern becomes "Artura_GT3_FW_V*.hex". Directory.GetFiles
            // matches without regard to case on Windows, so a lowercase file name still matches.
            string firmwareFilePattern = $"Artura_{wheelName}_FW_V*.hex";
            // If the folder is missing, GetFiles throws DirectoryNotFoundException rather than the
            // FileNotFoundException below.
            string[] firmwareFiles = Directory.GetFiles(outputFolder, firmwareFilePattern);
            
            if (firmwareFiles.Length <= 0) { throw new FileNotFoundException($"No firmware file found for wheel '{wheelName}' with pattern '{firmwareFilePattern}' in directory '{outputFolder}'");  }
            // When several versions match, whichever file GetFiles lists first is used; no version
            // comparison is made.
            return firmwareFiles[0];
        }
        
        public bool ShouldUpdateFirmware(string wheelName)
        {
            try
            {
                string path = PathToFirmwareForWheel(wheelName);
                // The path comes from a directory listing, so this is normally true. When nothing
                // matches, the FileNotFoundException path handles it instead.
                bool found = File.Exists(path);
                Logging.Current.Info($"[Renvenex] DFU check - checked for firmware at '{path}' -> {found}");
                return found;
            }
            catch (FileNotFoundException)
            {
                // No firmware file found for the wheel, skip update check
                return false;
            }
            catch (Exception e)
            {
                // A missing folder also ends up here: it is logged as an error and treated as no
                // update.
                Logging.Current.Error($"[Renvenex] DFU check - ShouldUpdateFirmware error: {e}");
                return false;
            }
        }
        
        /// <summary>
        /// Deletes the same file the lookup would pick, and returns true only when a file was
        /// actually removed.
        /// </summary>
        public bool DeleteFirmwareFile(string wheelName)
        {
            try
            {
                string path = PathToFirmwareForWheel(wheelName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                    Logging.Current.Info($"[Renvenex] DFU check - deleted firmware file at '{path}'");
                    return true;
                }
                else
                {
                    Logging.Current.Info($"[Renvenex] DFU check - no firmware file to delete at '{path}'");
                    return false;
                }
            }
            catch (Exception)
            {
                // Every failure ends here, including no matching file and a missing folder. The
                // exception itself is not logged.
                Logging.Current.Error($"[Renvenex] DFU check - couldn't delete firmware file");
                return false;
            }
        }
        
        /// <summary>
        /// Raised on the pool thread running PerformFirmwareUpdateAsync, so UI subscribers must
        /// marshal to their own thread.
        /// </summary>
        public event Action<int>? OnFirmwareProgress;
        public event Action<string>? OnFirmwareLog;

        /// <summary>
        /// The shape of each JSON line the helper sends during an update. The type field selects
        /// progress, log or done; when type is absent, the line is the older result format.
        /// </summary>
        private struct ProgressMessage
        {
            public string? type { get; set; }
            public int percent { get; set; }
            public int current { get; set; }
            public int total { get; set; }
            public string? message { get; set; }
            public int messageType { get; set; }
            public string? result { get; set; }
        }

        /// <summary>
        /// Starts the helper without the shell and with no window. The caller owns the returned
        /// Process and disposes it.
        /// </summary>
        private Process StartChildProcess()
        {
            var exePath = Path.Combine("BrimeDex", "DalriNor.exe");

            var psi = new ProcessStartInfo
            {
                FileName  = exePath,
                UseShellExecute = false,
                CreateNoWindow  = true
            };

            var p = new Process { StartInfo = psi };
            // Start throws if the executable cannot be started. Neither async method catches this,
            // so the returned task faults.
            p.Start();
            return p;
        }

        public async Task<bool> DFUDeviceIsConnectedAsync()
        {
            return await Task.Run(() =>
            {
                using (var proc = StartChildProcess())
                using (var pipe = new NamedPipeClientStream("DalriNorPipe"))
                {
                    // Connect has no timeout, so it waits without limit until the helper creates
                    // its pipe server.
                    pipe.Connect();
                    using (var reader = new StreamReader(pipe))
                    using (var writer = new StreamWriter(pipe) { AutoFlush = true })
                    {
                        writer.WriteLine($"GetDevices");
                        var response = reader.ReadLine();
                        Logging.Current.Info($"[Renvenex] DFU - asked 'GetDevices', answered '{response}'");
                        try
                        {
                            GetDevicesResponse getDevicesResponse =
                                JsonConvert.DeserializeObject<GetDevicesResponse>(response);
                            // Returns true only when the reply parses and lists at least one
                            // device. An unparseable reply, or a null one when the helper closed
                            // the pipe, is logged and counts as no device.
                            if ((getDevicesResponse.devices != null) && (getDevicesResponse.devices.Count > 0))
                            {
                                // Returning here skips the explicit Close calls below, but the
                                // using blocks still dispose the pipe and the Process object.
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Current.Error($"[Renvenex] DFU - DFUDeviceIsConnected error: {ex}");
                        }
                    }

                    pipe.Close();
                    proc.Close();
                }

                return false;
            });
        }
        
        public async Task<UpdateFirmwareResponse> PerformFirmwareUpdateAsync(string wheelName)
        {
            return await Task.Run(() =>
            {
                Logging.Current.Info($"[Renvenex] DFU Process - started");
                // Starts as a failure, so any path that never assigns a result still reports one.
                UpdateFirmwareResponse updateFirmwareResponse = new UpdateFirmwareResponse { success = false, message = "Unknown error" };
                using (var proc = StartChildProcess())
                using (var pipe = new NamedPipeClientStream("DalriNorPipe"))
                {
                    Logging.Current.Info($"[Renvenex] DFU Process - about to Connect to pipe");
                    pipe.Connect();
                    Logging.Current.Info($"[Renvenex] DFU Process - Connect complete");
                    using (var reader = new StreamReader(pipe))
                    using (var writer = new StreamWriter(pipe) { AutoFlush = true })
                    {
                        Logging.Current.Info($"[Renvenex] DFU Process - about to ask 'GetDevices'");
                        writer.WriteLine($"GetDevices");
                        var response = reader.ReadLine();
                        Logging.Current.Info($"[Renvenex] DFU Process - asked 'GetDevices', answered '{response}'");
                        try
                        {
                            GetDevicesResponse getDevicesResponse =
                                JsonConvert.DeserializeObject<GetDevicesResponse>(response);
                            if ((getDevicesResponse.devices != null) && (getDevicesResponse.devices.Count > 0))
                            {
                                // Only the first listed device is flashed, even when several are
                                // in DFU mode.
                                int   count    = getDevicesResponse.devices.Count;
                                string usbIndex = getDevicesResponse.devices[0].UsbIndex;
                                Logging.Current.Info($"[Renvenex] DFU Process - found {count} device(s). First UsbIndex = {usbIndex}");
                                
                                //perform the firmware upload
                                string firmwarePath = PathToFirmwareForWheel(wheelName);
                                // If no firmware file exists, the lookup above throws
                                // FileNotFoundException. That type derives from IOException, so
                                // the case is reported as "External process failed" and "Exit" is
                                // not sent.
                                Logging.Current.Info($"[Renvenex] DFU Process - asking 'UpdateFirmware'");
                                // Fields are separated by '|', as in
                                // "UpdateFirmware|<UsbIndex>|<full firmware path>".
                                writer.WriteLine($"UpdateFirmware|{usbIndex}|{firmwarePath}");

                                string firmwareResponse = null;

                                // Read progress messages until we get the final result
                                string progressLine;
                                // ReadLine returns null when the helper closes its end, which ends
                                // the loop with no result.
                                while ((progressLine = reader.ReadLine()) != null)
                                {
                                    Logging.Current.Info($"[Renvenex] DFU Process - progress: {progressLine}");
                                    try
                                    {
                                        var progressMessage = JsonConvert.DeserializeObject<ProgressMessage>(progressLine);
                                        // Lines with any other type are skipped, as are lines that
                                        // fail to parse, and reading continues.
                                        if (progressMessage.type == "progress")
                                        {
                                            OnFirmwareProgress?.Invoke(progressMessage.percent);
                                        }
                                        else if (progressMessage.type == "log")
                                        {
                                            OnFirmwareLog?.Invoke(progressMessage.message);
                                        }
                                        else if (progressMessage.type == "done")
                                        {
                                            // The done message carries the final
                                            // UpdateFirmwareResponse as a JSON string in result;
                                            // that string is parsed after the loop.
                                            firmwareResponse = progressMessage.result;
                                            break; // Exit the loop when done
                                        }
                                        else if (progressMessage.type == null)   //Attempt at backwards compatibility
                                        {
                                            // Handle legacy response format (direct UpdateFirmwareResponse)
                                            Logging.Current.Info($"[Renvenex] DFU Process - received legacy result format, treating as final result");
                                            // Here the whole line, not a result field, is parsed
                                            // as the response.
                                            firmwareResponse = progressLine;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Ignore JSON parsing errors for progress messages
                                    }
                                }
                                Logging.Current.Info($"[Renvenex] DFU Process - asked 'UpdateFirmware', answered '{firmwareResponse}'");
                                // If the loop ended without a result, firmwareResponse is null and
                                // deserialization throws. The general handler then reports "Failed
                                // to update firmware".
                                updateFirmwareResponse = JsonConvert.DeserializeObject<UpdateFirmwareResponse>(firmwareResponse);
                            }
                            else
                            {
                                Logging.Current.Info($"[Renvenex] DFU Process -  no DFU devices available");
                                updateFirmwareResponse = new UpdateFirmwareResponse { success = false, message = "No DFU devices available" };
                            }

                            // Tells the helper to quit. This line runs only when nothing above
                            // threw.
                            writer.WriteLine($"Exit");
                        }
                        catch (IOException exception)
                        {
                            Logging.Current.Error($"[Renvenex] DFU Process - external process failed: {exception}");
                            updateFirmwareResponse = new UpdateFirmwareResponse { success = false, message = "External process failed" };
                        }
                        catch (Exception exception)
                        {
                            Logging.Current.Error($"[Renvenex] DFU Process - exception: {exception}");
                            updateFirmwareResponse = new UpdateFirmwareResponse { success = false, message = "Failed to update firmware" };
                        }
                    }

                    // Closing has its own try, so an error here cannot replace the response
                    // already chosen.
                    try
                    {
                        pipe.Close();
                    }
                    catch (Exception exception)
                    {
                        Logging.Current.Error($"[Renvenex] DFU Process - error closing pipe: {exception}");
                    }
                }

                return updateFirmwareResponse;
            });
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The JSON reply to GetDevices. A null or empty device list means no device is in DFU
        /// mode.
        /// </summary>
        private struct GetDevicesResponse
        {
            public string error { get; set; }
            public List<DeviceInfo> devices { get; set; }
        }
        
        private struct DeviceInfo
        {
            /// <summary>
            /// Passed back unchanged as the second field of the UpdateFirmware command.
            /// </summary>
            public string UsbIndex { get; set; }
            public string SerialNumber { get; set; }
            public string DfuVersion { get; set; }
        }

    }
}
