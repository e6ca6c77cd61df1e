/*
 * Plays a named ringtone through SoundPlayer and falls back to the system exclamation sound when
 * the file is missing.
 */
using System;
using System.IO;
using System.Media;
using MiteRia.Abstractions;

namespace WindowsDesktop.Helpers
{
    // Plays the sound files Sounds\<ringtone>.wav beside the program; "silent" plays nothing.
    public class RingtonePlayer : IRingtonePlayer
    {
        public void PlayRingtone(String ringtone, Boolean overrideSilent = false)
        {
            // A null or empty name is ignored in the same way as "silent".
            if (String.IsNullOrEmpty(ringtone) || ringtone == "silent")
            {
                return;
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", ringtone + ".wav");
            if (File.Exists(path))
            {
                // SoundPlayer.Play loads and plays the file on another thread and returns at once.
                new SoundPlayer(path).Play();
            }
            else
            {
                SystemSounds.Exclamation.Play();
            }
        }
    }
}
