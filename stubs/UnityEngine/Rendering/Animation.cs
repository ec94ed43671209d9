// Stand-in for UnityEngine's legacy Animation, AnimationClip, Gizmos (draws nothing) and QualitySettings.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length;
        public bool legacy = true;
        public WrapMode wrapMode;
        public float frameRate = 60f;
    }

    /// <summary>Plays clips by name; a clip counts as playing for its length in scaled time (forever when looping).</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        string playingName;
        float playStart;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; if (this.clip == null) this.clip = clip; }
        public void RemoveClip(string clipName) => clips.Remove(clipName);
        public AnimationClip GetClip(string name) => clips.TryGetValue(name, out var c) ? c : (clip != null && clip.name == name ? clip : null);
        public int GetClipCount() => clips.Count;

        public bool Play() => clip != null && Play(clip.name);
        /// <summary>Starts the named clip; false when there is no such clip.</summary>
        public bool Play(string animation)
        {
            if (GetClip(animation) == null) { playingName = null; return false; }
            // Playing only records the clip name and start time, which is all isPlaying uses. No
            // curves exist, so nothing on the GameObject changes, unlike Unity.
            playingName = animation;
            playStart = Time.time;
            return true;
        }
        public void Stop() => playingName = null;
        public void Stop(string name) { if (playingName == name) playingName = null; }
        public bool IsPlaying(string name) => isPlaying && playingName == name;
        public bool isPlaying
        {
            get
            {
                if (playingName == null || !isActiveAndEnabled) return false;
                var c = GetClip(playingName);
                WrapMode mode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
                return Time.time - playStart < c.length;
            }
        }
        public void Rewind() => playStart = Time.time;
        /// <summary>
        /// This does nothing, while Unity writes the current state of the playing clips onto the
        /// animated objects.
        /// </summary>
        public void Sample() { }
        internal override void CallEnable() { base.CallEnable(); if (playAutomatically && playingName == null) Play(); }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    /// <summary>Quality levels with their settings; the values are kept, nothing is rendered.</summary>
    public static class QualitySettings
    {
        static int level = 3;
        public static string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int antiAliasing = 0;
        public static int vSyncCount = 1;
        public static float shadowDistance = 150f;
        public static ShadowQuality shadows = ShadowQuality.All;
        public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
        public static float lodBias = 1f;
        public static int pixelLightCount = 4;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index is stored, and applyExpensiveChanges is ignored. The other settings keep
        /// their values, whereas Unity loads the chosen level's preset values into them.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
