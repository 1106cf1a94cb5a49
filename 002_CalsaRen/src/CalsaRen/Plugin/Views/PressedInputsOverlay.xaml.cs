using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CalsaRen.Common.Services;

namespace CalsaRen.Plugin.Views
{
    public partial class PressedInputsOverlay : UserControl
    {
        /// <summary>
        /// Cap on visible lines; after each change the bottom (oldest) lines are trimmed until at
        /// most eight remain.
        /// </summary>
        private const int MaxLines = 8;
        /// <summary>
        /// A fading line stays fully opaque for HoldTime, then fades over FadeTime, so it is gone
        /// about 5 s after it starts fading.
        /// </summary>
        private static readonly TimeSpan HoldTime = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan FadeTime = TimeSpan.FromSeconds(4);

        /// <summary>
        /// Assigning a new Hid re-runs UpdateListening, which moves the listener from the old
        /// device to the new one.
        /// </summary>
        public static readonly DependencyProperty HidProperty = DependencyProperty.Register(
            "Hid", typeof(HidDeviceViewModel), typeof(PressedInputsOverlay),
            new PropertyMetadata(null, (d, e) => ((PressedInputsOverlay)d).UpdateListening()));

        private readonly HidDeviceViewModel.ButtonListener _buttonListener;
        private HidDeviceViewModel _listeningTo;

        // One line per transition (press and release) so we can update a line in place
        // (e.g. accumulate press durations) instead of stacking duplicates.
        private readonly Dictionary<int, Border> _linesById = new Dictionary<int, Border>();

        // Encoder clicks are split into press/release transitions by the report protocol,
        // but report about an encoder click doesn't correspond to a real press-and-release
        // of the hardware — so we collapse consecutive steps into one line: a new step holds
        // the line, a count keeps ticking up, and the line fades once after a quiet period.
        private readonly Dictionary<int, int> _encoderSteps = new Dictionary<int, int>();

        // Rotary position latching: position reports are 50 ms "pressed" pulses, so each
        // one stacks a line and they expire in report order. One line per side: a new position
        // replaces the old one, and the release is deferred briefly — when the matching press
        // turns out to be part of a re-report of the same position, the pair vanishes.
        private static readonly TimeSpan ReReportWindow = TimeSpan.FromMilliseconds(250);
        private readonly int?[] _rotaryPosition = new int?[2];
        private readonly HashSet<int> _suppressDeselect = new HashSet<int>();
        private readonly Dictionary<int, (int Side, DispatcherTimer Timer, double DurationMs)> _pendingDeselect =
            new Dictionary<int, (int Side, DispatcherTimer Timer, double DurationMs)>();

        public PressedInputsOverlay()
        {
            InitializeComponent();
            // Created once so that adding and removing always pass the same delegate.
            _buttonListener = OnButtonChanged;
            // All three events go through UpdateListening, which decides from IsLoaded &&
            // IsVisible alone.
            Loaded += (s, e) => UpdateListening();
            Unloaded += (s, e) => UpdateListening();
            IsVisibleChanged += (s, e) => UpdateListening();
        }

        public HidDeviceViewModel Hid
        {
            get { return (HidDeviceViewModel)GetValue(HidProperty); }
            set { SetValue(HidProperty, value); }
        }

        private void UpdateListening()
        {
            // Only report while actually on screen.
            var target = IsLoaded && IsVisible ? Hid : null;
            // Same target as before: returning here keeps the listener from being added twice.
            if (ReferenceEquals(target, _listeningTo))
            {
                return;
            }
            // Detach from the old device before attaching to the new one, so at most one device
            // feeds this overlay.
            if (_listeningTo != null)
            {
                _listeningTo.RemoveButtonListener(_buttonListener);
            }
            _listeningTo = target;
            if (_listeningTo != null)
            {
                _listeningTo.AddButtonListener(_buttonListener);
            }
            else
            {
                // When listening stops, lines, encoder counts and rotary state are dropped and
                // pending deselect timers are stopped, so none of them can add a line while hidden.
                Lines.Children.Clear();
                _linesById.Clear();
                _encoderSteps.Clear();
                ResetRotaryState();
            }
        }

        // Button activity may arrive off the UI thread; marshal to the UI thread.
        private void OnButtonChanged(int outputId, bool pressed, double durationMs)
        {
            // Queued rather than run inline. Calls at the same priority run in the order they were
            // queued, so transitions keep their arrival order.
            Dispatcher.BeginInvoke(new Action(() => ShowChange(outputId, pressed, durationMs)));
        }

