/*
 * Presents the active device's button mappings as editable rows backed by a working copy of the
 * mapping bytes. UpdateMappingsFromDevice clones the device's bytes into _tempButtonMappings and
 * builds one row per input that the device profile defines. Each row writes its clamped value
 * straight into that shared working copy. Nothing reaches the device until CommitMappingsToDevice
 * copies the bytes back and clears the dirty flag, and reset just reloads from the device. Device
 * switches, config byte changes and working-copy changes all lead to NotifyLocalPropertiesChanged,
 * so save/revert state, errors and the uniqueness notice refresh together.
 */
using CalsaRen.Common;
using CalsaRen.Common.Services;
using CalsaRen.Common.ViewModels;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// One editable row that keeps its value locally and mirrors each accepted change into the
    /// mappings object it was built from.
    /// </summary>
    public class ButtonMappingItemViewModel : INotifyPropertyChanged
    {
        private int _value;
        private readonly RenvenexButtonMappings _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public ButtonMappingItemViewModel(RenvenexButtonMappingsByteIndex index, RenvenexButtonMappings parent, string name)
        {
            Index = index;
            Name = name;
            _parent = parent;
            // Seeds the backing field directly, so constructing a row writes nothing back to the
            // parent and raises no change event.
            _value = parent.GetValueForByteIndex(index);
        }

        public RenvenexButtonMappingsByteIndex Index { get; }
        public string Name { get; }
        public int Value
        {
            get => _value; 
            set
            {
                // Clamps before comparing, so an out-of-range entry that clamps to the current
                // value is ignored, with no write to the parent and no notification.
                var validatedValue = ValidateValue(value);
                if(_value != validatedValue)
                {
                    _value = validatedValue;
                    _parent.SetValueForByteIndex(Index, validatedValue);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                }
            }
        }
        /// <summary>
        /// Zero-based input number, so an enum value of 1 yields 0; this is the same offset
        /// UpdateMappingsFromDevice uses for the profile lookups.
        /// </summary>
        public int NumericalIndex => (int)Index - 1;

        /// <summary>
        /// Clamps into the inclusive range MinInputId..MaxInputId instead of rejecting the value;
        /// for example, anything above MaxInputId is stored as MaxInputId.
        /// </summary>
        private int ValidateValue(int input)
        {
            if(input < RenvenexModifierInputs.MinInputId)
            {
                return RenvenexModifierInputs.MinInputId;
            }
            if(input > RenvenexModifierInputs.MaxInputId)
            {
                return RenvenexModifierInputs.MaxInputId;
            }
            return input;
        }
    }
    public class ButtonMappingViewModel : ViewModelBase
    {
        /// <summary>
        /// Number of columns the mapping rows are split into (column-major: fill the
        /// first column top to bottom, then the second, and so on).
        /// </summary>
        public const int MappingColumnCount = 4;

        /// <summary>
        /// The ConfigSettings instance that currently holds our handler, kept so the handler can be
        /// removed from exactly that instance when the device changes.
        /// </summary>
        private RenvenexConfigSettings _subscribedConfigSettings;

        public ObservableCollection<ButtonMappingItemViewModel> Mappings { get; } = new ObservableCollection<ButtonMappingItemViewModel>();

        // The same mappings partitioned for the wrapped layout. Each column is a list
        // (not a ViewModel) — an extra object level between these rows and the Mappings
        // collection broke two-way value editing in the flat single-column layout.
        public ObservableCollection<IReadOnlyList<ButtonMappingItemViewModel>> MappingColumns { get; }
            = new ObservableCollection<IReadOnlyList<ButtonMappingItemViewModel>>();

        public ICommand CommitButtonMappingCommand { get; set; }
        public ICommand ResetButtonMappingCommand { get; set; }

        /// <summary>
        /// Saving needs uncommitted edits that also pass validation, while reverting only needs
        /// uncommitted edits.
        /// </summary>
        public bool CanSaveMapping => _tempButtonMappings.IsDirty && _tempButtonMappings.IsValid;
        public bool CanRevertMapping => _tempButtonMappings.IsDirty;
        public string ErrorMessage => _tempButtonMappings.InvalidButtonMessage;
        public string NoticeAboutUniqueAssignments
        {
            get
            {
                if(!this.HidDeviceService.HasActiveDevice)
                {
                    return string.Empty;
                }
                RenvenexConfigSettings configSettings = this.HidDeviceService.ActiveDevice.ConfigSettings;
                List<string> messageParts = new List<string>();
                if(configSettings.RotarySwitchLeftModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1
                    || configSettings.RotarySwitchRightModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1)
                {
                    messageParts.Add($"{(this.HidDeviceService.ActiveDevice.GetModifierModeLabel(RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1))} (Buttons 3 & 9) ");
                }

                if (configSettings.RotarySwitchLeftModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2
                    || configSettings.RotarySwitchRightModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2)
                {
                    messageParts.Add($"{(this.HidDeviceService.ActiveDevice.GetModifierModeLabel(RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2))} (Buttons 4 & 10) ");
                }

                if(messageParts.Count > 0)
                {
                    // Each part ends with a space, so two parts join as "... (Buttons 3 & 9) and
                    // ... (Buttons 4 & 10) must have unique values."
                    return $"Please note: {string.Join("and ", messageParts)}must have unique values.";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Working copy the rows edit. It is created once and reused: reloads replace its
        /// ConfigSettings and Bytes rather than the instance, so the PropertyChanged subscription
        /// made in the constructor stays attached.
        /// </summary>
        private RenvenexButtonMappings _tempButtonMappings = new RenvenexButtonMappings(new byte[0], new RenvenexConfigSettings(new byte[0],null,null));
        public ButtonMappingViewModel(CalsaRen.Plugin.Interfaces.IModifySimHub plugin, HidDeviceViewModel hid) : base("Button Mapping", plugin, hid)
        {
            // Subscribe to property changes
            this.HidDeviceService.PropertyChanged += HidDeviceService_PropertyChanged;
            _tempButtonMappings.PropertyChanged += ButtonMapping_PropertyChanged;

            CommitButtonMappingCommand = new RelayCommand<string>(
                e => this.CommitMappingsToDevice(),
                (s) => this.CanSaveMapping);

            ResetButtonMappingCommand = new RelayCommand<string>(
                e => UpdateMappingsFromDevice(),
                (s) => true);

            // Performs the initial subscription and load for whatever device is already active
            // when the view model is built.
            this.AttachConfigSettingsPropertyChanged();
        }

        private void HidDeviceService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HidDeviceService.ActiveDevice))
            {
                // Device switch — re-subscribe to the new device's ConfigSettings.
                this.AttachConfigSettingsPropertyChanged();
            }
        }

        private void AttachConfigSettingsPropertyChanged()
        {
            // Detaches from the previous settings first, so a replaced device's config changes no
            // longer reach this view model and the handler is never attached twice.
            if (_subscribedConfigSettings != null)
            {
                _subscribedConfigSettings.PropertyChanged -= ConfigSettings_PropertyChanged;
                _subscribedConfigSettings = null;
            }
            if (this.HidDeviceService.HasActiveDevice)
            {
                _subscribedConfigSettings = this.HidDeviceService.ActiveDevice.ConfigSettings;
                _subscribedConfigSettings.PropertyChanged += ConfigSettings_PropertyChanged;
            }
            // UpdateMappingsFromDevice handles its own no-device path (clears Mappings and bails out).
            UpdateMappingsFromDevice();
        }

        private void ConfigSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the raw config bytes re-runs validation of the working copy, whose
            // ConfigSettings is this device's settings; the notice text also reads these settings.
            if (e.PropertyName == nameof(RenvenexConfigSettings.Bytes))
            {
                _tempButtonMappings.Validate();
                this.NotifyLocalPropertiesChanged();
            }
        }

        private void ButtonMapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyLocalPropertiesChanged();
        }

        private void UpdateMappingsFromDevice()
        {
            // Clears before the null check, so with no device or no mapping bytes the view shows
            // no rows at all.
            this.Mappings.Clear();
            this.MappingColumns.Clear();

            RenvenexHidDevice device = this.HidDeviceService.ActiveDevice;
            if (device?.ButtonMappings?.Bytes == null)
            {
                return;
            }

            _tempButtonMappings.ConfigSettings = device.ConfigSettings;
            // Clones the array so row edits change only the working copy, not the device's array,
            // until commit.
            _tempButtonMappings.Bytes = (byte[])device.ButtonMappings.Bytes.Clone();

            // Only show rows for inputs the active device's profile defines.
            // Enum-declaration (= byte) order throughout.
            RenvenexDeviceProfile profile = device.Profile;
            foreach (RenvenexButtonMappingsByteIndex index in Enum.GetValues(typeof(RenvenexButtonMappingsByteIndex)))
            {
                int numericalIndex = (int)index - 1;
                // Skips enum members the profile has no input for, so the number of rows varies by
                // device.
                if (!profile.HasInput(numericalIndex))
                {
                    continue;
                }
                Mappings.Add(new ButtonMappingItemViewModel(index, _tempButtonMappings, profile.GetInputName(numericalIndex)));
            }
            this.BuildMappingColumns();

            this.NotifyLocalPropertiesChanged();
        }

        // Column-major split into MappingColumnCount columns.
        private void BuildMappingColumns()
        {
            this.MappingColumns.Clear();
            if (Mappings.Count == 0)
            {
                return;
            }
            // Ceiling division. For example, 13 rows give (13+3)/4 = 4 per column, which splits as
            // 4,4,4,1. Few rows can produce fewer than four columns: 5 rows give size 2 and
            // columns of 2,2,1.
            int columnSize = (Mappings.Count + MappingColumnCount - 1) / MappingColumnCount;
            for (int start = 0; start < Mappings.Count; start += columnSize)
            {
                // Each column is a materialized list holding the same row instances as Mappings,
                // so an edit in either layout changes the same objects.
                MappingColumns.Add(Mappings.Skip(start).Take(columnSize).ToList());
            }
        }

        private void CommitMappingsToDevice()
        {
            if(!this.HidDeviceService.HasActiveDevice)
            {
                return;
            }
            // Copies a clone back, so later edits to the working copy do not alter the device's
            // array.
            HidDeviceService.ActiveDevice.ButtonMappings.Bytes = (byte[])_tempButtonMappings.Bytes.Clone();
            // CanSaveMapping and CanRevertMapping both read IsDirty, which is why they are
            // re-raised right after clearing the flag.
            _tempButtonMappings.ClearDirtyFlag();
            this.NotifyLocalPropertiesChanged();
        }

        /// <summary>
        /// Raises change notifications for every computed property at once, because each one
        /// derives from the working copy or the device config rather than from a stored field.
        /// </summary>
        private void NotifyLocalPropertiesChanged()
        {
            this.NotifyPropertyChanged(nameof(this.ErrorMessage));
            this.NotifyPropertyChanged(nameof(this.Mappings));
            this.NotifyPropertyChanged(nameof(this.CanSaveMapping));
            this.NotifyPropertyChanged(nameof(this.CanRevertMapping));
            this.NotifyPropertyChanged(nameof(this.NoticeAboutUniqueAssignments));
        }
    }
}
