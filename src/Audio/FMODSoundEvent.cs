/*
 * Wraps one FMOD Studio EventInstance created from an event path, plus static pass-throughs for
 * fire-and-forget one-shots. The constructor creates the instance, reads its description,
 * optionally starts it and attaches it to a transform. Callers then drive it with Play, Stop,
 * spatial updates and parameter setters, and end it with Release. Parameter names are resolved
 * through the event description and cached per wrapper, so an id can be looked up once and reused
 * with SetParameterByID.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    public class FMODSoundEvent
    {
        public string EventName { get; private set; } = "";

        /// <summary>
        /// EventInstance is a struct handle; every instance method here acts on this one FMOD
        /// instance.
        /// </summary>
        EventInstance soundEvent;

        EventDescription eventDescription;
        Dictionary<string, PARAMETER_ID> nameToParamID;

        public EventInstance EventInstance => this.soundEvent;

        public bool IsPlaying
        {
            get
            {
                soundEvent.getPlaybackState(out PLAYBACK_STATE state);

                // STARTING counts as playing, so a just-started event is not reported as stopped
                // before FMOD moves it to PLAYING.
                return state == PLAYBACK_STATE.STARTING || state == PLAYBACK_STATE.PLAYING;
            }
        }

        public bool IsStopped => !IsPlaying;


        public FMODSoundEvent(string eventName,
                              bool playOnStart,
                              Transform transform,
                              Rigidbody rigidbody)
        {
            this.EventName = eventName;

            soundEvent = FMODUnity.RuntimeManager.CreateInstance(this.EventName);
            soundEvent.getDescription(out eventDescription);


            if (playOnStart)
                soundEvent.start();

            if (transform != null)
            {
                AttachToGameObject(transform, rigidbody);
            }

            // Created last, after any attach. GetParameterID depends on it, so it must stay in the
            // constructor.
            nameToParamID = new Dictionary<string, PARAMETER_ID>();
        }


        /// <summary>
        /// The finalizer releases the handle when the wrapper is garbage-collected, on the
        /// collector's schedule; Release is the deterministic path.
        /// </summary>
        ~FMODSoundEvent()
        {
            soundEvent.release();
        }



        /// <summary>
        /// Spawns a new, temporary sound event that destroys itself when it
        /// has finished playing its sound.
        /// </summary>
        public static void PlayOneShot(string eventName, Vector3 position)
        {
            FMODUnity.RuntimeManager.PlayOneShot(eventName, position);
        }


        public static void PlayOneShot(Guid guid, Vector3 position)
        {
            FMODUnity.RuntimeManager.PlayOneShot(guid, position);
        }


        public static void PlayOneShotAttached(string eventName, GameObject gameObject)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached(eventName, gameObject);
        }


        public static void PlayOneShotAttached(Guid guid, GameObject gameObject)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached(guid, gameObject);
        }



        /// <summary>
        /// Hands the instance to RuntimeManager so its 3D position follows the transform, and the
        /// rigidbody's velocity when one is given. UpdateSpatialAuto instead sets the attributes
        /// once per call.
        /// </summary>
        public void AttachToGameObject(Transform transform, Rigidbody rigidbody)
        {
            RuntimeManager.AttachInstanceToGameObject(soundEvent, transform, rigidbody);
        }


        public FMOD.RESULT Play()
        {
            return soundEvent.start();
        }


        public FMOD.RESULT Stop()
        {
            // The default stop lets the event's fade-out play.
            return soundEvent.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public FMOD.RESULT Stop(STOP_MODE stopMode)
        {
            return soundEvent.stop(stopMode);
        }


        /// <summary>
        /// Stops with no fade, then releases; the handle should not be used afterwards.
        /// </summary>
        public void Release()
        {
            soundEvent.stop(STOP_MODE.IMMEDIATE);
            soundEvent.release();
        }


        public void UpdateSpatialAuto(Transform transform, Rigidbody rigidbody)
        {
            soundEvent.set3DAttributes(RuntimeUtils.To3DAttributes(transform, rigidbody));
        }

        public void UpdateSpatial(FMOD.ATTRIBUTES_3D attributes3D)
        {
            soundEvent.set3DAttributes(attributes3D);
        }

        /// <summary>
        /// The first successful lookup per name reads the event description; later ones come from
        /// the cache.
        /// </summary>
        public PARAMETER_ID GetParameterID(string parameterName)
        {
            if (nameToParamID.ContainsKey(parameterName))
                return nameToParamID[parameterName];

            FMOD.RESULT result = eventDescription.getParameterDescriptionByName(parameterName,
                                                                                out PARAMETER_DESCRIPTION paramDescription);

            // A failed lookup returns a default id and is not cached, as FMODGlobalParameters does.
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError($"Could not get parameter {parameterName} of {EventName}.\n{result}");
                return new PARAMETER_ID();
            }

            PARAMETER_ID newID = paramDescription.id;

            nameToParamID.Add(parameterName, newID);

            return newID;
        }

        /// <summary>
        /// With ignoreSeekSpeed true the parameter jumps straight to the value instead of moving at
        /// its seek speed. The result code is discarded.
        /// </summary>
        public void SetParameterByID(PARAMETER_ID id, float value, bool ignoreSeekSpeed = false)
        {
            soundEvent.setParameterByID(id, value, ignoreSeekSpeed);
        }


        /// <summary>
        /// Maps true to 1 and false to 0, for on/off parameters such as GenericLoopingAudio's
        /// looping flag.
        /// </summary>
        public void SetParameterByID(PARAMETER_ID id, bool value, bool ignoreSeekSpeed = false)
        {
            soundEvent.setParameterByID(id, value ? 1.0f : 0.0f, ignoreSeekSpeed);
        }
    }
}