        // A press and its release are separate lines: a press line popping up while an
        // already-fading release line is on screen reads as "currently held" and hides that
        // the release just happened. Line keys: per output, presses and releases separately.
        private static int PressKey(int outputId) { return outputId * 2; }
        /// <summary>
        /// Example: output 5 uses key 10 for its press line and 11 for its release line, so keys
        /// never collide across outputs.
        /// </summary>
        private static int ReleaseKey(int outputId) { return outputId * 2 + 1; }

        private void ShowChange(int outputId, bool pressed, double durationMs)
        {
            // A null name (outputs 64–79) means the transition is ignored entirely.
            string name = GetName(outputId, out bool isRotaryPosition, out bool isEncoderStep,
                out int rotarySide);
            if (name == null)
            {
                return;
            }
            // rotarySide stays -1 when the inputs span both switches; such positions skip latching
            // and get ordinary lines.
            if (isRotaryPosition && rotarySide >= 0 && HandleRotaryPosition(outputId, rotarySide,
                pressed, durationMs))
            {
                return;
            }
            ShowLine(outputId, name, pressed, durationMs, isRotaryPosition, isEncoderStep);
        }

        private void ShowLine(int outputId, string name, bool pressed, double durationMs,
            bool isRotaryPosition, bool isEncoderStep)
        {
            // Encoder detents are pressed-then-released by the firmware but behave in one
            // direction only, so a press-and-fade pair would claim you're still holding it
            // and would imply CCW/CW mean different things.
            if (isEncoderStep)
            {
                ShowEncoderStep(outputId, name, pressed, durationMs);
                return;
            }

            string pressedWord = isRotaryPosition ? "selected" : "pressed";
            string releasedWord = isRotaryPosition ? "deselected" : "released";
            if (pressed)
            {
                // An existing press line is reused, so repeated presses update one line instead of
                // stacking.
                var press = GetOrCreateLine(PressKey(outputId));
                SetText(press, name + " · " + pressedWord);
                MoveToTop(press);
                // A still-fading release line of the same button animates this one, which
                // would make the fresh press start already transparent and fade out.
                press.BeginAnimation(OpacityProperty, null);
                press.Opacity = 1;
            }
            else
            {
                // Stamp the held-for time on the line you watched go down (if it's still
                // around), then add a separate release line that fades on its own.
                if (_linesById.TryGetValue(PressKey(outputId), out var press))
                {
                    // Without a positive duration the press text is left as it was.
                    if (durationMs > 0)
                    {
                        SetText(press, string.Format("{0} · {1} · {2:0} ms", name, pressedWord, durationMs));
                    }
                    // The press line fades too, and is removed only when its own fade completes.
                    StartFade(press, PressKey(outputId));
                }
                var release = GetOrCreateLine(ReleaseKey(outputId));
                SetText(release, name + " · " + releasedWord);
                MoveToTop(release);
                StartFade(release, ReleaseKey(outputId));
            }

            // MoveToTop inserts at index 0, so the last child is the oldest. RemoveLine also
            // unregisters it, so that key gets a fresh line next time.
            while (Lines.Children.Count > MaxLines)
            {
                RemoveLine((Border)Lines.Children[Lines.Children.Count - 1]);
            }
        }

        private void ShowEncoderStep(int outputId, string name, bool pressed, double durationMs)
        {
            int key = PressKey(outputId);
            var line = GetOrCreateLine(key);
            if (pressed)
            {
                // TryGetValue leaves steps at 0 when there is no entry, so the first step shows a
                // count of 1.
                _encoderSteps.TryGetValue(key, out int steps);
                _encoderSteps[key] = steps + 1;
                SetText(line, EncoderText(name, steps + 1, 0));
                MoveToTop(line);
                // Clearing the fade revives the line, and the count keeps growing; it only
                // restarts once RemoveLine drops the line or listening stops.
                line.BeginAnimation(OpacityProperty, null);
                line.Opacity = 1;
            }
            else
            {
                _encoderSteps.TryGetValue(key, out int steps);
                // Math.Max keeps a release with no recorded step reading "turned" instead of a
                // zero count.
                SetText(line, EncoderText(name, Math.Max(steps, 1), durationMs));
                // A release whose press line is gone gets a fresh line, shown here.
                if (!Lines.Children.Contains(line))
                    MoveToTop(line);
                StartFade(line, key);
            }

            while (Lines.Children.Count > MaxLines)
            {
                RemoveLine((Border)Lines.Children[Lines.Children.Count - 1]);
            }
        }

