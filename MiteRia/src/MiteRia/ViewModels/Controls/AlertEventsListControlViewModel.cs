/*
 * Shows the event history of one alert. Configure stores the alert and copies its agency id, then
 * PopulateEvents loads that alert's events from the model by alert id. The commands either email a
 * report with the current device name, the alert and its events, or close the view. Configure must
 * run before PopulateEvents, which reads Alert.Id.
 */
using MiteRia.Abstractions;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Util.MVVM;

namespace MiteRia.ViewModels.Controls
{
	public class AlertEventsListControlViewModel : ViewModelBase, IAlertEventsListControlViewModel
	{
		private ICyvatiaModel _cyvatiaModel;

		private IAgencyModel _agencyModel;

		private IDeviceModel _deviceModel;

		private IEmailSender _emailSender;

		private IAlert _alert;

		private List<IAlertEvent> _alertEvents;

		private int _agencyId;

		private EventHandler<A91EventArgs> _viewClosed;

		private RelayCommand _closeCommand;

		private RelayCommand _emailReportCommand;

		public IAlert Alert
		{
			get
			{
				return this._alert;
			}
			set
			{
				this._alert = value;
				// The setter reads the alert's Agency, so the alert assigned must not be null.
				this.AgencyId = this._alert.Agency;
				this.OnPropertyChanged("Alert");
			}
		}

		public List<IAlertEvent> AlertEvents
		{
			get
			{
				return this._alertEvents;
			}
			set
			{
				this._alertEvents = value;
				this.OnPropertyChanged("AlertEvents");
			}
		}

		public int AgencyId
		{
			get
			{
				return this._agencyId;
			}
			set
			{
				this._agencyId = value;
				this.OnPropertyChanged("AgencyId");
			}
		}

		public EventHandler<A91EventArgs> ViewClosed
		{
			get
			{
				return this._viewClosed;
			}
			set
			{
				this._viewClosed = value;
			}
		}

		public RelayCommand CloseCommand
		{
			get
			{
				if (this._closeCommand == null)
				{
					this._closeCommand = new RelayCommand(this.CloseCommand_Execute);
				}
				return this._closeCommand;
			}
		}

		public RelayCommand EmailReportCommand
		{
			get
			{
				if (this._emailReportCommand == null)
				{
					this._emailReportCommand = new RelayCommand(this.EmailReportCommand_Execute);
				}
				return this._emailReportCommand;
			}
		}

		private void CloseCommand_Execute(object param)
		{
			if (this.ViewClosed != null)
			{
				// The event list is cleared only when a ViewClosed handler is attached; with none,
				// the command does nothing.
				this.AlertEvents = null;
				this.ViewClosed(this, new A91EventArgs());
			}
		}

		private void EmailReportCommand_Execute(object param)
		{
			// Passes whatever AlertEvents holds at that moment, normally the list loaded by
			// PopulateEvents.
			this._emailSender.SendReportEmail(this._deviceModel.GetCurrentDevice().Name, this.Alert, this.AlertEvents);
		}

		public AlertEventsListControlViewModel(ICyvatiaModel cyvatiaModel, IAgencyModel agencyModel, IEmailSender emailSender, IDeviceModel deviceModel, ITranslationModel translationModel) : base(translationModel)
		{
			this._cyvatiaModel = cyvatiaModel;
			this._agencyModel = agencyModel;
			this._emailSender = emailSender;
			this._deviceModel = deviceModel;
		}

		public async Task PopulateEvents()
		{
			// Replaces the whole list, raising one AlertEvents change notification.
			this.AlertEvents = await this._cyvatiaModel.GetAlertEvents(this.Alert.Id);
		}

		public void Configure(IAlert alert)
		{
			this.Alert = alert;
		}
	}
}
