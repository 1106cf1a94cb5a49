/*
 * Holds the firmware update window's bindable state: a progress number, a status text that starts
 * at a preparing message, success and completion flags, and a list of log lines. Each setter
 * stores the value and raises PropertyChanged without comparing, so setting the same value again
 * still notifies.
 */
using System.Collections.ObjectModel;
using CalsaRen.Common.ViewModels;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// State of the firmware update window, set by the window as the update goes on.
    /// </summary>
    internal class FirmwareUpdateViewModel : ViewModelBase
    {
        private int _progress;
        private string _statusText = "Preparing firmware update...";
        private bool _isSuccess;
        private bool _isComplete;

        /// <summary>
        /// Get-only, so one collection instance lasts as long as the view model; views follow its
        /// own collection change events.
        /// </summary>
        public ObservableCollection<string> LogMessages { get; } = new ObservableCollection<string>();

        /// <summary>
        /// No range is enforced; any int is stored as given.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                NotifyPropertyChanged(nameof(Progress));
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                _statusText = value;
                NotifyPropertyChanged(nameof(StatusText));
            }
        }

        public bool IsSuccess
        {
            get => _isSuccess;
            set
            {
                _isSuccess = value;
                NotifyPropertyChanged(nameof(IsSuccess));
            }
        }

        public bool IsComplete
        {
            get => _isComplete;
            set
            {
                _isComplete = value;
                NotifyPropertyChanged(nameof(IsComplete));
            }
        }
    }
}
