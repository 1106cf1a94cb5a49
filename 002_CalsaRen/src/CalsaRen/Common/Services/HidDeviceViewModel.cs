using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Views;
using CalsaRen.Renvenex.Hid;
using GameReaderCommon;
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using SimHub.Logging;
using SimHub.Plugins;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Common.Services
{
    /// <summary>
    /// The wheel connection shared by every page and property service: the active device, which
    /// pages it has, modifier changes, its live inputs and the firmware update flow.
    /// </summary>
    public class HidDeviceViewModel : ViewModelBase
    {
        public delegate void ButtonListener(int outputId, bool pressed, double durationMs);

        /// <summary>HID usage page of buttons; button usage n is output id n.</summary>
        private const uint ButtonUsagePage = 0x09;

        /// <summary>How often, one second apart, the wheel is looked for in DFU mode after the jump.</summary>
        private const int DfuWaitAttempts = 10;

        private readonly IHidDeviceManager _manager;
        private readonly List<ButtonListener> _buttonListeners = new List<ButtonListener>();

        /// <summary>
        /// Input stream of the device in _inputDevice, opened and closed by DataUpdate only. Dispose
        /// takes the lock too.
        /// </summary>
        private readonly object _inputLock = new object();
        private RenvenexHidDevice _inputDevice;
        private HidStream _inputStream;
        private HidDeviceInputReceiver _inputReceiver;
        private ReportDescriptor _inputDescriptor;
        private byte[] _inputBuffer;

        /// <summary>Parsers of the descriptor last decoded, and when each held output was pressed.</summary>
        private ReportDescriptor _parsersDescriptor;
        private List<DeviceItemInputParser> _parsers = new List<DeviceItemInputParser>();
        private readonly Dictionary<int, double> _pressedAtMs = new Dictionary<int, double>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>1 while a firmware update flow runs, so a second one is not started.</summary>
        private int _firmwareFlowRunning;

        public HidDeviceViewModel(IModifySimHub plugin)
            : this(plugin, new HidDeviceManager(HidConstants.VendorId.ToString("X4")))
        {
        }

        public HidDeviceViewModel(IModifySimHub plugin, IHidDeviceManager manager) : base("HID Devices", plugin, null)
        {
            _manager = manager;
            _manager.PropertyChanged += Manager_PropertyChanged;
            _manager.Start();
        }

        private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        public RenvenexHidDevice ActiveDevice => _manager.ActiveDevice;

        public bool HasActiveDevice => _manager.HasActiveDevice;

        public bool ShouldShowPaddlesView() => HasActiveDevice;

        /// <summary>Only wheels whose profile has the rotary switch positions have dials to set up.</summary>
        public bool ShouldShowDialsView() =>
            HasActiveDevice && ActiveDevice.Profile.HasInput(RenvenexModifierInputs.FirstRotaryPositionInputId);

        public bool ShouldShowButtonMappingView() => HasActiveDevice;

        public bool ShouldShowLedsView() => HasActiveDevice && ActiveDevice.Profile.ButtonLedsPerSide > 0;

        public void SetFixedModifier(bool isLeft, RenvenexRotarySwitchModifierMode mode)
        {
            if (!HasActiveDevice)
            {
                return;
            }

            Current.Info($"[Renvenex] Set {(isLeft ? "left" : "right")} modifier to {mode}");
            if (isLeft)
            {
                ActiveDevice.ConfigSettings.RotarySwitchLeftModifier = mode;
            }
            else
            {
                ActiveDevice.ConfigSettings.RotarySwitchRightModifier = mode;
            }
        }

        public void SetCustomModifier(bool isLeft, int decreaseInputId, int increaseInputId)
        {
            if (!HasActiveDevice)
            {
                return;
            }

            Current.Info($"[Renvenex] Set {(isLeft ? "left" : "right")} modifier to Custom ({decreaseInputId}/{increaseInputId})");
            ActiveDevice.ConfigSettings.SetCustomModifier(isLeft, decreaseInputId, increaseInputId);
        }

        /// <summary>
        /// Listeners are called on the thread of DataUpdate and marshal to the UI thread themselves.
        /// </summary>
        public void AddButtonListener(ButtonListener listener)
        {
            lock (_buttonListeners)
            {
                _buttonListeners.Add(listener);
            }
        }

        public void RemoveButtonListener(ButtonListener listener)
        {
            lock (_buttonListeners)
            {
                _buttonListeners.Remove(listener);
            }
        }

        /// <summary>
        /// Decodes the input reports the active wheel sent since the last call. The input stream is
        /// opened on the first call for a device; only the HID-backed manager provides one.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            var device = ActiveDevice;
            var reports = new List<byte[]>();
            ReportDescriptor descriptor;
            lock (_inputLock)
            {
                if (device != _inputDevice)
                {
                    CloseInput();
                    _inputDevice = device;
                    OpenInput();
                }

                if (_inputReceiver == null)
                {
                    return;
                }

                while (_inputReceiver.TryRead(_inputBuffer, 0, out _))
                {
                    reports.Add((byte[])_inputBuffer.Clone());
                }

                descriptor = _inputDescriptor;
                // A stopped receiver (wheel unplugged or read error) stays closed until the active
                // device changes.
                if (!_inputReceiver.IsRunning)
                {
                    Current.Info("[Renvenex] Input reports stopped");
                    CloseInput();
                }
            }

            ProcessInputReports(device, descriptor, reports);
        }

        /// <summary>
        /// Called with the lock held. A device that can't be opened is logged and left without input.
        /// </summary>
        private void OpenInput()
        {
            var hwDevice = (_manager as HidDeviceManager)?.GetActiveHidDevice();
            if (_inputDevice == null || hwDevice == null)
            {
                return;
            }

            try
            {
                _inputDescriptor = hwDevice.GetReportDescriptor();
                _inputBuffer = new byte[hwDevice.GetMaxInputReportLength()];
                _inputStream = hwDevice.Open();
                _inputStream.ReadTimeout = Timeout.Infinite;
                _inputReceiver = _inputDescriptor.CreateHidDeviceInputReceiver();
                _inputReceiver.Start(_inputStream);
                Current.Info($"[Renvenex] Reading input reports of {_inputDevice.ProductName}");
            }
            catch (Exception ex)
            {
                Current.Error("[Renvenex] Could not open device for input reports", ex);
                CloseInput();
            }
        }

        private void CloseInput()
        {
            _inputStream?.Close();
            _inputStream = null;
            _inputReceiver = null;
        }

        /// <summary>
        /// Decodes input reports (byte 0 the report id) by the device's report descriptor: buttons
        /// call the listeners and set dial positions, the first two axes set the live analog values.
        /// </summary>
        internal void ProcessInputReports(RenvenexHidDevice device, ReportDescriptor descriptor, IEnumerable<byte[]> reports)
        {
            if (device == null || descriptor == null)
            {
                return;
            }

            if (descriptor != _parsersDescriptor)
            {
                _parsersDescriptor = descriptor;
                _parsers = descriptor.DeviceItems.Select(item => item.CreateDeviceItemInputParser()).ToList();
                _pressedAtMs.Clear();
            }

            foreach (var bytes in reports)
            {
                var reportId = descriptor.ReportsUseID ? bytes[0] : (byte)0;
                if (!descriptor.TryGetReport(ReportType.Input, reportId, out var report))
                {
                    continue;
                }

                foreach (var parser in _parsers)
                {
                    if (!parser.TryParseReport(bytes, 0, report) || !parser.HasChanged)
                    {
                        continue;
                    }

                    int index;
                    while ((index = parser.GetNextChangedIndex()) >= 0)
                    {
                        var value = parser.GetValue(index);
                        var usage = value.Usages.FirstOrDefault();
                        if (usage >> 16 == ButtonUsagePage)
                        {
                            OnButtonChanged(device, (int)(usage & 0xFFFF), value.GetLogicalValue() != 0);
                        }
                    }

                    UpdateAxes(device, parser);
                }
            }
        }

        /// <summary>
        /// A press of an output already held, or a release of one never seen pressed, is not passed on.
        /// </summary>
        private void OnButtonChanged(RenvenexHidDevice device, int outputId, bool pressed)
        {
            var nowMs = _clock.Elapsed.TotalMilliseconds;
            double durationMs = 0;
            if (pressed)
            {
                if (_pressedAtMs.ContainsKey(outputId))
                {
                    return;
                }
                _pressedAtMs[outputId] = nowMs;
                UpdateDialPosition(device, outputId);
            }
            else
            {
                if (!_pressedAtMs.TryGetValue(outputId, out var pressedAtMs))
                {
                    return;
                }
                _pressedAtMs.Remove(outputId);
                durationMs = nowMs - pressedAtMs;
            }

            ButtonListener[] listeners;
            lock (_buttonListeners)
            {
                listeners = _buttonListeners.ToArray();
            }
            foreach (var listener in listeners)
            {
                listener(outputId, pressed, durationMs);
            }
        }

        /// <summary>
        /// An output sent by a rotary position input (through the button map) sets that dial's
        /// position, 1 to 12.
        /// </summary>
        private static void UpdateDialPosition(RenvenexHidDevice device, int outputId)
        {
            foreach (var inputId in device.FindInputsForOutputId(outputId))
            {
                if (RenvenexModifierInputs.IsOwnRotaryPosition(inputId, isLeft: true))
                {
                    device.LeftDialPosition = inputId - RenvenexModifierInputs.FirstRotaryPositionInputId + 1;
                }
                else if (RenvenexModifierInputs.IsOwnRotaryPosition(inputId, isLeft: false))
                {
                    device.RightDialPosition = inputId - RenvenexModifierInputs.LastLeftRotaryPositionInputId;
                }
            }
        }

        /// <summary>The first two non-button values of the report, scaled to 0..1.</summary>
        private static void UpdateAxes(RenvenexHidDevice device, DeviceItemInputParser parser)
        {
            var axis = 0;
            for (var i = 0; i < parser.ValueCount && axis < 2; i++)
            {
                var value = parser.GetValue(i);
                if (value.Usages.FirstOrDefault() >> 16 == ButtonUsagePage)
                {
                    continue;
                }

                var scaled = value.GetScaledValue(0, 1);
                if (axis++ == 0)
                {
                    device.LiveAnalogAxisValue = scaled;
                }
                else
                {
                    device.LiveAnalogAxisAlternativeValue = scaled;
                }
            }
        }

        /// <summary>
        /// Runs in the background; a call while a flow runs does nothing. Without an active device
        /// or a firmware file for it nothing else happens.
        /// </summary>
        public void StartFirmwareUpdateFlow()
        {
            var device = ActiveDevice;
            if (device == null)
            {
                return;
            }

            if (Interlocked.CompareExchange(ref _firmwareFlowRunning, 1, 0) != 0)
            {
                Current.Info("[Renvenex] Firmware update - already running");
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    await RunFirmwareUpdateFlowAsync(device);
                }
                catch (Exception ex)
                {
                    Current.Error("[Renvenex] Firmware update - failed", ex);
                }
                finally
                {
                    Interlocked.Exchange(ref _firmwareFlowRunning, 0);
                }
            });
        }

        private async Task RunFirmwareUpdateFlowAsync(RenvenexHidDevice device)
        {
            var wheelName = device.GetWheelModelName();
            var dfuDeviceManager = new DfuDeviceManager();
            if (!dfuDeviceManager.ShouldUpdateFirmware(wheelName))
            {
                Current.Info($"[Renvenex] Firmware update - no firmware file for {wheelName}");
                return;
            }

            Current.Info($"[Renvenex] Firmware update - firmware file found for {wheelName}, requesting bootloader jump");
            if (!_manager.RequestCustomBootloaderJump())
            {
                Current.Info("[Renvenex] Firmware update - bootloader jump request failed");
                return;
            }

            var inDfuMode = false;
            for (var attempt = 1; attempt <= DfuWaitAttempts && !inDfuMode; attempt++)
            {
                await Task.Delay(1000);
                inDfuMode = await dfuDeviceManager.DFUDeviceIsConnectedAsync();
                Current.Info($"[Renvenex] Firmware update - waiting for DFU mode ({attempt}/{DfuWaitAttempts}): {inDfuMode}");
            }

            if (!inDfuMode)
            {
                Current.Info("[Renvenex] Firmware update - wheel did not appear in DFU mode");
                return;
            }

            var window = await ShowFirmwareUpdateWindow(dfuDeviceManager);
            Current.Info("[Renvenex] Firmware update - flashing");
            var result = await dfuDeviceManager.PerformFirmwareUpdateAsync(wheelName);
            Current.Info($"[Renvenex] Firmware update - finished, success {result.success}: {result.message}");
            window.OnUpdateComplete(result.success);
            if (result.success)
            {
                dfuDeviceManager.DeleteFirmwareFile(wheelName);
            }
        }

        /// <summary>The window is created and shown on the UI thread.</summary>
        private static async Task<FirmwareUpdateWindow> ShowFirmwareUpdateWindow(DfuDeviceManager dfuDeviceManager)
        {
            FirmwareUpdateWindow window = null;
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                window = new FirmwareUpdateWindow();
                window.Subscribe(dfuDeviceManager);
                window.Show();
            });
            return window;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _manager.PropertyChanged -= Manager_PropertyChanged;
                lock (_buttonListeners)
                {
                    _buttonListeners.Clear();
                }
                lock (_inputLock)
                {
                    CloseInput();
                }
            }
            base.Dispose(disposing);
        }
    }
}
