namespace TalvaZo.Renvenex.Models
{
    /// <summary>
    /// Brightness limits of the SimHub LED profile that drives the wheel's LEDs.
    /// </summary>
    public static class ProfileLedManager
    {
        /// <summary>
        /// Profile blink intensity bytes run from 153 up to this value (about 168 % on the slider).
        /// </summary>
        public const int MaxActiveBrightnessByte = 255;
    }
}
