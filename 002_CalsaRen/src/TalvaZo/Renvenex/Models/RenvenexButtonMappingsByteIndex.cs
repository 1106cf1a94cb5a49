/*
 * Each member's value is an index into the button mappings byte array, and its [Description] is
 * the text shown to users through EnumDescriptionTypeConverter. Values run contiguously from 2 to
 * 64, so no member covers indexes 0 and 1. The numbers in the member names do not follow index
 * order, so always go by the assigned value rather than the name.
 */
using TalvaZo.Renvenex.Converters;
using System.ComponentModel;

namespace TalvaZo.Renvenex.Models
{
    /// <summary>
    /// Direct mapping of indexes to RenvenexButtonMappings byte array.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum RenvenexButtonMappingsByteIndex
    {
        // SimHub is unable to handle a TypeConverter plus a field named 'Description', so use [Description] instead.

        [Description("Button 1")]
        SW2 = 2,

        [Description("Button 2")]
        SW3 = 3,

        [Description("Button 3")]
        SW4 = 4,

        [Description("Button 4")]
        SW5 = 5,

        [Description("Button 5")]
        SW6 = 6,

        /// <summary>
        /// SW8 takes index 7 directly after SW6, while SW7 is placed at 26. Plain buttons are
        /// described as their value minus one, so SW8 = 7 is "Button 6".
        /// </summary>
        [Description("Button 6")]
        SW8 = 7,

        [Description("Button 7")]
        SW9 = 8,

        [Description("Button 8")]
        SW10 = 9,

        [Description("Button 9")]
        SW11 = 10,

        [Description("Button 10")]
        SW12 = 11,

        [Description("Button 11")]
        SW13 = 12,

        /// <summary>
        /// Encoders occupy consecutive CCW/CW pairs with CCW first: encoder n CCW is at 11 + 2n, so
        /// encoder 3 CCW is 17. The joystick encoders continue the same pattern at 21 to 24.
        /// </summary>
        [Description("Encoder 1 (CCW)")]
        ENC1_CCW = 13,

        [Description("Encoder 1 (CW)")]
        ENC1_CW = 14,

        [Description("Encoder 2 (CCW)")]
        ENC2_CCW = 15,

        [Description("Encoder 2 (CW)")]
        ENC2_CW = 16,

        [Description("Encoder 3 (CCW)")]
        ENC3_CCW = 17,

        [Description("Encoder 3 (CW)")]
        ENC3_CW = 18,

        [Description("Encoder 4 (CCW)")]
        ENC4_CCW = 19,

        [Description("Encoder 4 (CW)")]
        ENC4_CW = 20,

        [Description("Joystick 1 Encoder (CCW)")]
        JOY1_ENC_CCW = 21,

        [Description("Joystick 1 Encoder (CW)")]
        JOY1_ENC_CW = 22,

        [Description("Joystick 2 Encoder (CCW)")]
        JOY2_ENC_CCW = 23,

        [Description("Joystick 2 Encoder (CW)")]
        JOY2_ENC_CW = 24,

        /// <summary>
        /// Paddles and two extra buttons share indexes 25 to 30. SW7 and SW14 keep the
        /// value-minus-one naming, giving "Button 25" and "Button 27".
        /// </summary>
        [Description("Secondary Paddle Left")]
        PAD_DN_SEC = 25,

        [Description("Button 25")]
        SW7 = 26,

        [Description("Secondary Paddle Right")]
        PAD_UP_SEC = 27,

        [Description("Button 27")]
        SW14 = 28,

        [Description("Shift Paddle Left")]
        PAD_DN_PRIME = 29,

        [Description("Shift Paddle Right")]
        PAD_UP_PRIME = 30,

        /// <summary>
        /// Rotary 1 position n is at index 30 + n, so its twelve positions fill 31 to 42; for
        /// example, Pos. 7 is 37.
        /// </summary>
        [Description("Rotary 1 Pos. 1")]
        ROT1_1 = 31,

        [Description("Rotary 1 Pos. 2")]
        ROT1_2 = 32,

        [Description("Rotary 1 Pos. 3")]
        ROT1_3 = 33,

        [Description("Rotary 1 Pos. 4")]
        ROT1_4 = 34,

        [Description("Rotary 1 Pos. 5")]
        ROT1_5 = 35,

        [Description("Rotary 1 Pos. 6")]
        ROT1_6 = 36,

        [Description("Rotary 1 Pos. 7")]
        ROT1_7 = 37,

        [Description("Rotary 1 Pos. 8")]
        ROT1_8 = 38,

        [Description("Rotary 1 Pos. 9")]
        ROT1_9 = 39,

        [Description("Rotary 1 Pos. 10")]
        ROT1_10 = 40,

        [Description("Rotary 1 Pos. 11")]
        ROT1_11 = 41,

        [Description("Rotary 1 Pos. 12")]
        ROT1_12 = 42,

        /// <summary>
        /// Rotary 2 follows directly: position n is at 42 + n, so Pos. 5 is 47 and Pos. 12 is 54.
        /// </summary>
        [Description("Rotary 2 Pos. 1")]
        ROT2_1 = 43,

        [Description("Rotary 2 Pos. 2")]
        ROT2_2 = 44,

        [Description("Rotary 2 Pos. 3")]
        ROT2_3 = 45,

        [Description("Rotary 2 Pos. 4")]
        ROT2_4 = 46,

        [Description("Rotary 2 Pos. 5")]
        ROT2_5 = 47,

        [Description("Rotary 2 Pos. 6")]
        ROT2_6 = 48,

        [Description("Rotary 2 Pos. 7")]
        ROT2_7 = 49,

        [Description("Rotary 2 Pos. 8")]
        ROT2_8 = 50,

        [Description("Rotary 2 Pos. 9")]
        ROT2_9 = 51,

        [Description("Rotary 2 Pos. 10")]
        ROT2_10 = 52,

        [Description("Rotary 2 Pos. 11")]
        ROT2_11 = 53,

        [Description("Rotary 2 Pos. 12")]
        ROT2_12 = 54,

        /// <summary>
        /// Each joystick uses five consecutive indexes in the order A, B, C, D, PUSH, described as
        /// Up, Left, Down, Right, Push. Joystick 2 starts at 60, five after joystick 1.
        /// </summary>
        [Description("Joystick 1 Up")]
        JOY1_A = 55,

        [Description("Joystick 1 Left")]
        JOY1_B = 56,

        [Description("Joystick 1 Down")]
        JOY1_C = 57,

        [Description("Joystick 1 Right")]
        JOY1_D = 58,

        [Description("Joystick 1 Push")]
        JOY1_PUSH = 59,

        [Description("Joystick 2 Up")]
        JOY2_A = 60,

        [Description("Joystick 2 Left")]
        JOY2_B = 61,

        [Description("Joystick 2 Down")]
        JOY2_C = 62,

        [Description("Joystick 2 Right")]
        JOY2_D = 63,

        [Description("Joystick 2 Push")]
        JOY2_PUSH = 64
    }
}
