/*
 * Shows timed text messages by spawning a copy of a Text prefab under this object for each message
 * and destroying it after displayTime seconds. Callers reach it through a static Instance set in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class FlightMessages : MonoBehaviour
	{
		[SerializeField] Text flightMessagePrefab;

		public static FlightMessages Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		public void AddMessage(string messageText, float displayTime = 5f)
		{
			Text messageInstance = Instantiate(flightMessagePrefab, transform, false);
			messageInstance.text = messageText;

			Destroy(messageInstance.gameObject, displayTime);
		}
	}
}
