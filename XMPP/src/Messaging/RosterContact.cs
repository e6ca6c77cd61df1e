namespace XMPP.Messaging {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Single user presence and subscription states<br/>Since an xmpp contact can have multiple resources - we use a separate data contact type to capture a single resource JID
    /// </summary>
    public class RosterContact
    {
        // Client Bare JID
        public string BareJID;
        // Client Resource/Session JIDs
        public List<JID_Status> ResourceJIDs;
        // This contact Presence Handle
        public string Handle;
        // Subscription State [Both][From][Remove][None][To]
        public string Subscription;
        // attribute is present under roster query stanza
        public string Type;
        // Group this contact has been assigned to
        public List<string> Group;

        /// <summary>
        /// Create an empty contact with no JID and no groups
        /// </summary>
        public RosterContact()
        {
            // Only BareJID, ResourceJIDs and Group are set here. Handle, Subscription and Type
            // stay null until assigned.
            Group = new List<string>();
            BareJID = "";
            ResourceJIDs = new List<JID_Status>();
        }

        /// <summary>
        /// Set the 'show' state for jid
        /// </summary>
        /// <param name="jid">Sending jid</param>
        /// <param name="status">Show State</param>
        public void SetShowStatus(string jid, string status)
        {
            // Only these four show values are stored. Any other value, including null or an empty
            // string, leaves ResourceJIDs unchanged.
            if (new String[] { ShowStates.Away, ShowStates.Chat, ShowStates.DoNotDisturb, ShowStates.ExtendedAway }.Contains(status))
            {
                JID sentjid = new JID(jid);
                // Presence from a different bare JID is silently ignored.
                if (sentjid.BareJID().Equals(BareJID))
                {
                    // Entries with an empty resource never match, so each call from a JID without
                    // a resource appends a new entry.
                    JID_Status item = ResourceJIDs.FirstOrDefault(x => (!string.IsNullOrEmpty(x.Resourcepart) && x.Resourcepart.Equals(sentjid.Resourcepart)));
                    if (item != null)
                    {
                        // Removing and re-adding moves the updated entry to the end of
                        // ResourceJIDs.
                        ResourceJIDs.Remove(item);
                        item.ShowStatus = status;
                        ResourceJIDs.Add(item);
                    }
                    else
                    {
                        item = new JID_Status(jid);
                        item.ShowStatus = status;
                        ResourceJIDs.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Get the 'show' state for jid
        /// </summary>
        /// <param name="jid">Requesting jid</param>
        public string GetShowStatus(string jid)
        {
            string status = "";

            JID sentjid = new JID(jid);
            if (sentjid.BareJID().Equals(BareJID))
            {
                // Returns an empty string when the bare JID differs or no resource matches.
                JID_Status item = ResourceJIDs.FirstOrDefault(x => x.Resourcepart.Equals(sentjid.Resourcepart));
                if (item != null)
                {
                    status = item.ShowStatus;
                }
            }
            return status;
        }

        /// <summary>
        /// Set the 'status' message which further elaborates on the show status.
        /// </summary>
        /// <param name="jid">Sending jid</param>
        /// <param name="status">Status Message</param>
        public void SetStatusMessage(string jid, string status)
        {
            // A null message is ignored, but an empty string is stored and replaces the previous
            // message.
            if (status != null)
            {
                JID sentjid = new JID(jid);
                if (sentjid.BareJID().Equals(BareJID))
                {
                    JID_Status item = ResourceJIDs.FirstOrDefault(x => (!string.IsNullOrEmpty(x.Resourcepart) && x.Resourcepart.Equals(sentjid.Resourcepart)));
                    if (item != null)
                    {
                        ResourceJIDs.Remove(item);
                        item.StatusMessage = status;
                        ResourceJIDs.Add(item);
                    }
                    else
                    {
                        item = new JID_Status(jid);
                        item.StatusMessage = status;
                        ResourceJIDs.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Get the subscription state related to the requesting jid
        /// </summary>
        /// <param name="jid">Requesting jid</param>
        public string GetSubscription(string jid)
        {
            // Reads the subscription kept on the matching resource entry, not the contact-level
            // Subscription field.
            string status = "";

            JID sentjid = new JID(jid);
            if (sentjid.BareJID().Equals(BareJID))
            {
                JID_Status item = ResourceJIDs.FirstOrDefault(x => x.Resourcepart.Equals(sentjid.Resourcepart));
                if (item != null)
                {
                    status = item.Subscription;
                }
            }
            return status;
        }

        /// <summary>
        /// Set the subscription state related to the requesting jid
        /// </summary>
        /// <param name="jid">Requesting jid</param>
        public void SetSubscription(string jid, string sub)
        {
            // A null state is ignored. Only the resource entry is updated, never the contact-level
            // Subscription field.
            if (sub != null)
            {
                JID sentjid = new JID(jid);
                if (sentjid.BareJID().Equals(BareJID))
                {
                    JID_Status item = ResourceJIDs.FirstOrDefault(x => x.Resourcepart.Equals(sentjid.Resourcepart));
                    if (item != null)
                    {
                        ResourceJIDs.Remove(item);
                        item.Subscription = sub;
                        ResourceJIDs.Add(item);
                    }
                    else
                    {
                        item = new JID_Status(jid);
                        item.Subscription = sub;
                        ResourceJIDs.Add(item);
                    }
                }
            }
        }

        
        /// <summary>
        /// Get the 'status' message state for jid
        /// </summary>
        /// <param name="jid">Requesting jid</param>
        public string GetStatusMessage(string jid)
        {
            string status = "";

            JID sentjid = new JID(jid);
            if (sentjid.BareJID().Equals(BareJID))
            {
                JID_Status item = ResourceJIDs.FirstOrDefault(x => x.Resourcepart.Equals(sentjid.Resourcepart));
                if (item != null)
                {
                    status = item.StatusMessage;
                }
            }
            return status;
        }

        /// <summary>
        /// Create a presence contact
        /// </summary>
        /// <param name="jid">Presence jid</param>
        /// <param name="handle">Contact handle showing</param>
        /// <param name="subscription">Subscription state of Both'From' TO 'From'</param>
        public RosterContact(string jid, string handle, string subscription)
        {
            // BareJID is taken from the given JID, so later lookups from any resource of this
            // contact pass the bare-JID check.
            ResourceJIDs = new List<JID_Status>();
            JID_Status resource = new JID_Status(jid);
            this.BareJID = resource.BareJID();
            if (!this.ResourceJIDs.Contains(resource))
            {
                this.ResourceJIDs.Add(resource);
            }
            this.Handle = handle;
            this.Subscription = subscription;
            this.Group = new List<string>();
        }
    }
}
