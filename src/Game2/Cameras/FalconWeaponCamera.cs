/*
 * Steers a camera that follows one munition through four states in FixedUpdate: riding on the
 * store while mounted, chasing it after launch, holding a fixed spot beside its path near impact,
 * then turning toward the target or impact point. SetMunitionToLookAt supplies the munition and
 * its Viewable, and the Mounted state expects one to be set because it reads ViewedMunition
 * without a null check. OnEnable puts the state back to Mounted and clears tracking data, but it
 * keeps the current munition. Each frame Update passes the camera pose to the audio listener, and
 * FixedUpdate eases the field of view toward a value that frames the target. Positions carried
 * across frames are stored in world space and converted to Unity space when used.
 */
using UnityEngine;

using Falcon.Audio;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.World;

namespace Falcon.Game2.Cameras
{
    public class FalconWeaponCamera : MonoBehaviour
    {
        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera Camera;

        /// <summary>
        /// Limits in degrees for the framing angle computed by GetFieldOfView.
        /// </summary>
        private const float MaxFieldOfView = 45f;
        private const float MinFieldOfView = 15f;

        public Viewable ViewTarget { get; private set; }
        public Munition ViewedMunition { get; private set; }
        private WeaponCameraState State;

        /// <summary>
        /// Kept in world space and converted with ToUnitySpace each frame of the PostImpact state.
        /// </summary>
        private Vector3 impactPositionWorld = Vector3.zero;
        /// <summary>
        /// Refreshed every FixedUpdate while a munition is set, so it holds the last known spot
        /// once the munition reference becomes null.
        /// </summary>
        private Vector3 lastWeaponPositionWorld = Vector3.zero;
        private Vector3 smoothedVelocity = Vector3.zero;
        private Vector3 smoothedAcceleration = Vector3.zero;
        private Target weaponTarget;

        // Terminal camera state
        private bool terminalCamInitialized = false;
        /// <summary>
        /// Chosen once on entry to the Terminal state and reused each frame after that, so the
        /// camera does not move while it pans.
        /// </summary>
        private Vector3 terminalCamWorldPos = Vector3.zero;

        private void OnEnable()
        {
            State = WeaponCameraState.Mounted;
            weaponTarget = null;
            impactPositionWorld = Vector3.zero;
            smoothedVelocity = Vector3.zero;
            smoothedAcceleration = Vector3.zero;
            terminalCamInitialized = false;
            terminalCamWorldPos = Vector3.zero;
        }

        private void Update()
        {
            // Only the listener update is skipped here; FixedUpdate has no pause check.
            if (FlightGame.Instance != null && FlightGame.Instance.IsPauseMenuOpen)
            {
                return;
            }

            // The listener's velocity is the viewed target's velocity, or zero when there is no
            // target.
            Listener.Set3DAttributes(Camera.transform.position,
                                     ViewTarget != null ? ViewTarget.Velocity : Vector3.zero,
                                     Camera.transform.forward,
                                     Camera.transform.up);
        }

        private void FixedUpdate()
        {
            // With no target the goal equals the current value, so the field of view stays where
            // it is.
            float targetFieldOfView = ViewTarget != null ? GetFieldOfView(ViewTarget) : Camera.fieldOfView;
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, targetFieldOfView, 10f, Time.fixedDeltaTime);

            // Track weapon position during flight/terminal for post-impact view
            if (ViewedMunition != null)
            {
                lastWeaponPositionWorld = ViewedMunition.GetWorldPosition();
            }

