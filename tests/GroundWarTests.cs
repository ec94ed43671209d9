/*
 * Runs the ground war in the built scene: vehicles, groups and formations spawned from faction and
 * vehicle data, their orders and icons, turret targeting and slewing, wrecks, and a strategic
 * target captured during an arena. Each test calls Setup, records the root objects with Roots,
 * works at its own distant site or beside the camera, and in finally removes the new roots near
 * that site and undoes what it changed on shared strategic targets, loaded data or the floating
 * origin. Run advances frames and fails when the captured output holds a stack trace from vehicle
 * or arena code, and Screen gives the printed UI text that the status assertions match.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2.Arena2;
using Falcon.Startup;
using Falcon.Targeting;
using Falcon.Vehicles;
using Falcon.World;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The ground war as the start builds it: vehicles, groups and formations from data, their
    /// orders, turrets and wrecks (J23), and the strategic targets of the map (J24).
    /// </summary>
    public class GroundWarTests
    {
        /// <summary>
        /// Looked up once for the whole class; the tests pit these two factions against each other.
        /// </summary>
        static readonly JFaction Usa = FactionLoader.GetFactionByName("USA");
        static readonly JFaction Russia = FactionLoader.GetFactionByName("Russia");

        /// <summary>The built essentials, running, with bullet pools (another test may have
        /// deleted them) and a camera looking (as after a sortie).</summary>
        static Essentials Setup()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            // Refills the bullet pools so the turret tests can fire.
            Falcon.Weapons.Bullet2Manager.Instance.InitializeBullets();
            if (Falcon.GamePause.IsPaused)
                Falcon.GamePause.ResumeGame();
            if (e.Cameras.ActiveCamera == null)
                e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
            return e;
        }

        /// <summary>What the host command `screen` prints.</summary>
        static string Screen()
        {
            TextWriter old = PlayerLoopHost.Out;
            var text = new StringWriter();
            PlayerLoopHost.Out = text;
            try { PlayerLoopHost.Execute("screen"); }
            finally { PlayerLoopHost.Out = old; }
            return text.ToString();
        }

        /// <summary>Removes the root objects that are new since `before` and lie within 1 km of the centre.</summary>
        static void RemoveNewObjectsAround(HashSet<Transform> before, Vector3 centre)
        {
            // Inactive objects are included; only roots are destroyed, since a root takes its
            // children with it, and the 1 km limit leaves new objects at other places alone.
            foreach (Transform t in Object.FindObjectsOfType<Transform>(true))
                if (t != null && t.parent == null && !before.Contains(t) && Vector3.Distance(t.position, centre) < 1000f)
                    Object.DestroyImmediate(t.gameObject);
            PlayerLoopHost.RunFrames(1);
        }

        /// <summary>A ground point beside the active camera, where vehicles update often and keep
        /// their own size (SmartScaling enlarges far models, turrets and muzzles with them).</summary>
        static Vector3 NearCamera(float x)
        {
            Vector3 camera = SceneBuilder.Current.Cameras.ActiveCamera.transform.position;
            // y is 0, the ground height every other site uses; only x is offset, so the point lies
            // beside the camera rather than ahead of it.
            return new Vector3(camera.x + x, 0f, camera.z);
        }

        /// <summary>Runs the seconds of frames, or fewer once `until` holds, and checks that no
        /// ground-war code threw (the loop logs what a script throws).</summary>
        static void Run(float seconds, System.Func<bool> until = null)
        {
            TextWriter old = PlayerLoopHost.Out;
            var log = new StringWriter();
            PlayerLoopHost.Out = log;
            try
            {
                // 60 frames a second, so 30 s allows up to 1800 frames; until is checked before
                // every frame, so the loop stops as soon as it holds.
                for (int i = 0; i < seconds * 60 && (until == null || !until()); i++)
                    PlayerLoopHost.RunFrames(1);
            }
            finally { PlayerLoopHost.Out = old; }
            // A line such as "at <namespace>.Vehicles." is a stack frame, which the loop prints
            // when a script throws.
            Assert.DoesNotMatch("at Falcon\\.(Vehicles|Game2\\.Arena2)\\.", log.ToString());
        }

        /// <summary>
        /// All root transforms, inactive ones included: the baseline RemoveNewObjectsAround
        /// compares against.
        /// </summary>
        static HashSet<Transform> Roots() => new HashSet<Transform>(Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null));

        /// <summary>
        /// A bare Russian target of the Attacker type, with no collider or model, that radars and
        /// turrets in these tests choose as an aircraft.
        /// </summary>
        static Target Aircraft(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            Target target = go.AddComponent<Target>();
            target.TargetType = TargetType.Attacker;
            target.SetFaction(Russia);
            return target;
        }

        [Fact]
        public void FormationFromDataDrivesTowardItsObjectiveWithTheOrderOnItsIcon()
        {
            Setup();
            StrategicTarget2 factory = StrategicTarget2.AllLoadedTargetsByMapName["Factory"];
            // Spawned 3 km from the factory along -z, so driving toward it shortens every
            // vehicle's distance.
            Vector3 start = factory.transform.position + new Vector3(0f, 0f, -3000f);
            HashSet<Transform> before = Roots();
            // Making the factory arena-active gives the attack order an objective; finally turns
            // it off again.
            factory.IsTargetArenaActive = true;
            try
            {
                List<JVehicle2> leaders = JVehicle2.SpawnVehicleFormation("MECH", Usa.GetFormationByName("Mechanized Company").Groups, Usa,
                    start, Quaternion.identity, StrategicMission.Attack);
                // The company's data gives three groups, returned as their leaders: two M60A1
                // groups with three members each and one ZSU-23-4 with one.
                Assert.Equal(new[] { "M60A1", "M60A1", "ZSU-23-4" }, leaders.Select(x => x.name));
                Assert.Equal(new[] { 3, 3, 1 }, leaders.Select(x => x.Members.Count));
                List<JVehicle2> all = leaders.Concat(leaders.SelectMany(x => x.Members)).ToList();
                Dictionary<JVehicle2, float> distance = all.ToDictionary(x => x, x => Vector3.Distance(x.transform.position, factory.transform.position));
                // Renaming the leader's icon makes the screen lines for this formation start with
                // MechIcon.
                leaders[0].Visual.name = "MechIcon";

                Run(6f);
                string screen = Screen();
                Assert.Contains("MechIcon/IconText: MECH (M60A1)", screen);
                Assert.Contains("MechIcon/StatusText: Attack | Factory", screen);
                // The icon floats exactly 50 above its leader.
                Assert.Equal(leaders[0].transform.position + Vector3.up * 50f, leaders[0].Visual.transform.position);
                foreach (JVehicle2 vehicle in all)
                    Assert.True(Vector3.Distance(vehicle.transform.position, factory.transform.position) < distance[vehicle] - 15f, vehicle.name + " drove toward the factory");
            }
            finally
            {
                factory.IsTargetArenaActive = false;
                RemoveNewObjectsAround(before, start);
            }
        }

        [Fact]
        public void DefendersWithNoObjectiveOfTheirSideLeftHoldWithNoTarget()
        {
            Setup();
            // 40 km from the origin, away from every other site.
            Vector3 site = new Vector3(40000f, 0f, 40000f);
            List<StrategicTarget2> active = StrategicTarget2.AllLoadedTarget.Where(x => x.IsTargetArenaActive).ToList();
            // With no target active, the defenders have no objective of their side; finally
            // re-activates only the targets turned off here.
            active.ForEach(x => x.IsTargetArenaActive = false);
            HashSet<Transform> before = Roots();
            try
            {
                JVehicle2 guard = JVehicle2.SpawnGroup(site, Quaternion.identity, "Guard", "M60A1", 2, Usa, StrategicMission.Defend);
                guard.Visual.name = "GuardIcon";
                Run(1f);
                Assert.Contains("GuardIcon/StatusText: Defend | No Target", Screen());
                // Without a target the group holds its place, moving less than 1 m in the second.
                Assert.True(Vector3.Distance(guard.transform.position, site) < 1f);
            }
            finally
            {
                active.ForEach(x => x.IsTargetArenaActive = true);
                RemoveNewObjectsAround(before, site);
            }
        }

        [Fact]
        public void TurretFindsAnEnemyVehicleAndItsShellsLeaveABurningVehicleThenAWreckWithACrater()
        {
            Setup();
            // 300 to the side of the camera, so both vehicles update often and keep their own
            // size.
            Vector3 site = NearCamera(300f);
            HashSet<Transform> before = Roots();
            try
            {
                JVehicle2 tank = JVehicle2.SpawnVehicle("M60A1", Usa, site, Quaternion.identity);
                JVehicle2 zsu = JVehicle2.SpawnVehicle("ZSU-23-4", Russia, site + new Vector3(0f, 0f, 400f), Quaternion.identity);

                // Up to 30 s, ending early once the ZSU is destroyed.
                Run(30f, () => zsu.Target.IsDestroyed);
                // The tank's first turret must have picked the ZSU, and its killing damage must
                // name the M68 105mm and the tank as its source.
                Assert.Same(zsu.Target, tank.Turrets[0].Targeting.GetTarget());
                Assert.True(zsu.Target.IsDestroyed, "a 105 mm shell disables the ZSU");
                Assert.Equal("M68 105mm", zsu.Damage.MostRecentDamage.Weapon);
                Assert.Same(tank.Target, zsu.Damage.MostRecentDamage.SourceTarget);
                // A destroyed vehicle drops its turrets and starts the WreckFire effect.
                Assert.Empty(zsu.Turrets);
                Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "WreckFire(Clone)" && p.isPlaying);

                // It burns 3 x 150 hit points less the overkill at 10 a second, then leaves its wreck,
                // bare when its data gives every wreck effect a chance of 0.
                zsu.Data.Wreck.Effects.Add(new WreckEffectChance { Chance = 0 });
                // Up to 60 s for the burning vehicle to remove itself.
                Run(60f, () => zsu == null);
                Assert.True(zsu == null);
                GameObject wreck = GameObject.Find("ZSU-23-4Wreck");
                Assert.Single(wreck.GetComponents<Wreck>());
                Assert.InRange(wreck.GetComponent<Wreck>().TimeToLive, 590f, 600f);
                // The wreck sits exactly where the ZSU was spawned, 400 ahead of the tank, with a
                // 10 by 2 by 10 crater under it and a NavMeshObstacle named after it.
                Assert.Equal(tank.transform.position + new Vector3(0f, 0f, 400f), wreck.transform.position);
                Assert.Equal(new Vector3(10f, 2f, 10f), wreck.transform.Find("Crater(Clone)").localScale);
                Assert.Contains(Object.FindObjectsOfType<UnityEngine.AI.NavMeshObstacle>(), x => x.name == "ZSU-23-4Wreck Obstacle");
            }
            finally
            {
                // Clears the wreck effects of the loaded ZSU-23-4 entry, which removes the
                // zero-chance effect added through zsu.Data.
                VehicleLoader.Vehicles["ZSU-23-4"].Wreck.Effects.Clear();
                RemoveNewObjectsAround(before, site);
            }
        }

        [Fact]
        public void LauncherLedAttackGroupEngagesAnAircraftAndStandsOffInWorldSpace()
        {
            Essentials e = Setup();
            Vector3 site = new Vector3(-40000f, 0f, -40000f);
            HashSet<Transform> before = Roots();
            // The origin's own reference object is kept so it can be restored after the shift.
            Transform reference = e.FloatingOrigin.ReferenceObject;
            var shifter = new GameObject("Shifter").transform;
            try
            {
                JVehicle2 sam = JVehicle2.SpawnGroup(site, Quaternion.identity, "SAM", "SA-8", 1, Usa, StrategicMission.Attack);
                Target intruder = Aircraft("Intruder", site + new Vector3(0f, 1500f, 2000f));
                // The world moves 5 km so that scene and world positions differ.
                shifter.position = new Vector3(5000f, 0f, 0f);
                // Pointing the origin at an object 5 km out for one frame shifts the world by 5 km
                // along x, which TotalOffset records.
                e.FloatingOrigin.ReferenceObject = shifter;
                PlayerLoopHost.RunFrames(1);
                e.FloatingOrigin.ReferenceObject = reference;
                Assert.Equal(new Vector3(5000f, 0f, 0f), FloatingOrigin.TotalOffset);
                sam.Visual.name = "SamIcon";

                // Stops as soon as the group is in combat, or after 30 s.
                Run(30f, () => sam.IsInCombat);
                // The launcher must have picked the intruder, and the stand-off point below is
                // held in world space and converted back with ToUnitySpace, so the 5 km shift does
                // not move it.
                Assert.Same(intruder, sam.Turrets[0].Targeting.GetTarget());
                Assert.Contains("SamIcon/StatusText: Attack | Intruder", Screen());
                // Half the launcher's 10 km reach from the aircraft, in world space.
                Assert.InRange(Vector3.Distance(sam.MoveWorldTargetCombat.ToUnitySpace(), intruder.Position), 4999f, 5001f);
            }
            finally
            {
                // A failed assertion can leave the reference on the shifter, so it is restored
                // before ResetOrigin and before the shifter is destroyed.
                e.FloatingOrigin.ReferenceObject = reference;
                e.FloatingOrigin.ResetOrigin();
                Object.DestroyImmediate(shifter.gameObject);
                RemoveNewObjectsAround(before, site);
            }
        }

        [Fact]
        public void TurretSlewsByTheElapsedTimeItIsGiven()
        {
            Setup();
            // 1.5 km along -z from the origin, clear of the other sites.
            Vector3 site = new Vector3(0f, 0f, -1500f);
            HashSet<Transform> before = Roots();
            try
            {
                JVehicle2 sam = JVehicle2.SpawnVehicle("SA-8", Usa, site, Quaternion.identity);
                // 1000 to the right and 1000 up: 1000/1000 is tan 45°, so the aircraft sits 45°
                // above and 90° to the right of the launcher's forward.
                Target bandit = Aircraft("Bandit", site + new Vector3(1000f, 1000f, 0f));
                Turret2 launcher = sam.Turrets[0];

                // One update of 3 s: 30°/s of elevation reaches the aircraft 45° up, 90° to the right.
                launcher.Update(3f);
                Vector3 forward = launcher.RotatorElevation.forward;
                // The angle between forward and its projection on the ground plane is the
                // elevation.
                Assert.InRange(Vector3.Angle(Vector3.ProjectOnPlane(forward, Vector3.up), forward), 44f, 46f);
                Assert.InRange(Vector3.Angle(Vector3.forward, launcher.RotatorAzimuth.forward), 89f, 91f);

                // With the aircraft gone, 0.5 s at 60°/s turns it 30° back toward the front.
                Object.DestroyImmediate(bandit.gameObject);
                launcher.Update(0.5f);
                // 90° less 30° leaves the launcher 60° from the front.
                Assert.InRange(Vector3.Angle(Vector3.forward, launcher.RotatorAzimuth.forward), 59f, 61f);
            }
            finally
            {
                RemoveNewObjectsAround(before, site);
            }
        }

        [Fact]
        public void RadarTurretKeepsItsTargetOverAPriorityTypeItCannotEngage()
        {
            Setup();
            Vector3 site = new Vector3(-40000f, 0f, 40000f);
            HashSet<Transform> before = Roots();
            try
            {
                // A USA target at the site, given to both the radar and the targeting as their
                // owner.
                var own = new GameObject("Gunner").AddComponent<Target>();
                own.transform.position = site;
                own.SetFaction(Usa);
                var radar = new Radar(own, null);
                // A 3 km range and a full 360° view, so both the aircraft, about 707 away (500 up
                // and 500 along z), and the tank 300 away are inside it.
                radar.Initialize(new RadarData { MaxRange = 3000f, FieldOfView = 360f });
                radar.SetActive(true);
                // Armour is the priority type but vehicles cannot be targeted, so the tank is
                // detected yet never chosen.
                var data = new VehicleTurretTargetingData { SelfTargeting = true, CanTargetVehicles = false, CanTargetAircraft = true, PriorityType = TargetType.Armor };
                var targeting = new Turret2TargetingRadar(own, radar, data);
                Target bandit = Aircraft("Bandit", site + new Vector3(0f, 500f, 500f));
                Target tank = JVehicle2.SpawnVehicle("M60A1", Russia, site + new Vector3(300f, 0f, 0f), Quaternion.identity).Target;

                targeting.Update(5f);
                Assert.Same(bandit, targeting.GetTarget());
                // The radar locks the aircraft while still listing the tank among its detections.
                Assert.Same(bandit, radar.LockedTarget);
                Assert.Contains(tank, radar.DetectedTargets);
                // The radar is switched off before the objects are removed.
                radar.DeactivateRadar();
            }
            finally
            {
                RemoveNewObjectsAround(before, site);
            }
        }

        [Fact]
        public void CapturedTargetChangesHandsItsNewOwnerBuildsAGroupAndLosingItsBuildingsDisablesIt()
        {
            Essentials e = Setup();
            ArenaGame arena = e.GameLogic.ArenaGame;
            StrategicTarget2 harbor = StrategicTarget2.AllLoadedTargetsByMapName["Harbor"];
            Vector3 site = harbor.transform.position;
            HashSet<Transform> before = Roots();
            // The capture objective names the Factory; Harbor starts USA-owned with 10 of 10
            // strength and 10 of 20 supply, and spawns one Russian M60A1 Defend group costing 5
            // supply with a 2 s build time.
            var data = new ArenaData { PlayerFaction = "USA", Objectives = { new ArenaObjective { Goal = ArenaObjective.GoalTypes.Capture, Target = "Factory" } } };
            data.Targets.Add(new ArenaStrategicTarget
            {
                MapName = "Harbor", DisplayName = "Harbor", Faction = "USA", Strength = 10, MaxStrength = 10, Supply = 10, MaxSupply = 20,
                Groups = { new StrategicGroupSpawn { Name = "Harbor Guard", Faction = "Russia", VehicleType = "M60A1", GroupSize = 1, GroupCount = 1, BuildTime = 2, Cost = 5, Mission = StrategicMission.Defend } },
            });
            // A target with no faction is neutral; its overlay and the links to it draw without faults.
            data.Targets.Add(new ArenaStrategicTarget { MapName = "Factory", DisplayName = "Factory" });
            try
            {
                arena.StartArena(data);
                // A Russian capture group 200 m from the harbor, whose icon is renamed so its
                // screen lines start with RaiderIcon.
                JVehicle2 raider = JVehicle2.SpawnGroup(site + new Vector3(200f, 0f, 0f), Quaternion.identity, "Raiders", "M60A1", 1, Russia, StrategicMission.Capture);
                raider.Visual.name = "RaiderIcon";

                // 5 strength a second against 10.
                Run(1f);
                string screen = Screen();
                // After 1 s half of the 10 strength is gone, yet the raider's status shows 00%,
                // while the harbor's own label shows the enemy's progress as a percentage.
                Assert.Contains("RaiderIcon/StatusText: Capturing | 00%", screen);
                Assert.Matches("NameText: Harbor \\| Enemy Capturing [0-9]+%", screen);
                Assert.Contains("Supply: 10/20", screen);
                // Two more seconds complete the capture and hand the harbor to Russia.
                Run(2f);
                Assert.Equal("Russia", harbor.Faction.Name);
                Assert.Contains("Harbor</color> has been captured.", Screen());

                // The new owner's spawner pays 5 supply and builds its group in 2 s.
                Run(4f);
                // 10 supply less the group's cost of 5 leaves 5, and one Russian Defend group is
                // active.
                Assert.Equal(5, harbor.Supply);
                Assert.Equal(1, harbor.Groups[0].GetActiveGroupCount());
                Assert.Contains(harbor.Groups[0].SpawnedVehicles, x => x.Target.Faction == "Russia" && x.Mission == StrategicMission.Defend);
                Assert.Contains("Supply: 5/20 | M60A1 x1: 1 / 1", Screen());

                // 5000 damage on each critical building destroys them all; one frame later the
                // target counts as destroyed, its supply is zero and it is shown in red as
                // disabled.
                foreach (var building in harbor.CriticalBuildings)
                    building.GetComponent<Damageable>().ApplyDamageFromImpact(new DamageSource(5000, 100, 0, 0, null, null, building.transform.position, false, "Mk-82"));
                PlayerLoopHost.RunFrames(1);
                Assert.True(harbor.IsTargetDestroyed);
                Assert.Equal(0, harbor.Supply);
                screen = Screen();
                Assert.Contains("<color=#FF4A3D>Harbor</color> has been disabled.", screen);
                Assert.Contains("NameText: Harbor | <color=grey>Disabled</color>", screen);
            }
            finally
            {
                // Puts the shared map back for other tests: stops the arena, despawns and clears
                // the groups, rebuilds the buildings, returns Harbor to USA with 100 strength,
                // sets Factory to Russia, then removes the raider and the other new roots.
                arena.StopArena();
                foreach (GroupSpawner spawner in harbor.Groups)
                    spawner.DespawnAllUnits();
                harbor.Groups.Clear();
                harbor.RestoreOwnedBuildings();
                harbor.SetFaction("USA");
                harbor.Strength = harbor.StrengthMax = 100;
                StrategicTarget2.AllLoadedTargetsByMapName["Factory"].SetFaction("Russia");
                RemoveNewObjectsAround(before, site);
            }
        }
    }
}
