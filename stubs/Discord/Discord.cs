// Stand-in for the Discord Game SDK (namespace Discord): no Discord client; the activity others would see is logged when it changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    public enum Result { Ok, ServiceUnavailable, InvalidVersion, LockFailed, InternalError, NotRunning }

    public enum CreateFlags { Default = 0, NoRequireDiscord = 1 }

    public enum ActivityType { Playing, Streaming, Listening, Watching }

    public class ResultException : Exception
    {
        public readonly Result Result;
        public ResultException(Result result) : base("Discord result: " + result) { Result = result; }
    }

    public struct ActivityTimestamps
    {
        public long Start, End;
    }

    public struct ActivityAssets
    {
        public string LargeImage, LargeText, SmallImage, SmallText;
    }

    public struct PartySize
    {
        public int CurrentSize, MaxSize;
    }

    public struct ActivityParty
    {
        public string Id;
        public PartySize Size;
    }

    public struct Activity
    {
        public ActivityType Type;
        public long ApplicationId;
        public string Name, State, Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
        public ActivityParty Party;
        public bool Instance;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);
        public delegate void ClearActivityHandler(Result result);

        readonly Discord discord;
        string shown = "";

        internal ActivityManager(Discord discord) { this.discord = discord; }

        /// <summary>Shows the activity; the callback runs in a later RunCallbacks.</summary>
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            var text = $"{activity.Type} \"{activity.State}\"";
            if (!string.IsNullOrEmpty(activity.Details)) text += $" - \"{activity.Details}\"";
            if (!string.IsNullOrEmpty(activity.Assets.LargeImage)) text += $" [{activity.Assets.LargeImage}]";
            if (activity.Party.Size.MaxSize > 0) text += $" ({activity.Party.Size.CurrentSize} of {activity.Party.Size.MaxSize})";
            Show(text);
            // Always Ok and queued for RunCallbacks, where the SDK passes on the result Discord
            // sends back, which can be an error.
            if (callback != null) discord.Enqueue(() => callback(Result.Ok));
        }

        public void ClearActivity(ClearActivityHandler callback)
        {
            Show("");
            if (callback != null) discord.Enqueue(() => callback(Result.Ok));
        }

        internal void Show(string text)
        {
            if (text == shown) return;
            shown = text;
            Debug.Log(text.Length == 0 ? "[Discord] Activity cleared" : "[Discord] Activity: " + text);
        }
    }

    public class Discord : IDisposable
    {
        readonly Queue<Action> callbacks = new Queue<Action>();
        readonly ActivityManager activities;
        bool disposed;

        /// <summary>
        /// Both arguments are ignored and nothing connects, where the Game SDK connects to the
        /// running Discord client here.
        /// </summary>
        public Discord(long clientId, ulong flags) { activities = new ActivityManager(this); }

        public ActivityManager GetActivityManager() => activities;

        internal void Enqueue(Action callback) => callbacks.Enqueue(callback);

        /// <summary>Runs the callbacks of the calls made since the last run.</summary>
        public void RunCallbacks()
        {
            if (disposed) throw new ResultException(Result.NotRunning);
            while (callbacks.Count > 0) callbacks.Dequeue()();
        }

        /// <summary>Closes the connection: the activity disappears for others.</summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            callbacks.Clear();
            activities.Show("");
        }
    }
}
