/*
 * Holds a wheel's raw button-mapping bytes and checks them against the rotary modifier settings
 * held in a RenvenexConfigSettings object. Each byte is addressed by a
 * RenvenexButtonMappingsByteIndex value. Edits made through SetValueForByteIndex mark the mappings
 * dirty and re-run Validate, and so does assigning a different settings object. Validate rebuilds
 * InvalidButtons from scratch. IsValid and InvalidButtonMessage are derived from that list, so all
 * three are announced together through PropertyChanged for bound views.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TalvaZo.Renvenex.Models
{
    /**
     * Manages a wheel's button mapping, which for validation can have the config settings passed in.
     */
    public class RenvenexButtonMappings : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw mapping bytes indexed by RenvenexButtonMappingsByteIndex; SetValueForByteIndex
        /// writes into this array in place, so whoever supplied it sees the edits.
        /// </summary>
        private byte[] _bytes;

        private RenvenexConfigSettings _configSettings;
        
        /// <summary>
        /// Starts true even though the constructor does not validate; it only reflects the rules
        /// once Validate has run.
        /// </summary>
        public bool IsValid { get; private set; } = true;

        /// <summary>
        /// Rebuilt on every Validate call; a clash between the two members of a checked pair yields
        /// two entries, one against each side.
        /// </summary>
        public ObservableCollection<InvalidButton> InvalidButtons { get; } = new ObservableCollection<InvalidButton>();

        public RenvenexButtonMappings(byte[] bytes, RenvenexConfigSettings configSettings)
        {
            _bytes = bytes;
            _configSettings = configSettings;
        }
        
        public RenvenexConfigSettings ConfigSettings
        {
            get => _configSettings;
            set
            {
                // Reference comparison, so assigning the same settings object again neither
                // revalidates nor notifies.
                if (_configSettings != value)
                {
                    _configSettings = value;
                    // Validation reads the rotary modifiers from these settings, so the result is
                    // recomputed before listeners hear about the new settings.
                    Validate();
                    NotifyPropertyChanged();
                }
            }
        }
        
        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                // StructuralEqualityComparer compares element by element, so a new array with
                // identical contents is ignored and the dirty flag keeps its current value.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(value, _bytes))
                {
                    _bytes = value;
                    // A replaced array counts as a fresh, unedited state.
                    this.IsDirty = false;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsDirty));
                }
            }
        }

        public void ClearDirtyFlag()
        {
            this.IsDirty = false;
            NotifyPropertyChanged(nameof(IsDirty));
        }
        
        public bool IsDirty { get; private set; }
        
        /// <summary>
        /// Joins each entry's message with " and ", e.g. two clashes read "X can't be the same as Y
        /// (7) and Z can't be the same as W (9)"; empty when nothing is invalid.
        /// </summary>
        public string InvalidButtonMessage
        {
            get
            {
                if (InvalidButtons.Count == 0)
                {
                    return string.Empty;
                }
                List<string> messages = new List<string>();
                foreach (InvalidButton invalidButton in InvalidButtons)
                {
                    messages.Add(invalidButton.message);
                }
                return string.Join(" and ", messages);
            }
        }

        /// <summary>
        /// Returns -1 for an index outside the array instead of throwing, so
        /// ValidateButtonUniqueness can still compare every enum member.
        /// </summary>
        public int GetValueForByteIndex(RenvenexButtonMappingsByteIndex index)
        {
            if (index < 0 || (int)index >= _bytes.Length)
            {
                return -1;
            }
            return _bytes[(int)index];
        }

        /// <summary>
        /// The index must lie inside the array; the cast keeps only the low 8 bits, so a value of
        /// 300 is stored as 44.
        /// </summary>
        public void SetValueForByteIndex(RenvenexButtonMappingsByteIndex index, int value)
        {
            // Set before Validate and the notifications, so listeners reacting to the events
            // already see the edit flagged.
            IsDirty = true;
            
            _bytes[(int)index] = (byte)value;
            Validate();
            
            // The array reference does not change, so the edit is announced by name rather than
            // through the Bytes setter.
            NotifyPropertyChanged(nameof(Bytes));
            NotifyPropertyChanged(nameof(IsDirty));
        }
        
        /// <summary>
        /// Reads the Description attribute on the enum member through reflection, and falls back to
        /// the member name when the member has none.
        /// </summary>
        public static string GetEnumDescription(RenvenexButtonMappingsByteIndex value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// One clash: the offending index, the pair member it collides with, and the display text
        /// used by InvalidButtonMessage.
        /// </summary>
        public struct InvalidButton
        {
            public RenvenexButtonMappingsByteIndex invalidButton;
            public RenvenexButtonMappingsByteIndex reference;
            public string message;
        }

        /**
         * In some cases for uniqueness, we need to check for clashes between two different buttons (e.g. the modifier
         * pair).
         */
        public void Validate()
        {
            // Cleared first so that clashes from an earlier run never survive, including on the
            // early-return path below.
            InvalidButtons.Clear();
            // Without settings or bytes nothing can be checked, so the mappings are reported
            // invalid rather than keeping the default of true.
            if (_configSettings == null || _bytes == null || _bytes.Length == 0)
            {
                this.IsValid = false;
                NotifyPropertyChanged(nameof(IsValid));
                NotifyPropertyChanged(nameof(InvalidButtons));
                NotifyPropertyChanged(nameof(InvalidButtonMessage));
                return;
            }

            // if either left or right rotary is in button pair 1 shift modifier mode, we need to check SW4 and SW11 for uniqueness
            if (_configSettings.RotarySwitchLeftModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1 ||
                _configSettings.RotarySwitchRightModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_1)
            {
                ValidateButtonUniqueness(RenvenexButtonMappingsByteIndex.SW4, RenvenexButtonMappingsByteIndex.SW11);
            }

            // if either left or right rotary is in button pair 2 shift modifier mode, we need to check SW5 and SW12 for uniqueness
            if (_configSettings.RotarySwitchLeftModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2 ||
                _configSettings.RotarySwitchRightModifier == RenvenexRotarySwitchModifierMode.Shift_Button_Pair_2)
            {
                ValidateButtonUniqueness(RenvenexButtonMappingsByteIndex.SW5, RenvenexButtonMappingsByteIndex.SW12);
            }

            // Both pair checks may have run, so entries from each have accumulated before this
            // count.
            IsValid = InvalidButtons.Count == 0;
            NotifyPropertyChanged(nameof(IsValid));
            NotifyPropertyChanged(nameof(InvalidButtons));
            NotifyPropertyChanged(nameof(InvalidButtonMessage));
        }

        /// <summary>
        /// Compares every index's value with the values of the two pair buttons. Example: SW4=7 and
        /// SW11=9, so another index holding 7 gets an entry against SW4. If SW4 and SW11 both hold
        /// 7, SW11 is flagged against SW4, and SW4, skipped by the first test, is flagged against
        /// SW11 by the second. Because of the else-if, an index matching both values only gets the
        /// entry against btnIndex1.
        /// </summary>
        private void ValidateButtonUniqueness(RenvenexButtonMappingsByteIndex btnIndex1,
            RenvenexButtonMappingsByteIndex btnIndex2)
        {
            int value1 = GetValueForByteIndex(btnIndex1);
            int value2 = GetValueForByteIndex(btnIndex2);
            foreach (RenvenexButtonMappingsByteIndex enumIndex in System.Enum.GetValues(
                typeof(RenvenexButtonMappingsByteIndex)))
            {
                int checkValue = GetValueForByteIndex(enumIndex);
                if (checkValue == value1 && enumIndex != btnIndex1)
                {
                    InvalidButtons.Add(new InvalidButton
                    {
                        invalidButton = enumIndex,
                        reference = btnIndex1,
                        message = $"{GetEnumDescription(enumIndex)} can't be the same as {GetEnumDescription(btnIndex1)} ({checkValue})"
                    });
                }
                else if (checkValue == value2 && enumIndex != btnIndex2)
                {
                    InvalidButtons.Add(new InvalidButton
                    {
                        invalidButton = enumIndex,
                        reference = btnIndex2,
                        message = $"{GetEnumDescription(enumIndex)} can't be the same as {GetEnumDescription(btnIndex2)} ({checkValue})"
                    });
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
