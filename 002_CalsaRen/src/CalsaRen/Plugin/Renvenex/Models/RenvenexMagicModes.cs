/*
 * Lists the magic button modes with explicit values 0 to 5, each carrying the [Description] text
 * shown in place of the member name, for example None is displayed as "Normal".
 */
using TalvaZo.Renvenex.Converters;
using System.ComponentModel;

namespace CalsaRen.Plugin.Renvenex.Models
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum RenvenexMagicModes
    {
        [Description("Normal")]
        None = 0,

        [Description("Bitepoint mode")]
        BitePointActive = 1,

        [Description("Calibrate left clutch")]
        Clutch1CalActive = 2,

        [Description("Calibrate right clutch")]
        Clutch2CalActive = 3,

        [Description("Analog axis mode")]
        DualClutchActive = 4,

        [Description("Select paddle mode")]
        ClutchModelPressed = 5
    }
}
