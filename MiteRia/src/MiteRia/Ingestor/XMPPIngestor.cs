/*
 * Turns the text bodies of XMPP messages into model updates and typed events. The constructor
 * subscribes two handlers to the communication model's chatroom and direct message events, and
 * Dispose removes them. Chatroom bodies are split on colons and routed by their first field to
 * position, alert response, assignment or chat handling. Each of these updates the device, alert
 * or agency models before raising its event. Direct bodies become either an alert fetched from the
 * alert model or a plain notification.
 */
using System;
using MiteRia.Ingestor.Interface;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System.Linq;
using Util.Ioc;
using MiteRia.Data;
using Util.Extensions;
using XMPP.XML;
using Util.Dispatcher;
using System.ComponentModel;
using System.Globalization;
using Util.Logger;
using XMPP.Data;
using XMPP.XEP.MUC;

namespace MiteRia.Ingestor {
	/// <summary>
	/// Provides an easy way to parse text in chatrooms and dispatch messages based on text.
	/// Messages Look like:
	/// Response:   [response]:[devicecode]:[action]:[alertid]:[agencyid] (devicecode:action --> deviceid:action)
	/// Assignment: [assignment]:[deviceid]:[assignmentId]:[agency_id]
	///										assignment:69:0000000001288000:40
	/// Direct:     message:lasttimestamp:alertkey:audibleAlert.[ext]:message text
	/// </summary>
	public class XMPPIngestor : IXMPPIngestor, IDisposable {
		private ICommunicationModel _communicationModel;
		private IAlertModel _alertModel;
		private IDeviceSettingsModel _deviceSettingsModel;
		private IDeviceModel _deviceModel;
		private IAgencyModel _agencyModel;
		private IDispatchHelper _dispatchHelper;

		/// <summary>
		/// Each event is also exposed as a delegate property below. Assigning through that property
		/// replaces every handler already attached rather than adding one.
		/// </summary>
		public event EventHandler<A91EventArgs> _alertReceivedEvent;
		public event EventHandler<A91EventArgs> _positionUpdateReceivedEvent;
		public event EventHandler<A91EventArgs> _alertResponseReceivedEvent;
		public event EventHandler<A91EventArgs> _deviceAssignmentChangeEvent;
		public event EventHandler<A91EventArgs> _chatMessageReceivedEvent;
		public event EventHandler<A91EventArgs> _notificationReceivedEvent;

		public EventHandler<A91EventArgs> AlertReceivedEvent {
			get {
				return _alertReceivedEvent;
			}
			set {
				_alertReceivedEvent = value;
			}
		}
		public EventHandler<A91EventArgs> PositionUpdateReceivedEvent {
			get {
				return _positionUpdateReceivedEvent;
			}
			set {
				_positionUpdateReceivedEvent = value;
			}
		}
		public EventHandler<A91EventArgs> AlertResponseReceivedEvent {
			get {
				return _alertResponseReceivedEvent;
			}
			set {
				_alertResponseReceivedEvent = value;
			}
		}
		public EventHandler<A91EventArgs> DeviceAssignmentChangeEvent {
			get {
				return _deviceAssignmentChangeEvent;
			}
			set {
				_deviceAssignmentChangeEvent = value;
			}
		}
		public EventHandler<A91EventArgs> ChatMessageReceivedEvent {
			get {
				return _chatMessageReceivedEvent;
			}
			set {
				_chatMessageReceivedEvent = value;
			}
		}
		public EventHandler<A91EventArgs> NotificationReceivedEvent {
			get {
				return _notificationReceivedEvent;
			}
			set {
				_notificationReceivedEvent = value;
			}
		}

		/// <summary>
		/// A null communication model leaves the instance unsubscribed, so neither handler is
		/// called by it.
		/// </summary>
		public XMPPIngestor(ICommunicationModel communicationModel, IAlertModel alertModel, IDeviceSettingsModel deviceSettingsModel, IDeviceModel deviceModel, IAgencyModel agencyModel, IDispatchHelper dispatchHelper) {
			_communicationModel = communicationModel;
			_alertModel = alertModel;
			_deviceSettingsModel = deviceSettingsModel;
			_deviceModel = deviceModel;
			_agencyModel = agencyModel;
			_dispatchHelper = dispatchHelper;

			//message parsing
			if(_communicationModel != null) {
				_communicationModel.ChatroomMessageReceivedEvent += HandleChatroomMessage;
				_communicationModel.DirectMessageReceivedEvent += HandleDirectMessage;
			}
		}

