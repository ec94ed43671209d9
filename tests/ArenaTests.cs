/*
 * Drives the arena mode one frame at a time through the host and checks its ground war, captures,
 * pilots and rearming. Each test builds the start's objects and starts the mode as a task that
 * stays pending. It then steps frames and sends commands, and asserts on game state and on the
 * text the host writes for the screen. StartArena and Finish bracket every test. StartArena clears
 * leftover axes and waits for the player aircraft. Finish runs in a finally block: it ends sorties
 * until the task completes, destroys what was spawned, resumes play and resets the floating
 * origin. The host's output writer is shared, so each test saves the old one and Finish puts it
 * back.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Falcon;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.Startup;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The arena mode as the start runs it: ground war, captures, pilots, rearm and refuel.
    /// </summary>
    public class ArenaTests
    {
        /// <summary>
        /// Every host command in this class goes through this wrapper. Commands are strings such as
        /// "axis N v", "tap N", "press N", "release N", "click Name" and "screen".
        /// </summary>
        static void X(string command) => PlayerLoopHost.Execute(command);
        /// <summary>
        /// Converts seconds to frames at 60 per second, rounding: Seconds(25f) runs 1500 frames and
        /// Seconds(1f) runs 60.
        /// </summary>
        static void Seconds(float s) => PlayerLoopHost.RunFrames(Mathf.RoundToInt(s * 60f));

        /// <summary>Runs the arena mode on the start's objects, its output into the writer.</summary>
        static UniTask<object> StartArena(StringWriter output)
        {
            // Builds the start's objects fresh for this test. The returned Essentials is what the
            // mode runs on.
            Essentials e = SceneBuilder.BuildEssentials();
            // Routes the host's printed output into the test's writer so that Screen and the
            // sortie results can be read back. Finish restores the caller's writer.
            PlayerLoopHost.Out = output;
            // Axes another test may have left set: stick, throttle, nozzle and brakes.
            foreach (int axis in new[] { 0, 1, 2, 5, 11, 52 })
                X("axis " + axis + " 0");
            // One frame lets the zeroed axes take effect before the mode starts.
            PlayerLoopHost.RunFrames(1);
            // The mode runs as a task that stays Pending across sorties. It is returned so the
            // test can await it or check its status.
            UniTask<object> run = Modes.Run(e, "arena", null);
            // Waits at most 300 frames (5 s) and stops as soon as the player aircraft exists. The
            // assert below fails the test if it never appears.
            for (int i = 0; i < 300 && UniAircraft.Player == null; i++)
                PlayerLoopHost.RunFrames(1);
            Assert.NotNull(UniAircraft.Player);
            return run;
        }

        static string Screen(StringWriter output)
        {
            // Clearing first leaves only this screen dump in the returned text. It also discards
            // anything written before, so a caller that needs earlier output must read it before
            // calling this.
            output.GetStringBuilder().Clear();
            X("screen");
            return output.ToString();
        }

        /// <summary>End Sortie from the rearm dialog when it is open, else from the pause menu.</summary>
        static void EndSortie()
        {
            if (FlightGame.Instance.RearmRefuel.IsOpen)
            {
                X("click EndSortie");
            }
            else
            {
                // The else branch reaches FinishMission through the pause menu. The two frames let
                // that menu open before its button is clicked.
                X("tap 57");
                PlayerLoopHost.RunFrames(2);
                X("click FinishMission");
            }

            // Three frames let the end of the sortie be processed before the caller checks the
            // task or the next sortie.
            PlayerLoopHost.RunFrames(3);
        }

        /// <summary>Ends the arena, removes its vehicles and aircraft (the active ones: prefabs
        /// are inactive) and puts the origin back.</summary>
        static void Finish(UniTask<object> run, TextWriter output)
        {
            // One EndSortie can leave the run Pending with a new sortie started, as the pilot test
            // shows. So sorties are ended repeatedly, at most 12 times, until the task leaves
            // Pending.
            for (int i = 0; i < 12 && run.Status == UniTaskStatus.Pending; i++)
                EndSortie();
            // Destroy is deferred to the end of the frame, so these objects are gone only after
            // the RunFrames(1) below.
            foreach (JVehicle2 vehicle in Object.FindObjectsOfType<JVehicle2>())
                Object.Destroy(vehicle.gameObject);
            foreach (VehicleGroupVisual icon in Object.FindObjectsOfType<VehicleGroupVisual>())
                Object.Destroy(icon.gameObject);
            // Destroying the root removes the aircraft's whole hierarchy, not only the object that
            // holds the component.
            foreach (UniAircraft aircraft in Object.FindObjectsOfType<UniAircraft>())
                Object.Destroy(aircraft.transform.root.gameObject);
            // Clears axis 11 and releases 53, which the rearm test sets and holds, so that a
            // failing test cannot leave them active.
            X("axis 11 0");
            X("release 53");
            // Unpauses the game, since the pause menu path in EndSortie may have been used, so
            // that the next test's frames advance the game.
            GamePause.ResumeGame();
            // The arena keeps the shifted origin after its sorties; the other tests start at zero.
            FlightGame.Instance.FloatingOrigin.ResetOrigin();
            PlayerLoopHost.RunFrames(1);
            // Restores the writer that the test saved before StartArena replaced it.
            PlayerLoopHost.Out = output;
            // Asserted last, after the cleanup, so that a run that never finished still leaves the
            // scene cleared before the test fails.
            Assert.Equal(UniTaskStatus.Succeeded, run.Status);
        }

        [Fact]
        public void SupplyBuildsGroundGroupsThatDriveToEnemyTargets()
        {
            TextWriter old = PlayerLoopHost.Out;
            var output = new StringWriter();
            UniTask<object> run = StartArena(output);
            try
            {
                StrategicTarget2 westBase = StrategicTarget2.AllLoadedTargetsByMapName["WestBase"];
                // The running arena must be the same instance that GameLogic holds, and West Base
                // must take part in it.
                Assert.Same(ArenaGame.Instance, SingletonMonobehaviour<GameLogic>.Instance.ArenaGame);
                Assert.True(ArenaGame.Instance.IsArenaRunning && westBase.IsTargetArenaActive);
                // 25 s (1500 frames) gives the base time to buy groups from its supply.
                Seconds(25f);

                GroupSpawner armor = westBase.Groups.Find(x => x.Data.Name == "West Armor");
                Assert.True(armor.GetActiveGroupCount() >= 1);
                // The bound assumes a starting supply of 20 and at least two armor groups bought.
                // For example, with a Cost of 5, Supply must be 10 or less.
                Assert.True(westBase.Supply <= 20 - 2 * armor.Data.Cost);
                JVehicle2 leader = armor.SpawnedVehicles.Find(x => x.IsGroupLeader());
                StrategicTarget2 goal = leader.StrategicTarget;
                Assert.Equal(Coalition.Red, goal.Coalition);
                // The distance is sampled before and after 5 s. The leader must close in by more
                // than 30 m, which shows that it drives toward its Red goal.
                float distance = Vector3.Distance(leader.transform.position, goal.transform.position);
                Seconds(5f);
                Assert.True(Vector3.Distance(leader.transform.position, goal.transform.position) < distance - 30f);

                // The screen dump must name the group with its vehicle type, its Attack order
                // toward the same goal, and the base's supply label.
                string screen = Screen(output);
                Assert.Contains("West Armor (M60A1)", screen);
                Assert.Contains("Attack | " + goal.DisplayName, screen);
                Assert.Contains("NameText/InfoText: Supply: ", screen);
            }
            finally
            {
                Finish(run, old);
            }
        }

        [Fact]
        public void CaptureGivesTheTargetToTheCapturingSide()
        {
            TextWriter old = PlayerLoopHost.Out;
            var output = new StringWriter();
            UniTask<object> run = StartArena(output);
            // Looked up before the try so that the finally block can hand the factory back.
            StrategicTarget2 factory = StrategicTarget2.AllLoadedTargetsByMapName["Factory"];
            try
            {
                // The factory starts Red, so a capture by the USA must flip it.
                Assert.Equal(Coalition.Red, factory.Coalition);
                JFaction usa = FactionLoader.GetFactionByName("USA");
                // Two single-vehicle USA groups with a Capture mission, placed 300 m on either
                // side of the factory.
                foreach (float x in new[] { -300f, 300f })
                    JVehicle2.SpawnGroup(factory.transform.position + new Vector3(x, 0f, 0f), Quaternion.identity, "Raiders", "M60A1", 1, usa, StrategicMission.Capture);
                Seconds(3f);
                // After 3 s the capture is under way: strength is below its maximum and the label
                // reads Capturing.
                Assert.True(factory.Strength < factory.StrengthMax);
                Assert.Contains("Factory/StrategicTargetVisual(Clone)/NameText: Factory | Capturing", Screen(output));

                // Checks once a second, for at most 30 s, whether the coalition has left Red.
                for (int i = 0; i < 30 && factory.Coalition == Coalition.Red; i++)
                    Seconds(1f);
                Assert.Equal("USA", factory.Faction.Name);
                Assert.Contains("Factory", ArenaGame.Instance.CapturedTargets);
                Assert.Contains("has been captured.", Screen(output));
            }
            finally
            {
                Finish(run, old);
                // Finish does not restore target ownership, so the factory is given back to Russia
                // for later tests.
                factory.SetFaction("Russia");
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task PlayerDeathTakesAPilotAndTheNextSortieFlies()
        {
            TextWriter old = PlayerLoopHost.Out;
            var output = new StringWriter();
            UniTask<object> run = StartArena(output);
            try
            {
                int pilots = ArenaGame.Instance.PilotsAvailable;
                UniAircraft first = UniAircraft.Player;
                // Destroying the player outright must cost one pilot within a second.
                first.Damage.InstantlyDestroy();
                Seconds(1f);
                Assert.Equal(pilots - 1, ArenaGame.Instance.PilotsAvailable);

                // Ending this sortie writes a result with IsPlayerKilled true. The arena keeps
                // running, though, and spawns a fresh, undestroyed player aircraft.
                EndSortie();
                Assert.Contains("\"IsPlayerKilled\": true", output.ToString());
                Assert.Equal(UniTaskStatus.Pending, run.Status);
                Assert.True(UniAircraft.Player != null && UniAircraft.Player != first && !UniAircraft.Player.IsDestroyed);

                // A target the arena leaves out does not count.
                StrategicTarget2.AllLoadedTargetsByMapName["Harbor"].IsTargetArenaActive = false;
                // Harbor is taken out of the arena before the last sortie ends, so the final
                // counts leave it out.
                EndSortie();
                // The second EndSortie completed the task, so awaiting it returns the arena's
                // summary at once.
                var results = (ArenaFlightResults)await run;
                Assert.Equal(pilots - 1, results.PilotsRemaining);
                // With Harbor excluded, one Blue target and two Red targets are counted.
                Assert.Equal((1, 2), (results.BlueTargets, results.RedTargets));
            }
            finally
            {
                Finish(run, old);
            }
        }

        [Fact]
        public void LandingAtAFriendlyAirfieldRearmsThroughTheDialog()
        {
            TextWriter old = PlayerLoopHost.Out;
            var output = new StringWriter();
            UniTask<object> run = StartArena(output);
            try
            {
                // A vertical hop: nozzles down, full throttle, then throttle closed to land.
                UniAircraft aircraft = UniAircraft.Player;
                X("axis 11 1");
                X("tap 111");
                // After 3 s the aircraft must be airborne, with no weight on its wheels.
                Seconds(3f);
                Assert.False(aircraft.LandingGear.IsWeightOnWheels);
                X("tap 110");
                // Waits at most 600 frames (10 s) for touchdown, then one more frame so the
                // touchdown message appears.
                for (int i = 0; i < 600 && !aircraft.LandingGear.IsWeightOnWheels; i++)
                    PlayerLoopHost.RunFrames(1);
                PlayerLoopHost.RunFrames(1);
                Assert.Contains("Touched down at West Base", Screen(output));

                // Input 53 is held for 3 s on the ground. This must leave fuel below full, which
                // the refuel then has to restore.
                X("press 53");
                Seconds(3f);
                X("release 53");
                Assert.True(aircraft.Fuel < aircraft.Data.FuelMass);
                // Tap 71 must open the REARM AND REFUEL dialog with an Air Superiority loadout
                // listed.
                X("tap 71");
                PlayerLoopHost.RunFrames(2);
                string screen = Screen(output);
                Assert.Contains("REARM AND REFUEL", screen);
                Assert.Contains("Loadouts/Air Superiority/Label: Air Superiority", screen);

                // Choosing a loadout must close the dialog and load its weapons (AIM-7M on
                // Station2). It must also refuel to within 1 of FuelMass.
                X("click Air Superiority");
                PlayerLoopHost.RunFrames(2);
                Assert.False(FlightGame.Instance.RearmRefuel.IsOpen);
                Assert.Equal("Air Superiority", aircraft.Stores.LastLoadoutName);
                Assert.Equal("AIM-7M", aircraft.Stores.StationToLaunchers["Station2"].LoadedWeaponName);
                Assert.True(aircraft.Fuel > aircraft.Data.FuelMass - 1f);

                // Reopening the dialog and clicking its EndSortie completes the arena at once. The
                // chosen loadout is then kept as FlightGame's last one.
                X("tap 71");
                PlayerLoopHost.RunFrames(2);
                X("click EndSortie");
                PlayerLoopHost.RunFrames(3);
                Assert.Equal(UniTaskStatus.Succeeded, run.Status);
                Assert.Equal("Air Superiority", FlightGame.Instance.LastLoadout);
            }
            finally
            {
                Finish(run, old);
            }
        }
    }
}
