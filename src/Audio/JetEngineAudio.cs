/*
 * Drives three looping engine layers (cockpit, external and distant) from public engine-state
 * fields. InitializeWithEventName must run first, from Awake or from a caller, and adds one
 * emitter component per layer; until then Update does nothing. Each frame UpdateAudio turns spool
 * state, throttle and afterburner into RPM and afterburn values of up to 100. It routes them by
 * ownership and by whether the player is in the cockpit. OnDestroy stops the layers except during
 * application quit.
 */
using FMOD.Studio;
using UnityEngine;

namespace Falcon.Audio
{
    public class JetEngineAudio : MonoBehaviour
    {
        /// <summary>
        /// One engine layer. It owns a StudioEventEmitter added to the host object, caches the RPM
        /// and Afterburn ids, and remembers the last values so unchanged frames send nothing.
        /// </summary>
        class EngineAudioEvent
        {
            FMODUnity.StudioEventEmitter eventEmitter;

            float lastRpm;
            float lastAfterburn;

            PARAMETER_ID rpmID;
            PARAMETER_ID afterburnID;

            public bool IsPlaying => eventEmitter.IsPlaying();

            public EngineAudioEvent(string eventName, GameObject gameObject)
            {
                eventEmitter = gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
                eventEmitter.Event = eventName;

                // Starts playing at once, even for a layer that UpdateAudio will stop on its first
                // frame.
                eventEmitter.Play();


                rpmID = eventEmitter.GetParameterIdByName("RPM");
                afterburnID = eventEmitter.GetParameterIdByName("Afterburn");
                PARAMETER_ID eventConeAngleID = eventEmitter.GetParameterIdByName("EventConeAngle");
            }


            public void Stop()
            {
                eventEmitter.Stop();
            }


            public void Play(float rpm, float afterburner)
            {
                // A stopped emitter is restarted and given the values with seek speed ignored, so
                // it starts at the current RPM instead of ramping from an old value.
                if (!eventEmitter.IsPlaying())
                {
                    eventEmitter.Play();
                    SetEngineState(rpm, afterburner, true);
                }
                else if (rpm != lastRpm || afterburner != lastAfterburn)
                {
                    // While playing, parameters are sent only when they change, and they move at
                    // their seek speed.
                    SetEngineState(rpm, afterburner, false);
                }

                // Recorded on every call, so after a restart the comparison uses the values just
                // applied.
                lastRpm = rpm;
                lastAfterburn = afterburner;
            }


            void SetEngineState(float rpm, float afterburner, bool ignoreSeekSpeed)
            {
                eventEmitter.SetParameter(rpmID, rpm, ignoreSeekSpeed);
                eventEmitter.SetParameter(afterburnID, afterburner, ignoreSeekSpeed);
            }
        }






        [SerializeField, FMODUnity.EventRef]
        string cockpitSoundName = "";

        [SerializeField, FMODUnity.EventRef]
        string engineSoundName = "";

        [SerializeField, FMODUnity.EventRef]
        string distantSoundName = "";


        EngineAudioEvent cockpitAudio;
        EngineAudioEvent externalAudio;
        EngineAudioEvent distantAudio;

        public bool IsRunning = true;

        public bool IsSpooling = false;

        public bool IsPlayerOwned = false;


        public float IdleRPM = 60f;
        public float SpoolState = 0f;
        public float Throttle = 0f;
        public float Afterburner = 0f;

        [SerializeField]
        bool InitializeOnAwake = false;

        bool wasAudioInitialized = false;

        bool isQuitting = false;

        private void Awake()
        {
            if (InitializeOnAwake)
            {
                InitializeWithEventName(cockpitSoundName, engineSoundName, distantSoundName);
            }
        }

        private void Update()
        {
            UpdateAudio();
        }


        private void OnDestroy()
        {
            // Skipped during quit, which OnApplicationQuit flags, and when the layers were never
            // created, since their fields would be null.
            if (isQuitting || !wasAudioInitialized)
                return;

            cockpitAudio.Stop();
            externalAudio.Stop();
            distantAudio.Stop();
        }

        private void OnApplicationQuit()
        {
            isQuitting = true;
        }


        public void InitializeWithEventName(string cockpitEventName, string externalEventName, string distantEventName)
        {
            // With an empty external name nothing is created and the flag stays false, so
            // UpdateAudio and OnDestroy do nothing. The cockpit and distant names are not checked.
            if (externalEventName.Length == 0)
                return;

            cockpitAudio = new EngineAudioEvent(cockpitEventName, gameObject);
            externalAudio = new EngineAudioEvent(externalEventName, gameObject);
            distantAudio = new EngineAudioEvent(distantEventName, gameObject);

            wasAudioInitialized = true;
        }

        public void UpdateAudio()
        {
            if (!wasAudioInitialized)
                return;

            float rpm = 0;

            // Spooling runs from 0 to IdleRPM by SpoolState. Running maps Throttle from IdleRPM to
            // 100; for example, IdleRPM 60 and Throttle 0.5 give 80. An engine that is neither
            // gets 0.
            if (IsSpooling)
                rpm = Mathf.Lerp(0, IdleRPM, SpoolState);
            else if (IsRunning)
                rpm = Mathf.Lerp(IdleRPM, 100, Throttle);

            // Any afterburner above zero on a running engine pins RPM at 100; an engine that is
            // not running gets 0 afterburn.
            float afterburnerRPM = IsRunning ? Mathf.Lerp(0, 100, Afterburner) : 0;
            if (afterburnerRPM > 0)
                rpm = 100;

            // With no CockpitAudioFiltering instance the player is treated as outside the cockpit.
            bool isInCockpit = CockpitAudioFiltering.Instance != null ? CockpitAudioFiltering.Instance.IsInCockpit : false;

            // Only a player-owned engine uses the cockpit layer, and only while the player is
            // inside. Other engines always use the external and distant layers.
            if (IsPlayerOwned)
            {
                if (isInCockpit)
                {
                    cockpitAudio.Play(rpm, afterburnerRPM);
                    externalAudio.Stop();
                    distantAudio.Stop();
                }
                else
                {
                    cockpitAudio.Stop();
                    externalAudio.Play(rpm, afterburnerRPM);
                    distantAudio.Play(rpm, afterburnerRPM);
                }
            }
            else
            {
                cockpitAudio.Stop();

                externalAudio.Play(rpm, afterburnerRPM);
                distantAudio.Play(rpm, afterburnerRPM);
            }
        }
    }
}
