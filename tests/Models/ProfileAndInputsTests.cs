/*
 * Tests RenvenexDeviceProfile, which is chosen by USB product id and holds the inputs each model
 * lacks, its names for inputs and modifier modes, and its modifier defaults. Also tests
 * RenvenexModifierInputs, which maps encoder modifier modes to their decrease and increase input
 * ids and tells rotary position inputs apart.
 */
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;
using Xunit;
using Mode = TalvaZo.Renvenex.Models.RenvenexRotarySwitchModifierMode;

namespace Program.Tests.Models
{
    /// <summary>
    /// Device profiles by product id, and the input ids used by rotary modifiers.
    /// </summary>
    public class ProfileAndInputsTests
    {
        [Theory]
        [InlineData(HidConstants.ArturaGt4ProductId, "Artura GT4")]
        [InlineData(HidConstants.ArturaSportProductId, "Artura SPORT")]
        [InlineData(HidConstants.ArturaProProductId, "Artura PRO")]
        [InlineData(HidConstants.ArturaUltimateProductId, "Artura ULTIMATE")]
        [InlineData(HidConstants.AuraGTProductId, "Aura GT")]
        [InlineData(0x1234, "Unknown device")]
        public void ProductIdSelectsProfile(int productId, string name)
        {
            // A product id outside the list falls back to the profile named "Unknown device".
            Assert.Equal(name, RenvenexDeviceProfile.For(productId).Name);
        }

        [Fact]
        public void ProfilesListTheInputsTheirModelLacks()
        {
            var gt4 = RenvenexDeviceProfile.ArturaGt4;
            var aura = RenvenexDeviceProfile.AuraGt;

            // HasInput is false only for ids the profile lists as missing, so the unknown profile
            // reports input 12 as present.
            Assert.Equal((false, false, false, true), (gt4.HasInput(12), gt4.HasInput(20), gt4.HasInput(63), gt4.HasInput(30)));
            Assert.Equal((false, true), (RenvenexDeviceProfile.ArturaSport.HasInput(41), RenvenexDeviceProfile.ArturaSport.HasInput(20)));
            Assert.Equal((false, false, false, true), (aura.HasInput(5), aura.HasInput(15), aura.HasInput(18), aura.HasInput(16)));
            Assert.True(RenvenexDeviceProfile.Unknown.HasInput(12));
        }

        [Fact]
        public void InputNamesUseProfileOverridesThenTheButtonMapNames()
        {
            // A profile's own name comes first: input 16 is "Encoder 2 (CCW)" on the Aura GT but
            // takes the button map name "Encoder 3 (CCW)" on the Artura PRO. An id with no name,
            // such as 64, falls back to "Input " plus the id.
            Assert.Equal("Encoder 2 (CCW)", RenvenexDeviceProfile.AuraGt.GetInputName(16));
            Assert.Equal("Encoder 3 (CCW)", RenvenexDeviceProfile.ArturaPro.GetInputName(16));
            Assert.Equal("Button 0", RenvenexDeviceProfile.ArturaPro.GetInputName(0));
            Assert.Equal("Rotary 1 Pos. 1", RenvenexDeviceProfile.ArturaPro.GetInputName(30));
            Assert.Equal("Secondary Paddle Left", RenvenexDeviceProfile.ArturaPro.GetInputName(24));
            Assert.Equal("Input 64", RenvenexDeviceProfile.ArturaPro.GetInputName(64));
        }

        [Fact]
        public void ModifierLabelsUseProfileThenDescriptionThenMemberName()
        {
            // The Aura GT relabels Shift_Encoder_3 as Encoder 2 and Shift_Button_Pair_2 as Encoder
            // Push; the Artura PRO has no label of its own for Shift_Encoder_3, so the enum
            // description Encoder 3 shows.
            Assert.Equal("Encoder 2", RenvenexDeviceProfile.AuraGt.GetModifierModeLabel(Mode.Shift_Encoder_3));
            Assert.Equal("Encoder Push", RenvenexDeviceProfile.AuraGt.GetModifierModeLabel(Mode.Shift_Button_Pair_2));
            Assert.Equal("Encoder 3", RenvenexDeviceProfile.ArturaPro.GetModifierModeLabel(Mode.Shift_Encoder_3));
            Assert.Equal("None", RenvenexDeviceProfile.ArturaPro.GetModifierModeLabel(Mode.None));
        }

        [Fact]
        public void DeviceConfigTakesModifierDefaultsFromItsProfile()
        {
            Assert.Equal(((Mode?)Mode.Shift_Button_Pair_1, (Mode?)Mode.Shift_Button_Pair_2), RenvenexDeviceProfile.ArturaGt4.ModifierDefaults);
            Assert.Equal(((Mode?)null, (Mode?)null), RenvenexDeviceProfile.ArturaSport.ModifierDefaults);
            // The device builds its ConfigSettings with the Aura GT profile's defaults. Both dials
            // start as encoders (byte 2), so the left dial takes Shift_Encoder_1, and the right
            // dial, switched after it, takes Shift_Encoder_3.
            var device = new RenvenexHidDevice(HidConstants.VendorId, HidConstants.AuraGTProductId, "S1", "Aura");
            device.ConfigSettings.Bytes = ConfigSettingsTests.Report((5, 2), (6, 2));

            device.ConfigSettings.RotarySwitchLeftMode = RenvenexRotarySwitchMode.Modifier;
            device.ConfigSettings.RotarySwitchRightMode = RenvenexRotarySwitchMode.Modifier;

            Assert.Equal((Mode.Shift_Encoder_1, Mode.Shift_Encoder_3),
                (device.ConfigSettings.RotarySwitchLeftModifier, device.ConfigSettings.RotarySwitchRightModifier));
        }

        [Fact]
        public void EveryEncoderModeIsFoundBackFromItsOrderedPair()
        {
            // GetEncoderInputs and FindEncoderMode must round-trip for each encoder mode. The pair
            // is ordered decrease then increase, so 14, 15 finds Shift_Encoder_2 while 15, 14
            // finds nothing.
            foreach (var mode in new[] { Mode.Shift_Encoder_1, Mode.Shift_Encoder_2, Mode.Shift_Encoder_3, Mode.Shift_Encoder_4 })
            {
                var inputs = RenvenexModifierInputs.GetEncoderInputs(mode).Value;
                Assert.Equal(mode, RenvenexModifierInputs.FindEncoderMode(inputs.DecreaseInputId, inputs.IncreaseInputId));
            }
            Assert.Equal(Mode.Shift_Encoder_2, RenvenexModifierInputs.FindEncoderMode(14, 15));
            Assert.Null(RenvenexModifierInputs.FindEncoderMode(15, 14));
            // A button pair mode has no encoder inputs and gives null.
            Assert.Null(RenvenexModifierInputs.GetEncoderInputs(Mode.Shift_Button_Pair_1));
        }

        [Theory]
        [InlineData(29, true, false, false)]
        [InlineData(30, true, true, true)]
        [InlineData(41, false, true, false)]
        [InlineData(42, true, true, false)]
        [InlineData(53, false, true, true)]
        [InlineData(54, false, false, false)]
        public void RotaryPositionsSplitAt41(int inputId, bool isLeft, bool isRotary, bool isOwn)
        {
            // Position inputs run from 30 to 53: 30 to 41 belong to the left dial and 42 to 53 to
            // the right, so 41 is a position but not one of the right dial's own.
            Assert.Equal((isRotary, isOwn),
                (RenvenexModifierInputs.IsRotaryPosition(inputId), RenvenexModifierInputs.IsOwnRotaryPosition(inputId, isLeft)));
        }
    }
}
