/*
 * Contract for many concurrent sound effects. Play returns an integer voice ID, and every other
 * per-voice call takes that ID to stop, query, move or change the volume of one voice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentafen.Audio
{
	public interface ISfxManager
	{
		int NumVoices { get; }

		IEnumerable<int> AllVoiceIDs { get; }

		int Play(SoundEffect effect, Vector3? location, bool loop = false, float volume = 1f, float? delay = default(float?));

		/// <summary>
		/// The fade defaults to 0 here, unlike the one-second ambient Stop.
		/// </summary>
		void Stop(int voiceID, float fadeOutDuration = 0f);

		bool IsPlaying(int voiceID);

		void SetPosition(int voiceID, Vector3 location);

		void SetVolume(int voiceID, float volume);

		float GetVolume(int voiceID);

		IEnumerable<int> GetVoiceIDs(SoundEffect effect);

		bool TryGetVoiceDetails(int voiceID, out SoundEffect effect, out AudioSource source, out AudioClip clip);
	}
}
