/*
 * Flies the player's aircraft through the free-flight mode as the game starts it, steering only
 * with text commands sent to PlayerLoopHost and reading the aircraft, the printed screen and the
 * sortie's result. Every test calls Start, which clears leftover input axes, runs the mode as a
 * UniTask kept in sortie and waits for the player aircraft; EndSortie sends the end commands and
 * casts the finished task's result. xUnit builds a new instance for each test, so each gets its
 * own essentials, and Dispose ends a sortie still running and puts the pause state and the g-force
 * setting back.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Falcon;
using Falcon.Game2;
using Falcon.Game2.InstantAction;
using Falcon.Game2.Settings;
using Falcon.Startup;
using Falcon.UniversalAircraft;
using Falcon.World;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Free flight (J7, J14, J15, J16, J25) and player profiles through the start's objects and mode, driven by host commands.
    /// </summary>
    public class FlightTests : IDisposable
    {
        /// <summary>
        /// Options JSON that starts the sortie in the air instead of on the runway.
        /// </summary>
        const string Air = "{\"Options\":{\"StartLocation\":\"Air\"}}";
        readonly Essentials e = SceneBuilder.BuildEssentials();
        /// <summary>
        /// The running mode; its Status stays Pending until the sortie ends, and both EndSortie and
        /// Dispose wait on it.
        /// </summary>
        UniTask<object> sortie;

        /// <summary>
        /// Executes the commands in order, each finishing before the next; commands such as frames
        /// and seconds advance the game loop between the others.
        /// </summary>
        static void Do(params string[] commands)
        {
            foreach (string command in commands)
                PlayerLoopHost.Execute(command);
        }

        /// <summary>
        /// Captures what the screen command prints by pointing PlayerLoopHost.Out at a
        /// StringWriter; the finally restores the old writer even when the command throws, so later
        /// output still goes where it did.
        /// </summary>
        static string Screen()
        {
            TextWriter old = PlayerLoopHost.Out;
            var text = new StringWriter();
            PlayerLoopHost.Out = text;
            try { Do("screen"); }
            finally { PlayerLoopHost.Out = old; }
            return text.ToString();
        }

        /// <summary>Runs frames until the condition holds (false after the given seconds).</summary>
        static bool RunUntil(Func<bool> condition, float seconds)
        {
            // One frame per 1/60 s, so 5 s allows up to 300 frames; the condition is tested once
            // more after the loop so the last frame counts.
            for (int i = 0; i < seconds * 60f && !condition(); i++)
                PlayerLoopHost.RunFrames(1);
            return condition();
        }

        UniAircraft Start(string json = null)
        {
            // Inputs another test may have left set: stick, throttle, nozzle and brake axes.
            Do("axis 0 0", "axis 1 0", "axis 2 0", "axis 5 0", "axis 11 0", "axis 52 0", "frames 1");
            // Null JSON keeps the mode's default options, which start on the runway with weight on
            // wheels, as J7 and J15 expect.
            sortie = Modes.Run(e, "freeflight", json);
            // The mode gets up to 5 s to spawn the player aircraft, and two more frames run before
            // it is returned.
            Assert.True(RunUntil(() => UniAircraft.Player != null, 5f));
            PlayerLoopHost.RunFrames(2);
            return UniAircraft.Player;
        }

        InstantActionResults EndSortie()
        {
            // The three commands end the sortie through its menu; the task must then finish within
            // 1 s, or 60 frames, after which GetResult gives the mode's result, cast to the
            // instant-action results type.
            Do("tap 57", "frames 2", "click FinishMission");
            Assert.True(RunUntil(() => sortie.Status != UniTaskStatus.Pending, 1f));
            return (InstantActionResults)sortie.GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            // Releases 3, which several tests press and never release, and centres axis 0, so the
            // next test starts with neutral input.
            Do("release 3", "axis 0 0", "frames 1");
            // A test that failed before EndSortie leaves the mode running; an open pause menu is
            // closed first, and the abort flag then lets the task finish within a second.
            if (sortie.Status == UniTaskStatus.Pending)
            {
                if (e.FlightGame.IsPauseMenuOpen)
                    Do("click Resume", "frames 1");
                e.FlightGame.IsFlightAborted = true;
                RunUntil(() => sortie.Status != UniTaskStatus.Pending, 1f);
            }
            // GameSettings is static and shared by every test, so the full g-force setting that
            // J16 turns off is restored here.
            GamePause.ResumeGame();
            GameSettings.Gameplay.GForcesPilot2 = GForcesPilot.Full;
        }

        [Fact]
        public void J7_RunwayStartTakesOffAndEndSortieReturnsResults()
        {
            // As an earlier sortie ended by a death and End Sortie leaves them.
            e.FlightGame.IsPlayerKilled = e.FlightGame.IsFlightAborted = true;
            // With both flags set before Start, the checks below show that a new sortie does not
            // begin as already killed or aborted.
            UniAircraft aircraft = Start();
            Assert.True(aircraft.LandingGear.IsWeightOnWheels);
            // No landing message shows at the start, even though the aircraft is on its wheels.
            Assert.DoesNotContain("Touched down", Screen());

            // After 20 s of press 3 the aircraft must still roll on its wheels above 100 speed, so
            // the lift-off below comes from the pull alone.
            Do("press 3", "seconds 20");
            Assert.True(aircraft.LandingGear.IsWeightOnWheels && aircraft.FlightStats.Speed > 100f);
            Do("axis 0 -0.5");
            Assert.True(RunUntil(() => !aircraft.LandingGear.IsWeightOnWheels, 5f));
            PlayerLoopHost.RunFrames(2);
            Assert.Contains("Took off", Screen());

            // The result must report free flight, more than 5 s elapsed and the aircraft not lost,
            // and the player aircraft is gone once the sortie ends.
            InstantActionResults results = EndSortie();
            Assert.Equal(QuickMissionType.FreeFlight, results.MissionType);
            Assert.True(results.Flight.SecondsElapsed > 5f);
            Assert.False(results.Flight.IsAircraftLost);
            Assert.True(UniAircraft.Player == null);
        }

        [Fact]
        public void J14_ThrottleAndStickChangeTheFlight()
        {
            UniAircraft aircraft = Start(Air);
            Assert.False(aircraft.LandingGear.IsWeightOnWheels);
            // The speed after 4 s is the baseline that full throttle must beat by more than 10.
            Do("tap 110", "seconds 4");
            float idleSpeed = aircraft.FlightStats.Speed;
            Do("press 3", "seconds 6");
            Assert.Equal(1f, aircraft.FlightControls.Throttle);
            Assert.True(aircraft.FlightStats.Speed > idleSpeed + 10f);

            float altitude = aircraft.FlightStats.Altitude;
            // Half back stick held for 3 s must gain more than 50 of altitude.
            Do("axis 0 -0.5", "seconds 3");
            Assert.True(aircraft.FlightStats.Altitude > altitude + 50f);
            // The pull holds the nose above the flight path: a positive angle of attack.
            Assert.True(aircraft.FlightStats.AngleOfAttack > 0f, "angle of attack " + aircraft.FlightStats.AngleOfAttack);
            // Centring the stick and tapping 106 must bring thrust to exactly zero within 1 s.
            Do("axis 0 0", "tap 106", "seconds 1");
            Assert.Equal(0f, aircraft.Thrust);
        }

        [Fact]
        public void J15_GearStaysDownOnTheGroundAndTogglesInTheAir()
        {
            UniAircraft aircraft = Start();
            // On the ground the gear toggle must leave the gear lowered.
            Do("tap 6", "seconds 1");
            Assert.True(aircraft.LandingGear.IsGearLowered && aircraft.LandingGear.IsWeightOnWheels);

            // Ten seconds of press 3, then a gentle pull held for up to 30 s until the aircraft is
            // more than 20 above the ground.
            Do("press 3", "seconds 10", "axis 0 -0.3");
            Assert.True(RunUntil(() => aircraft.FlightStats.AltitudeAGL > 20f, 30f));
            // In the air each toggle moves the gear fully within 5 s: position 0 when up, 1 when
            // down, with no weight on wheels.
            Do("axis 0 0", "tap 6", "seconds 5");
            Assert.False(aircraft.LandingGear.IsGearLowered);
            Assert.Equal(0f, aircraft.LandingGear.GearPosition);
            Do("tap 6", "seconds 5");
            Assert.True(aircraft.LandingGear.IsGearLowered);
            Assert.Equal(1f, aircraft.LandingGear.GearPosition);
            Assert.False(aircraft.LandingGear.IsWeightOnWheels);
        }

        [Fact]
        public void J16_HardPullBlacksOutOnlyWithGForcesAndADiveCrashes()
        {
            GameSettings.Gameplay.GForcesPilot2 = GForcesPilot.Disabled;
            UniAircraft aircraft = Start(Air);
            // Full back stick must pass 5.5 G while g-forces are disabled, and the pilot must show
            // no blackout.
            Do("tap 111", "seconds 12", "axis 0 -1", "seconds 1");
            Assert.True(aircraft.FlightStats.PitchG > 5.5f);
            Assert.Equal(0f, aircraft.UniPilot.Blackout);

            Do("axis 0 0", "seconds 2");
            GameSettings.Gameplay.GForcesPilot2 = GForcesPilot.Full;
            // The setting changed after the aircraft spawned, so it is pushed to the aircraft
            // before the second pull, which must now black the pilot out.
            aircraft.ApplyGameplaySettings();
            Do("axis 0 -1", "seconds 1");
            Assert.True(aircraft.UniPilot.Blackout > 0.1f);

            // Full forward stick dives until the aircraft is under 50 above the ground; with the
            // stick centred it must then be destroyed within 5 s.
            Do("axis 0 1");
            Assert.True(RunUntil(() => aircraft.FlightStats.AltitudeAGL < 50f, 30f));
            Do("axis 0 0");
            Assert.True(RunUntil(() => aircraft.IsDestroyed, 5f));
            Do("frames 2");
            Assert.Contains("Crashed!", Screen());
            InstantActionResults results = EndSortie();
            // A crash counts as both a lost aircraft and a killed player.
            Assert.True(results.Flight.IsAircraftLost && results.Flight.IsPlayerKilled);
        }

        [Fact]
        public void J13_KillsAreLoggedByCulpritAndThePlayersDeathShowsTheDeathCamera()
        {
            UniAircraft player = Start(Air);
            // A point 2 km ahead along the player's own axes, where the two bandits are spawned.
            Vector3 ahead = player.transform.TransformPoint(0f, 0f, 2000f);
            var russia = Falcon.Factions.FactionLoader.GetFactionByName("Russia");
            UniAircraft bandit = UniAircraftLoader.SpawnAircraft("Bandit 7", "MIG21", russia, PilotSkill.Average, ahead, player.transform.rotation, true);
            UniAircraft wreck = UniAircraftLoader.SpawnAircraft("Bandit 8", "MIG21", russia, PilotSkill.Average, ahead + Vector3.right * 500f, player.transform.rotation, true);

            // Bandit 7 is killed by a source naming the player's target and the GAU-12, Bandit 8
            // is destroyed with no damage source, and the player is then killed by Bandit 7's
            // R-60M.
            bandit.Damage.ApplyDamageFromImpact(new Falcon.Damage.DamageSource(1000, 1000, 0, 0, player.Target, null, bandit.transform.position, false, "GAU-12"));
            wreck.Damage.InstantlyDestroy();
            player.Damage.ApplyDamageFromImpact(new Falcon.Damage.DamageSource(1000, 1000, 0, 0, bandit.Target, null, player.transform.position, false, "R-60M"));
            PlayerLoopHost.RunFrames(2);

            string shown = Screen();
            // The player's name carries the USA faction colour that the data test reads, and the
            // weapon name appears in brackets before the victim's coloured name.
            Assert.Contains("<color=#4A90FF>Viper 1", shown);
            Assert.Contains("[GAU-12] <color=#", shown);
            // A death with no culprit is logged as a crash.
            Assert.Contains("Bandit 8</color> crashed.", shown);
            Assert.Contains("[R-60M]", shown);
            // The player's death switches the active camera to the free camera.
            Assert.Equal(Falcon.Game2.Cameras.FalconCameraController.CameraType.Free, e.Cameras.ActiveType);
            InstantActionResults results = EndSortie();
            // The log keeps one kill by the player, Bandit 7, and one by an enemy, while the
            // culprit-less Bandit 8 is not logged at all.
            Assert.Single(results.Flight.DestroyedTargets, t => t.Owner == FlightResults.KillLogOwner.Player && t.Name == "Bandit 7");
            Assert.Single(results.Flight.DestroyedTargets, t => t.Owner == FlightResults.KillLogOwner.Enemy);
            Assert.DoesNotContain(results.Flight.DestroyedTargets, t => t.Name == "Bandit 8");
            Assert.True(results.Flight.IsPlayerKilled);
            // Unity's null check skips aircraft that are already gone.
            foreach (UniAircraft a in new[] { bandit, wreck })
                if (a != null) UnityEngine.Object.DestroyImmediate(a.gameObject);
        }

        [Fact]
        public void SortiesWithAProfileAddUpInItsFile()
        {
            // The Profile name ties both sorties to Tester.prf in the profiles folder.
            const string json = "{\"Profile\":\"Tester\",\"Player\":{\"PlayerAircraftName\":\"MIG21\"},\"Options\":{\"StartLocation\":\"Air\"}}";
            UniAircraft player = Start(json);
            var russia = Falcon.Factions.FactionLoader.GetFactionByName("Russia");
            UniAircraft bandit = UniAircraftLoader.SpawnAircraft("Bandit 9", "MIG21", russia, PilotSkill.Average, player.transform.TransformPoint(0f, 0f, 2000f), player.transform.rotation, true);
            bandit.Damage.ApplyDamageFromImpact(new Falcon.Damage.DamageSource(1000, 1000, 0, 0, player.Target, null, bandit.transform.position, false, "GSh-23"));
            Do("seconds 2");
            // Each sortie's elapsed time is rounded and summed; at about 2 s each the total must
            // be at least 4.
            int seconds = Mathf.RoundToInt(EndSortie().Flight.SecondsElapsed);
            // The second sortie uses the same profile and kills nothing, so the total kills stay
            // at the first sortie's one.
            Start(json);
            Do("seconds 2");
            seconds += Mathf.RoundToInt(EndSortie().Flight.SecondsElapsed);

            // The profile is read from disk, so the checks cover what was saved.
            var profile = Newtonsoft.Json.JsonConvert.DeserializeObject<PlayerProfile>(File.ReadAllText(Path.Combine(Falcon.Constants.Directories.ProfilesPath, "Tester.prf")));
            Assert.Equal(seconds, profile.FlightTimeSeconds);
            Assert.True(seconds >= 4);
            Assert.Equal("MIG21", profile.LastSelectedAircraft);
            Assert.Equal(1, profile.KillLog.TotalKills);
            if (bandit != null) UnityEngine.Object.DestroyImmediate(bandit.gameObject);
        }

        [Fact]
        public void J25_FloatingOriginKeepsWorldPositionsOnALongFlight()
        {
            Transform airfield = UnityEngine.Object.FindObjectOfType<Airfield2>().transform;
            // The airfield's scene position is taken before Start, to compare with where it is
            // after the sortie ends.
            Vector3 airfieldScene = airfield.position;
            UniAircraft aircraft = Start(Air);
            Vector3 airfieldWorld = airfield.position.ToWorldSpace();
            Vector3 start = aircraft.transform.position.ToWorldSpace();
            Vector3 flown = Vector3.zero;
            Do("tap 111");
            // 30 × 60 frames are 30 s at 60 frames a second; summing velocity × deltaTime gives
            // the distance flown, which an origin shift does not change.
            for (int i = 0; i < 30 * 60; i++)
            {
                PlayerLoopHost.RunFrames(1);
                flown += aircraft.Rigidbody.velocity * Time.deltaTime;
            }

            // More than 4 km of total shift while the aircraft stays within 2.1 km of the scene
            // origin horizontally shows the origin followed it; the airfield's world position must
            // hold within 1 cm and the aircraft's must match start plus distance flown within 20
            // m.
            Assert.True(FloatingOrigin.TotalOffset.magnitude > 4000f);
            Assert.True(new Vector2(aircraft.transform.position.x, aircraft.transform.position.z).magnitude < 2100f);
            Assert.True(Vector3.Distance(airfieldWorld, airfield.position.ToWorldSpace()) < 0.01f);
            Assert.True(Vector3.Distance(start + flown, aircraft.transform.position.ToWorldSpace()) < 20f);

            EndSortie();
            // Ending the sortie resets the origin: zero offset and the airfield back at its scene
            // position.
            Assert.Equal(Vector3.zero, FloatingOrigin.TotalOffset);
            Assert.True(Vector3.Distance(airfieldScene, airfield.position) < 0.01f);
        }
    }
}
