/*
 * Checks camera switching and its texts, the HUD radar and countermeasure texts, the test bed's
 * formation swap and the G-effect post-processing. Fly starts an air free flight and gives the
 * player 40 frames to appear. Land aborts the sortie and returns to the free camera. Tests call
 * Land in finally blocks so the shared scene is reset. The screen text comes from Shown, imported
 * from SettingsTests. Tap sends one input and then runs frames so the change can be read.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using Falcon.Factions;
using Falcon.Game2.UI;
using Falcon.Startup;
using Falcon.UniversalAircraft;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Tests.SettingsTests;
using CameraType = Falcon.Game2.Cameras.FalconCameraController.CameraType;

namespace Tests
{
    /// <summary>Cameras, HUD, test bed and G effects (jobs J21, J22, J20, J16) in the game as the start builds it.</summary>
    public class CameraHudTests
    {
        /// <summary>Starts a free flight in the air and runs until the player flies.</summary>
        static Essentials Fly(out UniTask<object> sortie)
        {
            Essentials e = SceneBuilder.BuildEssentials();
            // An air start, so the player is flying at once. The 40 frames must be enough for the
            // player to spawn, which the assert checks.
            sortie = Modes.Run(e, "freeflight", "{\"Options\": {\"StartLocation\": \"Air\"}}");
            PlayerLoopHost.RunFrames(40);
            Assert.NotNull(UniAircraft.Player);
            return e;
        }

        /// <summary>Ends the sortie (the player is despawned) and leaves the free camera.</summary>
        static void Land(Essentials e, UniTask<object> sortie)
        {
            // Aborting ends the sortie. At most 20 frames are run until the task completes, and
            // nothing asserts on the outcome here.
            e.FlightGame.IsFlightAborted = true;
            for (int i = 0; i < 20 && sortie.Status == UniTaskStatus.Pending; i++)
                PlayerLoopHost.RunFrames(1);
            e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
        }

        static void Tap(string action, int frames = 8)
        {
            // Eight frames by default give the input and the texts time to update. Callers that
            // only cycle views pass fewer.
            PlayerLoopHost.Execute("tap " + action);
            PlayerLoopHost.RunFrames(frames);
        }

        /// <summary>
        /// Only the "Set Speed: N" fragment is compared, so other stats that change do not affect
        /// the equality checks.
        /// </summary>
        static string SetSpeed() => Regex.Match(Shown(), @"Set Speed: \d+").Value;

        [Fact]
        public void J21CameraKeysSwitchTheViewAndShowItsTexts()
        {
            Essentials e = Fly(out UniTask<object> sortie);
            GameObject neutral = null;
            try
            {
                Assert.Equal(CameraType.Cockpit, e.Cameras.ActiveType);
                Tap("13");
                Assert.Equal(CameraType.External, e.Cameras.ActiveType);
                string shown = Shown();
                Assert.Contains("camera: Cameras/Chase/Camera", shown);
                // The colour tag #4A90FF goes with the player's USA faction. Below, #FF4A3D goes
                // with Russia and #FFFFFF with a target of no faction.
                Assert.Contains("CameraInfo/Camera: External: <color=#4A90FF>[USA] Viper 1", shown);
                // These patterns check format only: a three-digit heading, nonzero airspeed and
                // altitude, and G with two decimals.
                Assert.Matches(@"StatsHeading: Heading: \d{3}", shown);
                Assert.Matches(@"StatsAirspeed: Airspeed: [1-9]\d+", shown);
                Assert.Matches(@"StatsG: G: -?\d+\.\d\d", shown);
                Assert.Matches(@"StatsAltitude: Altitude: [1-9]\d+", shown);

                Tap("14");
                Assert.Equal(CameraType.Chase, e.Cameras.ActiveType);
                Assert.Contains("CameraInfo/Camera: Chase: ", Shown());
                // Photo mode runs in the free camera and returns to the view it left.
                e.Cameras.StartPhotoMode();
                Assert.Equal(CameraType.Free, e.Cameras.ActiveType);
                e.Cameras.StopPhotoMode();
                Assert.Equal(CameraType.Chase, e.Cameras.ActiveType);

                Tap("16");
                Assert.Equal(CameraType.Free, e.Cameras.ActiveType);
                shown = Shown();
                Assert.Contains("camera: Cameras/FreeCam/Camera", shown);
                Assert.Contains("CameraInfo/Camera: Free Camera", shown);
                Assert.Contains("StatsAirspeed: Set Speed: ", shown);
                // The speed axis (97) changes the set speed, which holds once the axis returns to 0.
                string speed = SetSpeed();
                PlayerLoopHost.Execute("axis 97 0.5");
                PlayerLoopHost.RunFrames(30);
                PlayerLoopHost.Execute("axis 97 0");
                PlayerLoopHost.RunFrames(10); // the stats text refreshes ten times a second
                // Half speed axis for 30 frames must change the set speed.
                Assert.NotEqual(speed, SetSpeed());
                speed = SetSpeed();
                // A further 60 frames with the axis at 0 must leave the set speed unchanged.
                PlayerLoopHost.RunFrames(60);
                Assert.Equal(speed, SetSpeed());
                // A tilted pose given to the free camera (as the death camera does) is kept.
                e.Cameras.SetFreeCameraPosition(e.Cameras.ActiveCamera.transform.position, Quaternion.Euler(-40f, 30f, 0f));
                PlayerLoopHost.RunFrames(30);
                // A pitch of -40 reads as 320 because eulerAngles reports 0 to 360. The
                // half-degree range allows for float error.
                Assert.InRange(e.Cameras.ActiveCamera.transform.eulerAngles.x, 319.5f, 320.5f);

                Tap("12");
                Assert.Equal(CameraType.Cockpit, e.Cameras.ActiveType);
                // The cockpit view shows no camera info line.
                Assert.DoesNotContain("CameraInfo/Camera:", Shown());

                // Padlock on a locked target of no faction names it in white.
                neutral = new GameObject("Balloon 1");
                // Placed 2000 m ahead of the player and given a Target component so that the lock
                // can find it.
                neutral.transform.position = UniAircraft.Player.transform.TransformPoint(0f, 0f, 2000f);
                neutral.AddComponent<Falcon.Targeting.Target>().TargetType = Falcon.Targeting.TargetType.Attacker;
                // Tap 100 locks, as the HUD test also shows, and tap 103 must then give the
                // padlock view on the locked target.
                Tap("100");
                Tap("103");
                Assert.Contains("CameraInfo/Camera: Padlock: <color=#FFFFFF>[] Balloon 1</color>", Shown());
            }
            finally
            {
                Object.DestroyImmediate(neutral);
                Land(e, sortie);
            }
        }

        [Fact]
        public void J22HudListsAnEnemyTrackLocksItAndCountsCountermeasures()
        {
            Essentials e = Fly(out UniTask<object> sortie);
            Transform player = UniAircraft.Player.transform;
            // Spawned 3000 m ahead with the player's rotation and on Russia's side, so it counts
            // as an enemy track.
            UniAircraft enemy = UniAircraftLoader.SpawnAircraft("Bandit 9", "MIG21", FactionLoader.GetFactionByName("Russia"), PilotSkill.Average, player.TransformPoint(0f, 0f, 3000f), player.rotation, true);
            try
            {
                PlayerLoopHost.RunFrames(70); // the first radar scan can come up to 1 s after spawning
                Assert.Contains(e.Hud.RadarTracks, t => t.IsEnemy && t.TrackType == GameRadarTrackType.Aircraft);
                string shown = Shown();
                Assert.Contains("GameHud/Radar/Mode: SCAN", shown);
                Assert.Matches(@"GameHud/Radar/Range: \d+ MI", shown);
                // The count starts at 60 flares and 60 chaff before any release.
                Assert.Contains("GameHud/RWR/ChaffFlare: F: 60 | C: 60", shown);

                Tap("100");
                shown = Shown();
                Assert.Contains("GameHud/Radar/Mode: LOCK", shown);
                Assert.Contains("GameHud/Radar/Target: Bandit 9", shown);
                Assert.Contains(e.Hud.RadarTracks, t => t.IsEnemy && t.IsLocked);

                // Holding 109 for 30 frames must release some of both, so the pattern accepts 50
                // to 59 of each.
                PlayerLoopHost.Execute("press 109");
                PlayerLoopHost.RunFrames(30);
                PlayerLoopHost.Execute("release 109");
                PlayerLoopHost.RunFrames(2);
                Assert.Matches(@"ChaffFlare: F: 5\d \| C: 5\d", Shown());

                // Aircraft cycling goes through the other aircraft, viewed from outside.
                for (int i = Object.FindObjectsOfType<UniAircraft>().Length; i > 0 && e.Cameras.ViewTarget != enemy.Viewable; i--)
                    Tap("122", 2);
                Assert.Equal(CameraType.External, e.Cameras.ActiveType);
                Assert.Contains("External: <color=#FF4A3D>[Russia] Bandit 9</color>", Shown());
            }
            finally
            {
                Object.DestroyImmediate(enemy.gameObject);
                Land(e, sortie);
            }
        }

        [Fact]
        public void J20TestBedKeyJSpawnsTheEnemyFormationAndFliesItsLead()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            // Builds the test bed. Its Player starts as the test bed's own aircraft, kept as
            // testbed.
            UniTesterController tester = SceneBuilder.BuildTestbed(e);
            UniAircraft testbed = tester.Player;
            // The aircraft present beforehand, so that cleanup removes only the test bed aircraft
            // and what key J adds.
            var before = new List<UniAircraft>(Object.FindObjectsOfType<UniAircraft>());
            try
            {
                PlayerLoopHost.RunFrames(2);
                Assert.Equal(CameraType.Cockpit, e.Cameras.ActiveType);
                // Key J must make Bandit 1 the player and the camera's view target, and it must
                // add two aircraft.
                PlayerLoopHost.Execute("key J");
                PlayerLoopHost.RunFrames(2);
                Assert.Equal("Bandit 1", UniAircraft.Player.name);
                Assert.Same(UniAircraft.Player, tester.Player);
                Assert.Same(UniAircraft.Player.Viewable, e.Cameras.ViewTarget);
                Assert.Equal(before.Count + 2, Object.FindObjectsOfType<UniAircraft>().Length);

                // Key O must hand control back to the test bed aircraft.
                PlayerLoopHost.Execute("key O");
                PlayerLoopHost.RunFrames(1);
                Assert.Same(testbed, tester.Player);
            }
            finally
            {
                Object.DestroyImmediate(tester.gameObject);
                // Destroys the test bed aircraft and everything spawned since, and keeps the
                // aircraft that existed before.
                foreach (UniAircraft spawned in Object.FindObjectsOfType<UniAircraft>())
                    if (spawned == testbed || !before.Contains(spawned))
                        Object.DestroyImmediate(spawned.gameObject);
                // Clears the global player and the origin's reference object, resets the origin
                // and enables FlightGame again, leaving the scene as later tests expect.
                UniAircraft.Player = null;
                e.FloatingOrigin.ReferenceObject = null;
                e.FloatingOrigin.ResetOrigin();
                e.FlightGame.enabled = true;
                e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
            }
        }

        [Fact]
        public void J16GEffectVisualFollowsThePilotsBlackout()
        {
            Essentials e = Fly(out UniTask<object> sortie);
            // The vignette and colour adjustments are read from the Volume profile on the camera
            // rig.
            VolumeProfile profile = e.Cameras.GetComponent<Volume>().profile;
            profile.TryGet(out Vignette vignette);
            profile.TryGet(out ColorAdjustments colour);
            try
            {
                Assert.True(vignette.intensity.value < 0.1f);
                // With the arguments 12 and 5, one frame must push the vignette above 0.9 and the
                // saturation below -70.
                UniAircraft.Player.UniPilot.Update(12f, 5f);
                PlayerLoopHost.RunFrames(1);
                Assert.True(vignette.intensity.value > 0.9f, "vignette " + vignette.intensity.value);
                Assert.True(colour.saturation.value < -70f, "saturation " + colour.saturation.value);

                // With the arguments 1 and 10, the vignette must drop back below 0.1 within a
                // frame.
                UniAircraft.Player.UniPilot.Update(1f, 10f);
                PlayerLoopHost.RunFrames(1);
                Assert.True(vignette.intensity.value < 0.1f);
            }
            finally
            {
                Land(e, sortie);
            }
        }
    }
}
