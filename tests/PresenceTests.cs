/*
 * Checks that game and flight state changes reach both presence backends. The Steam rich presence
 * keys are read directly, and the Discord activity is read from lines written to the host output.
 * The host writer is swapped for a StringWriter and the service objects are created before any
 * state change. The finally block clears the flight state, returns to the main menu and puts the
 * original writer back.
 */
using System.IO;
using Falcon;
using Falcon.Game2;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PresenceTests
    {
        [Fact]
        public void GameAndFlightStateSetSteamKeysAndDiscordActivity()
        {
            TextWriter old = PlayerLoopHost.Out;
            var log = new StringWriter();
            PlayerLoopHost.Out = log;
            var services = new GameObject("Services", typeof(SteamStuff), typeof(DiscordStuff));
            try
            {
                RichPresence.SetGameState(GameState.MainMenu);
                Assert.Equal("#StatusMainMenu", SteamFriends.GetRichPresence("steam_display"));
                Assert.Contains("[Discord] Activity: Playing \"Main Menu\"", log.ToString());

                // The flight state is set before switching to Flying, and one frame runs before
                // the mode and aircraft keys are read, whereas the main menu and database checks
                // read right after the call.
                RichPresence.SetFlightState("Dogfight", "AV8B");
                RichPresence.SetGameState(GameState.Flying);
                PlayerLoopHost.RunFrames(1);
                Assert.Equal("Dogfight", SteamFriends.GetRichPresence("mode"));
                Assert.Equal("AV8B", SteamFriends.GetRichPresence("aircraft"));
                Assert.Equal("#StatusFlying", SteamFriends.GetRichPresence("steam_display"));
                Assert.Contains("[Discord] Activity: Playing \"Flying\" - \"Dogfight - AV8B\"", log.ToString());
                // The Steam log line lists the extra keys alphabetically, aircraft before mode.
                Assert.Contains("[Steam] Rich presence: #StatusFlying (aircraft=AV8B, mode=Dogfight)", log.ToString());

                RichPresence.SetGameState(GameState.Database);
                Assert.Equal("#StatusDatabase", SteamFriends.GetRichPresence("steam_display"));
                Assert.Contains("[Discord] Activity: Playing \"Database\"", log.ToString());
            }
            finally
            {
                // Clearing the flight state before returning to the main menu leaves no mode or
                // aircraft for later tests.
                RichPresence.SetFlightState("", "");
                RichPresence.SetGameState(GameState.MainMenu);
                Object.DestroyImmediate(services);
                PlayerLoopHost.Out = old;
            }
        }
    }
}
