/*
 * Exposes the LED settings of the active wheel device and of the LedCustomization entity to
 * bindings. Button and telemetry brightness and the startup theme are read from and written to the
 * active device's ConfigSettings. Profile themes, the idle animation and the per-category
 * percentages live in Entity. HidDeviceService notifies it of active-device changes, and
 * AttachDevice then moves a second subscription to that device's own PropertyChanged, rebuilds the
 * theme preview lists and raises notifications for every derived property. Dispose removes both
 * subscriptions.
 */
using CalsaRen.Common;
using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using CalsaRen.Plugin.Interfaces;
using CalsaRen.Plugin.Models;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;
using SimHub.Plugins;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace CalsaRen.Plugin.ViewModels
{
    internal class LedsViewModel : SavesSettingsViewModel<LedCustomization>
    {
        public LedsViewModel(IModifySimHub plugin, HidDeviceViewModel hid)
            : base("LEDs", plugin, hid)
        {
            // This subscription lets later active-device changes re-run AttachDevice. Dispose
            // removes it again.
            HidDeviceService.PropertyChanged += OnHidDeviceServicePropertyChanged;

            ResetButtonLedsCommand = new RelayCommand<string>(_ => ResetButtonLeds(), _ => true);
            ResetTelemetryLedsCommand = new RelayCommand<string>(_ => ResetTelemetryLeds(), _ => true);
            ToggleTelemetryAdvancedCommand = new RelayCommand<string>(_ => ToggleTelemetryAdvanced(), _ => true);
            SelectScenarioCommand = new RelayCommand<string>(SelectScenario, _ => true);

            // Out-of-range saved ids are replaced before the first AttachDevice, which raises
            // notifications for these same properties.
            MigrateRemovedProfileThemes();
            // Run once here so a device that is already active gets subscribed and the option
            // lists are filled.
            AttachDevice();
        }

        /// <summary>
        /// Both lists start empty and are swapped out as whole lists by UpdateProfileThemeOptions,
        /// which is why the notification is raised on the list property itself.
        /// </summary>
        public IReadOnlyList<LedThemeOption> ProfileThemeOptions { get; private set; } = new List<LedThemeOption>();
        public IReadOnlyList<LedThemeOption> IdleAnimationOptions { get; private set; } = new List<LedThemeOption>();
        public ICommand ResetButtonLedsCommand { get; }
        public ICommand ResetTelemetryLedsCommand { get; }
        public ICommand ToggleTelemetryAdvancedCommand { get; }
        public ICommand SelectScenarioCommand { get; }
        /// <summary>
        /// The two boolean helpers derive from Scenario, so the setter re-raises them too.
        /// Assigning the current value does nothing.
        /// </summary>
        public LedScenario Scenario
        {
            get => _scenario;
            private set
            {
                if (_scenario == value)
                    return;

                _scenario = value;
                NotifyPropertyChanged(nameof(Scenario));
                NotifyPropertyChanged(nameof(IsGameNotRunningSelected));
                NotifyPropertyChanged(nameof(IsGameRunningSelected));
            }
        }

        public bool IsGameNotRunningSelected => Scenario == LedScenario.GameNotRunning;
        public bool IsGameRunningSelected => Scenario == LedScenario.GameRunning;

        /// <summary>
        /// The command parameter must parse as a LedScenario name, and anything else is ignored.
        /// Enum.TryParse also accepts numeric strings, so "1" selects GameRunning.
        /// </summary>
        private void SelectScenario(string name)
        {
            if (!Enum.TryParse(name, out LedScenario value))
                return;

            Scenario = value;
        }

        public bool ShowTelemetryLeds => HasTelemetryLeds;
        /// <summary>
        /// Needs both a profile with telemetry LEDs and an active device that supports LED
        /// settings.
        /// </summary>
        public bool ShowTelemetryMaxBrightness => HasTelemetryLeds && SupportsWheelLedSettings;

        /// <summary>
        /// Device-side defaults are written only when the wheel supports LED settings, while the
        /// entity profile is always reset. StartupLedTheme may be written again by
        /// WriteStartupTheme when the setters below change their values.
        /// </summary>
        private void ResetButtonLeds()
        {
            var settings = Settings;
            if (settings != null && SupportsWheelLedSettings)
            {
                settings.ButtonLedBrightness = RenvenexLedThemes.DefaultButtonBrightness;
                settings.StartupLedTheme = RenvenexLedThemes.DefaultTheme;
            }

            ButtonLedsShowThemeAtStartup = true;
            // ResetProfile runs before WriteStartupBrightness so the startup byte is computed from
            // the default game-not-running brightness.
            ResetProfile();
            WriteStartupBrightness();
            // ButtonLedBrightness was written straight to settings, past the ButtonBrightness
            // setter, so its notification has to be raised here.
            NotifyPropertyChanged(nameof(ButtonBrightness));
        }

        private void ResetTelemetryLeds()
        {
            // Clearing the sticky flag first lets the slider fall back to the normal range, unless
            // the default byte itself maps above the normal maximum.
            _telemetryAdvancedRequested = false;
            var settings = Settings;
            if (settings != null && ShowTelemetryMaxBrightness)
                settings.TelemetryLedBrightness = RenvenexLedThemes.DefaultTelemetryBrightness;

            // The per-category defaults come from a fresh entity and go through the setters, so
            // each one raises its own notification.
            var defaults = new LedCustomization();
            TelemetryLedsShiftFlashBrightness = defaults.TelemetryLedsShiftFlashBrightness;
            TelemetryLedsRevBrightness = defaults.TelemetryLedsRevBrightness;
            TelemetryLedsInfoBrightness = defaults.TelemetryLedsInfoBrightness;
            TelemetryLedsWarningBrightness = defaults.TelemetryLedsWarningBrightness;
            NotifyTelemetryMaster();
        }

        /// <summary>
        /// Both this and ShowFirmwareNotice are false when there is no active device.
        /// </summary>
        public bool SupportsWheelLedSettings =>
            HidDeviceService.HasActiveDevice && HidDeviceService.ActiveDevice.SupportsLedSettings;

        public bool ShowFirmwareNotice =>
            HidDeviceService.HasActiveDevice && !HidDeviceService.ActiveDevice.SupportsLedSettings;

        /// <summary>
        /// Null without an active device. Every writer checks for null before touching it.
        /// </summary>
        private RenvenexConfigSettings Settings =>
            HidDeviceService.HasActiveDevice ? HidDeviceService.ActiveDevice.ConfigSettings : null;

        /// <summary>
        /// RenvenexDeviceProfile.Unknown is used when there is no device, so HasTelemetryLeds and
        /// the preview LED counts still have a profile to read.
        /// </summary>
        private RenvenexDeviceProfile Profile =>
            HidDeviceService.HasActiveDevice ? HidDeviceService.ActiveDevice.Profile : RenvenexDeviceProfile.Unknown;

        public bool HasTelemetryLeds => Profile.HasTelemetryLeds;

        public int ButtonBrightness
        {
            // -1 marks a missing device or setting, and ToPercent shows it as 0.
            get => ToPercent(Settings?.ButtonLedBrightness ?? -1);
            set
            {
                var settings = Settings;
                var current = settings?.ButtonLedBrightness ?? -1;
                // The comparison is done in percent because the slider only has whole percents.
                // For example, byte 127 shows as 50, but FromPercent(50) gives 128, so without
                // this check, echoing 50 back would change the byte.
                if (settings == null || current < 0 || ToPercent(current) == value) return;

                settings.ButtonLedBrightness = FromPercent(value);
                // The startup brightness byte depends on ButtonLedBrightness, so it is recomputed
                // after every change.
                WriteStartupBrightness();
            }
        }

        /// <summary>
        /// Combines the device button brightness byte with the entity's game-not-running percentage
        /// through StartupBrightnessByte. It writes only when the result differs, and never while
        /// the button byte is still negative.
        /// </summary>
        private void WriteStartupBrightness()
        {
            var settings = Settings;
            if (settings == null || !SupportsWheelLedSettings || settings.ButtonLedBrightness < 0) return;

            var value = RenvenexLedThemes.StartupBrightnessByte(settings.ButtonLedBrightness, ButtonLedsGameNotRunningBrightness);
            if (settings.ButtonLedStartupBrightness != value)
                settings.ButtonLedStartupBrightness = value;
        }

        /// <summary>
        /// Set by ToggleTelemetryAdvanced and kept by slider writes. Cleared by ResetTelemetryLeds
        /// and when AttachDevice switches to a different device.
        /// </summary>
        private bool _telemetryAdvancedRequested;

        public int TelemetryBrightness
        {
            // The byte-to-slider mapping lives in RenvenexLedThemes, and -1 is passed when no
            // value is available.
            get => RenvenexLedThemes.TelemetryByteToSlider(Settings?.TelemetryLedBrightness ?? -1);
            set
            {
                var settings = Settings;
                var current = settings?.TelemetryLedBrightness ?? -1;
                if (settings == null || current < 0 || RenvenexLedThemes.TelemetryByteToSlider(current) == value)
                    return;

                // IsTelemetryExtended is captured before the write. Once the range is extended,
                // dragging back below the normal maximum keeps it extended, and the byte
                // conversion uses the same scale the user was dragging on.
                _telemetryAdvancedRequested = IsTelemetryExtended;
                settings.TelemetryLedBrightness = RenvenexLedThemes.TelemetrySliderToByte(value, IsTelemetryExtended);
                NotifyTelemetryMaster();
            }
        }

        /// <summary>
        /// This compares the slider position, not the raw byte, against the normal maximum.
        /// </summary>
        private bool TelemetryAboveNormal => TelemetryBrightness > RenvenexLedThemes.TelemetrySliderNormalMaximum;

        // Advanced is sticky for the session, like a toggle: crossing 100% on the
        // drag would otherwise swap the slider out mid-gesture and strand the thumb.
        public bool IsTelemetryExtended => _telemetryAdvancedRequested || TelemetryAboveNormal;

        public int TelemetrySliderMaximum => IsTelemetryExtended
            ? RenvenexLedThemes.TelemetrySliderExtendedMaximum
            : RenvenexLedThemes.TelemetrySliderNormalMaximum;

        /// <summary>
        /// The link is hidden above the normal maximum because ToggleTelemetryAdvanced refuses to
        /// act there.
        /// </summary>
        public bool ShowTelemetryAdvancedLink =>
            ShowTelemetryMaxBrightness && !TelemetryAboveNormal;

        /// <summary>
        /// The text reflects only the requested flag, not whether the value is above normal.
        /// </summary>
        public string TelemetryAdvancedLinkText => _telemetryAdvancedRequested ? "Restore limit" : "Override limit";

        private void ToggleTelemetryAdvanced()
        {
            // Turning advanced off here would shrink the slider maximum below the current value.
            if (TelemetryAboveNormal)
                return;

            _telemetryAdvancedRequested = !_telemetryAdvancedRequested;
            NotifyTelemetryMaster();
        }

        /// <summary>
        /// Every property raised here derives from the telemetry byte, the sticky flag or both, so
        /// they change together.
        /// </summary>
        private void NotifyTelemetryMaster()
        {
            NotifyPropertyChanged(nameof(TelemetrySliderMaximum));
            NotifyPropertyChanged(nameof(TelemetryBrightness));
            NotifyPropertyChanged(nameof(IsTelemetryExtended));
            NotifyPropertyChanged(nameof(ShowTelemetryAdvancedLink));
            NotifyPropertyChanged(nameof(TelemetryAdvancedLinkText));
        }

        /// <summary>
        /// Negative means unavailable and maps to 0. Otherwise it scales 0..255 to 0..100, so 255
        /// gives 100 and 128 gives 50.
        /// </summary>
        private static int ToPercent(int byteValue) =>
            byteValue < 0 ? 0 : (int)Math.Round(byteValue * 100.0 / 255.0);

        /// <summary>
        /// The percent is clamped to 1..100 before scaling, so 0 becomes 1 and rounds to byte 3,
        /// and the result is never below MinLedBrightnessByte. 100 gives 255.
        /// </summary>
        private static int FromPercent(int percent) =>
            Math.Max(RenvenexConfigSettings.MinLedBrightnessByte, (int)Math.Round(Math.Max(1, Math.Min(100, percent)) * 255.0 / 100.0));

        /// <summary>
        /// Ids outside 0..IdleAnimationCount-1 are ignored silently rather than clamped.
        /// </summary>
        public int ButtonLedsGameNotRunningAnimation
        {
            get => Entity.ButtonLedsGameNotRunningAnimation;
            set
            {
                if (!IsValidIdleAnimation(value) || Entity.ButtonLedsGameNotRunningAnimation == value)
                    return;

                Entity.ButtonLedsGameNotRunningAnimation = value;
                NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningAnimation));
            }
        }

        /// <summary>
        /// Out-of-range percents are clamped, not rejected, so 150 is stored as 100 and -5 as 0.
        /// </summary>
        public int ButtonLedsGameNotRunningAnimationBrightness
        {
            get => Entity.ButtonLedsGameNotRunningAnimationBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.ButtonLedsGameNotRunningAnimationBrightness == value)
                    return;

                Entity.ButtonLedsGameNotRunningAnimationBrightness = value;
                NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningAnimationBrightness));
            }
        }

        private static bool IsValidIdleAnimation(int id) =>
            id >= 0 && id < RenvenexLedThemes.IdleAnimationCount;

        /// <summary>
        /// While ButtonLedsShowThemeAtStartup is on, the device startup theme follows this theme,
        /// so each change also calls WriteStartupTheme.
        /// </summary>
        public int ButtonLedsGameNotRunningTheme
        {
            get => Entity.ButtonLedsGameNotRunningTheme;
            set
            {
                if (!IsValidProfileTheme(value) || Entity.ButtonLedsGameNotRunningTheme == value)
                    return;

                Entity.ButtonLedsGameNotRunningTheme = value;
                NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningTheme));
                WriteStartupTheme();
            }
        }

        /// <summary>
        /// This percentage feeds StartupBrightnessByte, so a change recomputes the device startup
        /// brightness.
        /// </summary>
        public int ButtonLedsGameNotRunningBrightness
        {
            get => Entity.ButtonLedsGameNotRunningBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.ButtonLedsGameNotRunningBrightness == value)
                    return;

                Entity.ButtonLedsGameNotRunningBrightness = value;
                NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningBrightness));
                WriteStartupBrightness();
            }
        }

        /// <summary>
        /// The game-running theme and brightness are kept only in Entity and are never written to
        /// the device here.
        /// </summary>
        public int ButtonLedsGameRunningTheme
        {
            get => Entity.ButtonLedsGameRunningTheme;
            set
            {
                if (!IsValidProfileTheme(value) || Entity.ButtonLedsGameRunningTheme == value)
                    return;

                Entity.ButtonLedsGameRunningTheme = value;
                NotifyPropertyChanged(nameof(ButtonLedsGameRunningTheme));
            }
        }

        public int ButtonLedsGameRunningBrightness
        {
            get => Entity.ButtonLedsGameRunningBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.ButtonLedsGameRunningBrightness == value)
                    return;

                Entity.ButtonLedsGameRunningBrightness = value;
                NotifyPropertyChanged(nameof(ButtonLedsGameRunningBrightness));
            }
        }

        /// <summary>
        /// Switching this sets the device startup theme to either the game-not-running theme or
        /// LedsOffTheme.
        /// </summary>
        public bool ButtonLedsShowThemeAtStartup
        {
            get => Entity.ButtonLedsShowThemeAtStartup;
            set
            {
                if (Entity.ButtonLedsShowThemeAtStartup == value)
                    return;

                Entity.ButtonLedsShowThemeAtStartup = value;
                NotifyPropertyChanged(nameof(ButtonLedsShowThemeAtStartup));
                WriteStartupTheme();
            }
        }

        /// <summary>
        /// The theme is picked even without a device, but it is only written when the wheel
        /// supports LED settings and the value differs.
        /// </summary>
        private void WriteStartupTheme()
        {
            var theme = ButtonLedsShowThemeAtStartup
                ? ButtonLedsGameNotRunningTheme
                : RenvenexLedThemes.LedsOffTheme;
            var settings = Settings;

            if (settings != null && SupportsWheelLedSettings && settings.StartupLedTheme != theme)
                settings.StartupLedTheme = theme;
        }

        /// <summary>
        /// The four telemetry category percentages share the same clamp, compare and notify pattern
        /// and stay in Entity.
        /// </summary>
        public int TelemetryLedsShiftFlashBrightness
        {
            get => Entity.TelemetryLedsShiftFlashBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.TelemetryLedsShiftFlashBrightness == value)
                    return;

                Entity.TelemetryLedsShiftFlashBrightness = value;
                NotifyPropertyChanged(nameof(TelemetryLedsShiftFlashBrightness));
            }
        }

        public int TelemetryLedsRevBrightness
        {
            get => Entity.TelemetryLedsRevBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.TelemetryLedsRevBrightness == value)
                    return;

                Entity.TelemetryLedsRevBrightness = value;
                NotifyPropertyChanged(nameof(TelemetryLedsRevBrightness));
            }
        }

        public int TelemetryLedsInfoBrightness
        {
            get => Entity.TelemetryLedsInfoBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.TelemetryLedsInfoBrightness == value)
                    return;

                Entity.TelemetryLedsInfoBrightness = value;
                NotifyPropertyChanged(nameof(TelemetryLedsInfoBrightness));
            }
        }

        public int TelemetryLedsWarningBrightness
        {
            get => Entity.TelemetryLedsWarningBrightness;
            set
            {
                value = ClampPercent(value);
                if (Entity.TelemetryLedsWarningBrightness == value)
                    return;

                Entity.TelemetryLedsWarningBrightness = value;
                NotifyPropertyChanged(nameof(TelemetryLedsWarningBrightness));
            }
        }

        private static bool IsValidProfileTheme(int id) =>
            id >= 0 && id < RenvenexLedThemes.ProfileThemeCount;

        private static int ClampPercent(int value) => Math.Max(0, Math.Min(100, value));

        /// <summary>
        /// Saved ids that are invalid under the current theme and animation counts become the
        /// defaults. Assigning Entity directly skips the setters, so nothing is written to the
        /// device here.
        /// </summary>
        private void MigrateRemovedProfileThemes()
        {
            if (!IsValidProfileTheme(Entity.ButtonLedsGameNotRunningTheme))
            {
                Entity.ButtonLedsGameNotRunningTheme = RenvenexLedThemes.DefaultProfileTheme;
                NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningTheme));
            }

            if (!IsValidIdleAnimation(Entity.ButtonLedsGameNotRunningAnimation))
            {
                Entity.ButtonLedsGameNotRunningAnimation = RenvenexLedThemes.DefaultIdleAnimation;
                NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningAnimation));
            }

            if (!IsValidProfileTheme(Entity.ButtonLedsGameRunningTheme))
            {
                Entity.ButtonLedsGameRunningTheme = RenvenexLedThemes.DefaultProfileTheme;
                NotifyPropertyChanged(nameof(ButtonLedsGameRunningTheme));
            }
        }

        /// <summary>
        /// Builds one option per id, with previews sized by the active profile's LED counts per
        /// side. A null preview gives empty brush lists.
        /// </summary>
        private void UpdateProfileThemeOptions()
        {
            var options = new List<LedThemeOption>();
            for (var id = 0; id < RenvenexLedThemes.ProfileThemeCount; id++)
            {
                var preview = RenvenexLedThemes.GetProfileColors(id, Profile.SimHubProfileLedsPerSide, Profile.ButtonLedsPerSide);
                // Item1 fills the left side and Item2 the right side.
                IReadOnlyList<Brush> left = preview?.Item1.Select(CreateBrush).ToList() ?? new List<Brush>();
                IReadOnlyList<Brush> right = preview?.Item2.Select(CreateBrush).ToList() ?? new List<Brush>();
                options.Add(new LedThemeOption(id, RenvenexLedThemes.GetProfileThemeName(id), left, right));
            }

            ProfileThemeOptions = options;
            NotifyPropertyChanged(nameof(ProfileThemeOptions));

            var animations = new List<LedThemeOption>();
            for (var id = 0; id < RenvenexLedThemes.IdleAnimationCount; id++)
            {
                var preview = RenvenexLedThemes.GetIdleAnimationPreview(id, Profile.SimHubProfileLedsPerSide, Profile.ButtonLedsPerSide);
                IReadOnlyList<Brush> left = preview?.Item1.Select(CreateBrush).ToList() ?? new List<Brush>();
                IReadOnlyList<Brush> right = preview?.Item2.Select(CreateBrush).ToList() ?? new List<Brush>();
                animations.Add(new LedThemeOption(id, RenvenexLedThemes.GetIdleAnimationName(id), left, right));
            }

            IdleAnimationOptions = animations;
            NotifyPropertyChanged(nameof(IdleAnimationOptions));
            // The selected-id properties are raised again after the lists are replaced, so
            // bindings read them against the new option objects.
            NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningAnimation));
            NotifyPropertyChanged(nameof(ButtonLedsGameNotRunningTheme));
            NotifyPropertyChanged(nameof(ButtonLedsGameRunningTheme));
        }

        /// <summary>
        /// Unpacks a 0xRRGGBB integer and ignores the top byte. For example, 0x1E90FF gives R 0x1E,
        /// G 0x90 and B 0xFF.
        /// </summary>
        private static Brush CreateBrush(int rgb)
        {
            var color = Color.FromRgb(
                (byte)((rgb >> 16) & 0xFF),
                (byte)((rgb >> 8) & 0xFF),
                (byte)(rgb & 0xFF));
            var brush = new SolidColorBrush(color);
            // Freezing makes the WPF brush immutable, so it can be shared by every option that
            // uses it.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Each value goes through its setter, so validation, notifications and the startup theme
        /// and brightness writes all run.
        /// </summary>
        private void ResetProfile()
        {
            ButtonLedsGameNotRunningTheme = RenvenexLedThemes.DefaultProfileTheme;
            ButtonLedsGameNotRunningAnimation = RenvenexLedThemes.DefaultIdleAnimation;
            ButtonLedsGameNotRunningAnimationBrightness = RenvenexLedThemes.DefaultIdleAnimationBrightness;
            ButtonLedsGameNotRunningBrightness = RenvenexLedThemes.DefaultProfileBrightness;
            ButtonLedsGameRunningTheme = RenvenexLedThemes.DefaultProfileTheme;
            ButtonLedsGameRunningBrightness = RenvenexLedThemes.DefaultProfileBrightness;
        }

        private void OnHidDeviceServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of ActiveDevice matters here. Other service properties are ignored.
            if (e.PropertyName == nameof(HidDeviceViewModel.ActiveDevice))
                AttachDevice();
        }

        /// <summary>
        /// Holds the device that currently carries OnDevicePropertyChanged, so the handler can
        /// later be removed from exactly that instance.
        /// </summary>
        private RenvenexHidDevice _subscribedDevice;
        private LedScenario _scenario;

        private void AttachDevice()
        {
            var device = HidDeviceService.HasActiveDevice ? HidDeviceService.ActiveDevice : null;
            // The subscription moves and the sticky flag resets only when the device reference
            // changes, including to or from null.
            if (!ReferenceEquals(device, _subscribedDevice))
            {
                if (_subscribedDevice != null)
                    _subscribedDevice.PropertyChanged -= OnDevicePropertyChanged;

                _subscribedDevice = device;

                if (_subscribedDevice != null)
                    _subscribedDevice.PropertyChanged += OnDevicePropertyChanged;

                _telemetryAdvancedRequested = false;
            }

            // Options and notifications are rebuilt on every call, even when the same device is
            // reported again.
            UpdateProfileThemeOptions();
            NotifyAll();
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A replaced ConfigSettings changes every value derived from the device, so everything
            // is re-raised.
            if (e.PropertyName == nameof(RenvenexHidDevice.ConfigSettings))
                NotifyAll();
        }

        private void NotifyAll()
        {
            NotifyPropertyChanged(nameof(HasTelemetryLeds));
            NotifyPropertyChanged(nameof(SupportsWheelLedSettings));
            NotifyPropertyChanged(nameof(ShowFirmwareNotice));
            NotifyPropertyChanged(nameof(ShowTelemetryLeds));
            NotifyPropertyChanged(nameof(ShowTelemetryMaxBrightness));
            NotifyPropertyChanged(nameof(ButtonBrightness));
            NotifyTelemetryMaster();
        }

        /// <summary>
        /// Removes both subscriptions so neither the service nor the device keeps calling into a
        /// disposed view model.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HidDeviceService.PropertyChanged -= OnHidDeviceServicePropertyChanged;

                if (_subscribedDevice != null)
                {
                    _subscribedDevice.PropertyChanged -= OnDevicePropertyChanged;
                    _subscribedDevice = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Selects which set of button LED settings the view shows.
        /// </summary>
        public enum LedScenario
        {
            GameNotRunning,
            GameRunning
        }

        /// <summary>
        /// An immutable entry for the theme and animation pickers. Label joins Id and Name, so Id 2
        /// with Name "Pulse" gives "2 · Pulse".
        /// </summary>
        public class LedThemeOption
        {
            public LedThemeOption(int id, string name, IReadOnlyList<Brush> left, IReadOnlyList<Brush> right)
            {
                Id = id;
                Name = name;
                Left = left;
                Right = right;
            }

            public int Id { get; }
            public string Name { get; }
            public string Label => $"{Id} · {Name}";
            public IReadOnlyList<Brush> Left { get; }
            public IReadOnlyList<Brush> Right { get; }
        }
    }
}
