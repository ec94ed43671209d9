// Stand-in for the FMOD Studio runtime's state: event instances, parameters, buses, VCAs, listeners, one-shots; host command `audio`.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using FMOD.Studio;
using UnityEngine;

namespace FMOD
{
    internal static class AudioState
    {
        internal sealed class Instance
        {
            public int Id;
            public string Path;
            public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
            public bool Released;
            public ATTRIBUTES_3D Attributes;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            public bool IsAttached;
            public Transform Attached;
            public Rigidbody Body;
        }

        internal sealed class Mix
        {
            public bool Mute, Paused;
            public float Volume = 1f;
        }

        static readonly SortedDictionary<int, Instance> instances = new SortedDictionary<int, Instance>();
        static int nextHandle = 1;
        static readonly Dictionary<string, int> parameterIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static readonly List<string> parameterNames = new List<string>();
        internal static readonly SortedDictionary<string, float> GlobalParameters = new SortedDictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        static readonly SortedDictionary<string, Mix> buses = new SortedDictionary<string, Mix>(StringComparer.OrdinalIgnoreCase);
        static readonly SortedDictionary<string, Mix> vcas = new SortedDictionary<string, Mix>(StringComparer.OrdinalIgnoreCase);
        static readonly ATTRIBUTES_3D?[] listeners = new ATTRIBUTES_3D?[CONSTANTS.LISTENER_MAX];
        static readonly List<string> oneShots = new List<string>();
        static readonly ConcurrentQueue<int> releases = new ConcurrentQueue<int>();

        [ModuleInitializer]
        internal static void Init()
        {
            PlayerLoopHost.AfterLateUpdate += Update;
            PlayerLoopHost.RegisterCommand("audio", a => Print());
        }

        internal static Instance Get(int handle) => handle != 0 && instances.TryGetValue(handle, out var d) ? d : null;

        internal static int Create(string path)
        {
            if (string.IsNullOrEmpty(path)) return 0;
            // Any non-empty path makes an instance, so a misspelled event path goes unnoticed,
            // while FMOD fails with an event-not-found error for a path that is not in the loaded
            // banks.
            var d = new Instance { Id = nextHandle++, Path = path };
            instances[d.Id] = d;
            return d.Id;
        }

        internal static RESULT Start(Instance d)
        {
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.State = PLAYBACK_STATE.STARTING;
            return RESULT.OK;
        }

        internal static RESULT Stop(Instance d, STOP_MODE mode)
        {
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            if (d.State != PLAYBACK_STATE.STOPPED)
                d.State = mode == STOP_MODE.IMMEDIATE ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.STOPPING;
            return RESULT.OK;
        }

        internal static void Release(int handle)
        {
            if (handle != 0) releases.Enqueue(handle);
        }

        /// <summary>Ids are handed out in order of first use of a name; the hash catches stale or made-up ids.</summary>
        internal static PARAMETER_ID ParameterId(string name)
        {
            if (!parameterIndex.TryGetValue(name, out int index))
            {
                index = parameterNames.Count;
                parameterIndex[name] = index;
                parameterNames.Add(name);
            }
            return new PARAMETER_ID { data1 = (uint)index + 1, data2 = Hash(parameterNames[index]) };
        }

        internal static string ParameterName(PARAMETER_ID id)
        {
            if (id.data1 == 0 || id.data1 > parameterNames.Count) return null;
            var name = parameterNames[(int)id.data1 - 1];
            return Hash(name) == id.data2 ? name : null;
        }

        static uint Hash(string s)
        {
            uint h = 2166136261;
            foreach (char c in s.ToLowerInvariant()) h = (h ^ c) * 16777619;
            return h;
        }

        internal static RESULT SetParameter(IDictionary<string, float> values, string name, float value)
        {
            if (values == null) return RESULT.ERR_INVALID_HANDLE;
            if (name == null) return RESULT.ERR_INVALID_PARAM;
            // Any name is stored, while FMOD returns an event-not-found error for a parameter that
            // the event or the system does not define.
            values[name] = value;
            return RESULT.OK;
        }

        internal static Mix BusMix(string path) => MixOf(buses, path);
        internal static Mix VcaMix(string path) => MixOf(vcas, path);
        static Mix MixOf(SortedDictionary<string, Mix> mixes, string path)
        {
            path ??= "";
            // Any path gets a mix on first use, while FMOD finds buses and VCAs only if the banks
            // define them.
            if (!mixes.TryGetValue(path, out var m)) mixes[path] = m = new Mix();
            return m;
        }

