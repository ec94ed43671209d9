/*
 * Drives a test scene by routing one PlayerInput instance to whichever UniAircraft is currently
 * the player. Awake builds the input and subscribes the gear and weapon handlers, and OnDestroy
 * shuts the input down and removes the same handlers. Each frame, J and K spawn an enemy or
 * friendly formation when none is alive and hand control and cameras to its lead, and O puts back
 * the Player reference captured in Awake. The input's flight and weapon controls are then assigned
 * to Player, and every handler first checks that a player exists whose pilots have not ejected.
 */
using Falcon.Audio;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Cameras;
using Falcon.UniversalAircraft;
using Falcon.World;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
	/// <summary>
	/// Inspector-editable parameters for one spawned formation; Aircraft, Loadout and Faction are
	/// names resolved at spawn time, and Mission picks which mission SpawnNewFormation starts.
	/// </summary>
	[System.Serializable]
	public class UniTesterSpawnData
	{
		public string Name = "";
		public string Aircraft = "AV8B";
		public string Loadout = "Strike";
		public string Faction = "USA";
		public ROEData RulesOfEngagement;
		public PilotSkill Skill = PilotSkill.Veteran;
		public int FormationSize = 1;
		public Stance Stance = Stance.Defensive;
		public MissionType Mission = MissionType.Idle;
	}

	public class UniTesterController : MonoBehaviour
	{
		public UniAircraft Player;
		public FalconCameraController Cameras;
		public CockpitSwitchAudio CockpitAudio;

		[Space]
		public UniTesterSpawnData EnemySpawnData = new UniTesterSpawnData();
		public Transform EnemySpawn;
		public List<Transform> EnemyWaypoints = new List<Transform>();

		public UniTesterSpawnData PlayerSpawnData = new UniTesterSpawnData();
		[Space]
		public Transform PlayerSpawn;
		public List<Transform> PlayerWaypoints = new List<Transform>();

		private PlayerInput playerInput;

		/// <summary>
		/// Gate used by Update and every input handler: false when no aircraft is assigned or its
		/// pilots have ejected, so the input is dropped instead of applied.
		/// </summary>
		private bool IsPlayerCommandAllowed => Player != null && !Player.ArePilotsEjected;

		void Awake()
		{
			playerInput = new PlayerInput();
			playerInput.InitializeInput(CockpitAudio);
			playerInput.Reset();

			playerInput.OnGearToggled += OnGearToggled;
			playerInput.WeaponInput.OnLockFront += LockFront;
			playerInput.WeaponInput.OnUnlock += Unlock;
			playerInput.WeaponInput.OnSelectNextWeapon += SelectNextWeapon;
			playerInput.WeaponInput.OnWeaponReleased += ReleaseWeapon;

			// Remembers the inspector-assigned Player so the O key can return to it after J or K
			// switch ownship.
			testbed = Player;
		}

		// Start is called before the first frame update
		void Start()
		{
			// Replaces any inspector-assigned controller with the first one found in the scene;
			// SetPlayerOwnship depends on this being set before J or K is pressed.
			Cameras = FindObjectOfType<FalconCameraController>();

			if (Player != null)
			{
				Cameras.SetNewViewTarget(Player.Viewable);
			}
		}

		void OnDestroy()
		{
			playerInput.ShutdownInput();

			playerInput.OnGearToggled -= OnGearToggled;
			playerInput.WeaponInput.OnLockFront -= LockFront;
			playerInput.WeaponInput.OnUnlock -= Unlock;
			playerInput.WeaponInput.OnSelectNextWeapon -= SelectNextWeapon;
			playerInput.WeaponInput.OnWeaponReleased -= ReleaseWeapon;
		}

		UniAircraft testbed;
		UniFlight enemyFlight;
		UniFlight playerFlight;

		// Update is called once per frame
		void Update()
		{
			if (Input.GetKeyDown(KeyCode.O))
			{
				// Only the Player reference changes here; the cameras, UniAircraft.Player and the
				// floating origin keep following the last ownship.
				Player = testbed;
			}

			if (Input.GetKeyDown(KeyCode.J))
			{
				// Reuses the existing flight unless it is missing or destroyed, so repeated
				// presses retake the same lead instead of spawning more aircraft.
				if (enemyFlight == null || enemyFlight.IsDestroyed)
				{
					enemyFlight = SpawnNewFormation(EnemySpawn, EnemyWaypoints, EnemySpawnData);
				}

				SetPlayerOwnship(enemyFlight.Lead);
			}

			if (Input.GetKeyDown(KeyCode.K))
			{
				if (playerFlight == null || playerFlight.IsDestroyed)
				{
					playerFlight = SpawnNewFormation(PlayerSpawn, PlayerWaypoints, PlayerSpawnData);
				}

				SetPlayerOwnship(playerFlight.Lead);
			}

			// Update input.
			playerInput.Update(Time.deltaTime, false);

			if (IsPlayerCommandAllowed)
			{
				// Reassigned every frame, so an aircraft taken over with J or K starts receiving
				// the shared input in the same Update.
				Player.FlightControls = playerInput.FlightInput;
				Player.WeaponControls = playerInput.WeaponInput;
				if (Player.FireControl.HasGun)
					Player.FireControl.Gun.UseAimAssist = false;
			}
		}

		private UniFlight SpawnNewFormation(Transform spawnPoint, List<Transform> path, UniTesterSpawnData spawnData)
		{
			// Factions must be loaded before GetFactionByName resolves spawnData.Faction below.
			FactionLoader.LoadFactions();

			// Every formation starts on MissionIdle(2000); the switch below may replace it with
			// another mission.
			UniFlight flight = UniAircraftLoader.SpawnFormation(new FlightSpawn(spawnData.Name, spawnData.Aircraft, spawnData.Loadout, spawnData.FormationSize, spawnPoint.position, spawnPoint.rotation, spawnData.Stance, spawnData.RulesOfEngagement, spawnData.Skill, new MissionIdle(2000)), FactionLoader.GetFactionByName(spawnData.Faction));

			switch (spawnData.Mission)
			{
				case MissionType.FlyPath:
					flight.StartNewMission(new MissionFlyPath(path));
					break;
				case MissionType.CombatAirPatrol:
					flight.StartNewMission(new MissionCombatAirPatrol(1000f));
					break;
				case MissionType.Idle:
					break;
				// Any other mission type logs an error and leaves the flight on its idle mission.
				default:
					Debug.LogError($"UniTesterController: No implementation for mission type {spawnData.Mission}!");
					break;
			}

			return flight;
		}

		private void SetPlayerOwnship(UniAircraft aircraft)
		{
			Player = aircraft;
			// Besides the local field, updates the static player, camera ownship and view target,
			// and makes the floating origin follow the new aircraft.
			UniAircraft.Player = Player;
			Cameras.SetNewOwnship(Player);
			Cameras.SetNewViewTarget(Player.Viewable);
			FloatingOrigin.Instance.ReferenceObject = Player.transform;
		}

		private void OnGearToggled()
		{
			if (!IsPlayerCommandAllowed)
			{
				return;
			}

			// Gear toggles from its current state; flaps follow only when the auto setting allows
			// it: Raise retracts flaps with gear up, Lower extends them with gear down, and Both
			// does either.
			bool areGearLowered = Player.LandingGear.IsGearLowered;
			Game2.Settings.AutoGearFlapsMode autoGearFlapsMode = GameSettings.Controls.AutoGearFlapsMode;

			if (areGearLowered)
			{
				Player.LandingGear.SetGearLowered(false);

				if (autoGearFlapsMode == Game2.Settings.AutoGearFlapsMode.Raise || autoGearFlapsMode == Game2.Settings.AutoGearFlapsMode.Both)
				{
					playerInput.FlightInput.AreFlapsRequested = false;
				}
			}
			else
			{
				Player.LandingGear.SetGearLowered(true);

				if (autoGearFlapsMode == Game2.Settings.AutoGearFlapsMode.Lower || autoGearFlapsMode == Game2.Settings.AutoGearFlapsMode.Both)
				{
					playerInput.FlightInput.AreFlapsRequested = true;
				}
			}
		}

		private void LockFront()
		{
			if (IsPlayerCommandAllowed)
			{
				Player.LockTargetInPlayerCameraDirection();
			}
		}

		private void Unlock()
		{
			if (IsPlayerCommandAllowed)
			{
				Player.UnlockTarget();
			}
		}

		private void SelectNextWeapon()
		{
			if (IsPlayerCommandAllowed)
			{
				Player.FireControl.SelectNextWeapon();
			}
		}

		private void ReleaseWeapon()
		{
			if (IsPlayerCommandAllowed)
			{
				Player.FireControl.ReleaseWeapon();
			}
		}
	}
}
