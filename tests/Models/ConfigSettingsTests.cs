/*
 * Tests RenvenexConfigSettings as a view over one config report byte array. Each property decodes
 * its bytes on read, and each setter clamps its value and writes it back into the same array the
 * test still holds, which is why assertions can inspect that array right after setting properties.
 * Report builds the array with chosen bytes, and Settings wraps it with Shift_Encoder_2 and
 * Shift_Encoder_4 as the two modifier defaults, which the default-selection test relies on. Other
 * tests check which changes raise PropertyChanged, what replacing the whole report announces, how
 * short reports behave and how the custom rotary pair is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;
using Xunit;
using Mode = TalvaZo.Renvenex.Models.RenvenexRotarySwitchModifierMode;

namespace Program.Tests.Models
{
    /// <summary>
    /// Config report decoding and encoding. Indexes are the wire layout: report id at 0, feature id at 1.
    /// </summary>
    public class ConfigSettingsTests
    {
        /// <summary>A 54-byte config report as stored for writing (feature id 4), with the given fields set.</summary>
        internal static byte[] Report(params (int Index, int Value)[] fields)
        {
            // Index 0 stays 0 and index 1 holds the write feature id; every other byte is zero
            // unless a field sets it. Values are cast to byte, so anything above 255 keeps only
            // its low byte.
            var bytes = new byte[54];
            bytes[1] = HidConstants.ConfigSettingsWriteFeatureId;
            foreach (var f in fields)
            {
                bytes[f.Index] = (byte)f.Value;
            }
            return bytes;
        }

        /// <summary>
        /// Shift_Encoder_2 is passed first and Shift_Encoder_4 second;
        /// ModifierModeWritesTheFirstDefaultTheOtherDialLeavesFree shows them tried in that order.
        /// </summary>
        private static RenvenexConfigSettings Settings(byte[] bytes) =>
            new RenvenexConfigSettings(bytes, Mode.Shift_Encoder_2, Mode.Shift_Encoder_4);

        [Fact]
        public void DecodesEveryFieldFromItsReportBytes()
        {
            // Two-byte fields are little-endian: bytes 3 and 4 give 0x01F4 = 500, read as a bite
            // point of 50.0, and bytes 10 and 11 give 0xFFFF = 65535, which divided by 655.35 is
            // 100.0 %. Bytes 14 = 12 and 15 = 7 are tenths, giving deadzones of 1.2 and 0.7.
            var bytes = Report((2, 2), (3, 0xF4), (4, 0x01), (5, 2), (6, 4), (7, 30),
                (8, 3), (9, 12), (10, 0xFF), (11, 0xFF), (12, 0xF4), (13, 0x01), (14, 12), (15, 7),
                (27, 1), (28, 2), (29, 0xFF), (30, 0x7F), (33, 255),
                (46, 200), (47, 76), (48, 152), (49, 11), (50, 20), (51, 21), (52, 40), (53, 41));
            // Left curve points fill bytes 16 to 26 and right ones fill 35 to 45; the right values
            // 101 to 110 come back unchanged, so reading a curve does not cap it at 100.
            for (int i = 0; i < 11; i++)
            {
                bytes[16 + i] = (byte)(i * 10);
                bytes[35 + i] = (byte)(100 + i);
            }
            var s = Settings(bytes);

            Assert.Equal(RenvenexAnalogAxis.Dual_Master_Right, s.AnalogAxisMode);
            Assert.Equal(50.0, s.DualClutchBitePoint);
            Assert.Equal(RenvenexRotarySwitchMode.Encoder, s.RotarySwitchLeftMode);
            Assert.Equal((RenvenexRotarySwitchMode.Modifier, Mode.Shift_Button_Pair_2), (s.RotarySwitchRightMode, s.RotarySwitchRightModifier));
            Assert.Equal(30, s.EncoderPulseWidth);
            // Left clutch: stored setting 12 clamps to 5; 0x01F4 = 500 / 655.35 rounds to 0.8 %.
            Assert.Equal((RenvenexLinearityMode.Custom_Curve, 5), (s.ClutchLeftLinearityMode, s.ClutchLeftLinearitySetting));
            Assert.Equal((100.0, 0.8), (s.ClutchLeftCalibrationMax, s.ClutchLeftCalibrationMin));
            Assert.Equal((1.2, 0.7), (s.ClutchLeftDeadzoneHigh, s.ClutchLeftDeadzoneLow));
            Assert.Equal(new double[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 }, s.ClutchLeftCustomCurve);
            // Right clutch: 0x7FFF = 32767 reads 49.9992, rounded to 50.0.
            Assert.Equal((RenvenexLinearityMode.Pro_Degressive, -3), (s.ClutchRightLinearityMode, s.ClutchRightLinearitySetting));
            Assert.Equal((50.0, 0.0), (s.ClutchRightCalibrationMax, s.ClutchRightCalibrationMin));
            Assert.Equal((25.5, 0.0), (s.ClutchRightDeadzoneHigh, s.ClutchRightDeadzoneLow));
            Assert.Equal(new double[] { 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110 }, s.ClutchRightCustomCurve);
            Assert.Equal((200, 76, 152, 11), (s.ButtonLedBrightness, s.ButtonLedStartupBrightness, s.TelemetryLedBrightness, s.StartupLedTheme));
            Assert.Equal((20, 21, 40, 41), (s.RotarySwitchLeftCustomDecrease, s.RotarySwitchLeftCustomIncrease,
                s.RotarySwitchRightCustomDecrease, s.RotarySwitchRightCustomIncrease));
        }

        /// <summary>
        /// Bytes 5 and 6 each carry a mode, a modifier and a trigger: 2 decodes as an encoder, 10
        /// as a custom modifier, 1 as a pulsed positional switch, and even 200 still decodes, as a
        /// permanent positional switch.
        /// </summary>
        [Theory]
        [InlineData(2, RenvenexRotarySwitchMode.Encoder, Mode.None, RenvenexRotarySwitchTriggerMode.Permanent)]
        [InlineData(10, RenvenexRotarySwitchMode.Modifier, Mode.Custom, RenvenexRotarySwitchTriggerMode.Permanent)]
        [InlineData(1, RenvenexRotarySwitchMode.Positional, Mode.None, RenvenexRotarySwitchTriggerMode.Pulsed)]
        [InlineData(200, RenvenexRotarySwitchMode.Positional, Mode.None, RenvenexRotarySwitchTriggerMode.Permanent)]
        public void RotaryByteDecodesThroughTheFirstEnumDefiningIt(int value, RenvenexRotarySwitchMode mode, Mode modifier,
            RenvenexRotarySwitchTriggerMode trigger)
        {
            var s = Settings(Report((5, value)));

            Assert.Equal((mode, modifier, trigger), (s.RotarySwitchLeftMode, s.RotarySwitchLeftModifier, s.RotarySwitchLeftTrigger));
        }

        [Fact]
        public void SettersWriteClampedValuesInPlace()
        {
            var bytes = Report();
            var s = Settings(bytes);

            s.AnalogAxisMode = RenvenexAnalogAxis.Dual_Master_Left;
            // Every value set here is out of range or needs rounding: bite point 150 is stored as
            // 1000 tenths (0xE8 0x03, i.e. 100.0), pulse width 300 as 255, and -2 as byte 3 under
            // the offset of 5.
            s.DualClutchBitePoint = 150;
            s.EncoderPulseWidth = 300;
            s.ClutchLeftLinearitySetting = -2;
            s.ClutchRightLinearityMode = RenvenexLinearityMode.Custom_Curve;
            // 50.0 % lands on 0x7FFF = 32767 and reads back as 50.0, while 100.0 % fills both
            // bytes with 0xFF.
            s.ClutchRightCalibrationMax = 50.0;
            s.ClutchLeftCalibrationMin = 100.0;
            // 1.25 keeps only whole tenths (byte 12, read back as 1.2), 30 is capped at byte 255,
            // and curve point 42.9 is written as 42.
            s.ClutchLeftDeadzoneHigh = 1.25;
            s.ClutchRightDeadzoneLow = 30;
            s.ClutchLeftCustomCurve = new[] { 42.9, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

            Assert.Equal(1, bytes[2]);
            Assert.Equal(new byte[] { 0xE8, 0x03 }, new[] { bytes[3], bytes[4] });
            Assert.Equal(255, bytes[7]);
            Assert.Equal(3, bytes[9]);
            Assert.Equal(3, bytes[27]);
            Assert.Equal(new byte[] { 0xFF, 0x7F }, new[] { bytes[29], bytes[30] });
            Assert.Equal(50.0, s.ClutchRightCalibrationMax);
            Assert.Equal(new byte[] { 0xFF, 0xFF }, new[] { bytes[12], bytes[13] });
            Assert.Equal((12, 1.2), (bytes[14], s.ClutchLeftDeadzoneHigh));
            Assert.Equal(255, bytes[34]);
            Assert.Equal(new byte[] { 42, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, new ArraySegment<byte>(bytes, 16, 11));
            // A curve of 10 points instead of 11 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => s.ClutchRightCustomCurve = new double[10]);
        }

        [Fact]
        public void ValuesThatDecodeUnchangedWriteAndRaiseNothing()
        {
            // Axis byte 7 and linearity byte 0 are undefined and read as the defaults being set.
            var bytes = Report((2, 7), (8, 0), (17, 5));
            var s = Settings(bytes);
            var raised = new List<string>();
            s.PropertyChanged += (o, e) => raised.Add(e.PropertyName);

            s.AnalogAxisMode = RenvenexAnalogAxis.Throttle_And_Brake;
            s.ClutchLeftLinearityMode = RenvenexLinearityMode.S_Curve;
            // 5.7 is written as 5, which byte 17 already holds, so this set changes nothing
            // either.
            s.ClutchLeftCustomCurve = new[] { 0, 5.7, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            // An equal copy in a new array announces nothing, so replacing Bytes compares contents
            // rather than references.
            s.Bytes = (byte[])bytes.Clone();

            Assert.Equal((7, 0), (bytes[2], bytes[8]));
            Assert.Empty(raised);
        }

        [Fact]
        public void NewBytesAnnounceEveryDecodedProperty()
        {
            var s = Settings(Report());
            var raised = new HashSet<string>();
            s.PropertyChanged += (o, e) => raised.Add(e.PropertyName);

            // Even though only byte 8 differs, replacing the report announces every public
            // property name of the type, Bytes among them, and no other name.
            s.Bytes = Report((8, 3));

            Assert.Equal(typeof(RenvenexConfigSettings).GetProperties().Select(p => p.Name).OrderBy(n => n), raised.OrderBy(n => n));
        }

        [Fact]
        public void LedBytesClampAndShortReportsReadMinusOne()
        {
            var bytes = Report();
            var s = Settings(bytes);

            // Brightness 1 is raised to 3, 300 is capped at 255 and theme 20 becomes 15, while 76
            // passes unchanged.
            s.ButtonLedBrightness = 1;
            s.ButtonLedStartupBrightness = 76;
            s.TelemetryLedBrightness = 300;
            s.StartupLedTheme = 20;

            Assert.Equal(new byte[] { 3, 76, 255, 15 }, new ArraySegment<byte>(bytes, 46, 4));
            // A report from older firmware ends before the LED bytes: reads give -1, writes do nothing.
            var old = Settings(new byte[46]);
            old.StartupLedTheme = 3;
            // RotarySwitchRightCustomIncrease is stored at byte 53, the last one, so a 46-byte
            // report cannot reach it either.
            Assert.Equal((-1, -1, -1), (old.StartupLedTheme, old.ButtonLedBrightness, old.RotarySwitchRightCustomIncrease));
        }

        [Theory]
        [InlineData(true, 2, 0, 0, 6)]    // the right dial is no modifier: own default
        [InlineData(true, 6, 0, 0, 8)]    // the right dial already shifts encoder 2: the other default
        [InlineData(true, 10, 20, 21, 6)] // right custom pair away from encoder 2: own default
        [InlineData(true, 10, 14, 19, 0)] // right custom pair touches encoders 2 and 4: none left
        [InlineData(false, 2, 0, 0, 0)]   // defaults unknown
        public void ModifierModeWritesTheFirstDefaultTheOtherDialLeavesFree(bool withDefaults, int rightMode,
            int rightIn1, int rightIn2, int expected)
        {
            // Byte 6 sets the right dial's mode and bytes 52 and 53 its custom pair. Byte 5 starts
            // at 0, so it shows only what switching the left dial wrote: 6 is Shift_Encoder_2 and
            // 8 is Shift_Encoder_4.
            var bytes = Report((6, rightMode), (52, rightIn1), (53, rightIn2));
            // When the first default is null, byte 5 ends at 0, even though the right dial is a
            // plain encoder and Shift_Encoder_4 is given second.
            var s = withDefaults ? Settings(bytes) : new RenvenexConfigSettings(bytes, null, Mode.Shift_Encoder_4);

            s.RotarySwitchLeftMode = RenvenexRotarySwitchMode.Modifier;

            Assert.Equal(expected, bytes[5]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ShiftOtherRotaryTurnsTheOtherDialIntoAnEncoder(bool isLeft)
        {
            // Both bytes start at 3, so the 2 found afterwards shows the other dial was rewritten;
            // 9 is the value stored for Shift_Other_Rotary.
            var bytes = Report((5, 3), (6, 3));
            var s = Settings(bytes);

            if (isLeft)
            {
                s.RotarySwitchLeftModifier = Mode.Shift_Other_Rotary;
            }
            else
            {
                s.RotarySwitchRightModifier = Mode.Shift_Other_Rotary;
            }

            Assert.Equal(isLeft ? new byte[] { 9, 2 } : new byte[] { 2, 9 }, new[] { bytes[5], bytes[6] });
        }

        [Fact]
        public void SetCustomModifierWritesPairAndAnnouncesRealProperties()
        {
            var bytes = Report((6, 2));
            var s = Settings(bytes);
            var raised = new List<string>();
            s.PropertyChanged += (o, e) => raised.Add(e.PropertyName);

            // One call writes mode byte 6 = 10 (custom modifier) and puts the pair into bytes 52
            // and 53.
            s.SetCustomModifier(false, 20, 21);

            Assert.Equal(new byte[] { 10, 20, 21 }, new[] { bytes[6], bytes[52], bytes[53] });
            Assert.Equal((RenvenexRotarySwitchMode.Modifier, Mode.Custom), (s.RotarySwitchRightMode, s.RotarySwitchRightModifier));
            Assert.Equal(5, raised.Count);
            Assert.All(raised, name => Assert.NotNull(typeof(RenvenexConfigSettings).GetProperty(name)));
            raised.Clear();
            // Repeating the same pair changes no byte, so nothing is announced.
            s.SetCustomModifier(false, 20, 21);
            Assert.Empty(raised);
            // Input 64 is refused with ArgumentOutOfRangeException, here for the left dial.
            Assert.Throws<ArgumentOutOfRangeException>(() => s.SetCustomModifier(true, 12, 64));
        }
    }
}
