using System.Linq;
using System.Reflection;
using OxyPlot;

namespace CalsaRen.Common.Extensions
{
    /// <summary>
    /// A PlotModel that a newly created view can take over while an older view still holds it.
    /// The plugin creates a new page each time SimHub shows it, all sharing one view model, and a
    /// plain PlotModel refuses a second view.
    /// </summary>
    public class ViewResolvingPlotModel : PlotModel, IPlotModel
    {
        private static readonly MethodInfo BaseAttachPlotView = typeof(PlotModel)
            .GetInterfaceMap(typeof(IPlotModel)).TargetMethods
            .First(m => m.Name.EndsWith(nameof(IPlotModel.AttachPlotView)));

        void IPlotModel.AttachPlotView(IPlotView plotView)
        {
            // The older view lets go first, so the base class sees no other view.
            if (plotView != null && PlotView != null && !ReferenceEquals(PlotView, plotView))
            {
                BaseAttachPlotView.Invoke(this, new object?[] { null });
            }
            BaseAttachPlotView.Invoke(this, new object[] { plotView! });
        }
    }
}
