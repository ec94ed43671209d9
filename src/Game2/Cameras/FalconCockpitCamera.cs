/*
 * Drives the first-person cockpit view for an ownship aircraft and keeps a spawned cockpit model
 * aligned with it. Input in Update sets target elevation and azimuth, either mapped from the stick
 * or accumulated from stick and mouse, and padlock mode overwrites them with angles toward a
 * target. FixedUpdate, or Update while paused, eases the actual angles toward those targets, adds
 * a shoulder offset at large yaw, and builds the final rotation from the camera dummy's
 * orientation. LateUpdate then places the camera at the dummy. SetOwnship must be called first,
 * because the per-frame methods do nothing while Ownship is null.
 */
using Falcon.Audio;
using Falcon.Game2.Settings;
using Falcon.Game2.Cameras;
using Falcon.Cockpits;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    public class FalconCockpitCamera : MonoBehaviour
    {
        /// <summary>
        /// These are static, so all cockpit cameras share the same FOV limits.
        /// </summary>
        public static float MinFOV = 25f;
        public static float MaxFOV = 120f;

        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera Camera;
        public Cockpit DefaultCockpit;

        [Header("Motion")]
        public bool UsePadlockMode;
        public bool IsMouseLookActive;
        public bool IsQuickZoomActive;
        /// <summary>
        /// This supplies the per-aircraft limits used throughout: MaxYaw, MaxPitchUp, MaxPitchDown,
        /// ShoulderPeek and PitchDownOffset. SetOwnship replaces it.
        /// </summary>
        public UniCockpitProperties Motion;

        [Header("Input")]
        public Vector2 LookInput = Vector2.zero;
        public float ZoomDelta;

        public UniAircraft Ownship { get; private set; }
        /// <summary>
        /// This dereferences Ownship, so any caller must check Ownship for null first, as the
        /// update methods do.
        /// </summary>
        public Transform OwnshipCameraDummy => Ownship.CockpitCameraLocation;
        public Target PadlockTarget { get; private set; }
        public bool HasValidCockpit => activeCockpit != null;

        private Cockpit activeCockpit;
        private Quaternion cockpitRotation = Quaternion.identity;
        private Quaternion lookDownOffset = Quaternion.identity;
        private Quaternion azimuthRotation = Quaternion.identity;
        private Quaternion elevationRotation = Quaternion.identity;
        /// <summary>
        /// Each axis has a target, written by input or padlock, and an actual value that eases
        /// toward it. The angles are in degrees relative to the dummy.
        /// </summary>
        private float elevationTarget;
        private float elevationActual;
        private float azimuthTarget;
        private float azimuthActual;
        private Vector3 shoulderOffset = Vector3.zero;
        private float normalFOV = 50f;

        private void OnEnable()
        {
            if (Ownship != null)
            {
                // Re-enabling snaps the view back to centre and re-reads the dummy's orientation.
                ResetRotation();
            }

            if (activeCockpit != null)
            {
                // The cockpit displays are shown only while this camera is enabled.
                activeCockpit.ShowDisplays(true);
            }
        }

        private void OnDisable()
        {
            if (activeCockpit != null)
            {
                activeCockpit.ShowDisplays(false);
            }
        }

        private void ResetRotation()
        {
            azimuthTarget = 0f;
            azimuthActual = 0f;
            azimuthRotation = Quaternion.identity;
            elevationTarget = 0f;
            elevationActual = 0f;
            elevationRotation = Quaternion.identity;
            cockpitRotation = OwnshipCameraDummy.rotation;
        }

        private void Update()
        {
            if (Ownship == null)
            {
                return;
            }

            if (FlightGame.Instance != null && FlightGame.Instance.IsPauseMenuOpen)
            {
                return;
            }

            if (!IsQuickZoomActive)
            {
                float newFOV = normalFOV + ZoomDelta * Time.unscaledDeltaTime;
                SetFOV(newFOV, applyImmediately: false);
            }

            ApplyCameraFOV(IsQuickZoomActive ? GameSettings.Camera.QuickZoomFOV : normalFOV);

            // Input is read every frame, even while paused, so the view can still be turned.
            ProcessCameraInput(Time.unscaledDeltaTime);

            if (GamePause.IsPaused)
            {
                TranslateCamera(Time.unscaledDeltaTime);
                RotateCameraAuto(Time.unscaledDeltaTime);
                ApplyCameraMovement();
            }

            // The listener takes its velocity from the aircraft's rigidbody rather than from the
            // camera.
            Listener.Set3DAttributes(Camera.transform.position, Ownship.Rigidbody.velocity, Camera.transform.forward, Camera.transform.up);
        }

        private void FixedUpdate()
        {
            if (Ownship == null || OwnshipCameraDummy == null)
            {
                return;
            }

            TranslateCamera(Time.fixedDeltaTime);
            RotateCameraAuto(Time.fixedDeltaTime);
            ApplyCameraMovement();
        }

        private void LateUpdate()
        {
            if (Ownship == null || OwnshipCameraDummy == null)
            {
                return;
            }

            // The camera is placed here, after the physics updates, in the dummy's local space.
            // Because of this, shoulderOffset shifts it sideways relative to the seat.
            transform.position = OwnshipCameraDummy.TransformPoint(shoulderOffset);

            if (HasValidCockpit)
            {
                 // The cockpit model is kept at the aircraft's origin, and ApplyCameraMovement
                 // copies the aircraft's rotation to it.
                 activeCockpit.transform.position = Ownship.transform.position;
            }
        }

        private void TranslateCamera(float deltaTime)
        {
            float normalizedAzimuth = azimuthActual / Motion.MaxYaw;
            // There is no peek until the eased yaw passes half of MaxYaw, and the full
            // ShoulderPeek applies at MaxYaw. For example, with MaxYaw 120 and azimuth 90, the
            // normalised value is 0.75, the weight is 0.5, and the camera shifts half the peek
            // toward the look side.
            float weight = Mathf.InverseLerp(0.5f, 1f, Mathf.Abs(normalizedAzimuth));
            float xShoulderOffset = Motion.ShoulderPeek * weight * Mathf.Sign(normalizedAzimuth);
            shoulderOffset.x = xShoulderOffset;
        }

        private void RotateCameraAuto(float deltaTime)
        {
            if (UsePadlockMode)
            {
                if (PadlockTarget != null)
                {
                    PadlockToTarget(deltaTime);
                }
                else
                {
                    // With padlock on but no target, the view returns to centre and manual input
                    // is ignored.
                    elevationTarget = 0f;
                    azimuthTarget = 0f;
                }
            }

            RotateCameraFinal(deltaTime);
            // The dummy's rotation is sampled after the angles are updated and before
            // ApplyCameraMovement composes them.
            cockpitRotation = OwnshipCameraDummy.rotation;
        }

        private void ProcessCameraInput(float deltaTime)
        {
            if (GameSettings.Camera.AutoCenterCockpit && !IsMouseLookActive)
            {
                // Positive stick Y looks up toward -MaxPitchUp, and negative Y looks down toward
                // MaxPitchDown. For example, Y = 0.5 with MaxPitchUp 60 gives -30.
                elevationTarget = LookInput.y > 0f ? Mathf.Lerp(0f, -Motion.MaxPitchUp, LookInput.y) : Mathf.Lerp(0f, Motion.MaxPitchDown, Mathf.Abs(LookInput.y));
                azimuthTarget = Maths.Remap(-1f, 1f, -Motion.MaxYaw, Motion.MaxYaw, LookInput.x);
            }
            else
            {
                float yMouseCoefficient = GameSettings.Camera.InvertCockpitMouseY ? -1f : 1f;

                float mouseActive = IsMouseLookActive ? 1f : 0f;

                float mouseLookSensitivity = GameSettings.Camera.MouseLookSensitivity;

                float mouseLookX = Input.GetAxis("Mouse X") * mouseActive * mouseLookSensitivity;
                float mouseLookY = Input.GetAxis("Mouse Y") * yMouseCoefficient * mouseActive * mouseLookSensitivity;

                // The stick is a rate scaled by deltaTime. The mouse axes are per-frame deltas, so
                // they are added unscaled.
                elevationTarget -= LookInput.y * GameSettings.Camera.LookSpeed * deltaTime;
                elevationTarget -= mouseLookY;
                elevationTarget = Mathf.Clamp(elevationTarget, -Motion.MaxPitchUp, Motion.MaxPitchDown);
                azimuthTarget += LookInput.x * GameSettings.Camera.LookSpeed * deltaTime;
                azimuthTarget += mouseLookX;
                azimuthTarget = Mathf.Clamp(azimuthTarget, -Motion.MaxYaw, Motion.MaxYaw);
            }
        }

        private void RotateCameraFinal(float deltaTime)
        {
            // Padlock uses a fixed speed of 5 instead of the user smoothing setting. When
            // smoothing is off, the actual angles jump straight to their targets.
            float smoothingSpeed = UsePadlockMode ? 5f : GameSettings.Camera.SmoothingSpeed;

            azimuthActual = GameSettings.Camera.EnableSmoothing ? SmoothDamp.Move(azimuthActual, azimuthTarget, smoothingSpeed, deltaTime) : azimuthTarget;
            elevationActual = GameSettings.Camera.EnableSmoothing ? SmoothDamp.Move(elevationActual, elevationTarget, smoothingSpeed, deltaTime) : elevationTarget;
            // The axes come from the dummy's current right and up vectors, so the offsets stay
            // relative to the seat.
            elevationRotation = Quaternion.AngleAxis(elevationActual, OwnshipCameraDummy.right);
            azimuthRotation = Quaternion.AngleAxis(azimuthActual, OwnshipCameraDummy.up);
        }

        private void PadlockToTarget(float deltaTime)
        {
            // The direction to the target is converted into the dummy's local space. Its look
            // rotation's Euler x and y then give the pitch and yaw relative to the cockpit.
            Quaternion targetLook = Quaternion.LookRotation(OwnshipCameraDummy.InverseTransformDirection(PadlockTarget.Position - OwnshipCameraDummy.position), Vector3.up);
            Vector3 targetLookEuler = targetLook.eulerAngles;
            elevationTarget = targetLookEuler.x;

            // eulerAngles range from 0 to 360, so values above 180 are shifted to negative. For
            // example, 350 becomes -10 before clamping.
            if (elevationTarget > 180f)
            {
                elevationTarget -= 360f;
            }

            elevationTarget = Mathf.Clamp(elevationTarget, -Motion.MaxPitchUp, Motion.MaxPitchDown);

            azimuthTarget = targetLookEuler.y;

            if (azimuthTarget > 180f)
            {
                azimuthTarget -= 360f;
            }

            // Targets outside the yaw limit pin the view at the edge.
            azimuthTarget = Mathf.Clamp(azimuthTarget, -Motion.MaxYaw, Motion.MaxYaw);
        }

        private void ApplyCameraMovement()
        {
            // The pitch-down offset is dropped in padlock mode so the view centres on the target,
            // and without a cockpit, whose axis it turns about. While paused it eases on unscaled
            // time, as the rest of the paused motion does.
            Quaternion targetPitchOffset = UsePadlockMode || !HasValidCockpit ? Quaternion.identity : Quaternion.AngleAxis(Motion.PitchDownOffset, activeCockpit.transform.right);
            lookDownOffset = SmoothDamp.Rotate(lookDownOffset, targetPitchOffset, 5f, GamePause.IsPaused ? Time.unscaledDeltaTime : Time.deltaTime);
            // The order is yaw, then pitch, then the look-down offset, then the cockpit base
            // rotation.
            transform.rotation = azimuthRotation * elevationRotation * lookDownOffset * cockpitRotation;

            if (HasValidCockpit)
            {
                activeCockpit.transform.rotation = Ownship.transform.rotation;
            }
        }

        public void SetFOV(float verticalFOV, bool applyImmediately)
        {
            normalFOV = Mathf.Clamp(verticalFOV, MinFOV, MaxFOV);

            if (applyImmediately)
            {
                Camera.fieldOfView = normalFOV;
            }
        }

        private void ApplyCameraFOV(float verticalFOV)
        {
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, verticalFOV, 10f, Time.unscaledDeltaTime);
        }

        public void SetFOVNormalized(float normalizedFOV)
        {
            normalFOV = Maths.Remap(-1f, 1f, MinFOV, MaxFOV, normalizedFOV);
        }

        public void SetOwnship(UniAircraft aircraft, UniCockpitProperties cockpitData)
        {
            // Any previous cockpit model is destroyed before the new aircraft is attached, so only
            // one exists at a time.
            if (HasValidCockpit)
            {
                activeCockpit.DestroyCockpit();
                activeCockpit = null;
            }

            Ownship = aircraft;
            Motion = cockpitData;

            // The cockpit prefab is loaded from Resources using the aircraft data's path, with
            // DefaultCockpit as the fallback. If both are null, the camera runs without a cockpit
            // and HasValidCockpit stays false.
            Cockpit cockpitReference = Resources.Load<Cockpit>(aircraft.Data.Cockpit.PrefabPath);

            if (cockpitReference == null)
            {
                cockpitReference = DefaultCockpit;
            }

            if (cockpitReference != null)
            {
                activeCockpit = Instantiate(cockpitReference);
                activeCockpit.SetOwnShip(Ownship);
            }

            // This needs Ownship set above, because it reads OwnshipCameraDummy.
            ResetRotation();
        }

        public void SetPadlockTarget(Target target)
        {
            PadlockTarget = target;
        }

        /// <summary>
        /// Only the targets are zeroed, so the view eases back to centre rather than snapping.
        /// </summary>
        public void RecenterCamera()
        {
            elevationTarget = 0f;
            azimuthTarget = 0f;
        }
    }
}