		/// <summary>
		/// Runs as async void, so control returns to the event raiser at the first await, before
		/// model updates finish. Both the room session and the XML tag must be present. The body is
		/// the first text child of the first body child of a message tag; any other tag or an empty
		/// body is ignored.
		/// </summary>
		public async void HandleChatroomMessage(object sender, A91EventArgs e) {
			if(e.MultiUserSession != null && e.XmlTag != null) {
				XmlTag tag = e.XmlTag;
				ChatRoomSession room = e.MultiUserSession;
				string deviceCode = _deviceSettingsModel.GetDeviceCode();
				string content = null;
				if(tag.TagName.Equals("message")) {
					tag = tag.Children.FirstOrDefault(x => x.TagName.Equals("body"));
					if(tag != null) {
						tag = tag.Children.FirstOrDefault(x => x.TagType.Equals(XmlTagType.Text));
						if(tag != null) {
							content = tag.Content;
						}
					}
				}
				if(!string.IsNullOrEmpty(content)) {
					// Fields are positional and the split has no limit, so the field count decides
					// which branch can run. Each branch checks the length it needs before
					// indexing.
					string[] messageArgs = content.Split(':');
					if(messageArgs[0].Equals("response")) {
						//We have a [response] message
						int device = -1;
						// Needs at least three fields with a numeric second field. For example,
						// response:8:CU-ACK:9407767:38 gives device 8 and action CU-ACK. An
						// unknown device id gets a fresh Device holding only that id.
						if(messageArgs.Length > 2 && Int32.TryParse(messageArgs[1], out device)) {
							IDevice messageDevice = _deviceModel.GetDevice(device);
							if(messageDevice == null) {
								messageDevice = new Device() { Id = device };
							}
							if(messageArgs[2].Equals("position")) {
								//Format: [response]:[deviceid]:position:[lat,long,accuracy]:[expiresUnixTimeStamp]
								string location = messageArgs.Length > 3 ? messageArgs[3] : String.Empty;
								int expires = -1;
								// A missing or non-integer expiry defaults to 300 seconds past the
								// current UTC time in Unix seconds.
								if(messageArgs.Length < 5 || !Int32.TryParse(messageArgs[4], out expires)) {
									expires = TimestampExtensions.ToUnixTimeStamp(DateTime.UtcNow) + 300;
								}
								// Requires exactly three comma-separated values, such as
								// 40.1,-75.2,12. Parsing uses the invariant culture, so a dot is
								// the decimal separator whatever the device locale.
								string[] positionTuple = location.Split(',');
								if(positionTuple.Length == 3) {
									//We have a position tuple
									float locationLatitude = -1000000;
									float locationLongitude = -1000000;
									double locationAccuracy = -1000000;
									if(float.TryParse(positionTuple[0], NumberStyles.Float, CultureInfo.InvariantCulture, out locationLatitude) &&
											float.TryParse(positionTuple[1], NumberStyles.Float, CultureInfo.InvariantCulture, out locationLongitude) &&
											Double.TryParse(positionTuple[2], NumberStyles.Float, CultureInfo.InvariantCulture, out locationAccuracy)) {
										//We have valid position tuple
										if(locationAccuracy != 0 && locationAccuracy < 100) {
											// Only fixes with a nonzero accuracy below 100 reach
											// here; others are dropped with no event. The upsert
											// stores the device, so an unknown device becomes
											// known at this point.
											messageDevice.Latitude = locationLatitude;
											messageDevice.Longitude = locationLongitude;
											messageDevice.PositionTime = DateTime.UtcNow;
											messageDevice.PositionExpiration_UnixTimeStamp = expires;
											_deviceModel.UpsertDevice(messageDevice);

											if(PositionUpdateReceivedEvent != null) {
												A91EventArgs eargs = new A91EventArgs { Device = messageDevice };
												PositionUpdateReceivedEvent(this, eargs);
											}
										}
									}
								}
							} else {
								A91Logger.WriteLine(content);

								//Format:			  [response]:[devicecode]:[action]:[alertid]:[agencyid]
								//Where:				[response].[deviceCode] = deviceid:actionresponse
								//Example message: 	response:8:CU-ACK:9407767:38
								string responseaction = messageArgs[2];
								int alertid = -1;
								// Needs five fields with integer alert and agency ids. Otherwise
								// the response is ignored and nothing is updated.
								if(messageArgs.Length > 4 && Int32.TryParse(messageArgs[3], out alertid)) {
									int agencyid = -1;
									if(Int32.TryParse(messageArgs[4], out agencyid)) {
										// The alert is looked up with no timestamp. When it is
										// found, its per-device response and response-time maps
										// are written on the UI thread, keyed by the device id.
										IAlert alert = await _alertModel.GetAlert(alertid, null);
										if(alert != null) {
											_dispatchHelper.DispatchUIThread(new Action(() => {
												alert.AllResponses[device] = responseaction;
												alert.AllResponseTimes[device] = DateTime.UtcNow;
											}), null);
										}
										//Update device most recent responses
										IDevice responsedevice = _deviceModel.GetDevice(device);
										// A device missing from the model gets a new Device that
										// is not stored. A known device is updated at once on this
										// thread and again through the UI dispatcher.
										if(responsedevice == null) {
											responsedevice = new Device() {
												MostRecentAlert = alertid,
												MostRecentAgency = agencyid,
												MostRecentActionResponse = responseaction,
												MostRecentResponseTime = DateTime.UtcNow,
												Id = device
											};
										} else {
											responsedevice.MostRecentAlert = alertid;
											responsedevice.MostRecentAgency = agencyid;
											responsedevice.MostRecentActionResponse = responseaction;
											responsedevice.MostRecentResponseTime = DateTime.UtcNow;
											_dispatchHelper.DispatchUIThread(new Action(() => {
												responsedevice.MostRecentAlert = alertid;
												responsedevice.MostRecentAgency = agencyid;
												responsedevice.MostRecentActionResponse = responseaction;
												responsedevice.MostRecentResponseTime = DateTime.UtcNow;
											}), null);
										}
										// SetDeviceResponse is called only when the device has a
										// non-empty Name. The event below is raised either way.
										if(!String.IsNullOrEmpty(responsedevice.Name)) {
											this._deviceModel.SetDeviceResponse(responsedevice.Id, responsedevice.MostRecentActionResponse);
										}
										if(AlertResponseReceivedEvent != null) {
											A91EventArgs response_args = new A91EventArgs { Device = responsedevice };
											AlertResponseReceivedEvent(this, response_args);
										}
									}
								}
							}
						}
					} else if(messageArgs[0].Equals("popup")) {
						A91Logger.WriteLine(content);

						//Format:					[popup]:[lowestAgencyId]:[title]:[message]
						//Example Message:	popup:38:My title:my message
						int lowestAgency = -1;
						if(messageArgs.Length > 1 && Int32.TryParse(messageArgs[1], out lowestAgency) && lowestAgency != 0 && lowestAgency.ToString().Equals(deviceCode.GetDeviceId())) {
						}
					} else if(messageArgs[0].Equals("assignment")) {
						A91Logger.WriteLine(content);

						//Format:					[assignment]:[deviceid]:[assignmentId]:[agency_id]
						//Example Message:	assignment:69:0000000001288000:40
						int agency_id = GetAgencyIdFromChatRoom(room);
						if(agency_id > -1) {
							int device = -1;
							if(messageArgs.Length > 2 && Int32.TryParse(messageArgs[1], out device)) {
								string assignment_id = messageArgs[2];
								if(!String.IsNullOrEmpty(assignment_id)) {
									// Pads the id on the left with zeros to 16 characters, so
									// 1288000 becomes 0000000001288000. Longer ids are left
									// unchanged.
									assignment_id = assignment_id.PadLeft(16, '0');
									IAssignment assignment = await _agencyModel.GetAssignment(assignment_id, agency_id);
									if(assignment != null) {
										// The device must be known and hold a membership whose
										// Agency equals the assignment's. Otherwise nothing is
										// updated and no event fires.
										IMembership membership = _deviceModel.GetDevice(device)?.Memberships.FirstOrDefault(x => x.Agency == assignment.Agency);
										if(membership != null) {
											this._deviceModel.UpdateDeviceAssignment(agency_id, device, assignment_id);
											if(this.DeviceAssignmentChangeEvent != null) {
												A91EventArgs assignment_args = new A91EventArgs { Membership = membership };
												this.DeviceAssignmentChangeEvent(this, assignment_args);
											}
										}
									}
								}
							}
						}
					} else if(messageArgs[0].Equals("chat")) {
						int agency_id = GetAgencyIdFromChatRoom(room);
						if(agency_id != -1) {
							int device = -1;
							// Needs at least seven fields: device id at index 1, text at index 4,
							// message id at index 5 and source at index 6. An unknown device
							// leaves chat.Device null.
							if(messageArgs.Length > 6 && Int32.TryParse(messageArgs[1], out device)) {
								IDevice chat_device = _deviceModel.GetDevice(device);
								IChatMessage chat = Ioc.Container.GetInstance<IChatMessage>();
								chat.Agency = agency_id;
								chat.Device = chat_device;
								// The &apos; entity is replaced before URI unescaping, so both
								// it%27s and it&apos;s become it's.
								chat.Message = Uri.UnescapeDataString(messageArgs[4].Replace("&apos;", "'"));
								chat.MessageId = messageArgs[5];
								chat.Source = messageArgs[6];
								chat.Received = DateTime.Now;
								if(this.ChatMessageReceivedEvent != null) {
									A91EventArgs chat_args = new A91EventArgs { ChatMessage = chat };
									this.ChatMessageReceivedEvent(this, chat_args);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses the local part of a room JID, so 40@host gives 40. Returns -1 when the session is
		/// null or the JID has no '@'. A non-numeric local part returns 0, because TryParse sets
		/// its output to 0 on failure.
		/// </summary>
		private int GetAgencyIdFromChatRoom(ChatRoomSession muc) {
			int agency_id = -1;
			if(muc != null) {
				string[] parts = muc.Chatroom_JID.Split('@');
				if(parts.Length > 1) {
					Int32.TryParse(parts[0], out agency_id);
				}
			}
			return agency_id;
		}

		/// <summary>
		/// Extracts the body the same way as the chatroom handler, but needs only the tag and never
		/// a room session.
		/// </summary>
		public async void HandleDirectMessage(object sender, A91EventArgs e) {
			//Message Look Like:
			//message:lasttimestamp:alertkey:audibleAlert.[ext]:message text
			if(e.XmlTag != null) {
				XmlTag tag = e.XmlTag;
				if(tag != null) {
					string content = null;
					if(tag.TagName.Equals("message")) {
						tag = tag.Children.FirstOrDefault(x => x.TagName.Equals("body"));
						if(tag != null) {
							tag = tag.Children.FirstOrDefault(x => x.TagType.Equals(XmlTagType.Text));
							if(tag != null) {
								content = tag.Content;
							}
						}
					}
					if(!string.IsNullOrEmpty(content)) {
						A91Logger.WriteLine(content);
						// The split stops at five parts, so the final message text may itself
						// contain colons. Bodies with fewer than five parts are ignored.
						string[] messageArgs = content.Split(new[] { ':' }, 5);
						if(messageArgs.Length == 5) {
							if(messageArgs[0].Equals("message")) {
								//32:38:audibleAlert.mp3:new alert

								long lastTS = -1;
								int alertId = -1;
								// The ringtone is the file name before its first dot, so
								// audibleAlert.mp3 gives audibleAlert.
								string ringtone = messageArgs[3].Split('.')[0];
								string message = messageArgs[4];
								// Both the timestamp and the alert id must parse. A positive id
								// fetches the alert since that timestamp, while zero or a negative
								// id turns the text into a plain notification.
								if(long.TryParse(messageArgs[1], out lastTS) && Int32.TryParse(messageArgs[2], out alertId)) {
									if(alertId > 0) {
										IAlert alert = await _alertModel.GetAlert(alertId, lastTS);
										// The ringtone is written onto the alert only when the
										// alert is found and AlertReceivedEvent has a handler.
										if(alert != null && this.AlertReceivedEvent != null) {
											alert.Ringtone = ringtone;
											A91EventArgs eargs = new A91EventArgs { Alert = alert, Value = ringtone };
											this.AlertReceivedEvent(this, eargs);
										}
									} else {
										if(this.NotificationReceivedEvent != null) {
											A91EventArgs eargs = new A91EventArgs { Message = message, Ringtone = ringtone };
											this.NotificationReceivedEvent(this, eargs);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the two handlers added in the constructor. Until this runs, the communication
		/// model keeps a reference to this instance and keeps calling it.
		/// </summary>
		public void Dispose() {
			if(_communicationModel != null) {
				_communicationModel.ChatroomMessageReceivedEvent -= HandleChatroomMessage;
				_communicationModel.DirectMessageReceivedEvent -= HandleDirectMessage;
			}
		}
	}
}
