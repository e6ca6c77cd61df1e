/*
 * Builds the personnel page's view model. On construction it fetches every agency from the agency
 * model and passes them to an assignment-list view model resolved from the container, which the
 * view reaches through assignlistvm.
 */
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.ViewModels.Controls;
using MiteRia.ViewModels.Controls.Interface;
using MiteRia.Resources.Interface;
using Util.Ioc;
using Util.MVVM;
using WindowsDesktop.Pages.ViewModels.Interface;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WindowsDesktop.Pages.ViewModels
{
    public class PersonnelPageViewModel : ViewModelBase, IPersonnelPageViewModel
    {
        
        private IAgencyModel _agencyModel;

         private IAssignmentListControlViewModel _assignlistvm;

        /// <summary>
        /// The ViewModel used by the view for the personnel page. 
        /// </summary>
        /// <param name="agencyModel"></param>
        /// <param name="translationModel"></param>
        public PersonnelPageViewModel(IAgencyModel agencyModel, ITranslationModel translationModel) : base(translationModel)
        {
            _agencyModel = agencyModel;
            ObservableCollection<IAgency> agencies = _agencyModel.GetAgencies();
            // Assigning through the property rather than the field raises a change notification,
            // then the list is configured with the full agency collection.
            assignlistvm = Ioc.Container.GetInstance<IAssignmentListControlViewModel>();
            assignlistvm.Configure(agencies);         

        }

        /// <summary>
        /// List control containing assignments from various agencies. 
        /// </summary>
        public IAssignmentListControlViewModel assignlistvm {
            get
            {
                return _assignlistvm;
            }
            set
            {
                _assignlistvm = value;
                // The string must match the property name, including its lower-case spelling, for
                // bindings to update.
                OnPropertyChanged("assignlistvm");
            }
        }
    }
}
