using System.Collections.Generic;
using Falcon.Targeting;
using FMODUnity;
using UnityEngine;

namespace Falcon.Weapons
{
    /// <summary>
    /// An aircraft's internal gun. It fires through a Gun2 with one barrel at FirePoint, so the
    /// bullets come from Bullet2Manager. With aim assist, shots bend toward the lead point of the
    /// aircraft's locked target.
    /// </summary>
    public class Gun : MonoBehaviour
    {
        /// <summary>GunData name of this gun.</summary>
        public string GunName = "";
        /// <summary>Muzzle: bullets leave here along its forward axis.</summary>
        public Transform FirePoint;
        /// <summary>Trigger state, set by FireControl.</summary>
        public bool IsFiring;
        /// <summary>When set, shots bend up to 2.5° toward the locked target's lead point.</summary>
        public bool UseAimAssist = true;

        private Gun2 gun;
        private Radar radar;

        /// <summary>Rounds left.</summary>
        public int Ammo => gun != null ? gun.Ammo : 0;
        /// <summary>True while the gun can still fire.</summary>
        public bool HasAmmo => gun != null && (!gun.UseAmmo || gun.Ammo > 0);
        /// <summary>The gun's data, or null when it is unknown.</summary>
        public GunData Data => gun != null ? gun.GunData : null;

        /// <summary>Builds the gun from its data; the aircraft's radar gives the aim-assist target.</summary>
        public void Initialize(string gunName, Radar aircraftRadar)
        {
            GunName = gunName;
            radar = aircraftRadar;
            GunData data = GunLoader.GetGunData(gunName);
            BulletLoader.LoadAllBulletsSafe();
            BulletData bullet = data != null ? BulletLoader.GetBulletData(data.Bullet) : null;
            if (bullet == null)
            {
                return;
            }

            StudioEventEmitter emitter = gameObject.AddComponent<StudioEventEmitter>();
            // A looping gun sound is played by GunAudioLooping instead, over the whole trigger pull.
            emitter.Event = data.Audio.IsLoopingAudio ? "" : data.Audio.Sound;
            Barrel2 barrel = new Barrel2(FirePoint, FirePoint, Resources.Load<ParticleSystem>(data.MuzzleFlash), 0f, 1f,
                emitter, data.Audio.IsLoopingAudio);
            gun = new Gun2(data, bullet, new List<Barrel2> { barrel }, GetComponentInParent<Target>());
        }

        /// <summary>Refills the ammunition.</summary>
        public void ReloadAmmo()
        {
            if (gun != null)
            {
                gun.Reload();
            }
        }

        /// <summary>With unlimited set, firing spends no ammunition.</summary>
        public void SetUnlimitedAmmo(bool unlimited)
        {
            if (gun != null)
            {
                gun.UseAmmo = !unlimited && gun.GunData.UseAmmo;
            }
        }

        private void FixedUpdate()
        {
            if (gun == null || Bullet2Manager.Instance == null)
            {
                return;
            }

            gun.IsFiring = IsFiring && HasAmmo;
            Target target = radar != null ? radar.LockedTarget : null;
            gun.UseAimAssist = UseAimAssist && target != null;
            if (gun.UseAimAssist)
            {
                float time = Vector3.Distance(target.Position, FirePoint.position) / gun.GunData.Gun.MuzzleVelocity;
                gun.AimPosition = target.Position + target.Velocity * time - Physics.gravity * (0.5f * gun.BulletData.Gravity * time * time);
            }

            gun.Update(Time.timeAsDouble);
        }

        private void OnDestroy()
        {
            if (gun != null)
            {
                gun.CleanUp();
            }
        }
    }
}
