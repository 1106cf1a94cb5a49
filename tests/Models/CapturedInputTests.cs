using TalvaZo.Renvenex.Hid;
using Xunit;

namespace Program.Tests.Models
{
    /// <summary>
    /// Learning a custom modifier input: the live output id traced back to an input, or refused.
    /// </summary>
    public class CapturedInputTests
    {
        private const string OtherRotary = "This input is already used by the other rotary switch.";

        /// <summary>
        /// Left dial shifts encoder 1 (inputs 12/13), right dial shifts button pair 1 whose output 3 no
        /// input sends, so the right pair can't be found. Inputs 8 and 9 both send 8.
        /// </summary>
        private static RenvenexHidDevice Device()
        {
            var device = new RenvenexHidDevice(HidConstants.VendorId, HidConstants.ArturaUltimateProductId, "S1", "Ultimate");
            device.ConfigSettings.Bytes = ConfigSettingsTests.Report((5, 5), (6, 3));
            var map = ButtonMappingsTests.FactoryMap();
            map[3 + 1] = 0;
            map[9 + 1] = 8;
            device.ButtonMappings.Bytes = map;
            return device;
        }

        [Theory]
        [InlineData(7, true, -1, 7, null)]
        [InlineData(7, true, 7, -1, "This input is already used to decrease. Please press a different input.")]
        [InlineData(8, true, -1, -1, "This button ID is assigned to several inputs.")]
        [InlineData(70, true, -1, -1, "This input can't be used.")]
        [InlineData(0x51, true, -1, 13, null)] // shifted left output, odd: the increase input of encoder 1
        [InlineData(0x68, true, -1, -1, OtherRotary)] // shifted right output
        [InlineData(0x68, false, -1, -1, "This input can't be detected right now. Please try another input.")]
        [InlineData(12, false, -1, -1, OtherRotary)] // taken by the left dial's pair
        [InlineData(35, true, -1, -1, "Rotary switch positions can't be used.")]
        [InlineData(35, false, -1, -1, "The left rotary switch can't be used as modifier for the right one.")]
        public void ResolvesOrRejectsCapturedOutput(int outputId, bool isLeft, int alreadyChosen, int inputId, string? rejection)
        {
            var captured = Device().ResolveCapturedInput(outputId, isLeft, alreadyChosen);

            Assert.Equal((inputId, rejection, false), (captured.InputId, captured.Rejection, captured.IsOtherRotary));
        }

        [Fact]
        public void LeftDialMayTakeTheRightRotary()
        {
            var captured = Device().ResolveCapturedInput(45, true, -1);

            Assert.Equal((-1, null, true), (captured.InputId, captured.Rejection, captured.IsOtherRotary));
        }
    }
}
