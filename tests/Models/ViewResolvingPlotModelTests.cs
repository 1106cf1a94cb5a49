/*
 * Checks that ViewResolvingPlotModel lets a second view attach and replace the first, while a
 * plain OxyPlot PlotModel refuses the second view.
 */
using System;
using CalsaRen.Common.Extensions;
using OxyPlot;
using Xunit;

namespace Program.Tests.Models
{
    /// <summary>
    /// A page created anew by SimHub takes over the shared plot model from the older page.
    /// </summary>
    public class ViewResolvingPlotModelTests
    {
        [Fact]
        public void SecondViewTakesOverWhereAPlainModelRefuses()
        {
            var first = new View();
            var second = new View();
            IPlotModel model = new ViewResolvingPlotModel();
            IPlotModel plain = new PlotModel();
            model.AttachPlotView(first);
            plain.AttachPlotView(first);

            model.AttachPlotView(second);

            Assert.Same(second, ((PlotModel)model).PlotView);
            Assert.Throws<InvalidOperationException>(() => plain.AttachPlotView(second));
            // Keeps the first view alive past the plain model's refusal, because PlotModel refuses
            // only while its current view has not been collected.
            GC.KeepAlive(first);
        }

        /// <summary>
        /// A do-nothing IPlotView with no model or controller and a fixed 100 × 100 client area,
        /// which is enough for it to be attached.
        /// </summary>
        private sealed class View : IPlotView
        {
            public PlotModel ActualModel => null;
            Model IView.ActualModel => null;
            public IController ActualController => null;
            public OxyRect ClientArea => new OxyRect(0, 0, 100, 100);
            public void HideTracker() { }
            public void HideZoomRectangle() { }
            public void InvalidatePlot(bool updateData = true) { }
            public void SetClipboardText(string text) { }
            public void SetCursorType(CursorType cursorType) { }
            public void ShowTracker(TrackerHitResult trackerHitResult) { }
            public void ShowZoomRectangle(OxyRect rectangle) { }
        }
    }
}
