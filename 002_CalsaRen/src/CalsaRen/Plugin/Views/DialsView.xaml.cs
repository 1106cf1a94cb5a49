using System.Windows.Controls;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for DialsView.xaml
    /// </summary>
    public partial class DialsView : UserControl
    {
        /// <summary>
        /// No behaviour beyond loading the XAML-defined content.
        /// </summary>
        public DialsView()
        {
            InitializeComponent();
        }
    }
}
