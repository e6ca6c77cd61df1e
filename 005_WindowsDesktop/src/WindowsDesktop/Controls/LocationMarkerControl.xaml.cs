using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvatia;
using Cyvatia.Controls.ViewModels;
using MiteRia.ViewModels.Controls;
using MiteRia.Views;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for LocationMarkerControl.xaml
    /// </summary>
    public partial class LocationMarkerControl : UserControl
    {
        public LocationMarkerControl()
        {
            InitializeComponent();
        }

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            if (DataContext is LocationMarkerControlViewModel model)
                model.SelectThisMarker();
        }
    }
}
