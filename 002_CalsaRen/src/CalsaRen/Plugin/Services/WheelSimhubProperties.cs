/*
 * Publishes wheel settings, live dial positions, dial mapping labels and LED customization values
 * as named SimHub properties by handing getter lambdas to IModifySimHub.AttachDelegate. Each
 * lambda reads its source (wheel.ActiveDevice, dialsVM or ledsVM) only when called, so the values
 * follow the current state. With no active device, most getters return null and two formatters
 * return "[Null]". The constructor attaches all groups once and then subscribes to the wheel view
 * model, so the device group is attached again whenever ActiveDevice changes. The formatter
 * methods turn raw config bytes and enum values into percentages, names and descriptions, and
 * Dispose removes the subscription.
 */
using CalsaRen.Common.ViewModels;

namespace CalsaRen.Plugin.Services
{
    /// <summary>
    /// Overrides ViewModelBase's Dispose(bool) so that disposing the instance detaches it from the
    /// wheel's PropertyChanged event. Until it is disposed, the wheel view model keeps a reference
    /// to it through that handler.
    /// </summary>
    internal class WheelSimhubProperties : ViewModelBase
    {
        /// <summary>
        /// _plugin and _wheel are stored only so Wheel_PropertyChanged can re-run
        /// AddDelegatesToWheel and Dispose can unsubscribe. dialsVM and ledsVM are not stored;
        /// their lambdas capture them.
        /// </summary>
        private Interfaces.IModifySimHub _plugin;
        private Common.Services.HidDeviceViewModel _wheel;

        public WheelSimhubProperties(Interfaces.IModifySimHub plugin, Common.Services.HidDeviceViewModel wheel, ViewModels.DialsViewModel dialsVM, ViewModels.LedsViewModel ledsVM)
        {
            _plugin = plugin;
            _wheel = wheel;

            // The order of the three groups does not affect the values, because every lambda reads
            // its state lazily; only the device group is attached again later.
            AddDelegatesToWheel(_plugin, _wheel);
            AddDelegatesToDialsLabels(_plugin, dialsVM);
            AddDelegatesToLedCustomization(_plugin, ledsVM);

            // "Is Wheel Connected" flag in property browser
            plugin.AttachDelegate("Status.WheelIsConnected", () => wheel.ActiveDevice != null);

            // Listen for wheel selection changes so that we can add delegates when the user changes active wheel.
            wheel.PropertyChanged += Wheel_PropertyChanged;
        }

        /// <summary>
        /// Unsubscribes only on the disposing path. Without this, the wheel view model would keep
        /// invoking Wheel_PropertyChanged and re-attaching delegates on an object that has been
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_wheel != null)
                {
                    _wheel.PropertyChanged -= Wheel_PropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        private void Wheel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to ActiveDevice triggers re-attachment. Any other property name is
            // ignored, including a null or empty PropertyName, which by INotifyPropertyChanged
            // convention means that all properties changed.
            if (e.PropertyName == nameof(Common.Services.HidDeviceViewModel.ActiveDevice))
            {
                AddDelegatesToWheel(_plugin, _wheel);
            }
        }

