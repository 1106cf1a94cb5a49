// Stand-in for OxyPlot.Wpf's PlotView control: it holds a PlotModel and is attached to it as its
// view, but draws nothing.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue, (PlotModel)e.NewValue)));

        public PlotView()
        {
            // An unloaded view lets go of its model, and takes it back when it is shown again.
            Loaded += (s, e) => Attach(Model);
            Unloaded += (s, e) => Detach(Model);
        }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            Detach(oldModel);
            Attach(newModel);
        }

        private void Attach(PlotModel model)
        {
            if (model != null)
            {
                ((IPlotModel)model).AttachPlotView(this);
            }
        }

        /// <summary>
        /// Only lets go when the model still names this view, so a view that has since taken the
        /// model over keeps it.
        /// </summary>
        private void Detach(PlotModel model)
        {
            if (model != null && ReferenceEquals(model.PlotView, this))
            {
                ((IPlotModel)model).AttachPlotView(null);
            }
        }

        /// <summary>
        /// Brings the model up to date; nothing is drawn.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            ((IPlotModel)Model)?.Update(updateData);
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideTracker()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void HideZoomRectangle()
        {
        }
    }
}
