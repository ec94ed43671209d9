/*
 * Drives an FMOD listener from whichever Cinemachine virtual camera is active on mainCameraBrain.
 * Each physics step it sends the camera's transform plus a velocity. The velocity comes from a
 * Rigidbody found in the camera's parents or, without one, is estimated from the change in
 * position since the last step. Position keeps the last sent point as the baseline for that
 * estimate, and floating-origin shifts move it by the same offset.
 */
using Cinemachine;
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    [AddComponentMenu("FMOD Studio/Falcon FMOD Studio Listener")]
    public class FalconStudioListener : MonoBehaviour
    {

        /// <summary>
        /// Updated only on the path without a rigidbody; the rigidbody path leaves it unchanged.
        /// </summary>
        public Vector3 Position { get; private set; } = Vector3.zero;
        public Vector3 Velocity { get; private set; } = Vector3.zero;


        /// <summary>
        /// When on, the parent search for a Rigidbody repeats every physics step, so a camera
        /// switch is picked up at once. When off, the value found in OnEnable is kept.
        /// </summary>
        [Tooltip("Expensive!")]
        public bool ForceRigidbodyUpdates = true;

        public CinemachineBrain mainCameraBrain;
        [Tooltip("This cannot overlap with other listeners.")]
        public int ListenerNumber;



        Rigidbody rigidBody;


        /// <summary>
        /// Get the rigidbody that the audio listener is using, if it's using a Rigidbody.
        /// WARNING: This is expensive! You should cache the result of this in a variable so you don't have to call it too often.
        /// </summary>
        Rigidbody VirtualCameraRigidbody
        {
            get
            {
                if (!HasVirtualCamera)
                    return null;

                return mainCameraBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentInParent<Rigidbody>();
            }
        }


        GameObject VirtualCamera
        {
            get
            {
                if (!HasVirtualCamera)
                    return null;

                return mainCameraBrain.ActiveVirtualCamera.VirtualCameraGameObject;
            }
        }

        bool HasVirtualCamera => mainCameraBrain.ActiveVirtualCamera != null;



        private void OnEnable()
        {
            RuntimeUtils.EnforceLibraryOrder();

            if (HasVirtualCamera)
            {
                // Seeding Position from the current camera keeps the first velocity estimate from
                // measuring a jump from zero.
                Position = VirtualCamera.transform.position;
                rigidBody = VirtualCameraRigidbody;
            }

            Falcon.World.FloatingOrigin.OnOriginShiftFinished += ShiftListenerInstantly;
        }


        private void OnDisable()
        {
            Falcon.World.FloatingOrigin.OnOriginShiftFinished -= ShiftListenerInstantly;
        }


        void FixedUpdate()
        {
            // Listener indices outside 0 to LISTENER_MAX minus one are skipped silently.
            if (ListenerNumber >= 0 && ListenerNumber < FMOD.CONSTANTS.LISTENER_MAX)
            {
                SetListenerLocation();
            }
        }


        void ShiftListenerInstantly(Vector3 offset)
        {
            // Moving the baseline by the shift offset means the next estimate does not count the
            // origin shift as speed.
            Position += offset;
        }



        void SetListenerLocation()
        {
            if (!HasVirtualCamera)
                return;


            if (ForceRigidbodyUpdates)
                rigidBody = VirtualCameraRigidbody;




            // Don't use a rigidbody.
            if (rigidBody == false)
            {
                var newPosition = VirtualCamera.transform.position;

                // Uses unscaled frame time even though it runs in FixedUpdate. For example, a
                // 2-unit move over 0.02 s gives 100 units per second.
                Vector3 estVelocity = (newPosition - Position) / Time.unscaledDeltaTime;

                RuntimeManager.SetListenerLocationAndVelocity(ListenerNumber, VirtualCamera.transform, estVelocity);

                Position = newPosition;
                Velocity = estVelocity;
            }
            // Use the rigidbody.
            else
            {
                RuntimeManager.SetListenerLocation(ListenerNumber, VirtualCamera, rigidBody);

                // Velocity mirrors the rigidbody, while Position keeps whatever the other path
                // last stored.
                Velocity = rigidBody.velocity;
            }
        }

    }
}
