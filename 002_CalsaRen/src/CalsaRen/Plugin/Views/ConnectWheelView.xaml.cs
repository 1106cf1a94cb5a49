using System.Windows;
using System.Windows.Controls;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for ConnectWheelView.xaml
    /// </summary>
    public partial class ConnectWheelView : UserControl
    {
        public ConnectWheelView()
        {
            // Loads the XAML markup: the prompt to connect a wheel.
            InitializeComponent();
        }
    }
}
