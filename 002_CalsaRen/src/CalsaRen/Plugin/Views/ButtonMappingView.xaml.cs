using System.Windows;
using System.Windows.Controls;
using CalsaRen.Plugin.ViewModels;

namespace CalsaRen.Plugin.Views
{
    /// <summary>
    /// Interaction logic for ButtonMappingView.xaml
    /// </summary>
    public partial class ButtonMappingView : UserControl
    {
        public ButtonMappingView()
        {
            // Loads the XAML markup: the mapping rows, Save and Revert, and the pressed-inputs overlay.
            InitializeComponent();
        }
    }
}
