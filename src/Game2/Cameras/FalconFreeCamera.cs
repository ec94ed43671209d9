/*
 * Runs a free-flying spectator camera moved by local-space input, with adjustable speed, FOV and
 * terrain avoidance. Update gathers mouse deltas, zoom and speed changes and sets the game's
 * input-block flag. MoveCamera, run from FixedUpdate or from Update while paused, applies velocity
 * and look and consumes the buffered mouse motion.
 */
using Falcon.Audio;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    public class FalconFreeCamera : MonoBehaviour
    {
        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera Camera;

        [Header("Input")]
        public Vector3 Movement = Vector3.zero;
        public Vector2 LookInput = Vector2.zero;
        public float ZoomDelta;
        public float SpeedInput;
        public bool IsTurboOn;

        [Space()]
        public float MouseSensitivity = 2f;
        public float DefaultFieldOfView = 30f;

        public Vector3 Position { get; private set; } = Vector3.zero;
        public Vector3 Velocity { get; private set; } = Vector3.zero;
        public float Speed { get; private set; } = 100f;

        private float pitch;
        private float yaw;
        private float fieldOfView = 40f;

        /// <summary>
        /// Mouse deltas from every Update since the last MoveCamera are summed here, so motion
        /// between physics steps is not lost. MoveCamera clears the buffer after using it.
        /// </summary>
        private Vector3 mouseInputBuffer = Vector2.zero;
        private float speedRawBuffer;

        private PlayerInput PlayerInput => FlightGame.Instance.PlayerInput;

        private void OnDisable()
        {
            if(FlightGame.Instance != null)
            {
                // The player's aircraft input is unblocked when the free camera is turned off.
                PlayerInput.IsInputBlockedFromCamera = false;
            }
        }

        private void Update()
        {

            if(FlightGame.Instance != null && FlightGame.Instance.IsPauseMenuOpen)
            {
                // An open pause menu skips everything, including the listener update.
                return;
            }

            if (GamePause.IsPaused)
            {
                MoveCamera(Time.unscaledDeltaTime);
            }

            Listener.Set3DAttributes(transform.position, Velocity, transform.forward, transform.up);

            mouseInputBuffer.x += Input.GetAxis("Mouse X") * MouseSensitivity;
            mouseInputBuffer.y += Input.GetAxis("Mouse Y") * MouseSensitivity;
            mouseInputBuffer.z += Input.mouseScrollDelta.y;
            fieldOfView += ZoomDelta * Time.unscaledDeltaTime;
            fieldOfView = Mathf.Clamp(fieldOfView, 5f, 120f);
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, fieldOfView, 10f, Time.unscaledDeltaTime);

            // The stick changes speed by up to 50 units/s per second. Raw input from
            // AddSpeedRawInput is applied once, then cleared, and Speed stays within 1..1000.
            Speed += SpeedInput * 50f * Time.unscaledDeltaTime;
            Speed += speedRawBuffer;
            Speed = Mathf.Clamp(Speed, 1f, 1000f);
            speedRawBuffer = 0f;

            if (FlightGame.Instance != null)
                PlayerInput.IsInputBlockedFromCamera = GameSettings.Camera.BlockInputFreeCam == BlockInputFreeCam.Enabled;
        }

        private void FixedUpdate()
        {
            MoveCamera(Time.fixedDeltaTime);
        }

        public void AddSpeedRawInput(float input)
        {
            speedRawBuffer += input;
        }

        private void MoveCamera(float deltaTime)
        {
            // Movement is in camera-local axes and scaled by Speed. Turbo doubles it, and velocity
            // eases toward the result.
            Vector3 worldDirection = transform.TransformDirection(Movement * Speed);
            worldDirection *= IsTurboOn ? 2f : 1f;
            Velocity = SmoothDamp.Move(Velocity, worldDirection, 5f, deltaTime);

            Vector3 startPos = transform.position;
            Vector3 endPos = startPos + Velocity * deltaTime;
            float floorBoundOffset = TerrainTools.GetTerrainHeightAtPosition(endPos) + 2f;
            // The next position is held at least 2 units above the terrain at the point being
            // moved to.
            endPos.y = Mathf.Clamp(endPos.y, floorBoundOffset, float.MaxValue);
            transform.position = endPos;

            // Look sensitivity scales with FOV, from 0.055 at 5° to 1 at 90°, so zoomed-in aiming
            // stays fine-grained.
            float lookInputCoefficient = Maths.Remap(5f, 90f, 0.055f, 1f, Camera.fieldOfView);

            pitch -= mouseInputBuffer.y * lookInputCoefficient;
            pitch -= LookInput.y * 180f * deltaTime * lookInputCoefficient;
            // Pitch is clamped to ±70°, and yaw is left unbounded.
            pitch = Mathf.Clamp(pitch, -70f, 70f);
            yaw += mouseInputBuffer.x * lookInputCoefficient;
            yaw += LookInput.x * 180f * deltaTime * lookInputCoefficient;
            mouseInputBuffer = Vector3.zero;
            transform.rotation = SmoothDamp.Rotate(transform.rotation, Quaternion.Euler(pitch, yaw, 0f), 5f, deltaTime);
        }

        public void InitializePosition(Vector3 position, Quaternion rotation, bool zeroPitch = true)
        {
            Position = position;
            Velocity = Vector3.zero;
            transform.position = Position;
            transform.rotation = rotation;
            // This derives pitch from the forward vector's vertical part. The sign is negated
            // because Unity's positive pitch looks down. For example, forward.y = 0.5 gives -30°.
            pitch = zeroPitch ? 0 : Mathf.Rad2Deg * -Mathf.Asin(transform.forward.y);
            yaw = rotation.eulerAngles.y;
        }

        public void ResetFieldOfView()
        {
            // This sets both the stored and the actual FOV, skipping the easing.
            fieldOfView = DefaultFieldOfView;
            Camera.fieldOfView = fieldOfView;
        }
    }
}
