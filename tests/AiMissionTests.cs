/*
 * Runs three end-to-end checks of AI flying in the game as SceneBuilder builds it: a scripted
 * two-ship orbit attacked by one hostile fighter, the "dogfight" mode won by destroying every red
 * aircraft, and the "strike" mode won by destroying one target's critical buildings. Each test
 * first takes the set of root objects, so that whatever the scenario spawns can be destroyed in
 * its finally block. The mode tests end the sortie by raising the flight's abort flag and then
 * read the task's result. Time passes only through PlayerLoopHost.RunFrames, so every wait is a
 * polled condition with a frame limit. The strike test also saves and restores each strategic
 * target's supply and faction, which the object cleanup does not undo.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Falcon.Buildings;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2.Arena2;
using Falcon.Game2.InstantAction;
using Falcon.Startup;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using UnityEngine;
using Xunit;
using static Tests.SettingsTests;

namespace Tests
{
    /// <summary>AI flights, dogfight and strike (jobs J19, J8, J9) in the game as the start builds it.</summary>
    public class AiMissionTests
    {
        /// <summary>The root objects there are now.</summary>
        static HashSet<GameObject> Roots() => new HashSet<GameObject>(Object.FindObjectsOfType<Transform>(true).Select(t => t.root.gameObject));

        /// <summary>Aircraft spawned since the roots were taken.</summary>
        static List<UniAircraft> NewAircraft(HashSet<GameObject> before) =>
            Object.FindObjectsOfType<UniAircraft>().Where(a => !before.Contains(a.gameObject)).ToList();

        /// <summary>Runs frames until the condition holds (at most the given number).</summary>
        static void RunUntil(System.Func<bool> condition, int frames)
        {
            // The condition is checked before each frame, so nothing runs if it already holds; on
            // reaching the limit it returns silently, and callers rely on their later asserts to
            // catch a condition that never came true.
            for (int i = 0; i < frames && !condition(); i++)
                PlayerLoopHost.RunFrames(1);
        }

        /// <summary>Ends the sortie if it still runs and removes every active object it left: aircraft, pilots, vehicles, paths.</summary>
        static void CleanUp(Essentials e, UniTask<object> sortie, HashSet<GameObject> before)
        {
            // Raising the abort flag lets the sortie task finish; at most 30 frames are given for
            // it to leave Pending.
            e.FlightGame.IsFlightAborted = true;
            RunUntil(() => sortie.Status != UniTaskStatus.Pending, 30);
            // Objects are removed while the flag is still raised, and only then is it cleared so
            // the next test starts a flight that is not aborted.
            RemoveNewObjects(before);
            e.FlightGame.IsFlightAborted = false;
            // Puts the view back on the free camera, passing a default event data.
            e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
        }

        /// <summary>Destroys the active root objects made since the roots were taken, except the clouds, which the world keeps.</summary>
        static void RemoveNewObjects(HashSet<GameObject> before)
        {
            // Roots are taken afresh and compared with the earlier set; a new root that is
            // inactive or whose name starts with "Cloud" stays. DestroyImmediate removes them
            // without waiting for a frame.
            foreach (GameObject root in Roots().Where(r => !before.Contains(r) && r.activeSelf && !r.name.StartsWith("Cloud")))
                Object.DestroyImmediate(root);
        }

        /// <summary>Ends the sortie as End Sortie does and returns its results.</summary>
        static T Finish<T>(Essentials e, UniTask<object> sortie) where T : class
        {
            e.FlightGame.IsFlightAborted = true;
            RunUntil(() => sortie.Status != UniTaskStatus.Pending, 30);
            // The result is cast with as, so a result of another type gives null.
            return sortie.GetAwaiter().GetResult() as T;
        }

        [Fact]
        public void J19AFlightFliesItsOrbitAndAFighterAttacksIt()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            HashSet<GameObject> before = Roots();
            try
            {
                // A flight of two on a 4 km orbit at 3000 m, ordered not to fight, and one red fighter 1.2 km behind it.
                Vector3 center = new Vector3(0f, 3000f, 0f);
                // Item2 of the returned pair is the list of waypoint transforms used as the
                // flight's path.
                List<Transform> path = MissionFlyPath.CreateOrbitPath(center, 4000f, "TestOrbit").Item2;
                // The offset (-700, 0, 3940) lies about 4002 m from the centre horizontally (the
                // square root of 700² + 3940²), so the flight starts on the orbit circle.
                Vector3 start = center + new Vector3(-700f, 0f, 3940f);
                UniFlight blue = UniAircraftLoader.SpawnFormation(new FlightSpawn("Orbit", "AV8B", "Clean", 2, start, Quaternion.Euler(0f, 80f, 0f),
                    Stance.Defensive, new ROEData { EngageAircraft = false }, PilotSkill.Average, new MissionFlyPath(path)), FactionLoader.GetFactionByName("USA"));
                // The raider starts 1200 m toward -x from the flight and faces yaw 90, that is +x,
                // toward the flight, whose own yaw of 80 points nearly the same way, so it begins
                // behind.
                UniFlight red = UniAircraftLoader.SpawnFormation(new FlightSpawn("Raider", DogfightOptions.RedFighter, "Clean", 1, start - new Vector3(1200f, 0f, 0f),
                    Quaternion.Euler(0f, 90f, 0f), Stance.Aggressive, ROEData.Fighter, PilotSkill.Average, new MissionIdle(3000f)), FactionLoader.GetFactionByName("Russia"));
                Assert.Equal(2, blue.Aircraft.Count);
                UniAircraft lead = blue.Lead, raider = red.Lead;
                // Ammo is read before any frame runs so that a drop proves the gun fired.
                int ammo = raider.FireControl.Gun.Ammo;

                var reached = new HashSet<int>();
                float closest = float.MaxValue;
                // Each pass runs 60 frames; the loop stops after 60 passes, or earlier once two
                // waypoints are reached and the lead has lost hit points.
                for (int second = 0; second < 60 && (reached.Count < 2 || lead.Damage.HitPointsNormalized == 1f); second++)
                {
                    PlayerLoopHost.RunFrames(60);
                    // Waypoint 0 is not counted; a waypoint is reached when the lead is within
                    // 1000 m of it horizontally, and the set counts each only once.
                    for (int i = 1; i < path.Count; i++)
                    {
                        Vector3 d = path[i].position - lead.transform.position;
                        if (new Vector2(d.x, d.z).magnitude < 1000f)
                            reached.Add(i);
                    }
                    // The smallest separation seen at any sample, not the final one, is what the
                    // assert checks.
                    closest = Mathf.Min(closest, Vector3.Distance(raider.transform.position, lead.transform.position));
                }

                // The flight flew on along its waypoints, the wingman with it; the fighter closed, fired and hit.
                Assert.True(reached.Count >= 2, "waypoints reached: " + string.Join(",", reached));
                // The wingman must end within 500 m of the lead, showing it kept formation.
                Assert.True(Vector3.Distance(blue.Aircraft[1].transform.position, lead.transform.position) < 500f);
                Assert.True(closest < 800f, "closest " + closest);
                Assert.True(raider.FireControl.Gun.Ammo < ammo);
                Assert.True(lead.Damage.HitPointsNormalized < 1f);
            }
            finally
            {
                RemoveNewObjects(before);
            }
        }

        [Fact]
        public void J8DogfightIsCompleteWhenTheRedFlightsAreDestroyed()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            HashSet<GameObject> before = Roots();
            UniTask<object> sortie = Modes.Run(e, "dogfight", null);
            try
            {
                // Nine aircraft are awaited, the player plus four blue and four red, for up to 300
                // frames; if fewer appear, the count asserts below fail.
                RunUntil(() => NewAircraft(before).Count >= 9, 300);
                // The player and two wings of two a side on the orbit path.
                List<UniAircraft> aircraft = NewAircraft(before);
                List<UniAircraft> reds = aircraft.Where(a => a.Target.Coalition == Coalition.Red).ToList();
                Assert.Equal(4, reds.Count);
                Assert.Equal(5, aircraft.Count(a => a.Target.Coalition == Coalition.Blue));
                Assert.NotNull(GameObject.Find("DogfightPath"));
                // Every aircraft but the player must fly a FlyPath mission.
                Assert.All(aircraft.Where(a => a != UniAircraft.Player), a => Assert.Equal(MissionType.FlyPath, a.Flight.Mission.Type));

                foreach (UniAircraft red in reds)
                    red.Damage.InstantlyDestroy();
                // Five frames give the mode time to see the losses and show its message.
                PlayerLoopHost.RunFrames(5);
                Assert.Contains("MISSION COMPLETE!", Shown());
                // Killed after the win: the death counts in the results.
                UniAircraft.Player.Damage.InstantlyDestroy();
                PlayerLoopHost.RunFrames(5);

                InstantActionResults results = Finish<InstantActionResults>(e, sortie);
                // The success flag is false although the win was shown, because the player died
                // before the sortie ended.
                Assert.False(results.Dogfight.IsSuccess);
                Assert.True(results.Flight.IsPlayerKilled && results.Flight.IsAircraftLost);
                // Two enemy flights, the two red wings of two.
                Assert.Equal(2, results.Dogfight.EnemyFlights);
                Assert.Equal(2, results.Dogfight.EnemyFlightsDestroyed);
            }
            finally
            {
                CleanUp(e, sortie, before);
            }
        }

        [Fact]
        public void J9StrikeIsCompleteWhenEveryCriticalBuildingIsDestroyed()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            HashSet<GameObject> before = Roots();
            // Before the mode starts, each loaded target's supply, maximum supply, faction name
            // and whether its arena was active are saved; the last lets the test find the target
            // the mode switches on and the rest are restored in the finally block.
            var kept = StrategicTarget2.AllLoadedTarget.ToDictionary(t => t, t => (t.Supply, t.SupplyMax, t.Faction.Name, t.IsTargetArenaActive));
            UniTask<object> sortie = Modes.Run(e, "strike", null);
            StrategicTarget2 target = null;
            try
            {
                // The condition assigns target as it runs: the first target whose arena is active
                // now but was not before, and it also waits for the player aircraft, up to 300
                // frames.
                RunUntil(() => (target = kept.Keys.FirstOrDefault(t => t.IsTargetArenaActive && !kept[t].Item4)) != null && UniAircraft.Player != null, 300);
                // Thirty more frames let the ground formations and AI wings appear before they are
                // counted.
                PlayerLoopHost.RunFrames(30);
                // The red target is active, ground formations of both sides drive, AI wings of both sides fly.
                Assert.NotNull(target);
                Assert.Equal(Coalition.Red, target.Coalition);
                // Only vehicles whose root is new since the roots were taken are counted.
                List<JVehicle2> vehicles = Object.FindObjectsOfType<JVehicle2>().Where(v => !before.Contains(v.transform.root.gameObject)).ToList();
                Assert.Contains(vehicles, v => v.Target.Coalition == Coalition.Red);
                Assert.Contains(vehicles, v => v.Target.Coalition == Coalition.Blue);
                List<UniAircraft> ai = NewAircraft(before).Where(a => a != UniAircraft.Player).ToList();
                Assert.Contains(ai, a => a.Target.Coalition == Coalition.Red);
                Assert.Contains(ai, a => a.Target.Coalition == Coalition.Blue);
                // The count is taken before destruction so the results can be compared with it.
                int critical = target.CriticalBuildings.Count;
                Assert.True(critical > 0);

                foreach (Building building in target.CriticalBuildings)
                    building.GetComponent<Damageable>().InstantlyDestroy();
                PlayerLoopHost.RunFrames(5);
                string shown = Shown();
                Assert.Contains("has been disabled.", shown);
                Assert.Contains("MISSION COMPLETE!", shown);

                InstantActionResults results = Finish<InstantActionResults>(e, sortie);
                Assert.True(results.Strike.IsSuccess);
                Assert.Equal(critical, results.Strike.CriticalTargets);
                Assert.Equal(critical, results.Strike.CriticalTargetsDestroyed);
            }
            finally
            {
                CleanUp(e, sortie, before);
                // target is null if the mode never activated one, and then there are no buildings
                // to restore.
                target?.RestoreOwnedBuildings();
                foreach (var k in kept)
                {
                    // Each target's faction is set back by name and its supply values by tuple
                    // assignment, undoing whatever the strike changed.
                    k.Key.SetFaction(k.Value.Item3);
                    (k.Key.Supply, k.Key.SupplyMax) = (k.Value.Item1, k.Value.Item2);
                }
            }
        }
    }
}
