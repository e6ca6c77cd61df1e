/*
 * Splits a JID string at its first '/' and at the first '@' of the part before it. Every part is
 * recomputed from Jid on each read.
 */
namespace XMPP
{
    /// <summary>
    /// localpart@domainpart/resourcepart
    /// </summary>
    public class JID
    {
        public JID(string jid)
        {
            // A null input becomes empty, so every part reads as empty and IsValid is false.
            Jid = jid ?? "";
        }

        public string Jid { get; }

        public string Localpart
        {
            get { return BareJID().Contains("@") ? BareJID().Substring(0, BareJID().IndexOf('@')) : ""; }
        }

        public string Domainpart
        {
            // Without '@' the whole bare JID is the domain, e.g. "host/r" gives "host".
            get { return BareJID().Substring(BareJID().IndexOf('@') + 1); }
        }

        public string Resourcepart
        {
            get { return Jid.Contains("/") ? Jid.Substring(Jid.IndexOf('/') + 1) : ""; }
        }

        public bool IsValid
        {
            // Requires a non-empty domain and, when '@' is present, a non-empty localpart; e.g.
            // "@host" and "a@" both fail.
            get { return Domainpart.Length > 0 && !BareJID().StartsWith("@"); }
        }

        public string BareJID()
        {
            return Jid.Split('/')[0];
        }

        public override string ToString()
        {
            return Jid;
        }
    }
}
