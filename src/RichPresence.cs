/*
 * Holds the current game state and flight details and pushes them to both Steam and Discord
 * presence. SetGameState sends a status for each known state, and for Flying it adds the stored
 * mode and aircraft as Discord details. SetFlightState stores those details, sets them as Steam
 * keys, and re-sends the current state so that Discord picks them up.
 */
using Falcon.Game2;

namespace Falcon
{
	public static class RichPresence
	{
		private static GameState gameState = GameState.MainMenu;
		private static string flightMode = "";
		private static string aircraftType = "";
		public static void SetGameState( GameState state )
		{
			gameState = state;
			// Any state not listed here sends nothing and leaves the previous presence in place.
			switch ( gameState )
			{
				case GameState.MainMenu:
					SteamStuff.SetStatusText( "#StatusMainMenu" );
					DiscordStuff.SetActivity( "Main Menu", "" );
					break;
				case GameState.Database:
					SteamStuff.SetStatusText( "#StatusDatabase" );
					DiscordStuff.SetActivity( "Database", "" );
					break;
				case GameState.Flying:
					SteamStuff.SetStatusText( "#StatusFlying" );
					// The details string joins the mode and the aircraft with " - ".
					DiscordStuff.SetActivity( "Flying", $"{flightMode} - {aircraftType}" );
					break;
			}

		}

		public static void SetFlightState( string flightMode, string aircraftType )
        {
			RichPresence.flightMode = flightMode;
			RichPresence.aircraftType = aircraftType;
			SteamStuff.SetStatusText( "mode", flightMode );
			SteamStuff.SetStatusText( "aircraft", aircraftType );
            // When the stored state is not Flying, the SetGameState call below replaces this token
            // with that state's own token.
            SteamStuff.SetStatusText( "#StatusFlying" );
            SetGameState( gameState );
        }
	}
}