        private static string EncoderText(string name, int steps, double pulseMs)
        {
            // Example: steps 3 and pulseMs 50 give "name · turned ×3 · 50 ms"; steps 1 and pulseMs
            // 0 give "name · turned".
            string counted = steps > 1 ? string.Format("{0} · turned ×{1}", name, steps)
                                       : name + " · turned";
            return pulseMs > 0 ? string.Format("{0} · {1:0} ms", counted, pulseMs) : counted;
        }

        private Border GetOrCreateLine(int key)
        {
            if (_linesById.TryGetValue(key, out var existing))
            {
                return existing;
            }
            // Alpha 176 of 255 is about 69 % opaque black.
            var line = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(176, 0, 0, 0)),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 1, 6, 2),
                Margin = new Thickness(0, 0, 0, 2),
                HorizontalAlignment = HorizontalAlignment.Right,
                Child = new TextBlock { FontSize = 12, Foreground = Brushes.White },
            };
            // Registered here but not yet shown; MoveToTop inserts it into Lines.
            _linesById[key] = line;
            return line;
        }

        private static void SetText(Border line, string text)
        {
            ((TextBlock)line.Child).Text = text;
        }

        private void MoveToTop(Border line)
        {
            // Remove does nothing for a line that isn't shown yet; the insert then places it at
            // the top either way.
            Lines.Children.Remove(line);
            Lines.Children.Insert(0, line);
        }

        private void StartFade(Border line, int key)
        {
            // The fade runs from 1 to 0 and starts only after HoldTime.
            var fade = new DoubleAnimation(1, 0, new Duration(FadeTime));
            fade.BeginTime = HoldTime;
            fade.Completed += (s, e) =>
            {
                // Only remove if this line wasn't retired (or repurposed) while fading.
                if (_linesById.TryGetValue(key, out var current) && ReferenceEquals(current, line)
                    && line.Opacity <= 0.01)
                {
                    RemoveLine(line);
                }
            };
            line.BeginAnimation(OpacityProperty, fade);
        }

        private void RemoveLine(Border line)
        {
            // A fade that didn't get to run out owns the opacity; leave it dangling and the
            // next animation start interpolates from the held value.
            line.BeginAnimation(OpacityProperty, null);
            Lines.Children.Remove(line);
            // ToList takes a snapshot first, because removing from the dictionary while
            // enumerating it would throw.
            foreach (int key in _linesById.Where(kv => kv.Value == line).Select(kv => kv.Key).ToList())
            {
                _linesById.Remove(key);
                // Dropping the count makes the next encoder step on this key start again at 1.
                _encoderSteps.Remove(key);
            }
        }

        // Returns true when the transition was absorbed into the latched-position state.
        private bool HandleRotaryPosition(int outputId, int side, bool pressed, double durationMs)
        {
            // A switch set to encoder mode reports plain transitions, so they are not latched.
            if (IsEncoderMode(side))
            {
                return false;
            }
            if (pressed)
            {
                // A press arriving while its own deselect is still pending cancels that deselect.
                // Nothing is shown, and the existing "selected" line stays.
                if (_pendingDeselect.TryGetValue(outputId, out var pending))
                {
                    // A release-then-press inside the re-report window — the pair wasn't
                    // a real selection at all.
                    pending.Timer.Stop();
                    _pendingDeselect.Remove(outputId);
                    return true;
                }
                // Swallow the press and mark its coming release to be swallowed as well.
                if (_rotaryPosition[side] == outputId)
                {
                    // Re-report of the position that's already on screen.
                    _suppressDeselect.Add(outputId);
                    return true;
                }
                // Show any pending deselect on this side before latching, so the new "selected"
                // line lands above it.
                FlushPendingDeselects(side);
                _rotaryPosition[side] = outputId;
                return false;
            }
            // This is the release that pairs with a swallowed re-report press.
            if (_suppressDeselect.Remove(outputId))
            {
                return true;
            }
            // Release of the latched position. It is held back for ReReportWindow (250 ms) while
            // the position stays latched.
            if (_rotaryPosition[side] == outputId)
            {
                var timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = ReReportWindow };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    // The reference check makes a tick from a timer whose entry was since replaced
                    // do nothing.
                    if (_pendingDeselect.TryGetValue(outputId, out var entry) && ReferenceEquals(entry.Timer, timer))
                    {
                        _pendingDeselect.Remove(outputId);
                        ShowDeferredDeselect(outputId, entry.DurationMs);
                    }
                };
                _pendingDeselect[outputId] = (side, timer, durationMs);
                timer.Start();
                return true;
            }
            // Release of a position that isn't latched gets an ordinary release line.
            return false;
        }

        private void FlushPendingDeselects(int side)
        {
            // ToList is needed because entries are removed inside the loop.
            foreach (var kv in _pendingDeselect.Where(kv => kv.Value.Side == side).ToList())
            {
                kv.Value.Timer.Stop();
                _pendingDeselect.Remove(kv.Key);
                ShowDeferredDeselect(kv.Key, kv.Value.DurationMs);
            }
        }

        private void ShowDeferredDeselect(int outputId, double durationMs)
        {
            // The name is looked up again when the line is shown; a null name drops the line.
            string name = GetName(outputId, out bool isRotaryPosition, out bool isEncoderStep,
                out _);
            if (name != null)
            {
                ShowLine(outputId, name, false, durationMs, isRotaryPosition, isEncoderStep);
            }
        }

        private bool IsEncoderMode(int side)
        {
            // With no active device or settings, positions are treated as latching (non-encoder).
            var settings = Hid?.ActiveDevice?.ConfigSettings;
            if (settings == null)
            {
                return false;
            }
            var mode = side == 0 ? settings.RotarySwitchLeftMode : settings.RotarySwitchRightMode;
            return mode == TalvaZo.Renvenex.Models.RenvenexRotarySwitchMode.Encoder;
        }

        private void ResetRotaryState()
        {
            foreach (var entry in _pendingDeselect.Values)
            {
                entry.Timer.Stop();
            }
            _pendingDeselect.Clear();
            _suppressDeselect.Clear();
            _rotaryPosition[0] = null;
            _rotaryPosition[1] = null;
        }

        // Names come from the same profile the button mapping is configured from.
        private string GetName(int outputId, out bool isRotaryPosition, out bool isEncoderStep,
            out int rotarySide)
        {
            isRotaryPosition = false;
            isEncoderStep = false;
            rotarySide = -1;
            // Ranges: 80 and up are shown by number without a lookup, 64–79 are ignored, 0–63 are
            // looked up on the device.
            if (outputId >= TalvaZo.Renvenex.Models.RenvenexModifierInputs.FirstShiftedIdLeft)
            {
                return string.Format("Modified · #{0}", outputId);
            }
            if (outputId > TalvaZo.Renvenex.Models.RenvenexModifierInputs.MaxInputId)
            {
                return null;
            }
            var device = Hid?.ActiveDevice;
            var inputIndexes = device?.FindInputsForOutputId(outputId);
            // Unmapped or no device: shown as "#n" with both flags false, so it gets an ordinary
            // press/release line.
            if (inputIndexes == null || inputIndexes.Count == 0)
            {
                return string.Format("#{0}", outputId);
            }
            // Both use All, so a mix of input kinds counts as neither and is shown as an ordinary
            // button.
            isRotaryPosition = inputIndexes.All(TalvaZo.Renvenex.Models.RenvenexModifierInputs.IsRotaryPosition);
            isEncoderStep = inputIndexes.All(TalvaZo.Renvenex.Models.RenvenexModifierInputs.IsEncoderStep);
            if (isRotaryPosition)
            {
                // The side is taken from the first input and kept only when every input is on that
                // same side.
                bool isLeft = TalvaZo.Renvenex.Models.RenvenexModifierInputs.IsOwnRotaryPosition(
                    inputIndexes[0], true);
                if (inputIndexes.All(i => TalvaZo.Renvenex.Models.RenvenexModifierInputs.IsOwnRotaryPosition(i, isLeft)))
                {
                    rotarySide = isLeft ? 0 : 1;
                }
            }
            // Example: two inputs on output 12 give "A / B · #12".
            return string.Format("{0} · #{1}",
                string.Join(" / ", inputIndexes.Select(device.GetInputName)), outputId);
        }
    }
}
