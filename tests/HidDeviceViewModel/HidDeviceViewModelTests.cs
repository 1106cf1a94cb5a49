/*
 * Exercises HidDeviceViewModel without hardware. Some tests use a MockedHidDeviceManager loaded
 * with a config report and a factory button map; others use a one-device manager whose product id
 * decides which pages show. The tests check that modifier setters write into the config bytes, and
 * that ButtonMappingViewModel validates, commits and reverts rows against the device's map. They
 * also check that raw input reports, built by Report for a fixed joystick descriptor, become
 * button callbacks, dial positions and axis values after passing through the device's button map.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CalsaRen.Common.Services;
using CalsaRen.Plugin.ViewModels;
using GameReaderCommon;
using HidSharp.Reports;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;
using Xunit;

namespace Program.Tests.HidDeviceViewModelTests
{
    public class HidDeviceViewModelTests
    {
        /// <summary>Config report: left dial on button pair 1, right on button pair 2.</summary>
        static byte[] Config()
        {
            var bytes = new byte[64];
            // Byte 1 is the feature id; bytes 5 and 6 hold the left and right dial modes.
            bytes[1] = HidConstants.ConfigSettingsWriteFeatureId;
            bytes[5] = (byte)RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1;
            bytes[6] = (byte)RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2;
            return bytes;
        }

        /// <summary>Factory button map: every input sends its own id.</summary>
        static byte[] Buttons()
        {
            var bytes = new byte[65];
            bytes[1] = HidConstants.ButtonMappingsReadFeatureId;
            for (var input = 1; input <= RenvenexModifierInputs.MaxInputId; input++)
            {
                // Byte input + 1 holds the output that the input sends, so in this map byte 34
                // holds 33.
                bytes[input + 1] = (byte)input;
            }
            return bytes;
        }

        static HidDeviceViewModel WithMock(out RenvenexHidDevice device)
        {
            var manager = new MockedHidDeviceManager(Config(), Buttons());
            device = manager.ActiveDevice;
            // The device is handed out so that tests can read its bytes after the view model
            // writes them.
            return new HidDeviceViewModel(null, manager);
        }

        /// <summary>Holds one device of any product id, or none.</summary>
        class OneDeviceManager : IHidDeviceManager
        {
            public ObservableCollection<RenvenexHidDevice> Devices { get; } = new ObservableCollection<RenvenexHidDevice>();
            public RenvenexHidDevice ActiveDevice { get; private set; }
            public bool HasActiveDevice => ActiveDevice != null;
            public void Start() { }
            public void RefreshDataForActiveDevice() { }
            public bool RequestCustomBootloaderJump() => false;
            public event PropertyChangedEventHandler PropertyChanged;

            public void Connect(int productId)
            {
                ActiveDevice = new RenvenexHidDevice(HidConstants.VendorId, productId, "S1", "Wheel");
                // HidDeviceViewModel must relay this change as its own ActiveDevice notification,
                // which the theory asserts.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveDevice)));
            }
        }

        /// <summary>
        /// Product id 0 means Connect is never called, so every page is hidden. The Sport id hides
        /// only the dials page, and 0x0001 hides only the LED page.
        /// </summary>
        [Theory]
        [InlineData(0, false, false, false)]
        [InlineData(HidConstants.ArturaGt4ProductId, true, true, true)]
        [InlineData(HidConstants.ArturaSportProductId, true, false, true)]
        [InlineData(0x0001, true, true, false)]
        public void PagesFollowTheActiveDeviceProfile(int productId, bool device, bool dials, bool leds)
        {
            var manager = new OneDeviceManager();
            var hid = new HidDeviceViewModel(null, manager);
            var raised = new List<string>();
            hid.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            if (productId != 0)
            {
                manager.Connect(productId);
                Assert.Contains(nameof(HidDeviceViewModel.ActiveDevice), raised);
            }

            Assert.Equal(device, hid.HasActiveDevice);
            Assert.Equal(device, hid.ShouldShowPaddlesView());
            Assert.Equal(device, hid.ShouldShowButtonMappingView());
            Assert.Equal(dials, hid.ShouldShowDialsView());
            Assert.Equal(leds, hid.ShouldShowLedsView());
        }

        [Fact]
        public void ModifierChangesReachTheConfigBytes()
        {
            var hid = WithMock(out var device);
            // true addresses the left dial (byte 5) and false the right (byte 6). A custom
            // modifier stores its two inputs at bytes 52 and 53.
            hid.SetFixedModifier(true, RenvenexRotarySwitchModifierMode.Shift_Encoder_1);
            hid.SetCustomModifier(false, 20, 21);

            var bytes = device.ConfigSettings.Bytes;
            Assert.Equal((byte)RenvenexRotarySwitchModifierMode.Shift_Encoder_1, bytes[5]);
            Assert.Equal((byte)RenvenexRotarySwitchModifierMode.Custom, bytes[6]);
            Assert.Equal(new byte[] { 20, 21 }, bytes.Skip(52).Take(2));
        }

        [Fact]
        public void ButtonMappingEditsAreCheckedSavedAndReverted()
        {
            var hid = WithMock(out var device);
            var vm = new ButtonMappingViewModel(null, hid);
            ButtonMappingItemViewModel Row(RenvenexButtonMappingsByteIndex i) => vm.Mappings.Single(m => m.Index == i);

            Row(RenvenexButtonMappingsByteIndex.SW11).Value = 3;
            // SW11 now sends 3, the value SW4 holds in the factory map. The config's left dial
            // shifts button pair 1 (SW4 and SW11), so this clash blocks saving.
            Assert.NotEmpty(vm.ErrorMessage);
            Assert.False(vm.CanSaveMapping);
            Assert.False(vm.CommitButtonMappingCommand.CanExecute(null));

            // Output 0 (not in use) is sent by no other input.
            Row(RenvenexButtonMappingsByteIndex.SW11).Value = 0;
            Assert.Empty(vm.ErrorMessage);
            vm.CommitButtonMappingCommand.Execute(null);
            // Committing writes the row into the device's own map bytes, at the enum value used as
            // an index.
            Assert.Equal(0, device.ButtonMappings.Bytes[(int)RenvenexButtonMappingsByteIndex.SW11]);

            Row(RenvenexButtonMappingsByteIndex.SW11).Value = 41;
            // Reset discards the uncommitted 41 and restores the committed 0, not the factory
            // value.
            vm.ResetButtonMappingCommand.Execute(null);
            Assert.Equal(0, Row(RenvenexButtonMappingsByteIndex.SW11).Value);
            Assert.Equal(0, device.ButtonMappings.Bytes[(int)RenvenexButtonMappingsByteIndex.SW11]);
        }

        /// <summary>Report 1: 64 buttons (usages 1-64), then X and Y of 0..4095.</summary>
        static readonly ReportDescriptor Joystick = new ReportDescriptor(new byte[]
        {
            0x05, 0x01, 0x09, 0x04, 0xA1, 0x01, 0x85, 0x01,
            0x05, 0x09, 0x19, 0x01, 0x29, 0x40, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x40, 0x81, 0x02,
            0x05, 0x01, 0x09, 0x30, 0x09, 0x31, 0x15, 0x00, 0x26, 0xFF, 0x0F, 0x75, 0x10, 0x95, 0x02, 0x81, 0x02,
            0xC0,
        });

        static byte[] Report(int x, int y, params int[] pressed)
        {
            // Byte 0 is report id 1, and bytes 1 to 8 carry the 64 button bits. Bytes 9 to 12 hold
            // X then Y, low byte first. For example, usage 33 sets bit 0 of byte 5, usage 45 sets
            // bit 4 of byte 6, and x 4095 gives FF 0F.
            var bytes = new byte[13];
            bytes[0] = 1;
            foreach (var usage in pressed)
            {
                bytes[1 + (usage - 1) / 8] |= (byte)(1 << ((usage - 1) % 8));
            }
            bytes[9] = (byte)x; bytes[10] = (byte)(x >> 8);
            bytes[11] = (byte)y; bytes[12] = (byte)(y >> 8);
            return bytes;
        }

        [Fact]
        public void InputReportsCallListenersAndSetDialsAndAxes()
        {
            var hid = WithMock(out var device);
            var calls = new List<(int outputId, bool pressed, double ms)>();
            hid.AddButtonListener((o, p, ms) => calls.Add((o, p, ms)));
            var data = new GameData();
            // DataUpdate with an empty GameData reaches no listener.
            hid.DataUpdate(null, ref data);
            Assert.Empty(calls);

            // Inputs 33 (left dial) and 45 (right dial) send their own ids with the factory map.
            hid.ProcessInputReports(device, Joystick, new[] { Report(4095, 0), Report(4095, 0, 7, 33, 45) });
            // Only the second report changes state. Each newly pressed output gives one call with
            // 0 ms, in the order 7, 33, 45.
            Assert.Equal(new[] { (7, true, 0.0), (33, true, 0.0), (45, true, 0.0) }, calls);
            Assert.Equal(4, device.LeftDialPosition);
            Assert.Equal(4, device.RightDialPosition);
            // On the 0..4095 range, X 4095 gives 1.0 and Y 0 gives 0.0.
            Assert.Equal(1.0, device.LiveAnalogAxisValue, 3);
            Assert.Equal(0.0, device.LiveAnalogAxisAlternativeValue, 3);

            // The sleep gives button 7 a measurable hold time before its release.
            Thread.Sleep(30);
            calls.Clear();
            hid.ProcessInputReports(device, Joystick, new[] { Report(0, 2048, 33, 45) });
            // 33 and 45 stay held and cause no new call. Releasing 7 gives one call whose ms value
            // is the time held since the press.
            var release = Assert.Single(calls);
            Assert.Equal(7, release.outputId);
            Assert.False(release.pressed);
            Assert.InRange(release.ms, 25, 5000);
            // Y 2048 gives 2048 / 4095 ≈ 0.5001, which matches 0.5 at two decimals.
            Assert.Equal(0.5, device.LiveAnalogAxisAlternativeValue, 2);

            // A dial input remapped to another output moves the dial through the map.
            device.ButtonMappings.Bytes[38 + 1] = 60;
            // Byte 39 is input 38's entry. With it mapped to output 60, a report pressing 60 is
            // traced back to input 38, and the left dial moves from 4 to 9.
            hid.ProcessInputReports(device, Joystick, new[] { Report(0, 2048, 60, 45) });
            Assert.Equal(9, device.LeftDialPosition);
        }
    }
}
