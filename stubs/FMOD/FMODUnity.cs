// Stand-in for the FMOD for Unity integration (FMODUnity): RuntimeManager, RuntimeUtils, StudioEventEmitter, attributes.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : Attribute { }

    public enum EmitterGameEvent { None, ObjectStart, ObjectDestroy, ObjectEnable, ObjectDisable }

    public static class RuntimeUtils
    {
        public static void EnforceLibraryOrder() { }

        public static VECTOR ToFMODVector(this Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };

        public static ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody rigidbody = null) => new ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
            velocity = rigidbody != null ? rigidbody.velocity.ToFMODVector() : default,
        };
    }

    public static class RuntimeManager
    {
        /// <summary>
        /// Always the default struct rather than the running Studio system, so its calls reach only
        /// this stub's shared state.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        /// <summary>A new stopped instance of the event; an empty path gives an invalid instance.</summary>
        public static EventInstance CreateInstance(string path) => new EventInstance(AudioState.Create(path));

        public static void PlayOneShot(string path, Vector3 position = default) => AudioState.OneShot(path, position, null);
        public static void PlayOneShot(Guid guid, Vector3 position = default) => AudioState.OneShot(GuidPath(guid), position, null);

        /// <summary>
        /// The position is taken once, at the call, while FMOD's attached one-shot follows the
        /// object for as long as it plays.
        /// </summary>
        public static void PlayOneShotAttached(string path, GameObject gameObject) =>
            AudioState.OneShot(path, gameObject != null ? gameObject.transform.position : default, gameObject);
        public static void PlayOneShotAttached(Guid guid, GameObject gameObject) => PlayOneShotAttached(GuidPath(guid), gameObject);

        static string GuidPath(Guid guid) => guid == Guid.Empty ? null : "{" + guid + "}";

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody) =>
            AudioState.Attach(instance.handle, transform, rigidBody);

        /// <summary>
        /// Any path gives a bus, with null read as the empty path, while FMOD for Unity throws when
        /// no bus has that path.
        /// </summary>
        public static Bus GetBus(string path) => new Bus(path ?? "");
        public static VCA GetVCA(string path) => new VCA(path ?? "");

        public static void SetListenerLocation(int listenerIndex, GameObject gameObject, Rigidbody rigidBody = null) =>
            AudioState.SetListener(listenerIndex, RuntimeUtils.To3DAttributes(gameObject.transform, rigidBody));

        public static void SetListenerLocationAndVelocity(int listenerIndex, Transform transform, Vector3 velocity)
        {
            var a = RuntimeUtils.To3DAttributes(transform);
            a.velocity = velocity.ToFMODVector();
            AudioState.SetListener(listenerIndex, a);
        }

        public static void SetListenerLocationAndVelocity(int listenerIndex, Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up) =>
            AudioState.SetListener(listenerIndex, new ATTRIBUTES_3D
            {
                position = position.ToFMODVector(), velocity = velocity.ToFMODVector(),
                forward = forward.ToFMODVector(), up = up.ToFMODVector(),
            });
    }

    /// <summary>Plays one event attached to its GameObject; parameters set before Play are applied when it starts.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        public bool AllowFadeout = true;

        EventInstance instance;
        string instancePath;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public EventDescription EventDescription => new EventDescription(Event);

        /// <summary>
        /// Only ObjectStart and ObjectDestroy are acted on here; ObjectEnable and ObjectDisable,
        /// which the FMOD emitter also handles, do nothing.
        /// </summary>
        void Start()
        {
            if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
        }

        void OnDestroy()
        {
            if (StopEvent == EmitterGameEvent.ObjectDestroy) Stop();
            else if (instance.isValid()) instance.release();
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!instance.isValid() || instancePath != Event)
            {
                if (instance.isValid()) instance.release();
                instance = RuntimeManager.CreateInstance(Event);
                instancePath = Event;
                RuntimeManager.AttachInstanceToGameObject(instance, transform, GetComponent<Rigidbody>());
            }
            foreach (var p in parameters) instance.setParameterByName(p.Key, p.Value);
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid()) return;
            instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            instance.release();
            instance = default;
        }

        public bool IsPlaying()
        {
            instance.getPlaybackState(out var state);
            return instance.isValid() && state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            instance.setParameterByName(name, value, ignoreseekspeed);
        }

        public void SetParameter(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            var name = AudioState.ParameterName(id);
            if (name != null) SetParameter(name, value, ignoreseekspeed);
        }
    }
}
