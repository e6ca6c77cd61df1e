/*
 * Hosts a marker creation control inside a given window and closes that window when the control
 * raises ControlClosed. Configure stores the window, then resolves and configures a control view
 * model from the container; the CreateMarkerViewModel getter resolves an unconfigured one lazily
 * if it is read first. The close handler uses the stored window, so Configure must supply it
 * before the control can close.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Windows;
using Util.Ioc;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class CreateMarkerWindowViewModel : ViewModelBase, ICreateMarkerWindowViewModel
    {
        private Window _window;

        private ICreateMarkerControlViewModel _createMarkerViewModel;
        public ICreateMarkerControlViewModel CreateMarkerViewModel
        {
            get
            {
                // This lazy path runs only while Configure has not set the field, and the instance
                // it creates is not configured with a marker.
                if (_createMarkerViewModel == null)
                {
                    _createMarkerViewModel = Ioc.Container.GetInstance<ICreateMarkerControlViewModel>();
                    _createMarkerViewModel.ControlClosed += CreateMarkerViewModel_ControlClosed;
                }

                return _createMarkerViewModel;
            }
        }

        private void CreateMarkerViewModel_ControlClosed(object sender, A91EventArgs e)
        {
            _window.Close();
        }

        public CreateMarkerWindowViewModel(ITranslationModel translationModel) : base(translationModel)
        {

        }

        public void Configure(Window window, IMarkerLocation newmarker = null)
        {
            if (window == null)
            {
                // A null window is rejected up front because the ControlClosed handler closes it
                // later.
                throw new ArgumentNullException("window");
            }

            _window = window;

            // Replaces any instance the getter created earlier with a new one configured with the
            // given marker, which may be null.
            _createMarkerViewModel = Ioc.Container.GetInstance<ICreateMarkerControlViewModel>();
            _createMarkerViewModel.Configure(newmarker);
            _createMarkerViewModel.ControlClosed += CreateMarkerViewModel_ControlClosed;
        }
    }
}
