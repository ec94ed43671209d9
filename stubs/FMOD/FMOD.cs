// Stand-in for the FMOD core and Studio API (FMOD, FMOD.Studio): handles into the state kept by FMOD.AudioState.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_EVENT_NOTFOUND }

    public struct VECTOR
    {
        public float x, y, z;
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position, velocity, forward, up;
    }

    public static class CONSTANTS
    {
        public const int LISTENER_MAX = 8;
    }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    /// <summary>A parameter's id: the same name always gives the same id.</summary>
    public struct PARAMETER_ID : IEquatable<PARAMETER_ID>
    {
        public uint data1, data2;
        public bool Equals(PARAMETER_ID other) => data1 == other.data1 && data2 == other.data2;
        public override bool Equals(object obj) => obj is PARAMETER_ID other && Equals(other);
        public override int GetHashCode() => (int)(data1 * 31 + data2);
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
    }

    public struct EventDescription
    {
        internal string path;
        internal EventDescription(string path) { this.path = path; }
        public bool isValid() => !string.IsNullOrEmpty(path);
        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_EVENT_NOTFOUND;
            // Any non-empty name gets an id, while FMOD returns an event-not-found error for a
            // name the event does not have.
            parameter = new PARAMETER_DESCRIPTION { name = name, id = AudioState.ParameterId(name) };
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal int handle;
        internal EventInstance(int handle) { this.handle = handle; }
        AudioState.Instance Data => AudioState.Get(handle);

        public bool isValid() => Data != null;
        public RESULT start() => AudioState.Start(Data);
        public RESULT stop(STOP_MODE mode) => AudioState.Stop(Data, mode);
        /// <summary>Marks the instance to be freed once stopped; safe from any thread (finalizers).</summary>
        public RESULT release() { AudioState.Release(handle); return handle != 0 ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var d = Data;
            state = d?.State ?? PLAYBACK_STATE.STOPPED;
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            var d = Data;
            description = new EventDescription(d?.Path);
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.Attributes = attributes;
            return RESULT.OK;
        }

        /// <summary>
        /// ignoreseekspeed is ignored, so the value is always set at once, where FMOD otherwise
        /// moves toward it at the parameter's seek speed.
        /// </summary>
        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false) =>
            AudioState.SetParameter(Data?.Parameters, AudioState.ParameterName(id), value);

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) =>
            AudioState.SetParameter(Data?.Parameters, name, value);
    }

    public struct Bus
    {
        internal string path;
        internal Bus(string path) { this.path = path; }
        AudioState.Mix Mix => AudioState.BusMix(path);
        public bool isValid() => path != null;
        /// <summary>
        /// Stored only: neither a bus's mute, pause and volume nor a VCA's volume changes anything
        /// for the event instances here, unlike FMOD.
        /// </summary>
        public RESULT setMute(bool mute) { Mix.Mute = mute; return RESULT.OK; }
        public RESULT getMute(out bool mute) { mute = Mix.Mute; return RESULT.OK; }
        public RESULT setPaused(bool paused) { Mix.Paused = paused; return RESULT.OK; }
        public RESULT getPaused(out bool paused) { paused = Mix.Paused; return RESULT.OK; }
        public RESULT setVolume(float volume) { Mix.Volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { volume = Mix.Volume; return RESULT.OK; }
    }

    public struct VCA
    {
        internal string path;
        internal VCA(string path) { this.path = path; }
        public bool isValid() => path != null;
        public RESULT setVolume(float volume) { AudioState.VcaMix(path).Volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { volume = AudioState.VcaMix(path).Volume; return RESULT.OK; }
    }

    /// <summary>The Studio system: global parameters.</summary>
    public struct System
    {
        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_EVENT_NOTFOUND;
            parameter = new PARAMETER_DESCRIPTION { name = name, id = AudioState.ParameterId(name) };
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false) =>
            AudioState.SetParameter(AudioState.GlobalParameters, AudioState.ParameterName(id), value);
    }
}
