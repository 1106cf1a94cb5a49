/*
 * Displays a firmware update driven by a DfuDeviceManager. Subscribe hooks its progress and log
 * events, each handler marshals its work to the dispatcher, and OnUpdateComplete shows the
 * outcome. Raw log lines are reduced to a few stage summaries, each shown once, and OnClosed
 * unsubscribes from the manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using CalsaRen.Renvenex.Hid;
using CalsaRen.Plugin.ViewModels;

namespace CalsaRen.Plugin.Views
{
    public partial class FirmwareUpdateWindow : Window
    {
        private readonly FirmwareUpdateViewModel _viewModel;
        private DfuDeviceManager _dfuDeviceManager;
        /// <summary>
        /// Stage summaries already shown; the log list and status text change only when a stage
        /// first appears.
        /// </summary>
        private readonly HashSet<string> _loggedStages = new HashSet<string>();

        public FirmwareUpdateWindow()
        {
            _viewModel = new FirmwareUpdateViewModel();
            DataContext = _viewModel;
            InitializeComponent();
        }

        public void Subscribe(DfuDeviceManager dfuDeviceManager)
        {
            _dfuDeviceManager = dfuDeviceManager;
            _dfuDeviceManager.OnFirmwareProgress += OnProgress;
            _dfuDeviceManager.OnFirmwareLog += OnLog;
        }

        /// <summary>
        /// Clears the reference after detaching, so a second call does nothing.
        /// </summary>
        private void Unsubscribe()
        {
            if (_dfuDeviceManager != null)
            {
                _dfuDeviceManager.OnFirmwareProgress -= OnProgress;
                _dfuDeviceManager.OnFirmwareLog -= OnLog;
                _dfuDeviceManager = null;
            }
        }

        private void OnProgress(int percent)
        {
            Dispatcher.InvokeAsync(() =>
            {
                _viewModel.Progress = percent;
                // The percent is shown as given; for example 42 yields "Downloading firmware...
                // 42%".
                _viewModel.StatusText = $"Downloading firmware... {percent}%";
            });
        }

        private void OnLog(string message)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                message = message.Trim();
                string summary = null;
                // These are case-sensitive substring tests checked in this order, and the first
                // match wins; lines that match none are ignored.
                if (message.Contains("Erasing"))
                {
                    summary = "Erasing flash memory...";
                }
                else if (message.Contains("Download in Progress"))
                {
                    summary = "Flashing firmware...";
                }
                else if (message.Contains("File download complete"))
                {
                    summary = "Verifying...";
                }
                else if (message.Contains("Start operation") || message.Contains("RUNNING"))
                {
                    summary = "Restarting wheel...";
                }

                if (summary == null)
                {
                    return;
                }

                // Repeated device lines, such as many "Download in Progress" messages, therefore
                // add only one "Flashing firmware..." entry.
                if (_loggedStages.Contains(summary))
                {
                    return;
                }

                _loggedStages.Add(summary);
                _viewModel.LogMessages.Add(summary);
                _viewModel.StatusText = summary;
            });
        }

        public void OnUpdateComplete(bool success)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                _viewModel.IsSuccess = success;
                _viewModel.IsComplete = true;

                if (success)
                {
                    _viewModel.Progress = 100;
                    _viewModel.StatusText = "Update successful. Your wheel is restarting and will reconnect automatically.";
                    // On success the message stays visible for two seconds and then the window
                    // closes itself; on failure the window stays open for the user to close.
                    await Task.Delay(2000);
                    Close();
                }
                else
                {
                    _viewModel.StatusText = "The update could not be completed. Please try again or contact CalsaRen support.";
                }
            });
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Detaches from the manager so its events no longer reach this closed window.
            Unsubscribe();
            base.OnClosed(e);
        }
    }
}