            switch (State)
            {
                case WeaponCameraState.Mounted:
                    // Check if the munition's aircraft switched weapons while we're mounted on a store
                    if (ViewedMunition != null && !ViewedMunition.IsLaunched)
                    {
                        var ownAircraft = ViewedMunition.GetComponentInParent<UniAircraft>();
                        if (ownAircraft != null)
                        {
                            Munition activeWeapon = ownAircraft.FireControl.GetActiveWeapon();
                            // If the active weapon is null, SetMunitionToLookAt returns early and
                            // the camera stays on the old store.
                            if (activeWeapon != ViewedMunition)
                            {
                                SetMunitionToLookAt(activeWeapon);
                            }
                        }
                    }

                    RunMountedView();

                    // On launch the smoothing state is cleared so the chase view starts with no
                    // lag. terminalCamInitialized is reset so the Terminal state picks a fresh
                    // spot for this munition.
                    if (ViewedMunition.IsLaunched)
                    {
                        smoothedAcceleration = Vector3.zero;
                        smoothedVelocity = Vector3.zero;
                        weaponTarget = null;
                        terminalCamInitialized = false;
                        State = WeaponCameraState.InFlight;
                    }
                    break;

                case WeaponCameraState.InFlight:
                    // If the munition disappears before reaching the Terminal state, the impact
                    // point is its last tracked position. weaponTarget is still null from launch,
                    // so the post-impact view looks at that point.
                    if (ViewedMunition == null)
                    {
                        State = WeaponCameraState.PostImpact;
                        impactPositionWorld = lastWeaponPositionWorld;
                        break;
                    }

                    // Once impact is less than 3 seconds away the state changes, and the view is
                    // not updated on that frame.
                    if (ViewedMunition.GetImpactInfo().TimeToImpact < 3f)
                    {
                        State = WeaponCameraState.Terminal;
                        break;
                    }

                    RunInFlightView(Time.fixedDeltaTime);
                    break;

                case WeaponCameraState.Terminal:

                    // impactPositionWorld and weaponTarget keep the values written on the last
                    // Terminal frame.
                    if (ViewedMunition == null)
                    {
                        State = WeaponCameraState.PostImpact;
                        break;
                    }

                    Vector3 unitySpaceImpactPosition = ViewedMunition.GetImpactInfo().Position;

                    RunTerminalView(unitySpaceImpactPosition, Time.fixedDeltaTime);

                    // Both values are refreshed every Terminal frame, so PostImpact uses the
                    // latest prediction.
                    weaponTarget = ViewedMunition.Target;
                    impactPositionWorld = unitySpaceImpactPosition.ToWorldSpace();
                    break;

                case WeaponCameraState.PostImpact:
                    // No code here leaves PostImpact; only OnEnable puts the state back to
                    // Mounted.
                    RunPostImpactView(weaponTarget, impactPositionWorld.ToUnitySpace(), Time.fixedDeltaTime);
                    break;
            }
        }

        /// <summary>
        /// Null is ignored, so the current munition stays. The state is left as it is; the new
        /// Viewable is also passed to the game's camera manager.
        /// </summary>
        public void SetMunitionToLookAt(Munition munitionToLookAt)
        {
            if (munitionToLookAt == null)
            {
                return;
            }

            ViewTarget = munitionToLookAt.Viewable;
            ViewedMunition = munitionToLookAt;
            FlightGame.Instance.Cameras.SetNewViewTarget(ViewTarget);
        }

        private void RunMountedView()
        {
            // The camera sits at the store's fixed offset and faces along the Viewable's forward
            // direction, using the aircraft's up so it rolls with the aircraft.
            transform.position = GetViewOffset(ViewedMunition);
            transform.rotation = Quaternion.LookRotation(ViewTarget.Forward, ViewedMunition.Ownship.transform.up);

            // Add some shake to it
            CameraShake.SetMinShake(0.02f);
        }