        private void AddDelegatesToWheel(Interfaces.IModifySimHub plugin, Common.Services.HidDeviceViewModel wheel)
        {
            // Every getter uses null-conditional access, so with no active device or no
            // ConfigSettings it yields null rather than throwing, and value-typed settings come
            // out as nullable.
            plugin.AttachDelegate("Settings.RotarySwitchLeft.Mode", () => wheel.ActiveDevice?.ConfigSettings?.RotarySwitchLeftMode);
            plugin.AttachDelegate("Settings.RotarySwitchRight.Mode", () => wheel.ActiveDevice?.ConfigSettings?.RotarySwitchRightMode);

            plugin.AttachDelegate("Settings.RotarySwitchLeft.Trigger", () => wheel.ActiveDevice?.ConfigSettings?.RotarySwitchLeftTrigger);
            plugin.AttachDelegate("Settings.RotarySwitchRight.Trigger", () => wheel.ActiveDevice?.ConfigSettings?.RotarySwitchRightTrigger);

            // Runtime position values from the device

            plugin.AttachDelegate("Status.RotarySwitchLeft.Position", () => wheel.ActiveDevice?.LeftDialPosition);
            plugin.AttachDelegate("Status.RotarySwitchRight.Position", () => wheel.ActiveDevice?.RightDialPosition);

            // Resolved modifier mode labels and custom input names — drive the property browser
            // so the user can see what each dial is doing without opening the app.

            plugin.AttachDelegate("Settings.RotarySwitchLeft.ModifierMode", () => GetModifierModeLabel(wheel.ActiveDevice, isLeft: true));
            plugin.AttachDelegate("Settings.RotarySwitchRight.ModifierMode", () => GetModifierModeLabel(wheel.ActiveDevice, isLeft: false));

            plugin.AttachDelegate("Settings.RotarySwitchLeft.CustomDecrease", () => GetCustomInputName(wheel.ActiveDevice, isLeft: true, decrease: true));
            plugin.AttachDelegate("Settings.RotarySwitchLeft.CustomIncrease", () => GetCustomInputName(wheel.ActiveDevice, isLeft: true, decrease: false));
            plugin.AttachDelegate("Settings.RotarySwitchRight.CustomDecrease", () => GetCustomInputName(wheel.ActiveDevice, isLeft: false, decrease: true));
            plugin.AttachDelegate("Settings.RotarySwitchRight.CustomIncrease", () => GetCustomInputName(wheel.ActiveDevice, isLeft: false, decrease: false));

            // Clutch calibration min/max

            plugin.AttachDelegate("Settings.ClutchLeft.CalibrationMin", () => wheel.ActiveDevice?.ConfigSettings?.ClutchLeftCalibrationMin);
            plugin.AttachDelegate("Settings.ClutchLeft.CalibrationMax", () => wheel.ActiveDevice?.ConfigSettings?.ClutchLeftCalibrationMax);
            plugin.AttachDelegate("Settings.ClutchRight.CalibrationMin", () => wheel.ActiveDevice?.ConfigSettings?.ClutchRightCalibrationMin);
            plugin.AttachDelegate("Settings.ClutchRight.CalibrationMax", () => wheel.ActiveDevice?.ConfigSettings?.ClutchRightCalibrationMax);

            // Dual clutch bite point

            plugin.AttachDelegate("Settings.DualClutch.BitePoint", () => wheel.ActiveDevice?.ConfigSettings?.DualClutchBitePoint);

            // Encoder pulse width

            plugin.AttachDelegate("Settings.EncoderPulseWidth", () => wheel.ActiveDevice?.ConfigSettings?.EncoderPulseWidth);

            // Built-in LED controller settings.
            // Brightness values are scaled 0..100 (%) in the property browser; null when not supported.

            plugin.AttachDelegate("Settings.Leds.ButtonBrightness", () => GetLedPercent(wheel.ActiveDevice, c => c.ButtonLedBrightness));
            plugin.AttachDelegate("Settings.Leds.ButtonStartupBrightness", () => GetLedPercent(wheel.ActiveDevice, c => c.ButtonLedStartupBrightness));
            // This getter adds a profile check, so a wheel without telemetry LEDs reports null
            // even when its config holds a byte. ActiveDevice is read twice here, and
            // GetLedPercent returns null if the second read finds no device.
            plugin.AttachDelegate("Settings.Leds.TelemetryBrightness", () =>
                (wheel.ActiveDevice?.Profile.HasTelemetryLeds ?? false)
                    ? GetLedPercent(wheel.ActiveDevice, c => c.TelemetryLedBrightness)
                    : null);
            plugin.AttachDelegate("Settings.Leds.StartupTheme", () => GetStartupThemeName(wheel.ActiveDevice));

            // Extra clutch calibration: deadzones and linearity.

            plugin.AttachDelegate("Settings.ClutchLeft.DeadzoneHigh", () => wheel.ActiveDevice?.ConfigSettings?.ClutchLeftDeadzoneHigh);
            plugin.AttachDelegate("Settings.ClutchLeft.DeadzoneLow", () => wheel.ActiveDevice?.ConfigSettings?.ClutchLeftDeadzoneLow);
            plugin.AttachDelegate("Settings.ClutchLeft.Linearity", () => wheel.ActiveDevice?.ConfigSettings?.ClutchLeftLinearitySetting);
            plugin.AttachDelegate("Settings.ClutchRight.DeadzoneHigh", () => wheel.ActiveDevice?.ConfigSettings?.ClutchRightDeadzoneHigh);
            plugin.AttachDelegate("Settings.ClutchRight.DeadzoneLow", () => wheel.ActiveDevice?.ConfigSettings?.ClutchRightDeadzoneLow);
            plugin.AttachDelegate("Settings.ClutchRight.Linearity", () => wheel.ActiveDevice?.ConfigSettings?.ClutchRightLinearitySetting);

            // Read-only device facts

            plugin.AttachDelegate("Wheel.FirmwareVersion", () => wheel.ActiveDevice?.FirmwareVersion);
            plugin.AttachDelegate("Wheel.HardwareVersion", () => wheel.ActiveDevice?.HardwareVersion);
            plugin.AttachDelegate("Wheel.BootloaderVersion", () => wheel.ActiveDevice?.BootloaderVersion);
            plugin.AttachDelegate("Wheel.SerialNumber", () => wheel.ActiveDevice?.SerialNumber);

            // Magic button state (Normal / bite point / calibration / analog axis / paddle mode)
            plugin.AttachDelegate("Wheel.MagicMode", () => GetEnumDescription(wheel.ActiveDevice?.MagicMode));
        }

