// Stand-in for Facepunch.Steamworks: no Steam client, a local offline user; rich presence logged, cloud files in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;
        public bool IsValid => Value != 0;
        public static implicit operator ulong(SteamId id) => id.Value;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public override string ToString() => Value.ToString();
    }

    public static class SteamClient
    {
        public static bool IsValid { get; private set; }
        public static bool IsLoggedOn => IsValid;
        public static uint AppId { get; private set; }

        /// <summary>The local user's name (the system user name).</summary>
        public static string Name => IsValid ? (string.IsNullOrEmpty(Environment.UserName) ? "Player" : Environment.UserName) : null;

        /// <summary>A stable id made from the user name.</summary>
        public static SteamId SteamId
        {
            get
            {
                if (!IsValid) return default;
                uint h = 2166136261;
                foreach (char c in Name) h = (h ^ c) * 16777619;
                return 76561197960265728UL + (h & 0x7fffffff);
            }
        }

        /// <summary>
        /// Init always succeeds here, with no Steam client. Facepunch.Steamworks throws when Steam
        /// cannot be initialised.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = appid;
            IsValid = true;
        }

        /// <summary>
        /// Only pending rich presence is flushed to the log here. Facepunch.Steamworks dispatches
        /// Steam callbacks on this call.
        /// </summary>
        public static void RunCallbacks() => SteamFriends.Flush();

        public static void Shutdown()
        {
            if (!IsValid) return;
            SteamFriends.ClearRichPresence();
            SteamFriends.Flush();
            IsValid = false;
        }
    }

    public static class SteamFriends
    {
        static readonly SortedDictionary<string, string> presence = new SortedDictionary<string, string>();
        static string shown = "";
        static bool dirty;

        [ModuleInitializer]
        internal static void Init() => PlayerLoopHost.EndOfFrame += Flush;

        /// <summary>Sets one rich presence key; an empty value removes it. Others see the change at the end of the frame.</summary>
        public static bool SetRichPresence(string key, string value)
        {
            if (!SteamClient.IsValid || string.IsNullOrEmpty(key)) return false;
            if (string.IsNullOrEmpty(value)) presence.Remove(key);
            else presence[key] = value;
            dirty = true;
            return true;
        }

        public static void ClearRichPresence()
        {
            if (!SteamClient.IsValid) return;
            presence.Clear();
            dirty = true;
        }

        public static string GetRichPresence(string key) => presence.TryGetValue(key, out var v) ? v : null;

        /// <summary>Logs one line when what others see (the status and its keys) changed.</summary>
        internal static void Flush()
        {
            if (!dirty) return;
            dirty = false;
            presence.TryGetValue("steam_display", out var status);
            var keys = string.Join(", ", presence.Where(p => p.Key != "steam_display").Select(p => p.Key + "=" + p.Value));
            var now = presence.Count == 0 ? "" : (status ?? "(no status)") + (keys.Length > 0 ? " (" + keys + ")" : "");
            if (now == shown) return;
            shown = now;
            Debug.Log(now.Length == 0 ? "[Steam] Rich presence cleared" : "[Steam] Rich presence: " + now);
        }
    }

    /// <summary>Cloud files, kept in SteamCloud/ under Application.persistentDataPath.</summary>
    public static class SteamRemoteStorage
    {
        static string Folder => Path.Combine(Application.persistentDataPath, "SteamCloud");

        static string PathOf(string filename)
        {
            if (!SteamClient.IsValid || string.IsNullOrEmpty(filename) || Path.IsPathRooted(filename)) return null;
            var full = Path.GetFullPath(Path.Combine(Folder, filename));
            return full.StartsWith(Path.GetFullPath(Folder) + Path.DirectorySeparatorChar) ? full : null;
        }

        public static bool IsCloudEnabled => SteamClient.IsValid;

        /// <summary>
        /// Writes go to a local file rather than the Steam cloud. A name that resolves outside the
        /// SteamCloud folder gives null from PathOf, so the write returns false.
        /// </summary>
        public static bool FileWrite(string filename, byte[] data)
        {
            var path = PathOf(filename);
            if (path == null || data == null) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return true;
        }

        public static byte[] FileRead(string filename)
        {
            var path = PathOf(filename);
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public static bool FileExists(string filename)
        {
            var path = PathOf(filename);
            return path != null && File.Exists(path);
        }

        public static bool FileDelete(string filename)
        {
            var path = PathOf(filename);
            if (path == null || !File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }

        public static IEnumerable<string> Files => SteamClient.IsValid && Directory.Exists(Folder)
            ? Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(Folder, f).Replace('\\', '/')).OrderBy(f => f).ToList()
            : new List<string>();
    }
}
