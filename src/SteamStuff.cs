/*
 * Ties the Steam client connection to this component's enable and disable lifetime and exposes
 * static helpers for rich presence, the player's name and ID, and Steam Cloud files. Each helper
 * first checks that the client is valid, and that it is logged on for presence. When the check
 * fails it returns quietly or returns a fallback. Cloud files are stored as UTF-16 bytes, so the
 * save and the read must use the same Encoding.Unicode for text to round-trip.
 */
using UnityEngine;
using System.Text;
using System;

namespace Falcon
{
	public class SteamStuff : MonoBehaviour
	{
		/// <summary>
		/// Returned when Steam is unavailable; it keeps the last name that was read successfully.
		/// </summary>
		private static string playerName = "Player";
		private static uint AppId = 0; // STEAM_APP_ID

		public static bool IsInitialized
        {
			get
            {
				return Steamworks.SteamClient.IsValid;
            }
        }

		public static bool IsOnline
        {
			get
            {
				return Steamworks.SteamClient.IsValid && Steamworks.SteamClient.IsLoggedOn;
            }
        }

		private void OnEnable()
		{
			try
			{
				// An Init failure is only logged; the helpers check IsValid, so the game continues
				// without Steam.
				Steamworks.SteamClient.Init( AppId, true );
			}
            catch ( Exception e )
            {
				Debug.LogWarning( e );
            }
		}

		private void OnDisable()
		{
			Steamworks.SteamClient.Shutdown();
		}


		public static void SetStatusText( string status )
		{
			if ( !IsOnline ) return;

			// The steam_display key selects the localization token that Steam shows, such as
			// "#StatusFlying".
			Steamworks.SteamFriends.SetRichPresence( "steam_display", status );
		}

		public static void SetStatusText(string key, string status )
		{
			if ( !IsOnline ) return;

			Steamworks.SteamFriends.SetRichPresence( key, status );
		}

		public static void ClearStatusText()
        {
			if ( !IsOnline ) return;

			Steamworks.SteamFriends.ClearRichPresence();
		}

		public static string GetPlayerName()
		{
			if ( IsInitialized )
			{
				playerName = Steamworks.SteamClient.Name;
			}

			return playerName;
		}

		public static Steamworks.SteamId GetPlayerID()
		{
			if ( IsInitialized )
			{
				return Steamworks.SteamClient.SteamId;
			}

			Debug.LogError( "Could not get Steam AppID. Steam must be initialized!" );
			// The error log comes with a default SteamId, so callers receive a value rather than
			// an exception.
			return default;
		}

		public static void SaveFileToCloud( string filePath, string file )
        {
			if ( !IsInitialized ) return;

			try
            {
				// Encoding.Unicode writes two bytes per UTF-16 code unit, so a 10-character file
				// becomes 20 bytes.
				Debug.Log( "Saving \"" + filePath + "\" to Steam Cloud..." );

				// converts the string to bytes
				byte[] bytes = Encoding.Unicode.GetBytes( file );

				// writes file to steam
				Steamworks.SteamRemoteStorage.FileWrite( filePath, bytes );
				Debug.Log( "Finished!" );
			}
			catch ( Exception e )
			{
				Debug.LogError( "Failed to save to Steam Cloud!" );
				Debug.LogError( e );
			}
		}

		public static bool GetFileFromCloud( string filePath, out string contents )
		{
			// An empty string and false are returned alike when Steam is unavailable, the file is
			// missing, or reading throws.
			if ( !IsInitialized )
			{
				contents = "";
				return false;
			}

			try
			{
				// tries to read from steam
				if ( Steamworks.SteamRemoteStorage.FileExists( filePath ) )
				{
					Debug.Log( "Getting \"" + filePath + "\" from Steam Cloud..." );
					byte[] data = Steamworks.SteamRemoteStorage.FileRead( filePath );

					// converts the bytes to a string
					contents = Encoding.Unicode.GetString( data );
					Debug.Log( "Finished!" );

					return true;
				}
				else
				{
					contents = "";
					return false;
				}
			}
			catch ( Exception e )
			{
				Debug.LogError( "Failed to get file from Steam Cloud!" );
				Debug.LogError( e );
				contents = "";
				return false;
			}

		}

	}
}
