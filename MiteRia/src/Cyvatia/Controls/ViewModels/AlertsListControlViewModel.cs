/*
 * Keeps a newest-first, bindable list of one agency's alerts. Setting Agency, directly or through
 * Configure, reseeds the list from that agency's alerts; alerts pushed by the notification center
 * are then merged in on the UI thread. The select command marks the matching alert as read and
 * forwards it through AlertSelectedEvent. The delete command asks the alert model to delete and
 * drops the alert from the list only when the model reports success. The alert subscription is
 * made in the constructor and removed in OnDispose, and Agency must be set before an alert arrives
 * because the handler compares against Agency.Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Dispatcher;
using Util.Logger;
using Util.MVVM;
using Util.MVVM.Interface;

namespace Cyvatia.Controls.ViewModels
{
    public class AlertsListControlViewModel : ViewModelBase, IAlertsListControlViewModel
    {
        private IAlertModel _alertModel;
        private INotificationCenter _notificationCenter;
        private IDispatchHelper _dispatchHelper;

        private IAgency _agency;
        private ObservableCollection<IAlert> _alerts;

        private RelayCommand _deleteCommand;
        private RelayCommand _alertSelectedCommand;

        /// <summary>
        /// Exposed through delegate-typed properties, so `+=` on the property reads, combines and
        /// writes back the delegate, and assigning to the property replaces all handlers.
        /// </summary>
        private event EventHandler<A91EventArgs> _alertSelectedEvent;
        private event EventHandler<A91EventArgs> _alertReceivedEvent;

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

        public AlertsListControlViewModel(INotificationCenter notificationCenter, IAlertModel alertModel, IDispatchHelper dispatchHelper, ITranslationModel translationModel)
            : base(translationModel)
        {
            _notificationCenter = notificationCenter;
            _alertModel = alertModel;
            _dispatchHelper = dispatchHelper;

            // This subscription keeps the notification center referencing this instance until
            // OnDispose removes it.
            _notificationCenter.AlertReceivedEvent += HandleAlertReceived;
        }

        private void HandleAlertReceived(object sender, A91EventArgs e)
        {
                // The event may be raised off the UI thread, and Alerts is a bound collection, so
                // all changes to it are marshalled here.
                _dispatchHelper.DispatchUIThread(() =>
                {
                    A91Logger.WriteLine("AlertsListControlViewModel.AlertReceived", LogMessageOrigin.UI_MESSAGE);

                    // Null alerts and alerts for other agencies are ignored.
                    if (e.Alert != null && e.Alert.Agency == Agency.Id)
                    {
                        // Duplicates are found by Id, so a repeated alert is not inserted again,
                        // but the list is still re-sorted below.
                        var alert = Alerts.FirstOrDefault(x => x.Id == e.Alert.Id);

                        if (alert == null)
                        {
                            Alerts.Insert(0, e.Alert);
                        }

                        // The list is rebuilt instead of sorted in place so the Alerts setter
                        // raises one change notification; e.g. existing Received values 3 and 1
                        // plus a new 2 inserted at the front give 3, 2, 1.
                        Alerts = new ObservableCollection<IAlert>(Alerts.OrderByDescending(x => x.Received));
                    }
                });
        }

        public void Configure(IAgency agency)
        {
            Agency = agency;
        }

        public IAgency Agency
        {
            get
            {
                return _agency;
            }

            set
            {
                _agency = value;
                // Reseeding replaces the list, so alerts merged in earlier are dropped unless the
                // agency's own list holds them; a null agency cannot be set here.
                Alerts = new ObservableCollection<IAlert>(_agency.Alerts);

                OnPropertyChanged("Agency");
            }
        }

        public RelayCommand AlertSelectedCommand
        {
            get
            {
                // Created on first access and the same instance is returned afterwards.
                if (_alertSelectedCommand == null)
                {
                    _alertSelectedCommand = new RelayCommand(AlertSelectedCommand_Execute);
                }

                return _alertSelectedCommand;
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand(DeleteCommand_Execute);
                }

                return _deleteCommand;
            }
        }

        private void AlertSelectedCommand_Execute(object param)
        {
            if (param is IAlert)
            {
                // The match is by Id, not by reference, so the list's own entry is marked even if
                // param is a different object; only the first match changes.
                for (var x = 0; x < Alerts.Count; x++)
                {
                    if (Alerts[x].Id == ((IAlert)param).Id)
                    {
                        Alerts[x].Read = true;
                        break;
                    }
                }

                // Raised after the flag changes so views bound to Alerts refresh.
                OnPropertyChanged("Alerts");

                if (AlertSelectedEvent != null)
                {
                    // Handlers receive the object passed to the command, not the list entry that
                    // was marked.
                    AlertSelectedEvent(this, new A91EventArgs() { Alert = (IAlert)param });
                }
            }
        }

        private async void DeleteCommand_Execute(object param)
        {
            if (param is IAlert)
            {
                // The local list changes only when the model returns true; on false it is left as
                // is.
                if(_alertModel.DeleteAlert(((IAlert)param).Id))
                {
                    // Remove uses the collection's equality comparison, unlike the Id match used
                    // for selection.
                    Alerts.Remove((IAlert)param);
                    OnPropertyChanged("Alerts");
                }
            }
        }

        public ObservableCollection<IAlert> Alerts
        {
            get
            {
                // Created lazily, so callers and the alert handler never see a null collection.
                if (_alerts == null) { _alerts = new ObservableCollection<IAlert>(); }
                return _alerts;
            }
            set
            {
                _alerts = value;
                OnPropertyChanged("Alerts");
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            _notificationCenter.AlertReceivedEvent -= HandleAlertReceived;
        }
    }
}