        internal static void Attach(int handle, Transform transform, Rigidbody body)
        {
            var d = Get(handle);
            if (d == null) return;
            d.IsAttached = transform != null;
            d.Attached = transform;
            d.Body = body;
            if (d.IsAttached) d.Attributes = FMODUnity.RuntimeUtils.To3DAttributes(transform, body);
        }

        internal static void SetListener(int index, ATTRIBUTES_3D attributes)
        {
            if (index >= 0 && index < listeners.Length) listeners[index] = attributes;
        }

        internal static void OneShot(string path, Vector3 position, GameObject attachedTo)
        {
            if (string.IsNullOrEmpty(path)) return;
            var on = attachedTo != null ? " on " + attachedTo.name : "";
            // Only recorded: nothing is heard, and the position goes nowhere but into the list
            // that the audio command prints.
            oneShots.Add($"{path} at {FMODUnity.RuntimeUtils.ToFMODVector(position)}{on} (frame {Time.frameCount})");
            if (oneShots.Count > 10) oneShots.RemoveAt(0);
        }

        /// <summary>Once a frame, after LateUpdate: started events play, fading events stop, attached events follow their object.</summary>
        static void Update()
        {
            while (releases.TryDequeue(out int handle))
                if (instances.TryGetValue(handle, out var r)) r.Released = true;
            foreach (var d in instances.Values.ToList())
            {
                // Started events play from the next frame and never end on their own, while a
                // non-looping FMOD event stops when its timeline finishes; a fading stop here also
                // completes in one frame rather than after the event's fade-out.
                if (d.State == PLAYBACK_STATE.STARTING) d.State = PLAYBACK_STATE.PLAYING;
                else if (d.State == PLAYBACK_STATE.STOPPING) d.State = PLAYBACK_STATE.STOPPED;
                if (d.IsAttached)
                {
                    // FMOD lets go of a destroyed object; the event plays on where the object was.
                    if (d.Attached == null) d.IsAttached = false;
                    else d.Attributes = FMODUnity.RuntimeUtils.To3DAttributes(d.Attached, d.Body);
                }
                if (d.Released && d.State == PLAYBACK_STATE.STOPPED) instances.Remove(d.Id);
            }
        }

        static string Values(IEnumerable<KeyValuePair<string, float>> values) =>
            string.Join(" ", values.Select(p => p.Key + "=" + p.Value.ToString("0.00", CultureInfo.InvariantCulture)));

        static string Volume(Mix m) =>
            "volume " + m.Volume.ToString("0.00", CultureInfo.InvariantCulture) + (m.Mute ? " muted" : "") + (m.Paused ? " paused" : "");

        static void Print()
        {
            var o = PlayerLoopHost.Out;
            var active = instances.Values.Where(d => d.State != PLAYBACK_STATE.STOPPED).ToList();
            o.WriteLine($"FMOD events: {active.Count} active, {instances.Count - active.Count} stopped");
            foreach (var d in active)
            {
                var on = d.IsAttached && d.Attached != null ? " on " + d.Attached.name : "";
                o.WriteLine($"  #{d.Id} {d.Path} {d.State} at {d.Attributes.position}{on} {Values(d.Parameters)}".TrimEnd());
            }
            o.WriteLine("global parameters: " + (GlobalParameters.Count > 0 ? Values(GlobalParameters) : "none"));
            o.WriteLine("buses: " + (buses.Count > 0 ? string.Join("; ", buses.Select(b => b.Key + " " + Volume(b.Value))) : "none"));
            if (vcas.Count > 0) o.WriteLine("VCAs: " + string.Join("; ", vcas.Select(v => v.Key + " " + Volume(v.Value))));
            bool anyListener = false;
            for (int i = 0; i < listeners.Length; i++)
            {
                if (listeners[i] is ATTRIBUTES_3D l)
                {
                    anyListener = true;
                    o.WriteLine($"listener {i}: at {l.position} velocity {l.velocity} forward {l.forward} up {l.up}");
                }
            }
            if (!anyListener) o.WriteLine("listeners: none");
            o.WriteLine("last one-shots:" + (oneShots.Count > 0 ? "" : " none"));
            foreach (var s in oneShots) o.WriteLine("  " + s);
        }
    }
}
