/*
 * Runs one player sortie at a time: free flight, dogfight, strike or arena. Each Run method
 * replaces the result objects, spawns the player and any AI aircraft or vehicles, and only then
 * calls StartFlight, which reads the spawned aircraft. It then polls once per frame until
 * IsFlightAborted is set by the pause menu or the rearm dialog, and finally despawns the player,
 * calls EndFlight and returns the results. Update feeds input to the aircraft every frame and
 * tracks touch-downs, take-offs and rearm eligibility. Input event handlers are hooked in Start
 * and unhooked in OnDestroy, and they read the shared player aircraft and flags.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Controls;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2.Arena2;
using Falcon.Game2.InstantAction;
using Falcon.Game2.Settings;
using Falcon.Game2.UI;
using Falcon.Targeting;
using Falcon.UI;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.Vehicles;
using Falcon.World;
using UI.Settings;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.Game2
{
    /// <summary>
    /// One instance drives the whole flight layer; other scripts reach it through the static
    /// Instance set in Awake.
    /// </summary>
    public class FlightGame : MonoBehaviour
    {
        /// <summary>
        /// Starts as "Clean", then takes the loadout passed to SpawnPlayerAtPosition or the one
        /// picked in the rearm dialog, whichever came last.
        /// </summary>
        public string LastLoadout { get; private set; } = "Clean";

        /// <summary>
        /// Assigned in Awake, so a second FlightGame in the scene would replace the first one here.
        /// </summary>
        public static FlightGame Instance { get; private set; }

        [Header("References")]
        public PauseMenu PauseMenu;
        public RearmRefuelDialog RearmRefuel;
        public Cameras.FalconCameraController Cameras;
        public FloatingOrigin FloatingOrigin;
        public CockpitSwitchAudio DefaultCockpitAudio;

        [Header("Debug")]
        public string LoadTestScene = "";

        /// <summary>
        /// Built inline but unusable until StartupInput initializes it and hooks its events in
        /// Start.
        /// </summary>
        public PlayerInput PlayerInput = new PlayerInput();
        /// <summary>
        /// Each Run method replaces this object, and the kill log, LogMessage and EndFlight write
        /// into whichever instance is current.
        /// </summary>
        public FlightResults FlightResults = new FlightResults();

        public enum FlightType
        {
            Arena,
            Freeflight,
            Dogfight,
            Strike
        }

        /// <summary>
        /// Set only by StartFlight. Until the first flight it holds the enum's zero value, Arena,
        /// so PlayerCoalition reads ArenaGame.Instance before any sortie has started.
        /// </summary>
        public FlightType Mode { get; private set; }
        /// <summary>
        /// True from StartFlight until a run loop declares an outcome or EndFlight runs. Because
        /// each outcome branch clears it, every outcome message posts only once while the loop
        /// keeps waiting for the player to abort.
        /// </summary>
        public bool IsMissionInProgress { get; private set; }
        /// <summary>
        /// Seconds since the last StartFlight. Before any flight missionStartTime is 0, so this
        /// equals Time.time.
        /// </summary>
        public float FlightTime => Time.time - missionStartTime;
        /// <summary>
        /// Set by the OnDestroyed listener that each Run method adds to the new player aircraft,
        /// and cleared in StartFlight.
        /// </summary>
        public bool IsPlayerKilled = false;
        /// <summary>
        /// The only condition that ends a run loop. It is set when the pause menu returns
        /// FinishMission or the rearm dialog returns EndSortie.
        /// </summary>
        public bool IsFlightAborted = false;
        public bool IsPauseMenuOpen { get; private set; }

        /// <summary>
        /// Wraps the static UniAircraft.Player, so assigning here changes the player seen by every
        /// piece of code that reads UniAircraft.Player.
        /// </summary>
        public UniAircraft PlayerAircraft
        {
            get => UniAircraft.Player;
            set => UniAircraft.Player = value;
        }

        /// <summary>
        /// Only Arena asks ArenaGame for the coalition. The listed instant-action modes and the
        /// fallback all give Blue.
        /// </summary>
        public Coalition PlayerCoalition
        {
            get
            {
                switch (Mode)
                {
                    case FlightType.Freeflight:
                    case FlightType.Strike:
                    case FlightType.Dogfight:
                        return Coalition.Blue;
                    case FlightType.Arena:
                        return ArenaGame.Instance.PlayerCoalition;
                }

                return Coalition.Blue;
            }
        }

        /// <summary>
        /// Replaced at the start of each instant-action run and returned when it completes;
        /// RunArenaFlight leaves it untouched.
        /// </summary>
        public InstantActionResults InstantResults = new InstantActionResults();

        /// <summary>
        /// Starts at float.MinValue, so the first touch-down or take-off always passes the
        /// one-second check: Time.time minus MinValue is far above 1.
        /// </summary>
        private float TouchDownTime = float.MinValue;
        /// <summary>
        /// Flipped by the icon toggle button and reset to visible in EndFlight.
        /// </summary>
        private bool IsArenaStuffVisible = true;
        /// <summary>
        /// Written every frame by CheckIfRearmIsAllowed; null whenever the aircraft is airborne or
        /// away from a friendly airfield.
        /// </summary>
        private Airfield2 LandedAtAirfield = null;
        /// <summary>
        /// Cached every frame in Update. OnSelectNextWeapon reads it to choose between opening the
        /// rearm dialog and cycling weapons.
        /// </summary>
        private bool IsRearmAllowed = false;
        /// <summary>
        /// Makes the pause menu and the pause button ignore input while the rearm dialog is up.
        /// </summary>
        private bool IsRearmMenuOpen = false;
        private bool IsLandedNearAirfield = false;
        /// <summary>
        /// The previous frame's weight-on-wheels value. Update compares it with the current one to
        /// detect a touch-down or a take-off.
        /// </summary>
        private bool IsPlayerOnGround;
        /// <summary>
        /// Holds the button bindings made in StartFlight; EndFlight removes all of them.
        /// </summary>
        private RewiredInputActionList inputActionList = new RewiredInputActionList();
        /// <summary>
        /// Copied every frame while a player exists. After the aircraft is destroyed,
        /// SwitchToDeathCamera still has the last known position and velocity.
        /// </summary>
        private Vector3 playerPosition = Vector3.zero;
        private Vector3 playerVelocity = Vector3.zero;
        private float missionStartTime = 0;

        /// <summary>
        /// Filled through AddDogfightFlight during RunDogfight and cleared both before spawning and
        /// after the results are built.
        /// </summary>
        private List<UniFlight> DogfightBlues = new List<UniFlight>();
        private List<UniFlight> DogfightReds = new List<UniFlight>();

        /// <summary>
        /// Status text shown on the loading screen during each setup phase.
        /// </summary>
        const string LoadingPlayer = "INIT > PLAYER";
        const string LoadingFactions = "INIT > FACTIONS";
        const string LoadingAircraft = "INIT > AIRCRAFT";
        const string LoadingVehicles = "INIT > VEHICLES";

        void Awake()
        {
            // Runs before any Start, so other components can use Instance from their own Start.
            Instance = this;
        }

        private void Start()
        {
            // Hooks input events once for the lifetime of this component, not once per flight.
            StartupInput();
            // A default event struct is passed because the camera switch has the signature of an
            // input callback.
            Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());

            // An empty name means no test scene. The additive load keeps the current scene loaded
            // alongside the new one.
            if (LoadTestScene.Length > 0)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(LoadTestScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }
        }

        // Called once every frame
        private void Update()
        {
            // Between flights there is no player aircraft, so input, rearm and ground tracking all
            // pause.
            if (HasPlayer)
            {
                // Read once so that the input update, the rearm check and the ground transition
                // all see the same value in this frame.
                bool isWeightOnWheels = PlayerAircraft.LandingGear.IsWeightOnWheels;

                // Update player input
                PlayerInput.Update(Time.deltaTime, isWeightOnWheels);
                // Reassigned every frame because SpawnPlayerAtPosition can replace
                // PlayerInput.FlightInput with a new object.
                PlayerAircraft.FlightControls = PlayerInput.FlightInput;
                PlayerAircraft.WeaponControls = PlayerInput.WeaponInput;

                playerPosition = PlayerAircraft.transform.position;
                playerVelocity = PlayerAircraft.Rigidbody.velocity;
                // Must come after the velocity copy, since the check reads playerVelocity. It also
                // sets LandedAtAirfield before OnTouchedDown uses it in the same frame.
                IsRearmAllowed = CheckIfRearmIsAllowed(isWeightOnWheels);

                // React to touch down or take off
                if (isWeightOnWheels && !IsPlayerOnGround)
                {
                    // Fires only on the frame the wheels first carry weight. Later frames on the
                    // ground match IsPlayerOnGround and do nothing.
                    OnTouchedDown();
                }
                else if (!isWeightOnWheels && IsPlayerOnGround)
                {
                    OnTookOff();
                }
            }
        }

        private void OnDestroy()
        {
            // Removes the input handlers added in Start so PlayerInput does not keep calling into
            // a destroyed component.
            ShutdownInput();
        }

        /// <summary>
        /// Uses Unity's overloaded null check, so a destroyed aircraft also counts as no player.
        /// </summary>
        public bool HasPlayer => PlayerAircraft != null;

        /// <summary>
        /// Returns the airfield of the first loaded target that is arena-active, belongs to the
        /// player's coalition, has an airfield and contains the player within its Radius. Example:
        /// with Radius 3000, a player 2500 m from the target's centre matches. When zones overlap,
        /// the order of AllLoadedTarget decides which one wins.
        /// </summary>
        private Airfield2 GetAirfieldPlayerIsAt()
        {
            if (PlayerAircraft == null)
            {
                return null;
            }

            foreach (StrategicTarget2 target in StrategicTarget2.AllLoadedTarget)
            {
                if (target.IsTargetArenaActive && target.Coalition == PlayerCoalition && target.HasAirfield && Vector3.Distance(PlayerAircraft.transform.position, target.transform.position) < target.Radius)
                {
                    return target.Airfield;
                }
            }

            return null;
        }

        private void StartFlight(FlightType mode, StartLocation startLocation)
        {
            // Must run after the player is spawned, because it reads PlayerAircraft.Data and
            // PlayerAircraft.transform.
            Mode = mode;
            // The pause menu is async; Forget starts it without blocking the input callback.
            inputActionList.RegisterButtonJustPressed(_ => { StartPauseMenu().Forget(); }, 57);
            inputActionList.RegisterButtonJustPressed(TogglePauseFromButton, 56); // Always added - hidden input blocking button
            inputActionList.RegisterButtonJustPressed(OnToggleIcons, 124);

            // missionStartTime drives FlightTime and the SecondsElapsed value written by
            // EndFlight.
            IsMissionInProgress = true;
            missionStartTime = Time.time;
            // Paired with the unsubscribe in EndFlight. Skipping EndFlight would leave a stale
            // handler logging kills into later results.
            Damageable.OnAnythingDestroyed += ShowDestroyedMessage;
            RichPresence.SetFlightState(mode.ToString(), PlayerAircraft.Data.DisplayName);
            RichPresence.SetGameState(GameState.Flying);

            // The reset runs after the spawn, so an air start ends up at 0.6 throttle and not the
            // 0.8 set during spawning. Ground starts get zero throttle and flaps requested.
            PlayerInput.Reset();
            PlayerInput.FlightInput.Throttle = startLocation == StartLocation.Air ? 0.6f : 0.0f;
            PlayerInput.FlightInput.AreFlapsRequested = startLocation != StartLocation.Air;

            // Clears landing state from the previous sortie, so a touch-down message cannot name
            // the old airfield.
            LandedAtAirfield = null;
            IsLandedNearAirfield = false;
            // A ground start begins on its wheels, so it posts no "Touched down" on spawning.
            IsPlayerOnGround = startLocation != StartLocation.Air;
            // Left set by an earlier sortie otherwise.
            IsPlayerKilled = IsFlightAborted = false;

            // The floating origin follows the new player aircraft until EndFlight releases it.
            FloatingOrigin.ReferenceObject = PlayerAircraft.transform;
            // Menus and aborts from an earlier flight may have left game input blocked.
            PlayerInput.IsInputBlockedFromGame = false;
            // Clouds are initialized only if a CloudMeshes component exists in the loaded scenes.
            FindObjectOfType<World.CloudMeshes>()?.InitializeClouds();
        }

        /// <summary>
        /// Undoes StartFlight. Instant-action runs pass true to reset the floating origin; the
        /// arena passes false and keeps the current origin.
        /// </summary>
        private void EndFlight(bool resetOrigin)
        {
            // Drops the pause, pause-toggle and icon buttons, so none of them fire between
            // flights.
            inputActionList.UnregisterAllActions();
            PlayerInput.Reset();
            IsMissionInProgress = false;
            // Stored in the FlightResults that the calling Run method returns or completes.
            FlightResults.SecondsElapsed = Time.time - missionStartTime;

            Damageable.OnAnythingDestroyed -= ShowDestroyedMessage;
            // Brings the icons back in case the player hid them during the flight.
            IsArenaStuffVisible = true;
            SetArenaIconsVisible(true);
            FloatingOrigin.ReferenceObject = null;

            if (resetOrigin)
                FloatingOrigin.ResetOrigin();
        }

        void OnToggleIcons(Rewired.InputActionEventData _)
        {
            // Icon toggling is ignored while the pause menu is open.
            if (IsPauseMenuOpen)
            {
                return;
            }

            IsArenaStuffVisible = !IsArenaStuffVisible;
            SetArenaIconsVisible(IsArenaStuffVisible);
        }

        void SetArenaIconsVisible(bool show)
        {
            // Passing true includes inactive objects, which is required to find icons that were
            // hidden earlier and show them again.
            foreach (var visual in FindObjectsOfType<StrategicTarget2Visual>(true))
            {
                visual.gameObject.SetActive(show);
            }

            foreach (var visual in FindObjectsOfType<VehicleGroupVisual>(true))
            {
                visual.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Pauses or resumes without showing a menu, and blocks game input for the whole pause.
        /// </summary>
        private void TogglePauseFromButton(Rewired.InputActionEventData _)
        {
            if (IsPauseMenuOpen || IsRearmMenuOpen)
            {
                // Don't toggle the pause if the pause dialog or the rearm dialog is open.
                return;
            }

            if (GamePause.IsPaused)
            {
                PlayerInput.IsInputBlockedFromGame = false;
                GamePause.ResumeGame();
            }
            else
            {
                PlayerInput.IsInputBlockedFromGame = true;
                GamePause.PauseGame();
            }
        }

        private async UniTaskVoid StartPauseMenu()
        {
            // Both guards stop a second menu from opening over the pause menu or the rearm dialog,
            // since either would pause and resume the game on its own.
            if (IsPauseMenuOpen)
            {
                return;
            }

            if (IsRearmMenuOpen)
            {
                return;
            }

            // Set before awaiting, so any button press during the menu hits the guard above.
            IsPauseMenuOpen = true;
            PlayerInput.IsInputBlockedFromGame = true;
            GamePause.PauseGame();
            TinyCursor.LockState = CursorLockMode.None;

            // Photo mode is stopped so the menu shows over the normal camera; choosing PhotoMode
            // in the menu starts it again.
            if (Cameras.IsPhotoModeActive) Cameras.StopPhotoMode();

            // Strike and Dogfight offer "Abort Sortie" while the outcome is undecided and "End
            // Sortie" once it is decided; the other listed modes always say "End Sortie".
            var finishMissionButton = Mode switch
            {
                FlightType.Freeflight => "End Sortie",
                FlightType.Strike => IsMissionInProgress ? "Abort Sortie" : "End Sortie",
                FlightType.Dogfight => IsMissionInProgress ? "Abort Sortie" : "End Sortie",
                FlightType.Arena => "End Sortie",
                _ => "Abort Sortie",
            };
            var result = await PauseMenu.ShowPauseMenu(finishMissionButton, IsMissionInProgress);

            // Example: choosing FinishMission sets the abort flag, and on the next frame the
            // active run loop despawns the player and exits.
            IsFlightAborted = result == PauseMenu.Result.FinishMission;

            if (result == PauseMenu.Result.PhotoMode)
            {
                Cameras.StartPhotoMode();
            }

            // When aborting, game input stays blocked through the frame in which the run loop
            // despawns the aircraft.
            if (!IsFlightAborted)
            {
                PlayerInput.IsInputBlockedFromGame = false;
            }

            IsPauseMenuOpen = false;

            // After the PhotoMode choice the game stays paused, but the cursor is locked again
            // either way.
            if (result != PauseMenu.Result.PhotoMode)
                GamePause.ResumeGame();

            TinyCursor.LockState = CursorLockMode.Locked;
        }

        /// <summary>
        /// Returns the selected loadout name. When the pause menu is open it returns the current
        /// loadout name and changes nothing. OnSelectNextWeapon discards the returned value, so
        /// LastLoadout is what keeps the choice.
        /// </summary>
        private async UniTask<string> StartRearmRefuelMenu()
        {
            if (IsPauseMenuOpen)
            {
                return PlayerAircraft.Stores.LastLoadoutName;
            }

            IsRearmMenuOpen = true;

            PlayerInput.IsInputBlockedFromGame = true;
            GamePause.PauseGame();
            TinyCursor.LockState = CursorLockMode.None;

            var rearmResult = await RearmRefuel.RunLoadoutSelector(PlayerAircraft);
            // Ending the sortie here works like the pause menu's FinishMission: the run loop sees
            // the flag on its next pass.
            if (rearmResult.Action == RearmRefuelDialog.Action.EndSortie)
            {
                IsFlightAborted = true; // Force end the mission.
            }

            // Forcefully resume.
            GamePause.ResumeGame();
            // Unlock movement.
            PlayerInput.IsInputBlockedFromGame = false;
            // Restore cursor.
            TinyCursor.LockState = CursorLockMode.Locked;

            IsRearmMenuOpen = false;
            // Every completed dialog updates LastLoadout, even when the same loadout is kept.
            LastLoadout = rearmResult.Loadout;

            return rearmResult.Loadout;
        }


        #region Flight Starters

        /// <summary>
        /// Free flight has no win condition. It only records a crash and then waits for the player
        /// to abort.
        /// </summary>
        public async UniTask<InstantActionResults> RunFreeFlight(PlayerSpawnParams playerSpawn, FreeFlightOptions freeFlightOptions, LoadingScreen loadingScreen)
        {
            loadingScreen.SetProgress(1, LoadingPlayer);

            // Fresh result objects, so kills and events from an earlier sortie are not carried
            // over.
            InstantResults = new InstantActionResults();
            FlightResults = new FlightResults();
            InstantResults.StartMission(QuickMissionType.FreeFlight);

            GameMap loadedMap = SingletonMonobehaviour<GameLogic>.Instance.LoadedMap;
            // The player's faction is the loaded map's blue faction.
            JFaction blue = MapLoader.Maps[loadedMap.MapName].GetBlueFaction();

            // Copies the chosen start location and airfield into the spawn parameters, so the
            // caller's object is changed as well.
            playerSpawn.StartLocation = freeFlightOptions.StartLocation;
            playerSpawn.Airfield = freeFlightOptions.Airfield;

            SpawnPlayerAtAirfield(playerSpawn, blue);

            // Called after the spawn, because it acts on the newly created aircraft.
            PlayerAircraft.FireControl.SwitchToNavMode();
            // A new aircraft is spawned on every run, so this listener is never added twice to the
            // same aircraft.
            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;

            });

            // Called only after the spawn and the listener are in place, since it reads the player
            // aircraft.
            StartFlight(FlightType.Freeflight, playerSpawn.StartLocation);
            loadingScreen.Close(true).Forget();

            // Checks run in priority order once per frame. The crash branch clears
            // IsMissionInProgress so it fires once, and then only an abort leaves the loop.
            while (true)
            {
                if (IsPlayerKilled && IsMissionInProgress)
                {
                    FlightResults.IsPlayerKilled = true;
                    FlightResults.IsAircraftLost = true;
                    FlightMessages2.AddMessage("Crashed!", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);
                    IsMissionInProgress = false;
                }
                else if (IsFlightAborted)
                {
                    // The aircraft is null when it has already been destroyed. Example: at 0.94 of
                    // full hit points it counts as damaged; at 0.96 it does not.
                    if (PlayerAircraft != null)
                        FlightResults.IsAircraftDamaged = PlayerAircraft.Damage.HitPointsNormalized < 0.95f;
                    DespawnPlayer();
                    break;
                }

                // One check per frame. The token cancels the wait if this component is destroyed,
                // which ends the run with a cancellation instead of a result.
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }

            // Ends the flight before completing the results, so SecondsElapsed is filled in.
            EndFlight(true);
            InstantResults.CompleteMission(FlightResults);
            return InstantResults;
        }  

        /// <summary>
        /// Returns true for an empty list. If every enemy wing has a count of 0, the enemy side
        /// counts as destroyed on the first frame.
        /// </summary>
        internal static bool AreAllFlightsDestroyed(List<UniFlight> flights)
        {
            bool allDestroyed = true;
            foreach (UniFlight flight in flights)
                allDestroyed &= flight.IsDestroyed;
            
            return allDestroyed;
        }

        /// <summary>
        /// Counts flights, not single aircraft. Example: two destroyed flights out of three returns
        /// 2.
        /// </summary>
        internal static int CountDestroyedFlights(List<UniFlight> flights)
        {
            int destroyedCount = 0;
            foreach (UniFlight flight in flights)
            {
                if (flight.IsDestroyed)
                {
                    destroyedCount++;
                }
            }

            return destroyedCount;
        }

        public async UniTask<InstantActionResults> RunDogfight(PlayerSpawnParams playerSpawn, DogfightOptions dogfightOptions, LoadingScreen loadingScreen)
        {
            InstantResults = new InstantActionResults();
            FlightResults = new FlightResults();
            InstantResults.StartMission(QuickMissionType.Dogfight);

            loadingScreen.SetProgress(1f, LoadingFactions);

            GameMap loadedMap = SingletonMonobehaviour<GameLogic>.Instance.LoadedMap;
            JFaction blue = MapLoader.Maps[loadedMap.MapName].GetBlueFaction();
            JFaction red = MapLoader.Maps[loadedMap.MapName].GetRedFaction();

            DogfightBlues.Clear();
            DogfightReds.Clear();

            // The orbit is centred above the map's dogfight spawn point at the chosen altitude,
            // with a 4000 m radius, and all AI flights follow it.
            Vector3 orbitCenter = loadedMap.DogfightSpawns.transform.position;
            orbitCenter.y = dogfightOptions.AltitudeMeters;
            List<Transform> orbitPath = MissionFlyPath.CreateOrbitPath(orbitCenter, 4000f, "DogfightPath").Item2;

            loadingScreen.SetProgress(1f, LoadingAircraft);
            // The spawns are configured first, because the local spawn functions below read
            // BlueAnchor and RedAnchor.
            loadedMap.DogfightSpawns.SetSituationForBlue(dogfightOptions.Situation);
            loadedMap.DogfightSpawns.SetDogfightSeparation(dogfightOptions.SeparationMeters);
            loadedMap.DogfightSpawns.SetDogfightAltitude(dogfightOptions.AltitudeMeters);

            // The player's flight goes into DogfightBlues, so the mission fails only when the
            // player's flight and every allied flight are all destroyed.
            SpawnPlayerFlight(loadedMap.DogfightSpawns, blue);
            SpawnAIFlights(loadedMap.DogfightSpawns, orbitPath, blue, red);

            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;
            });

            loadingScreen.SetProgress(1f, LoadingPlayer);
            StartFlight(FlightType.Dogfight, playerSpawn.StartLocation);
            loadingScreen.Close(true).Forget();

            // Only one branch runs per frame, and each outcome clears IsMissionInProgress, so the
            // first outcome reached is the only one announced.
            while (true)
            {
                if (IsPlayerKilled && IsMissionInProgress)
                {
                    FlightResults.IsPlayerKilled = true;
                    FlightResults.IsAircraftLost = true;
                    FlightMessages2.AddMessage("<b>Shot down!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);
                    IsMissionInProgress = false;
                }
                else if (IsFlightAborted)
                {
                    if (PlayerAircraft != null)
                        FlightResults.IsAircraftDamaged = PlayerAircraft.Damage.HitPointsNormalized < 0.95f;
                    // Abort may come after a shot-down, so the loss flags are copied from
                    // IsPlayerKilled here.
                    FlightResults.IsPlayerKilled = FlightResults.IsAircraftLost = IsPlayerKilled;
                    DespawnPlayer();
                    break;
                }
                else if (AreAllFlightsDestroyed(DogfightBlues) && IsMissionInProgress)
                {
                    FlightMessages2.AddMessage("<b>MISSION FAILED!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("All allied aircraft destroyed!.", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);
                    IsMissionInProgress = false;
                }
                else if (AreAllFlightsDestroyed(DogfightReds) && IsMissionInProgress)
                {
                    FlightMessages2.AddMessage("<b>MISSION COMPLETE!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("All enemy aircraft destroyed!", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);
                    IsMissionInProgress = false;
                }

                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }

            EndFlight(true);
            // Win requires the player alive and every red flight destroyed. Example: three red
            // flights, all destroyed, player alive gives (true, 3, 3).
            InstantResults.Dogfight = new DogfightResults(!IsPlayerKilled && CountDestroyedFlights(DogfightReds) == DogfightReds.Count, DogfightReds.Count, CountDestroyedFlights(DogfightReds));
            InstantResults.CompleteMission(FlightResults);
            // Cleared so the finished sortie's flights are not kept between runs.
            DogfightBlues.Clear();
            DogfightReds.Clear();
            return InstantResults;

            // Local functions share dogfightOptions and playerSpawn with the enclosing method.
            void SpawnPlayerFlight(QuickMissionPlaneSpawns positions, JFaction faction)
            {
                // Places the player 300 m behind the blue anchor in its local space and 50 m below
                // the AI altitude.
                Vector3 position = positions.BlueAnchor.TransformPoint(-Vector3.forward * 300f);
                position.y = dogfightOptions.AltitudeMeters - 50f;
                string instantActionLoadoutName = GetInstantActionLoadoutName(dogfightOptions.Loadout);
                // The dogfight loadout option is used here in place of playerSpawn.LoadoutName,
                // with an airborne spawn.
                UniFlight flight = SpawnPlayerAtPosition(playerSpawn.PlayerAircraftName, position, positions.BlueAnchor.rotation, instantActionLoadoutName, false, faction);
                AddDogfightFlight(flight);
            }

            // Flights of any coalition other than Blue or Red are not tracked for win or loss.
            void AddDogfightFlight(UniFlight flight)
            {
                if (flight.Coalition == Coalition.Blue)
                    DogfightBlues.Add(flight);
                else
                {
                    if (flight.Coalition == Coalition.Red)
                        DogfightReds.Add(flight);
                }
            }

            // Factions are loaded before the wings are spawned. Each side gets four wing slots at
            // the same offsets in its own anchor's local space: lateral -200, -1000, 800 and 1800
            // m, all 200 m forward.
            void SpawnAIFlights(QuickMissionPlaneSpawns positions, List<Transform> path, JFaction blueFaction, JFaction redFaction)
            {
                FactionLoader.LoadFactionsSafe();
                Transform blueAnchor = positions.BlueAnchor;
                Transform redAnchor = positions.RedAnchor;
                SpawnDogfightWing(blueAnchor, path, new Vector3(-200f, 0f, 200f), dogfightOptions.AlliedWing1, blueFaction);
                SpawnDogfightWing(blueAnchor, path, new Vector3(-1000f, 0f, 200f), dogfightOptions.AlliedWing2, blueFaction);
                SpawnDogfightWing(blueAnchor, path, new Vector3(800f, 0f, 200f), dogfightOptions.AlliedWing3, blueFaction);
                SpawnDogfightWing(blueAnchor, path, new Vector3(1800f, 0f, 200f), dogfightOptions.AlliedWing4, blueFaction);
                SpawnDogfightWing(redAnchor, path, new Vector3(-200f, 0f, 200f), dogfightOptions.EnemyWing1, redFaction);
                SpawnDogfightWing(redAnchor, path, new Vector3(-1000f, 0f, 200f), dogfightOptions.EnemyWing2, redFaction);
                SpawnDogfightWing(redAnchor, path, new Vector3(800f, 0f, 200f), dogfightOptions.EnemyWing3, redFaction);
                SpawnDogfightWing(redAnchor, path, new Vector3(1800f, 0f, 200f), dogfightOptions.EnemyWing4, redFaction);
            }

            // A wing with a count of 0 is skipped and is never added to the win or loss lists.
            void SpawnDogfightWing(Transform anchor, List<Transform> path, Vector3 offset, QuickMissionWing wing, JFaction faction)
            {
                if (wing.Count == 0)
                {
                    return;
                }

                Vector3 position = anchor.TransformPoint(offset);
                // Every AI wing flies at exactly the chosen altitude, while the player starts 50 m
                // lower.
                position.y = dogfightOptions.AltitudeMeters;
                string instantActionLoadoutName = GetInstantActionLoadoutName(dogfightOptions.Loadout);
                // Uses a generic red or blue flight name based on the faction's coalition,
                // aggressive stance and fighter rules of engagement, and sends the formation along
                // the shared orbit path.
                UniFlight flight = UniAircraftLoader.SpawnFormation(new FlightSpawn(faction.Coalition == Coalition.Red ? FlightSpawn.GetGenericRedName() : FlightSpawn.GetGenericBlueName(), wing.UnitName, instantActionLoadoutName, wing.Count, position, anchor.rotation, Stance.Aggressive, ROEData.Fighter, wing.Skill, new MissionFlyPath(path)), faction);

                AddDogfightFlight(flight);
            }
        }

        /// <summary>
        /// Same as the dogfight wing spawner, but with the fixed "Strike" loadout and without
        /// tracking the flight for any outcome.
        /// </summary>
        internal static void SpawnStrikeMissionWing(Vector3 position, Quaternion rotation, QuickMissionWing wing, JFaction faction, List<Transform> patrolPath)
        {
            if (wing.Count == 0)
            {
                return;
            }

            UniAircraftLoader.SpawnFormation(new FlightSpawn(faction.Coalition == Coalition.Red ? FlightSpawn.GetGenericRedName() : FlightSpawn.GetGenericBlueName(), wing.UnitName, "Strike", wing.Count, position, rotation, Stance.Aggressive, ROEData.Fighter, wing.Skill, new MissionFlyPath(patrolPath)), faction);
        }

        /// <summary>
        /// The arena has no per-frame outcome loop. It waits only for an abort and then converts
        /// the aircraft's state into results.
        /// </summary>
        public async UniTask<FlightResults> RunArenaFlight(PlayerSpawnParams playerSpawn, string spawnLocation)
        {
            FlightResults = new FlightResults();

            IsFlightAborted = false;

            // The incoming Airfield holds a target's map name. It is replaced with the airfield
            // object's name, which SpawnPlayerAtAirfield then looks up.
            var airfield = StrategicTarget2.AllLoadedTargetsByMapName[playerSpawn.Airfield];
            playerSpawn.Airfield = airfield.Airfield.name;

            SpawnPlayerAtAirfield(playerSpawn, FactionLoader.GetFactionByName(playerSpawn.Faction));
            StartFlight(FlightType.Arena, playerSpawn.StartLocation);

            // Every death of the player's aircraft uses up one arena pilot.
            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;

                if (IsPlayerKilled)
                {
                    ArenaGame.Instance.PilotsAvailable--;
                }
            });

            // Checks the flag once per Update and stops waiting if this component is destroyed.
            await UniTask.WaitUntil(() => IsFlightAborted, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            // Unity's == treats a destroyed aircraft as null, so a null here means the aircraft
            // was lost; a wreck not yet removed was lost too.
            if (PlayerAircraft == null || IsPlayerKilled)
            {
                FlightResults.IsAircraftLost = true;
                FlightResults.IsPlayerKilled = true;
            }
            else if (PlayerAircraft != null && PlayerAircraft.Damage.HitPointsNormalized < 0.9f)
            {
                FlightResults.IsAircraftDamaged = true;
            }

            // The camera is moved to free flight before the aircraft is destroyed, so it is not
            // left attached to a removed object.
            Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
            DespawnPlayer();
            // false keeps the floating origin where it is for the arena.
            EndFlight(false);

            return FlightResults;
        }

        public async UniTask<InstantActionResults> RunStrike(PlayerSpawnParams playerSpawn, StrikeOptions strikeOptions, LoadingScreen loadingScreen)
        {
            InstantResults = new InstantActionResults();
            FlightResults = new FlightResults();
            InstantResults.StartMission(QuickMissionType.Strike);

            // Generate data.
            loadingScreen.SetProgress(1, LoadingFactions);

            var loadedMap = SingletonMonobehaviour<GameLogic>.Instance.LoadedMap;
            var blue = strikeOptions.Blufor;
            var red = strikeOptions.Redfor;
            // The target is found by name, handed to the red faction, opened for attack and
            // activated; its supply values are set to -1.
            var missionTarget = StrategicTarget2.AllLoadedTargetsByMapName[strikeOptions.Target.Name];
            missionTarget.SetFaction(strikeOptions.Redfor.Name);
            missionTarget.SetCriticalBuildingsTargetable(true);
            missionTarget.IsTargetArenaActive = true;
            missionTarget.SupplyMax = -1;
            missionTarget.Supply = -1;

            // Builds blue and red spawn frames around the target in a neutral situation, with the
            // start distance converted from nautical miles to meters.
            var anchors = QuickMissionPlaneSpawns.GetBothDogfightAnchors(missionTarget.transform.position, missionTarget.transform.rotation, DogfightSituation.Neutral, 1000f, strikeOptions.StartDistanceMiles * Units.NauticalMilesToMeters);
            var blueAnchor = anchors.Item1;
            var redAnchor = anchors.Item2;

            // Blue flight.
            SpawnPlayerAtPosition(playerSpawn.PlayerAircraftName,
                blueAnchor.MultiplyPoint(new Vector3(0, -100, -250)), blueAnchor.rotation,
                "Strike", false, blue);

            // Vehicles.
            loadingScreen.SetProgress(1, LoadingVehicles);
            // Up to three enemy ground formations, placed relative to the target. Example with
            // Radius 400: slot 0 at (0, 0, 400), slot 1 at (-400, 0, 300), slot 2 at (400, 0,
            // 300). Empty names are skipped.
            for (int wingIndex = 0; wingIndex < 3; wingIndex++)
            {
                if (strikeOptions.EnemyFormations[wingIndex].Length == 0)
                {
                    continue;
                }

                Vector3 spawnPos;
                switch (wingIndex)
                {
                    case 0:
                        spawnPos = missionTarget.transform.TransformPoint(0, 0, missionTarget.Radius);
                        break;
                    case 1:
                        spawnPos = missionTarget.transform.TransformPoint(-missionTarget.Radius, 0, missionTarget.Radius * 0.75f);
                        break;
                    case 2:
                        spawnPos = missionTarget.transform.TransformPoint(missionTarget.Radius, 0, missionTarget.Radius * 0.75f);
                        break;
                    default:
                        spawnPos = missionTarget.transform.TransformPoint(0, 0, -missionTarget.Radius * 0.75f);
                        break;
                }

                Formation formation = red.GetFormationByName(strikeOptions.EnemyFormations[wingIndex]);
                // Enemy formations face along the target's rotation and are given no strategic
                // mission.
                JVehicle2.SpawnVehicleFormation(formation.ShortName, formation.Groups, red, spawnPos, missionTarget.transform.rotation, StrategicMission.None);
            }

            // Friendly formations start 5000 to 5200 m along the target's forward axis, face back
            // toward it, and are given the Attack mission.
            for (int wingIndex = 0; wingIndex < 3; wingIndex++)
            {
                if (strikeOptions.FriendlyFormations[wingIndex].Length == 0)
                {
                    continue;
                }

                Vector3 spawnPos;
                switch (wingIndex)
                {
                    case 0:
                        spawnPos = missionTarget.transform.TransformPoint(0, 0, 5000f);
                        break;
                    case 1:
                        spawnPos = missionTarget.transform.TransformPoint(-1000f, 0, 5200f);
                        break;
                    case 2:
                        spawnPos = missionTarget.transform.TransformPoint(1000f, 0, 5200f);
                        break;
                    default:
                        spawnPos = missionTarget.transform.TransformPoint(0, 0, 5800f);
                        break;
                }

                Formation formation = blue.GetFormationByName(strikeOptions.FriendlyFormations[wingIndex]);
                JVehicle2.SpawnVehicleFormation(formation.ShortName, formation.Groups, blue, spawnPos, Quaternion.LookRotation(-missionTarget.transform.forward, Vector3.up), StrategicMission.Attack);
            }

            // AI Flights.
            loadingScreen.SetProgress(1, LoadingAircraft);
            // The orbit is centred on the target at the height of the blue anchor's origin.
            var orbitCenter = missionTarget.transform.position;
            orbitCenter.y = blueAnchor.MultiplyPoint(Vector3.zero).y;
            var orbitPath = MissionFlyPath.CreateOrbitPath(orbitCenter, 4000f, "StrikeTarget").Item2;

            // Two allied and two enemy wings use the first two dogfight offsets, measured in their
            // own side's anchor frame.
            SpawnStrikeMissionWing(blueAnchor.MultiplyPoint(new Vector3(-200f, 0f, 200f)), blueAnchor.rotation, strikeOptions.AlliedWing1, blue, orbitPath);
            SpawnStrikeMissionWing(blueAnchor.MultiplyPoint(new Vector3(-1000f, 0f, 200f)), blueAnchor.rotation, strikeOptions.AlliedWing2, blue, orbitPath);

            SpawnStrikeMissionWing(redAnchor.MultiplyPoint(new Vector3(-200f, 0f, 200f)), redAnchor.rotation, strikeOptions.EnemyWing1, red, orbitPath);
            SpawnStrikeMissionWing(redAnchor.MultiplyPoint(new Vector3(-1000f, 0f, 200f)), redAnchor.rotation, strikeOptions.EnemyWing2, red, orbitPath);

            // Player init.
            loadingScreen.SetProgress(1, LoadingPlayer);

            // A captured local that the handler below sets and the run loop reads.
            bool isMissionTargetDestroyed = false;
            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;
            });

            // Removed from the target after the run loop, so handlers do not pile up across strikes.
            System.Action<StrategicTarget2> onTargetDestroyed = _ =>
            {
                // A target destroyed after the player is shot down does not count, because the
                // shot-down branch has already cleared IsMissionInProgress.
                if (IsMissionInProgress)
                {
                    isMissionTargetDestroyed = true;
                }
            };
            missionTarget.OnAllCriticalBuildingsDestroyed += onTargetDestroyed;

            // Start.
            StartFlight(FlightType.Strike, playerSpawn.StartLocation);
            loadingScreen.Close(true).Forget();

            // Same priority as the other loops: shot down, then abort, then target destroyed.
            while (true)
            {
                if (IsPlayerKilled && IsMissionInProgress)
                {
                    FlightResults.IsPlayerKilled = true;
                    FlightResults.IsAircraftLost = true;
                    FlightMessages2.AddMessage("<b>Shot down!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);
                    IsMissionInProgress = false;
                }
                else if (IsFlightAborted)
                {
                    if (PlayerAircraft != null)
                        FlightResults.IsAircraftDamaged = PlayerAircraft.Damage.HitPointsNormalized < 0.95f;
                    FlightResults.IsPlayerKilled = FlightResults.IsAircraftLost = IsPlayerKilled;
                    DespawnPlayer();
                    break;
                }
                else if (isMissionTargetDestroyed && IsMissionInProgress)
                {
                    FlightMessages2.AddMessage("<b>MISSION COMPLETE!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);
                    IsMissionInProgress = false;
                }

                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }

            // Returns the target to inactive and untargetable for whatever runs next on this map.
            missionTarget.OnAllCriticalBuildingsDestroyed -= onTargetDestroyed;
            missionTarget.SetCriticalBuildingsTargetable(false);
            missionTarget.IsTargetArenaActive = false;

            EndFlight(true);
            // Success needs the player alive and the target destroyed, with the critical-building
            // counts read after the run. Example: 5 of 5 destroyed with the player alive gives (5,
            // 5, true).
            InstantResults.Strike = new StrikeResults(missionTarget.GetCriticalTargetCount(), missionTarget.GetCriticalTargetDestroyedCount(), !IsPlayerKilled & isMissionTargetDestroyed);
            InstantResults.CompleteMission(FlightResults);
            return InstantResults;
        }

        #endregion Flight Starters

        #region Aircraft Spawning

        /// <summary>
        /// Start locations other than Air, Runway or Ramp spawn nothing.
        /// </summary>
        public void SpawnPlayerAtAirfield(PlayerSpawnParams playerParams, JFaction faction)
        {
            var airfield = SingletonMonobehaviour<GameLogic>.Instance.LoadedMap.GetAirfieldByMapName(playerParams.Airfield);

            switch (playerParams.StartLocation)
            {
                case StartLocation.Air:
                    {
                        (Vector3 position, Quaternion rot) = airfield.GetRunwaySpawn();
                        // The altitude is taken before the position is moved 2000 m back along the
                        // runway heading, so the aircraft ends up 300 m above the runway spawn
                        // point.
                        float alt = position.y + 300;
                        position -= rot * Vector3.forward * 2000f;
                        position.y = alt;

                        SpawnPlayerAtPosition(playerParams.PlayerAircraftName, position, rot, playerParams.LoadoutName, false, faction);
                    }
                    break;
                case StartLocation.Runway:
                    {
                        (Vector3 position, Quaternion rot) = airfield.GetRunwaySpawn();
                        // Runway and ramp starts are grounded, which snaps the aircraft to the
                        // terrain and pitches it onto its gear.
                        SpawnPlayerAtPosition(playerParams.PlayerAircraftName, position, rot, playerParams.LoadoutName, true, faction);
                    }
                    break;
                case StartLocation.Ramp:
                    {
                        (Vector3 position, Quaternion rot) = airfield.GetRampSpawn();

                        SpawnPlayerAtPosition(playerParams.PlayerAircraftName, position, rot, playerParams.LoadoutName, true, faction);
                    }
                    break;
            }
        }

        /// <summary>
        /// Spawns a player at a given position.
        /// </summary>
        public UniFlight SpawnPlayerAtPosition(string aircraftName, Vector3 position, Quaternion rotation, string loadout, bool isGrounded, JFaction faction, int count = 1)
        {
            // An unknown aircraft name returns null before anything in the game changes.
            UniAircraftData data = UniAircraftLoader.GetAircraftData(aircraftName);
            if (data == null)
            {
                return null;
            }

            Vector3 spawnPosition = position;
            // Grounded spawns take the terrain height and lower it by the aircraft's SpawnOffset.
            if (isGrounded)
            {
                spawnPosition.y = TerrainTools.GetTerrainHeightAtPosition(spawnPosition);
                spawnPosition.y -= data.SpawnOffset;
            }

            // Spawn the player.
            UniFlight playerFlight = null;
            UniAircraft aircraft = null;
            if (count == 1)
            {
                playerFlight = new UniFlight(GameSettings.Player.WingName, Stance.Defensive, ROEData.Attacker);
                // The aircraft is named from the player's wing name with index 1 and the player's
                // name in brackets, with Ace skill. The last argument is true only for airborne
                // spawns.
                aircraft = UniAircraftLoader.SpawnAircraft(GameSettings.Player.WingName + " 1 (" + GameSettings.Player.SteamName + ")", aircraftName, faction, PilotSkill.Ace, spawnPosition, rotation, !isGrounded);
                aircraft.Stores.LoadLoadout(loadout);
                LastLoadout = loadout;
            }
            playerFlight.AddAircraft(aircraft);

            // The aircraft becomes the player before the new flight input is created.
            SetNewPlayerAircraft(aircraft);
            // Replaces the input object. Update hands the new object to the aircraft on the next
            // frame.
            PlayerInput.FlightInput = new FlightInput(true);
            PlayerInput.FlightInput.Throttle = isGrounded ? 0.0f : 0.8f;

            if (isGrounded)
            {
                // Pitches the aircraft about its local right axis by the negative SpawnRotation
                // and clears its velocity, so it settles on the ground at rest.
                PlayerAircraft.transform.Rotate(Vector3.right * -data.SpawnRotation, Space.Self);
                PlayerAircraft.Rigidbody.velocity = Vector3.zero;
            }

            return playerFlight;
        }

        /// <summary>
        /// The player pointer is switched first, then both the old and the new aircraft reapply
        /// their gameplay settings, and the cameras follow the new one.
        /// </summary>
        public void SetNewPlayerAircraft(UniAircraft newPlayer)
        {
            var oldAircraft = UniAircraft.Player;
            PlayerAircraft = newPlayer;

            if (oldAircraft != null)
            {
                oldAircraft.ApplyGameplaySettings();
            }

            PlayerAircraft.ApplyGameplaySettings();
            Cameras.SetNewOwnship(PlayerAircraft);
        }

        void OnTookOff()
        {
            IsPlayerOnGround = false;

            // Skips the message when take-off comes less than one second after the last
            // touch-down. Example: touch-down at 10.0 s and lift-off at 10.4 s post nothing, so
            // short bounces stay quiet.
            if ((Time.time - TouchDownTime) > 1f)
            {
                FlightMessages2.AddMessage("Took off", FlightMessageType.Flight, 5);
            }
        }

        void OnTouchedDown()
        {
            IsPlayerOnGround = true;

            // Compared with the previous touch-down before TouchDownTime is updated. Example: a
            // second contact 0.5 s after the first posts no message.
            if ((Time.time - TouchDownTime) > 1f)
            {
                if (IsLandedNearAirfield)
                {
                    // LandedAtAirfield was set by CheckIfRearmIsAllowed earlier in the same
                    // Update.
                    FlightMessages2.AddMessage("Touched down at " + LandedAtAirfield.DisplayName, FlightMessageType.Flight, 5);
                } 
                else
                {
                    FlightMessages2.AddMessage("Touched down", FlightMessageType.Flight, 5);
                }
            }

            TouchDownTime = Time.time;
        }

        /// <summary>
        /// Unity destroys the object later in the frame, but the pointer is cleared at once so
        /// HasPlayer is already false.
        /// </summary>
        public void DespawnPlayer()
        {
            if (PlayerAircraft != null)
                Destroy(PlayerAircraft.gameObject);
            PlayerAircraft = null;
        }

        #endregion Aircraft Spawning

        /// <summary>
        /// Any value not listed falls through to the default, the "Clean" loadout.
        /// </summary>
        private string GetInstantActionLoadoutName(DogfightLoadouts loadouts)
        {
            switch (loadouts)
            {
                default:
                case DogfightLoadouts.GunsOnly: return "Clean";
                case DogfightLoadouts.Dogfight: return "Dogfight";
                case DogfightLoadouts.AirSuperiority: return "Air Superiority";
            }
        }

        #region Public Interface

        /// <summary>
        /// Returns the value cached in the last Update, not a fresh check.
        /// </summary>
        public bool GetIsLandedAtAirfield()
        {
            return IsLandedNearAirfield;
        }

        public bool GetIsRearmAllowed()
        {
            return IsRearmAllowed;
        }

        /// <summary>
        /// Checks to see if the player aircraft is allowed to re-arm based on
        /// weight on wheels, speed, throttle position, and proximity to a base.
        /// </summary>
        private bool CheckIfRearmIsAllowed(bool isWeightOnWheels)
        {
            /*
             * Rearm is allowed if:
             * WoW = true
             * at or near a airfield that the player's faction owns
             * Velocity < 1m/s
             * Throttle = 0
             */
            bool canRearm = false;

            // Example: on its wheels at a friendly airfield, moving 0.5 m/s with throttle 0.02,
            // rearm is allowed. At 1.2 m/s it is not, but the aircraft still counts as landed at
            // that airfield.
            if (isWeightOnWheels)
            {
                Airfield2 airfield = GetAirfieldPlayerIsAt();
                if (airfield != null)
                {
                    LandedAtAirfield = airfield;
                    IsLandedNearAirfield = true;
                    canRearm = IsLandedNearAirfield && playerVelocity.magnitude < 1.0f && PlayerInput.FlightInput.ThrottleSafe < 0.05f;
                }
                else
                {
                    LandedAtAirfield = null;
                    IsLandedNearAirfield = false;
                }
            }
            else
            {
                LandedAtAirfield = null;
                IsLandedNearAirfield = false;
            }

            return canRearm;
        }

        #endregion Public Interface

        /// <summary>
        /// Aims a free camera at the predicted crash point: half a second ahead of the last known
        /// position and never below the terrain.
        /// </summary>
        private void SwitchToDeathCamera()
        {
            Vector3 crashPos = playerPosition + playerVelocity * 0.5f;
            crashPos.y = Mathf.Max(TerrainTools.GetTerrainHeightAtPosition(crashPos), crashPos.y);

            Vector3 offset = Random.onUnitSphere;
            // The vertical part of the random direction is clamped before it is rescaled to 500 m.
            // Example: (0.6, 0.8, 0) becomes (0.6, 0.2, 0), then about (474, 158, 0).
            offset.y = Mathf.Clamp(offset.y, -0.2f, 0.2f);
            offset = offset.normalized * 500f;

            Vector3 pos = crashPos + offset;
            // Keeps the camera at least 100 m above the terrain under it.
            pos.y = Mathf.Max(TerrainTools.GetTerrainHeightAtPosition(pos) + 100f, pos.y);

            Quaternion rot = Quaternion.LookRotation((crashPos - pos).normalized, Vector3.up);

            Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
            Cameras.SetFreeCameraPosition(pos, rot);
        }

        /// <summary>
        /// Turns each destruction into a colour-coded log line and, when a culprit exists, a kill
        /// entry in FlightResults. Destructions with no culprit are logged as crashes and not
        /// recorded.
        /// </summary>
        private void ShowDestroyedMessage(DestroyedEvent destroyedEvent)
        {
            Damageable destroyed = destroyedEvent.Destroyed;
            var culprit = destroyed.MostRecentDamage.SourceTarget;

            // We don't need to see a bunch of crashing microbots.
            if (destroyed.SuppressGlobalMessages && destroyed.Target != null && destroyed.Target.IsImportant == false)
            {
                return;
            }

            // The player is the culprit when the last damage source is the player aircraft's
            // Target.
            bool isPlayerCulprit = PlayerAircraft != null && culprit == PlayerAircraft.Target;
            bool isCulpritFriendly = culprit != null && culprit.Coalition == PlayerCoalition;

            // Falls back to white when the victim or the culprit has no faction to take a colour
            // from.
            string victimColor = destroyed.Target != null ? FactionLoader.GetFactionColorString(destroyed.Target.Faction) : ColorUtility.ToHtmlStringRGB(Color.white);
            string villainColor = culprit != null ? FactionLoader.GetFactionColorString(culprit.Faction) : ColorUtility.ToHtmlStringRGB(Color.white);

            if (culprit == null)
            {
                LogMessage($"<color=#{victimColor}>{destroyed.name}</color> crashed.");
                return;
            }

            // A kill by the player is always logged with the Player owner, whatever the victim's
            // coalition.
            if (isPlayerCulprit)
            {
                LogMessage($"<color=#{villainColor}>{culprit.name}</color> [{destroyed.MostRecentDamage.Weapon}] <color=#{victimColor}>{destroyed.name}</color>");
                FlightResults.AddDestroyedTarget(destroyed.name, destroyed.TargetType, FlightResults.KillLogOwner.Player);
                return;
            }

            if (PlayerAircraft != null && destroyedEvent.Destroyed == PlayerAircraft.Damage)
            {
                LogMessage($"<color=#{villainColor}>{culprit.name}</color> [{destroyed.MostRecentDamage.Weapon}] <color=#{victimColor}>{destroyed.name}</color>");
                // Kills by others are filed as Ally or Enemy, depending on whether the culprit
                // shares the player's coalition.
                FlightResults.AddDestroyedTarget(destroyed.name, destroyed.TargetType, isCulpritFriendly ? FlightResults.KillLogOwner.Ally : FlightResults.KillLogOwner.Enemy);
                return;
            }

            LogMessage($"<color=#{villainColor}>{culprit.name}</color> [{destroyed.MostRecentDamage.Weapon}] <color=#{victimColor}>{destroyed.name}</color>");
            FlightResults.AddDestroyedTarget(destroyed.name, destroyed.TargetType,isCulpritFriendly ? FlightResults.KillLogOwner.Ally : FlightResults.KillLogOwner.Enemy);
        }

        #region Flight Events and Inputs

        /// <summary>
        /// Input exists between flights, so every handler below returns early when there is no
        /// player aircraft.
        /// </summary>
        private void StartupInput()
        {
            PlayerInput.InitializeInput(DefaultCockpitAudio);

            PlayerInput.OnGearToggled += OnGearToggled;
            PlayerInput.WeaponInput.OnWeaponReleased += OnWeaponReleased;
            PlayerInput.WeaponInput.OnSelectNextWeapon += OnSelectNextWeapon;
            PlayerInput.WeaponInput.OnSelectPreviousWeapon += OnSelectPreviousWeapon;
            PlayerInput.WeaponInput.OnSelectNav += OnSelectNavMode;
            PlayerInput.WeaponInput.OnLockFront += OnLockFront;
            PlayerInput.WeaponInput.OnUnlock += OnUnlock;
        }

        /// <summary>
        /// Removes exactly the handlers added in StartupInput, then shuts input down.
        /// </summary>
        private void ShutdownInput()
        {
            PlayerInput.OnGearToggled -= OnGearToggled;
            PlayerInput.WeaponInput.OnWeaponReleased -= OnWeaponReleased;
            PlayerInput.WeaponInput.OnSelectNextWeapon -= OnSelectNextWeapon;
            PlayerInput.WeaponInput.OnSelectPreviousWeapon -= OnSelectPreviousWeapon;
            PlayerInput.WeaponInput.OnSelectNav -= OnSelectNavMode;
            PlayerInput.WeaponInput.OnLockFront -= OnLockFront;
            PlayerInput.WeaponInput.OnUnlock -= OnUnlock;
            PlayerInput.ShutdownInput();
        }

        private void OnGearToggled()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            var isGearLowered = PlayerAircraft.LandingGear.IsGearLowered;
            var autoGearFlapsMode = GameSettings.Controls.AutoGearFlapsMode;

            // On the ground the gear is never raised. In Both mode the button toggles the flaps
            // instead.
            if (PlayerAircraft.LandingGear.IsWeightOnWheels)
            {
                if (autoGearFlapsMode == AutoGearFlapsMode.Both)
                {
                    PlayerInput.FlightInput.AreFlapsRequested = !PlayerInput.FlightInput.AreFlapsRequested;
                }
            }
            else if (isGearLowered)
            {
                // Raising the gear in flight also retracts the flaps in Raise or Both mode.
                PlayerAircraft.LandingGear.SetGearLowered(false);

                if (autoGearFlapsMode == AutoGearFlapsMode.Raise || autoGearFlapsMode == AutoGearFlapsMode.Both)
                {
                    PlayerInput.FlightInput.AreFlapsRequested = false;
                }
            }
            else
            {
                // Lowering the gear also extends the flaps in Lower or Both mode.
                PlayerAircraft.LandingGear.SetGearLowered(true);

                if (autoGearFlapsMode == AutoGearFlapsMode.Lower || autoGearFlapsMode == AutoGearFlapsMode.Both)
                {
                    PlayerInput.FlightInput.AreFlapsRequested = true;
                }
            }
        }

        private void OnWeaponReleased()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.FireControl.ReleaseWeapon();
        }

        private void OnSelectNextWeapon()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            // While rearm is allowed, the next-weapon button opens the rearm dialog instead of
            // cycling weapons.
            if (IsRearmAllowed && IsRearmMenuOpen == false)
            {
                StartRearmRefuelMenu().Forget();
            }
            else
            {
                PlayerAircraft.FireControl.SelectNextWeapon();
            }
        }

        private void OnSelectPreviousWeapon()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.FireControl.SelectPreviousWeapon();
        }

        private void OnSelectNavMode()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.FireControl.SwitchToNavMode();
        }

        private void OnLockFront()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.LockTargetInPlayerCameraDirection();
        }

        private void OnUnlock()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.UnlockTarget();
        }

        /// <summary>
        /// Shows the message for 5 seconds and records it as a flight event stamped with
        /// FlightTime.
        /// </summary>
        private void LogMessage(string message)
        {
            FlightMessages2.AddMessage(message, FlightMessageType.Flight, 5);
            FlightResults.FlightEvents.Add(new FlightEvent(FlightTime, message));
        }

        #endregion Flight Events and Inputs
    }
}
