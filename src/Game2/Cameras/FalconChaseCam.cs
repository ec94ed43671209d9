/*
 * Drives a third-person camera that orbits a Viewable and feeds its pose to the audio listener.
 * Stick and mouse input set an elevation and an azimuth, and MoveCamera turns them into rotations
 * that combine with a smoothed look rotation. In relative mode the look direction follows the
 * target's motion, and in external mode it is fixed to world forward. Rotation and movement
 * normally run in FixedUpdate, but while GamePause reports paused, Update drives them on unscaled
 * time. SetChaseTarget must be called before any of this runs, because every per-frame step
 * returns early while ChaseTarget is null.
 */
using Cysharp.Threading.Tasks;
using Falcon.Audio;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using Falcon.Targeting;
using UnityEngine;
using Falcon.Game2.DataModel;

namespace Falcon.Game2.Cameras
{
    /// <summary>
    /// The orbit angles are in degrees. Elevation is kept within -75..75, and chaseAzimuth is left
    /// unwrapped.
    /// </summary>
    public class FalconChaseCam : MonoBehaviour
    {
        // @Note: This is a hacky fix to allow scaling fov range to render res adjustments
        public static float MinFOV = 25f;
        /// <summary>
        /// Both limits are static, so changing them affects every instance and also applies to
        /// later SetFOV calls.
        /// </summary>
        public static float MaxFOV = 120f;

        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera Camera;

        [Header("Motion")]
        public float LookSpeed = 90.0f;
        public float ChaseSpeed = 20f;

        [Header("Input")]
        public bool IsMouseLookActive;
        public bool IsQuickZoomActive;
        public Vector2 LookInput = Vector2.zero;
        public float ZoomDelta;

        public Viewable ChaseTarget { get; private set; }
        public bool IsRelative { get; private set; } = true;

        /// <summary>
        /// This holds the smoothed base orientation. The elevation and azimuth rotations are
        /// applied on top of it in MoveCamera.
        /// </summary>
        private Quaternion lookRotation = Quaternion.identity;
        private Quaternion azimuthRotation = Quaternion.identity;
        private Quaternion elevationRotation = Quaternion.identity;
        private float normalFOV = 50f;

        private float elevation;
        private float chaseAzimuth;
        /// <summary>
        /// Kept apart from chaseAzimuth, so switching modes with SetIsRelative restores each mode's
        /// own heading.
        /// </summary>
        private float externalAzimuth;

        private void OnEnable()
        {
            if (ChaseTarget != null)
            {
                SetChaseTarget(ChaseTarget);
            }
        }

        private void Update()
        {
            Vector3 velocity = ChaseTarget != null ? ChaseTarget.Velocity : Vector3.zero;
            // The listener is updated before the null and pause checks, so audio still tracks the
            // camera without a target or while the menu is open.
            Listener.Set3DAttributes(Camera.transform.position, velocity, Camera.transform.forward, Camera.transform.up);

            if (ChaseTarget == null)
            {
                return;
            }

            if (FlightGame.Instance != null && FlightGame.Instance.IsPauseMenuOpen)
            {
                return;
            }

            if (!IsQuickZoomActive)
            {
                // ZoomDelta is a rate per second on unscaled time. For example, 50 + 20 × 0.5
                // gives 60 before SetFOV clamps it. While quick zoom is held, the stored FOV is
                // frozen.
                float newFOV = normalFOV + ZoomDelta * Time.unscaledDeltaTime;
                SetFOV(newFOV, applyImmediately: false);
            }

            ApplyCameraFOV(IsQuickZoomActive ? GameSettings.Camera.QuickZoomFOV : normalFOV);

            // Translation in MoveCamera is skipped while paused, so here the camera only turns in
            // place.
            if (GamePause.IsPaused)
            {
                ApplyRotateInput(Time.unscaledDeltaTime);
                MoveCamera(Time.unscaledDeltaTime);
            }
        }

        private void FixedUpdate()
        {
            if (ChaseTarget == null)
            {
                return;
            }

            ApplyRotateInput(Time.fixedDeltaTime);
            MoveCamera(Time.fixedDeltaTime);
        }

        private Vector3 GetUpVector()
        {
            if (!IsRelative)
            {
                return Vector3.up;
            }

            // Roll follows the target's up vector only in relative mode with the Aircraft setting.
            // Any other value falls back to world up.
            Vector3 upVector = GameSettings.Camera.ChaseRoll switch
            {   
                Settings.ChaseRoll.Horizon => Vector3.up,
                Settings.ChaseRoll.Aircraft => ChaseTarget.Up,
                _ => Vector3.up
            };

            return upVector;
        }

