/*
 * Maps HID product ids to fixed, shared per-model profiles. Each profile records which input ids
 * exist, how inputs and rotary modifier modes are labelled, which modifier mode each side defaults
 * to, and LED counts. The profiles are built once in static fields from inclusive id ranges, and
 * For picks one by product id. Label lookups try the profile's own override first, then a cached
 * enum Description attribute, then the enum name with underscores turned into spaces. Input names
 * fall back to RenvenexModifierInputs when the profile has no override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TalvaZo.Renvenex.Models;

namespace TalvaZo.Renvenex.Hid
{
    /// <summary>
    /// Describes which inputs (buttons, rotary switch positions) physically exist on a specific
    /// Renvenex device model, plus device-specific labels and per-device defaults.
    /// </summary>
    public sealed class RenvenexDeviceProfile
    {
        /// <summary>Per-input name overrides.</summary>
        private readonly Dictionary<int, string> _inputNames;

        /// <summary>Inputs that do not exist on this model.</summary>
        private readonly HashSet<int> _missingInputs;

        /// <summary>Per-device overrides for rotary-switch modifier mode labels.</summary>
        private readonly Dictionary<RenvenexRotarySwitchModifierMode, string> _modifierLabels;

        /// <summary>
        /// Every optional argument may be null. Null collections become empty ones, so the lookup
        /// methods never need null checks. Missing inputs and unsupported modes are copied into new
        /// sets, while the two dictionaries are kept as passed.
        /// </summary>
        private RenvenexDeviceProfile(
            string name,
            Dictionary<int, string> inputNames = null,
            IEnumerable<int> missingInputs = null,
            IEnumerable<RenvenexRotarySwitchModifierMode> unsupportedModifierModes = null,
            Dictionary<RenvenexRotarySwitchModifierMode, string> modifierLabels = null,
            RenvenexRotarySwitchModifierMode? leftModifierDefault = null,
            RenvenexRotarySwitchModifierMode? rightModifierDefault = null,
            int buttonLedsPerSide = 0,
            bool hasTelemetryLeds = false,
            int simHubProfileLedsPerSide = 0)
        {
            Name = name;
            ButtonLedsPerSide = buttonLedsPerSide;
            HasTelemetryLeds = hasTelemetryLeds;
            // Zero or a negative value means the SimHub count follows the button count. For
            // example, ArturaGt4 passes 5 and 7 and gets 7, while ArturaSport passes only 7 and
            // also gets 7.
            SimHubProfileLedsPerSide = simHubProfileLedsPerSide > 0 ? simHubProfileLedsPerSide : buttonLedsPerSide;
            _inputNames = inputNames ?? new Dictionary<int, string>();
            _missingInputs = new HashSet<int>(missingInputs ?? Enumerable.Empty<int>());
            UnsupportedModifierModes = new HashSet<RenvenexRotarySwitchModifierMode>(unsupportedModifierModes ?? Enumerable.Empty<RenvenexRotarySwitchModifierMode>());
            _modifierLabels = modifierLabels ?? new Dictionary<RenvenexRotarySwitchModifierMode, string>();
            // Either side may stay null, meaning that side has no default mode.
            ModifierDefaults = (leftModifierDefault, rightModifierDefault);
        }

        public string Name { get; }

        public int ButtonLedsPerSide { get; }

        /// <summary>
        /// LEDs per side in the SimHub device profile this device uses. Falls back to
        /// <see cref="ButtonLedsPerSide"/> when not set explicitly.
        /// </summary>
        public int SimHubProfileLedsPerSide { get; }
        public bool HasTelemetryLeds { get; }
        public ISet<RenvenexRotarySwitchModifierMode> UnsupportedModifierModes { get; }
        public (RenvenexRotarySwitchModifierMode? LeftModifierDefault, RenvenexRotarySwitchModifierMode? RightModifierDefault) ModifierDefaults { get; }

        /// <summary>
        /// An input counts as present unless it is listed as missing. Unknown lists nothing, so it
        /// reports every id as present.
        /// </summary>
        public bool HasInput(int inputId) => !_missingInputs.Contains(inputId);

        /// <summary>
        /// A per-profile override wins; otherwise the shared naming in RenvenexModifierInputs is
        /// used.
        /// </summary>
        public string GetInputName(int inputId) => _inputNames.TryGetValue(inputId, out var name) ? name : RenvenexModifierInputs.GetInputName(inputId);

        /// <summary>
        /// DescriptionCache holds every defined enum value, so the last fallback is reached only
        /// for a numeric value that names no member. For example, AuraGt maps Shift_Encoder_3 to
        /// "Encoder 2", while other profiles use that mode's Description text.
        /// </summary>
        public string GetModifierModeLabel(RenvenexRotarySwitchModifierMode mode) => _modifierLabels.TryGetValue(mode, out var label) ? label : DescriptionCache.TryGetValue(mode, out var descr) ? descr : mode.ToString().Replace('_', ' ');

        /// <summary>
        /// The range is inclusive at both ends: Range(12, 19) yields the 8 ids 12 to 19. When to
        /// equals from minus one the range is empty, and anything lower makes Enumerable.Range
        /// throw.
        /// </summary>
        private static IEnumerable<int> Range(int from, int to) => Enumerable.Range(from, to - from + 1);

        /// <summary>
        /// Resolves the profile for an HID product id. Unknown ids get the full
        /// <see cref="Unknown"/> profile.
        /// </summary>
        public static RenvenexDeviceProfile For(int productId)
        {
            // Any product id not matched here gets Unknown, which has no missing inputs, no LEDs
            // and no modifier defaults.
            switch (productId)
            {
                case HidConstants.ArturaGt4ProductId:
                    return ArturaGt4;
                case HidConstants.ArturaSportProductId:
                    return ArturaSport;
                case HidConstants.ArturaProProductId:
                    return ArturaPro;
                case HidConstants.ArturaUltimateProductId:
                    return ArturaUltimate;
                case HidConstants.AuraGTProductId:
                    return AuraGt;
                default:
                    return Unknown;
            }
        }

        /// Profile-specific labels take precedence over these descriptions.
        private static readonly Dictionary<RenvenexRotarySwitchModifierMode, string> DescriptionCache = Enum.GetValues(typeof(RenvenexRotarySwitchModifierMode)).Cast<RenvenexRotarySwitchModifierMode>().ToDictionary(
                m => m,
                m =>
                {
                    // The member's Description attribute is read by name. A missing or empty
                    // description falls back to the same underscore-to-space form used at call
                    // time.
                    var field = typeof(RenvenexRotarySwitchModifierMode).GetField(m.ToString());
                    return (field?.GetCustomAttributes(typeof(DescriptionAttribute), inherit: false) is DescriptionAttribute[] attrs && attrs.Length > 0 && !string.IsNullOrEmpty(attrs[0].Description))
                        ? attrs[0].Description
                        : m.ToString().Replace('_', ' ');
                }
            );

        /// <summary>
        /// Eight ids, 12 through 19. This array and the ones below must stay declared above the
        /// profile fields, because static initializers run in textual order and Concat would
        /// otherwise receive null.
        /// </summary>
        private static readonly int[] Encoders1To4 = Range(12, 19).ToArray();

        /// <summary>
        /// Four ids, 20 through 23.
        /// </summary>
        private static readonly int[] JoystickEncoders = Range(20, 23).ToArray();

        // Rotary positions 30...53.
        private static readonly int[] RotaryPositions = Range(RenvenexModifierInputs.FirstRotaryPositionInputId, RenvenexModifierInputs.LastRotaryPositionInputId).ToArray();

        /// <summary>
        /// Ten ids, 54 through 63.
        /// </summary>
        private static readonly int[] JoystickDirections = Range(54, 63).ToArray();

        /// <summary>
        /// These four modes are marked unsupported on ArturaGt4.
        /// </summary>
        private static readonly RenvenexRotarySwitchModifierMode[] EncoderModes =
        {
            RenvenexRotarySwitchModifierMode.Shift_Encoder_1,
            RenvenexRotarySwitchModifierMode.Shift_Encoder_2,
            RenvenexRotarySwitchModifierMode.Shift_Encoder_3,
            RenvenexRotarySwitchModifierMode.Shift_Encoder_4,
        };

        /// <summary>
        /// Lacks ids 12 to 23 and 54 to 63 but keeps the rotary positions. It has 5 button LEDs per
        /// side yet uses a 7-per-side SimHub profile.
        /// </summary>
        public static readonly RenvenexDeviceProfile ArturaGt4 = new RenvenexDeviceProfile(
            name: "Artura GT4",
            missingInputs: Encoders1To4.Concat(JoystickEncoders).Concat(JoystickDirections),
            unsupportedModifierModes: EncoderModes,
            leftModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1,
            rightModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2,
            buttonLedsPerSide: 5, // 5 per side
            simHubProfileLedsPerSide: 7
        );

        /// <summary>
        /// Lacks ids 12 to 19 and all rotary positions. It sets no unsupported modes and no
        /// modifier defaults, so both defaults stay null.
        /// </summary>
        public static readonly RenvenexDeviceProfile ArturaSport = new RenvenexDeviceProfile(
            name: "Artura SPORT",
            missingInputs: Encoders1To4.Concat(RotaryPositions),
            buttonLedsPerSide: 7 // full 7+7 = 14 buttons only
        );

        // Artura PRO and Ultimate differ in telemetry LED support.
        public static readonly RenvenexDeviceProfile ArturaPro = new RenvenexDeviceProfile(
            name: "Artura PRO",
            modifierLabels: null,
            leftModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Encoder_2,
            rightModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Encoder_4,
            buttonLedsPerSide: 7, // full 7+7 = 14 buttons only
            hasTelemetryLeds: false
        );

        /// <summary>
        /// Matches ArturaPro except that telemetry LEDs are present; neither profile marks any
        /// input as missing.
        /// </summary>
        public static readonly RenvenexDeviceProfile ArturaUltimate = new RenvenexDeviceProfile(
            name: "Artura ULTIMATE",
            missingInputs: null,
            unsupportedModifierModes: null,
            modifierLabels: null,
            leftModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Encoder_2,
            rightModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Encoder_4,
            buttonLedsPerSide: 7, // full 7+7 = 14 buttons only
            hasTelemetryLeds: true
        );

        /// <summary>
        /// Renames four ids and lacks 5, 11, 14, 15, 18, 19, 25 and 27. Its two defaults,
        /// Shift_Encoder_1 and Shift_Encoder_3, are the encoder modes left supported.
        /// Shift_Encoder_3 is shown as "Encoder 2", matching the renamed inputs 10, 16 and 17.
        /// </summary>
        public static readonly RenvenexDeviceProfile AuraGt = new RenvenexDeviceProfile(
            name: "Aura GT",
            inputNames: new Dictionary<int, string>
                    {
                        { 4, "Encoder 1 Push" },
                        { 10, "Encoder 2 Push" },
                        { 16, "Encoder 2 (CCW)" },
                        { 17, "Encoder 2 (CW)" },
                    },
            missingInputs: Enumerable.Concat(
                new[]
                {
                    5,
                    11,
                    25,
                    27,
                },
                Range(14, 15)
            ).Concat(
                Range(18, 19)
            ),
            unsupportedModifierModes: new[]
            {
                RenvenexRotarySwitchModifierMode.Shift_Encoder_2,
                RenvenexRotarySwitchModifierMode.Shift_Encoder_4,
            },
            modifierLabels: new Dictionary<RenvenexRotarySwitchModifierMode, string>
            {
                { RenvenexRotarySwitchModifierMode.Shift_Encoder_3, "Encoder 2" },
                { RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2, "Encoder Push" },
            },
            leftModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Encoder_1,
            rightModifierDefault: RenvenexRotarySwitchModifierMode.Shift_Encoder_3,
            buttonLedsPerSide: 4,
            hasTelemetryLeds: true
        );

        /// <summary>
        /// Every setting is left at its constructor default, so SimHubProfileLedsPerSide falls back
        /// to a ButtonLedsPerSide of 0.
        /// </summary>
        public static readonly RenvenexDeviceProfile Unknown = new RenvenexDeviceProfile(
            name: "Unknown device"
        );
    }
}
