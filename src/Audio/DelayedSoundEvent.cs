/*
 * Plain object that holds back a UnityEvent until a sound wavefront, growing from a fixed point at
 * the speed of sound, reaches the camera. The owner must call Update every frame; the event fires
 * once, and later calls return at once.
 */
using Falcon.Constants;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.Audio
{
    public class DelayedSoundEvent
    {
        public Vector3 SoundPosition;
        public UnityEvent EventToTrigger;
        public bool WasTriggered { get; private set; }
        private float soundBubble;



        public DelayedSoundEvent(Vector3 position, UnityEvent eventToTrigger)
        {
            SoundPosition = position;
            EventToTrigger = eventToTrigger;
        }



        /// <summary>
        /// Update the system.
        /// </summary>
        /// <param name="cameraPosition">The Camera the player sees through/hears through/whatever.</param>
        public void Update(Vector3 cameraPosition, float deltaTime)
        {
            if (WasTriggered) return;

            // The radius is speed times summed deltaTime. If kSpeedOfSoundAudio were 340, a camera
            // 680 units away would be reached after 2 seconds.
            soundBubble += Atmosphere.kSpeedOfSoundAudio * deltaTime;

            if (Falcon.Utilities.Maths.IsDistanceCloserThan(cameraPosition, SoundPosition, soundBubble))
            {
                EventToTrigger.Invoke();
                WasTriggered = true;
            }
        }
    }
}
