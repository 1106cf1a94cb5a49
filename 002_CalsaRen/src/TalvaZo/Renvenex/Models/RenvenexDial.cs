/*
 * Holds the twelve text labels shown around one dial and raises PropertyChanged whenever a label
 * actually changes, so anything bound to Position1 through Position12 refreshes. The bool
 * constructor fills all twelve from one of two fixed label sets, while the parameterless
 * constructor leaves every label null until a setter runs. Every setter follows the same order:
 * compare, store, then notify.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalvaZo.Renvenex.Models
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand, and all twelve properties share the single
    /// PropertyChanged event declared at the bottom.
    /// </summary>
    public class RenvenexDial : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the twelve positions, numbered to match the PositionN properties.
        /// Inside this class they are written directly only by the constructor; everything else
        /// goes through the setters.
        /// </summary>
        private string _position1;
        private string _position2;
        private string _position3;
        private string _position4;
        private string _position5;
        private string _position6;
        private string _position7;
        private string _position8;
        private string _position9;
        private string _position10;
        private string _position11;
        private string _position12;

        /// <summary>
        /// Leaves all twelve labels null, so assigning any property later raises PropertyChanged
        /// for it, because null differs from any non-null label.
        /// </summary>
        public RenvenexDial() { }

        /// <summary>
        /// Writes the fields directly rather than the properties, so no PropertyChanged fires
        /// during construction. True selects the first label set and false the second.
        /// </summary>
        public RenvenexDial(bool isLeft)
        {
            if (isLeft)
            {
                _position1 = "BIAS";
                _position2 = "TC";
                _position3 = "TC2";
                _position4 = "ABS";
                _position5 = "MAP";
                _position6 = "MGUK";
                _position7 = "DPLY";
                _position8 = "F ARB";
                _position9 = "R ARB";
                _position10 = "ENTR";
                _position11 = "MID";
                _position12 = "EXIT";
            }
            else
            {
                _position1 = "DISP";
                _position2 = "FAN";
                _position3 = "SHKR";
                _position4 = "PAGE";
                _position5 = "GAME VOL";
                _position6 = "SPOT VOL";
                _position7 = "CHAT VOL";
                _position8 = "BBOX";
                _position9 = "CAM";
                _position10 = "PIT 5|6";
                _position11 = "PIT 3|4";
                _position12 = "PIT 1|2";
            }
        }

        public string Position1
        {
            get => _position1;
            set
            {
                // String != compares text, not references, so assigning the same label again
                // raises no event; null to null is also treated as unchanged.
                if (_position1 != value)
                {
                    _position1 = value;
                    // The literal name must match the property name exactly, because data bindings
                    // find the changed property by this string.
                    NotifyPropertyChanged("Position1");
                }
            }

        }

        public string Position2
        {
            get => _position2;
            set
            {
                if (_position2 != value)
                {
                    _position2 = value;
                    NotifyPropertyChanged("Position2");
                }
            }

        }
        public string Position3
        {
            get => _position3;
            set
            {
                if (_position3 != value)
                {
                    _position3 = value;
                    NotifyPropertyChanged("Position3");
                }
            }

        }
        public string Position4
        {
            get => _position4;
            set
            {
                if (_position4 != value)
                {
                    _position4 = value;
                    NotifyPropertyChanged("Position4");
                }
            }

        }
        public string Position5
        {
            get => _position5;
            set
            {
                if (_position5 != value)
                {
                    _position5 = value;
                    NotifyPropertyChanged("Position5");
                }
            }

        }
        public string Position6
        {
            get => _position6;
            set
            {
                if (_position6 != value)
                {
                    _position6 = value;
                    NotifyPropertyChanged("Position6");
                }
            }

        }
        public string Position7
        {
            get => _position7;
            set
            {
                if (_position7 != value)
                {
                    _position7 = value;
                    NotifyPropertyChanged("Position7");
                }
            }

        }
        public string Position8
        {
            get => _position8;
            set
            {
                if (_position8 != value)
                {
                    _position8 = value;
                    NotifyPropertyChanged("Position8");
                }
            }
        }
        public string Position9
        {
            get => _position9;
            set
            {
                if (_position9 != value)
                {
                    _position9 = value;
                    NotifyPropertyChanged("Position9");
                }
            }
        }

        public string Position10
        {
            get => _position10;
            set
            {
                if (_position10 != value)
                {
                    _position10 = value;
                    NotifyPropertyChanged("Position10");
                }
            }
        }

        public string Position11
        {
            get => _position11;
            set
            {
                if (_position11 != value)
                {
                    _position11 = value;
                    NotifyPropertyChanged("Position11");
                }
            }
        }

        public string Position12
        {
            get => _position12;
            set
            {
                if (_position12 != value)
                {
                    // The new value is stored before the event fires, so handlers that read
                    // Position12 already see the new text.
                    _position12 = value;
                    NotifyPropertyChanged("Position12");
                }
            }
        }

        /// <summary>
        /// CallerMemberName would supply the calling property's name if the argument were omitted,
        /// but every setter here passes it explicitly. With no subscribers, the null-conditional
        /// call does nothing.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Field-like event that stays null until something subscribes, which is why
        /// NotifyPropertyChanged uses ?.Invoke.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