        /// <summary>
        /// These delegates are attached only from the constructor, not on wheel changes, because
        /// their values come from ledsVM rather than from the device.
        /// </summary>
        private void AddDelegatesToLedCustomization(Interfaces.IModifySimHub plugin, ViewModels.LedsViewModel ledsVM)
        {
            // Button LED themes and brightness — game not running and in game

            plugin.AttachDelegate("Customization.ButtonLeds.GameNotRunning.Theme", () => ledsVM.ButtonLedsGameNotRunningTheme);
            plugin.AttachDelegate("Customization.ButtonLeds.GameNotRunning.Brightness", () => ledsVM.ButtonLedsGameNotRunningBrightness);
            plugin.AttachDelegate("Customization.ButtonLeds.GameNotRunning.Animation", () => ledsVM.ButtonLedsGameNotRunningAnimation);
            plugin.AttachDelegate("Customization.ButtonLeds.GameNotRunning.AnimationBrightness", () => ledsVM.ButtonLedsGameNotRunningAnimationBrightness);
            plugin.AttachDelegate("Customization.ButtonLeds.GameRunning.Theme", () => ledsVM.ButtonLedsGameRunningTheme);
            plugin.AttachDelegate("Customization.ButtonLeds.GameRunning.Brightness", () => ledsVM.ButtonLedsGameRunningBrightness);

            // Telemetry LED brightness (shift flash / rev / info / warning)

            plugin.AttachDelegate("Customization.TelemetryLeds.ShiftFlash.Brightness", () => ledsVM.TelemetryLedsShiftFlashBrightness);
            plugin.AttachDelegate("Customization.TelemetryLeds.RevLeds.Brightness",    () => ledsVM.TelemetryLedsRevBrightness);
            plugin.AttachDelegate("Customization.TelemetryLeds.InfoLeds.Brightness",   () => ledsVM.TelemetryLedsInfoBrightness);
            plugin.AttachDelegate("Customization.TelemetryLeds.WarningLeds.Brightness",() => ledsVM.TelemetryLedsWarningBrightness);
        }

