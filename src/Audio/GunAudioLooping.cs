/*
 * Plays a looping gun-fire event while the referenced gun is firing and has ammo, and stops it
 * when either is no longer true. Start creates the event unstarted at the gun's transform. Update
 * starts or stops it only when that combined state changes. AutoAssignReferences fills an empty
 * gun field from the parents.
 */
using UnityEngine;

namespace Falcon.Audio
{
    public class GunAudioLooping : MonoBehaviour, IAutoReferenceAssignable
    {
        [SerializeField]
        Falcon.Weapons.Gun gun;

        [SerializeField, FMODUnity.EventRef]
        string gunFireName = "";

        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't."), SerializeField]
        public bool ForceSpatialUpdate = false;

        bool wasFiring;

        FMODSoundEvent fireSound;

        void Start()
        {
            // Needs gun assigned. The event is attached to the gun's transform without a
            // rigidbody.
            fireSound = new FMODSoundEvent(gunFireName, false, gun.transform, null);
        }


        void Update()
        {
            // Running out of ammo mid-burst counts as stopping, so the sound ends even while the
            // gun is still firing.
            bool isFiring = gun.IsFiring && gun.HasAmmo;
            if (wasFiring != isFiring)
            {
                if (isFiring)
                    StartSound();
                else
                    StopSound();
                
                wasFiring = isFiring;
            }
        }


        void FixedUpdate()
        {
            if (ForceSpatialUpdate)
                fireSound.UpdateSpatialAuto(gun.transform, null);
        }


        private void OnDestroy()
        {
            fireSound?.Release();

            gun = null;
        }




        public void AutoAssignReferences()
        {
            if (gun == null)
            {
                gun = GetComponentInParent<Falcon.Weapons.Gun>();

                if (gun != null)
                    AutoAssign.Log(gameObject, gun.name, nameof(Falcon.Weapons.Gun));
            }

            // Marked dirty even when nothing was found or changed.
            AutoAssign.SetDirty(this);
        }




        void StartSound()
        {
            fireSound.Play();
        }

        void StopSound()
        {
            // Stops with fade-out, so the tail can play after firing ends.
            fireSound.Stop();
        }
    }
}
