/*
 * Runs a two-step capture that binds one side's custom modifier to a pair of device inputs: the
 * first accepted press becomes the decrease input and the next different press becomes the
 * increase input. Presses come from a button listener that is registered on Loaded and passed to
 * the dispatcher. HandleButtonPressed filters them and ends the capture by setting IsAssigned,
 * applying the mapping through the HID view model and closing. The window also closes when the
 * active device goes away, and OnClosed removes both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CalsaRen.Common.Services;
using CalsaRen.Plugin.ViewModels;
using TalvaZo.Renvenex.Hid;
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Plugin.Views
{
    public partial class CustomModifierCaptureWindow : Window
    {
        /// <summary>
        /// Grace period after the decrease capture during which another press of the same input is
        /// ignored silently instead of being flagged.
        /// </summary>
        private static readonly TimeSpan RepeatIgnoreTime = TimeSpan.FromSeconds(1);
        private readonly HidDeviceViewModel _hid;
        private readonly bool _isLeft;
        private readonly CustomModifierCaptureViewModel _viewModel;
        private readonly HidDeviceViewModel.ButtonListener _buttonListener;
        /// <summary>
        /// -1 means no decrease input has been captured yet; HandleButtonPressed checks for any
        /// negative value.
        /// </summary>
        private int _decreaseInputId = -1;
        private DateTime _decreaseCapturedAt;

        public CustomModifierCaptureWindow(HidDeviceViewModel hid, bool isLeft)
        {
            _hid = hid;
            _isLeft = isLeft;
            _viewModel = new CustomModifierCaptureViewModel(isLeft)
            {
                StepText = "Press the input that should DECREASE the selected function."
            };
            DataContext = _viewModel;
            // Kept in a field so the same delegate instance can be removed in OnClosed; releases
            // are ignored.
            _buttonListener = (outputId, pressed, durationMs) =>
            {
                if (pressed)
                    OnButtonPressed(outputId);
            };

            InitializeComponent();
            Loaded += (s, e) =>
            {
                _hid.PropertyChanged += Hid_PropertyChanged;
                _hid.AddButtonListener(_buttonListener);
            };
        }

        public bool IsAssigned { get; private set; }

        private void OnButtonPressed(int outputId)
        {
            // Queues the handling on the window's dispatcher so view model updates and Close run
            // on the UI thread.
            Dispatcher.InvokeAsync(() => HandleButtonPressed(outputId));
        }

        private void HandleButtonPressed(int outputId)
        {
            if (IsAssigned || !_hid.HasActiveDevice)
                return;
            // Drops ids above MaxInputId but below FirstShiftedIdLeft; ids up to MaxInputId, or
            // from FirstShiftedIdLeft upward, go on.
            if (outputId > RenvenexModifierInputs.MaxInputId && outputId < RenvenexModifierInputs.FirstShiftedIdLeft)
                return;

            var captured = _hid.ActiveDevice.ResolveCapturedInput(outputId, _isLeft, -1);
            // Another rotary is assigned at once as a fixed shift mode, which skips the two-step
            // capture.
            if (captured.IsOtherRotary)
            {
                IsAssigned = true;
                _hid.SetFixedModifier(_isLeft, RenvenexRotarySwitchModifierMode.Shift_Other_Rotary);
                Close();
                return;
            }

            if (captured.InputId < 0)
            {
                _viewModel.HintText = captured.Rejection;
                return;
            }

            if (_decreaseInputId < 0)
            {
                _decreaseInputId = captured.InputId;
                _decreaseCapturedAt = DateTime.UtcNow;
                _viewModel.HintText = null;
                _viewModel.StepText = $"Decrease: {_hid.ActiveDevice.GetInputName(_decreaseInputId)}. "
                    + "Now press the input that should INCREASE the selected function.";
                return;
            }

            if (captured.InputId == _decreaseInputId)
            {
                // For a repeat of the same input, a press within one second of the capture (for
                // example 0.4 s later) is ignored; after that (for example 1.5 s later) the user
                // is asked for a different input.
                if (DateTime.UtcNow - _decreaseCapturedAt < RepeatIgnoreTime)
                    return;
                _viewModel.HintText = "This input is already used to decrease. Please press a different input.";
                return;
            }

            // Set before the mapping is applied so presses still queued on the dispatcher return
            // early. A pair that FindEncoderMode recognises becomes a fixed mode, and any other
            // pair becomes a custom modifier.
            IsAssigned = true;
            var fixedMode = RenvenexModifierInputs.FindEncoderMode(_decreaseInputId, captured.InputId);
            if (fixedMode.HasValue)
                _hid.SetFixedModifier(_isLeft, fixedMode.Value);
            else
                _hid.SetCustomModifier(_isLeft, _decreaseInputId, captured.InputId);
            Close();
        }

        private void Hid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HidDeviceViewModel.ActiveDevice) && !_hid.HasActiveDevice)
                Dispatcher.InvokeAsync(Close);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

        protected override void OnClosed(System.EventArgs e)
        {
            _hid.RemoveButtonListener(_buttonListener);
            _hid.PropertyChanged -= Hid_PropertyChanged;
            base.OnClosed(e);
        }
    }
}
