using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for HeaderView.xaml
    /// </summary>
    public partial class HeaderView : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined content; the update link opens through the handler below.
        /// </summary>
        public HeaderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the plugin update page in the default browser.
        /// </summary>
        private void PluginUpdateLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
