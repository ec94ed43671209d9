/*
 * Owns one FMODSoundEvent attached to this transform and controls a loop through a designer-named
 * parameter. Start creates the event and resolves the parameter id once. StartSound plays the
 * event and sets the parameter to 1. StopSound only sets it to 0, leaving the event's own logic to
 * end the loop, and OnDestroy releases it.
 */
using UnityEngine;

namespace Falcon.Audio
{
    public class GenericLoopingAudio : MonoBehaviour
    {
        [SerializeField, FMODUnity.EventRef]
        string eventName = "";

        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't."), SerializeField]
        public bool PlayOnStart = false;

        [SerializeField, Tooltip("This parameter is set to true when the StartSound is called, and set to false when StopSound is called.")]
        string isLoopingParam = "";

        [Tooltip("Use the Rigidbody to provide velocity information to this sound event. Needed for anything that will be using the doppler effect."), SerializeField]
        public bool UseRigidbody = false;
        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't."), SerializeField]
        public bool ForceSpatialUpdate = false;

        FMODSoundEvent loopingSound;
        FMOD.Studio.PARAMETER_ID loopingID;


        Rigidbody rigid;


        void Start()
        {
            // With UseRigidbody off no velocity is supplied, so doppler has nothing to work from.
            rigid = UseRigidbody ? GetComponentInParent<Rigidbody>() : null;

            loopingSound = new FMODSoundEvent(eventName, PlayOnStart, transform, rigid);

            // An empty or unknown name logs an error and yields a default id, which the later
            // setters still use.
            loopingID = loopingSound.GetParameterID(isLoopingParam);
        }


        void FixedUpdate()
        {
            // Re-sends transform and velocity every physics step, in addition to the attachment
            // made in the constructor.
            if (ForceSpatialUpdate)
                loopingSound.UpdateSpatialAuto(transform, rigid);
        }


        private void OnDestroy()
        {
            // Null-conditional because OnDestroy can run on an object whose Start never ran.
            loopingSound?.Release();
        }


        public void StartSound()
        {
            loopingSound.Play();
            loopingSound.SetParameterByID(loopingID, true);
        }

        public void StopSound()
        {
            // The instance keeps running; only the parameter changes.
            loopingSound.SetParameterByID(loopingID, false);
        }
    }
}
