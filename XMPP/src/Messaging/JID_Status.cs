namespace XMPP.Messaging {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Single user resource show, status and subscription states<br/>Since a forwarded resource JID becomes a contact show/status state
    /// </summary>
    public class JID_Status : JID
    {   //Show State
        string _ShowStatus;
        public string ShowStatus
        {
            get
            {
                return _ShowStatus;
            }
            set
            {
                // Any value not in this list, including null, is silently dropped and the previous
                // show state is kept.
                if (new String[] { ShowStates.Away, ShowStates.Chat, ShowStates.DoNotDisturb, ShowStates.ExtendedAway }.Contains(value))
                {
                    _ShowStatus = value;
                }
            }
        }

        public string _Subscription;
        /// <summary>
        /// Subscription State
        /// </summary>
        public string Subscription
        {
            get
            {
                return _Subscription;
            }
            set
            {
                // Values outside the five subscription types are ignored, so the property keeps
                // its last accepted value, or null if none was ever accepted.
                if( new String[] { SubscriptionType.Both, SubscriptionType.From, SubscriptionType.None, SubscriptionType.Remove, SubscriptionType.To }.Contains(value))
            {
                    _Subscription = value;
                }
            }
        }
        //Status Message
        public string StatusMessage;

        /// <summary>
        /// Create a object containing a session resource JID
        /// </summary>
        /// <param name="jid">Session resource JID</param>
        public JID_Status(string jid) : base(jid)
        {
            //Fill in Defaults
            this.ShowStatus = ShowStates.Chat;
            this.StatusMessage = "";
            // These defaults go through the filtering setters, so each must be an accepted value
            // or the property stays null.
            this.Subscription = SubscriptionType.None;
        }
    }
}
