/*
 * Keeps one static Discord SDK instance alive while this component is enabled and exposes
 * SetActivity for rich presence. OnEnable creates the instance and ignores any failure, so the
 * game runs without Discord. Update pumps the SDK callbacks each frame and drops the instance if
 * the SDK throws a ResultException. OnDisable disposes it. SetActivity does nothing while no
 * instance exists.
 */
using UnityEngine;
using Discord;

using System;

using Falcon.Game2;

namespace Falcon
{
	public class DiscordStuff : MonoBehaviour
	{
		static Discord.Discord discord = null;

		private void OnEnable()
		{
			StartDiscord();
		}

        private void Update()
        {
			try
			{
				if ( discord != null ) 
				{
					discord.RunCallbacks();
                }
			}
			catch ( ResultException )
            {
				ShutdownDiscord();
            }
        }

        private void OnDisable()
		{
			ShutdownDiscord();
		}

		void StartDiscord()
        {
			try
			{
				discord = new Discord.Discord( 0 /* DISCORD_CLIENT_ID */, (ulong)Discord.CreateFlags.NoRequireDiscord );
			}
			catch
            {
				
            }
        }

		void ShutdownDiscord()
        {
			if ( discord != null )
            {
				discord.Dispose();
            }
			// Nulling the field makes Update and SetActivity skip the SDK until StartDiscord runs
			// again.
			discord = null;
        }

		public static void SetActivity( string state, string details )
        {
			if ( discord == null ) return;

			ActivityManager activityMan = discord.GetActivityManager();
			Activity activity = new Activity()
			{
				State = state,
				Details = details,
				Assets =
				{
					LargeImage = "tiny_combat_arena",
					LargeText = "Tiny!",
				},
				Type = ActivityType.Playing,
                Timestamps =
                {
                    Start = DateTimeOffset.Now.ToUnixTimeSeconds()
                }
			};
			// The start timestamp is taken on every call, so the elapsed time that is shown
			// restarts with each activity change.
			activityMan.UpdateActivity( activity, ( result ) =>
			{
				if ( result != Discord.Result.Ok )
				{
					Debug.LogWarning( string.Format( "Could not set Discord activity!\n{0}", result ) );
				}
			} );
		}
	}
}
