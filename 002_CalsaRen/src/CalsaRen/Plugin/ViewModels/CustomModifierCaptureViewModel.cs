/*
 * Holds the texts a custom modifier capture window binds to: a title fixed by dial side, and a
 * step text and optional hint that raise PropertyChanged on every set.
 */
using CalsaRen.Common.ViewModels;

namespace CalsaRen.Plugin.ViewModels
{
    /// <summary>
    /// The capture window's texts: the current step and a hint after a rejected press.
    /// </summary>
    internal class CustomModifierCaptureViewModel : ViewModelBase
    {
        private string _stepText;
        private string? _hintText;

        /// <summary>
        /// Uses the parameterless base constructor, so DisplayName, Plugin and HidDeviceService
        /// stay null here.
        /// </summary>
        public CustomModifierCaptureViewModel(bool isLeft)
        {
            Title = isLeft ? "Left dial: custom modifier" : "Right dial: custom modifier";
        }

        public string Title { get; }

        public string StepText
        {
            get => _stepText;
            set
            {
                _stepText = value;
                NotifyPropertyChanged(nameof(StepText));
            }
        }

        public string? HintText
        {
            get => _hintText;
            set
            {
                _hintText = value;
                NotifyPropertyChanged(nameof(HintText));
            }
        }
    }
}
