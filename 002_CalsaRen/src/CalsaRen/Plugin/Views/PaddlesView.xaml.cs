using System.Windows.Controls;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for PaddlesView.xaml
    /// </summary>
    public partial class PaddlesView : UserControl
    {
        /// <summary>
        /// No behaviour beyond loading the XAML-defined content.
        /// </summary>
        public PaddlesView()
        {
            InitializeComponent();
        }
    }
}
