/*
 * Defines preset LED colour themes and idle animations, and converts brightness slider percentages
 * to and from brightness bytes. A theme id is both an index into Names and a row index in each
 * per-width colour table. GetColors parses one row into right and left int arrays, and
 * GetProfileColors bounds the id and trims those arrays to the visible LEDs. Idle animation
 * previews come from a separate alpha table shifted into the top byte of an RRGGBB value. The
 * brightness helpers clamp their inputs, scale by 152/100 and floor the result at
 * RenvenexConfigSettings.MinLedBrightnessByte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TalvaZo.Renvenex.Models
{
    /// <summary>
    /// Preset LED colour themes and idle animations, plus conversions between brightness
    /// slider percentages and the brightness bytes sent to the wheel.
    /// </summary>
    public static class RenvenexLedThemes
    {
        /// <summary>
        /// Full-byte brightness. It is also the upper clamp applied by TelemetrySliderToByte and to
        /// the master byte in StartupBrightnessByte.
        /// </summary>
        public const int DefaultButtonBrightness = 255;
        /// <summary>
        /// Equals StartupBrightnessByte(255, 30): 255 × 30 / 100 = 76.5, which Math.Round's default
        /// round-half-to-even turns into 76.
        /// </summary>
        public const int DefaultButtonStartupBrightness = 76;
        public const int DefaultTelemetryBrightness = 152;
        /// <summary>
        /// Theme ids index Names, so 0 is "CalsaRen" and 1 (LedsOffTheme) is "LEDs off", whose rows
        /// in every colour table are all 000000.
        /// </summary>
        public const int DefaultTheme = 0;
        public const int LedsOffTheme = 1;
        /// <summary>Slider uses firmware preset-colour alpha bytes 3-152.
        /// Profile blink intensity
        /// values continue 153-255 at higher levels.</summary>
        public const int MaxTelemetryBrightnessByte = 152;
        /// <summary>
        /// Slider percent that maps to MaxTelemetryBrightnessByte; both conversions divide by it to
        /// express a percent as a fraction of 152.
        /// </summary>
        public const int TelemetrySliderNormalMaximum = 100;
        /// <summary>Upper slider percent for profile LED blink intensity bytes 153-255 (about 168%).</summary>
        public static readonly int TelemetrySliderExtendedMaximum =
            (int)Math.Round((ProfileLedManager.MaxActiveBrightnessByte - MaxTelemetryBrightnessByte)
                * (double)TelemetrySliderNormalMaximum / MaxTelemetryBrightnessByte) + TelemetrySliderNormalMaximum;

        /// <summary>
        /// Position in this list is the theme id used by GetName, GetColors and the profile
        /// helpers, so reordering it changes which colour row each name gets.
        /// </summary>
        public static readonly IReadOnlyList<string> Names = new[]
        {
            "CalsaRen", "LEDs off", "VSR", "Spectrum", "Coral Blaze", "Glacier", "Jade Trail",
            "Molten", "Nebula", "Vapour", "Abyss", "Split Ember", "Drift",
        };

        public const int DefaultProfileTheme = 0;
        public const int DefaultProfileBrightness = 30;
        /// <summary>
        /// Index into IdleAnimationNames, so the default idle animation is "Heartbeat".
        /// </summary>
        public const int DefaultIdleAnimation = 1;
        public const int DefaultIdleAnimationBrightness = 100;

        /// <summary>
        /// Index 0 is "None"; only ids 1 and 2 are keys of IdleAnimationPreviewAlpha, so only those
        /// animations have previews.
        /// </summary>
        public static readonly IReadOnlyList<string> IdleAnimationNames = new[] { "None", "Heartbeat", "Moving dot" };

        /// <summary>
        /// Clamps percent to 1..maxPercent, scales it by 152/100 and rounds, then bounds the byte
        /// between MinLedBrightnessByte and 255. For example, 50 gives 76 and 100 gives 152. With
        /// extended false, 150 is clamped to 100 and gives 152; with extended true, 168 gives
        /// 255.36, which rounds to 255. Zero or negative input is raised to 1, which gives 2 before
        /// the minimum floor is applied.
        /// </summary>
        public static int TelemetrySliderToByte(int percent, bool extended = false)
        {
            // The extended limit is round((ProfileLedManager.MaxActiveBrightnessByte − 152) × 100
            // / 152) + 100; for a maximum byte of 255 that is round(67.76) + 100 = 168.
            int maxPercent = extended ? TelemetrySliderExtendedMaximum : TelemetrySliderNormalMaximum;
            int clamped = Math.Max(1, Math.Min(maxPercent, percent));
            int asByte = (int)Math.Round(clamped * MaxTelemetryBrightnessByte / (double)TelemetrySliderNormalMaximum);
            return Math.Max(RenvenexConfigSettings.MinLedBrightnessByte,
                Math.Min(DefaultButtonBrightness, asByte));
        }

        /// <summary>
        /// Inverse of TelemetrySliderToByte: byte × 100 / 152, rounded, with no upper clamp. So 76
        /// gives 50, 152 gives 100 and 255 gives 168, while negative bytes return 0.
        /// </summary>
        public static int TelemetryByteToSlider(int byteValue)
        {
            if (byteValue < 0) return 0;
            return (int)Math.Round(byteValue * (double)TelemetrySliderNormalMaximum / MaxTelemetryBrightnessByte);
        }

        /// <summary>
        /// Scales the master byte (clamped to 0-255) by an idle percent (clamped to 0-100) and
        /// rounds half to even. It never returns less than MinLedBrightnessByte, even when master
        /// or percent is 0. For example, 200 and 50 give 100, and 255 and 150 clamp the percent to
        /// 100 and give 255.
        /// </summary>
        public static int StartupBrightnessByte(int masterByte, int idlePercent)
        {
            int master = Math.Max(0, Math.Min(DefaultButtonBrightness, masterByte));
            int percent = Math.Max(0, Math.Min(100, idlePercent));
            return Math.Max(RenvenexConfigSettings.MinLedBrightnessByte,
                (int)Math.Round(master * percent / 100.0));
        }

        /// <summary>
        /// The theme count comes from Names, not from the colour tables, so an id can pass this
        /// bound and still get null from GetColors for a width that has no table.
        /// </summary>
        public static int Count => Names.Count;

        public static IReadOnlyList<string> ProfileThemeNames => Names;

        public static int ProfileThemeCount => ProfileThemeNames.Count;

        public static string GetProfileThemeName(int themeId) => GetName(themeId);

        /// <summary>Colours for an active-profile theme, cut to the visible LEDs per side,
        /// or null when no colour table exists for the profile width.</summary>
        public static (int[] Right, int[] Left)? GetProfileColors(int themeId, int profileLedsPerSide, int visibleLedsPerSide)
        {
            // Checks the id against Names first; GetColors then returns null for any width other
            // than 7, 5 or 4.
            if (themeId < 0 || themeId >= Count) return null;
            var colors = GetColors(themeId, profileLedsPerSide);
            if (colors == null) return null;
            // Trims the row for profileLedsPerSide rather than switching to the narrower table, so
            // a 7-LED profile shown on 5 LEDs gets the first five 7-LED colours. A zero or
            // negative visible count yields empty arrays.
            int visible = Math.Min(visibleLedsPerSide, profileLedsPerSide);
            return (colors.Value.Right.Take(visible).ToArray(), colors.Value.Left.Take(visible).ToArray());
        }

        /// <summary>Number of idle animations (0 = none).</summary>
        public static int IdleAnimationCount => IdleAnimationNames.Count;

        public static string GetIdleAnimationName(int animationId)
        {
            if (animationId < 0 || animationId >= IdleAnimationNames.Count) return $"Animation {animationId}";
            return IdleAnimationNames[animationId];
        }

        // Alpha-only preview pips for each idle animation, keyed by LEDs per side.
        private static readonly Dictionary<int, Dictionary<int, int[]>> IdleAnimationPreviewAlpha =
            new Dictionary<int, Dictionary<int, int[]>>
            {
                // Heartbeat
                [1] = new Dictionary<int, int[]>
                {
                    [7] = new[] { 255, 204, 153, 102, 51, 0, 102 },
                    [4] = new[] { 255, 153, 51, 102 },
                },
                // Moving dot
                [2] = new Dictionary<int, int[]>
                {
                    [7] = new[] { 0, 0, 255, 128, 64, 0, 0 },
                    [4] = new[] { 0, 255, 128, 64 },
                },
            };

        /// <summary>Alpha pip array for an animation preview, or null if not defined for this slice.</summary>
        public static (int[] Right, int[] Left)? GetIdleAnimationPreview(int animationId, int profileLedsPerSide, int visibleLedsPerSide)
        {
            // Only animation ids 1 and 2 and widths 7 and 4 have alpha rows, so "None" or a 5-LED
            // profile returns null even though GetColors covers 5 LEDs. For example, alpha 128
            // becomes 0x800000.
            if (!IdleAnimationPreviewAlpha.TryGetValue(animationId, out var bySlice)) return null;
            if (!bySlice.TryGetValue(profileLedsPerSide, out var alphas)) return null;
            int visible = Math.Min(visibleLedsPerSide, profileLedsPerSide);
            // Shift alpha into the colour channel's high byte: [00 alpha] → [alpha 00 00].
            int[] pips = alphas.Take(visible).Select(a => a << 16).ToArray();
            // The second ToArray copies the pips, so right and left are separate arrays and
            // editing one side does not alter the other.
            return (pips, pips.ToArray());
        }

        // One string per theme, keyed by LEDs per side: hex RRGGBB colours for the right side,
        // then '|' and the colours for the left side.
        private static readonly Dictionary<int, string[]> Colors = new Dictionary<int, string[]>
        {
            [7] = new[]
            {
                "00FFFF,2BD4E5,56A9CA,7E7EB0,A95698,D42B7E,FF0063|00FFFF,2BD4E5,56A9CA,7E7EB0,A95698,D42B7E,FF0063",
                "000000,000000,000000,000000,000000,000000,000000|000000,000000,000000,000000,000000,000000,000000",
                "000062,000062,000062,FF9106,757575,FF0C00,FF0C00|000062,000062,000062,FF9106,757575,FF0C00,FF0C00",
                "FF0024,FF0000,FF3C00,AAFF00,0FFF00,00FFFF,4400D2|FF0024,FF0000,FF3C00,AAFF00,0FFF00,00FFFF,4400D2",
                "FFB000,FF7D00,FF4B19,FF3E58,F02076,D41C93,B300AB|FFB000,FF7D00,FF4B19,FF3E58,F02076,D41C93,B300AB",
                "FFFFFF,DFF5FF,BAEAFF,8FDCFF,5FC9FA,2FB0EC,0090D8|FFFFFF,DFF5FF,BAEAFF,8FDCFF,5FC9FA,2FB0EC,0090D8",
                "00C8B4,10D488,28DE5C,46E838,6BF01E,96F61C,C4FF00|00C8B4,10D488,28DE5C,46E838,6BF01E,96F61C,C4FF00",
                "FFEB00,FFD000,FFA000,FF7000,FF4200,E81C00,C00018|FFEB00,FFD000,FFA000,FF7000,FF4200,E81C00,C00018",
                "6A3CC4,6350C0,5C64B8,5578AC,4A8C9C,3CA088,2AB470|6A3CC4,6350C0,5C64B8,5578AC,4A8C9C,3CA088,2AB470",
                "FF0098,D700C8,A00AF5,643CFF,3A7CFF,16BEF0,18E8C0|FF0098,D700C8,A00AF5,643CFF,3A7CFF,16BEF0,18E8C0",
                "00FFC8,00E6DC,00C8F0,0096FF,0064FF,0037DC,0A00A0|00FFC8,00E6DC,00C8F0,0096FF,0064FF,0037DC,0A00A0",
                "FF3800,FF5E00,FF8400,FFAA00,FFCC00,FFE45A,FFF2B0|0038D0,0068F0,0098FF,00BEFF,4CD8FF,A0EEFF,E8FEFF",
                "00FFD0,00F0E0,00DCF0,00C4FF,00A8FF,0088FF,0068FF|2510FF,4614FF,6516FF,8418FF,A814F0,CC10D8,E820B4",
            },
            // 5-LED sides.
            [5] = new[]
            {
                "00FFFF,2BD4E5,56A9CA,7E7EB0,A95698|00FFFF,2BD4E5,56A9CA,7E7EB0,A95698",
                "000000,000000,000000,000000,000000|000000,000000,000000,000000,000000",
                "000062,000062,FF9106,757575,FF0C00|000062,000062,FF9106,757575,FF0C00",
                "FF0024,FF3C00,0FFF00,00FFFF,4400D2|FF0024,FF3C00,0FFF00,00FFFF,4400D2",
                "FFB000,FF640C,FF3E58,E21E84,B300AB|FFB000,FF640C,FF3E58,E21E84,B300AB",
                "FFFFFF,BFE3F5,80C8EC,40ACE2,0090D8|FFFFFF,BFE3F5,80C8EC,40ACE2,0090D8",
                "00C8B4,31D687,62E45A,93F12D,C4FF00|00C8B4,31D687,62E45A,93F12D,C4FF00",
                "FFEB00,FFB800,FF7000,F32F00,C00018|FFEB00,FFB800,FF7000,F32F00,C00018",
                "6A3CC4,5A5AAF,4A789A,3A9685,2AB470|6A3CC4,5A5AAF,4A789A,3A9685,2AB470",
                "FF0098,BC05DF,643CFF,289DF8,18E8C0|FF0098,BC05DF,643CFF,289DF8,18E8C0",
                "00FFC8,00D7E6,0096FF,004EEE,0A00A0|00FFC8,00D7E6,0096FF,004EEE,0A00A0",
                "FF3800,FF7000,FFAA00,FFD800,FFF2B0|0038D0,0098FF,00BEFF,4CD8FF,E8FEFF",
                "00FFD0,00DCF0,00C4FF,00A8FF,0068FF|2510FF,5615FF,8418FF,BA12E4,E820B4",
            },
            [4] = new[]
            {
                "00FFFF,55AACB,AA5597,FF0063|00FFFF,55AACB,AA5597,FF0063",
                "000000,000000,000000,000000|000000,000000,000000,000000",
                "000062,000062,FF9106,FF0C00|000062,000062,FF9106,FF0C00",
                "FF0024,AAFF00,00FFFF,4400D2|FF0024,AAFF00,00FFFF,4400D2",
                "FFB000,FF4B19,F02076,B300AB|FFB000,FF4B19,F02076,B300AB",
                "FFFFFF,AADAF2,55B5E5,0090D8|FFFFFF,AADAF2,55B5E5,0090D8",
                "00C8B4,41DA78,83ED3C,C4FF00|00C8B4,41DA78,83ED3C,C4FF00",
                "FFEB00,FFA000,FF4200,C00018|FFEB00,FFA000,FF4200,C00018",
                "6A3CC4,5564A8,3F8C8C,2AB470|6A3CC4,5564A8,3F8C8C,2AB470",
                "FF0098,A00AF5,3A7CFF,18E8C0|FF0098,A00AF5,3A7CFF,18E8C0",
                "00FFC8,00C8F0,0064FF,0A00A0|00FFC8,00C8F0,0064FF,0A00A0",
                "FF3800,FF8400,FFCC00,FFF2B0|0038D0,0098FF,4CD8FF,E8FEFF",
                "00FFD0,00DCF0,00A8FF,0068FF|2510FF,6516FF,A814F0,E820B4",
            },
        };

        /// <summary>
        /// Falls back to "Theme n" for negative or too-large ids; with the 13 names listed, 13
        /// gives "Theme 13".
        /// </summary>
        public static string GetName(int themeId)
        {
            if (themeId < 0 || themeId >= Names.Count) return $"Theme {themeId}";
            return Names[themeId];
        }

        /// <summary>Right then left side colours, or null when no colour table exists for
        /// this theme and LED count (tables exist for 7, 5 and 4 LEDs per side).</summary>
        public static (int[] Right, int[] Left)? GetColors(int themeId, int ledsPerSide)
        {
            // The width lookup runs first and the id is bounded by that table's row count; the ||
            // short-circuit means themes is only read after TryGetValue succeeds.
            if (!Colors.TryGetValue(ledsPerSide, out var themes) || themeId < 0 || themeId >= themes.Length) return null;
            // Index 0 of the split is the right side and index 1 the left, matching the tuple
            // order (Right, Left).
            var sides = themes[themeId].Split('|');
            return (Parse(sides[0]), Parse(sides[1]));
        }

        /// <summary>
        /// Each comma-separated hex value becomes one int, so "FF0063" gives 0xFF0063 = 16711779
        /// and "000000" gives 0. The invariant culture keeps parsing independent of the machine's
        /// locale.
        /// </summary>
        private static int[] Parse(string side) => side.Split(',')
            .Select(h => int.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
    }
}
