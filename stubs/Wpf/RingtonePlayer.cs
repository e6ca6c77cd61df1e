// Stand-in for the WPF ringtone player (WindowsDesktop), for runs without a sound device:
// it keeps the ringtones it is asked to play, in order.
using System;
using System.Collections.Generic;
using MiteRia.Abstractions;

namespace Stubs
{
	public class RingtonePlayer : IRingtonePlayer
	{
		public List<string> Played { get; } = new List<string>();

		public void PlayRingtone(String ringtone, Boolean overrideSilent = false)
		{
			lock (Played)
				Played.Add(ringtone);
		}
	}
}
