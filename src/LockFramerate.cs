/*
 * Each frame copies the locked-FPS setting into Application.targetFrameRate; -1 restores the
 * platform default when the lock is off.
 */
using UnityEngine;
using Falcon.Game2;

namespace Falcon
{
	public class LockFramerate : MonoBehaviour
	{
		public bool IsLocked { get => GameSettings.System.UseLockedFPS; }
		public int Framerate { get => GameSettings.System.LockedFPS; }

		private void Update()
		{
			Application.targetFrameRate = IsLocked ? Framerate : -1;
		}
	}
}
