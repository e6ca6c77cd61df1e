/*
 * Plays a named ringtone, with an overrideSilent flag that defaults to false.
 */
using MiteRia.Access;
using System;

namespace MiteRia.Abstractions
{
    public interface IRingtonePlayer
    {
        void PlayRingtone(String ringtone, Boolean overrideSilent = false);
    }
}
