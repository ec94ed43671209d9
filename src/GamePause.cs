/*
 * Global pause switch. PauseGame records the state, notifies OnPaused subscribers, mutes or
 * unmutes the FMOD master bus, then sets Time.timeScale to 0 or 1.
 */
using System;
using UnityEngine;

namespace Falcon
{
	public static class GamePause
	{
		public static bool IsPaused { get; private set; }
		public static Action<bool> OnPaused;

		const string masterBusName = "Bus:/Master";
		public static void PauseGame( bool pause )
        {
			IsPaused = pause;
			// Subscribers run before the time scale changes, so inside the callback Time.timeScale
			// still holds its previous value.
			OnPaused?.Invoke( pause );
			MuteGlobalAudio( pause );
			Time.timeScale = IsPaused ? 0f : 1f;
        }

		public static void PauseGame()
        {
			PauseGame( true );
        }

		public static void ResumeGame()
        {
			PauseGame( false );
        }

		static void MuteGlobalAudio( bool mute )
        {
			FMODUnity.RuntimeManager.GetBus( masterBusName ).setMute( mute );
        }

		public static void TogglePause()
        {
			PauseGame( !IsPaused );
        }
	}
}
