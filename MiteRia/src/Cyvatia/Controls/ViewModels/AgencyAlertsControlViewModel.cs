/*
 * Keeps a list of agencies in step with one alerts-list view model that shows the selected
 * agency's alerts, and passes alert selection, alert arrival and agency changes on through
 * handler-valued properties. Configure sets Agencies, which takes a new alerts-list view model
 * from the IoC container and configures it with the first agency, or with a new empty Agency when
 * the list is empty. Alerts raised by the notification center or by the alerts list both go to
 * HandleReceivedAlert. When the alert belongs to another listed agency, that agency becomes
 * current before AlertReceivedEvent is raised. OnDispose detaches from the notification center.
 */
namespace Cyvatia.Controls.ViewModels
{
    using MiteRia.Data;
    using MiteRia.Data.Interface;
    using MiteRia.Notifications.Interface;
    using MiteRia.ViewModels.Controls.Interface;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using MiteRia.Resources.Interface;

    using Util.Ioc;
    using Util.MVVM;
    
    public class AgencyAlertsControlViewModel : ViewModelBase, IAgencyAlertsControlViewModel
    {
        #region Attributes

        /// <summary>
        /// Subscribed to in the constructor and unsubscribed in OnDispose.
        /// </summary>
        private INotificationCenter _notificationCenter;

        private IAlertsListControlViewModel _alertsListControlViewModel;
        private ObservableCollection<IAgency> _agencies;

        /// <summary>
        /// Handler delegates exposed through plain properties rather than event accessors, so
        /// assigning a property replaces any earlier handler.
        /// </summary>
        private event EventHandler<A91EventArgs> _alertSelectedEvent;

        private event EventHandler<A91EventArgs> _alertReceivedEvent;

        private event EventHandler<A91EventArgs> _agencySelectedEvent;
    
        #endregion Attributes

        #region Constructor

        public AgencyAlertsControlViewModel(INotificationCenter notificationCenter,ITranslationModel translationModel) : base(translationModel)
        {
            _notificationCenter = notificationCenter;
            _notificationCenter.AlertReceivedEvent += HandleReceivedAlert;
        }
        
        #endregion Constructor

        #region Properties

        public EventHandler<A91EventArgs> AlertSelectedEvent
        {
            get
            {
                return _alertSelectedEvent;
            }
            set
            {
                _alertSelectedEvent = value;
            }
        }

        public EventHandler<A91EventArgs> AlertReceivedEvent
        {
            get
            {
                return _alertReceivedEvent;
            }
            set
            {
                _alertReceivedEvent = value;
            }
        }

        public EventHandler<A91EventArgs> AgencySelectedEvent
        {
            get
            {
                return _agencySelectedEvent;
            }
            set
            {
                _agencySelectedEvent = value;
            }
        }

        public IAlertsListControlViewModel CurrentAgencyAlerts {

            get
            {
                return _alertsListControlViewModel;
            }
            set
            {
                _alertsListControlViewModel = value;
                // Subscribing here lets the new list's selections and received alerts reach this
                // view model. Both property names are notified because CurrentAgency is read
                // through this list.
                _alertsListControlViewModel.AlertSelectedEvent += HandleSelectedAlert;
                _alertsListControlViewModel.AlertReceivedEvent += HandleReceivedAlert;
                OnPropertyChanged("CurrentAgencyAlerts");
                OnPropertyChanged("CurrentAgency");

            }

        }

        /// <summary>
        /// Passes the list's selection on unchanged, keeping the list as sender.
        /// </summary>
        private void HandleSelectedAlert(object sender, A91EventArgs e)
        {
            if(AlertSelectedEvent != null)
            {
                AlertSelectedEvent(sender, e);
            }
        }

        /// <summary>
        /// Has no field of its own: reads and writes Agency on CurrentAgencyAlerts, so Agencies
        /// must be set before this is used.
        /// </summary>
        public IAgency CurrentAgency {

            get
            {
                return CurrentAgencyAlerts.Agency;
            }

            set
            {
                CurrentAgencyAlerts.Agency = value;
                if (AgencySelectedEvent != null)
                {
                    // The event carries the agency read back from the list after the assignment.
                    AgencySelectedEvent(this, new A91EventArgs { Agency = CurrentAgencyAlerts.Agency});
                }
                OnPropertyChanged("CurrentAgency");
                OnPropertyChanged("CurrentAgencyAlerts");
            }

        }

        public ObservableCollection<IAgency> Agencies 
        { 
            get
            {
                return _agencies;
            }
            set
            {
                _agencies = value;
                OnPropertyChanged("Agencies");

                //Auto generate first alerts control
                if(_agencies.Count > 0)
                {
                    CurrentAgencyAlerts = Ioc.Container.GetInstance<IAlertsListControlViewModel>();
                    CurrentAgencyAlerts.Configure(_agencies[0]);
                }else
                {
                    //Auto generate DUMMY alerts control
                    CurrentAgencyAlerts = Ioc.Container.GetInstance<IAlertsListControlViewModel>();
                    CurrentAgencyAlerts.Configure(new Agency());
                }

            }
        }

        #endregion Properties

        #region Functions

        private void HandleReceivedAlert(object sender, A91EventArgs e)
        {
            // Events without an Alert are ignored.
            if(e.Alert != null)
            {
                if(e.Alert.Agency != CurrentAgency.Id)
                {
                    //change agency to corresponding to received alert
                    for(int i = 0; i < Agencies.Count; i++)
                    {
                        if(Agencies[i].Id == e.Alert.Agency)
                        {
                            CurrentAgency = Agencies[i];
                            if (AlertReceivedEvent != null)
                            {
                                // The forwarded event carries only the Alert, with this view model
                                // as sender.
                                AlertReceivedEvent(this, new A91EventArgs { Alert = e.Alert});
                            }
                            return;
                        }
                    }
                }
                else
                {
                    if (AlertReceivedEvent != null)
                    {
                        AlertReceivedEvent(this, new A91EventArgs { Alert = e.Alert });
                    }

                }
            }
        }

        public void Configure(ObservableCollection<IAgency> agencies)
        {
            // Same as setting Agencies, including creating a new alerts list.
            Agencies = agencies;
        }


        protected override void OnDispose()
        {
            base.OnDispose();

            // Removes the handler added in the constructor.
            _notificationCenter.AlertReceivedEvent -= HandleReceivedAlert;
        }
        #endregion Functions

    }
}
