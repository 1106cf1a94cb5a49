/*
 * Defines the option sets for a device's rotary switches and clutch linearity curves, plus the
 * byte positions where each setting sits in the device configuration data. Every member is given
 * an explicit number rather than a positional one, so reordering members leaves their values
 * unchanged. The modifier and linearity enums also carry Description text and name
 * EnumDescriptionTypeConverter as their converter.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text;
using TalvaZo.Renvenex.Converters;
using Newtonsoft.Json;

namespace TalvaZo.Renvenex.Models
{
    public enum RenvenexRotarySwitchMode
    {
        /// <summary>
        /// Numbering is not contiguous: Encoder is 2, while Modifier and Positional are 100 and
        /// 101.
        /// </summary>
        Encoder = 0x02,
        Modifier = 100,
        Positional = 101
    }

    public enum RenvenexRotarySwitchTriggerMode
    {
        Permanent = 0x00,
        Pulsed = 0x01,
    }

    /// <summary>
    /// Values are written in hex for 3 to 9 and in decimal for Custom at 10, so together they run
    /// from 3 through 10 without gaps.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum RenvenexRotarySwitchModifierMode
    {
        [Description("Button Pair 1")]
        Shift_Button_Pair_1 = 0x03,
        [Description("Button Pair 2")]
        Shift_Button_Pair_2 = 0x04,

        [Description("Encoder 1")]
        Shift_Encoder_1 = 0x05,
        [Description("Encoder 2")]
        Shift_Encoder_2 = 0x06,
        [Description("Encoder 3")]
        Shift_Encoder_3 = 0x07,
        [Description("Encoder 4")]
        Shift_Encoder_4 = 0x08,
        [Description("Other Rotary")]
        Shift_Other_Rotary = 0x09,
        [Description("Custom")]
        Custom = 10,
        /// <summary>
        /// None has an empty description and a value of 300, which is beyond what a single byte can
        /// hold.
        /// </summary>
        [Description("")]
        None = 300

    }

    /// <summary>
    /// Values start at 1, so 0 matches no member.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum RenvenexLinearityMode
    {
        [Description("Pro/Degressive")]
        Pro_Degressive = 0x01,
        [Description("S Curve")]
        S_Curve = 0x02,
        [Description("Custom Curve")]
        Custom_Curve = 0x03
    }

    /// <summary>
    /// Byte offsets into the device configuration data. Each right-clutch field sits 19 bytes after
    /// its left-clutch twin, e.g. LinearityCurve 8 + 19 = 27 and CustomCurve_Value10 26 + 19 = 45,
    /// so both blocks must change together.
    /// </summary>
    internal enum RenvenexConfigSettingsByteIndex
    {
        /// <summary>
        /// Indices 0, 1 and 4 have no named setting.
        /// </summary>
        Pedal_Reverse_Flags = 2,
        Dual_Clutch_Bite_Point = 3,
        RotarySwitchLeft_Mode = 5,
        RotarySwitchRight_Mode = 6,

        Encoder_Pulse_Width = 7,

        ClutchLeft_LinearityCurve = 8,
        ClutchLeft_LinearityCurveSetting = 9,

        /// <summary>
        /// The max and min calibration entries are two apart, leaving 11 and 13 unnamed; the
        /// right-clutch pair at 29 and 31 keeps the same spacing.
        /// </summary>
        ClutchLeft_SetMaxCalibrationAdc = 10,

        ClutchLeft_SetMinCalibrationAdc = 12,

        ClutchLeft_CalibrationDeadzoneHigh = 14,
        ClutchLeft_CalibrationDeadzoneLow = 15,

        ClutchLeft_CustomCurveLinearityStartFlag = 16,
        ClutchLeft_CustomCurve_Value1 = 17,
        ClutchLeft_CustomCurve_Value2 = 18,
        ClutchLeft_CustomCurve_Value3 = 19,
        ClutchLeft_CustomCurve_Value4 = 20,
        ClutchLeft_CustomCurve_Value5 = 21,
        ClutchLeft_CustomCurve_Value6 = 22,
        ClutchLeft_CustomCurve_Value7 = 23,
        ClutchLeft_CustomCurve_Value8 = 24,
        ClutchLeft_CustomCurve_Value9 = 25,
        ClutchLeft_CustomCurve_Value10 = 26,

        ClutchRight_LinearityCurve = 27,
        ClutchRight_LinearityCurveSetting = 28,
        
        ClutchRight_SetMaxCalibrationAdc = 29,

        ClutchRight_SetMinCalibrationAdc = 31,

        ClutchRight_CalibrationDeadzoneHigh = 33,
        ClutchRight_CalibrationDeadzoneLow = 34,

        ClutchRight_CustomCurveLinearityStartFlag = 35,
        ClutchRight_CustomCurve_Value1 = 36,
        ClutchRight_CustomCurve_Value2 = 37,
        ClutchRight_CustomCurve_Value3 = 38,
        ClutchRight_CustomCurve_Value4 = 39,
        ClutchRight_CustomCurve_Value5 = 40,
        ClutchRight_CustomCurve_Value6 = 41,
        ClutchRight_CustomCurve_Value7 = 42,
        ClutchRight_CustomCurve_Value8 = 43,
        ClutchRight_CustomCurve_Value9 = 44,
        ClutchRight_CustomCurve_Value10 = 45,

        /// <summary>
        /// These settings are not tied to either clutch and start directly after the right-clutch
        /// block, which ends at 45.
        /// </summary>
        Button_Brightness = 46,
        Button_Init_Brightness = 47,
        Dash_Brightness = 48,

        Startup_Leds_Profile = 49,

        /// <summary>
        /// Each rotary switch gets two consecutive custom-input bytes: left at 50 and 51, right at
        /// 52 and 53.
        /// </summary>
        RotarySwitchLeft_CustomIn1 = 50,
        RotarySwitchLeft_CustomIn2 = 51,
        RotarySwitchRight_CustomIn1 = 52,
        RotarySwitchRight_CustomIn2 = 53,

    }
}
