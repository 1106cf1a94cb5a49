/*
 * Exposes a wheel's configuration byte array as typed, bindable properties. Getters decode bytes
 * at RenvenexConfigSettingsByteIndex positions as single bytes, little-endian 16-bit pairs, values
 * scaled to tenths or percentages, or enum codes. Setters clamp the input, write it back into the
 * same array and raise PropertyChanged for themselves and for Bytes, mostly only when a byte
 * really changed. Each rotary dial keeps its mode, modifier and trigger in one shared byte, and
 * putting a dial into Modifier mode consults the other dial so the two do not clash. Assigning a
 * new Bytes array re-announces every derived property.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalvaZo.Renvenex.Models
{
    public class RenvenexConfigSettings : INotifyPropertyChanged
    {
        private byte[] _bytes;

        /// <summary>
        /// Per-dial modifier proposed when a dial is switched to Modifier mode; when either one is
        /// null, GetModifierDefaultByte falls back to 0.
        /// </summary>
        private readonly RenvenexRotarySwitchModifierMode? _leftModifierDefault;
        private readonly RenvenexRotarySwitchModifierMode? _rightModifierDefault;

        /// <summary>
        /// Lowest byte the three brightness setters will store; smaller requests are raised to
        /// this.
        /// </summary>
        public const int MinLedBrightnessByte = 3;
        
        public RenvenexConfigSettings(byte[] bytes,
            RenvenexRotarySwitchModifierMode? leftModifierDefault,
            RenvenexRotarySwitchModifierMode? rightModifierDefault)
        {
            _bytes = bytes;
            _leftModifierDefault = leftModifierDefault;
            _rightModifierDefault = rightModifierDefault;
        }

        /// <summary>
        /// Picks the byte written when a dial enters Modifier mode. It uses the dial's own default
        /// if the other dial does not block it, otherwise the other dial's default if that one is
        /// free, otherwise 0. Example: the left default is Shift_Button_Pair_1, the right default
        /// is Shift_Button_Pair_2, and the right dial is already a Modifier on Shift_Button_Pair_1.
        /// Switching the left dial to Modifier then skips its blocked default and stores
        /// Shift_Button_Pair_2.
        /// </summary>
        private byte GetModifierDefaultByte(bool isLeft)
        {
            RenvenexRotarySwitchModifierMode? ownDefault = isLeft ? _leftModifierDefault : _rightModifierDefault;
            RenvenexRotarySwitchModifierMode? otherDefault = isLeft ? _rightModifierDefault : _leftModifierDefault;

            // Both defaults must be present even though only one may be used, so a single missing
            // default always yields 0.
            if (ownDefault == null || otherDefault == null)
            {
                return 0;
            }
            else if (!IsBlockedByOtherDial(isLeft, ownDefault.Value))
            {
                return (byte)ownDefault.Value;
            }
            else if (!IsBlockedByOtherDial(isLeft, otherDefault.Value))
            {
                return (byte)otherDefault.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Whether the other dial, being a modifier, already uses the candidate modifier
        /// or, in Custom mode, one of the candidate's encoder inputs.
        /// </summary>
        private bool IsBlockedByOtherDial(bool isLeft, RenvenexRotarySwitchModifierMode candidate)
        {
            // A dial that is not in Modifier mode never blocks.
            RenvenexRotarySwitchMode otherMode = isLeft ? RotarySwitchRightMode : RotarySwitchLeftMode;
            if (otherMode != RenvenexRotarySwitchMode.Modifier)
            {
                return false;
            }

            RenvenexRotarySwitchModifierMode otherModifier = isLeft ? RotarySwitchRightModifier : RotarySwitchLeftModifier;
            if (otherModifier == candidate)
            {
                return true;
            }

            (int, int)? candidateInputs = RenvenexModifierInputs.GetEncoderInputs(candidate);
            // Only a Custom dial can block through shared inputs. Any overlap between the
            // candidate's two encoder inputs and the other dial's two stored custom inputs counts,
            // regardless of direction. A candidate without encoder inputs (null) is blocked only
            // by an exact match.
            if (otherModifier == RenvenexRotarySwitchModifierMode.Custom && candidateInputs != null)
            {
                int otherDecrease = isLeft ? RotarySwitchRightCustomDecrease : RotarySwitchLeftCustomDecrease;
                int otherIncrease = isLeft ? RotarySwitchRightCustomIncrease : RotarySwitchLeftCustomIncrease;
                return candidateInputs.Value.Item1 == otherDecrease || candidateInputs.Value.Item1 == otherIncrease
                    || candidateInputs.Value.Item2 == otherDecrease || candidateInputs.Value.Item2 == otherIncrease;
            }

            return false;
        }

        /// <summary>
        /// Custom input ids live in two bytes per dial, In1 for decrease and In2 for increase, the
        /// same bytes SetCustomModifier writes; each reads -1 when the array is missing or too
        /// short.
        /// </summary>
        public int RotarySwitchLeftCustomDecrease => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.RotarySwitchLeft_CustomIn1);
        public int RotarySwitchLeftCustomIncrease => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.RotarySwitchLeft_CustomIn2);
        public int RotarySwitchRightCustomDecrease => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.RotarySwitchRight_CustomIn1);
        public int RotarySwitchRightCustomIncrease => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.RotarySwitchRight_CustomIn2);

        /// <summary>
        /// Returns -1 for an absent byte so callers can tell it apart from a stored 0.
        /// </summary>
        private int GetByteOrMinusOne(RenvenexConfigSettingsByteIndex index)
        {
            int i = (int)index;
            if (_bytes == null || i >= _bytes.Length)
            {
                return -1;
            }
            return _bytes[i];
        }

        /// <summary>
        /// The brightness setters clamp to MinLedBrightnessByte..255, so 0 is stored as 3 and 300
        /// as 255.
        /// </summary>
        public int ButtonLedBrightness
        {
            get => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.Button_Brightness);
            set => SetLedByte(RenvenexConfigSettingsByteIndex.Button_Brightness, value, MinLedBrightnessByte, 255, nameof(ButtonLedBrightness));
        }

        public int ButtonLedStartupBrightness
        {
            get => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.Button_Init_Brightness);
            set => SetLedByte(RenvenexConfigSettingsByteIndex.Button_Init_Brightness, value, MinLedBrightnessByte, 255, nameof(ButtonLedStartupBrightness));
        }

        public int TelemetryLedBrightness
        {
            get => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.Dash_Brightness);
            set => SetLedByte(RenvenexConfigSettingsByteIndex.Dash_Brightness, value, MinLedBrightnessByte, 255, nameof(TelemetryLedBrightness));
        }

        /// <summary>
        /// The theme index is clamped to 0..15, so 20 is stored as 15.
        /// </summary>
        public int StartupLedTheme
        {
            get => GetByteOrMinusOne(RenvenexConfigSettingsByteIndex.Startup_Leds_Profile);
            set => SetLedByte(RenvenexConfigSettingsByteIndex.Startup_Leds_Profile, value, 0, 15, nameof(StartupLedTheme));
        }

        /// <summary>
        /// Shared setter for the LED bytes. It does nothing when the array is missing or too short,
        /// clamps the value, and notifies only when the stored byte actually differs.
        /// </summary>
        private void SetLedByte(RenvenexConfigSettingsByteIndex index, int value, int min, int max, string propertyName)
        {
            int i = (int)index;
            if (_bytes == null || i >= _bytes.Length)
            {
                return;
            }
            byte newByte = (byte)Clamp(value, min, max);
            if (_bytes[i] == newByte)
            {
                return;
            }
            _bytes[i] = newByte;
            NotifyPropertyChanged(propertyName);
            NotifyPropertyChanged(nameof(Bytes));
        }

        /// <summary>
        /// Switches the given dial to Custom modifier mode and writes the
        /// input ids for the decrease and increase directions.
        /// Inputs are independent per encoder.
        /// </summary>
        public void SetCustomModifier(bool isLeft, int decreaseInputId, int increaseInputId)
        {
            // Both ids are checked before anything is written, so a rejected pair leaves the array
            // untouched.
            if (!RenvenexModifierInputs.IsValidInputId(decreaseInputId) || !RenvenexModifierInputs.IsValidInputId(increaseInputId))
            {
                throw new ArgumentOutOfRangeException(nameof(decreaseInputId),
                    "Custom modifier inputs must be in range 0..63.");
            }

            // Selects the chosen dial's three bytes: its mode byte and its decrease and increase
            // input bytes.
            int modeIndex = isLeft ? (int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode : (int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode;
            int firstInputIndex = isLeft ? (int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_CustomIn1 : (int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_CustomIn1;
            int secondInputIndex = isLeft ? (int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_CustomIn2 : (int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_CustomIn2;

            // A missing or too-short array makes the call a silent no-op, as in SetLedByte.
            if (_bytes == null || secondInputIndex >= _bytes.Length)
            {
                return;
            }

            // No-op when the dial is already in Custom mode with these inputs.
            if (_bytes[modeIndex] == (byte)RenvenexRotarySwitchModifierMode.Custom &&
                _bytes[firstInputIndex] == decreaseInputId &&
                _bytes[secondInputIndex] == increaseInputId)
            {
                return;
            }

            // The whole mode byte becomes Custom, which replaces any trigger or other modifier the
            // dial had encoded.
            _bytes[firstInputIndex] = (byte)decreaseInputId;
            _bytes[secondInputIndex] = (byte)increaseInputId;
            _bytes[modeIndex] = (byte)RenvenexRotarySwitchModifierMode.Custom;

            string suffix = isLeft ? "Left" : "Right";
            NotifyPropertyChanged($"RotarySwitch{suffix}Mode");
            NotifyPropertyChanged($"RotarySwitch{suffix}Modifier");
            NotifyPropertyChanged($"RotarySwitch{suffix}CustomDecrease");
            NotifyPropertyChanged($"RotarySwitch{suffix}CustomIncrease");
            NotifyPropertyChanged(nameof(Bytes));
        }

        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                // Element-wise comparison: a different array with the same contents is ignored and
                // the current array is kept.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(value, _bytes))
                {
                    // Kept by reference, so later setters edit the caller's array directly.
                    _bytes = value;
                    // Every property below reads from the array, so each is re-announced; a new
                    // byte-backed property needs a line here too, or bound views will not refresh
                    // when the array is replaced.
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(AnalogAxisMode));
                    NotifyPropertyChanged(nameof(DualClutchBitePoint));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftMode));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftModifier));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftTrigger));
                    NotifyPropertyChanged(nameof(RotarySwitchRightMode));
                    NotifyPropertyChanged(nameof(RotarySwitchRightModifier));
                    NotifyPropertyChanged(nameof(RotarySwitchRightTrigger));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftCustomDecrease));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftCustomIncrease));
                    NotifyPropertyChanged(nameof(RotarySwitchRightCustomDecrease));
                    NotifyPropertyChanged(nameof(RotarySwitchRightCustomIncrease));
                    NotifyPropertyChanged(nameof(ButtonLedBrightness));
                    NotifyPropertyChanged(nameof(ButtonLedStartupBrightness));
                    NotifyPropertyChanged(nameof(TelemetryLedBrightness));
                    NotifyPropertyChanged(nameof(StartupLedTheme));
                    NotifyPropertyChanged(nameof(EncoderPulseWidth));
                    NotifyPropertyChanged(nameof(ClutchLeftLinearityMode));
                    NotifyPropertyChanged(nameof(ClutchRightLinearityMode));
                    NotifyPropertyChanged(nameof(ClutchLeftLinearitySetting));
                    NotifyPropertyChanged(nameof(ClutchRightLinearitySetting));
                    NotifyPropertyChanged(nameof(ClutchLeftCustomCurve));
                    NotifyPropertyChanged(nameof(ClutchRightCustomCurve));
                    NotifyPropertyChanged(nameof(ClutchLeftCalibrationMax));
                    NotifyPropertyChanged(nameof(ClutchRightCalibrationMax));
                    NotifyPropertyChanged(nameof(ClutchLeftCalibrationMin));
                    NotifyPropertyChanged(nameof(ClutchRightCalibrationMin));
                    NotifyPropertyChanged(nameof(ClutchLeftDeadzoneHigh));
                    NotifyPropertyChanged(nameof(ClutchLeftDeadzoneLow));
                    NotifyPropertyChanged(nameof(ClutchRightDeadzoneHigh));
                    NotifyPropertyChanged(nameof(ClutchRightDeadzoneLow));
                }
            }
        }

        /// <summary>
        /// Bytes matching no RenvenexAnalogAxis value read as Throttle_And_Brake; since the setter
        /// compares decoded values, setting Throttle_And_Brake over such a byte leaves it
        /// unchanged.
        /// </summary>
        public RenvenexAnalogAxis AnalogAxisMode
        {
            get => GetAnalogAxis(_bytes[(int)RenvenexConfigSettingsByteIndex.Pedal_Reverse_Flags]);
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.Pedal_Reverse_Flags;
                if (GetAnalogAxis(_bytes[i]) != value)
                {
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        public double DualClutchBitePoint
        {
            get
            {
                int i = (int)RenvenexConfigSettingsByteIndex.Dual_Clutch_Bite_Point;

                // Little-endian pair in tenths, low byte at the index and high byte at index+1;
                // e.g. 0xF4, 0x01 gives 500, read as 50.0.
                return ((_bytes[i + 1] << 8) + _bytes[i]) / 10.0;
            }
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.Dual_Clutch_Bite_Point;
                // value*10 is truncated, then clamped to 0..1000, so 37.25 stores 372 (37.2) and
                // 150 stores 1000 (100.0).
                if (ApplyScaledValueToDoubleBytes(i, value, 10.0, 0, 1000))
                {
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// The clamp only guards against values below 0 or above 255; the full byte range is
        /// allowed.
        /// </summary>
        public int EncoderPulseWidth
        {
            get => _bytes[(int)RenvenexConfigSettingsByteIndex.Encoder_Pulse_Width];
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.Encoder_Pulse_Width;
                byte newByte = (byte)Clamp(value, 0, 255);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        public RenvenexRotarySwitchMode RotarySwitchLeftMode
        {
            get => GetRotarySwitchMode(_bytes[(int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode]).Item1;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode;
                if (GetRotarySwitchMode(_bytes[i]).Item1 != value)
                {
                    // Encoder stores its own enum value, Modifier stores a modifier that
                    // GetModifierDefaultByte picks so it does not clash with the right dial, and
                    // Positional stores 0. Any other value writes nothing but still raises the
                    // notifications below.
                    switch (value)
                    {
                        case RenvenexRotarySwitchMode.Encoder:
                            _bytes[i] = (byte)value;
                            break;
                        case RenvenexRotarySwitchMode.Modifier:
                            _bytes[i] = GetModifierDefaultByte(true);
                            break;
                        case RenvenexRotarySwitchMode.Positional:
                            _bytes[i] = 0;
                            break;
                        default:
                            // do nothing
                            break;
                    }
                    // Mode, modifier and trigger are all decoded from the same byte, so a mode
                    // change can alter all three.
                    NotifyPropertyChanged(nameof(RotarySwitchLeftMode));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftModifier));
                    NotifyPropertyChanged(nameof(RotarySwitchLeftTrigger));
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        public RenvenexRotarySwitchModifierMode RotarySwitchLeftModifier
        {
            get => GetRotarySwitchMode(_bytes[(int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode]).Item2;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode;
                if (GetRotarySwitchMode(_bytes[i]).Item2 != value)
                {
                    // The modifier value becomes the entire byte, replacing whatever mode or
                    // trigger it encoded.
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged(nameof(RotarySwitchLeftModifier));
                    NotifyPropertyChanged(nameof(Bytes));
                    // Shift_Other_Rotary sets the right dial to Encoder; going through its setter
                    // writes and notifies only if the right dial is not already an Encoder.
                    if (value == RenvenexRotarySwitchModifierMode.Shift_Other_Rotary)
                    {
                        this.RotarySwitchRightMode = RenvenexRotarySwitchMode.Encoder;
                    }
                }
            }
        }

        public RenvenexRotarySwitchTriggerMode RotarySwitchLeftTrigger
        {
            get => GetRotarySwitchMode(_bytes[(int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode]).Item3;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.RotarySwitchLeft_Mode;
                if (GetRotarySwitchMode(_bytes[i]).Item3 != value)
                {
                    // The trigger value becomes the whole byte; it only decodes back as this
                    // trigger if no enum checked earlier in GetRotarySwitchMode defines the same
                    // number.
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged(nameof(RotarySwitchLeftTrigger));
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Mirror of RotarySwitchLeftMode; Modifier calls GetModifierDefaultByte(false) so the
        /// choice avoids clashing with the left dial.
        /// </summary>
        public RenvenexRotarySwitchMode RotarySwitchRightMode
        {
            get => GetRotarySwitchMode(_bytes[(int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode]).Item1;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode;
                if (GetRotarySwitchMode(_bytes[i]).Item1 != value)
                {
                    switch (value)
                    {
                        case RenvenexRotarySwitchMode.Encoder:
                            _bytes[i] = (byte)value;
                            break;
                        case RenvenexRotarySwitchMode.Modifier:
                            _bytes[i] = GetModifierDefaultByte(false);
                            break;
                        case RenvenexRotarySwitchMode.Positional:
                            _bytes[i] = 0;
                            break;
                        default:
                            // do nothing
                            break;
                    }
                    NotifyPropertyChanged(nameof(RotarySwitchRightMode));
                    NotifyPropertyChanged(nameof(RotarySwitchRightModifier));
                    NotifyPropertyChanged(nameof(RotarySwitchRightTrigger));
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Mirror of RotarySwitchLeftModifier; Shift_Other_Rotary sets the left dial to Encoder.
        /// </summary>
        public RenvenexRotarySwitchModifierMode RotarySwitchRightModifier
        {
            get => GetRotarySwitchMode(_bytes[(int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode]).Item2;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode;
                if (GetRotarySwitchMode(_bytes[i]).Item2 != value)
                {
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged(nameof(RotarySwitchRightModifier));
                    NotifyPropertyChanged(nameof(Bytes));
                    if (value == RenvenexRotarySwitchModifierMode.Shift_Other_Rotary)
                    {
                        this.RotarySwitchLeftMode = RenvenexRotarySwitchMode.Encoder;
                    }
                }
            }
        }

        public RenvenexRotarySwitchTriggerMode RotarySwitchRightTrigger
        {
            get => GetRotarySwitchMode(_bytes[(int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode]).Item3;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.RotarySwitchRight_Mode;
                if (GetRotarySwitchMode(_bytes[i]).Item3 != value)
                {
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged(nameof(RotarySwitchRightTrigger));
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Unknown bytes read as S_Curve, so setting S_Curve over such a byte writes nothing
        /// because the decoded value already matches.
        /// </summary>
        public RenvenexLinearityMode ClutchLeftLinearityMode
        {
            get => GetLinearityMode(_bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_LinearityCurve]);
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_LinearityCurve;
                if (GetLinearityMode(_bytes[i]) != value)
                {
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        public RenvenexLinearityMode ClutchRightLinearityMode
        {
            get => GetLinearityMode(_bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_LinearityCurve]);
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_LinearityCurve;
                if (GetLinearityMode(_bytes[i]) != value)
                {
                    _bytes[i] = (byte)value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        // uses minus 5 to 5 range in the UI but stores it as 0-10 in the wheel
        public int ClutchLeftLinearitySetting
        {
            // Example: byte 7 reads as 2, and a byte of 20 reads as 5 because of the clamp.
            get => Clamp(_bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_LinearityCurveSetting] - 5, -5, 5);
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_LinearityCurveSetting;
                // Setting -8 gives -3, which clamps to 0 and reads back as -5.
                byte newByte = (byte)Clamp(value + 5, 0, 10);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        // uses minus 5 to 5 range in the UI but stores it as 0-10 in the wheel
        public int ClutchRightLinearitySetting
        {
            get => Clamp(_bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_LinearityCurveSetting] - 5, -5, 5);
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_LinearityCurveSetting;
                byte newByte = (byte)Clamp(value + 5, 0, 10);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Eleven consecutive bytes starting at ClutchLeft_CustomCurveLinearityStartFlag. Each read
        /// builds a new array, so editing the result changes nothing until it is assigned back.
        /// </summary>
        public double[] ClutchLeftCustomCurve
        {
            get
            {
                double[] result = new double[11];
                for (int i = 0; i < 11; i++)
                {
                    result[i] = _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_CustomCurveLinearityStartFlag + i];
                }
                return result;
            }
            set
            {
                // Only an 11-element array is accepted; anything else throws before any byte is
                // written.
                if (value == null || value.Length != 11)
                {
                    throw new ArgumentException("ClutchLeftCustomCurve must be an array of 11 doubles.");
                }

                // The comparison is made after the byte cast, so values that differ only in their
                // fraction (12.2 against a stored 12) count as unchanged and raise nothing.
                bool sameAsBefore = true;
                for (int i = 0; i < 11; i++)
                {
                    if (_bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_CustomCurveLinearityStartFlag + i] != (byte)value[i])
                    {
                        sameAsBefore = false;
                        break;
                    }
                }
                if (sameAsBefore)
                {
                    return;
                }

                // Each double is cast to byte, which drops the fractional part.
                for (int i = 0; i < 11; i++)
                {
                    _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_CustomCurveLinearityStartFlag + i] =
                        (byte)value[i];
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(Bytes));
            }
        }
        
        /// <summary>
        /// Same layout and rules as ClutchLeftCustomCurve, starting at the right clutch's offset.
        /// </summary>
        public double[] ClutchRightCustomCurve
        {
            get
            {
                double[] result = new double[11];
                for (int i = 0; i < 11; i++)
                {
                    result[i] = _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_CustomCurveLinearityStartFlag + i];
                }
                return result;
            }
            set
            {
                if (value == null || value.Length != 11)
                {
                    throw new ArgumentException("ClutchRightCustomCurve must be an array of 11 bytes.");
                }

                bool sameAsBefore = true;
                for (int i = 0; i < 11; i++)
                {
                    if (_bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_CustomCurveLinearityStartFlag + i] != (byte)value[i])
                    {
                        sameAsBefore = false;
                        break;
                    }
                }
                if (sameAsBefore)
                {
                    return;
                }

                for (int i = 0; i < 11; i++)
                {
                    _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_CustomCurveLinearityStartFlag + i] =
                        (byte)value[i];
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(Bytes));
            }
        }

        /// <summary>
        /// Stored as a little-endian 16-bit ADC reading; dividing by 655.35 maps 0..65535 onto a
        /// 0..100 percentage.
        /// </summary>
        public double ClutchLeftCalibrationMax
        {
            get
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_SetMaxCalibrationAdc;
                // Example: raw 32768 gives 50.0008, which is returned as 50.0.
                double value = ((_bytes[i + 1] << 8) + _bytes[i]) / 655.35;
                // clamp to 0-100 to avoid nonsense values and round to 1 decimal place
                return Round(ClampDouble(value, 0, 100.0), 1);
            }
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_SetMaxCalibrationAdc;
                // 50 becomes 32767.5, truncated to 32767 and stored as 0xFF then 0x7F; 120 clamps
                // to 65535.
                if (ApplyScaledValueToDoubleBytes(i, value, 655.35, 0, 65535))
                {
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Same encoding and rounding as ClutchLeftCalibrationMax, at the right clutch's bytes.
        /// </summary>
        public double ClutchRightCalibrationMax
        {
            get
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_SetMaxCalibrationAdc;
                double value = ((_bytes[i + 1] << 8) + _bytes[i]) / 655.35;
                return Round(ClampDouble(value, 0, 100.0), 1);
            }
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_SetMaxCalibrationAdc;
                if (ApplyScaledValueToDoubleBytes(i, value, 655.35, 0, 65535))
                {
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }
        
        /// <summary>
        /// Same encoding as the calibration maximum, applied to the left clutch's minimum bytes.
        /// </summary>
        public double ClutchLeftCalibrationMin
        {
            get
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_SetMinCalibrationAdc;
                double value = ((_bytes[i + 1] << 8) + _bytes[i]) / 655.35;
                return Round(ClampDouble(value, 0, 100.0), 1);
            }
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_SetMinCalibrationAdc;
                if (ApplyScaledValueToDoubleBytes(i, value, 655.35, 0, 65535))
                {
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Same encoding as the calibration maximum, applied to the right clutch's minimum bytes.
        /// </summary>
        public double ClutchRightCalibrationMin
        {
            get
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_SetMinCalibrationAdc;
                double value = ((_bytes[i + 1] << 8) + _bytes[i]) / 655.35;
                return Round(ClampDouble(value, 0, 100.0), 1);
            }
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_SetMinCalibrationAdc;
                if (ApplyScaledValueToDoubleBytes(i, value, 655.35, 0, 65535))
                {
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// One byte in tenths: the value is clamped to 0..25.5, multiplied by 10 and truncated, so
        /// 2.37 stores 23 and reads back as 2.3.
        /// </summary>
        public double ClutchLeftDeadzoneHigh
        {
            get => _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_CalibrationDeadzoneHigh] / 10.0;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_CalibrationDeadzoneHigh;
                byte newByte = (byte)(ClampDouble(value, 0, 25.5) * 10);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Same tenths encoding and clamp as ClutchLeftDeadzoneHigh.
        /// </summary>
        public double ClutchLeftDeadzoneLow
        {
            get => _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchLeft_CalibrationDeadzoneLow] / 10.0;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchLeft_CalibrationDeadzoneLow;
                byte newByte = (byte)(ClampDouble(value, 0, 25.5) * 10);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Same tenths encoding and clamp as ClutchLeftDeadzoneHigh, for the right clutch.
        /// </summary>
        public double ClutchRightDeadzoneHigh
        {
            get => _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_CalibrationDeadzoneHigh] / 10.0;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_CalibrationDeadzoneHigh;
                byte newByte = (byte)(ClampDouble(value, 0, 25.5) * 10);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        /// <summary>
        /// Same tenths encoding and clamp as ClutchLeftDeadzoneHigh, for the right clutch.
        /// </summary>
        public double ClutchRightDeadzoneLow
        {
            get => _bytes[(int)RenvenexConfigSettingsByteIndex.ClutchRight_CalibrationDeadzoneLow] / 10.0;
            set
            {
                int i = (int)RenvenexConfigSettingsByteIndex.ClutchRight_CalibrationDeadzoneLow;
                byte newByte = (byte)(ClampDouble(value, 0, 25.5) * 10);
                if (_bytes[i] != newByte)
                {
                    _bytes[i] = newByte;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Bytes));
                }
            }
        }

        private bool ApplyScaledValueToSingleByte(int byteIndex, double value, double scale, double min, double max)
        {
            // convert from UI value to wheel byte value
            byte newByte = (byte)Clamp((int)(value * scale), (int)min, (int)max);
            if (_bytes[byteIndex] != newByte)
            {
                _bytes[byteIndex] = newByte;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes a UI value as a little-endian pair at byteIndex and byteIndex+1, e.g. 1000
        /// becomes low 0xE8 and high 0x03. It returns true only when either byte changed, and
        /// callers notify only on true.
        /// </summary>
        private bool ApplyScaledValueToDoubleBytes(int byteIndex, double value, double scale, double min, double max)
        {
            // convert from UI value to wheel byte value
            int convertedValue = Clamp((int)(value * scale), (int)min, (int)max);
            // The int cast before Clamp truncates toward zero, and min and max are truncated to
            // int as well.
            byte lowByte = (byte)convertedValue;
            byte highByte = (byte)(convertedValue >> 8);
            if (_bytes[byteIndex] != lowByte || _bytes[byteIndex + 1] != highByte)
            {
                _bytes[byteIndex] = lowByte;
                _bytes[byteIndex + 1] = highByte;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The byte is tried against each enum in turn, and the first enum that defines it wins. A
        /// value defined by RenvenexRotarySwitchMode therefore never decodes as a modifier or a
        /// trigger. Fields the byte does not carry take None and Permanent, and an unknown byte
        /// reads as Positional.
        /// </summary>
        private (RenvenexRotarySwitchMode, RenvenexRotarySwitchModifierMode, RenvenexRotarySwitchTriggerMode) GetRotarySwitchMode(byte _value)
        {
            int value = _value;
            RenvenexRotarySwitchModifierMode modifierMode = RenvenexRotarySwitchModifierMode.None;
            RenvenexRotarySwitchTriggerMode triggerMode = RenvenexRotarySwitchTriggerMode.Permanent;

            // see which one it matches first
            if (Enum.IsDefined(typeof(RenvenexRotarySwitchMode), value))
            {
                return ((RenvenexRotarySwitchMode)Enum.ToObject(typeof(RenvenexRotarySwitchMode), value), modifierMode, triggerMode);
            }
            
            // if modifier mode, then mode and trigger default
            if (Enum.IsDefined(typeof(RenvenexRotarySwitchModifierMode), value))
            {
                RenvenexRotarySwitchModifierMode newModifierMode =
                    (RenvenexRotarySwitchModifierMode)Enum.ToObject(typeof(RenvenexRotarySwitchModifierMode), value);
                return (RenvenexRotarySwitchMode.Modifier, newModifierMode, triggerMode);
            }
            
            // if trigger mode, then mode and modifier default
            if (Enum.IsDefined(typeof(RenvenexRotarySwitchTriggerMode), value))
            {
                RenvenexRotarySwitchTriggerMode newTriggerMode =
                    (RenvenexRotarySwitchTriggerMode)Enum.ToObject(typeof(RenvenexRotarySwitchTriggerMode), value);
                return (RenvenexRotarySwitchMode.Positional, modifierMode, newTriggerMode);
            }

            // if everything else fails, then return default
            Console.WriteLine("GetRotarySwitchMode - couldn't match so defaulting...");
            // Reached only for a byte that no enum defines; the caller still gets a usable
            // Positional value with the default trigger.
            return (RenvenexRotarySwitchMode.Positional, modifierMode, triggerMode);
        }

        /// <summary>
        /// Used by both the getter and the setter of AnalogAxisMode, so both apply the same
        /// fallback.
        /// </summary>
        private RenvenexAnalogAxis GetAnalogAxis(byte _value)
        {
            int value = _value;
            if (!Enum.IsDefined(typeof(RenvenexAnalogAxis), value))
            {
                return RenvenexAnalogAxis.Throttle_And_Brake;
            }
            return (RenvenexAnalogAxis)Enum.ToObject(typeof(RenvenexAnalogAxis), value);
        }

        private RenvenexLinearityMode GetLinearityMode(byte _value)
        {
            int value = _value;
            if (!Enum.IsDefined(typeof(RenvenexLinearityMode), value))
            {
                return RenvenexLinearityMode.S_Curve;
            }
            return (RenvenexLinearityMode)Enum.ToObject(typeof(RenvenexLinearityMode), value);
        }
        
        /// <summary>
        /// Inclusive bounds: returns min for values below it, max for values above it, and the
        /// value otherwise.
        /// </summary>
        private int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }
            return value;
        }

        private double ClampDouble(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Midpoints round away from zero rather than to the even digit that Math.Round uses by
        /// default.
        /// </summary>
        private double Round(double value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when a setter passes no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
