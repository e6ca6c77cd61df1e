/*
 * Hosts an alert create or edit control in a window. The title starts as the create text, and
 * Configure switches it to an edit title for an existing alert, resolves a fresh control view
 * model from the container, passes the alert on and listens for ControlClosed. Closing through the
 * control, the window's own close path via WindowClosed, and disposal each call CancelEdit on the
 * control view model, so none of them reaches the control until Configure has run.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System.Windows;
using Util.Ioc;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class CreateAlertWindowViewModel : ViewModelBase, ICreateAlertWindowViewModel
    {
        private ITranslationModel _translationModel;

        private string _windowTitle;
        public string WindowTitle
        {
            get
            {
                return _windowTitle;
            }
            set
            {
                _windowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        public ICreateAlertControlViewModel _createAlertControlViewModel;
        public ICreateAlertControlViewModel CreateAlertControlViewModel
        {
            get
            {
                return _createAlertControlViewModel;
            }
            set
            {
                _createAlertControlViewModel = value;
                OnPropertyChanged("CreateAlertControlViewModel");
            }
        }

        public CreateAlertWindowViewModel(ITranslationModel translationModel) : base(translationModel)
        {
            _translationModel = translationModel;
            _windowTitle = _translationModel.TranslationDictionary["CREATE_ALERT"];
        }

        public void Configure(IAlert editAlert = null)
        {
            // An alert counts as existing only when it is non-null with a nonzero Id; a null alert
            // or Id 0 keeps the create title set in the constructor. E.g. Id 5 with description
            // Garden gives the EDIT_ALERT_COLON text followed by Garden.
            if (editAlert != null && editAlert.Id != 0)
            {
                if (!string.IsNullOrEmpty(editAlert.Description))
                {
                    WindowTitle = _translationModel.TranslationDictionary["EDIT_ALERT_COLON"] + editAlert.Description;
                }
                else
                {
                    WindowTitle = _translationModel.TranslationDictionary["EDIT_ALERT"];
                }
            }

            // Each call replaces the control view model with a newly resolved instance before
            // configuring it with the alert, which may be null.
            CreateAlertControlViewModel = Ioc.Container.GetInstance<ICreateAlertControlViewModel>();
            CreateAlertControlViewModel.Configure(editAlert);
            CreateAlertControlViewModel.ControlClosed += CreateAlertControlViewModel_ControlClosed;
        }

        private void CreateAlertControlViewModel_ControlClosed(object sender, A91EventArgs e)
        {
            // Only a Window sender is closed, and CancelEdit is called on the control before the
            // window closes.
            if (e.Window is Window)
            {
                CancelAlertEdit();
                ((Window)e.Window).Close();
            }
        }

        private void CancelAlertEdit()
        {
            // The field is null until Configure has run, so closing or disposing an unconfigured
            // window does nothing here.
            if (CreateAlertControlViewModel != null)
            {
                CreateAlertControlViewModel.CancelEdit();
            }
        }

        public void WindowClosed()
        {
            CancelAlertEdit();
        }

        protected override void OnDispose()
        {
            CancelAlertEdit();
            base.OnDispose();
        }
    }
}
