/*
 * Plain data holder for one discovered chat room: its entity address, category, type, name, and a
 * feature list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace XMPP.XEP.Disco
{
    public class ChatRoom
    {
        public string Entity;

        public string Category;

        public string Type;

        public string Name;

        public List<string> Features;

        public ChatRoom()
        {
            Features = new List<string>();
        }
    }
}
