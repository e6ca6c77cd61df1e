using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Util.Dispatcher;
using Util.StatusResponse;
using Util.Logger;
using MiteRia.Abstractions;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiteRia.Model
{
    public class ChatModel : IChatModel
    {
        private INotificationCenter _notificationCenter;
        private IDispatchHelper _dispatchHelper;
        private ICyvatiaModel _cyvatiaModel;
        private ICommunicationModel _communicationModel;
        private IAgencyModel _agencyModel;
        private IDeviceSettingsModel _deviceSettingsModel;
        private IRingtonePlayer _ringtonePlayer;
        private IDeviceModel _deviceModel;

        /// <summary>
        /// This key is the agency Id. This stores the last time the user read a message for a particular agency.
        /// </summary>
        private Dictionary<int, DateTime> LastReadDates = new Dictionary<int, DateTime>();

        /// <summary>
        /// This key is the agency Id. This stores the number of new messages the user has received since they read them.
        /// </summary>
        private Dictionary<int, int> UnreadCount = new Dictionary<int, int>();
                     
        private ObservableCollection<IChatMessage> _chatMessages = new ObservableCollection<IChatMessage>();
        private Dictionary<int, bool> _retrievedAllHistory = new Dictionary<int, bool>();

        /// <summary>
        /// Returns the number of unread messages for an agency.
        /// </summary>
        /// <param name="agencyId"></param>
        /// <returns></returns>
        public int GetUnreadMessageCount(int agencyId)
        {
            int unreadCount = 0;

            IAgency agency = _agencyModel.GetAgency(agencyId);

            // Unread count only applies if device is a member of the chat enabled agency
            if(null != agency && agency.ChatEnabled)
            {
                if (UnreadCount.ContainsKey(agencyId))
                {
                    unreadCount = UnreadCount[agencyId];
                }
            }

            return unreadCount;
        }

        /// <summary>
        /// Sets the number of unread messages for an agency.
        /// </summary>
        /// <param name="agencyId"></param>
        public void SetUnreadMessageCount(int agencyId)
        {
            // Set unread count to 0.
            UnreadCount[agencyId] = 0;

            // Go through all messages to determine unread count for agency
            foreach (ChatMessage item in _chatMessages.Where(x => x.Agency == agencyId))
            {
                if (UnreadCount.ContainsKey(agencyId) && LastReadDates.ContainsKey(agencyId) && item.Received > LastReadDates[agencyId])
                {
                    UnreadCount[agencyId]++;
                }
            }

            if (UpdateUnreadCountEvent != null)
                UpdateUnreadCountEvent.Invoke(null, new A91EventArgs { Value = TotalUnreadMessageCount() });
        }

        /// <summary>
        /// Reset unread messages for an agency.
        /// </summary>
        /// <param name="agencyId"></param>
        public void ResetUnreadMessages(int agencyId)
        {
            if (UnreadCount.ContainsKey(agencyId))
            {
                UnreadCount[agencyId] = 0;

                LastReadDates[agencyId] = DateTime.Now;

                // Need to persist so the setting is stored for next time we restart.
                _deviceSettingsModel.SetChatLastReadDates(LastReadDates);


                if (UpdateUnreadCountEvent != null)
                    UpdateUnreadCountEvent.Invoke(null, new A91EventArgs { Value = TotalUnreadMessageCount() });
            }
        }

        private event EventHandler<A91EventArgs> _updateUnreadCountEvent;
        public EventHandler<A91EventArgs> UpdateUnreadCountEvent
        {
            get
            {
                return _updateUnreadCountEvent;
            }

            set
            {
                _updateUnreadCountEvent = value;
            }
        }

        /// <summary>
        /// Gets the total number of unread messages for all agencies.
        /// </summary>
        /// <returns></returns>
        public int TotalUnreadMessageCount()
        {
            int total = 0;

            foreach (KeyValuePair<int, int> entry in UnreadCount)
            {
                total += GetUnreadMessageCount(entry.Key);
            }

            return total;
        }

        /// <summary>
        /// We need to initialize LastReadDates for each agency. We can know the unread count from the location we store
        /// the last read timestamp.
        /// </summary>
        public void Configure()
        {
            foreach (var agency in _agencyModel.GetAgencies())
            {
                if (!LastReadDates.ContainsKey(agency.Id))
                {
                    LastReadDates.Add(agency.Id, new DateTime(1970, 1, 1));
                }

                UnreadCount.Add(agency.Id, 0);
                SetUnreadMessageCount(agency.Id);
            }
        }

        public ChatModel(INotificationCenter notificationCenter, IDispatchHelper dispatchHelper, ICommunicationModel communicationModel, ICyvatiaModel cyvatiaModel,
            IAgencyModel agencyModel, IDeviceSettingsModel deviceSettingsModel, IRingtonePlayer ringtonePlayer, IDeviceModel deviceModel)
        {
            _notificationCenter = notificationCenter;
            _dispatchHelper = dispatchHelper;
            _cyvatiaModel = cyvatiaModel;
            _communicationModel = communicationModel;
            _agencyModel = agencyModel;
            _notificationCenter.ChatMessageReceivedEvent += HandleChatMessageReceivedEvent;

            _deviceSettingsModel = deviceSettingsModel;
            _ringtonePlayer = ringtonePlayer;
            _deviceModel = deviceModel;

            LastReadDates = _deviceSettingsModel.SelectChatLastReadDates();

            var agencies = _agencyModel.GetAgencies();

            Configure();
        }

        /// <summary>
        /// When a chat message is received, we need to make sure we don't already have it, then add it to the list of chat messages
        /// and update the unread count. If the app was open or closed, we should play the ringtone if not in DND.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleChatMessageReceivedEvent(object sender, A91EventArgs e)
        {
            if (e.ChatMessage != null)
            {
                bool messageIsUnique = true;

                if (!string.IsNullOrEmpty(e.ChatMessage.MessageId))
                {
                    var msg = _chatMessages.FirstOrDefault(x => e.ChatMessage.MessageId.Equals(x.MessageId));
                    if(msg != null)
                    {
                        messageIsUnique = false;
                    }
                }

                if(messageIsUnique)
                {
                    _dispatchHelper.DispatchUIThread(() =>
                    {
                        _chatMessages.Add(e.ChatMessage);
                        SetUnreadMessageCount(e.ChatMessage.Agency);
                    });

                    var chatNotificationMode = _deviceSettingsModel.SelectChatNotificationMode(e.ChatMessage.Agency);

                    if (e.ChatMessage.Device?.Id != _deviceModel.GetCurrentDevice()?.Id)
                    {
                        if (chatNotificationMode == ChatNotificationModes.CLOSED || chatNotificationMode == ChatNotificationModes.OPEN)
                        {
                            var time = DateTime.Now;
                            var lastResumed = _cyvatiaModel.LastResumedTimestamp;
                            var threshold = new TimeSpan(0, 0, 3);
                            if (time.Subtract(threshold) > lastResumed)
                            {
                                _ringtonePlayer.PlayRingtone("bell", false);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Sends request and awaits response from CyvatiaModel and returns list of chat message ids that were successfully deleted and an error message if any of it failed.
        /// </summary>
        /// <param name="messages"></param>
        /// <returns>Object containing list of message ids that were successfully deleted and error message if any of it failed</returns>
        public async Task<IStatusResponse<List<string>>> DeleteChatMessages(List<IChatMessage> messages)
        {
            List<Task<IStatusResponse>> tasks = new List<Task<IStatusResponse>>();

            IStatusResponse<List<string>> response = new StatusResponse<List<string>>(new List<string>(), true, "Failed");

            // Make async calls and add the tasks to the list.
            for (int i = 0; i < messages.Count; i++)
            {
                tasks.Add(_cyvatiaModel.DeleteChatMessage(messages[i]));
            }
            await Task.Run(async () =>
            {
                // As tasks finish, add to completedTasks and continue on waiting for other tasks to complete.
                List<Task<IStatusResponse>> completedTasks = new List<Task<IStatusResponse>>();
                while (tasks.Count > 0)
                {
                    foreach (Task<IStatusResponse> task in tasks)
                    {
                        if (task.IsCompleted)
                        {
                            if (task.Result.Success)
                            {
                                response.Result.Add(task.Result.Message);
                                for (int i = 0; i < _chatMessages.Count; i++)
                                {
                                    if (!string.IsNullOrEmpty(_chatMessages[i].MessageId) && _chatMessages[i].MessageId.Equals(task.Result.Message))
                                    {
                                        _dispatchHelper.DispatchUIThreadSync(() =>
                                        {
                                            _chatMessages.RemoveAt(i);
                                        });
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                response.Success = false;
                                response.Message = task.Result.Message;
                            }
                            completedTasks.Add(task);
                        }
                    }
                    tasks.RemoveAll(x => completedTasks.Contains(x));
                    completedTasks.Clear();
                }
            });

            return response;
        }

        public async Task<List<IChatMessage>> GetChatHistory(int agency_id)
        {
            List<IChatMessage> newHistoricMessages = new List<IChatMessage>();

            // Set agency's historic messages to false by default
            if (!_retrievedAllHistory.ContainsKey(agency_id))
            {
                _retrievedAllHistory.Add(agency_id, false);
            }

            bool retrievedAllHistory = false;

            // Stop calling REST API if we had already gotten all historic messages.
            if (_retrievedAllHistory.TryGetValue(agency_id, out retrievedAllHistory) && !retrievedAllHistory)
            {
                List<IChatMessage> agencyMessages = _chatMessages.Where(x => x.Agency == agency_id).OrderBy(x => x.Received).ToList();
                string started_at_message_id;
                if (agencyMessages != null && agencyMessages.Count > 0)
                {
                    // First message in list is the oldest message we have for the agency.
                    started_at_message_id = agencyMessages[0].MessageId;
                }
                else // We have no pager messages for the agency, so start this query at the beginning of time.
                {
                    started_at_message_id = null;
                }


                IStatusResponse<ObservableCollection<IChatMessage>> response = await _cyvatiaModel.GetChatHistory(agency_id, started_at_message_id);
                if (response.Success)
                {
                    //Make sure no duplicates are added
                    foreach (var message in response.Result)
                    {
                        if (_chatMessages.FirstOrDefault(x => !string.IsNullOrEmpty(x.MessageId) && x.MessageId.Equals(message.MessageId)) == null)
                        {
                            newHistoricMessages.Add(message);
                        }
                    }

                    _dispatchHelper.DispatchUIThread(() =>
                    {
                        for (int i = 0; i < newHistoricMessages.Count; i++)
                        {
                            _chatMessages.Insert(0, newHistoricMessages[i]);
                        }
                        SetUnreadMessageCount(agency_id);
                    });
                }
            }
            return newHistoricMessages;
        }

        public async Task SendChatMessage(int agency_id, string message)
        {
            var result = await _cyvatiaModel.SendChatMessage(agency_id, message);
            if (result.Success)
            {
                await _communicationModel.SendChatMessage(agency_id, message, result.Message);
            }
        }

        public ObservableCollection<IChatMessage> GetAllChatMessages()
        {
            return _chatMessages;
        }
    }
}
