/*
 * Produces cinematic flyby shots of a Viewable. The camera repositions on a random timer and keeps
 * the target framed by aiming at it and zooming. In follow mode, each shot places the camera near
 * the target in its local space and moves it with a copy of the target's velocity. In static mode,
 * the camera is placed where the target is predicted to pass, and it stays still. FixedUpdate
 * counts the shot timer down. When the timer expires, it picks a new cut and sets FOV and aim
 * instantly. Between cuts, it drifts the camera and eases FOV and rotation.
 */
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using System.Linq;
using UnityEngine;
using Falcon.Game2.Levels;
using Falcon.Audio;

namespace Falcon.Game2.Cameras
{
    public class FalconFlybyCamera : MonoBehaviour
    {
        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera Camera;
        public CameraShake Shake;

        [Header("Options")]
        public float MaxFieldOfView = 40f;
        public float MinFieldOfView = 5f;
        public float MaxCooldown = 7f;
        public float MinCooldown = 5f;

        public Viewable FollowTarget { get; private set; }
        public Vector3 Velocity { get; private set; } = Vector3.zero;
        public bool IsInStaticCameraMode { get; private set; }
        public bool IsFollowing => !IsInStaticCameraMode;

        /// <summary>
        /// Seconds left in the current shot. Static placement also reads it as the shot length.
        /// </summary>
        private float cooldown = 5f;

        private void Update()
        {
            // The listener uses the camera's own drift velocity, which is zero in static mode.
            Listener.Set3DAttributes(transform.position, Velocity, Camera.transform.forward, Camera.transform.up);
            Shake.SetCameraMinShake(0.1f);
        }

        private void FixedUpdate()
        {
            if (FollowTarget == null)
            {
                return;
            }

            cooldown -= Time.fixedDeltaTime;

            if (cooldown <= 0f)
            {
                // The new cooldown is chosen before repositioning because static placement reads
                // it as the shot length.
                cooldown = GetNewCooldown();

                ResetFlybyCameraToNewPosition();

                // @NOTE: Change field of view instantly
                Camera.fieldOfView = GetFieldOfView(FollowTarget);
                LookAtTargetInstantly(FollowTarget);
            }
            else
            {
                transform.position += Velocity * Time.fixedDeltaTime;
                float newFieldOfView = GetFieldOfView(FollowTarget);
                // FOV is recomputed from the current distance so the target keeps a steady
                // apparent size while the camera drifts.
                Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, newFieldOfView, 5f, Time.fixedDeltaTime);
                transform.rotation = SmoothDamp.Rotate(transform.rotation, Quaternion.LookRotation(FollowTarget.FlybyFocusPosition - transform.position, Vector3.up), 30f, Time.fixedDeltaTime);
            }
        }

        public void SetIsFollowing(bool isFollowing)
        {
            // Without a target, the call is ignored and the mode is left unchanged.
            if (FollowTarget == null)
            {
                return;
            }

            IsInStaticCameraMode = !isFollowing;
            cooldown = GetNewCooldown();

            ResetFlybyCameraToNewPosition();
            LookAtTargetInstantly(FollowTarget);
            // FOV is set after repositioning because it depends on the new distance to the target.
            Camera.fieldOfView = GetFieldOfView(FollowTarget);
        }

        public void SetFollowTarget(Viewable viewable)
        {
            // A null target clears the follow, and FixedUpdate then stops moving the camera.
            FollowTarget = viewable;
            cooldown = GetNewCooldown();

            if (FollowTarget != null)
            {
                ResetFlybyCameraToNewPosition();
                LookAtTargetInstantly(FollowTarget);
                Camera.fieldOfView = GetFieldOfView(FollowTarget);
            }
        }

        private void ResetFlybyCameraToNewPosition()
        {
            if (IsInStaticCameraMode)
            {
                transform.position = GetNewFlybyStaticPosition(FollowTarget, cooldown);
                Velocity = Vector3.zero;
            }
            else
            {
                (Vector3 position, Vector3 velocity) = GetNewFlybyFollowPositionVelocity(FollowTarget);
                transform.position = position;
                Velocity = velocity;
            }
        }

