/*
 * Finds this vendor's HID wheels through HidSharp and keeps them in an observable list with one
 * active device. It keeps each wheel's config settings and button mappings in step with the
 * hardware through feature reports. UpdateDeviceInfo reads and parses the version, config and
 * button reports and records per-device snapshots of what is on the wheel. Edits on the active
 * device start a one-second debounce timer, which writes only the reports that differ from those
 * snapshots and then reads back to verify. A thread-static depth counter lets the change handler
 * ignore updates caused by reads. Start must be called once to load devices and watch for plugs
 * and unplugs.
 */
using HidSharp;
using SimHub.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace TalvaZo.Renvenex.Hid
{
    public class HidDeviceManager : IHidDeviceManager
    {
        /// <summary>
        /// Compared with each device's VendorID formatted as four uppercase hex digits. 0x35EE
        /// becomes "35EE", so a lowercase or 0x-prefixed string matches no device.
        /// </summary>
        private readonly string vendorId;
        private readonly DeviceList deviceList;
        /// <summary>
        /// Only the active device gets HidProperty_Changed attached, so only its edits are written
        /// back.
        /// </summary>
        private RenvenexHidDevice _activeDevice;
        private ObservableCollection<RenvenexHidDevice> _devices;
        private bool _initialized = false;
        private HidStream _stream;

        /// <summary>
        /// Nesting counter making ReadFromDevice/WriteToDevice echoes safe to ignore (see
        /// HidProperty_Changed). Per-thread so changes made on other threads are not ignored.
        /// </summary>
        [ThreadStatic]
        private static int _readFromDeviceDepth;

        /// <summary>
        /// Holds one pending write timer per device. An entry exists only until that device's timer
        /// has fired and written.
        /// </summary>
        private readonly Dictionary<RenvenexHidDevice, System.Timers.Timer> _debounceTimers = new Dictionary<RenvenexHidDevice, System.Timers.Timer>();

        public HidDeviceManager(string vendorId)
        {
            this.vendorId = vendorId;
            Devices = new ObservableCollection<RenvenexHidDevice>();
            deviceList = DeviceList.Local;
        }

        public ObservableCollection<RenvenexHidDevice> Devices
        {
            get => _devices;
            private set
            {
                _devices = value;
            }
        }

        public bool HasActiveDevice => ActiveDevice != null;

        public RenvenexHidDevice ActiveDevice
        {
            get => _activeDevice;
            private set
            {
                // Setting the same device again does nothing, so no duplicate handler is attached
                // and no notifications are raised.
                if (value == _activeDevice)
                {
                    return;
                }

                // The old device's handler is removed before switching, so its later edits are no
                // longer written.
                if (_activeDevice != null)
                {
                    _activeDevice.PropertyChanged -= HidProperty_Changed;
                }

                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }

                _activeDevice = value;

                if (_activeDevice != null)
                {
                    _activeDevice.PropertyChanged += HidProperty_Changed;
                }

                // Both are raised because HasActiveDevice is derived from ActiveDevice and has no
                // setter of its own.
                NotifyPropertyChanged(nameof(ActiveDevice));
                NotifyPropertyChanged(nameof(HasActiveDevice));
            }
        }

        /// <summary>
        /// Re-reads every report of the active device; with no active device it does nothing.
        /// </summary>
        public void RefreshDataForActiveDevice()
        {
            if (ActiveDevice == null)
            {
                return;
            }

            UpdateDeviceInfo(ActiveDevice);
        }

        public void Start()
        {
            // Later calls return at once, so the Changed handler is attached only once per
            // manager.
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            // Devices present now are loaded first; the watcher only reacts to later changes.
            LoadInitialDevices();
            WatchForDeviceChanges();
        }

        void LoadInitialDevices()
        {
            foreach (var hwDevice in deviceList.GetHidDevices().Where(d => d.VendorID.ToString("X4") == vendorId))
            {
                ProcessNewDevice(hwDevice);
            }

            // The first device found becomes active, or null when none matched.
            ActiveDevice = Devices.FirstOrDefault();

            Current.Info($"[Renvenex] There are {Devices.Count} devices");
        }

        void WatchForDeviceChanges()
        {
            // The filtered list is taken before switching to the dispatcher, so the UI thread only
            // compares and updates.
            deviceList.Changed += (sender, e) =>
            {
                var currentDevices = deviceList.GetHidDevices().Where(d => d.VendorID.ToString("X4") == vendorId).ToList();

                // Devices is an ObservableCollection that views bind to, so it is changed only
                // inside Dispatcher.Invoke. Invoke blocks until done, so the count logged below is
                // already updated.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (var device in currentDevices)
                    {
                        // Devices are matched by serial number, so a device already listed is not
                        // read or added again.
                        if (!Devices.Any(d => d.SerialNumber == device.GetSerialNumber()))
                        {
                            ProcessNewDevice(device);
                        }
                    }

                    // ToList copies the collection so devices can be removed while iterating.
                    foreach (var device in Devices.ToList())
                    {
                        if (!currentDevices.Any(d => d.GetSerialNumber() == device.SerialNumber))
                        {
                            device.ConfigSettings.PropertyChanged -= HidProperty_Changed;

                            Devices.Remove(device);
                            // The removed device's snapshots are dropped, so neither dictionary
                            // keeps it.
                            SetSnapshot(_configOnDevice, device, null);
                            SetSnapshot(_buttonsOnDevice, device, null);
                        }
                    }

                    // After every change the first listed device becomes active again. The setter
                    // returns early if it is the same one.
                    ActiveDevice = Devices.FirstOrDefault();
                });

                Current.Info($"[Renvenex] There are now {Devices.Count} devices");
            };
        }

        void ProcessNewDevice(HidDevice hwDevice)
        {
            try
            {
                // Reports are read before the device is added, so it appears in Devices already
                // filled in. If anything throws, the error is logged and the device is not added.
                var newDevice = new RenvenexHidDevice(
                    hwDevice.VendorID,
                    hwDevice.ProductID,
                    hwDevice.GetSerialNumber(),
                    hwDevice.GetFriendlyName());

                UpdateDeviceInfo(newDevice);

                Devices.Add(newDevice);
            }
            catch (Exception ex)
            {
                Current.Error("[Renvenex] Error processing new device " + ex.Message);
            }
        }

        /// <summary>
        /// Static, so reads from all manager instances and threads, including timer threads that
        /// verify writes, run one at a time.
        /// </summary>
        static readonly object ReadLock = new object();
        void UpdateDeviceInfo(RenvenexHidDevice device)
        {
            lock (ReadLock)
            {
                UpdateDeviceInfoCore(device);
            }
        }

        void UpdateDeviceInfoCore(RenvenexHidDevice device)
        {
            // While the depth is above zero on this thread, HidProperty_Changed ignores the
            // property changes caused by the assignments and migration below. The finally block
            // keeps the counter balanced on an early return or an exception.
            _readFromDeviceDepth++;
            try
            {
                // Three reads are made, and each result is dispatched on the feature id in byte 1
                // rather than on the loop index.
                for (var i = 1; i <= HidConstants.AmountReadFeatureIds; i++)
            {
                var info = ReadFromDevice(device);
                // A vanished device yields an empty array, which stops reading here and also skips
                // the migration below.
                if (info == null || info.Length < 2)
                {
                    return;
                }

                switch (info[HidConstants.FeatureIdByteArrayPosition])
                {
                    case HidConstants.VersionInfoReadFeatureId:
                        var versionInfo = ParseVersionInfo(info);
                        device.FirmwareVersion = versionInfo.firmware;
                        device.FirmwareVersionText = versionInfo.firmwareText;
                        device.HardwareVersion = versionInfo.hardware;
                        device.BootloaderVersion = versionInfo.boot;
                        break;
                    case HidConstants.ConfigSettingsReadFeatureId:
                        // The read id 2 is replaced by the write id 4 before storing, so the
                        // stored bytes and the snapshot can be sent back with SetFeature as they
                        // are.
                        info[HidConstants.FeatureIdByteArrayPosition] = HidConstants.ConfigSettingsWriteFeatureId;
                        // The comparison happens before the assignment, so the settings are logged
                        // only when they differ from what the device object already held.
                        var changed = !StructuralComparisons.StructuralEqualityComparer.Equals(device.ConfigSettings.Bytes, info);
                        device.ConfigSettings.Bytes = info;
                        // The snapshot records what is on the wheel; WriteToDevice compares
                        // against it to decide whether to send.
                        SetSnapshot(_configOnDevice, device, info);
                        if (changed)
                        {
                            Current.Info($"[Renvenex] Read config settings: {device.DescribeConfigSettingsText()}");
                        }
                        break;
                    case HidConstants.ButtonMappingsReadFeatureId:                        
                        device.ButtonMappings.Bytes = info;
                        SetSnapshot(_buttonsOnDevice, device, info);
                        break;
                    default:
                        Current.Error($"[Renvenex] UpdateDeviceInfo - unknown featureId {info[HidConstants.FeatureIdByteArrayPosition]} - {BitConverter.ToString(info)}");
                        break;
                }
            }

                // carry old button pairs into the custom mapping and push once, only if anything was migrated
                if (device.MigrateButtonPairsToCustom())
                {
                    // Migration edits happen while the depth is raised, so the change handler
                    // ignores them and they are pushed here directly rather than through the
                    // debounce timer.
                    WriteToDevice(device);
                }
            }
            finally
            {
                _readFromDeviceDepth--;
            }
        }

        void HidProperty_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (_readFromDeviceDepth > 0)
            {
                // change applied by UpdateDeviceInfo caused by ReadFromDevice, not the user
                return;
            }

            // Only ConfigSettings or ButtonMappings changes start a write; other property changes
            // are ignored.
            if (e.PropertyName == nameof(RenvenexHidDevice.ConfigSettings) || e.PropertyName == nameof(RenvenexHidDevice.ButtonMappings))
            {
                var hidDevice = (RenvenexHidDevice)sender;
                // Edits come from the UI thread and timers end on timer threads, so the
                // dictionary is only used under its own lock.
                lock (_debounceTimers)
                {
                    // A pending timer is stopped and replaced, so a burst of edits produces one
                    // write. For example, edits at 0, 300 and 600 ms are written at about 1600 ms.
                    if (_debounceTimers.TryGetValue(hidDevice, out var existingTimer))
                    {
                        existingTimer.Stop();
                        existingTimer.Dispose();
                    }

                    var timer = new System.Timers.Timer(ConfigVerifyDelayMs) { AutoReset = false };
                    timer.Elapsed += (s, args) =>
                    {
                        // Cloned before writing, so verification compares against the settings as
                        // they were when this write started.
                        var expected = (hidDevice.ConfigSettings.Bytes?.Clone() as byte[]);
                        var written = WriteToDevice(hidDevice);
                        timer.Dispose();
                        // Removed before verifying, so an entry seen by VerifyConfigSettings means a
                        // newer edit. A newer timer's entry stays.
                        lock (_debounceTimers)
                        {
                            if (_debounceTimers.TryGetValue(hidDevice, out var current) && current == timer)
                            {
                                _debounceTimers.Remove(hidDevice);
                            }
                        }
                        // Verification runs only when WriteToDevice returned true, which includes
                        // the case where nothing differed and nothing was sent.
                        if (written)
                        {
                            VerifyConfigSettings(hidDevice, expected);
                        }
                    };

                    _debounceTimers[hidDevice] = timer;
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Used both as the debounce delay and as the pause before reading back in
        /// VerifyConfigSettings.
        /// </summary>
        const int ConfigVerifyDelayMs = 1000;
        public bool RequestCustomBootloaderJump()
        {
            var hwDevice = GetDevice(ActiveDevice);
            if (hwDevice == null)
            {
                Current.Error("[Renvenex] RequestCustomBootloaderJump - could not find device");
                return false;
            }

            try
            {
                // feature report 5, command 2: jump to the custom bootloader
                var command = new byte[hwDevice.GetMaxFeatureReportLength()];
                // Byte 0 is HID report id 0. The bytes after index 2 stay zero, padding the
                // command to the device's maximum feature report length.
                command[0] = 0x00;
                command[1] = 0x05;
                command[2] = 0x02;

                var stream = OpenWithRetry(hwDevice);
                try
                {
                    stream.SetFeature(command);
                    Current.Info("[Renvenex] RequestCustomBootloaderJump - sent custom bootloader jump command");
                }
                finally
                {
                    // the command resets the device; the handle disappearing is expected
                    try { stream.Dispose(); }
                    catch (Exception disposeEx) { Current.Warn($"[Renvenex] RequestCustomBootloaderJump - error closing handle after reset (expected): {disposeEx.Message}"); }
                }

                // Returns true once SetFeature has returned, even if closing the handle failed
                // afterwards.
                return true;
            }
            catch (Exception ex)
            {
                // Failures from Open or SetFeature end here and give false.
                Current.Error("[Renvenex] RequestCustomBootloaderJump - could not send command", ex);
                return false;
            }
        }

        static HidStream OpenWithRetry(HidDevice hwDevice)
        {
            // retry once after a short delay instead of failing on the first attempt
            const int attempts = 2;
            const int retryDelayMs = 50;

            // Traced: attempt 1 fails, the filter holds (1 < 2), and the loop waits 50 ms. Attempt
            // 2 fails, the filter is false, and the exception goes to the caller. The loop ends
            // only by a return or a throw.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return hwDevice.Open();
                }
                catch (Exception ex) when (attempt < attempts)
                {
                    Current.Warn($"[Renvenex] Could not open device (attempt {attempt}/{attempts}), retrying: {ex.Message}");
                    System.Threading.Thread.Sleep(retryDelayMs);
                }
            }
        }
        byte[] ReadFromDevice(RenvenexHidDevice device)
        {
            // The device is looked up afresh by vendor, product and serial. If it is gone, an
            // empty array is returned, which UpdateDeviceInfoCore treats as nothing read.
            var hwDevice = GetDevice(device);
            if (hwDevice == null)
            {
                return new byte[0];
            }

            var buff = new byte[hwDevice.GetMaxFeatureReportLength()];

            try
            {
                // A new stream is opened and disposed for each read. Byte 0 of the buffer stays
                // zero as the requested report id.
                using (var stream = OpenWithRetry(hwDevice))
                {
                    stream.GetFeature(buff);
                }

                return buff;
            }
            catch (Exception ex)
            {
                Current.Error("[Renvenex] Could not read from device", ex);
            }

            return buff;
        }

        (Version firmware, string hardware, Version boot, string firmwareText) ParseVersionInfo(byte[] versionInfo)
        {
            const string firmwareExpression = @"(?<=FW:\sV)([0-9]*\.[0-9]+)";
            const string hardwareExpression = @"(?<=HW:\s)([A-Za-z0-9]+)";
            const string bootloaderExpression = @"(?<=BL:\sV)([0-9]*\.[0-9]+)";
            // With fewer than two bytes there is no text. Every fallback path returns 0.0 versions
            // and a null firmware text.
            if (versionInfo.Length < 2)
            {
                return (new Version("0.0"), "0.0", new Version("0.0"), null);
            }

            var sb = new StringBuilder();
            // The text starts after the report id and feature id in bytes 0 and 1. Zero bytes are
            // skipped rather than ending the text.
            for (int x = 2; x < versionInfo.Length; x++)
            {
                if (versionInfo[x] != 0)
                {
                    char toAppend = Convert.ToChar(versionInfo[x]);
                    // ASCII and the C1 control characters (128 to 159, per char.IsControl) are
                    // kept. The first byte of 160 or above ends the text.
                    if (toAppend < 128 || char.IsControl(toAppend))
                    {
                        sb.Append(toAppend);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            string versionText = sb.ToString();

            var firmwareRegex = new Regex(firmwareExpression);
            var hardwareRegex = new Regex(hardwareExpression);
            var bootRegex = new Regex(bootloaderExpression);
            // For example, the text "FW: V2.1 HW: A1 BL: V1.3" gives firmware 2.1, hardware A1 and
            // bootloader 1.3; the lookbehinds keep the labels out of the matches.
            var firmwareText = firmwareRegex.Match(versionText).ToString();

            // A match such as ".5" has no major part and fails Version.TryParse, so every field
            // falls back to its default.
            if (!Version.TryParse(firmwareText, out var firmware))
            {
                Current.Warn($"[Renvenex] ParseVersionInfo - couldn't parse firmware from {versionText}");
                return (new Version("0.0"), "0.0", new Version("0.0"), null);
            }

            var hardware = hardwareRegex.Match(versionText).ToString();
            // A missing or unparsable bootloader keeps the parsed firmware; only boot falls back
            // to 0.0.
            Version.TryParse(bootRegex.Match(versionText).ToString(), out var boot);
            return (firmware, hardware, boot ?? new Version("0.0"), firmwareText);

        }

        bool WriteToDevice(RenvenexHidDevice device)
        {
            var hwDevice = GetDevice(device);
            if (hwDevice == null)
            {
                Current.Error("[Renvenex] Could not find device to write to");
                return false;
            }

            try
            {
                // The clones fix the bytes to send, so a concurrent edit cannot change them
                // between the compare, the write and the snapshot.
                var configToWrite = device.ConfigSettings.Bytes?.Clone() as byte[];
                var buttonsToWrite = device.ButtonMappings.Bytes?.Clone() as byte[];

                // compare against the last known on-device state; only changed reports are sent
                var configOnDevice = GetSnapshot(_configOnDevice, device);
                var buttonsOnDevice = GetSnapshot(_buttonsOnDevice, device);
                // With no snapshot the report is always sent. Null or empty bytes are never sent.
                var writeConfig = configToWrite?.Length > 0 && !SameReport(configOnDevice, configToWrite);
                var writeButtons = buttonsToWrite?.Length > 0 && !SameReport(buttonsOnDevice, buttonsToWrite);

                // Config is sent before buttons. If the config write throws, the buttons are not
                // sent and false is returned.
                if (writeConfig)
                {
                    using (var stream = OpenWithRetry(hwDevice))
                    {
                        stream.SetFeature(configToWrite);
                    }
                    // The snapshot changes only after SetFeature has returned. A failed write
                    // leaves the old snapshot, so the next write sends the same change again.
                    SetSnapshot(_configOnDevice, device, configToWrite);
                    Current.Info($"[Renvenex] Wrote config settings, changed values:{DescribeConfigChanges(device, configOnDevice, configToWrite)}");
                }

                if (writeButtons)
                {
                    using (var stream = OpenWithRetry(hwDevice))
                    {
                        stream.SetFeature(buttonsToWrite);
                    }
                    SetSnapshot(_buttonsOnDevice, device, buttonsToWrite);
                    Current.Info($"[Renvenex] Wrote button mappings, changed buttons:{DescribeButtonChanges(device, buttonsOnDevice, buttonsToWrite)}");
                }

                // Also true when neither report differed and nothing was sent.
                return true;
            }
            catch (Exception ex)
            {
                Current.Error("[Renvenex] Could not write to device", ex);
                return false;
            }
        }

        static bool SameReport(byte[] a, byte[] b)
        {
            // Null arrays or different lengths count as different, so the report is written.
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }

            // index 1 is the feature report id, 0 is the HID report id
            for (var i = 2; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        readonly Dictionary<RenvenexHidDevice, byte[]> _configOnDevice = new Dictionary<RenvenexHidDevice, byte[]>();
        readonly Dictionary<RenvenexHidDevice, byte[]> _buttonsOnDevice = new Dictionary<RenvenexHidDevice, byte[]>();
        readonly object _snapshotLock = new object();

        byte[] GetSnapshot(Dictionary<RenvenexHidDevice, byte[]> snapshots, RenvenexHidDevice device)
        {
            lock (_snapshotLock)
            {
                // Returns the stored array, or null when the device has no snapshot.
                return snapshots.TryGetValue(device, out var bytes) ? bytes : null;
            }
        }

        void SetSnapshot(Dictionary<RenvenexHidDevice, byte[]> snapshots, RenvenexHidDevice device, byte[] bytes)
        {
            lock (_snapshotLock)
            {
                if (bytes == null)
                {
                    snapshots.Remove(device);
                }
                else
                {
                    // A clone is stored, so later changes to the caller's array cannot alter the
                    // record of what is on the wheel.
                    snapshots[device] = (byte[])bytes.Clone();
                }
            }
        }

        /// <summary>
        /// Reads back what was just written and compares it to the written bytes. Skipped when another
        /// write is pending (debounce) or has happened since; the outcome is only logged.
        /// </summary>
        void VerifyConfigSettings(RenvenexHidDevice device, byte[] expected)
        {
            // Two bytes or fewer hold only the report ids, so there is nothing to compare.
            if (expected == null || expected.Length <= 2)
            {
                return;
            }

            try
            {
                // give the device a moment before reading back
                System.Threading.Thread.Sleep(ConfigVerifyDelayMs);
                lock (_debounceTimers)
                {
                    // Checked under the timer lock. A pending timer, or settings that changed
                    // since the write, mean a newer edit, and this check is dropped.
                    if (_debounceTimers.ContainsKey(device) || !StructuralComparisons.StructuralEqualityComparer.Equals(device.ConfigSettings.Bytes, expected))
                    {
                        return;
                    }
                }

                // Re-reads every report under ReadLock; the depth raised there keeps this read
                // from starting another write.
                UpdateDeviceInfo(device);
                var actual = device.ConfigSettings.Bytes;
                var different = actual == null || actual.Length < expected.Length;
                // Report id bytes 0 and 1 are skipped, as in SameReport, and a shorter read counts
                // as different.
                for (var i = 2; !different && i < expected.Length; i++)
                {
                    different = actual[i] != expected[i];
                }

                if (!different)
                {
                    Current.Info("[Renvenex] Verify config settings: OK");
                    return;
                }

                var expectedValues = device.DescribeConfigSettings(expected);
                // Differences are listed per setting name. If no named setting differs, the list
                // is empty and the generic line is logged.
                var onWheel = device.DescribeConfigSettings(actual).ToDictionary(s => s.name, s => s.value);
                var differences = expectedValues
                    .Where(s => !onWheel.TryGetValue(s.name, out var wheelValue) || wheelValue != s.value)
                    .Select(s => (s.name, $"written {s.value}, wheel {(onWheel.TryGetValue(s.name, out var wheelValue) ? wheelValue : "-")}"))
                    .ToList();
                Current.Warn($"[Renvenex] Verify config settings: MISMATCH{(differences.Count > 0 ? RenvenexHidDevice.FormatLogLines(differences) : Environment.NewLine + "    values not shown in the log differ")}");
            }
            catch (Exception ex)
            {
                Current.Error($"[Renvenex] Verify config settings failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the log text for a config write. When the previous bytes are unknown it lists
        /// every setting. Otherwise it lists only the settings whose described value changed, each
        /// with its old value, or "-" when the name was absent before.
        /// </summary>
        static string DescribeConfigChanges(RenvenexHidDevice device, byte[] before, byte[] after)
        {
            // diff by setting name
            var afterValues = device.DescribeConfigSettings(after);
            if (before == null)
            {
                // nothing known on the device, so no previous values to show
                return RenvenexHidDevice.FormatLogLines(afterValues);
            }

            var oldValues = device.DescribeConfigSettings(before).ToDictionary(s => s.name, s => s.value);
            var changes = afterValues
                .Where(s => !oldValues.TryGetValue(s.name, out var oldValue) || oldValue != s.value)
                .Select(s => (s.name, $"{s.value} (before {(oldValues.TryGetValue(s.name, out var oldValue) ? oldValue : "-")})"))
                .ToList();

            return changes.Count > 0 ? RenvenexHidDevice.FormatLogLines(changes) : Environment.NewLine + "    values not shown in the log";
        }

        /// <summary>
        /// Lists the buttons whose byte changed. An unknown or differently sized previous mapping
        /// logs the whole current mapping instead.
        /// </summary>
        static string DescribeButtonChanges(RenvenexHidDevice device, byte[] before, byte[] after)
        {
            if (before == null || before.Length != after.Length)
            {
                return Environment.NewLine + "    previous mapping unknown, now: " + device.DescribeButtonMappings();
            }

            var changes = new List<(string name, string value)>();
            for (var i = 2; i < after.Length; i++)
            {
                if (after[i] != before[i])
                {
                    // Byte i holds the mapping of input i - 1, so byte 2 is named by
                    // GetInputName(1). Its new and old byte values are named through GetInputName
                    // as well.
                    var name = device.GetInputName(i - 1);
                    changes.Add((name, $"sends {device.GetInputName(after[i])} (before {device.GetInputName(before[i])})"));
                }
            }

            return RenvenexHidDevice.FormatLogLines(changes);
        }

        /// <summary>
        /// Looked up on every call, so an unplugged device gives null rather than an old handle.
        /// </summary>
        HidDevice GetDevice(RenvenexHidDevice device) =>
            deviceList.GetHidDeviceOrNull(device.VendorId, device.ProductId, serialNumber: device.SerialNumber);

        /// <summary>
        /// The HidSharp device behind the active device, for reading its input reports; null when
        /// there is none.
        /// </summary>
        public HidDevice GetActiveHidDevice() => ActiveDevice == null ? null : GetDevice(ActiveDevice);

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The setters pass property names explicitly; CallerMemberName fills the name only
            // when it is called from a property without one.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
