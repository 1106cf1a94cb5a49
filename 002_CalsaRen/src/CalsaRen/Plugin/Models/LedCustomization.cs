/*
 * Plain settings object for button and telemetry LED customization: two theme selections, an idle
 * animation, a startup flag and brightness values for the game-not-running and game-running
 * states. Themes start at 0, the other button values start from RenvenexLedThemes defaults, and
 * telemetry brightnesses start at 100 for shift flash and warning and 30 for rev and info.
 */
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Plugin.Models
{
    /// <summary>
    /// Holds the user's button and telemetry LED customization settings.
    /// </summary>
    internal class LedCustomization
    {
        public int ButtonLedsGameNotRunningTheme { get; set; }

        public int ButtonLedsGameRunningTheme { get; set; }

        public int ButtonLedsGameNotRunningBrightness { get; set; } = RenvenexLedThemes.DefaultProfileBrightness;

        public bool ButtonLedsShowThemeAtStartup { get; set; } = true;

        public int ButtonLedsGameNotRunningAnimation { get; set; } = RenvenexLedThemes.DefaultIdleAnimation;

        public int ButtonLedsGameNotRunningAnimationBrightness { get; set; } = RenvenexLedThemes.DefaultIdleAnimationBrightness;

        public int ButtonLedsGameRunningBrightness { get; set; } = RenvenexLedThemes.DefaultProfileBrightness;

        public int TelemetryLedsShiftFlashBrightness { get; set; } = 100;

        public int TelemetryLedsRevBrightness { get; set; } = 30;

        public int TelemetryLedsInfoBrightness { get; set; } = 30;

        public int TelemetryLedsWarningBrightness { get; set; } = 100;
    }
}