        /// <summary>
        /// Each dial has twelve positions, matching the twelve ROT1/ROT2 positions in
        /// RenvenexButtonMappingsByteIndex. LeftDial and RightDial are read at query time, so
        /// replacing them on the view model is picked up.
        /// </summary>
        private void AddDelegatesToDialsLabels(Interfaces.IModifySimHub plugin, ViewModels.DialsViewModel dialsVM)
        {
            plugin.AttachDelegate("Mapping.LeftDial.Position1Function", () => dialsVM.LeftDial.Position1);
            plugin.AttachDelegate("Mapping.LeftDial.Position2Function", () => dialsVM.LeftDial.Position2);
            plugin.AttachDelegate("Mapping.LeftDial.Position3Function", () => dialsVM.LeftDial.Position3);
            plugin.AttachDelegate("Mapping.LeftDial.Position4Function", () => dialsVM.LeftDial.Position4);
            plugin.AttachDelegate("Mapping.LeftDial.Position5Function", () => dialsVM.LeftDial.Position5);
            plugin.AttachDelegate("Mapping.LeftDial.Position6Function", () => dialsVM.LeftDial.Position6);
            plugin.AttachDelegate("Mapping.LeftDial.Position7Function", () => dialsVM.LeftDial.Position7);
            plugin.AttachDelegate("Mapping.LeftDial.Position8Function", () => dialsVM.LeftDial.Position8);
            plugin.AttachDelegate("Mapping.LeftDial.Position9Function", () => dialsVM.LeftDial.Position9);
            plugin.AttachDelegate("Mapping.LeftDial.Position10Function", () => dialsVM.LeftDial.Position10);
            plugin.AttachDelegate("Mapping.LeftDial.Position11Function", () => dialsVM.LeftDial.Position11);
            plugin.AttachDelegate("Mapping.LeftDial.Position12Function", () => dialsVM.LeftDial.Position12);

            plugin.AttachDelegate("Mapping.RightDial.Position1Function", () => dialsVM.RightDial.Position1);
            plugin.AttachDelegate("Mapping.RightDial.Position2Function", () => dialsVM.RightDial.Position2);
            plugin.AttachDelegate("Mapping.RightDial.Position3Function", () => dialsVM.RightDial.Position3);
            plugin.AttachDelegate("Mapping.RightDial.Position4Function", () => dialsVM.RightDial.Position4);
            plugin.AttachDelegate("Mapping.RightDial.Position5Function", () => dialsVM.RightDial.Position5);
            plugin.AttachDelegate("Mapping.RightDial.Position6Function", () => dialsVM.RightDial.Position6);
            plugin.AttachDelegate("Mapping.RightDial.Position7Function", () => dialsVM.RightDial.Position7);
            plugin.AttachDelegate("Mapping.RightDial.Position8Function", () => dialsVM.RightDial.Position8);
            plugin.AttachDelegate("Mapping.RightDial.Position9Function", () => dialsVM.RightDial.Position9);
            plugin.AttachDelegate("Mapping.RightDial.Position10Function", () => dialsVM.RightDial.Position10);
            plugin.AttachDelegate("Mapping.RightDial.Position11Function", () => dialsVM.RightDial.Position11);
            plugin.AttachDelegate("Mapping.RightDial.Position12Function", () => dialsVM.RightDial.Position12);
        }

        // ── Property browser value formatters ───────────────────────────────────

        private string GetModifierModeLabel(TalvaZo.Renvenex.Hid.RenvenexHidDevice device, bool isLeft)
        {
            // Returns the "[Null]" text, not null, when there is no device or config; otherwise
            // the static RenvenexHidDevice.GetModifierModeLabel builds the label from the
            // effective modifier and the device's ProductId.
            if (device?.ConfigSettings == null)
            {
                return "[Null]";
            }

            return TalvaZo.Renvenex.Hid.RenvenexHidDevice.GetModifierModeLabel(device.GetEffectiveModifier(isLeft), device.ProductId);
        }