        private void ApplyRotateInput(float deltaTime)
        {
            float yMouseCoefficient = GameSettings.Camera.InvertExternalMouseY ? -1f : 1f;

            float mouseActive = IsMouseLookActive ? 1f : 0f;

            float mouseLookSensitivity = GameSettings.Camera.MouseLookSensitivity;

            // mouseActive zeroes the mouse terms unless mouse look is held, so stick input alone
            // remains.
            float mouseLookX = Input.GetAxis("Mouse X") * mouseActive * mouseLookSensitivity;
            float mouseLookY = Input.GetAxis("Mouse Y") * mouseActive * yMouseCoefficient * mouseLookSensitivity;

            if (IsRelative)
            {
                // Auto-centre maps the stick deflection straight to an angle, so releasing the
                // stick returns the view to centre. The input range is given reversed, relative to
                // the azimuth call, to match the subtraction in the incremental branch.
                if (GameSettings.Camera.AutoCenterChase && !IsMouseLookActive)
                {
                    elevation = Maths.Remap(1f, -1f, -75f, 75f, LookInput.y + mouseLookY);
                }
                else
                {
                    elevation -= (LookInput.y + mouseLookY) * LookSpeed * deltaTime;
                }

                elevation = Mathf.Clamp(elevation, -75f, 75f);

                if (GameSettings.Camera.AutoCenterChase && !IsMouseLookActive)
                {
                    // A full stick deflection reaches ±160° from behind the target.
                    chaseAzimuth = Maths.Remap(-1f, 1f, -160f, 160f, LookInput.x + mouseLookX);
                }
                else
                {
                    chaseAzimuth += (LookInput.x + mouseLookX) * LookSpeed * deltaTime;
                }
            }
            else
            {
                elevation -= (LookInput.y + mouseLookY) * LookSpeed * deltaTime;
                elevation = Mathf.Clamp(elevation, -75f, 75f);

                externalAzimuth += (LookInput.x + mouseLookX) * LookSpeed * deltaTime;
                // Only external azimuth is wrapped. Chase azimuth is either remapped absolutely or
                // left to grow.
                externalAzimuth = Maths.ClampAngle(externalAzimuth);
            }

            // For view types other than Aircraft and Munition, a minimum of 5° is enforced on top
            // of the earlier clamp.
            if (ChaseTarget.ViewType != ViewType.Aircraft && ChaseTarget.ViewType != ViewType.Munition)
            {
                elevation = Mathf.Clamp(elevation, 5f, 75f);
            }
        }

        private void MoveCamera(float deltaTime)
        {
            Vector3 upVector = GetUpVector();
            // This blends the look direction from the nose toward the velocity direction between
            // 25 and 75 units/s. At 50 it is halfway, below 25 it is pure forward, and above 75 it
            // is pure velocity.
            float interpolator = Mathf.InverseLerp(25f, 75f, ChaseTarget.Velocity.magnitude);
            Vector3 motionVector = Vector3.Lerp(ChaseTarget.Forward, ChaseTarget.Velocity.normalized, interpolator);
            Vector3 lookVector = IsRelative ? motionVector: Vector3.forward;
            lookRotation = SmoothDamp.Rotate(lookRotation, Quaternion.LookRotation(lookVector, upVector), 2.5f, deltaTime);

            if(GameSettings.Camera.EnableSmoothing)
            {
                // Elevation turns about the axis perpendicular to both the look and up vectors.
                // The sign is negated so that positive elevation raises the view.
                elevationRotation = SmoothDamp.Rotate(elevationRotation, Quaternion.AngleAxis(-elevation, Vector3.Cross(lookVector, upVector)), GameSettings.Camera.SmoothingSpeed, deltaTime);
                float finalAzimuth = IsRelative ? chaseAzimuth : externalAzimuth;
                azimuthRotation = SmoothDamp.Rotate(azimuthRotation, Quaternion.AngleAxis(finalAzimuth, upVector), 10f, deltaTime);
            }
            else
            {
                elevationRotation =  Quaternion.AngleAxis(-elevation, Vector3.Cross(lookVector, upVector));
                float finalAzimuth = IsRelative ? chaseAzimuth : externalAzimuth;
                azimuthRotation = Quaternion.AngleAxis(finalAzimuth, upVector);
            }

            // The order is azimuth, then elevation, then the base look rotation.
            transform.rotation = azimuthRotation * elevationRotation * lookRotation;

            if (!GamePause.IsPaused)
            {
                // The goal leads the target by two physics steps of velocity. For example, 100
                // units/s with a 0.02 s step gives 4 units ahead.
                transform.position = SmoothDamp.Move(transform.position, ChaseTarget.Position + ChaseTarget.Velocity * Time.fixedDeltaTime * 2f, ChaseSpeed, deltaTime);
            }
        }

        public void SetFOV(float verticalFOV, bool applyImmediately)
        {
            // With applyImmediately false, only the stored value changes. ApplyCameraFOV then
            // eases the camera toward it each Update.
            normalFOV = Mathf.Clamp(verticalFOV, MinFOV, MaxFOV);

            if (applyImmediately)
            {
                Camera.fieldOfView = normalFOV;
            }
        }
        private void ApplyCameraFOV(float verticalFOV)
        {
            // The FOV eases on unscaled time, so zoom keeps working while paused.
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, verticalFOV, 10f, Time.unscaledDeltaTime);
        }

        public void SetFOVNormalized(float normalizedFOV)
        {
            // This remaps a -1..1 control value onto MinFOV..MaxFOV. It stores the result without
            // touching the camera.
            normalFOV = Maths.Remap(-1f, 1f, MinFOV, MaxFOV, normalizedFOV);
        }

        public void SetChaseTarget(Viewable viewable)
        {
            ChaseTarget = viewable;
            // The camera snaps onto the target's position, and MoveCamera then eases it out to the
            // lead point.
            transform.position = viewable.Position;

            if (IsRelative)
            {
                Vector3 upVector = GetUpVector();
                // The azimuth is zeroed but elevation is kept. Base and transform rotations snap
                // to the target's forward, so the view does not swing in from the old heading.
                chaseAzimuth = 0f;
                azimuthRotation = Quaternion.AngleAxis(chaseAzimuth, upVector);
                Vector3 lookVector = IsRelative ? ChaseTarget.Forward: Vector3.forward;
                lookRotation = Quaternion.LookRotation(lookVector, upVector);
                transform.rotation = Quaternion.LookRotation(viewable.Forward, upVector);
            }
        }

        public void SetIsRelative(bool isRelative)
        {
            IsRelative = isRelative;

            if (isRelative)
            {
                // Only entering relative mode recenters. Leaving it keeps elevation and the stored
                // external azimuth.
                RecenterCamera();
            }
        }

        public void RecenterCamera()
        {
            chaseAzimuth = 0f;
            elevation = 0f;
        }
    }
}
