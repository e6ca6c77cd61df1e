/*
 * Drives the chat pane for one selected agency. It lists the chat-enabled agencies from the agency
 * model, shows the chat model's message collection, and sends, selects and deletes messages.
 * Choosing an agency clears its unread count and leaves edit mode. Selecting or deleting a message
 * is allowed only for messages from this device or from an agency where the agency model grants
 * edit-chat capability. Deletion goes through a confirmation dialog whose Parameter carries the
 * selected messages to the confirmed handler, and the stored XMPP connection status controls both
 * sending and the message box.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Util.Dialog;
using Util.Dispatcher;
using Util.Ioc;
using Util.MVVM;
using Util.StatusResponse;
using XMPP.Data;

namespace MiteRia.ViewModels.Controls
{
	public class AgencyChatControlViewModel : ViewModelBase, IAgencyChatControlViewModel
	{
		private IAgencyModel _agencyModel;

		private IChatModel _chatModel;

		private INotificationCenter _notificationCenter;

		private IDispatchHelper _dispatchHelper;

		private IDeviceSettingsModel _deviceSettingsModel;

		/// <summary>
		/// Holds the last text passed to SendChatMessage; together with _lastSentDateTime it stops
		/// the same text being sent twice within 500 ms.
		/// </summary>
		private string _lastSentMessage = "";

		/// <summary>
		/// Starts one day in the past so the 500 ms repeat check cannot hold back the first send.
		/// </summary>
		private DateTime _lastSentDateTime = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0));

		/// <summary>
		/// Cached XMPP status, updated by notification; SendCommand_Execute sends only while it is
		/// Connected.
		/// </summary>
		private ConnectionStatus _connectionStatus = ConnectionStatus.Disconnected;

		private bool _formEnabled = true;

		private ObservableCollection<IChatMessage> _chatMessages = new ObservableCollection<IChatMessage>();

		private ObservableCollection<IAgency> _agencies;

		private IAgency _currentAgency;

		private string _currentChatMessage;

		private bool _messageBoxEnabled = true;

		private bool _selectDeselectAll;

		private bool _editModeEnabled;

		private RelayCommand _holdCommand;

		private RelayCommand _cancelEditCommand;

		private RelayCommand _deleteCommand;

		private RelayCommand _selectDeselectAllCommand;

		private RelayCommand _editModeCommand;

		private RelayCommand _shiftEnterCommand;

		private RelayCommand _sendCommand;

		private event EventHandler<A91EventArgs> _currentAgencyChanged;

		public EventHandler<A91EventArgs> CurrentAgencyChanged
		{
			get
			{
				return this._currentAgencyChanged;
			}
			set
			{
				this._currentAgencyChanged = value;
			}
		}

		public bool FormEnabled
		{
			get
			{
				return this._formEnabled;
			}
			set
			{
				this._formEnabled = value;
				this.OnPropertyChanged("FormEnabled");
			}
		}

		public ObservableCollection<IChatMessage> ChatMessages
		{
			get
			{
				return this._chatMessages;
			}
			set
			{
				this._chatMessages = value;
				this.OnPropertyChanged("ChatMessages");
			}
		}

		public ObservableCollection<IAgency> Agencies
		{
			get
			{
				return this._agencies;
			}
			set
			{
				this._agencies = value;
				this.OnPropertyChanged("Agencies");
			}
		}

		/// <summary>
		/// Falls back to -1 when no agency is selected, so the select-all filter and unread resets
		/// still receive an integer id.
		/// </summary>
		public int AgencyId
		{
			get
			{
				if (this.CurrentAgency != null)
				{
					return this.CurrentAgency.Id;
				}
				return -1;
			}
		}

		public IAgency CurrentAgency
		{
			get
			{
				return this._currentAgency;
			}
			set
			{
				this._currentAgency = value;
				// Clears the unread count of the newly chosen agency. A null agency skips this
				// step but still raises the notifications and the change event.
				if (this._currentAgency != null)
				{
					this._chatModel.ResetUnreadMessages(this.CurrentAgency.Id);
				}
				this.OnPropertyChanged("CurrentAgency");
				this.OnPropertyChanged("AgencyId");
				// Leaving edit mode here drops any selection made while the previous agency was
				// shown.
				this.ResetEditMode();
				if (this.CurrentAgencyChanged != null)
				{
					this.CurrentAgencyChanged(this, new A91EventArgs());
				}
			}
		}

		public string CurrentChatMessage
		{
			get
			{
				return this._currentChatMessage;
			}
			set
			{
				this._currentChatMessage = value;
				this.OnPropertyChanged("CurrentChatMessage");
			}
		}

		public bool MessageBoxEnabled
		{
			get
			{
				return this._messageBoxEnabled;
			}
			set
			{
				this._messageBoxEnabled = value;
				this.OnPropertyChanged("MessageBoxEnabled");
			}
		}

		public bool SelectDeselectAll
		{
			get
			{
				return this._selectDeselectAll;
			}
			set
			{
				this._selectDeselectAll = value;
				this.OnPropertyChanged("SelectDeselectAll");
			}
		}

		public bool EditModeEnabled
		{
			get
			{
				return this._editModeEnabled;
			}
			set
			{
				this._editModeEnabled = value;
				this.OnPropertyChanged("EditModeEnabled");
				// Every message is re-evaluated on each set. Turning edit mode on puts a message
				// into edit mode only if it came from this device's id or from an agency with
				// edit-chat capability; every other message is forced out and deselected. Turning
				// it off clears EditMode and Selected on all messages.
				int deviceId = this._deviceSettingsModel.GetDeviceId();
				foreach (IChatMessage chatMessage in this.ChatMessages)
				{
					if (this.EditModeEnabled)
					{
						if ((chatMessage.Device != null && chatMessage.Device.Id == deviceId) || this._agencyModel.HasEditChatCapability(chatMessage.Agency))
						{
							chatMessage.EditMode = this.EditModeEnabled;
						}
						else
						{
							chatMessage.EditMode = false;
							chatMessage.Selected = false;
						}
					}
					else
					{
						chatMessage.EditMode = false;
						chatMessage.Selected = false;
					}
				}
			}
		}

		/// <summary>
		/// Each command is created on its first read and then reused, so bindings always see the
		/// same instance.
		/// </summary>
		public RelayCommand HoldCommand
		{
			get
			{
				if (this._holdCommand == null)
				{
					this._holdCommand = new RelayCommand(this.HoldCommand_Execute);
				}
				return this._holdCommand;
			}
		}

		public RelayCommand CancelEditCommand
		{
			get
			{
				if (this._cancelEditCommand == null)
				{
					this._cancelEditCommand = new RelayCommand(this.CancelEditCommand_Execute);
				}
				return this._cancelEditCommand;
			}
		}

		public RelayCommand DeleteCommand
		{
			get
			{
				if (this._deleteCommand == null)
				{
					this._deleteCommand = new RelayCommand(this.DeleteCommand_Execute);
				}
				return this._deleteCommand;
			}
		}

		public RelayCommand SelectDeselectAllCommand
		{
			get
			{
				if (this._selectDeselectAllCommand == null)
				{
					this._selectDeselectAllCommand = new RelayCommand(this.SelectDeselectAllCommand_Execute);
				}
				return this._selectDeselectAllCommand;
			}
		}

		public RelayCommand EditModeCommand
		{
			get
			{
				if (this._editModeCommand == null)
				{
					this._editModeCommand = new RelayCommand(this.EditModeCommand_Execute);
				}
				return this._editModeCommand;
			}
		}

		public RelayCommand ShiftEnterCommand
		{
			get
			{
				if (this._shiftEnterCommand == null)
				{
					this._shiftEnterCommand = new RelayCommand(this.ShiftEnterCommand_Execute);
				}
				return this._shiftEnterCommand;
			}
		}

		public RelayCommand SendCommand
		{
			get
			{
				if (this._sendCommand == null)
				{
					this._sendCommand = new RelayCommand(this.SendCommand_Execute);
				}
				return this._sendCommand;
			}
		}

		/// <summary>
		/// Toggles the selection of a held message only when the user may edit it. Otherwise the
		/// message stays unselected and a permission error is shown on the UI thread.
		/// </summary>
		private void HoldCommand_Execute(object param)
		{
			IChatMessage chatMessage = param as IChatMessage;
			int deviceId = this._deviceSettingsModel.GetDeviceId();
			if (chatMessage != null)
			{
				bool canEditChat = this._agencyModel.HasEditChatCapability(chatMessage.Agency);
				if ((chatMessage.Device != null && chatMessage.Device.Id == deviceId) || canEditChat)
				{
					chatMessage.Selected = !chatMessage.Selected;
				}
				else
				{
					chatMessage.Selected = false;
					IMessageDialog errorDialog = Ioc.Container.GetInstance<IMessageDialog>();
					errorDialog.Title = this.TM["ERROR"];
					errorDialog.Message = this.TM["ERROR_CHAT_DELETE_PERMISSION_DENIED"];
					this._dispatchHelper.DispatchUIThread(delegate
					{
						errorDialog.Show();
					}, null);
				}
			}
			// Edit mode follows whether anything is still selected. Example: deselecting the only
			// selected message leaves zero selected, so EditModeEnabled becomes false and EditMode
			// and Selected are cleared on every message.
			if (this.ChatMessages.Where((IChatMessage x) => x.Selected).Count<IChatMessage>() > 0)
			{
				this.EditModeEnabled = true;
				return;
			}
			this.EditModeEnabled = false;
		}

		private void ResetEditMode()
		{
			this.EditModeEnabled = false;
			this.SelectDeselectAll = false;
		}

		private void CancelEditCommand_Execute(object param)
		{
			this.ResetEditMode();
		}

		/// <summary>
		/// Disables the form until the dialog is answered; it is re-enabled by the denied handler
		/// or at the end of the confirmed handler.
		/// </summary>
		private void DeleteCommand_Execute(object param)
		{
			this.FormEnabled = false;
			List<IChatMessage> selectedMessages = new List<IChatMessage>();
			for (int i = 0; i < this.ChatMessages.Count; i++)
			{
				if (this.ChatMessages[i].Selected)
				{
					selectedMessages.Add(this.ChatMessages[i]);
				}
			}
			IConfirmationDialog dialog = Ioc.Container.GetInstance<IConfirmationDialog>();
			// One selected message gives "Delete message"; two or more give "Delete messages".
			dialog.Title = "Delete message" + ((selectedMessages.Count > 1) ? "s" : "");
			dialog.Message = this.TM["CLEAR_MESSAGES_CONFIRMATION"];
			dialog.Parameter = selectedMessages;
			dialog.ConfirmText = this.TM["YES"];
			dialog.ConfirmedEvent += this.HandleConfirmedDeleteMessagesEvent;
			dialog.DeniedEvent += this.HandleCanceledDeleteMessagesEvent;
			this._dispatchHelper.DispatchUIThread(delegate
			{
				dialog.Show();
			}, null);
		}

		private void HandleCanceledDeleteMessagesEvent(object sender, EventArgs e)
		{
			this.FormEnabled = true;
		}

		/// <summary>
		/// Reads the message list back from the dialog's Parameter. If the sender is not a
		/// confirmation dialog, an empty list is passed to DeleteChatMessages.
		/// </summary>
		private async void HandleConfirmedDeleteMessagesEvent(object sender, EventArgs e)
		{
			List<IChatMessage> parameter = new List<IChatMessage>();
			IConfirmationDialog confirmationDialog = sender as IConfirmationDialog;
			if (confirmationDialog != null)
			{
				parameter = (confirmationDialog.Parameter as List<IChatMessage>);
			}
			// Result holds the ids of the messages the chat model reports as deleted.
			IStatusResponse<List<string>> response = await this._chatModel.DeleteChatMessages(parameter);
			if (response.Result != null && response.Result.Count > 0)
			{
				for (int i = 0; i < response.Result.Count; i++)
				{
					for (int j = 0; j < this.ChatMessages.Count; j++)
					{
						// Only the first message with a matching MessageId is removed. The removal
						// runs synchronously on the UI thread, so index j is still valid when
						// RemoveAt runs and the next search sees the shortened list.
						if (this.ChatMessages[j].MessageId.Equals(response.Result[i]))
						{
							this._dispatchHelper.DispatchUIThreadSync(delegate
							{
								this.ChatMessages.RemoveAt(j);
							}, null);
							break;
						}
					}
				}
			}
			// On success, edit state and selection are cleared on all remaining messages. On
			// failure, the selection is kept and the edit-chat error is shown, although removals
			// already listed in Result still take effect.
			if (response.Success)
			{
				this.EditModeEnabled = false;
				this.SelectDeselectAll = false;
				for (int k = 0; k < this.ChatMessages.Count; k++)
				{
					this.ChatMessages[k].EditMode = false;
					this.ChatMessages[k].Selected = false;
				}
			}
			else
			{
				IMessageDialog errorDialog = Ioc.Container.GetInstance<IMessageDialog>();
				errorDialog.Title = this.TM["ERROR"];
				errorDialog.Message = this.TM["YOU_DONT_HAVE_EDIT_CHAT"];
				this._dispatchHelper.DispatchUIThread(delegate
				{
					errorDialog.Show();
				}, null);
			}
			this.FormEnabled = true;
		}

		/// <summary>
		/// Applies the current SelectDeselectAll value rather than toggling it, and only to
		/// messages of the current agency; messages of other agencies keep their Selected state.
		/// </summary>
		private void SelectDeselectAllCommand_Execute(object param)
		{
			for (int i = 0; i < this.ChatMessages.Count; i++)
			{
				if (this.ChatMessages[i].Agency == this.AgencyId)
				{
					this.ChatMessages[i].Selected = this.SelectDeselectAll;
				}
			}
		}

		private void EditModeCommand_Execute(object param)
		{
			this.EditModeEnabled = !this.EditModeEnabled;
		}

		private void ShiftEnterCommand_Execute(object param)
		{
			// Adds a line break to the draft instead of sending it.
			this.CurrentChatMessage += Environment.NewLine;
		}

		/// <summary>
		/// The message box stays disabled for the whole send, so the draft cannot change during the
		/// await. A rejected send leaves the draft text in place.
		/// </summary>
		private async void SendCommand_Execute(object param)
		{
			this.MessageBoxEnabled = false;
			// A message is sent only if the text is non-empty, an agency is selected and the
			// status is Connected. Repeating the last sent text also requires 500 ms since that
			// send. Example: "ok" sent again 200 ms later is dropped, at 600 ms it is sent, and
			// "yes" goes out at once.
			if (!string.IsNullOrEmpty(this.CurrentChatMessage) && this.CurrentAgency != null && this._connectionStatus == ConnectionStatus.Connected && (!this.CurrentChatMessage.Equals(this._lastSentMessage) || (DateTime.Now - this._lastSentDateTime).TotalMilliseconds >= 500.0))
			{
				this._lastSentDateTime = DateTime.Now;
				this._lastSentMessage = this.CurrentChatMessage;
				await this._chatModel.SendChatMessage(this.CurrentAgency.Id, this.CurrentChatMessage);
				this.CurrentChatMessage = "";
			}
			this.MessageBoxEnabled = true;
		}

		private void UpdateAgencyChatMessages()
		{
		}

		/// <summary>
		/// Removes and re-adds every item in its original order, which leaves the order unchanged
		/// but raises a remove and an add notification for each. For example, [a,b,c] becomes
		/// [b,c,a], then [c,a,b], then [a,b,c]. The snapshot list avoids changing ChatMessages
		/// while enumerating it.
		/// </summary>
		private void HackUpdateChatList()
		{
			IList<IChatMessage> list = new List<IChatMessage>();
			foreach (IChatMessage chatMessage in this.ChatMessages)
			{
				list.Add(chatMessage);
			}
			foreach (IChatMessage chatMessage2 in list)
			{
				this.ChatMessages.Remove(chatMessage2);
				this.ChatMessages.Add(chatMessage2);
			}
		}

		public async Task<List<IChatMessage>> LoadMessages()
		{
			// Requires a selected agency, since it reads CurrentAgency.Id.
			return await this._chatModel.GetChatHistory(this.CurrentAgency.Id);
		}

		public void HandleChatMessageReceivedEvent(object sender, A91EventArgs e)
		{
			// Any incoming chat message clears the unread count of the agency on screen, passing
			// -1 when none is selected.
			this._chatModel.ResetUnreadMessages(this.AgencyId);
		}

		private void HandleXmppConnectionStatusChanged(object sender, A91EventArgs e)
		{
			// The status is stored before the UI update, so SendCommand_Execute sees it even when
			// the message box is left unchanged.
			this._connectionStatus = e.XmppConnectionStatus;
			ConnectionStatus xmppConnectionStatus = e.XmppConnectionStatus;
			if (xmppConnectionStatus != ConnectionStatus.Connected)
			{
				// The difference of the two enum values is an int. Statuses more than three above
				// Connecting leave the message box as it is; every other non-Connected status
				// disables it.
				if (xmppConnectionStatus - ConnectionStatus.Connecting > 3)
				{
					return;
				}
				this.MessageBoxEnabled = false;
				return;
			}
			else
			{
				this.MessageBoxEnabled = true;
				return;
			}
		}

		/// <summary>
		/// The device settings model must be assigned before CurrentAgency is set below. That
		/// setter reaches EditModeEnabled, which reads the device id; at that point ChatMessages is
		/// still the empty initial collection.
		/// </summary>
		public AgencyChatControlViewModel(IAgencyModel agencyModel, INotificationCenter notificationCenter, IDispatchHelper dispatchHelper, IChatModel chatModel, ICommunicationModel commModel, IDeviceSettingsModel deviceSettingsModel, ITranslationModel translationModel) : base(translationModel)
		{
			this._agencyModel = agencyModel;
			this._chatModel = chatModel;
			this._dispatchHelper = dispatchHelper;
			this._notificationCenter = notificationCenter;
			this._deviceSettingsModel = deviceSettingsModel;
			notificationCenter.ChatMessageReceivedEvent += this.HandleChatMessageReceivedEvent;
			// Only agencies with ChatEnabled are listed, and the first becomes current. If there
			// are none, CurrentAgency stays null and AgencyId is -1.
			ObservableCollection<IAgency> agencies = this._agencyModel.GetAgencies();
			this.Agencies = new ObservableCollection<IAgency>((from x in agencies
			where x.ChatEnabled
			select x).ToList<IAgency>());
			if (this.Agencies.Count > 0)
			{
				this.CurrentAgency = this.Agencies[0];
			}
			if (this.CurrentAgency != null)
			{
				this._chatModel.ResetUnreadMessages(this.CurrentAgency.Id);
			}
			// This collection holds messages of all agencies; code here that acts per agency
			// compares each message's Agency with AgencyId.
			this.ChatMessages = this._chatModel.GetAllChatMessages();
			this._connectionStatus = commModel.GetXmppConnectionStatus();
			// The message box starts enabled only when the connection is already Connected.
			if (this._connectionStatus == ConnectionStatus.Connected)
			{
				this.MessageBoxEnabled = true;
			}
			else
			{
				this.MessageBoxEnabled = false;
			}
			this._notificationCenter.XmppConnectionStatusChangedEvent += this.HandleXmppConnectionStatusChanged;
		}

		/// <summary>
		/// Switches to the agency the message belongs to. If several agencies match, the last one
		/// wins; if none match, the current agency stays.
		/// </summary>
		public void Configure(IChatMessage chatMessage)
		{
			foreach (Agency agency in this.Agencies)
			{
				if (agency.Id == chatMessage.Agency)
				{
					this.CurrentAgency = agency;
				}
			}
		}

		/// <summary>
		/// Unsubscribes both notification handlers added in the constructor, so the notification
		/// center stops calling into a disposed instance.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			this._notificationCenter.ChatMessageReceivedEvent -= this.HandleChatMessageReceivedEvent;
			this._notificationCenter.XmppConnectionStatusChangedEvent -= this.HandleXmppConnectionStatusChanged;
		}
	}
}
