/*
 * Builds random stanza ids of the requested length from lowercase letters and digits.
 */
using System;

namespace XMPP.Util
{
    public static class Utilities
    {
        static readonly Random random = new Random();

        public static string GenerateStanzaId(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var id = new char[length];
            // Random is not thread-safe, so the shared instance is locked while every character of
            // one id is drawn.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    id[i] = chars[random.Next(chars.Length)];
            }
            return new string(id);
        }
    }
}
