/*
 * Shows text messages by cloning a text prefab under every enabled instance whose Type matches.
 * Each enabled instance registers itself in a static list, and clones destroy themselves after the
 * display time. Instance refers to whichever instance ran Awake most recently.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Falcon.Game2.UI
{
    public class FlightMessages2 : MonoBehaviour
    {
        public static FlightMessages2 Instance { get; private set; } = null;
        [SerializeField] private TextMeshProUGUI flightMessagePrefab;

        public FlightMessageType Type;
        private static List<FlightMessages2> allMessagers = new List<FlightMessages2>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Only enabled instances are in the list, so disabled ones receive no messages.
            allMessagers.Add(this);
        }

        private void OnDisable()
        {
            allMessagers.Remove(this);
        }

        private void AddMessageToThisInstance(string messageText, float displayTime = 5)
        {
            TextMeshProUGUI messageInstance = Instantiate(flightMessagePrefab, transform, false);
            messageInstance.text = messageText;
            // Unity destroys the clone after displayTime seconds, 5 by default.
            Destroy(messageInstance.gameObject, displayTime);
        }

        public static void AddMessage(string messageText, FlightMessageType type, float displayTime = 5f)
        {
            // A message whose type no enabled instance carries is dropped, and a type shared by
            // several instances is shown by each of them.
            foreach (var messager in allMessagers)
            {
                if (messager.Type == type)
                {
                    messager.AddMessageToThisInstance(messageText, displayTime);
                }
            }
        }
    }
}
