/*
 * A bindable chat message record whose setters each store a value and raise a change notification.
 * The sender, an IDevice, is deserialized into a Device through a converter.
 */
using MiteRia.Data.Interface;
using System;

using Util.MVVM;
using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class ChatMessage : NotifyBase<ChatMessage>, IChatMessage
    {
        #region Properties

        private IDevice _device;
        private int _agency;
        private string _message;
        private DateTime _received;
        private string _source;
        private string _messageId;
        private bool _editMode;
        private bool _selected;

        [JsonConverter(typeof(InterfaceConverter<IDevice, Device>))]
        public IDevice Device
        {
            get { return _device; }
            set { _device = value; OnPropertyChanged("Device"); }
        }
        public int Agency
        {
            get { return _agency; }
            set { _agency = value; OnPropertyChanged("Agency"); }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }
        /// <summary>
        /// Stored directly as a DateTime, unlike Alert, which keeps an int Timestamp.
        /// </summary>
        public DateTime Received
        {
            get { return _received; }
            set { _received = value; OnPropertyChanged("Received"); }
        }
        public string Source
        {
            get { return _source; }
            set { _source = value; OnPropertyChanged("Source"); }
        }
        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; OnPropertyChanged("MessageId"); }
        }
        /// <summary>
        /// Neither EditMode nor Selected is marked JsonIgnore, so this UI state is serialized along
        /// with the message.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set { _editMode = value; OnPropertyChanged("EditMode"); }
        }
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; OnPropertyChanged("Selected"); }
        }
        #endregion
    }
}
