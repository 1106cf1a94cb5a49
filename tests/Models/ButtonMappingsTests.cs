/*
 * Builds RenvenexButtonMappings from a factory map plus a config whose bytes 5 and 6 set the left
 * and right dial modes. It then checks the message and IsValid that validation yields. Validation
 * runs on Validate, on assigning ConfigSettings and on each SetValueForByteIndex. Edits write into
 * the array passed in and mark the map dirty until ClearDirtyFlag or a new Bytes assignment.
 */
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;
using Xunit;
using Index = TalvaZo.Renvenex.Models.RenvenexButtonMappingsByteIndex;

namespace Program.Tests.Models
{
    /// <summary>
    /// Button map validation against the rotary modifiers, and the dirty state of edits.
    /// </summary>
    public class ButtonMappingsTests
    {
        /// <summary>Factory map: the byte at inputId + 1 holds inputId, so every input sends its own id.</summary>
        internal static byte[] FactoryMap()
        {
            var bytes = new byte[65];
            bytes[1] = HidConstants.ButtonMappingsReadFeatureId;
            for (int inputId = 1; inputId <= RenvenexModifierInputs.MaxInputId; inputId++)
            {
                bytes[inputId + 1] = (byte)inputId;
            }
            return bytes;
        }

        /// <summary>
        /// Only the two mode bytes are set, and the settings' other constructor arguments are null.
        /// </summary>
        private static RenvenexConfigSettings Config(int leftMode, int rightMode) =>
            new RenvenexConfigSettings(ConfigSettingsTests.Report((5, leftMode), (6, rightMode)), null, null);

        [Theory]
        [InlineData(3, 2, 70, "Button 5 can't be the same as Button 3 (70)")] // left shifts button pair 1: SW4 and SW11
        [InlineData(2, 4, 71, "Button 5 can't be the same as Button 10 (71)")] // right shifts button pair 2: SW5 and SW12
        [InlineData(2, 2, 70, "")] // no button pair modifier: clashes don't matter
        public void ButtonPairMustBeUniqueOnlyWhileAModifierShiftsIt(int leftMode, int rightMode, int sw6Value, string message)
        {
            var bytes = FactoryMap();
            // SW4 and SW12 get 70 and 71, so that SW6 can clash with a member of pair 1 (SW4) or
            // of pair 2 (SW12).
            bytes[(int)Index.SW4] = 70;
            bytes[(int)Index.SW12] = 71;
            bytes[(int)Index.SW6] = (byte)sw6Value;
            var mappings = new RenvenexButtonMappings(bytes, null);

            // Assigning ConfigSettings revalidates without a Validate call.
            mappings.ConfigSettings = Config(leftMode, rightMode);

            Assert.Equal(message, mappings.InvalidButtonMessage);
            Assert.Equal(message == "", mappings.IsValid);
        }

        [Fact]
        public void PairPartnersHoldingTheSameValueAreBothReported()
        {
            var bytes = FactoryMap();
            bytes[(int)Index.SW4] = 70;
            bytes[(int)Index.SW11] = 70;
            var mappings = new RenvenexButtonMappings(bytes, Config(3, 2));

            mappings.Validate();

            // Each partner reports the other, and the two sentences are joined by " and ".
            Assert.Equal("Button 3 can't be the same as Button 9 (70) and Button 9 can't be the same as Button 3 (70)",
                mappings.InvalidButtonMessage);
        }

        [Fact]
        public void MissingConfigOrMapIsInvalidWithoutMessage()
        {
            // No config is given, so validation fails without naming any button.
            var mappings = new RenvenexButtonMappings(FactoryMap(), null);

            mappings.Validate();

            Assert.False(mappings.IsValid);
            Assert.Equal("", mappings.InvalidButtonMessage);
        }

        [Fact]
        public void EditingRevalidatesAndMarksDirtyUntilClearedOrReloaded()
        {
            var bytes = FactoryMap();
            var mappings = new RenvenexButtonMappings(bytes, Config(3, 2));

            // SW6 takes SW4's value 3; 300 keeps only its low byte, 44.
            mappings.SetValueForByteIndex(Index.SW6, 3);
            mappings.SetValueForByteIndex(Index.SW8, 300);

            Assert.True(mappings.IsDirty);
            Assert.False(mappings.IsValid);
            // The edit lands in the caller's array, so the mappings work on that array itself.
            Assert.Equal(44, bytes[(int)Index.SW8]);
            mappings.ClearDirtyFlag();
            Assert.False(mappings.IsDirty);

            mappings.SetValueForByteIndex(Index.SW6, 5);
            // Moving SW6 off 3 removes its clash with SW4, and the map is valid again.
            Assert.True(mappings.IsValid);
            // Loading a new map clears the dirty flag that the last edit set.
            mappings.Bytes = FactoryMap();
            Assert.False(mappings.IsDirty);
        }
    }
}
