/*
 * Represents one wheel as a bindable device model for the configurator: it holds the USB identity,
 * the firmware version, live dial and axis values, and two byte-backed models for the config
 * settings and the button map. The button map stores each input's output id at offset inputId + 1.
 * Most lookups go through FindInputsForOutputId or GetOutputId, and the rotary-switch logic
 * (modifier pairs, learned inputs, migration, effective mode, overlay images) is built on top of
 * them. Changes raised by either model are relayed as this object's own PropertyChanged events, so
 * bindings to derived properties refresh too. The Describe and Format methods turn the same data
 * into indented multi-line log text.
 */
using TalvaZo.Renvenex.Assets;
using TalvaZo.Renvenex.Models;
using SimHub.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CalsaRen.Plugin.Renvenex.Models;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TalvaZo.Renvenex.Hid
{
    public class RenvenexHidDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until WheelAssets first runs, then holds that instance for the device's
        /// lifetime.
        /// </summary>
        private RenvenexWheelAssets _assets;
        private int _leftDialPosition;
        private int _rightDialPosition;
        private double _liveAnalogAxisValue;
        private double _liveAnalogAxisAlternativeValue;
        /// <summary>
        /// Initial value until something sets MagicMode; the setter only raises a change event when
        /// the value actually differs.
        /// </summary>
        private RenvenexMagicModes _magicMode = RenvenexMagicModes.Clutch1CalActive;

        /// <summary>
        /// Four-space prefix put after each newline by FormatLogLines and DescribeButtonMappings,
        /// so entries indent under the log line they follow.
        /// </summary>
        public const string LogIndent = "    ";

        /// <summary>Bootloader version; 0.0 if unknown.</summary>
        public Version BootloaderVersion { get; set; } = new Version("0.0");

        public RenvenexHidDevice(int vendorId, int productId, string serialNumber, string productName)
        {
            // Identity values are get-only and set only here, so VendorId, ProductId, SerialNumber
            // and ProductName never change for this instance.
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
            ProductName = productName;
            // Always start from a valid state so the configurator works even before the wheel is connected.
            var rotary = GetModifierDefaults(productId);
            // Empty byte arrays give models with no wheel data yet. The per-product default
            // modifiers from GetModifierDefaults are handed in so a fresh configuration still has
            // a starting rotary setup.
            ConfigSettings = new RenvenexConfigSettings(Array.Empty<byte>(), rotary.Item1, rotary.Item2);
            // The button map is given the ConfigSettings instance made on the line above, so
            // ConfigSettings has to be created first.
            ButtonMappings = new RenvenexButtonMappings(Array.Empty<byte>(), ConfigSettings);

            // ConfigSettings is a separate model (with its own change notification) -> relay it to the device
            // so the UI updates.
            ConfigSettings.PropertyChanged += (s, e) =>
            {
                // Description, the two overlays and the two effective-modifier properties are all
                // computed from ConfigSettings. They have no setters of their own, so they only
                // refresh through these relayed notifications.
                NotifyPropertyChanged(nameof(ConfigSettings));
                NotifyPropertyChanged(nameof(Description));
                NotifyPropertyChanged(nameof(LeftRotarySwitchOverlay));
                NotifyPropertyChanged(nameof(RightRotarySwitchOverlay));
                NotifyPropertyChanged(nameof(LeftEffectiveModifier));
                NotifyPropertyChanged(nameof(RightEffectiveModifier));
            };

            ButtonMappings.PropertyChanged += (s, e) =>
            {
                // Button map changes are relayed under the model's own name only. Derived values
                // such as a button pair's resolved inputs are not re-announced here.
                NotifyPropertyChanged(nameof(ButtonMappings));
            };
        }

        /// <summary>
        /// Computed each time from ProductName. It is re-announced whenever ConfigSettings changes,
        /// even though it does not read any config value.
        /// </summary>
        public string Description => ProductName + " Connected";

        public int VendorId { get; }
        public int ProductId { get; }
        public string SerialNumber { get; }
        public string ProductName { get; }
        public string HardwareVersion { get; set; }
        public Version FirmwareVersion { get; set; }
        public string FirmwareVersionText { get; set; }

        /// <summary>
        /// True if the firmware version is unknown or below 2.1, which uses the legacy button mapping.
        /// </summary>
        public bool SupportsLegacyButtonMapping
        {
            // An unparseable or missing FirmwareVersionText gives null, which counts as legacy. A
            // wheel whose version is unknown is treated as using the legacy button mapping.
            get
            {
                var version = FirmwareNumber;
                return version == null || version < HidConstants.FirmwareWithoutLegacyButtonMapping;
            }
        }

        /// <summary>True for firmware 2.1 and higher, which supports custom modifier pairs.</summary>
        public bool SupportsCustomModifier
        {
            // The opposite default from SupportsLegacyButtonMapping: an unknown version means
            // custom modifier pairs are not offered. MigrateButtonPairsToCustom therefore does
            // nothing until the version text parses.
            get
            {
                var version = FirmwareNumber;
                return version != null && version >= HidConstants.FirmwareWithCustomModifier;
            }
        }

        /// <summary>
        /// LED control (theme) is only supported by firmware 2.1 and up, on devices with button LEDs.
        /// </summary>
        public bool SupportsLedSettings
        {
            get
            {
                var version = FirmwareNumber;
                // Both conditions are needed. A new enough firmware on a product whose profile has
                // no button LEDs per side still reports false.
                return version != null && version >= HidConstants.FirmwareWithLedSettings && Profile.ButtonLedsPerSide > 0;
            }
        }

        /// <summary>The firmware version like "2.13" as a comparable number; null if unknown.</summary>
        private decimal? FirmwareNumber => decimal.TryParse(FirmwareVersionText, NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : (decimal?)null;

        /// <summary>
        /// All inputs that send the given output id with the button map at hand (can be several).
        /// Returns an empty list if the button map is unknown.
        /// </summary>
        public IList<int> FindInputsForOutputId(int outputId)
        {
            // A fresh list is returned on every call, so callers may change it freely.
            var result = new List<int>();
            var bytes = ButtonMappings?.Bytes;
            if (bytes == null)
            {
                return result;
            }

            // The output id of each input is stored at offset inputId + 1.
            for (var inputId = 1; inputId <= RenvenexModifierInputs.MaxInputId; inputId++)
            {
                // Example: for inputId 3 the output id is read from bytes[4]. Offsets past the end
                // of a short map are skipped rather than read.
                var offset = inputId + 1;
                if (offset < bytes.Length && bytes[offset] == outputId)
                {
                    // Every matching input is collected in ascending order. Callers that take
                    // result[0] therefore get the lowest input id sending that output.
                    result.Add(inputId);
                }
            }
            // Example: outputId 0 with no input sending it gives [0] instead of an empty list.
            // Callers that only check Count > 0 then still accept "no output" as resolved.
            if (outputId == 0 && result.Count == 0)
            {
                // Id 0 = no output, the input is not in use.
                result.Add(0);
            }
            return result;
        }

        /// <summary>
        /// The input pair of this rotary switch modifier; null if the switch is not in modifier mode or
        /// the inputs can't be found in the button map.
        /// </summary>
        public (int, int)? GetModifierInputs(bool isLeft)
        {
            // Only Modifier mode has an input pair; Encoder, Positional and any other mode return
            // null.
            var mode = isLeft ? ConfigSettings.RotarySwitchLeftMode : ConfigSettings.RotarySwitchRightMode;
            if (mode != RenvenexRotarySwitchMode.Modifier)
            {
                return null;
            }

            var modifier = isLeft ? ConfigSettings.RotarySwitchLeftModifier : ConfigSettings.RotarySwitchRightModifier;
            if (modifier == RenvenexRotarySwitchModifierMode.Custom)
            {
                var decrease = isLeft ? ConfigSettings.RotarySwitchLeftCustomDecrease : ConfigSettings.RotarySwitchRightCustomDecrease;
                var increase = isLeft ? ConfigSettings.RotarySwitchLeftCustomIncrease : ConfigSettings.RotarySwitchRightCustomIncrease;
                // Custom before an input is chosen = -1, no pair yet.
                if (decrease < 0 || increase < 0)
                {
                    return null;
                }
                // Returned exactly as stored. No check is made here against the button map or the
                // other switch; ResolveCapturedInput does that when the pair is learned.
                return (decrease, increase);
            }

            // Encoder shift modes map to a fixed input pair that does not depend on the button
            // map, so they are resolved before any button lookup.
            var encodersPair = RenvenexModifierInputs.GetEncoderInputs(modifier);
            if (encodersPair != null)
            {
                // Checked ahead of the button pair lookup, so a mode known to both helpers
                // resolves as an encoder pair.
                return encodersPair;
            }

            // Button pair: lines up with the inputs assigned to the output ids. If several inputs send
            // the same id, the first one is used.
            var outputs = RenvenexModifierInputs.GetButtonPairOutputIds(modifier);
            if (outputs != null)
            {
                // Both output ids must be found for the pair to count. If either id is sent by no
                // input (and is not 0), the whole result is null.
                var decrease = FindInputsForOutputId(outputs.Value.Item1);
                var increase = FindInputsForOutputId(outputs.Value.Item2);
                if (decrease.Count > 0 && increase.Count > 0)
                {
                    return (decrease[0], increase[0]);
                }
            }
            // Reached for modes that are neither Custom, an encoder pair nor a button pair, such
            // as None, and for unresolved button pairs.
            return null;
        }

        /// <summary>
        /// One-time migration of old button pair modes to custom input pairs. Returns true if something
        /// changed and needs to be saved to the wheel.
        /// </summary>
        public bool MigrateButtonPairsToCustom()
        {
            // Needs firmware support and both byte models filled from the wheel. Before the wheel
            // data is read, the defaults would otherwise be migrated instead of the real settings.
            if (!SupportsCustomModifier || ConfigSettings?.Bytes == null || ConfigSettings.Bytes.Length == 0 || ButtonMappings?.Bytes == null || ButtonMappings.Bytes.Length == 0)
            {
                return false;
            }

            var changed = false;
            // The right side always runs after the left. The |= operators keep the left result
            // without short-circuiting the second call.
            changed |= MigrateButtonPairToCustom(isLeft: true);
            changed |= MigrateButtonPairToCustom(isLeft: false);
            return changed;
        }

        /// <summary>
        /// Converts one side's button pair modifier into a Custom pair, using the inputs that
        /// currently send the pair's output ids.
        /// </summary>
        private bool MigrateButtonPairToCustom(bool isLeft)
        {
            var mode = isLeft ? ConfigSettings.RotarySwitchLeftMode : ConfigSettings.RotarySwitchRightMode;
            var modifier = isLeft ? ConfigSettings.RotarySwitchLeftModifier : ConfigSettings.RotarySwitchRightModifier;
            var outputs = RenvenexModifierInputs.GetButtonPairOutputIds(modifier);
            if (mode != RenvenexRotarySwitchMode.Modifier || outputs == null)
            {
                return false;
            }

            var decrease = FindInputsForOutputId(outputs.Value.Item1);
            var increase = FindInputsForOutputId(outputs.Value.Item2);
            // If no input sends the output id, the output id itself is used as the input id. This
            // matches the factory map, where DefaultOutputId returns the input unchanged.
            var decreaseIndex = decrease.Count > 0 ? decrease[0] : outputs.Value.Item1;
            var increaseIndex = increase.Count > 0 ? increase[0] : outputs.Value.Item2;

            // Changes ConfigSettings in memory only. The true result tells the caller to write it
            // to the wheel, and a resulting change event would be relayed through the handler
            // wired in the constructor.
            ConfigSettings.SetCustomModifier(isLeft, decreaseIndex, increaseIndex);
            // Logged through SimHub's logger with the former mode name and the chosen
            // decrease/increase input ids.
            Current.Info($"[Renvenex] Migrated {(isLeft ? "left" : "right")} {modifier} to Custom ({decreaseIndex}/{increaseIndex})");
            return true;
        }

        /// <summary>The value read from the wheel's button inputs while learning custom input pairs.</summary>
        public struct CapturedInput
        {
            /// <summary>The input to save, -1 if this input can't be used (check Rejection then).</summary>
            public int InputId;

            /// <summary>If set, the input must not be used and the user is asked to try another input.</summary>
            public string Rejection;

            /// <summary>The other rotary switch was detected instead.</summary>
            public bool IsOtherRotary;
        }

        /// <summary>
        /// Decodes one learned input from the live byte of the wheel. The other rotary switch can only be
        /// chosen by the left rotary switch.
        /// </summary>
        public CapturedInput ResolveCapturedInput(int outputId, bool isLeft, int alreadyChosen)
        {
            // Set by one of the two branches below; both then go through the same rotary,
            // duplicate and other-switch checks.
            int inputId;
            if (outputId >= RenvenexModifierInputs.FirstShiftedIdLeft && outputId <= RenvenexModifierInputs.LastShiftedIdRight)
            {
                // Shifted output of a rotary switch modifier: 0x50-0x67 left, 0x68-0x7F right, even = decrease.
                var fromLeft = outputId <= RenvenexModifierInputs.LastShiftedIdLeft;
                // A shifted id from the other switch's range means that switch's modifier produced
                // the press, so it can't be learned for this one.
                if (fromLeft != isLeft)
                {
                    return Reject("This input is already used by the other rotary switch.");
                }
                // The press only says decrease or increase, so this switch's current pair is
                // needed to turn it back into the physical input.
                var modifier = GetModifierInputs(isLeft);
                if (modifier == null)
                {
                    return Reject("This input can't be detected right now. Please try another input.");
                }
                var first = fromLeft ? RenvenexModifierInputs.FirstShiftedIdLeft : RenvenexModifierInputs.FirstShiftedIdRight;
                // Example: outputId first + 3 gives an odd offset, so it is the increase press and
                // maps to the pair's second input. first + 0 maps to the first (decrease) input.
                inputId = (outputId - first) % 2 == 0 ? modifier.Value.Item1 : modifier.Value.Item2;
            }
            else
            {
                // Unshifted presses are traced back through the button map. The output must be
                // sent by exactly one input to identify it.
                var inputs = FindInputsForOutputId(outputId);
                if (inputs.Count == 0)
                {
                    // Only reachable for a nonzero output id, because id 0 with no match still
                    // returns [0].
                    return Reject("This input can't be used.");
                }
                if (inputs.Count > 1)
                {
                    return Reject("This button ID is assigned to several inputs.");
                }
                inputId = inputs[0];
            }

            // Rotary positions are checked after decoding, so they are caught whichever branch
            // produced the input.
            if (RenvenexModifierInputs.IsRotaryPosition(inputId))
            {
                if (RenvenexModifierInputs.IsOwnRotaryPosition(inputId, isLeft))
                {
                    return Reject("Rotary switch positions can't be used.");
                }
                // The other rotary switch: available only for the left one.
                if (isLeft)
                {
                    // The other-rotary choice is signalled by IsOtherRotary with InputId -1 and no
                    // Rejection. Callers must test IsOtherRotary before treating -1 as a
                    // rejection.
                    return new CapturedInput { InputId = -1, IsOtherRotary = true };
                }
                return Reject("The left rotary switch can't be used as modifier for the right one.");
            }

            // alreadyChosen is the input picked in the first step of learning a pair. Pressing it
            // again for the second step is refused, so a pair never uses the same input twice.
            if (inputId == alreadyChosen)
            {
                return Reject("This input is already used to decrease. Please press a different input.");
            }

            // The pair can't contain an input already taken by the other rotary switch.
            var otherModifier = GetModifierInputs(!isLeft);
            if (otherModifier != null && (otherModifier.Value.Item1 == inputId || otherModifier.Value.Item2 == inputId))
            {
                return Reject("This input is already used by the other rotary switch.");
            }

            return new CapturedInput { InputId = inputId };
        }

        /// <summary>
        /// Every rejection carries InputId -1 together with the user-facing reason.
        /// </summary>
        private static CapturedInput Reject(string reason) => new CapturedInput { InputId = -1, Rejection = reason };

        /// <summary>Modifier mode in use - a custom input pair is detected as the mode it matches.</summary>
        public RenvenexRotarySwitchModifierMode LeftEffectiveModifier => GetEffectiveModifier(isLeft: true);
        /// <summary>
        /// Right-hand counterpart of LeftEffectiveModifier, re-announced on every ConfigSettings
        /// change.
        /// </summary>
        public RenvenexRotarySwitchModifierMode RightEffectiveModifier => GetEffectiveModifier(isLeft: false);

        /// <summary>
        /// Turns a Custom pair back into the named mode it equals, so overlays and labels show that
        /// mode's image and name.
        /// </summary>
        public RenvenexRotarySwitchModifierMode GetEffectiveModifier(bool isLeft)
        {
            // Before the wheel's config is loaded this reports None, whatever defaults the model
            // was built with.
            if (ConfigSettings?.Bytes == null || ConfigSettings.Bytes.Length == 0)
            {
                return RenvenexRotarySwitchModifierMode.None;
            }
            var modifier = isLeft ? ConfigSettings.RotarySwitchLeftModifier : ConfigSettings.RotarySwitchRightModifier;
            if (modifier != RenvenexRotarySwitchModifierMode.Custom)
            {
                return modifier;
            }

            var decrease = isLeft ? ConfigSettings.RotarySwitchLeftCustomDecrease : ConfigSettings.RotarySwitchRightCustomDecrease;
            var increase = isLeft ? ConfigSettings.RotarySwitchLeftCustomIncrease : ConfigSettings.RotarySwitchRightCustomIncrease;
            // Checks the four encoder modes in EncoderModes order. A custom pair equal to an
            // encoder pair reports that encoder mode, matching decrease and increase in the same
            // order.
            foreach (var encoderMode in EncoderModes)
            {
                var encoders = RenvenexModifierInputs.GetEncoderInputs(encoderMode);
                if (encoders != null && encoders.Value.Item1 == decrease && encoders.Value.Item2 == increase)
                {
                    return encoderMode;
                }
            }

            // The other rotary switch pair is the out-of-the-box shift of the left rotary switch.
            if (isLeft && decrease == RenvenexModifierInputs.RightRotaryEncoderCcw
                       && increase == RenvenexModifierInputs.RightRotaryEncoderCw
                       && ConfigSettings.RotarySwitchRightMode == RenvenexRotarySwitchMode.Encoder)
            {
                return RenvenexRotarySwitchModifierMode.Shift_Other_Rotary;
            }
            // Any other custom pair, including an unset one with -1 inputs, stays Custom.
            return RenvenexRotarySwitchModifierMode.Custom;
        }

        /// <summary>Factory button map: every button sends its own id.</summary>
        public static int DefaultOutputId(int inputId) => inputId;

        /// <summary>The output id from the loaded device button map; -1 if the map is unknown.</summary>
        public int GetOutputId(int inputId)
        {
            var bytes = ButtonMappings?.Bytes;
            var offset = inputId + 1;
            // Example: a 10-byte map with inputId 9 gives offset 10, which is out of range, so it
            // returns -1. Input ids below 1 are refused even though offset 1 would fit.
            if (bytes == null || inputId < 1 || offset >= bytes.Length)
            {
                return -1;
            }
            return bytes[offset];
        }

        /// <summary>True if the input is used as the shift of an active rotary switch modifier.</summary>
        public bool IsInputUsedByModifier(int inputId)
        {
            // Both switches are checked, so an input shifted by either one counts. A switch not in
            // Modifier mode contributes nothing.
            foreach (var left in new[] { true, false })
            {
                var modifier = GetModifierInputs(left);
                if (modifier != null && (modifier.Value.Item1 == inputId || modifier.Value.Item2 == inputId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Every input whose output id differs from the factory map: (inputId, wheelOutputId).</summary>
        public IList<(int, int)> GetChangedButtons()
        {
            var result = new List<(int, int)>();
            for (var inputId = 1; inputId <= RenvenexModifierInputs.MaxInputId; inputId++)
            {
                // Returns -1 for inputs past the end of a short or missing map; these are left out
                // rather than reported as changed.
                var outputId = GetOutputId(inputId);
                if (outputId >= 0 && outputId != DefaultOutputId(inputId))
                {
                    result.Add((inputId, outputId));
                }
            }
            return result;
        }

        /// <summary>The custom pair of one rotary switch as input names. Null if not custom.</summary>
        public string GetCustomAssignmentText(bool isLeft)
        {
            // Only the stored Custom mode qualifies. A named button or encoder pair returns null
            // even though it also has a pair.
            var modifier = isLeft ? ConfigSettings.RotarySwitchLeftModifier : ConfigSettings.RotarySwitchRightModifier;
            if (modifier != RenvenexRotarySwitchModifierMode.Custom)
            {
                return null;
            }
            // Still null for Custom when either stored input is unset (negative).
            var pair = GetModifierInputs(isLeft);
            if (pair == null)
            {
                return null;
            }
            // Two lines joined by the platform newline, with input ids turned into names by the
            // device profile.
            return $"Decrease: {GetInputName(pair.Value.Item1)}" + Environment.NewLine + $"Increase: {GetInputName(pair.Value.Item2)}";
        }

        /// <summary>
        /// Every config setting as readable (name, value) pairs for logging.
        /// </summary>
        /// <param name="bytes">Optional other byte config, e.g. the one written to the wheel at the same time.</param>
        public IList<(string name, string value)> DescribeConfigSettings(byte[] bytes = null)
        {
            var result = new List<(string, string)>();
            // A passed-in array takes precedence. Without one, the loaded settings are described.
            bytes = bytes ?? ConfigSettings?.Bytes;
            // Arrays of 45 bytes or fewer give an empty list, which FormatLogLines prints as "not
            // available".
            if (bytes == null || bytes.Length <= 45)
            {
                return result;
            }
            try
            {
                // Clone parses a copy, so the caller's array is not shared with the temporary
                // model. Null rotary defaults are passed because the settings are read, not
                // created.
                var settings = new RenvenexConfigSettings((byte[])bytes.Clone(), null, null);
                var invariant = CultureInfo.InvariantCulture;
                // One decimal with invariant culture, for example 12.34 becomes "12.3 %" whatever
                // the system locale.
                string Pct(double v) => v.ToString("0.0", invariant) + " %";
                // Scales a 0-255 byte to whole percent: 255 gives 100 % and 128 gives 50 % (128 *
                // 100 / 255 is about 50.2).
                string LedPct(int b) => b >= 0 ? Math.Round(b * 100d / 255d) + " %" : "-"; // -1 = not captured

                result.Add(("Paddle mode", AnalogAxisText(settings.AnalogAxisMode)));
                result.Add(("Bite point", Pct(settings.DualClutchBitePoint)));
                result.Add(("Left rotary", RotaryText(settings, true)));
                result.Add(("Right rotary", RotaryText(settings, false)));
                result.Add(("Encoder pulse width", settings.EncoderPulseWidth + " ms"));
                result.Add(("Left clutch curve", CurveText(settings.ClutchLeftLinearityMode, settings.ClutchLeftLinearitySetting, settings.ClutchLeftCustomCurve)));
                result.Add(("Right clutch curve", CurveText(settings.ClutchRightLinearityMode, settings.ClutchRightLinearitySetting, settings.ClutchRightCustomCurve)));
                result.Add(("Left clutch calibration", Pct(settings.ClutchLeftCalibrationMin) + " - " + Pct(settings.ClutchLeftCalibrationMax)));
                result.Add(("Right clutch calibration", Pct(settings.ClutchRightCalibrationMin) + " - " + Pct(settings.ClutchRightCalibrationMax)));
                result.Add(("Left clutch deadzone", "low " + Pct(settings.ClutchLeftDeadzoneLow) + ", high " + Pct(settings.ClutchLeftDeadzoneHigh)));
                result.Add(("Right clutch deadzone", "low " + Pct(settings.ClutchRightDeadzoneLow) + ", high " + Pct(settings.ClutchRightDeadzoneHigh)));
                // LED entries need firmware/profile support and a config longer than 49 bytes.
                // Shorter configs just leave these lines out.
                if (SupportsLedSettings && bytes.Length > 49)
                {
                    result.Add(("Button LEDs master brightness", LedPct(settings.ButtonLedBrightness)));
                    if (Profile.HasTelemetryLeds)
                    {
                        // A negative value prints "-". Otherwise it prints the percent of the byte
                        // followed by the slider value that RenvenexLedThemes derives from the
                        // same byte.
                        result.Add(("Telemetry LEDs master brightness", settings.TelemetryLedBrightness < 0 ? "-" : LedPct(settings.TelemetryLedBrightness) + $" (slider {RenvenexLedThemes.TelemetryByteToSlider(settings.TelemetryLedBrightness)} %)"));
                    }
                    result.Add(("Startup brightness", LedPct(settings.ButtonLedStartupBrightness)));
                    result.Add(("Startup theme", $"{settings.StartupLedTheme} {RenvenexLedThemes.GetName(settings.StartupLedTheme)}"));
                }
            }
            catch (Exception e)
            {
                // Any parse or formatting failure ends the list with an "Error" entry. The entries
                // added before it are kept and nothing is thrown to the logging caller.
                result.Add(("Error", e.Message));
            }
            return result;
        }

        /// <summary>The config settings as inline log text.</summary>
        public string DescribeConfigSettingsText(byte[] bytes = null) => FormatLogLines(DescribeConfigSettings(bytes));

        /// <summary>A (name, value) list as inline log text.</summary>
        public static string FormatLogLines(IList<(string, string)> items)
        {
            // Null and empty lists both print "not available" instead of throwing from Max below.
            if (items == null || items.Count == 0)
            {
                return "not available";
            }
            // Example: with names of 10 and 11 characters, nameWidth is 12 and each name plus
            // colon is padded to 13, so the longest name still has one space before its value.
            var nameWidth = items.Max(i => i.Item1.Length) + 1; // + colon
            // Each entry starts with a newline and the indent, so the result is meant to follow a
            // label on an existing log line.
            return string.Concat(items.Select(i => Environment.NewLine + LogIndent + (i.Item1 + ":").PadRight(nameWidth + 1) + i.Item2));
        }

        /// <summary>All inputs changed from the factory assignment, one per line, as inline log text.</summary>
        public string DescribeButtonMappings()
        {
            var bytes = ButtonMappings?.Bytes;
            // Fewer than two bytes holds no input entry at all (input 1 is at offset 2), so this
            // is reported as unavailable rather than as factory.
            if (bytes == null || bytes.Length < 2)
            {
                return "not available";
            }
            var changed = GetChangedButtons();
            // Both sides go through GetInputName, so the sent output id is shown as the name of
            // the input with that id. This follows the factory identity map.
            return changed.Count == 0 ? "factory assignment" : string.Concat(changed.Select(c => Environment.NewLine + LogIndent + GetInputName(c.Item1) + " sends " + GetInputName(c.Item2)));
        }

        /// <summary>
        /// Spells out three enum values; any other value is logged by its enum name.
        /// </summary>
        private static string AnalogAxisText(RenvenexAnalogAxis axis)
        {
            switch (axis)
            {
                case RenvenexAnalogAxis.Throttle_And_Brake: return "Throttle & Brake";
                case RenvenexAnalogAxis.Dual_Master_Left: return "Dual Clutch Left";
                case RenvenexAnalogAxis.Dual_Master_Right: return "Dual Clutch Right";
                default: return axis.ToString();
            }
        }

        /// <summary>The custom input pairs have no entries in the mode name lists, spelled out here.</summary>
        private string RotaryText(RenvenexConfigSettings s, bool isLeft)
        {
            // Reads from the passed settings, not ConfigSettings, so it also describes a byte
            // array other than the loaded one.
            var mode = isLeft ? s.RotarySwitchLeftMode : s.RotarySwitchRightMode;
            switch (mode)
            {
                case RenvenexRotarySwitchMode.Encoder:
                    return "Encoder";
                case RenvenexRotarySwitchMode.Positional:
                    // For Positional the trigger mode is logged, for example as "Position Pulsed"
                    // if that is the trigger's enum name.
                    return "Position " + (isLeft ? s.RotarySwitchLeftTrigger : s.RotarySwitchRightTrigger);
                case RenvenexRotarySwitchMode.Modifier:
                    var modifier = isLeft ? s.RotarySwitchLeftModifier : s.RotarySwitchRightModifier;
                    if (modifier == RenvenexRotarySwitchModifierMode.Custom)
                    {
                        var decrease = isLeft ? s.RotarySwitchLeftCustomDecrease : s.RotarySwitchRightCustomDecrease;
                        var increase = isLeft ? s.RotarySwitchLeftCustomIncrease : s.RotarySwitchRightCustomIncrease;
                        // Shows the raw stored pair through GetInputName, without checking for
                        // unset values as GetModifierInputs does.
                        return "Modifier Custom (decrease " + GetInputName(decrease) + ", increase " + GetInputName(increase) + ")";
                    }
                    // Label comes from this device's profile, so the same mode may read
                    // differently per product.
                    return "Modifier " + GetModifierModeLabel(modifier);
                default:
                    return mode.ToString();
            }
        }

        /// <summary>
        /// Formats one clutch curve for the log; customCurve only matters for Custom_Curve.
        /// </summary>
        private static string CurveText(RenvenexLinearityMode mode, int setting, double[] customCurve)
        {
            switch (mode)
            {
                // The format "+0;-0;0" gives 5 as "+5", -3 as "-3" and 0 as "0".
                case RenvenexLinearityMode.Pro_Degressive: return $"Pro/Degressive {setting:+0;-0;0}";
                case RenvenexLinearityMode.S_Curve: return $"S Curve {setting:+0;-0;0}";
                // Points are rounded with Math.Round's default to-even rule (2.5 becomes 2) and
                // joined with "/". A null curve leaves just "Custom Curve ".
                case RenvenexLinearityMode.Custom_Curve: return "Custom Curve " + (customCurve == null ? "" : string.Join("/", customCurve.Select(v => Math.Round(v).ToString(CultureInfo.InvariantCulture))));
                default: return mode.ToString();
            }
        }

        /// <summary>
        /// Like the other live properties below, the setter ignores unchanged values, so repeated
        /// polling with the same value raises no event.
        /// </summary>
        public RenvenexMagicModes MagicMode
        {
            get => _magicMode;
            set
            {
                if (_magicMode != value)
                {
                    _magicMode = value;
                    NotifyPropertyChanged(nameof(MagicMode));
                }
            }
        }

        /// <summary>
        /// Set from outside; this class only stores the value and announces changes.
        /// </summary>
        public int LeftDialPosition
        {
            get => _leftDialPosition;
            set
            {
                if (_leftDialPosition != value)
                {
                    _leftDialPosition = value;
                    NotifyPropertyChanged(nameof(LeftDialPosition));
                }
            }
        }
        public int RightDialPosition
        {
            get => _rightDialPosition;
            set
            {
                if (_rightDialPosition != value)
                {
                    _rightDialPosition = value;
                    NotifyPropertyChanged(nameof(RightDialPosition));
                }
            }
        }

        /// <summary>
        /// A double compared with !=, so any tiny difference between readings raises a change
        /// event.
        /// </summary>
        public double LiveAnalogAxisValue
        {
            get => _liveAnalogAxisValue;
            set
            {
                if (_liveAnalogAxisValue != value)
                {
                    _liveAnalogAxisValue = value;
                    NotifyPropertyChanged(nameof(LiveAnalogAxisValue));
                }
            }
        }

        public double LiveAnalogAxisAlternativeValue
        {
            get => _liveAnalogAxisAlternativeValue;
            set
            {
                if (_liveAnalogAxisAlternativeValue != value)
                {
                    _liveAnalogAxisAlternativeValue = value;
                    NotifyPropertyChanged(nameof(LiveAnalogAxisAlternativeValue));
                }
            }
        }

        /// <summary>
        /// Get-only and created in the constructor, so it is never null and always the instance
        /// whose events are relayed.
        /// </summary>
        public RenvenexConfigSettings ConfigSettings { get; }

        /// <summary>
        /// Same lifetime as ConfigSettings; FindInputsForOutputId and GetOutputId still guard
        /// against its Bytes being null.
        /// </summary>
        public RenvenexButtonMappings ButtonMappings { get; }

        /// <summary>
        /// Built from ProductId the first time it is read and reused afterwards.
        /// </summary>
        public RenvenexWheelAssets WheelAssets
        {
            get
            {
                if (_assets == null)
                    _assets = new RenvenexWheelAssets(ProductId);
                return _assets;
            }
        }

        /// <summary>
        /// The Modifier branch uses LeftEffectiveModifier, so a Custom pair equal to an encoder
        /// pair shows that encoder's image. A plain Custom or None gives null.
        /// </summary>
        public BitmapImage LeftRotarySwitchOverlay =>
            ConfigSettings.RotarySwitchLeftMode switch
            {
                RenvenexRotarySwitchMode.Encoder => WheelAssets.LeftEncoder,
                RenvenexRotarySwitchMode.Modifier => LeftEffectiveModifier switch
                {
                    RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1 => WheelAssets.LeftModifierButtonPair1,
                    RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2 => WheelAssets.LeftModifierButtonPair2,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_1 => WheelAssets.LeftModifierEncoder1,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_2 => WheelAssets.LeftModifierEncoder2,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_3 => WheelAssets.LeftModifierEncoder3,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_4 => WheelAssets.LeftModifierEncoder4,
                    RenvenexRotarySwitchModifierMode.Shift_Other_Rotary => WheelAssets.LeftModifierOtherRotary,
                    _ => null
                },
                RenvenexRotarySwitchMode.Positional => ConfigSettings.RotarySwitchLeftTrigger switch
                {
                    RenvenexRotarySwitchTriggerMode.Permanent => WheelAssets.LeftPositionalPermanent,
                    RenvenexRotarySwitchTriggerMode.Pulsed => WheelAssets.LeftPositionalPulsed,
                    _ => WheelAssets.LeftPositionalPermanent
                },
                _ => null
            };

        /// <summary>
        /// Mirror of LeftRotarySwitchOverlay for the right switch, using the right-hand images.
        /// </summary>
        public BitmapImage RightRotarySwitchOverlay =>
            ConfigSettings.RotarySwitchRightMode switch
            {
                RenvenexRotarySwitchMode.Encoder => WheelAssets.RightEncoder,
                RenvenexRotarySwitchMode.Modifier => RightEffectiveModifier switch
                {
                    RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1 => WheelAssets.RightModifierButtonPair1,
                    RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2 => WheelAssets.RightModifierButtonPair2,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_1 => WheelAssets.RightModifierEncoder1,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_2 => WheelAssets.RightModifierEncoder2,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_3 => WheelAssets.RightModifierEncoder3,
                    RenvenexRotarySwitchModifierMode.Shift_Encoder_4 => WheelAssets.RightModifierEncoder4,
                    _ => null
                },
                RenvenexRotarySwitchMode.Positional => ConfigSettings.RotarySwitchRightTrigger switch
                {
                    RenvenexRotarySwitchTriggerMode.Permanent => WheelAssets.RightPositionalPermanent,
                    RenvenexRotarySwitchTriggerMode.Pulsed => WheelAssets.RightPositionalPulsed,
                    _ => WheelAssets.RightPositionalPermanent
                },
                _ => null
            };

        /// <summary>
        /// Looked up from ProductId each time it is read; nothing is cached in this class.
        /// </summary>
        public RenvenexDeviceProfile Profile => RenvenexDeviceProfile.For(ProductId);

        /// <summary>The default modifiers a fresh wheel starts with - null = None.</summary>
        public static (RenvenexRotarySwitchModifierMode?, RenvenexRotarySwitchModifierMode?) GetModifierDefaults(int productId)
        {
            // Static, so the constructor can call it before any instance state exists.
            return RenvenexDeviceProfile.For(productId).ModifierDefaults;
        }

        /// <summary>
        /// Static overload for callers that have only a product id and no device instance.
        /// </summary>
        public static string GetModifierModeLabel(RenvenexRotarySwitchModifierMode mode, int productId)
        {
            return RenvenexDeviceProfile.For(productId).GetModifierModeLabel(mode);
        }

        public string GetModifierModeLabel(RenvenexRotarySwitchModifierMode mode)
        {
            return Profile.GetModifierModeLabel(mode);
        }

        public string GetInputName(int inputId)
        {
            return Profile.GetInputName(inputId);
        }

        /// <summary>
        /// Search order for GetEffectiveModifier: the first encoder mode whose pair matches a
        /// custom pair is the one reported.
        /// </summary>
        private static readonly RenvenexRotarySwitchModifierMode[] EncoderModes =
        {
            RenvenexRotarySwitchModifierMode.Shift_Encoder_1, RenvenexRotarySwitchModifierMode.Shift_Encoder_2,
            RenvenexRotarySwitchModifierMode.Shift_Encoder_3, RenvenexRotarySwitchModifierMode.Shift_Encoder_4
        };

        public string GetWheelModelName()
        {
            string wheel = "";
            // Maps known product ids to model names. Any unknown id falls back to the GT4 name
            // instead of an empty string.
            switch (ProductId)
            {
                case HidConstants.ArturaGt4ProductId:
                    wheel = HidConstants.WheelModelGt4;
                    break;
                case HidConstants.ArturaSportProductId:
                    wheel = HidConstants.WheelModelSport;
                    break;
                case HidConstants.ArturaProProductId:
                    wheel = HidConstants.WheelModelPro;
                    break;
                case HidConstants.ArturaUltimateProductId:
                    wheel = HidConstants.WheelModelUltimate;
                    break;
                case HidConstants.AuraGTProductId:
                    wheel = HidConstants.WheelModelAuraGT;
                    break;
                default:
                    wheel = HidConstants.WheelModelGt4;
                    break;
            }
            return wheel;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed. Every call in
        /// this class passes an explicit nameof, so the name is always given.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
