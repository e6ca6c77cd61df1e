/*
 * Settings window view model that exposes four child settings view models, each resolved from the
 * IoC container the first time its property is read and cached after that. Both closing the window
 * and disposing the view model take agency settings out of edit mode without saving them. A
 * confirmation handler passes a confirmation result on to a callback carried by nested event args.
 */
using MiteRia.Resources.Interface;
using Util.MVVM;
using Util.MVVM.Interface;
using WindowsDesktop.Windows.ViewModels.Interface;
using Util.Dispatcher;
using Util.Ioc;
using MiteRia.ViewModels.Controls.Interface;
using MiteRia.Data;
using WindowsDesktop.Controls.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class SettingsWindowViewModel : ViewModelBase, ISettingsWindowViewModel
    {
        #region Fields

        private IDispatchHelper _dispatchHelper;
        private IGeneralSettingsControlViewModel _generalSettingsViewModel;
        private IMapSettingsControlViewModel _mapSettingsViewModel;
        private IAgencySettingsControlViewModel _agencySettingsViewModel;
        private IAdvancedSettingsControlViewModel _advancedSettingsViewModel;

        /// <summary>
        /// The first read resolves the instance from the container and stores it in the field.
        /// Every later read returns that same cached instance. The other three settings properties
        /// follow the same pattern.
        /// </summary>
        public IAdvancedSettingsControlViewModel AdvancedSettingsViewModel
        {
            get
            {
                if (_advancedSettingsViewModel == null)
                {
                    _advancedSettingsViewModel = Ioc.Container.GetInstance<IAdvancedSettingsControlViewModel>();
                }

                return _advancedSettingsViewModel;
            }
        }

        public IGeneralSettingsControlViewModel GeneralSettingsViewModel 
        {
            get
            {
                if (_generalSettingsViewModel == null)
                {
                    _generalSettingsViewModel = Ioc.Container.GetInstance<IGeneralSettingsControlViewModel>();
                }

                return _generalSettingsViewModel;
            }
        }

        public IMapSettingsControlViewModel MapSettingsViewModel
        {
            get
            {
                if (_mapSettingsViewModel == null)
                {
                    _mapSettingsViewModel = Ioc.Container.GetInstance<IMapSettingsControlViewModel>();
                }

                return _mapSettingsViewModel;
            }
        }
       

        public IAgencySettingsControlViewModel AgencySettingsViewModel 
        { 
            get
            {
                if (_agencySettingsViewModel == null)
                {
                    _agencySettingsViewModel = Ioc.Container.GetInstance<IAgencySettingsControlViewModel>();
                }

                return _agencySettingsViewModel;
            }
        }

        /// <summary>
        /// The handler acts only when param.Value is itself an A91EventArgs with a non-null
        /// Callback; otherwise it does nothing. It copies the outer Confirmed flag onto the inner
        /// args, then invokes the inner callback with those inner args.
        /// </summary>
        private void HandleConfirmationResponse(object sender, A91EventArgs param)
        {
            if (param.Value is A91EventArgs && ((A91EventArgs)param.Value).Callback != null)
            {
                A91EventArgs args = (A91EventArgs)param.Value;
                args.Confirmed = param.Confirmed;
                args.Callback(args);
            }
        }

        #endregion

        #region Constructor

        public SettingsWindowViewModel(IDispatchHelper dispatchHelper, ITranslationModel translationModel) : base (translationModel)
        {
            _dispatchHelper = dispatchHelper;
        }

        #endregion

        #region ViewModelBase Overrides
        /// <summary>
        /// Reading AgencySettingsViewModel here resolves it from the container if it was never
        /// accessed, so disposal may create the instance only to cancel its edit mode. Edit mode is
        /// cancelled before base disposal runs.
        /// </summary>
        protected override void OnDispose()
        {
            AgencySettingsViewModel.CancelEditModeOnAgencies();
            base.OnDispose();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// As in OnDispose, this goes through the lazy property, so it works even if the agency tab
        /// was never opened.
        /// </summary>
        public void WindowClosed()
        {
            // This forces any selected agency settings to be reverted to non-edit mode but
            // not saved so that on the next open of this window, the agency will not already
            // be in edit mode.
            AgencySettingsViewModel.CancelEditModeOnAgencies();
        }

        #endregion
    }
}
