/*
 * Code-behind for a marker control whose touch-up handler asks its view model to select this
 * marker when a touch ends on its grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvatia;
using Cyvatia.Controls.ViewModels;
using MiteRia.ViewModels.Controls;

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

        private void Grid_TouchUp(object sender, InputEventArgs e)
        {
            // Does nothing unless the DataContext is a LocationMarkerControlViewModel, so a null
            // context is ignored.
            if (DataContext is LocationMarkerControlViewModel model)
                model.SelectThisMarker();
        }
    }
}
