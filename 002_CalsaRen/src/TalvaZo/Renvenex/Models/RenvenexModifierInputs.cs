/*
 * Classifies numeric wheel input IDs by range and maps shift modifier modes to fixed input or
 * output ID pairs. Encoder steps are 12-23 and rotary switch positions are 30-53, split at 41
 * between the left and right sides. GetEncoderInputs and FindEncoderMode are inverses over the
 * four Shift_Encoder modes. GetInputName turns an ID into a label through the button-mappings
 * enum, offset by one.
 */
using System;

namespace TalvaZo.Renvenex.Models
{
    /// <summary>SimHub input IDs (0-63) match firmware button indices. IDs 80-127 mirror the same
    /// controls while that side of the wheel is held shifted.</summary>
    public static class RenvenexModifierInputs
    {
        public const int MinInputId = 0;
        public const int MaxInputId = 63;
        public const int FirstRotaryPositionInputId = 30;
        public const int LastRotaryPositionInputId = 53;
        /// <summary>
        /// The two shifted ranges, 80-103 and 104-127, each span 24 IDs, as many as the rotary
        /// position range 30-53.
        /// </summary>
        public const int FirstShiftedIdLeft = 80;
        public const int LastShiftedIdLeft = 103;
        public const int FirstShiftedIdRight = 104;
        public const int LastShiftedIdRight = 127;
        /// <summary>Right side rotary clockwise / counter-clockwise (firmware IDs 42-43).</summary>
        public const int RightRotaryEncoderCw = 42;
        /// <summary>
        /// 42 and 43 also lie inside the right-side position range 42-53, so IsRotaryPosition and
        /// IsOwnRotaryPosition(id, false) return true for them.
        /// </summary>
        public const int RightRotaryEncoderCcw = 43;
        /// <summary>
        /// Boundary between the sides: 30-41 holds the left 12 positions and 42-53 the right 12.
        /// </summary>
        public const int LastLeftRotaryPositionInputId = 41;
        public const int FirstEncoderStepInputId = 12;
        /// <summary>
        /// GetEncoderInputs uses only 12-19 of this range, but 20-23 still count as encoder steps.
        /// </summary>
        public const int LastEncoderStepInputId = 23;

        public static bool IsEncoderStep(int inputId) =>
            inputId >= FirstEncoderStepInputId && inputId <= LastEncoderStepInputId;

        public static bool IsRotaryPosition(int inputId) =>
            inputId >= FirstRotaryPositionInputId && inputId <= LastRotaryPositionInputId;

        /// <summary>Raw switch positions on this wheel's side only (30-41 left, 42-53 right).</summary>
        public static bool IsOwnRotaryPosition(int inputId, bool isLeft) => isLeft
            ? inputId >= FirstRotaryPositionInputId && inputId <= LastLeftRotaryPositionInputId
            : inputId > LastLeftRotaryPositionInputId && inputId <= LastRotaryPositionInputId;

        /// <summary>
        /// Shifted IDs 80-127 fail this check, since it covers only 0-63.
        /// </summary>
        public static bool IsValidInputId(int inputId) =>
            inputId >= MinInputId && inputId <= MaxInputId;

        /// <summary>Decrease and increase input IDs of the encoder shifted by this mode.</summary>
        public static (int DecreaseInputId, int IncreaseInputId)? GetEncoderInputs(RenvenexRotarySwitchModifierMode mode) => mode switch
        {
            RenvenexRotarySwitchModifierMode.Shift_Encoder_1 => (12, 13),
            RenvenexRotarySwitchModifierMode.Shift_Encoder_2 => (14, 15),
            RenvenexRotarySwitchModifierMode.Shift_Encoder_3 => (16, 17),
            RenvenexRotarySwitchModifierMode.Shift_Encoder_4 => (18, 19),
            _ => null,
        };

        /// <summary>
        /// Scans the four encoder modes for an exact ordered match, so (13, 12) with the ids
        /// swapped returns null. The pairs are distinct, so at most one mode can match.
        /// </summary>
        public static RenvenexRotarySwitchModifierMode? FindEncoderMode(int decreaseInputId, int increaseInputId)
        {
            foreach (var mode in new[]
            {
                RenvenexRotarySwitchModifierMode.Shift_Encoder_1,
                RenvenexRotarySwitchModifierMode.Shift_Encoder_2,
                RenvenexRotarySwitchModifierMode.Shift_Encoder_3,
                RenvenexRotarySwitchModifierMode.Shift_Encoder_4,
            })
            {
                var inputs = GetEncoderInputs(mode);
                if (inputs.HasValue && inputs.Value.DecreaseInputId == decreaseInputId && inputs.Value.IncreaseInputId == increaseInputId)
                    return mode;
            }
            return null;
        }

        /// <summary>Decrease and increase output IDs of the shifted button pair (3 and 9, 4 and 10).</summary>
        public static (int DecreaseOutputId, int IncreaseOutputId)? GetButtonPairOutputIds(RenvenexRotarySwitchModifierMode mode) => mode switch
        {
            RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1 => (3, 9),
            RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2 => (4, 10),
            _ => null,
        };

        public static string GetInputName(int inputId)
        {
            // ID 0 is named directly, without the offset enum lookup.
            if (inputId == MinInputId) return "Button 0";
            // Enum values run one above input IDs, so input 5 is looked up as enum value 6. IDs
            // without a defined member fall back to "Input n".
            var enumId = (RenvenexButtonMappingsByteIndex)(inputId + 1);
            if (Enum.IsDefined(typeof(RenvenexButtonMappingsByteIndex), enumId))
                return RenvenexButtonMappings.GetEnumDescription(enumId);
            return $"Input {inputId}";
        }
    }
}
