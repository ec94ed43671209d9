/*
 * Shows the pause text only while the game is paused, refreshing it at start, on enable and on
 * each pause-change event.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Falcon {
    public class CornerPause : MonoBehaviour {
        [SerializeField]
        private Text pauseText;

        void Start() {
            UpdatePauseText(GamePause.IsPaused);
        }

        void OnEnable() {
            GamePause.OnPaused += UpdatePauseText;
            UpdatePauseText(GamePause.IsPaused);
        }

        /// <summary>
        /// Unsubscribing stops a disabled or destroyed component from receiving pause events.
        /// </summary>
        void OnDisable() {
            GamePause.OnPaused -= UpdatePauseText;
        }


        void UpdatePauseText(bool paused) {
            pauseText.enabled = paused;
        }
    }
}
