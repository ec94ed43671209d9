/*
 * Checks engine audio layers, bullet fly-bys, delayed explosion sound with camera shake, damage
 * smoke and the cloud field. The host is driven one frame at a time, and most checks read the text
 * of the host's audio command. Audio captures that text by swapping the host writer for a moment.
 * Parameter then pulls one number for a playing event out of it with a regex. Flight tests are
 * bracketed by StartFreeFlight and EndFreeFlight, and the others work under the free camera. Each
 * finally block undoes what its test moved or spawned, so the shared scene is left for the next
 * test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using Falcon.Audio;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2.Cameras;
using Falcon.Startup;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Falcon.Weapons;
using Falcon.World;
using FMODUnity;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Audio and effects as the start builds them: engine layers, fly-by, the late explosion
    /// sound, damage smoke and the cloud field.
    /// </summary>
    public class AudioEffectsTests
    {
        /// <summary>What the host command `audio` prints.</summary>
        static string Audio()
        {
            // The host writer is saved and restored around the command, so the caller's output is
            // untouched even if the command throws.
            TextWriter old = PlayerLoopHost.Out;
            var text = new StringWriter();
            PlayerLoopHost.Out = text;
            try { PlayerLoopHost.Execute("audio"); }
            finally { PlayerLoopHost.Out = old; }
            return text.ToString();
        }

        /// <summary>The parameter's value on the playing event's line of `audio`, or NaN.</summary>
        static float Parameter(string audio, string eventPath, string parameter)
        {
            // The pattern needs the event path, the word PLAYING, then name=value on the same
            // line, because '.' does not cross newlines. A stopped event or a missing parameter
            // therefore gives NaN. For example, "event:/Engines/JetCockpit PLAYING ... RPM=68.5"
            // gives 68.5.
            Match m = Regex.Match(audio, Regex.Escape(eventPath) + " PLAYING .*" + parameter + "=(-?[0-9.]+)");
            // The invariant culture reads '.' as the decimal point whatever the machine's locale.
            return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : float.NaN;
        }

        /// <summary>The start's objects, seen through the free camera.</summary>
        static Essentials FreeCamera()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            // A default event data value is enough to switch cameras. The frame after it lets the
            // switch take effect.
            e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
            PlayerLoopHost.RunFrames(1);
            return e;
        }

        /// <summary>Runs freeflight with the options JSON until the sortie has started.</summary>
        static UniTask<object> StartFreeFlight(Essentials e, string json)
        {
            // The options JSON goes straight to the mode; for example, the engine test picks the
            // MIG21 with an air start.
            UniTask<object> sortie = Modes.Run(e, "freeflight", json);
            // Waits at most 120 frames until the mission is in progress and the global player is
            // the mission's own aircraft, not one left by an earlier test.
            for (int i = 0; i < 120 && !(e.FlightGame.IsMissionInProgress && UniAircraft.Player == e.FlightGame.PlayerAircraft); i++)
                PlayerLoopHost.RunFrames(1);
            Assert.True(e.FlightGame.IsMissionInProgress);
            // Ten more frames let the aircraft and its audio start before anything is read.
            PlayerLoopHost.RunFrames(10);
            return sortie;
        }

        static void EndFreeFlight(Essentials e, UniTask<object> sortie)
        {
            // Axis 5 drives the throttle, which the engine test moves, so it is zeroed. Aborting
            // the flight then ends the sortie within the five frames.
            PlayerLoopHost.Execute("axis 5 0");
            e.FlightGame.IsFlightAborted = true;
            PlayerLoopHost.RunFrames(5);
            // Returns to the free camera, the view that FreeCamera and the other tests start from.
            e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
            PlayerLoopHost.RunFrames(1);
            Assert.Equal(UniTaskStatus.Succeeded, sortie.Status);
        }

        [Fact]
        public void EngineRpmAndAfterburnerParametersFollowTheThrottle()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            UniTask<object> sortie = StartFreeFlight(e, "{\"Player\":{\"PlayerAircraftName\":\"MIG21\"},\"Options\":{\"StartLocation\":\"Air\"}}");
            const string cockpit = "event:/Engines/JetCockpit";
            try
            {
                // Idle RPM 55: RPM = 55 + 45 x throttle; the afterburner gives 100 and 100. Four frames hold
                // at least one fixed step after the controls are set.
                foreach (float throttle in new[] { 0.3f, 0.8f, 0.5f })
                {
                    PlayerLoopHost.Execute("axis 5 " + throttle.ToString(CultureInfo.InvariantCulture));
                    PlayerLoopHost.RunFrames(4);
                    string audio = Audio();
                    // The throttle must equal the axis value exactly. RPM is then checked to two
                    // decimals: 68.5 at 0.3, 91 at 0.8 and 77.5 at 0.5.
                    Assert.Equal(throttle, UniAircraft.Player.FlightControls.Throttle);
                    Assert.Equal(55f + 45f * throttle, Parameter(audio, cockpit, "RPM"), 2);
                    // The afterburner is off, so its parameter stays 0 at every throttle setting.
                    Assert.Equal(0f, Parameter(audio, cockpit, "Afterburn"), 2);
                }

                // After tap 117 both RPM and Afterburn must read 100.
                PlayerLoopHost.Execute("tap 117");
                PlayerLoopHost.RunFrames(4);
                Assert.Equal(100f, Parameter(Audio(), cockpit, "RPM"), 2);
                Assert.Equal(100f, Parameter(Audio(), cockpit, "Afterburn"), 2);

                // Outside the cockpit the external and distant layers carry the same values.
                PlayerLoopHost.Execute("tap 14");
                PlayerLoopHost.RunFrames(4);
                string outside = Audio();
                // Once the view is outside, the cockpit layer must no longer be playing.
                Assert.DoesNotContain(cockpit + " PLAYING", outside);
                Assert.Equal(100f, Parameter(outside, "event:/Engines/JetExternal", "Afterburn"), 2);
                Assert.Equal(100f, Parameter(outside, "event:/Engines/JetDistant", "RPM"), 2);
            }
            finally
            {
                EndFreeFlight(e, sortie);
            }
        }

        /// <summary>The FMOD stand-in has no event lengths: fly-by cracks play until stopped.</summary>
        static void StopFlybys()
        {
            // The true argument includes inactive objects, so every fly-by emitter is stopped. The
            // frame after lets the stops apply.
            foreach (FlybyAudio flyby in Object.FindObjectsOfType<FlybyAudio>(true))
                flyby.GetComponent<StudioEventEmitter>().Stop();
            PlayerLoopHost.RunFrames(1);
        }

        [Fact]
        public void BulletPassingCloseToTheListenerPlaysTheFlybyWithItsMissDistance()
        {
            Essentials e = FreeCamera();
            FalconStudioListenerPro listener = FalconStudioListenerPro.Instance;
            // Found with inactive children included and moved 500 m up. The frame after lets the
            // listener follow.
            Transform freeCam = e.Cameras.GetComponentInChildren<FalconFreeCamera>(true).transform;
            freeCam.position = new Vector3(0f, 500f, 0f);
            PlayerLoopHost.RunFrames(1);
            // The listener is the active camera's own.
            Assert.Same(freeCam.GetComponentInChildren<FalconStudioListenerPro>(), listener);
            // Clears fly-bys left from earlier, so the checks see only this test's bullets.
            StopFlybys();
            try
            {
                Vector3 ear = listener.Position;
                BulletData round = BulletLoader.GetBulletData("25mm HEI");
                // One going away never plays; one passing 6 m to the side does.
                Bullet2Manager.Instance.FireBullet(null, round, "GAU-12", ear + new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, 1000f));
                // Fired 10 m ahead and moving away along +z at 1000 m/s, the first bullet never
                // nears the listener. After 30 frames no BulletFlyby is playing.
                PlayerLoopHost.RunFrames(30);
                Assert.DoesNotContain("BulletFlyby", Audio());

                // Fired 400 m behind and 6 m to the side, heading +z at 1000 m/s, the second
                // bullet passes abeam after 0.4 s (24 frames), within the 30 frames run. Its
                // closest approach is 6 m, so the miss distance must fall between 5.9 and 6.5.
                Bullet2Manager.Instance.FireBullet(null, round, "GAU-12", ear + new Vector3(6f, 0f, -400f), new Vector3(0f, 0f, 1000f));
                PlayerLoopHost.RunFrames(30);
                float miss = Parameter(Audio(), "event:/Weapons/BulletFlyby", "FlybyDistance");
                Assert.InRange(miss, 5.9f, 6.5f);
            }
            finally
            {
                StopFlybys();
                // Removes both bullets so they do not fly on into later tests.
                Bullet2Manager.Instance.DeleteBullets();
                freeCam.position = Vector3.zero;
                PlayerLoopHost.RunFrames(1);
            }
        }

        [Fact]
        public void ExplosionIsHeardAfterDistanceOverSpeedOfSoundAndShakesTheCamera()
        {
            Essentials e = FreeCamera();
            Vector3 ear = FalconStudioListenerPro.Instance.Position;
            CameraShake shake = e.Cameras.GetComponentInChildren<FalconFreeCamera>().GetComponentInChildren<CameraShake>();
            // The shake before the blast is the baseline for both shake checks.
            float calm = shake.Shake;
            // As UniAircraft spawns it when shot down: 686 m away, so heard 1 s (60 frames) later.
            Vector3 blast = ear + new Vector3(0f, 0f, 686f);
            var explosion = (GameObject)Object.Instantiate(Resources.Load("Effects/Explosion/ExplosionAirMedium"), blast, Quaternion.identity);
            try
            {
                // The expected line carries the blast position in FMOD's format, so it matches
                // only this explosion's event.
                string heard = $"event:/Explosions/AirMedium PLAYING at {RuntimeUtils.ToFMODVector(blast)}";
                int frames = 0;
                string audio = "";
                // Steps one frame at a time, at most 90, until the event appears. frames counts
                // how long that took.
                while (frames < 90 && !audio.Contains(heard))
                {
                    PlayerLoopHost.RunFrames(1);
                    frames++;
                    audio = Audio();
                    // Before frame 55 the shake must not rise, which shows it waits for the sound
                    // rather than starting at the spawn.
                    if (frames < 55)
                        Assert.True(shake.Shake <= calm);
                }

                Assert.True(audio.Contains(heard), audio);
                // 59 to 61 allows one frame either way around the expected 60.
                Assert.InRange(frames, 59, 61);
                Assert.True(shake.Shake > calm + 0.2f);
            }
            finally
            {
                // DestroyImmediate removes the effect now instead of at the end of the frame. One
                // frame is then run.
                Object.DestroyImmediate(explosion);
                PlayerLoopHost.RunFrames(1);
            }
        }

        [Fact]
        public void DamageBelowHalfTheHitPointsStartsTheVehicleSmoke()
        {
            SceneBuilder.BuildEssentials();
            // Spawned 2000 m out on both x and z, away from the origin.
            JVehicle2 tank = JVehicle2.SpawnVehicle("M60A1", FactionLoader.GetFactionByName("USA"), new Vector3(2000f, 0f, 2000f), Quaternion.identity);
            try
            {
                PlayerLoopHost.RunFrames(1);
                // The first hit takes 100 of the 300 hit points, leaving 200. That is above half,
                // so no Smoke(Clone) child exists yet.
                var hit = new DamageSource(100, 100, 0, 0, null, tank.HitBox, tank.transform.position, true, "test");
                tank.Damage.ApplyDamageFromImpact(hit);
                Assert.Null(tank.transform.Find("Smoke(Clone)"));

                // 300 hit points: the smoke starts at 150 or less, where the vehicle was hit.
                tank.Damage.ApplyDamageFromImpact(new DamageSource(60, 100, 0, 0, null, tank.HitBox, tank.transform.position, true, "test"));
                // 300 - 100 - 60 = 140, which is below the threshold of 150, so the smoke child
                // must now exist.
                Assert.Equal(140, tank.Damage.HitPoints);
                ParticleSystem smoke = tank.transform.Find("Smoke(Clone)").GetComponent<ParticleSystem>();
                // One frame for the particle system to start playing.
                PlayerLoopHost.RunFrames(1);
                Assert.True(smoke.isPlaying);
                Assert.Equal(tank.transform.position, smoke.transform.position);
                // Smoke only: no fire effect is added at 140 hit points.
                Assert.Null(tank.transform.Find("Fire(Clone)"));
            }
            finally
            {
                Object.DestroyImmediate(tank.gameObject);
                PlayerLoopHost.RunFrames(1);
            }
        }

        [Fact]
        public void CloudsMadeForTheFlightWrapAroundTheCamera()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            UniTask<object> sortie = StartFreeFlight(e, "{\"Options\":{\"StartLocation\":\"Air\"}}");
            Transform freeCam = e.Cameras.GetComponentInChildren<FalconFreeCamera>(true).transform;
            try
            {
                // Clouds are found by their clone name, and exactly 30 are made for this flight.
                Transform[] clouds = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Cloud(Clone)").ToArray();
                Assert.Equal(30, clouds.Length);

                // The free camera flies 40 km east and 25 km north: every cloud comes along.
                PlayerLoopHost.Execute("tap 16");
                PlayerLoopHost.RunFrames(2);
                // Tap 16 makes the free camera active. It is moved two frames later so the active
                // camera is the one that travels.
                freeCam.position = new Vector3(40000f, 1000f, 25000f);
                PlayerLoopHost.RunFrames(2);
                // Every cloud must lie within 7500 m of this camera on x and z, at one of the two
                // layer heights.
                Vector3 camera = e.Cameras.ActiveCamera.transform.position;
                foreach (Transform cloud in clouds)
                {
                    Assert.InRange(cloud.position.x, camera.x - 7500f, camera.x + 7500f);
                    Assert.InRange(cloud.position.z, camera.z - 7500f, camera.z + 7500f);
                    Assert.Contains(cloud.position.y, new[] { 3000f, 8000f });
                }
            }
            finally
            {
                // The camera goes back to the origin before the flight ends. ClearClouds then
                // removes this flight's clouds, so a later flight's count starts fresh.
                freeCam.position = Vector3.zero;
                EndFreeFlight(e, sortie);
                Object.FindObjectOfType<CloudMeshes>().ClearClouds();
                PlayerLoopHost.RunFrames(1);
            }
        }
    }
}
