/*
 * Shows a tick at RenvenexLedThemes.TelemetrySliderNormalMaximum on the Slider inside
 * TelemetryMasterSlider only while the LedsViewModel reports IsTelemetryExtended. The tick is
 * refreshed on Loaded, when that control's visibility changes, when the DataContext changes and
 * when that property is raised, and a depth-first visual tree search finds the inner slider.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CalsaRen.Plugin.ViewModels;
using SimHub.Plugins.UI;
using TalvaZo.Renvenex.Models;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for LedsView.xaml
    /// </summary>
    public partial class LedsView : UserControl
    {
        private INotifyPropertyChanged _viewModel;

        public LedsView()
        {
            InitializeComponent();
            Loaded += (s, e) => UpdateTelemetryTick();
            TelemetryMasterSlider.IsVisibleChanged += (s, e) => UpdateTelemetryTick();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous view model so only the current DataContext triggers
            // refreshes.
            if (_viewModel != null)
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            _viewModel = e.NewValue as INotifyPropertyChanged;
            if (_viewModel != null)
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            UpdateTelemetryTick();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LedsViewModel.IsTelemetryExtended))
                Dispatcher.BeginInvoke(new System.Action(UpdateTelemetryTick));
        }

        private void UpdateTelemetryTick()
        {
            // Builds the control template so the inner Slider exists before the search; if it is
            // still absent, the refresh is skipped.
            TelemetryMasterSlider.ApplyTemplate();
            var slider = FindChild<Slider>(TelemetryMasterSlider);
            if (slider == null)
                return;
            // A missing DataContext, or one that is not a LedsViewModel, counts as not extended.
            var extended = (DataContext as LedsViewModel)?.IsTelemetryExtended == true;
            slider.Ticks = new DoubleCollection { RenvenexLedThemes.TelemetrySliderNormalMaximum };
            // The tick value is always set; TickPlacement None is what hides it.
            slider.TickPlacement = extended ? TickPlacement.TopLeft : TickPlacement.None;
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            // Each node is checked before its children, and the children are searched in order, so
            // the first match is returned.
            if (parent is T typed)
                return typed;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var found = FindChild<T>(VisualTreeHelper.GetChild(parent, i));
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
