using Falcon.Controls;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Settings;
using Falcon.Startup;
using Falcon.UniversalAircraft;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AircraftTests
    {
        /// <summary>An AV8B at x on the ground (or in the air at height), with the ground and data loaded.</summary>
        internal static UniAircraft Spawn(string name, Vector3 position, Quaternion rotation, bool isAirStart, string aircraft = "AV8B", string faction = "USA")
        {
            SceneBuilder.LoadData();
            SceneBuilder.BuildGround();
            if (!isAirStart)
            {
                position.y = -UniAircraftLoader.GetAircraftData(aircraft).SpawnOffset;
            }

            return UniAircraftLoader.SpawnAircraft(name, aircraft, FactionLoader.GetFactionByName(faction), PilotSkill.Ace, position, rotation, isAirStart);
        }

        internal static void Fly(UniAircraft aircraft, float throttle, float pitch, float seconds, bool flaps = false)
        {
            aircraft.FlightControls = new FlightInput(true) { Throttle = throttle, Pitch = pitch, AreFlapsRequested = flaps };
            PlayerLoopHost.RunFrames(Mathf.RoundToInt(seconds * 60f));
        }

        [Fact]
        public void OnTheRunwayItRestsOnItsWheelsThenTakesOffAndRaisesTheGear()
        {
            UniAircraft aircraft = Spawn("Runway Test", new Vector3(30000f, 0f, 30000f), Quaternion.identity, false);
            Fly(aircraft, 0f, 0f, 1f);
            Assert.True(aircraft.LandingGear.IsWeightOnWheels);
            Assert.InRange(aircraft.FlightStats.Speed, 0f, 1f);

            Fly(aircraft, 1f, 0f, 20f, true);
            Fly(aircraft, 1f, -1f, 3f, true);
            Assert.False(aircraft.LandingGear.IsWeightOnWheels);
            Assert.True(aircraft.FlightStats.AltitudeAGL > 20f, "climbing after rotation");
            Assert.True(aircraft.FlightStats.IndicatedAirspeedKnots > 200f);
            Assert.True(aircraft.Fuel < aircraft.Data.FuelMass);

            aircraft.LandingGear.SetGearLowered(false);
            Fly(aircraft, 1f, 0f, 5f);
            Assert.False(aircraft.LandingGear.IsGearLowered);
            Assert.Equal(0f, aircraft.LandingGear.GearPosition);
            aircraft.LandingGear.SetGearLowered(true);
            Fly(aircraft, 1f, 0f, 5f);
            Assert.Equal(1f, aircraft.LandingGear.GearPosition);
            Object.DestroyImmediate(aircraft.gameObject);
        }

        [Fact]
        public void AHardImpactWithTheGroundDestroysItThroughItsDamageable()
        {
            UniAircraft aircraft = Spawn("Crash Test", new Vector3(-30000f, 300f, 30000f), Quaternion.Euler(60f, 0f, 0f), true);
            bool destroyed = false;
            aircraft.Damage.OnDestroyed.AddListener(() => destroyed = true);
            Fly(aircraft, 1f, 0f, 5f);
            Assert.True(destroyed);
            Assert.True(aircraft == null || aircraft.IsDestroyed);
        }

        [Fact]
        public void PullingHardBlacksOutThePilotOnlyWithGForcesOn()
        {
            UniAircraft full = Spawn("G Full", new Vector3(-30000f, 3000f, -30000f), Quaternion.identity, true);
            UniAircraft off = Spawn("G Off", new Vector3(-31000f, 3000f, -30000f), Quaternion.identity, true);
            GameSettings.Gameplay.GForcesPilot2 = GForcesPilot.Disabled;
            UniAircraft.Player = off;
            off.ApplyGameplaySettings();
            UniAircraft.Player = null;
            full.Rigidbody.velocity = off.Rigidbody.velocity = Vector3.forward * 260f;
            full.FlightControls = off.FlightControls = new FlightInput(true) { Throttle = 1f, Pitch = -1f };
            PlayerLoopHost.RunFrames(300);
            Assert.True(full.FlightStats.PitchGSmooth > 5f);
            Assert.True(full.UniPilot.Blackout > 0.05f);
            Assert.Equal(0f, off.UniPilot.Blackout);
            GameSettings.Gameplay.GForcesPilot2 = GForcesPilot.Full;
            Object.DestroyImmediate(full.gameObject);
            Object.DestroyImmediate(off.gameObject);
        }

        [Fact]
        public void AnAIFlightHoldsItsOrbitAndFormation()
        {
            SceneBuilder.LoadData();
            SceneBuilder.BuildGround();
            var center = new Vector3(60000f, 2000f, 0f);
            var (orbit, path) = MissionFlyPath.CreateOrbitPath(center, 4000f, "TestOrbit");
            UniFlight flight = UniAircraftLoader.SpawnFormation(new FlightSpawn("Test Wing", "AV8B", "Clean", 2, center + Vector3.left * 4000f,
                Quaternion.identity, Stance.Aggressive, ROEData.Fighter, PilotSkill.Veteran, new MissionFlyPath(path)), FactionLoader.GetFactionByName("USA"));
            PlayerLoopHost.RunFrames(60 * 60);
            Assert.False(flight.IsDestroyed);
            Vector3 fromCenter = flight.Lead.transform.position - center;
            Assert.InRange(new Vector2(fromCenter.x, fromCenter.z).magnitude, 2000f, 6000f);
            Assert.InRange(fromCenter.y, -600f, 600f);
            Assert.True(Vector3.Distance(flight.Aircraft[1].transform.position, flight.Lead.transform.position) < 600f);
            flight.Aircraft.ForEach(a => Object.DestroyImmediate(a.gameObject));
            Object.DestroyImmediate(orbit);
        }
    }
}
