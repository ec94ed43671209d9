/*
 * Drives one ground vehicle from data to wreck: InitializeVehicle loads the vehicle's data by
 * name, builds its model, turrets, radars and effects, and only then lets the update loops run.
 * Each frame Update steers it on the navmesh, and a group leader plans for its group every few
 * seconds and pushes targets to the members. FixedUpdate updates the turrets less often the
 * farther the vehicle is from the camera. When the Damageable reports destruction, the vehicle is
 * disabled, leaves or hands over its group and burns down a countdown. When the countdown ends, it
 * becomes a greyed wreck and its GameObject is destroyed.
 */
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Effects.Visibility;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.Weapons;
using Falcon.World;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Falcon.Vehicles
{
	public class JVehicle2 : MonoBehaviour
	{
		//private-ish static
		private static JVehicle2 Prefab = null;
		/// <summary>
		/// Multiplies a vehicle's largest dimension to give the spacing between group slots; a
		/// vehicle 8 units across gets slots 80 apart.
		/// </summary>
		public static float FormationSize = 10f;
		/// <summary>
		/// Shared by all vehicles: InitializeVehicle fills it with the model being built, and
		/// GetVisualSubmesh searches it, so lookups only mean anything while that vehicle is
		/// initializing.
		/// </summary>
		private static List<Transform> WorkingVehicleMeshes = new List<Transform>();
		private static Transform WorkingRootObject = null;
		/// <summary>
		/// Cleared and refilled for each turret in InitializeVehicle before being handed to that
		/// turret.
		/// </summary>
		private static List<Barrel2> WorkingBarrels = new List<Barrel2>();

		//testing
		[Header("Testing")]
		public string D_VehicleName = "M60A1";
		public string D_FactionName = "USA";
		public Transform D_MoveTarget;
		public bool D_AutoInit;
		/// <summary>
		/// When non-empty, Start forms a group from this list, with its first entry as leader.
		/// </summary>
		public List<JVehicle2> D_GroupInit = new List<JVehicle2>();

		//references
		[Header("References")]
		public Damageable Damage;
		public Target Target;
		public Viewable Viewable;
		public BoxCollider HitBox;
		public SmartScaling Scaling;
		public StudioEventEmitter EngineSoundEmitter;
		public MaterialLibrary MaterialLibrary;
		public NavMeshAgent NavMeshAgent;

		//prefabs
		[Header("Prefabs")]
		[SerializeField] private GameObject CraterPrefab;

		//data
		[Header("Data")]
		public VehicleData Data;

		//turrets
		[Header("Turrets")]
		public List<Turret2> Turrets = new List<Turret2>();

		//movement
		[Header("Movement")]
		[Tooltip("The position to move the vehicle in WORLD SPACE!")]
		public Vector3 MoveWorldTarget = Vector3.zero; //world space
		List<SpinningPart> SpinningParts = new List<SpinningPart>();

		//group
		[Header("Group")]
		[Tooltip("When this is a group MEMBER, this reference will be populated.")]
		public JVehicle2 Lead;
		[Tooltip("Only the leader should have a reference to the group icon.")]
		public VehicleGroupVisual Visual;
		[Tooltip("Used for display.")]
		public string GroupName = "";
		[Tooltip("When this is the group LEADER, this list will be populated.")]
		public List<JVehicle2> Members = new List<JVehicle2>();
		[Tooltip("Can affect movement logic depending on the vehicle mission.")]
		public bool IsInCombat;
		[Tooltip("The position to move the vehicle DURING COMBAT in WORLD SPACE!")]
		public Vector3 MoveWorldTargetCombat = Vector3.zero;
		[Tooltip("Controls the behavior of the group when this vehicle is a group leader.")]
		public StrategicMission Mission = StrategicMission.Attack;
		[Tooltip("Target of interest.")]
		public StrategicTarget2 StrategicTarget;
		[Tooltip("Will automatically select the nearest capturable target when in capture mission.")]
		public bool AutoCapture = true;

		//internal variables
		private bool IsInitialized;
		/// <summary>
		/// Counts FixedUpdate steps so turret updates can be skipped according to UpdateDelay.
		/// </summary>
		private int FrameCounter;
		private float LastFrameTime;
		/// <summary>
		/// Set each Update from GetUpdateDelay; 0 means turrets update every fixed step and
		/// FixedUpdate moves the transform itself.
		/// </summary>
		private int UpdateDelay;
		private ParticleSystem CriticalEffect;
		/// <summary>
		/// Burned down by 10 per second once critically damaged; at zero the wreck is spawned.
		/// </summary>
		private float CriticalHitpointsRemaining;
		private bool IsCriticallyDamaged;
		/// <summary>
		/// A vehicle with 100 max hitpoints killed with 50 overkill gets 100 * 3 - 50 = 250 points,
		/// so it burns for 25 seconds.
		/// </summary>
		private const int CriticalHealthOverkillMultiplier = 3;
		private List<StrategicTarget2> WorkingStrategicTargets = new List<StrategicTarget2>();
		private Transform VisualModel;
		private bool HasTrail;
		private ParticleSystem Trail;
		private const float ShakePower = 2f;
		private const float ShakeFrequency = 0.05f;
		/// <summary>
		/// Last speed sent to the engine sound, so the FMOD parameter is only set when the speed
		/// changes.
		/// </summary>
		private float LastSpeed;
		private bool IsOffRoad;
		private const float GroupThinkDelay = 5f;
		/// <summary>
		/// Counts down in CommandGroup; the group is commanded only when it reaches zero, and then
		/// it resets to GroupThinkDelay.
		/// </summary>
		private float GroupThinkCooldown;
		/// <summary>
		/// Snapshot of the defended objective used by CommandGroupDefend to skip re-planning while
		/// nothing about it has changed.
		/// </summary>
		private DefensiveCommandState DefensiveState;
		private List<Radar> Radars = new List<Radar>();
		/// <summary>
		/// Last destination given to the agent; a new path is requested only when the target moves
		/// more than 0.1 from it.
		/// </summary>
		private Vector3 LastMoveTargetWorldSpace = Vector3.zero;

		//events
		public event Action<JVehicle2> OnThisVehicleDestroyed;
		public event Action<JVehicle2> OnThisVehicleGameObjectDestroyed;




		/// <summary>
		/// Position and rotation are written by this script through SmoothDamp, so the agent is
		/// told not to move the transform itself.
		/// </summary>
		void Awake()
		{
			NavMeshAgent.updatePosition = false;
			NavMeshAgent.updateRotation = false;
		}

		void OnEnable()
		{
			// Destruction is first handled here; the vehicle stays in the scene until
			// DestroyVehicle runs.
			Damage.OnDestroyedAction += DisableVehicleFromCriticalDamage;
			LastFrameTime = Time.time;
		}

		void OnDisable()
		{
			Damage.OnDestroyedAction -= DisableVehicleFromCriticalDamage;
		}

		void Start()
		{
			if (D_AutoInit)
				InitializeDebugVehicle();

			if (D_GroupInit.Count > 0)
				FormGroup(D_GroupInit, "", null);

			// Seeding this with the current position means the first SetDestination only happens
			// once the target differs from where the vehicle stands.
			LastMoveTargetWorldSpace = transform.position.ToWorldSpace();
		}

		void Update()
		{
			// Nothing runs until InitializeVehicle has succeeded.
			if (!IsInitialized)
				return;
			if (IsCriticallyDamaged)
			{
				// While critically damaged the vehicle does nothing but burn down its countdown.
				CriticalHitpointsRemaining -= Time.deltaTime * 10f;
				if (CriticalHitpointsRemaining <= 0f)
					DestroyVehicle();
				return;
			}
			if (Target.IsDestroyed)
				return;

			float currentSpeed = NavMeshAgent.velocity.magnitude;

			// An emitter with no event assigned is skipped; the speed is passed to FMOD as 0..1 of
			// MaxSpeed.
			if (EngineSoundEmitter.Event.Length > 0 && LastSpeed != currentSpeed)
			{
				float normalizedSpeed = Mathf.InverseLerp(0f, Data.Movement.MaxSpeed, NavMeshAgent.velocity.magnitude);
				EngineSoundEmitter.SetParameter("VehicleSpeed", normalizedSpeed);
				LastSpeed = currentSpeed;
			}

			// Non-members use 0, and a leader measures to itself, so both always count as close; a
			// member farther than 100 from its leader ignores the combat target and regroups.
			bool isCloseToGroup = (IsGroupMember() ? Vector3.Distance(Lead.transform.position, transform.position) : 0f) < 100f;

			// A debug move target overrides both mission targets.
			if (D_MoveTarget != null)
				MoveTowards(D_MoveTarget.position);
			else
			{
				Vector3 targetToUse = (IsInCombat && isCloseToGroup) ? MoveWorldTargetCombat : MoveWorldTarget;
				MoveTowardsWorldSpace(targetToUse);
			}

			foreach (SpinningPart part in SpinningParts)
			{
				part.Spin(Time.deltaTime);
			}

			if (NavMeshAgent.isOnNavMesh)
				IsOffRoad = NavMeshAgent.SamplePathPosition(NavMeshAreaIDs.Road.Mask, 1f, out NavMeshHit hit);
			else
			{
				IsOffRoad = true;

				// Off the navmesh, a red vertical line blinks in the scene view to mark the
				// stranded vehicle.
				if (Mathf.Sin(Time.time * 60f) > 0.5f)
					Debug.DrawLine(transform.position, transform.position + Vector3.up * 500f, Color.red);
			}

			if (VisualModel != null)
			{
				// Off-road the body rocks up to ±2 degrees on x and z; on road the noise is both
				// slower and smaller, up to ±1.2 degrees.
				float terrainMultiplier = IsOffRoad ? 1f : 0.6f;
				Vector3 noiseCoord = transform.position * ShakeFrequency * terrainMultiplier;
				Vector3 shake = new Vector3();
				shake.x = Mathf.Lerp(-1f, 1f, Mathf.PerlinNoise(noiseCoord.x, noiseCoord.z));
				shake.z = Mathf.Lerp(-1f, 1f, Mathf.PerlinNoise(noiseCoord.x + 50f, noiseCoord.z + 100f));
				shake *= ShakePower * terrainMultiplier;

				VisualModel.localRotation = Quaternion.Euler(shake);
			}

			// The dust trail plays only off-road above 5.5 speed and is stopped as soon as either
			// condition fails.
			if (HasTrail && IsOffRoad && currentSpeed > 5.5f && !Trail.isPlaying)
				Trail.Play();
			else if (HasTrail && (!IsOffRoad || currentSpeed <= 5.5f))
			{ 
				if (Trail.isPlaying)
					Trail.Stop();
			}

			// In combat near the group the vehicle crawls at 5 or less and avoids roads; otherwise
			// it prefers roads and gets 1.5 times MaxSpeed on them.
			if (IsInCombat && isCloseToGroup)
			{
				NavMeshAgent.speed = Mathf.Min(5f, Data.Movement.MaxSpeed);
				NavMeshAgent.SetAreaCost(NavMeshAreaIDs.Road.ID, NavMeshAreaIDs.CostAvoid);
			}	
			else
			{ 
				NavMeshAgent.speed = IsOffRoad ? Data.Movement.MaxSpeed : Data.Movement.MaxSpeed * 1.5f;
				NavMeshAgent.SetAreaCost(NavMeshAreaIDs.Road.ID, NavMeshAreaIDs.CostPrefer);
			}

			// Only the leader plans; members get their targets from CommandGroup and
			// MoveTowardsWorldSpace.
			if (IsGroupLeader())
				CommandGroup(Time.deltaTime);
			
			UpdateDelay = GetUpdateDelay();
			// For distant vehicles FixedUpdate runs only every UpdateDelay steps, so the position
			// is smoothed here every frame instead.
			if (UpdateDelay > 0)
			{
				transform.position = SmoothDamp.Move(transform.position, NavMeshAgent.nextPosition.ToUnitySpace(), 5f, Time.deltaTime);

				//Needed to move the icon in between the periodic group updates
				if (Visual != null)
					Visual.UpdatePosition(transform.position);
			}

			// Capture progress scales with frame time, so the rate is CaptureStrength per second.
			if (CanStrategicTargetBeCaptured())
				StrategicTarget.Capture(Data.CaptureStrength * Time.deltaTime, Target.Faction);
		}

		/// <summary>
		/// Only a group leader on a capture mission, inside the radius of an objective not held by
		/// its own coalition, captures, and only while the arena mission is running.
		/// </summary>
		bool CanStrategicTargetBeCaptured()
		{
			if (ArenaGame.Instance == null || ArenaGame.Instance.IsArenaMissionComplete)
				return false;
			if (Mission != StrategicMission.Capture)
				return false;
			if (!IsGroupLeader())
				return false;
			if (StrategicTarget == null)
				return false;
			if (StrategicTarget.Coalition == Target.Coalition)
				return false;
			if (Vector3.Distance(transform.position, StrategicTarget.transform.position) >= StrategicTarget.Radius)
				return false;
			return true;
		}
		
		void FixedUpdate()
		{
			if (!IsInitialized)
				return;			
			if (Target.IsDestroyed)
				return;

			// With UpdateDelay 10, turrets update on steps 10, 20, 30 and so on, and the skipped
			// steps are covered by the time measured since LastFrameTime.
			FrameCounter += 1;
			bool forceUpdate = UpdateDelay == 0;
			if (UpdateDelay != 0 && FrameCounter % UpdateDelay != 0)
				return;

			// When UpdateDelay is 0, Update does not move the transform, so it is moved here on
			// every fixed step.
			if (forceUpdate)
			{ 
				if (NavMeshAgent.velocity.magnitude > 0.1f)
					transform.position = SmoothDamp.Move(transform.position, NavMeshAgent.nextPosition.ToUnitySpace(), 5f, Time.deltaTime);

				if (Visual != null)
					Visual.UpdatePosition(transform.position);
			}		
			
			Viewable.UpdateStats(transform.position, NavMeshAgent.velocity, Vector3.zero, 1f);

			float deltaTime = Time.time - LastFrameTime; //remember, FixedUpdate is FPS - dependent and will run faster at low FPS, we need to correct for that so turrets turn slower on low FPS

			foreach (Turret2 turret in Turrets)
			{
				turret.Update(deltaTime);
			}

			LastFrameTime = Time.time;
		}

		void LateUpdate()
		{
			if (!IsInitialized)
				return;			
			if (Target.IsDestroyed)
				return;

			// Facing follows the agent's velocity; below 0.1 speed the last heading is kept so the
			// vehicle does not snap to a zero direction.
			if (NavMeshAgent.velocity.magnitude > 0.1f)
				transform.rotation = SmoothDamp.Rotate(transform.rotation, Quaternion.LookRotation(NavMeshAgent.velocity, Vector3.up), 5f, Time.deltaTime);
		}

		/// <summary>
		/// Fires on any GameObject destruction, including the one at the end of DestroyVehicle.
		/// </summary>
		private void OnDestroy()
		{
			OnThisVehicleGameObjectDestroyed?.Invoke(this);
		}

		/// <summary>
		/// With groundClamp the given height is replaced by the terrain height at that point before
		/// the prefab is created and initialized.
		/// </summary>
		public static JVehicle2 SpawnVehicle(string vehicleName, JFaction faction, Vector3 position, Quaternion rotation, bool groundClamp = true)
		{
			VehicleLoader.LoadAllVehiclesSafe();

			if (Prefab == null)
				Prefab = Resources.Load<JVehicle2>("Vehicles/_Vehicle2");
			if (groundClamp)
				position.y = TerrainTools.GetTerrainHeightAtPosition(position);

			JVehicle2 vehicle = Instantiate<JVehicle2>(Prefab, position, rotation);
			vehicle.InitializeVehicle(vehicleName, faction);
			return vehicle;
		}

		/// <summary>
		/// Returns null when no navmesh point is found for the leader. Members are placed on a line
		/// in the leader's local frame, and any whose slot has no navmesh is skipped, so the group
		/// can be smaller than groupSize.
		/// </summary>
		public static JVehicle2 SpawnGroup(Vector3 position, Quaternion rotation, string groupName, string vehicleType, int groupSize, JFaction faction, StrategicMission mission)
		{
			(bool found, Vector3 safePos) = GetNavmeshSafePoint(position);

			JVehicle2 leadVehicle = null;
			if (found)
			{
				List<JVehicle2> members = new List<JVehicle2>();
				leadVehicle = SpawnVehicle(vehicleType, faction, safePos, rotation);
				leadVehicle.Mission = mission;
				members.Add(leadVehicle);

				// The slot spacing is based on this vehicle type's size, e.g. a largest dimension
				// of 6 gives 60 between slots.
				float vehicleSeparation = leadVehicle.Data.Size.GetMax() * FormationSize;

				for (int i = 1; i < groupSize; i++)
				{
					(found, safePos) = GetNavmeshSafePoint(leadVehicle.transform.TransformPoint(FormationBuilder.GetOffsetLine(i, vehicleSeparation)));

					if (found)
					{
						JVehicle2 slaveVehicle = SpawnVehicle(vehicleType, faction, safePos, rotation);
						slaveVehicle.Mission = mission;
						members.Add(slaveVehicle);
					}
				}

				JVehicle2.FormGroup(members, groupName, null);
			}

			return leadVehicle;
		}

		/// <summary>
		/// Uses a fixed spacing of FormationSize * 10 rather than any vehicle's size, then adds 20%
		/// margin; the widest element sets the spacing between groups.
		/// </summary>
		public static float GetMaxGroupWidth(List<FormationElement> elements)
		{
			float maxWidth = 0f;

			foreach (FormationElement element in elements)
			{
				float width = FormationBuilder.GetLineWidth(FormationSize * 10f, element.Count) * 1.2f;

				if (width > maxWidth)
					maxWidth = width;
			}

			return maxWidth;
		}

		public static List<JVehicle2> SpawnVehicleFormation(string name, List<FormationElement> elements, JFaction faction,
			Vector3 position, Quaternion rotation, StrategicMission mission)
		{
			List<JVehicle2> spawnedVehiclesTotal = new List<JVehicle2>();

			// The first element's leader anchors the formation; every other group is placed
			// relative to its transform. `elements` must not be empty. Groups with no navmesh at
			// their spot are left out; without the first, nothing spawns.
			JVehicle2 leader = SpawnGroup(position, rotation, name, elements[0].Unit, elements[0].Count, faction, mission);
			if (leader == null)
				return spawnedVehiclesTotal;
			spawnedVehiclesTotal.Add(leader);
			float maxGroupWidth = GetMaxGroupWidth(elements);

			for (int i = 1; i < elements.Count; i++)
			{
				Vector3 localGroupOffset = FormationBuilder.GetOffset3WideBox(i, maxGroupWidth);
				JVehicle2 groupLead = SpawnGroup(leader.transform.TransformPoint(localGroupOffset), rotation, "", elements[i].Unit, elements[i].Count, faction, mission);
				if (groupLead != null)
					spawnedVehiclesTotal.Add(groupLead);
			}

			return spawnedVehiclesTotal;
		}

		/// <summary>
		/// Loads the vehicle and faction tables before looking up D_VehicleName and D_FactionName,
		/// so a scene-placed vehicle can initialize without going through SpawnVehicle.
		/// </summary>
		public void InitializeDebugVehicle()
		{
			VehicleLoader.LoadAllVehiclesSafe();
			FactionLoader.LoadFactionsSafe();
			InitializeVehicle(D_VehicleName, FactionLoader.GetFactionByName(D_FactionName));
		}

		public void InitializeVehicle(string vehicleName, JFaction faction)
		{
			// An unknown vehicle name logs an error and returns early, leaving IsInitialized false
			// so the update methods stay idle.
			if (!VehicleLoader.Vehicles.TryGetValue(vehicleName, out Data))
			{
				Debug.LogError("Could not find vehicle data " + vehicleName);
				return;
			}

			GunLoader.LoadAllGunsSafe();
			BulletLoader.LoadAllBulletsSafe();

			name = Data.Name;

			Damage.MaxHitpoints = Data.HP;
			Damage.Armor = Data.Armor;

			//Target
			Target.TargetType = Data.TargetType;
			Target.IsStatic = Data.IsStatic;
			Target.SetTargetCenterPosition(Vector3.up * Data.Size.Height * 0.5f);
			Target.SetFaction(faction);
			Target.InitializeSignature(Data.Signature);

			//Viewable
			Viewable.ViewTarget.localPosition = Vector3.up * Data.Size.Height * 0.5f;
			Viewable.MinimumDistance = Data.Size.GetMax() + 5f;

			HitBox.center = new Vector3(0f, Data.Size.Height * 0.5f, 0f);
			HitBox.size = new Vector3(Data.Size.Width, Data.Size.Height, Data.Size.Length);

			MoveWorldTarget = transform.position.ToWorldSpace();

			NavMeshAgent.speed = Data.Movement.MaxSpeed;
			NavMeshAgent.acceleration = Data.Movement.Acceleration;
			NavMeshAgent.angularSpeed = Data.Movement.TurnRate;
			// The agent radius is twice the larger footprint side, and the agent stops one vehicle
			// length short of its destination.
			NavMeshAgent.radius = Mathf.Max(Data.Size.Length, Data.Size.Width) * 2f;
			NavMeshAgent.height = Data.Size.Height;
			NavMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
			NavMeshAgent.stoppingDistance = Data.Size.Length;
			// The agent is placed at the spawn position converted with ToWorldSpace, the same
			// space all move targets use.
			NavMeshAgent.Warp(transform.position.ToWorldSpace());

			UnityEngine.Object resModel = Resources.Load(Data.ModelPath);
			GameObject model = Instantiate(resModel, transform, false) as GameObject;
			model.name = resModel.name;
			// These two statics must be set before any GetVisualSubmesh call below, since all
			// radar, turret and spinner parts are looked up in this model.
			WorkingVehicleMeshes.Clear();
			WorkingVehicleMeshes.AddRange(model.GetComponentsInChildren<Transform>());
			WorkingRootObject = model.transform;

			//spawn radars
			foreach (RadarData radarData in Data.Sensors)
			{
				Radar radar = new Radar(Target, GetVisualSubmesh(radarData.MountPoint));
				radar.Initialize(radarData);
				radar.SetActive(true);
				Radars.Add(radar);
			}

			// An empty VisualSubmesh makes the whole model shake in Update.
			VisualModel = Data.VisualSubmesh.Length == 0 ? model.transform : GetVisualSubmesh(Data.VisualSubmesh);

			if (Data.Effects.HasTrail)
				Trail = SpawnTrailEffect();

			Scaling.SetScalingTransform(model.transform);
			Scaling.ScalePower = Data.Scaling.Power;
			Scaling.ScaleOffset = Data.Scaling.Offset;
			Scaling.enabled = Data.Scaling.Enabled;


			//spawn engine sound
			if (Data.EngineSound.Length > 0)
			{
				EngineSoundEmitter.Event = Data.EngineSound;
				EngineSoundEmitter.Play();
			}

			// Each turret's parts are looked up by name in the model; missing barrels or fire
			// points are logged but the turret is still built.
			foreach (VehicleTurretData turretData in Data.Turrets)
			{
				Transform turretParent = GetVisualSubmesh(turretData.Model.TurretParent);
				Transform turretAzimuth = GetVisualSubmesh(turretData.Model.TurretAzimuth);
				Transform turretElevation = GetVisualSubmesh(turretData.Model.TurretElevation);

				WorkingBarrels.Clear();

				// Reset for each turret, so each turret gets at most one looping-sound emitter.
				bool shouldCreateTurretAudio = false;

				foreach (VehicleTurretBarrelModelData barrelModelData in turretData.Model.Barrels)
				{
					Transform barrelTransform = GetVisualSubmesh(barrelModelData.Barrel);
					Transform firePointTransform = GetVisualSubmesh(barrelModelData.FirePoint);

					if (barrelTransform == null)
						Debug.LogError(turretData.Weapon + " turret on " + Data.Name + " has invalid barrel \"" + barrelModelData.Barrel + "!");
					if (firePointTransform == null)
						Debug.LogError(turretData.Weapon + " turret on " + Data.Name + " has invalid firePoint \"" + barrelModelData.FirePoint + "!");

					GunData gunData = GunLoader.GunData[turretData.Weapon];
					ParticleSystem muzzleFlash = Resources.Load<ParticleSystem>(gunData.MuzzleFlash);

					float recoilDistance = turretData.Recoil.Distance;
					float recoilRecovery = turretData.Recoil.Recovery;

					StudioEventEmitter barrelSoundEmitter = null;

					// A non-looping gun gets an emitter on every barrel; a looping gun only on its
					// first, so a twin-barrel looping gun has one emitter and a twin-barrel
					// non-looping gun has two.
					if (!gunData.Audio.IsLoopingAudio || (gunData.Audio.IsLoopingAudio && !shouldCreateTurretAudio))
					{
						barrelSoundEmitter = gameObject.AddComponent<StudioEventEmitter>();
						barrelSoundEmitter.Event = gunData.Audio.Sound;
						shouldCreateTurretAudio = true;
					}

					Barrel2 barrel = new Barrel2(barrelTransform, firePointTransform, muzzleFlash, recoilDistance, recoilRecovery, barrelSoundEmitter, gunData.Audio.IsLoopingAudio);
					WorkingBarrels.Add(barrel);
				}

				if (turretData.Type == VehicleTurretType.Gun && WorkingBarrels.Count == 0)
					Debug.LogError(turretData.Weapon + " turret on " + Data.Name + " has no barrels!");

				Radar tracking = null;

				// A turret naming a sensor is linked to the first radar with that name, or to none
				// if there is no match.
				if (turretData.Targeting.UsesSensor.Length > 0)
					tracking = Radars.Find(x => x.Data.Name == turretData.Targeting.UsesSensor);

				Turret2 turret = new Turret2(turretParent, turretAzimuth, turretElevation, WorkingBarrels, turretData, Target, tracking);
				Turrets.Add(turret);
			}

			SpinningParts.Clear();
			foreach (VehicleSpinnerData spinnerData in Data.Spinners)
			{
				SpinningPart spinningPart = new SpinningPart(GetVisualSubmesh(spinnerData.PartName),
					spinnerData.SpinSpeedVector);
				SpinningParts.Add(spinningPart);
			}

			LastMoveTargetWorldSpace = transform.position.ToWorldSpace();

			// Set last, so the update loops only start once every part above is in place.
			IsInitialized = true;
		}

		/// <summary>
		/// Returns the first transform whose name starts with meshName, so a short name can match a
		/// longer sibling's name first; null when nothing matches.
		/// </summary>
		private static Transform GetVisualSubmesh(string meshName)
		{
			foreach (Transform child in WorkingVehicleMeshes)
			{
				if (child.name.StartsWith(meshName))
					return child;
			}

			return null;
		}

		/// <summary>
		/// Spawned stopped behind the vehicle by TrailOffset; Update starts it when the vehicle
		/// drives off-road.
		/// </summary>
		private ParticleSystem SpawnTrailEffect()
		{
			GameObject trailObj = Instantiate(Resources.Load(Data.Effects.Trail) as GameObject, transform, false);
			Trail = trailObj.GetComponent<ParticleSystem>();
			Trail.transform.localPosition = -Vector3.forward * Data.Effects.TrailOffset;
			HasTrail = true;
			Trail.Stop();
			return Trail;
		}

		/// <summary>
		/// The first list entry becomes the leader and Lead points to itself, while the other
		/// entries go into the leader's Members. Every entry's Members is cleared first, so old
		/// group links are dropped. A passed visual is reused; otherwise a red or blue icon is made
		/// from the leader's coalition. An empty list returns null.
		/// </summary>
		public static JVehicle2 FormGroup(List<JVehicle2> groupMembers, string groupName, VehicleGroupVisual visual)
		{
			if (groupMembers.Count < 1)
				return null;

			JVehicle2 leadVehicle = groupMembers[0];

			for (int i = 0; i < groupMembers.Count; i++)
			{
				groupMembers[i].Lead = leadVehicle;
				groupMembers[i].GroupName = groupName;
				groupMembers[i].Members.Clear();
			}

			for (int i = 1; i < groupMembers.Count; i++)
			{
				leadVehicle.Members.Add(groupMembers[i]);
			}

			if (visual == null)
			{
				VehicleGroupVisual visualPrefab = leadVehicle.Target.Coalition == Coalition.Blue ?
					Resources.Load<VehicleGroupVisual>("GroupIcons/GroupIconBlue") : Resources.Load<VehicleGroupVisual>("GroupIcons/GroupIconRed");

				leadVehicle.Visual = Instantiate<VehicleGroupVisual>(visualPrefab);
				leadVehicle.Visual.InitializeAll(groupName, leadVehicle.name, leadVehicle.Target.TargetType, 
					FactionLoader.GetFactionColor(leadVehicle.Target.Faction), null);
			}
			else
				leadVehicle.Visual = visual;

			return leadVehicle;
		}

		/// <summary>
		/// A leader has Lead set to itself, so it also counts as a group member.
		/// </summary>
		public bool IsGroupLeader()
		{
			return Lead == this;
		}

		public bool IsGroupMember()
		{
			return Lead != null;
		}

		/// <summary>
		/// The cooldown starts at 0, so a new leader plans on its first frame and then every
		/// GroupThinkDelay seconds.
		/// </summary>
		void CommandGroup(float deltaTime)
		{
			GroupThinkCooldown -= deltaTime;

			if (GroupThinkCooldown > 0f)
				return; //don't command the group

			switch (Mission)
			{
				case StrategicMission.Attack:
					CommandGroupAttack();
					break;
				case StrategicMission.Defend:
				case StrategicMission.DefendAA:
					CommandGroupDefend(Mission != StrategicMission.DefendAA);
					break;
				case StrategicMission.Capture:
					CommandGroupCapture();
					break;
				case StrategicMission.None:
					break;
			}

			// Members get the leader's objective and combat state; their normal move targets are
			// set by MoveTowardsWorldSpace.
			foreach (JVehicle2 member in Members)
			{
				member.StrategicTarget = StrategicTarget;
				member.IsInCombat = IsInCombat;
				member.MoveWorldTargetCombat = MoveWorldTargetCombat;
			}

			GroupThinkCooldown = GroupThinkDelay;
		}

		/// <summary>
		/// Needs at least one turret and a group icon. An objective is reused while it is still
		/// hostile; otherwise the closest one of the other coalition is picked.
		/// </summary>
		void CommandGroupAttack()
		{
			if (StrategicTarget == null || StrategicTarget.Coalition == Target.Coalition)
			{
				Coalition enemyCoalition = Target.Coalition == Coalition.Blue ? Coalition.Red : Coalition.Blue;
				StrategicTarget = StrategicTarget2.FindClosestStrategicTargetOfCoalition(transform.position, enemyCoalition);
			}

			if (StrategicTarget != null)
			{
				Vector3 directionFromTarget = (transform.position - StrategicTarget.transform.position).normalized;
				// The group aims at a point outside the objective on its own side, e.g. 120 from
				// the centre for radius 100.
				Vector3 moveTarget = StrategicTarget.transform.position + directionFromTarget * StrategicTarget.Radius * 1.2f;
				MoveWorldTarget = moveTarget.ToWorldSpace();
			}

			// Combat is decided by the first turret's target alone.
			IsInCombat = Turrets[0].Targeting.GetTarget() != null;

			if (IsInCombat)
			{
				Vector3 directionFromTarget = transform.position - Turrets[0].Targeting.GetTarget().Position;
				directionFromTarget.Normalize();
				// The combat point lies on the line from the enemy to this vehicle at half the gun
				// range, e.g. 1000 from the enemy for a 2000 range.
				directionFromTarget *= Turrets[0].GetMaxGunRange() * 0.5f;
				Vector3 combatMoveTarget = Turrets[0].Targeting.GetTarget().Position + directionFromTarget;
				MoveWorldTargetCombat = combatMoveTarget.ToWorldSpace();
			}

			if (IsInCombat)
				Visual.SetStatus("Attack", Turrets[0].Targeting.GetTarget().name);
			else if (StrategicTarget != null)
				Visual.SetStatus("Attack", StrategicTarget.DisplayName);
			else
				Visual.SetStatus("Attack", "No Target");
		}

		/// <summary>
		/// The defended objective is always re-picked as the closest own-coalition one, and only
		/// when the snapshot differs. DefendAA passes false, so it always uses the 1.1-radius
		/// position.
		/// </summary>
		void CommandGroupDefend(bool useLinkForPositioning)
		{
			//keep track of stuff to not update the vehicles with every cooldown
			DefensiveCommandState currentState = new DefensiveCommandState(StrategicTarget, Target.Coalition);

			if (currentState.IsDifferentFrom(DefensiveState))
			{
				DefensiveState = currentState;

				StrategicTarget = StrategicTarget2.FindClosestStrategicTargetOfCoalition(transform.position, Target.Coalition);

				// Guards 2 radii out toward a random enemy-linked objective, jittered by up to
				// half a radius; radius 100 gives 200 out and ±50. Otherwise it guards 1.1 radii
				// out on the vehicle's own side, jittered by ±25. With no objective left, it holds.
				if (StrategicTarget == null)
					MoveWorldTarget = transform.position.ToWorldSpace();
				else if (useLinkForPositioning && StrategicTarget.GetEnemyLinks(ref WorkingStrategicTargets) > 0)
				{
					int randomLinkIndex = UnityEngine.Random.Range(0, WorkingStrategicTargets.Count);
					Vector3 directionToTarget = (WorkingStrategicTargets[randomLinkIndex].transform.position - StrategicTarget.transform.position).normalized;
					Vector3 targetPosition = StrategicTarget.transform.position + directionToTarget * StrategicTarget.Radius * 2f;
					targetPosition.x += UnityEngine.Random.Range(-StrategicTarget.Radius / 2f, StrategicTarget.Radius / 2f);
					targetPosition.z += UnityEngine.Random.Range(-StrategicTarget.Radius / 2f, StrategicTarget.Radius / 2f);
					MoveWorldTarget = targetPosition.ToWorldSpace();
				}
				else
				{
					Vector3 directionFromTarget = (transform.position - StrategicTarget.transform.position).normalized;
					Vector3 targetPosition = StrategicTarget.transform.position + directionFromTarget * StrategicTarget.Radius * 1.1f;
					targetPosition.x += UnityEngine.Random.Range(-StrategicTarget.Radius / 4f, StrategicTarget.Radius / 4f);
					targetPosition.z += UnityEngine.Random.Range(-StrategicTarget.Radius / 4f, StrategicTarget.Radius / 4f);
					MoveWorldTarget = targetPosition.ToWorldSpace();
				}
			}

			IsInCombat = Turrets[0].Targeting.GetTarget() != null;

			// While engaged, defenders hold where they stand.
			if (IsInCombat)
				MoveWorldTargetCombat = transform.position.ToWorldSpace();

			if (StrategicTarget != null)
				Visual.SetStatus("Defend", StrategicTarget.DisplayName);
			else
				Visual.SetStatus("Defend", "No Target");
		}

		/// <summary>
		/// With AutoCapture the nearest enemy objective is re-picked on every plan; otherwise a
		/// kept target is only replaced once it is null or friendly.
		/// </summary>
		void CommandGroupCapture()
		{
			if (AutoCapture || StrategicTarget == null || StrategicTarget.Coalition == Target.Coalition)
			{
				Coalition enemyCoalition = Target.Coalition == Coalition.Blue ? Coalition.Red : Coalition.Blue;
				StrategicTarget = StrategicTarget2.FindClosestStrategicTargetOfCoalition(transform.position, enemyCoalition);
			}

			if (StrategicTarget != null)
			{
				MoveWorldTarget = StrategicTarget.transform.position.ToWorldSpace();

				// The group stops at 90% of the radius, inside the full radius at which
				// CanStrategicTargetBeCaptured allows progress.
				bool inCaptureRange = Vector3.Distance(transform.position, StrategicTarget.transform.position) < (StrategicTarget.Radius * 0.9f);

				if (inCaptureRange)
					MoveWorldTarget = transform.position.ToWorldSpace();

				if (inCaptureRange)
					Visual.SetStatus("Capturing", ((1f - StrategicTarget.StrengthNormalized) * 100f).ToString("00.") + "%");
				else
					Visual.SetStatus("Capture", StrategicTarget.DisplayName);
			}
			else
				Visual.SetStatus("Capture", "No Target");
		}

		/// <summary>
		/// Compares the defended objective between plans. The default value has a null target, 0
		/// links and not friendly, while a null target snapshot has -1 links and friendly, so the
		/// first plan always counts as a change.
		/// </summary>
		struct DefensiveCommandState
		{
			public StrategicTarget2 Target;
			public int EnemyLinkCount;
			public bool IsBeingCaptured;
			public bool IsTargetFriendly;

			public DefensiveCommandState(StrategicTarget2 target, Coalition ownCoalition)
			{
				Target = target;
				EnemyLinkCount = target != null ? target.GetEnemyLinksCount() : -1;
				IsBeingCaptured = target != null ? target.IsBeingCaptured : false;
				IsTargetFriendly = target != null ? target.Coalition == ownCoalition : true;
			}

			public bool IsDifferentFrom(DefensiveCommandState other)
			{
				if (Target != other.Target)
					return true;
				if (EnemyLinkCount != other.EnemyLinkCount)
					return true;
				if (IsBeingCaptured != other.IsBeingCaptured)
					return true;
				if (IsTargetFriendly != other.IsTargetFriendly)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Looks up to 10 units from the point for navmesh, then falls back to the closest navmesh
		/// edge. When both fail it returns false with Vector3.zero converted with ToUnitySpace.
		/// </summary>
		public static (bool, Vector3) GetNavmeshSafePoint(Vector3 unityPosition)
		{
			Vector3 safePosition = Vector3.zero;
			Vector3 worldSpace = unityPosition.ToWorldSpace();
			
			bool found = NavMesh.SamplePosition(worldSpace, out NavMeshHit hit, 10f, NavMesh.AllAreas);

			if (found)
				safePosition = hit.position;
			else
			{
				found = NavMesh.FindClosestEdge(worldSpace, out hit, NavMesh.AllAreas);
				if (found)
					safePosition = hit.position;
			}

			return (found, safePosition.ToUnitySpace());
		}

		/// <summary>
		/// Handles the Damageable's destroyed event: marks the target destroyed and computes the
		/// burn countdown from max hitpoints and overkill.
		/// </summary>
		public void DisableVehicleFromCriticalDamage(DestroyedEvent destroyedEvent)
		{
			OnThisVehicleDestroyed?.Invoke(this);
			Target.IsDestroyed = true;
			Target.IsCriticalHP = true;
			CriticalHitpointsRemaining = this.Damage.MaxHitpoints * CriticalHealthOverkillMultiplier - this.Damage.Overkill;
			IsCriticallyDamaged = true;

			//reset group
			if (IsGroupMember())
			{
				Lead.Members.Remove(this);
				Lead = null;
			}

			// A destroyed leader hands its members to a new group led by the first of them,
			// passing along the icon, mission and objective. Visual is then cleared so the icon is
			// not destroyed below.
			if (Members.Count > 0)
			{
				JVehicle2 newGroup = FormGroup(Members, GroupName, Visual);
				newGroup.Mission = Mission;
				newGroup.StrategicTarget = StrategicTarget;

				Visual = null;
				Members.Clear();
			}

			if (Visual != null)
				Destroy(Visual.gameObject);

			if (Data.Effects.Disabled.Length > 0)
			{
				Instantiate(Resources.Load(Data.Effects.Disabled), transform.position, transform.rotation);
			}

			if (Data.Effects.HasCriticalEffect)
			{
				ParticleSystem fire = Resources.Load<ParticleSystem>(Data.Effects.Critical);
				CriticalEffect = Instantiate<ParticleSystem>(fire, transform.position, transform.rotation);
			}

			if (HasTrail)
			{
				// The trail is detached and destroyed after one particle lifetime, so particles
				// already emitted can fade instead of vanishing with the vehicle.
				Trail.transform.SetParent(null);
				Trail.Stop();
				Destroy(Trail.gameObject, Trail.main.startLifetime.constant);
				HasTrail = false;
				Trail = null;
			}

			// Turrets are cleaned up here and the list emptied, so DestroyVehicle's loop later
			// finds no turrets.
			foreach (Turret2 turret in Turrets)
			{
				turret.CleanUp();
			}

			Turrets.Clear();
		}

		/// <summary>
		/// Called from Update when the burn countdown ends. It moves every mesh renderer onto a new
		/// wreck object and tints it grey, then destroys this GameObject.
		/// </summary>
		public void DestroyVehicle()
		{
			if (Data.Effects.HasDestroyEffect)
			{
				Instantiate(Resources.Load(Data.Effects.Destroyed), transform.position, transform.rotation);
			}

			if (CriticalEffect != null)
				CriticalEffect.Stop();

			foreach (Turret2 turret in Turrets)
			{
				turret.CleanUp();
			}

			Turrets.Clear();

			GameObject wreckObj = new GameObject(name + "Wreck", typeof(Wreck));
			wreckObj.transform.position = transform.position;
			wreckObj.transform.rotation = transform.rotation;
			wreckObj.GetComponent<Wreck>().SpawnObstacle(Data.Size.GetMax() * 2f);

			SmartScaling smartScaling = GetComponentInChildren<SmartScaling>();

			// The wreck copies the scaling settings so it keeps the same on-screen size as the
			// vehicle.
			if (smartScaling != null)
			{
				smartScaling.enabled = false;
				SmartScaling wreckScaling = wreckObj.AddComponent<SmartScaling>();
				wreckScaling.enabled = true;
				wreckScaling.SetScalingTransform(wreckObj.transform);
				wreckScaling.ScaleOffset = smartScaling.ScaleOffset;
				wreckScaling.ScalePower = smartScaling.ScalePower;
				wreckScaling.ActiveMethod = smartScaling.ActiveMethod;
			}

			Wreck wreck = wreckObj.GetComponent<Wreck>();
			wreck.TimeToLive = Data.Wreck.TimeToLive;

			Color wreckColor = new Color(0.5f, 0.5f, 0.5f, 1f);

			foreach (MeshRenderer child in GetComponentsInChildren<MeshRenderer>())
			{
				child.transform.SetParent(wreckObj.transform, true);
				child.transform.localScale = Vector3.one;
				child.material.SetColor("_Color", wreckColor);
			}			

			// A fire effect is only spawned when at least one wreck effect has a non-zero chance.
			if (Data.Wreck.Effects.Exists(effect => effect.Chance > 0))
			{
				ParticleSystem wreckFire = (Instantiate(Resources.Load(Data.Wreck.ChooseRandomEffect()), wreckObj.transform, false) as GameObject).GetComponent<ParticleSystem>();
				wreckFire.Play();
			}

			//spawn crater
			if (CraterPrefab != null)
				Instantiate(CraterPrefab, wreck.transform, false).transform.localScale =
					new Vector3(Data.Wreck.CraterSize, Mathf.Max(1f, Data.Wreck.CraterSize * 0.2f), Data.Wreck.CraterSize);

			Destroy(gameObject);
		}

		/// <summary>
		/// Guarded so a Damageable that is already destroyed is not destroyed again.
		/// </summary>
		public void DestroyVehicleDebug()
		{
			if (!Damage.IsDestroyed)
				Damage.InstantlyDestroy();
		}

		//no lerping :(
		void MoveTowards(Vector3 moveTargetUnitySpace)
		{
			MoveTowardsWorldSpace(moveTargetUnitySpace.ToWorldSpace());
		}

		/// <summary>
		/// Off the navmesh the call only draws the blinking debug line and gives no destination.
		/// </summary>
		void MoveTowardsWorldSpace(Vector3 moveTargetWorldSpace)
		{
			if (!NavMeshAgent.isOnNavMesh)
			{ 
				if (Mathf.Sin(Time.time * 60f) > 0.5f)
					Debug.DrawLine(transform.position, transform.position + Vector3.up * 500f, Color.red);
				return;
			}

			if (Vector3.Distance(LastMoveTargetWorldSpace, moveTargetWorldSpace) > 0.1f)
			{
				NavMeshAgent.SetDestination(moveTargetWorldSpace);
				LastMoveTargetWorldSpace = moveTargetWorldSpace;

				// The leader lays out its members on a line at the destination, turned to face
				// along its own approach direction. Slot 0 is the leader's, so member i takes slot
				// i + 1.
				if (IsGroupLeader())
				{
					Vector3 lookVector = moveTargetWorldSpace - transform.position.ToWorldSpace();
					lookVector.y = 0f;
					Matrix4x4 groupOrientation = Matrix4x4.TRS(moveTargetWorldSpace, Quaternion.LookRotation(lookVector, Vector3.up), Vector3.one);

					float vehicleSeparation = Data.Size.GetMax() * FormationSize;

					for (int i = 0; i < Members.Count; i++)
					{
						Vector3 movePosInGroup = groupOrientation.MultiplyPoint(FormationBuilder.GetOffsetLine(i + 1, vehicleSeparation));
						Members[i].MoveWorldTarget = movePosInGroup;
					}
				}
			}
		}

		/// <summary>
		/// Important vehicles and scenes without a FlightGame update every fixed step. Otherwise
		/// the delay doubles with each doubling of camera distance, e.g. 1500 gives 10 and 5000
		/// gives 40. From 32000 on it is 320.
		/// </summary>
		int GetUpdateDelay()
		{
			if (Data.IsImportant)
				return 0;

			//let's do it based on distance to camera
			if (FlightGame.Instance == null)
				return 0;
			float dist = Vector3.Distance(FlightGame.Instance.Cameras.ActiveCamera.transform.position, transform.position);

			if (dist < 1000f)
				return 0;
			else if (dist < 2000f)
				return 10;
			else if (dist < 4000f)
				return 20;
			else if (dist < 8000f)
				return 40;
			else if (dist < 16000f)
				return 80;
			else if (dist < 32000f)
				return 160;

			return 320;
		}

		//debug
		void OnDrawGizmos()
		{
			Gizmos.DrawWireSphere(transform.position, 20f);
		}
	}
}
