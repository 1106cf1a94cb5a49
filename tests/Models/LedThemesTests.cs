/*
 * Tests the static RenvenexLedThemes helpers. They convert between slider values and brightness
 * bytes, and they look up colour tables by theme index and LED count, returning null where no
 * table exists.
 */
using TalvaZo.Renvenex.Models;
using Xunit;

namespace Program.Tests.Models
{
    /// <summary>
    /// Brightness conversions between slider percent and wheel bytes, and theme colour tables.
    /// </summary>
    public class LedThemesTests
    {
        [Fact]
        public void TelemetrySliderMapsPercentToByteWithFloorAndExtendedRange()
        {
            Assert.Equal(168, RenvenexLedThemes.TelemetrySliderExtendedMaximum);
            // Slider values are raised to at least byte 3, so 1 and -20 both give 3. Without
            // extended, 150 stops at 152; only the extended range reaches 255, at 168.
            Assert.Equal(3, RenvenexLedThemes.TelemetrySliderToByte(1));
            Assert.Equal(3, RenvenexLedThemes.TelemetrySliderToByte(-20));
            Assert.Equal(152, RenvenexLedThemes.TelemetrySliderToByte(150));
            Assert.Equal(255, RenvenexLedThemes.TelemetrySliderToByte(168, extended: true));
            // Reading back, byte 3 gives 2, byte 255 gives 168, and the -1 of a short report gives
            // 0.
            Assert.Equal(2, RenvenexLedThemes.TelemetryByteToSlider(3));
            Assert.Equal(168, RenvenexLedThemes.TelemetryByteToSlider(255));
            Assert.Equal(0, RenvenexLedThemes.TelemetryByteToSlider(-1));
        }

        [Theory]
        [InlineData(255, 30, 76)] // 76.5 rounds to even
        [InlineData(255, 0, 3)]
        [InlineData(400, 150, 255)]
        public void StartupBrightnessIsAShareOfTheMasterByte(int master, int percent, int expected)
        {
            // The result is master × percent / 100, held between 3 and 255: 0 % gives 3, and 400 ×
            // 150 % = 600 gives 255.
            Assert.Equal(expected, RenvenexLedThemes.StartupBrightnessByte(master, percent));
        }

        [Fact]
        public void EveryNamedThemeHasAColourRowForEachWidth()
        {
            foreach (var width in new[] { 7, 5, 4 })
            {
                for (int theme = 0; theme < RenvenexLedThemes.Count; theme++)
                {
                    var colors = RenvenexLedThemes.GetColors(theme, width);
                    Assert.Equal((width, width), (colors.Value.Right.Length, colors.Value.Left.Length));
                }
            }
            Assert.Null(RenvenexLedThemes.GetColors(0, 6));
            Assert.Equal(new int[5], RenvenexLedThemes.GetColors(RenvenexLedThemes.LedsOffTheme, 5).Value.Left);
        }

        [Fact]
        public void ProfileColoursAreCutToTheVisibleLeds()
        {
            // Theme 11 for a 7-LED row, with 5 LEDs visible, comes back with 5 colours per side.
            var colors = RenvenexLedThemes.GetProfileColors(11, 7, 5).Value;

            Assert.Equal(new[] { 0xFF3800, 0xFF5E00, 0xFF8400, 0xFFAA00, 0xFFCC00 }, colors.Right);
            Assert.Equal(new[] { 0x0038D0, 0x0068F0, 0x0098FF, 0x00BEFF, 0x4CD8FF }, colors.Left);
            Assert.Null(RenvenexLedThemes.GetProfileColors(RenvenexLedThemes.Count, 7, 7));
            Assert.Equal("Theme 13", RenvenexLedThemes.GetName(13));
        }

        [Fact]
        public void IdlePreviewShiftsAlphaIntoTheRedChannel()
        {
            // Theme 1 at width 4 with 3 shown yields the red levels 0xFF, 0x99 and 0x33. Left and
            // right hold equal values in separate arrays, so changing one leaves the other intact.
            var preview = RenvenexLedThemes.GetIdleAnimationPreview(1, 4, 3).Value;

            Assert.Equal(new[] { 0xFF0000, 0x990000, 0x330000 }, preview.Right);
            Assert.Equal(preview.Right, preview.Left);
            Assert.NotSame(preview.Right, preview.Left);
            Assert.Null(RenvenexLedThemes.GetIdleAnimationPreview(0, 7, 7));
            Assert.Null(RenvenexLedThemes.GetIdleAnimationPreview(1, 5, 5));
        }
    }
}
