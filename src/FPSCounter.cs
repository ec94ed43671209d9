/*
 * Displays a smoothed frame rate: each frame it keeps about one second of unscaled frame times in
 * a queue, averages them, and shows the rounded-up rate through a CacheIntString lookup.
 */
#region

using System.Collections.Generic;
using Falcon.Utilities;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Falcon {
    public class FPSCounter : MonoBehaviour {
        [SerializeField]
        private Text frameRate;

        Queue<float> deltaTimes = new Queue<float>();

        CacheIntString fps = new CacheIntString(
            frames => frames % 1000,
            frames => frames.ToString("0"),
            0,
            999,
            1
        );

        void Update() {
            // At 60 fps, 1 / 0.0167 floors to 60, so about one second of samples is kept; the
            // enqueue below can bring the count to maxSamples + 1.
            var maxSamples = Mathf.FloorToInt(1f / Time.unscaledDeltaTime);

            while (deltaTimes.Count > maxSamples && deltaTimes.Count > 0) {
                deltaTimes.Dequeue();
            }

            deltaTimes.Enqueue(Time.unscaledDeltaTime);

            var average = 0f;
            // Dequeuing and re-enqueuing each sample sums them all while leaving their order
            // unchanged.
            for (var i = 0; i < deltaTimes.Count; i++) {
                float value = deltaTimes.Dequeue();
                average += value;
                deltaTimes.Enqueue(value);
            }

            if (deltaTimes.Count > 0) {
                average /= deltaTimes.Count;
                // An average of 0.02 s gives 50; the result is clamped to 0..999 before the
                // lookup.
                var intFPS = Mathf.CeilToInt(1 / average);
                intFPS = Mathf.Clamp(intFPS, 0, 999);
                frameRate.text = fps[intFPS];
            }
        }
    }
}