        private void RunInFlightView(float deltaTime)
        {
            // Both are smoothed with a factor of 1. Subtracting velocity/20 and acceleration/10
            // below pulls the camera back as the munition speeds up; a settled velocity of 300
            // along its path adds 15 units of lag.
            smoothedVelocity = SmoothDamp.Move(smoothedVelocity, ViewTarget.Velocity, 1.0f, deltaTime);
            smoothedAcceleration = SmoothDamp.Move(smoothedAcceleration, ViewTarget.Acceleration, 1.0f, deltaTime);

            float length = ViewedMunition.StoreData.Store.Length;
            float diameter = ViewedMunition.StoreData.Store.Diameter;

            // This is a slow sinusoidal wobble of up to 0.5 per axis, applied in the munition's
            // local frame before TransformDirection.
            Vector3 shakeOffset = new Vector3(Mathf.Sin(Time.time * 1.5f), Mathf.Cos(Time.time * 1.2f), Mathf.Sin(Time.time * 0.8f));
            shakeOffset *= 0.5f;

            // The camera sits three diameters above and three lengths behind. For example, length
            // 4 and diameter 0.3 give (0, 0.9, -12) before the wobble.
            Vector3 offset = new Vector3(0, diameter * 3, -length * 3);
            offset += shakeOffset;

            offset = ViewedMunition.transform.TransformDirection(offset);

            transform.position = GetViewOffset(ViewedMunition) + offset - smoothedVelocity / 20f - smoothedAcceleration / 10f;
            // The camera aims at where the target will be one second ahead, that is, position plus
            // velocity.
            Quaternion targetRotation = Quaternion.LookRotation((ViewTarget.Position + ViewTarget.Velocity) - transform.position, Vector3.up);
            transform.rotation = SmoothDamp.Rotate(transform.rotation, targetRotation, 1.0f, deltaTime);
        }

        private void RunTerminalView(Vector3 hitPosition, float deltaTime)
        {
            // middlePoint is halfway between the camera and the predicted impact point.
            Vector3 middlePoint = Vector3.Lerp(transform.position, hitPosition, 0.5f);

            // Lock in the camera offset and world position once on entry
            if (!terminalCamInitialized)
            {
                // The offset is horizontal and at right angles to the line toward impact, scaled
                // by half the munition speed, so a speed of 200 moves the camera 100 units
                // sideways from middlePoint. If impact is straight above or below, the cross
                // product is zero and the camera stays at middlePoint.
                Vector3 offsetDirection = Vector3.Cross(hitPosition - transform.position, Vector3.up).normalized;
                offsetDirection *= ViewedMunition.GetVelocity().magnitude / 2f;
                terminalCamWorldPos = (middlePoint + offsetDirection).ToWorldSpace();
                terminalCamInitialized = true;
            }

            // Camera stays pinned at the locked world position
            transform.position = terminalCamWorldPos.ToUnitySpace();

            // Only the rotation updates, always tracking the munition
            Quaternion targetRotation = Quaternion.LookRotation(ViewedMunition.transform.position - transform.position, Vector3.up);
            transform.rotation = SmoothDamp.Rotate(transform.rotation, targetRotation, 10f, deltaTime);
        }

        private void RunPostImpactView(Target target, Vector3 hitPosition, float deltaTime)
        {
            // The position is left where the last state put it; only the rotation turns, toward
            // the target if one was recorded, otherwise toward the impact point.
            Quaternion targetRotation = Quaternion.LookRotation((target != null ? target.transform.position : hitPosition) - transform.position, Vector3.up);
            transform.rotation = SmoothDamp.Rotate(transform.rotation, targetRotation, 10f, deltaTime);
        }

        private Vector3 GetViewOffset(Munition munition)
        {
            float length = munition.StoreData.Store.Length;
            float diameter = munition.StoreData.Store.Diameter;

            // This point is one diameter to the left of and below the munition's origin and half a
            // length behind it, converted to world coordinates by TransformPoint.
            Vector3 defaultOffset = new Vector3(-diameter * 1f, -diameter * 1f, -length * 0.5f);
            return munition.transform.TransformPoint(defaultOffset);
        }

        private float GetFieldOfView(Viewable target)
        {
            // The angle is 2·atan(3·MinimumDistance / distance) in degrees, clamped to 15–45. For
            // example, MinimumDistance 10 at distance 100 gives atan2(30,100) ≈ 0.29 rad, about
            // 33°; at distance 1000 it gives about 3.4°, which is clamped to 15.
            return Mathf.Clamp(Mathf.Atan2(target.MinimumDistance * 3.0f, Vector3.Distance(transform.position, target.Position)) * (2f * Mathf.Rad2Deg), FalconWeaponCamera.MinFieldOfView, FalconWeaponCamera.MaxFieldOfView);
        }

        /// <summary>
        /// States run in declared order, and no code here steps back to an earlier one.
        /// </summary>
        private enum WeaponCameraState
        {
            Mounted, InFlight, Terminal, PostImpact
        }
    }
}
