/*
 * Lists three analog axis choices, numbered 0, 1 and 2 by default.
 */
namespace TalvaZo.Renvenex.Models
{
    public enum RenvenexAnalogAxis
    {
        Throttle_And_Brake,
        
        Dual_Master_Left,

        Dual_Master_Right
    }
}
