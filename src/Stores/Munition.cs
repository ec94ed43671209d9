/*
 * Flies a carried, jettisoned or launched store with its own fixed-step integration rather than a
 * launched Rigidbody. Before Launch it only reports the carrier's or jettison rigidbody's velocity
 * to the Viewable. After Launch it integrates gravity, altitude-scaled drag and motor thrust,
 * blends in seeker steering, and writes the result to the transform. The self-destruct timer,
 * airburst height, proximity sphere and ray impact checks feed SelfDestruct, ExplodeAsAirburst or
 * Explode, which spawn effects, deal damage and destroy the object, with HasExploded stopping a
 * second detonation. InitializeSubStore must run before Launch so that motors, fins, seeker and
 * fire sound exist.
 */
using System;
using System.Collections.Generic;
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Effects.Visibility;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.World;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Shapes;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// Base class for a munition (bomb or missile).
    /// </summary>
    public class Munition : Store
    {
        [Header("Munition")]
        [SerializeField] private Viewable viewable;
        [SerializeField] private ShadowCasterMesh shadow;
        [SerializeField] private MaterialLibrary materialLibrary;
        [Header("Guidance")]
        public Target Target;
        /// <summary>
        /// Launch fills this from the nearest Target among the parents. Its rigidbody is excluded
        /// from hits, it is credited as the damage source, and before launch its velocity is the
        /// reported velocity.
        /// </summary>
        public Target Ownship;
        /// <summary>
        /// Kept in world space (Launch converts with ToWorldSpace) and converted back with
        /// ToUnitySpace for the transform, rays and GetUnityPosition. The velocity field is used
        /// unchanged in both spaces.
        /// </summary>
        private Vector3 position = Vector3.zero;
        private Vector3 velocity = Vector3.zero;
        /// <summary>
        /// Only read in the pre-launch branch, where it is differenced against the current velocity
        /// to get an acceleration.
        /// </summary>
        private Vector3 lastVelocity = Vector3.zero;
        private Quaternion rotation = Quaternion.identity;
        private Rigidbody jettisonedRigidbody;
        /// <summary>
        /// Stays -1 until a ray impact records the hit collider's layer; a crater is spawned only
        /// when this equals the terrain layer.
        /// </summary>
        private int impactLayer = -1;
        private Seeker seeker;
        private readonly List<Motor> Motors = new List<Motor>();
        private readonly List<Bomblet> bomblets = new List<Bomblet>();
        private DeployableFins fins;
        /// <summary>
        /// Null selects the air effect in Explode and ExplodeFakeToHideModel. A ray impact sets it
        /// from the hit collider, and ExplodeAsAirburst clears it.
        /// </summary>
        private PhysicMaterial impactMaterial;
        private StudioEventEmitter fireEmitter;
        private StudioEventEmitter windEmitter;
        /// <summary>
        /// Cached once in Awake so that Update can set the speed parameter without looking it up by
        /// name.
        /// </summary>
        private PARAMETER_ID windSpeedId;
        public string Name => name;
        public Seeker Seeker => seeker;
        public bool HasSeeker => seeker != null;
        public GuidanceType SeekerSignature
        {
            get
            {
                if (!HasSeeker)
                {
                    return GuidanceType.None;
                }

                return seeker.GuidanceProperties.GuideType;
            }
        }
        public bool IsJettisoned { get; private set; }
        public bool IsLaunched { get; private set; }
        public float SecondsSinceLaunch { get; private set; }
        public bool HasExploded { get; private set; }
        public Viewable Viewable => viewable;
        public Action OnDestroyed;
        /// <summary>
        /// Static buffers shared by every munition. Each query overwrites them, so results are only
        /// good until the next query. RaycastNonAlloc and OverlapSphereNonAlloc record at most
        /// eight entries.
        /// </summary>
        private static RaycastHit[] raycastHits = new RaycastHit[8];
        private static Collider[] overlapHits = new Collider[8];
        /// <summary>
        /// Launch adds every munition here and seeker-equipped ones to the second list; OnDestroy
        /// removes it from both.
        /// </summary>
        public static List<Munition> LaunchedMunitions = new List<Munition>();
        public static List<Munition> LaunchedMissiles = new List<Munition>();

        /// <summary>
        /// The fire emitter gets its event later in InitializeSubStore, so it must exist before
        /// that runs. Both emitters stop when the object is destroyed.
        /// </summary>
        private void Awake()
        {
            fireEmitter = gameObject.AddComponent<StudioEventEmitter>();
            fireEmitter.StopEvent = EmitterGameEvent.ObjectDestroy;
            windEmitter = gameObject.AddComponent<StudioEventEmitter>();
            windEmitter.Event = "event:/Effects/WindMotion";
            windSpeedId = windEmitter.GetParameterIdByName("Speed");
            windEmitter.StopEvent = EmitterGameEvent.ObjectDestroy;
        }

        private void Start()
        {

        }

        private void Update()
        {
            // The wind sound tracks the current speed only in flight; carried stores leave it
            // unset.
            if (IsLaunched)
            {
                windEmitter.SetParameter(windSpeedId, velocity.magnitude);
            }
        }

        /// <summary>
        /// Calculate the forces on the munition and return the new position and velocity.
        /// </summary>
        /// <param name="position">The Unity position.</param>
        /// <param name="velocity">The Unity-based velocity.</param>
        /// <param name="timeStep">The time step in seconds.</param>
        /// <param name="gravityModifier">The gravity modifier.</param>
        /// <returns>Unity position and Unity velocity.</returns>
        public (Vector3 position, Vector3 velocity) CalculatedUnguidedMovement(Vector3 position, Vector3 velocity,
            float timeStep, float gravityModifier)
        {
            // Gravity is multiplied by mass here and divided by mass below, so it accelerates at
            // gravity times gravityModifier whatever the mass. Drag grows with the square of speed
            // and is divided by mass, so heavier stores lose less speed.
            Vector3 gravityForce = Vector3.up * StoreData.Store.Mass * Physics.gravity.y * gravityModifier;
            Vector3 dragForce = -velocity.normalized * (velocity.sqrMagnitude * 0.5f) * StoreData.Store.Drag;

            // Scales drag by the relative air density at the height given in position.y.
            dragForce *= Atmosphere.DensityAtAltitudeMetersNormalized(position.y);

            Vector3 force = gravityForce + dragForce;

            Vector3 acceleration = new Vector3(force.x / StoreData.Store.Mass, force.y / StoreData.Store.Mass,
                force.z / StoreData.Store.Mass);
            // Velocity is updated first and the position uses the new velocity. Example: mass 227,
            // gravity -9.81, modifier 1, starting at rest (zero drag), timeStep 0.2: velocity
            // becomes (0, -1.962, 0) and the position drops 0.3924.
            velocity += acceleration * timeStep;

            position += velocity * timeStep;

            return (position, velocity);
        }

        /// <summary>
        /// Test whether a line crosses an object to see the point of collision.
        /// </summary>
        /// <param name="start">Starting point of the ray (unity position).</param>
        /// <param name="end">Ending point of the ray (unity position).</param>
        /// <returns>Tuple with whether or not the line hit an object, the hit object, and the hit normal.</returns>
        public (bool, RaycastHit) RunHitDetectionLine(Vector3 start, Vector3 end)
        {
            // Only terrain and buildings are tested, so impact prediction ignores aircraft.
            int raycastLayerMask = LayerIDs.Terrain.Mask | LayerIDs.Building.Mask;
            Vector3 direction = (end - start).normalized;
            float distance = Vector3.Distance(start, end);

            int hitCount = Physics.RaycastNonAlloc(start, direction, raycastHits, distance, raycastLayerMask);

            // The nearest valid hit is moved to the first buffer entry.
            bool hitSomething = SelectNearestValidHit(hitCount);

            // When nothing valid was hit, the first entry keeps whatever the buffer held before,
            // so callers must check the bool before using the hit.
            return (hitSomething, raycastHits[0]);
        }

        private void FixedUpdate()
        {
            // not yet launched, reset position and calculate velocity based on parent
            if (!IsLaunched)
            {
                // calculate velocity
                Vector3 trueVelocity = Ownship != null ? Ownship.Velocity : velocity;
                // A jettisoned store reports its physics velocity; a carried one reports the
                // carrier's.
                Vector3 shownVelocity = IsJettisoned ? jettisonedRigidbody.velocity : trueVelocity;
                // Example: lastVelocity (0, 0, 200), current (0, 0, 200.5) and fixedDeltaTime 0.02
                // give an acceleration of 25 along z.
                Vector3 carriedAcceleration = (shownVelocity - lastVelocity) / Time.fixedDeltaTime;

                viewable.UpdateStats(transform.position, shownVelocity, carriedAcceleration, 0);

                lastVelocity = shownVelocity;

                return;
            }

            // This clock drives SeekerDelay, ArmTime and SelfDestruct; it counts only fixed steps
            // after Launch.
            SecondsSinceLaunch += Time.fixedDeltaTime;

            // update motors
            foreach (Motor motor in Motors)
            {
                // Motors step before their thrust is summed below, so this step's thrust reflects
                // this step's update.
                motor.Update(Time.fixedDeltaTime, velocity);
            }

            // forces
            Vector3 gravityForce = Vector3.up * StoreData.Store.Mass * Physics.gravity.y;
            Vector3 dragForce = -velocity.normalized * (velocity.sqrMagnitude * 0.5f) * StoreData.Store.Drag;

            dragForce *= Atmosphere.DensityAtAltitudeMetersNormalized(position.y);

            Vector3 thrustForce = Vector3.zero;
            foreach (Motor motor in Motors)
            {
                thrustForce += transform.forward * motor.Thrust;
            }

            Vector3 force = gravityForce + dragForce + thrustForce;

            Vector3 acceleration = new Vector3(force.x / StoreData.Store.Mass, force.y / StoreData.Store.Mass,
                force.z / StoreData.Store.Mass);

            // The nose direction that pure ballistic flight would hold, aligned with the current
            // velocity.
            Quaternion lookRotation = Quaternion.LookRotation(velocity, transform.up);
            Vector3 unguidedVelocity = velocity + acceleration * Time.fixedDeltaTime;
            // Guidance runs only after the seeker delay, with a target, and while the seeker
            // already reports tracking; otherwise the munition flies ballistically in the else
            // branch.
            if (StoreData.HasGuidance && SecondsSinceLaunch > StoreData.Guidance.SeekerDelay && Target != null &&
                seeker.IsTracking)
            {
                seeker.AssignTarget(Target);
                seeker.Update();

                // lerp between proportional and pursuit based on angle between velocity and target velocity.
                float velocityDifferential = Vector3.Dot(velocity - Target.Velocity, transform.forward);
                // Example: a closing speed of 50 along the nose gives 0.5, an even blend of
                // pursuit and proportional. At 100 or more it is fully proportional; at 0 or less
                // it is pure pursuit. Prediction scales the result, so 0 keeps pursuit only.
                float differentialLerp = Mathf.InverseLerp(0, 100, velocityDifferential);
                differentialLerp *= StoreData.Guidance.Prediction;

                Quaternion calculatedSeekerRotation =
                    Quaternion.Slerp(seeker.RunPursuitGuidance(), seeker.RunProportionalGuidance(velocity),
                        differentialLerp);

                // lerp between unguided and guided based on speed.
                float unguidedLerp =
                    Mathf.InverseLerp(StoreData.Guidance.SpeedMinimum, StoreData.Guidance.SpeedOptimal,
                        velocity.magnitude);

                Vector3 unguidedForwardVector = Vector3.Slerp(unguidedVelocity.normalized, transform.forward,
                    unguidedLerp);
                // The direction is blended between the ballistic path and the nose, and the length
                // is the unguided velocity's component along it. It equals the unguided speed only
                // when the two directions agree; at 60 degrees between them half remains.
                velocity = unguidedForwardVector *
                           Vector3.Dot(unguidedForwardVector, unguidedVelocity); // preserve velocity magnitude
                position += velocity * Time.fixedDeltaTime;

                // Rotation is capped by the lower of the configured turn rate and the G limit at
                // the current speed, both in degrees per second.
                float turnRate = GetMaxTurnRateAtSpeed(unguidedVelocity.magnitude, StoreData.Guidance.MaxTurnRate,
                    StoreData.Guidance.MaxG);

                // At low speed the nose keeps following the velocity; at optimal speed it follows
                // the seeker's blend.
                Quaternion unguidedBlendedRotation =
                    Quaternion.Slerp(lookRotation, calculatedSeekerRotation, unguidedLerp);

                // Responsiveness eases the nose toward the guidance; the turn rate caps each step.
                rotation = Quaternion.RotateTowards(rotation, SmoothDamp.Rotate(rotation, unguidedBlendedRotation,
                    StoreData.Guidance.Responsiveness, Time.fixedDeltaTime), turnRate * Time.fixedDeltaTime);
            }
            else
            {
                // Without guidance the nose eases toward the velocity at a fixed responsiveness of
                // 1.
                rotation = SmoothDamp.Rotate(rotation, lookRotation, 1.0f, Time.fixedDeltaTime);
                velocity = unguidedVelocity;
                position += velocity * Time.fixedDeltaTime;
            }

            // detonation logic, if applicable
            if (!HasExploded && StoreData.HasWarhead && SecondsSinceLaunch > StoreData.Warhead.SelfDestruct)
            {
                // Destroy is deferred to the end of the frame, so the rest of this step, and any
                // further step in this frame, still runs after a self-destruct; HasExploded keeps
                // it from exploding again.
                SelfDestruct();
            }

            // The transform is written only at the end of this step, so the airburst and proximity
            // checks use the previous step's placement.
            if (!HasExploded && StoreData.HasWarhead && StoreData.Warhead.Fuze == FuzeType.Airburst &&
                SecondsSinceLaunch >= StoreData.Warhead.ArmTime &&
                TerrainTools.GetHeightAboveTerrainAtPosition(transform.position) <
                StoreData.Warhead.BurstHeight)
            {
                ExplodeAsAirburst();
            }

            // Unlike RunHitDetectionLine, flight collisions include aircraft and hitboxes.
            int collisionLayerMask = LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Terrain.Mask |
                                     LayerIDs.Building.Mask;

            if (!HasExploded && StoreData.HasWarhead && StoreData.Warhead.Fuze == FuzeType.Proximity &&
                SecondsSinceLaunch >= StoreData.Warhead.ArmTime)
            {
                Vector3 point = transform.position; // should be unity space
                float radius = StoreData.Warhead.ProximityDistance;

                // Any count above zero detonates. The eight-entry buffer limits only how many
                // colliders are recorded, not whether one is detected.
                if (Physics.OverlapSphereNonAlloc(point, radius, overlapHits, collisionLayerMask) > 0)
                {
                    ExplodeAsAirburst();
                }
            }

            // move
            Vector3 rayOrigin = position.ToUnitySpace();
            Vector3 rayDirection = velocity.normalized;
            float rayDistance = velocity.magnitude * Time.fixedDeltaTime;

            // overrides the above if the bomb detects a collision before then
            int hitCount = Physics.RaycastNonAlloc(rayOrigin, rayDirection, raycastHits, rayDistance,
                collisionLayerMask);

            // Checking HasExploded first means that a self-destruct, airburst or proximity burst
            // earlier in this step skips impact handling.
            bool hitSomething = !HasExploded && SelectNearestValidHit(hitCount);

            if (hitSomething)
            {
                // Recorded before Explode, which uses the material and layer to pick the effect
                // and decide on a crater.
                impactMaterial = raycastHits[0].collider.sharedMaterial;
                impactLayer = raycastHits[0].collider.gameObject.layer;

                // Searching the parents lets a hit on a hitbox child reach the Damageable on its
                // owner.
                Damageable damageScript = raycastHits[0].collider.GetComponentInParent<Damageable>();

                if (damageScript != null && StoreData.HasWarhead)
                {
                    // Direct impact damage goes only to the struck object; Explode then adds
                    // splash damage at the same point.
                    DamageSource damage = new DamageSource(StoreData.Warhead.ImpactDamage,
                        StoreData.Warhead.ImpactPenetration, 0, 0, Ownship,
                        raycastHits[0].collider, raycastHits[0].point, true, StoreData.Store.DisplayName);

                    damageScript.ApplyDamageFromImpact(damage);
                }

                Explode(raycastHits[0].point, true);
            }
            else
            {
                // move normally if not hitting
                transform.position = position.ToUnitySpace();
                transform.rotation = rotation;
            }

            // Still runs after a detonation this step, because destruction takes effect only at
            // the end of the frame.
            viewable.UpdateStats(position.ToUnitySpace(), velocity, acceleration, 0);
        }

        private void OnDestroy()
        {
            // Only launched or jettisoned munitions are removed from the static lists.
            if (IsLaunched || IsJettisoned)
            {
                LaunchedMunitions.Remove(this);
                LaunchedMissiles.Remove(this);
            }

            OnDestroyed?.Invoke();
        }
        
        private void OnTriggerEnter(Collider other)
        {
        }

        /// <summary>
        /// Returns the maximum turn rate in any plane.
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="maxTurnRate"></param>
        /// <param name="maxG"></param>
        /// <returns>Maximum turn rate in degrees on any axis.</returns>
        private float GetMaxTurnRateAtSpeed(float speed, float maxTurnRate, float maxG)
        {
            float gLimitedTurnRate = FlightCalculator.CalculateGLimitedTurnRateDeg(speed, maxG);

            return Mathf.Min(maxTurnRate, gLimitedTurnRate);
        }

        public void SetTarget(Target target)
        {
            Target = target;
            // Without a seeker the target is only stored; a seeker gets it at once as well as on
            // later guided steps.
            if (seeker != null)
            { 
                seeker.AssignTarget(target);
            }
        }

        public void Launch(Vector3 inheritedVelocity)
        {
            // A second Launch does nothing, so motors are not primed again and the lists get no
            // duplicate.
            if (IsLaunched)
            {
                return;
            }

            // Must come before SetParent(null), because the search walks the current parent
            // hierarchy.
            Ownship = GetComponentInParent<Target>();
            
            transform.SetParent(null);
            // Resets to unit scale after unparenting, whatever scale the carrier hierarchy gave
            // it.
            transform.localScale = Vector3.one;
            EnableVisibilityEnhancement();

            position = transform.position.ToWorldSpace();
            rotation = transform.rotation;
            // The caller supplies the starting velocity; from here on FixedUpdate integrates it.
            velocity = inheritedVelocity;

            IsLaunched = true;
            HasExploded = false;
            viewable.enabled = true;
            shadow.SetShadowVisible(true);
            fireEmitter.Play();
            windEmitter.Play();

            // Motors are primed here, and FixedUpdate's Motor.Update calls then drive their
            // thrust.
            foreach (Motor motor in Motors)
            {
                motor.Prime();
            }

            if (fins != null)
            {
                fins.Deploy();
            }

            if (HasSeeker)
            {
                LaunchedMissiles.Add(this);
                // The seeker gets the current Target, which may be null if none was set.
                seeker.AssignTarget(Target);
            }

            LaunchedMunitions.Add(this);
        }

        public bool GetIsTargetTrackable()
        {
            // False without a seeker or a target; otherwise the seeker's own visibility test
            // decides.
            if (!HasSeeker || Target == null)
            {
                return false;
            }

            return seeker.GetIsTargetVisibleToSeeker(Target);
        }

        /// <summary>
        /// Converts the stored world-space position to Unity space; GetWorldPosition returns it
        /// unchanged.
        /// </summary>
        public Vector3 GetUnityPosition()
        {
            return position.ToUnitySpace();
        }

        public Vector3 GetWorldPosition()
        {
            return position;
        }

        public Quaternion GetRotation()
        {
            return rotation;
        }

        public Vector3 GetVelocity()
        {
            return velocity;
        }

        public float GetTimeBeforeSelfDestruct()
        {
            // Without a warhead a fixed 30 is reported, the same as the WarheadProperties default.
            // With a warhead the value can go negative once the fuse time has passed.
            if (StoreData.Warhead == null)
            {
                return 30;
            }

            return StoreData.Warhead.SelfDestruct - SecondsSinceLaunch;
        }

        public (float TimeToImpact, Vector3 Position) GetImpactInfo()
        {
            // With a seeker target, the time is the straight-line distance over the speed
            // component toward the target. Example: 3000 away at 300 toward it gives 10 seconds.
            if (HasSeeker && seeker.HasTarget)
            {
                Vector3 separationVector = seeker.Target.Position - transform.position;

                Vector3 lineOfSightUnitVector = separationVector.normalized;

                Vector3 projectedVelocityVector = Vector3.Project(velocity, lineOfSightUnitVector);

                float projectedVelocityMagnitude = projectedVelocityVector.magnitude;

                // (Distance) / (Projected velocity towards target) = Time
                return (Vector3.Distance(seeker.Target.Position, transform.position) / projectedVelocityMagnitude,
                    seeker.Target.Position);
            }
            else
            {
                bool hitSomething = false;
                // The ballistic path is stepped at ten times the fixed step for up to 10 seconds.
                // At a fixed step of 0.02 that is about 50 steps of 0.2 seconds, each casting only
                // against terrain and buildings.
                float pointTimeStep = Time.fixedDeltaTime * 10;
                float maxTime = 10;
                RaycastHit impactPoint = new RaycastHit();

                Vector3 newPosition = position.ToUnitySpace();
                Vector3 oldPosition = newPosition;
                Vector3 newVelocity = velocity;

                float timeToImpact = 0;

                while (timeToImpact < maxTime && !hitSomething)
                {
                    (newPosition, newVelocity) = CalculatedUnguidedMovement(newPosition, newVelocity, pointTimeStep, 1);

                    (hitSomething, impactPoint) = RunHitDetectionLine(oldPosition, newPosition);

                    oldPosition = newPosition;

                    if (!hitSomething)
                    {
                        // On a miss the last predicted point is kept, so no impact within 10
                        // seconds returns the end of the predicted path.
                        impactPoint.point = newPosition;
                        // The time advances only on a miss, so a hit reports the time at the start
                        // of the segment that struck.
                        timeToImpact += pointTimeStep;
                    }
                }

                return (timeToImpact, impactPoint.point);
            }
        }

        public override void Jettison(Vector3 inheritedVelocity)
        {
            // A jettisoned store is not launched; FixedUpdate stays in its pre-launch branch and
            // reads this rigidbody's velocity.
            jettisonedRigidbody = PhysicalizeStore(inheritedVelocity);
            IsJettisoned = true;
        }

        private void ExplodeAsAirburst()
        {
            if (HasExploded)
            {
                return;
            }

            // Clearing the material makes the effect choice below always use the air effect.
            impactMaterial = null;

            if (StoreData.Warhead.IsClusterMunition)
            {
                // A cluster airburst hides the model, releases the bomblets and removes the empty
                // body, which must not act any further.
                ExplodeFakeToHideModel(transform.position);
                LaunchBomblets();
                Destroy(gameObject);
            }
            else
            {
                Explode(transform.position, true);
            }
        }

        public void SelfDestruct()
        {
            // Self-destruct always uses the air effect and deals no damage.
            Instantiate(Resources.Load(StoreData.Effects.Air), transform.position,
                Quaternion.identity);

            foreach (Motor motor in Motors)
            {
                motor.Destroy();
            }

            // Set before Destroy, which takes effect only at the end of the frame, so the rest of
            // this fixed step sees the munition as exploded.
            HasExploded = true;
            Destroy(gameObject);
        }

        /// <summary>
        /// Chooses the effect the same way as Explode, but deals no damage and keeps the object. It
        /// hides the model and visibility aids and marks the munition exploded.
        /// </summary>
        private void ExplodeFakeToHideModel(Vector3 impactPoint)
        {
            if (impactMaterial == null)
            {
                Instantiate(Resources.Load(StoreData.Effects.Air), transform.position,
                    Quaternion.identity);
            }
            else if (materialLibrary.IsWater(impactMaterial))
            {
                Instantiate(Resources.Load(StoreData.Effects.Water), impactPoint,
                    Quaternion.identity);
            }
            else
            {
                Instantiate(Resources.Load(StoreData.Effects.Ground), transform.position,
                    Quaternion.identity);

                if (impactLayer == LayerIDs.Terrain.ID)
                {
                    WorldCraters.Instance.SpawnCrater(impactPoint, StoreData.Effects.CraterSize);
                }
            }

            DisableVisibilityEnhancement();
            Model.SetActive(false);
            HasExploded = true;
        }

        public void Explode(Vector3 impactPoint, bool inflictDamage)
        {
            // A second call only removes the object; it spawns no effect and deals no damage
            // again.
            if (HasExploded)
            {
                Destroy(this.gameObject);
                return;
            }

            // No material means an air effect. Water places its effect at the impact point.
            // Anything else uses the ground effect and adds a crater only on the terrain layer.
            if (impactMaterial == null)
            {
                Instantiate(Resources.Load(StoreData.Effects.Air), transform.position,
                    Quaternion.identity);
            }
            else if (materialLibrary.IsWater(impactMaterial))
            {
                Instantiate(Resources.Load(StoreData.Effects.Water), impactPoint,
                    Quaternion.identity);
            }
            else
            {
                Instantiate(Resources.Load(StoreData.Effects.Ground), transform.position,
                    Quaternion.identity);

                if (impactLayer == LayerIDs.Terrain.ID)
                {
                    WorldCraters.Instance.SpawnCrater(impactPoint, StoreData.Effects.CraterSize);
                }
            }

            if (inflictDamage && StoreData.HasWarhead)
            {
                // Splash damage reaches everything within BlastRadius through Explosion.Trigger,
                // with Ownship credited as the source.
                Explosion explosion = new Explosion(impactPoint, StoreData.Warhead.Force,
                    StoreData.Warhead.BlastRadius);

                DamageSource damage = new DamageSource(
                    StoreData.Warhead.SplashDamage, StoreData.Warhead.SplashPenetration,
                    30, 2, Ownship,
                    null, impactPoint, true, StoreData.Store.DisplayName);

                Explosion.Trigger(explosion, damage);
            }

            foreach (Motor motor in Motors)
            {
                motor.Destroy();
            }

            HasExploded = true;
            Destroy(gameObject);
        }

        /// <summary>
        /// Store.InitializeStore calls this after the model has been instantiated, so named child
        /// transforms can be found.
        /// </summary>
        protected override void InitializeSubStore(StoreData storeData)
        {
            if (storeData.HasFinDeploy)
            {
                fins = new DeployableFins(storeData.FinDeploy, transform);
            }

            if (storeData.HasWarhead && storeData.Warhead.IsClusterMunition)
            {
                // Bomblets are created now as hidden children and are released only by a cluster
                // airburst.
                SpawnBomblets();
            }

            if (storeData.HasGuidance)
            {
                seeker = new Seeker(storeData.Guidance, transform);
            }

            // The fire sound comes from the store data; Launch plays it.
            fireEmitter.Event = storeData.Store.FireSound;

            foreach (MotorStageProperties motorStage in storeData.MotorStages)
            {
                // A stage whose FX parent is not found in the model gets no motor and so produces
                // no thrust.
                if (GetChildTransform(motorStage.FXParent) != null)
                {
                    Motor motor = new Motor(motorStage, GetChildTransform(motorStage.FXParent),
                        GetChildTransform(motorStage.Discard));
                    Motors.Add(motor);
                }
            }
        }

        private bool IsValidHit(RaycastHit hit)
        {
            // A hit without a rigidbody, or any hit while Ownship is null, counts as valid;
            // otherwise only the carrier's own rigidbody is rejected.
            return hit.rigidbody == null || Ownship == null || (Ownship != null && hit.rigidbody != Ownship.Rigidbody);
        }

        /// <summary>
        /// Moves the nearest of the first hitCount hits that IsValidHit accepts to the first buffer
        /// entry; false when none is valid.
        /// </summary>
        private bool SelectNearestValidHit(int hitCount)
        {
            int nearest = -1;
            for (int i = 0; i < hitCount; i++)
            {
                // Unity does not sort RaycastNonAlloc results, so the nearest hit is found by
                // scanning. Example: valid hits at distances 12, 5 and 9 choose index 1, which is
                // swapped to the front.
                if (IsValidHit(raycastHits[i]) && (nearest < 0 || raycastHits[i].distance < raycastHits[nearest].distance))
                {
                    nearest = i;
                }
            }

            if (nearest > 0)
            {
                (raycastHits[0], raycastHits[nearest]) = (raycastHits[nearest], raycastHits[0]);
            }

            return nearest >= 0;
        }

        private void SpawnBomblets()
        {
            // Runs once at initialization, creating BombletCount instances parented to this
            // munition.
            GameObject bombletPrefab = Resources.Load("Stores/_Bomblet") as GameObject;

            for (int i = 0; i < StoreData.Warhead.BombletCount; i++)
            {
                GameObject bomblet = Instantiate(bombletPrefab, transform);

                Bomblet bombletScript = bomblet.GetComponent<Bomblet>();

                bomblets.Add(bombletScript);
            }
        }

        private void LaunchBomblets()
        {
            Vector3 worldPosition = position;

            foreach (Bomblet bomblet in bomblets)
            {
                // Each bomblet gets the parent's velocity plus a random offset up to BombletSpread
                // long. With spread 8 that is up to 8 in any direction, and all start from the
                // same world position.
                Vector3 bombletVelocity = UnityEngine.Random.insideUnitSphere * StoreData.Warhead.BombletSpread;
                bombletVelocity += velocity;
                bomblet.Launch(StoreData, Ownship, worldPosition, bombletVelocity);
                bomblet.enabled = true;
            }
        }
    }
}
