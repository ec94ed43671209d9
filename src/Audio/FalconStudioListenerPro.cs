/*
 * FMOD listener whose 3D attributes are pushed in from outside through Set3DAttributes rather than
 * read from a camera. The most recently enabled instance is exposed as the static Instance. Other
 * audio components use it for the listener's transform position and ListenVelocity.
 * Floating-origin shifts move the stored listen position and resend it to FMOD.
 */
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    [AddComponentMenu("FMOD Studio/Falcon FMOD Studio Listener Pro")]
    public class FalconStudioListenerPro : MonoBehaviour
    {
        /// <summary>
        /// This is the transform's position, which can differ from the ListenPosition sent to FMOD.
        /// </summary>
        public Vector3 Position => transform.position;

        public Vector3 ListenPosition { get; private set; } = Vector3.zero;
        public Vector3 ListenVelocity { get; private set; } = Vector3.zero;
        public Vector3 ListenForward { get; private set; } = Vector3.forward;

        private Vector3 listenUp = Vector3.up;


        [Tooltip("This cannot overlap with other listeners.")]
        public int ListenerNumber;


        public static FalconStudioListenerPro Instance { get; private set; }

        public static bool IsActive => Instance != null;

        public bool UseFixed = true;



        private void OnEnable()
        {
            RuntimeUtils.EnforceLibraryOrder();

            // OnDisable does not clear Instance, so it keeps referring to this component after it
            // is disabled.
            Instance = this;

            Falcon.World.FloatingOrigin.OnOriginShiftFinished += ShiftOrigin;
        }


        private void OnDisable()
        {
            Falcon.World.FloatingOrigin.OnOriginShiftFinished -= ShiftOrigin;
        }



        public void ShiftOrigin(Vector3 offset)
        {
            ListenPosition += offset;

            // Resending goes through the extrapolation in Set3DAttributes, so the stored position
            // moves by the offset plus one more velocity step.
            Set3DAttributes(ListenPosition, ListenVelocity, ListenForward, listenUp);
        }


        public void Set3DAttributes(Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up)
        {
            // Projects one fixed step ahead. For example, velocity (0, 0, 200) with a 0.02 s step
            // adds 4 units on z to the given position.
            ListenPosition = position + velocity * Time.fixedDeltaTime;
            ListenVelocity = velocity;
            ListenForward = forward;
            listenUp = up;

            RuntimeManager.SetListenerLocationAndVelocity(ListenerNumber,
                                                          ListenPosition,
                                                          ListenVelocity,
                                                          ListenForward,
                                                          listenUp);
        }
    }
}
