/*
 * Hosts the plugin's main page and passes activation on to its MainPageViewModel. While loaded, it
 * listens to both the application's and its host window's Activated events and calls
 * OnViewActivated on the view model. It removes those handlers again when unloaded.
 */
using CalsaRen.Plugin.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace CalsaRen.Plugin
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    internal partial class MainPage : UserControl
    {
        // The window the Activated handler was attached to; by Unloaded the page may have left it.
        private Window _window;

        public MainPage()
        {
            InitializeComponent();
            // Loaded and Unloaded can fire more than once in WPF, so handlers are attached on each
            // load and detached on each unload rather than once here.
            Loaded += MainPage_Loaded;
            Unloaded += MainPage_Unloaded;
        }
            
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null)
                Application.Current.Activated += Application_Activated;

            // GetWindow returns null while the page is not inside a window; then only the
            // application-level event is used.
            _window = Window.GetWindow(this);
            if (_window != null)
                _window.Activated += Window_Activated;
        }

        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null)
                Application.Current.Activated -= Application_Activated;

            if (_window != null)
                _window.Activated -= Window_Activated;
            _window = null;
        }

        private void Application_Activated(object? sender, System.EventArgs e)
        {
            (DataContext as MainPageViewModel)?.OnViewActivated();
        }

        private void Window_Activated(object? sender, System.EventArgs e)
        {
            (DataContext as MainPageViewModel)?.OnViewActivated();
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any DataContext that is not a MainPageViewModel, including null, is ignored.
            if (DataContext is MainPageViewModel vm)
                vm.OnViewLoaded();
        }
    }
}
