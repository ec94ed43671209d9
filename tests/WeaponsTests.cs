/*
 * Flies aircraft in a loaded world and checks weapons from selection to impact: a strike loadout
 * and its bombs, an infrared missile against a locked target and against flares, and the gun
 * against a close target. Spawn loads data and ground before each aircraft. Duel places a shooter
 * and a target at the same height along one axis and flies them under fixed throttle. It locks the
 * target through the player camera and gives the missile two frames to take it. The duels sit at x
 * 80, 90 and 100 km and the bomb runs at z -60 km. Every test removes what it spawned.
 */
using Falcon.Controls;
using Falcon.Startup;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Falcon.Weapons;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WeaponsTests
    {
        /// <summary>An aircraft in the air at the position, with the ground and data loaded.</summary>
        private static UniAircraft Spawn(string name, Vector3 position, Quaternion rotation, string aircraft = "AV8B", string faction = "USA")
        {
            SceneBuilder.LoadData();
            SceneBuilder.BuildGround();
            return UniAircraftLoader.SpawnAircraft(name, aircraft, Falcon.Factions.FactionLoader.GetFactionByName(faction), PilotSkill.Ace, position, rotation, true);
        }

        private static (UniAircraft shooter, UniAircraft target) Duel(float x, float distance, string loadout)
        {
            // The bullet manager singleton is built on first use and reused by later duels.
            if (Bullet2Manager.Instance == null)
            {
                SceneBuilder.BuildBulletManager();
            }

            // Another test may have deleted the pools; this rebuilds them (and does nothing otherwise).
            Bullet2Manager.Instance.InitializeBullets();

            UniAircraft shooter = Spawn("Shooter", new Vector3(x, 1500f, 0f), Quaternion.identity);
            // The target has the same heading and height, distance metres further along z, so it
            // lies straight ahead of the shooter.
            UniAircraft target = Spawn("Bandit", new Vector3(x, 1500f, distance), Quaternion.identity, "MIG21", "Russia");
            shooter.Stores.LoadLoadout(loadout);
            // Both aircraft share one FlightInput object at 80 percent throttle.
            shooter.FlightControls = target.FlightControls = new FlightInput(true) { Throttle = 0.8f };
            PlayerLoopHost.RunFrames(60);
            UniAircraft.Player = shooter;
            shooter.LockTargetInPlayerCameraDirection();
            // The lock must be on the target's Target object, which the missile seeker is later
            // compared with.
            Assert.Equal(target.Target, shooter.Radar.LockedTarget);
            // The player's selected infrared missile takes the locked target; the player is then
            // released so that no flight game's input replaces the controls set here.
            PlayerLoopHost.RunFrames(2);
            // After this point the controls stay the ones set in the duel.
            UniAircraft.Player = null;
            return (shooter, target);
        }

        [Fact]
        public void StrikeLoadoutFillsTheStationsAndABombLeavesACrater()
        {
            UniAircraft aircraft = Spawn("Bomber", new Vector3(0f, 800f, -60000f), Quaternion.identity);
            aircraft.Stores.LoadLoadout("Strike");
            aircraft.FlightControls = new FlightInput(true) { Throttle = 0.8f };
            PlayerLoopHost.RunFrames(10);
            FireControl fireControl = aircraft.FireControl;
            // The Strike loadout must fill six stations while the first selected weapon is still
            // the AIM-9M, and the next one is the Mk-82 with four bombs.
            Assert.Equal(6, aircraft.Stores.StationToLaunchers.Count);
            Assert.Equal("AIM-9M", fireControl.GetSelectedWeaponName());
            fireControl.SelectNextWeapon();
            Assert.Equal("Mk-82", fireControl.GetSelectedWeaponName());
            Assert.Equal(4, fireControl.GetSelectedWeaponCount());

            fireControl.ReleaseWeapon();
            Assert.Equal(3, fireControl.GetSelectedWeaponCount());
            // 900 frames give the bomb fifteen seconds to fall from 800 m; only craters with z
            // below -55000, within 5 km ahead of the release point at -60000, count.
            PlayerLoopHost.RunFrames(60 * 15);
            bool hasCrater = false;
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                hasCrater |= t.name == "Crater Medium" && t.position.z < -55000f;
            }

            Assert.True(hasCrater);
            Object.Destroy(aircraft.gameObject);
        }

        [Fact]
        public void AMk82ReleasedOverATankDestroysIt()
        {
            UniAircraft aircraft = Spawn("Bomber", new Vector3(5000f, 800f, -60000f), Quaternion.identity);
            // The bomb falls about 1.9 km ahead of where it is released, on the tank.
            JVehicle2 tank = JVehicle2.SpawnVehicle("M60A1", Falcon.Factions.FactionLoader.GetFactionByName("Russia"), new Vector3(5000f, 0f, -58125f), Quaternion.identity);
            aircraft.Stores.LoadLoadout("Strike");
            aircraft.FlightControls = new FlightInput(true) { Throttle = 0.8f };
            PlayerLoopHost.RunFrames(10);
            // Selecting the next weapon from the start gives the Mk-82, as the strike test
            // asserts.
            aircraft.FireControl.SelectNextWeapon();
            aircraft.FireControl.ReleaseWeapon();
            PlayerLoopHost.RunFrames(60 * 15);
            Assert.True(tank.Damage.IsDestroyed);
            // The kill must be credited to the Mk-82, not just any damage source.
            Assert.Equal("Mk-82", tank.Damage.MostRecentDamage.Weapon);
            Object.DestroyImmediate(tank.gameObject);
            Object.Destroy(aircraft.gameObject);
        }

        [Fact]
        public void AnInfraredMissileGuidesToItsTargetAndFlaresMakeItLoseIt()
        {
            var (shooter, target) = Duel(80000f, 2500f, "Dogfight");
            // The active weapon's seeker must already hold the locked target before release.
            Munition missile = shooter.FireControl.GetActiveWeapon();
            Assert.Equal(target.Target, missile.Seeker.Target);
            shooter.FireControl.ReleaseWeapon();
            // At 2500 m the missile must destroy the target within ten seconds.
            PlayerLoopHost.RunFrames(60 * 10);
            Assert.True(target.IsDestroyed);
            Assert.Equal("AIM-9M", target.Damage.MostRecentDamage.Weapon);

            var (shooter2, target2) = Duel(90000f, 6000f, "Dogfight");
            missile = shooter2.FireControl.GetActiveWeapon();
            shooter2.FireControl.ReleaseWeapon();
            // Flares start only after release, so the missile leaves with its seeker on the
            // target.
            target2.WeaponControls = new WeaponInput { IsFlareFiring = true };
            PlayerLoopHost.RunFrames(60 * 3);
            Assert.True(missile.Seeker.IsDecoyed);
            // A flare count below the aircraft data's total shows that flares were actually fired.
            Assert.True(target2.Countermeasures.GetFlareCount() < target2.Data.Flares);
            PlayerLoopHost.RunFrames(60 * 10);
            Assert.False(target2.IsDestroyed);
            Remove(shooter, target, shooter2, target2);
        }

        [Fact]
        public void TheGunDamagesATargetAheadWhileAmmoLastsAndTheLockCanBeDropped()
        {
            // At 400 m with the Clean loadout only the gun is used.
            var (shooter, target) = Duel(100000f, 400f, "Clean");
            Gun gun = shooter.FireControl.Gun;
            int ammo = gun.Ammo;
            shooter.WeaponControls = new WeaponInput { IsFiring = true };
            PlayerLoopHost.RunFrames(60);
            Assert.True(gun.Ammo < ammo);
            Assert.True(target.Damage.HitPoints < target.Data.HitPoints);
            // Eight more seconds of continuous fire must empty the gun, with HasAmmo and Ammo
            // agreeing at zero.
            PlayerLoopHost.RunFrames(60 * 8);
            Assert.False(gun.HasAmmo);
            Assert.Equal(0, gun.Ammo);

            // Dropping the lock must clear the radar's locked target.
            shooter.UnlockTarget();
            Assert.Null(shooter.Radar.LockedTarget);
            Remove(shooter, target);
        }

        private static void Remove(params UniAircraft[] aircraft)
        {
            foreach (UniAircraft a in aircraft)
            {
                // Unity's overloaded comparison also skips aircraft whose objects are already
                // destroyed, not only null entries.
                if (a != null)
                {
                    Object.DestroyImmediate(a.gameObject);
                }
            }
        }
    }
}
