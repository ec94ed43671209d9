/*
 * Shows the connection state as Online, Offline or Standalone. It polls every frame and rewrites
 * the text only on the first frame or when either flag changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class SteamStatusDisplay : MonoBehaviour
	{
		public Text steamText;

		private bool wasInitialized;
		private bool wasOnline;
		private bool hasFirstUpdateRan;

		// Update is called once per frame
		void Update()
		{
			var isInitialized = SteamStuff.IsInitialized;
			var isOnline = SteamStuff.IsOnline;

			if (isInitialized != wasInitialized || isOnline != wasOnline || !hasFirstUpdateRan)
			{
				UpdateText(isInitialized, isOnline);
			}
		}

		void UpdateText(bool isInitialized, bool isOnline)
		{
			// Online takes precedence over initialized, so both being true shows Online, and
			// neither being true shows Standalone.
			if (isOnline)
			{
				steamText.text = "Online";
			}
			else if (isInitialized)
			{
				steamText.text = "Offline";
			}
			else
			{
				steamText.text = "Standalone";
			}

			wasInitialized = isInitialized;
			wasOnline = isOnline;
			hasFirstUpdateRan = true;
		}
	}
}
