using System.Windows.Controls;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for HeaderView.xaml
    /// </summary>
    public partial class HeaderView : UserControl
    {
        /// <summary>
        /// No behaviour beyond loading the XAML-defined content.
        /// </summary>
        public HeaderView()
        {
            InitializeComponent();
        }
    }
}