        private float GetFieldOfView(Viewable target)
        {
            // The result is the angle the target's MinimumDistance spans at the current range,
            // doubled. For example, with a size of 10 at 100 units, atan2 gives 5.7°, doubled to
            // 11.4°. At 10 units the result is 90°, which is clamped to MaxFieldOfView.
            return Mathf.Clamp(Mathf.Atan2(target.MinimumDistance, Vector3.Distance(transform.position, target.Position)) * Mathf.Rad2Deg * 2, MinFieldOfView, MaxFieldOfView);
        }

        private void LookAtTargetInstantly(Viewable target)
        {
            transform.rotation = Quaternion.LookRotation(target.FlybyFocusPosition - transform.position, Vector3.up);
        }

        private float GetNewCooldown()
        {
            return Random.Range(MinCooldown, MaxCooldown);
        }

        private static (Vector3 position, Vector3 velocity) GetNewFlybyFollowPositionVelocity(Viewable target)
        {
            float randomVelocityMultiplier = Random.Range(1f, 1f);
            Vector3 velocity = target.Velocity * randomVelocityMultiplier;
            // Vertical velocity is halved, so the camera climbs or dives less than the target and
            // the angle changes over the shot.
            velocity.y *= 0.5f;

            // This is a local offset with the sideways component up to ±8 sizes, the height at
            // least one size plus up to 15, and forward up to 4 sizes ahead.
            Vector3 position = new(Random.Range(-1f, 1f) * target.MinimumDistance * 8f, Random.Range(0f, 15f) + target.MinimumDistance, Random.Range(0f, target.MinimumDistance * 4f));
            // The sideways offset is pushed at least one MinimumDistance off the centre line. For
            // example, a roll of 4 with a size of 10 becomes 10, and -3 becomes -10.
            position.x = position.x > 0 ? Mathf.Clamp(position.x, target.MinimumDistance, float.MaxValue) : Mathf.Clamp(position.x, float.MinValue, -target.MinimumDistance);
            Vector3 worldPosition = target.Transform.TransformPoint(position);

            return (worldPosition, velocity);
        }

        private static Vector3 GetNewFlybyStaticPosition(Viewable target, float cameraShotLength)
        {
            Vector3 GetFastFlybyCameraPosition(Viewable t, float cameraShotSeconds)
            {
                // The camera is aimed at where the target will be halfway through the shot. For
                // example, a 6 s shot at 200 units/s puts it about 600 units ahead, plus a random
                // offset of 3 to 9 sizes.
                float predictionWindow = cameraShotSeconds / 2f;
                float minimumPositionDistance = Random.Range(t.MinimumDistance * 3f, t.MinimumDistance * 9f);
                return t.Position + (t.Velocity * predictionWindow) + (Random.onUnitSphere * minimumPositionDistance);
            }

            Vector3 GetSlowFlybyCameraPosition(Viewable t)
            {
                float minDist = Random.Range(t.MinimumDistance * 3f, t.MinimumDistance * 5f);
                Vector2 inFrontUnitCircle = Random.insideUnitCircle.normalized;

                // When the direction falls in front, the sideways part is raised to at least 0.75
                // so the camera sits off to the side. The y part is left as it is, so the result
                // is not renormalised.
                if (inFrontUnitCircle.y > 0f)
                {
                    float sign = Mathf.Sign(inFrontUnitCircle.x);
                    inFrontUnitCircle.x = (Mathf.Max(Mathf.Abs(inFrontUnitCircle.x), 0.75f)) * sign;
                }

                Vector3 randomDeviationPosition = new(inFrontUnitCircle.x * minDist, Random.Range(-1f, 3f), inFrontUnitCircle.y * minDist);
                Vector3 flatVelocity = t.Velocity;
                flatVelocity.y = 0f;
                // The camera leads by three seconds of horizontal velocity.
                return t.Position + (randomDeviationPosition) + (flatVelocity * 3f);
            }

            // Targets slower than 50 use the close placement, and faster ones use path prediction.
            Vector3 position = target.Speed < 50f ? GetSlowFlybyCameraPosition(target) : GetFastFlybyCameraPosition(target, cameraShotLength);
            return GetTerrainClampedPosition(position);
        }

        private static Vector3 GetTerrainClampedPosition(Vector3 position)
        {
            float terrainHeightAtPosition = TerrainTools.GetTerrainHeightAtPosition(position);
            // The camera is raised to at least 1 unit above the terrain at that point. Only static
            // positions pass through this clamp.
            position.y = Mathf.Max(terrainHeightAtPosition + 1f, position.y);
            return position;
        }
    }
}
