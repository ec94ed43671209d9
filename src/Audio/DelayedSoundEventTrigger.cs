/*
 * Component form of the delayed-sound idea. Once Play has run, a bubble grows from this object's
 * position each frame at the speed of sound. When it reaches the FalconStudioListenerPro instance,
 * it invokes OnSoundHeard, adds camera shake at this position and can destroy itself. Start can
 * begin it automatically and unparent the object so it stays where the sound happened.
 */
using Falcon.Constants;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.Audio
{
    public class DelayedSoundEventTrigger : MonoBehaviour
    {
        [SerializeField]
        private bool playOnStart = true;

        [SerializeField]
        private bool detachOnStart = true;

        [SerializeField]
        private bool destroyOnFinished = true;

        public bool WasStarted { get; private set; }
        public bool WasTriggered { get; private set; }

        private float soundBubble;

        public float ShakeMinRadius = 100f;
        public float ShakeMaxRadius = 1000f;
        public float ShakeStrength = 1.0f;

        public UnityEvent OnSoundHeard;




        void Start()
        {
            if (playOnStart)
                Play();

            if (detachOnStart)
                transform.SetParent(null);
        }


        void Update()
        {
            // Before Play nothing accumulates, so the delay is measured from Play, not from Start.
            if (!WasStarted || WasTriggered) return;

            // Needs a live FalconStudioListenerPro.Instance. It reads that listener's transform
            // position, not its extrapolated ListenPosition.
            Vector3 listenerPos = FalconStudioListenerPro.Instance.Position;

            soundBubble += Atmosphere.kSpeedOfSoundAudio * Time.deltaTime;

            if (Falcon.Utilities.Maths.IsDistanceCloserThan(listenerPos, transform.position, soundBubble))
            {
                OnSoundHeard.Invoke();

                Game2.Cameras.CameraShake.AddShakeAtPosition(transform.position, ShakeMinRadius, ShakeMaxRadius, ShakeStrength);

                WasTriggered = true;

                if (destroyOnFinished)
                    Destroy(gameObject);
            }
        }


        public void Play()
        {
            // Calling Play again, even after triggering, neither resets the bubble nor re-arms the
            // trigger.
            if (WasStarted || WasTriggered) return;

            WasStarted = true;
        }
    }
}