        /// <summary>
        /// Returns the resolved input name that Custom mode maps to the given dial's decrease /
        /// increase slot. Null when the dial isn't in Custom mode or the selection is empty.
        /// </summary>
        private string GetCustomInputName(TalvaZo.Renvenex.Hid.RenvenexHidDevice device, bool isLeft, bool decrease)
        {
            if (device?.ConfigSettings == null)
            {
                return null;
            }

            // Reads the stored modifier rather than GetEffectiveModifier, so a name is returned
            // only when Custom is the configured setting for that dial.
            var modifier = isLeft ? device.ConfigSettings.RotarySwitchLeftModifier : device.ConfigSettings.RotarySwitchRightModifier;

            if (modifier != TalvaZo.Renvenex.Models.RenvenexRotarySwitchModifierMode.Custom)
            {
                return null;
            }

            // The two flags pick one of four config slots; for example, isLeft false with decrease
            // true selects RotarySwitchRightCustomDecrease.
            var inputId = isLeft
                ? (decrease ? device.ConfigSettings.RotarySwitchLeftCustomDecrease : device.ConfigSettings.RotarySwitchLeftCustomIncrease)
                : (decrease ? device.ConfigSettings.RotarySwitchRightCustomDecrease : device.ConfigSettings.RotarySwitchRightCustomIncrease);

            // A negative id means nothing is selected and yields null; any id of 0 or more is
            // resolved by device.GetInputName.
            if (inputId < 0)
            {
                return null;
            }

            return device.GetInputName(inputId);
        }

        private string GetEnumDescription(System.Enum value)
        {
            if (value == null)
            {
                return "[Null]";
            }

            // Finds the enum member's field by its name and returns the first [Description] text,
            // falling back to the member name when there is none; for example,
            // RenvenexMagicModes.None gives "Normal".
            var field = value.GetType().GetField(value.ToString());
            var attributes = (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            return attributes.Length == 0 ? value.ToString() : attributes[0].Description;
        }

        /// <summary>
        /// Converts a PWM byte (0..255, or -1 when not supported) to a 0..100 percentage, or null if unavailable.
        /// </summary>
        private static int? GetLedPercent(TalvaZo.Renvenex.Hid.RenvenexHidDevice device, System.Func<TalvaZo.Renvenex.Models.RenvenexConfigSettings, int> getByte)
        {
            // Null covers three cases: no device, a device that does not report LED settings
            // support, and a device without ConfigSettings.
            if (device == null || !device.SupportsLedSettings || device.ConfigSettings == null)
            {
                return null;
            }

            // Example: a byte of 128 gives 128*100/255 = 50.2, which rounds to 50; 64 gives 25.1,
            // which rounds to 25; 255 gives 100. Any negative byte maps to null.
            var value = getByte(device.ConfigSettings);
            return value < 0 ? (int?)null : (int)System.Math.Round(value * 100.0 / 255.0);
        }

        /// <summary>
        /// Friendly name of the theme the device shows on startup, or null when unavailable.
        /// </summary>
        private static string GetStartupThemeName(TalvaZo.Renvenex.Hid.RenvenexHidDevice device)
        {
            if (device == null || !device.SupportsLedSettings)
            {
                return null;
            }

            // ConfigSettings is not checked above, so a missing config is folded into the same -1
            // as an unset theme and both give null; any index of 0 or more is named by
            // RenvenexLedThemes.GetName.
            var theme = device.ConfigSettings?.StartupLedTheme ?? -1;
            return theme < 0 ? null : TalvaZo.Renvenex.Models.RenvenexLedThemes.GetName(theme);
        }
    }
}
