/*
 * Runs a gun's firing cycle as a plain class that a caller drives by calling Update with the
 * current time. While IsFiring is set, a burst of BurstLength shots starts once BurstDelay has
 * passed since the last burst. Each shot waits FireDelay plus a random extra delay, then fires
 * either one barrel in turn or all barrels at once. FireBullet adds spread, optional aim assist
 * and muzzle-speed variation, hands the bullet to Bullet2Manager, shakes the camera and uses ammo.
 * Every barrel is updated on every call.
 */
using System;
using System.Collections.Generic;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Weapons
{
    public class Gun2
    {
        public GunData GunData;
        public BulletData BulletData;
        public List<Barrel2> Barrels;
        public Target OwnTarget;
        public int Ammo = 100;
        public bool IsFiring;
        public bool UseAmmo;
        public int BurstLength = 1;
        public float BurstDelay;
        public bool UseAimAssist;
        public float AimAssistAngle = 2.5f;
        public Vector3 AimPosition = Vector3.zero;

        /// <summary>
        /// Starting at double.MinValue makes the first shot and the first burst ready at once.
        /// </summary>
        private double LastFireTime = double.MinValue;
        private double LastBurstTime = double.MinValue;
        /// <summary>
        /// Rolled again after each bullet and added to both the shot wait and the burst wait, so
        /// the timing varies.
        /// </summary>
        private double RandomDelay;

        private int ActiveBarrelIndex;
        private int BurstCount;

        public Gun2(GunData gunData, BulletData bulletData, List<Barrel2> barrels, Target ownTarget)
        {
            GunData = gunData;
            BulletData = bulletData;
            // Copied, so CleanUp clearing this list leaves the caller's list unchanged, and the
            // reverse.
            Barrels = new List<Barrel2>(barrels);
            OwnTarget = ownTarget;
            Ammo = GunData.AmmoCount;
            UseAmmo = GunData.UseAmmo;
            BurstLength = GunData.Gun.BurstLength;
            BurstDelay = GunData.Gun.BurstDelay;
        }

        public void Update(double currentTime)
        {
            // BurstCount 0 means no burst is running; only the first barrel plays the looping
            // sound.
            if (IsFiring && BurstCount == 0 && IsReadyToBurst(currentTime))
            {
                Barrels[0].StartLoopingFireSound();
                BurstCount = BurstLength;
            }

            if (BurstCount > 0 && IsFiring && IsReadyToFire(currentTime))
            {
                if (GunData.Gun.UseSequentialFiring)
                {
                    Barrel2 barrel = Barrels[ActiveBarrelIndex];
                    FireBullet(barrel.FirePoint.position, barrel.FirePoint.forward);
                    barrel.FireBarrel();
                    // Example: with three barrels the index goes 0, 1, 2, 0.
                    ActiveBarrelIndex = (ActiveBarrelIndex + 1) % Barrels.Count;
                }
                else
                {
                    // Every barrel fires on each shot, and each bullet spends one ammo, so a
                    // four-barrel volley uses four rounds, as far as the ammunition lasts.
                    for (int i = 0; i < Barrels.Count && (!UseAmmo || Ammo > 0); i++)
                    {
                        FireBullet(Barrels[i].FirePoint.position, Barrels[i].FirePoint.forward);
                        Barrels[i].FireBarrel();
                    }
                }

                // One shot uses one BurstCount, however many barrels fired in it.
                LastFireTime = currentTime;
                BurstCount--;
                if (BurstCount <= 0)
                {
                    LastBurstTime = currentTime;
                    Barrels[0].StopLoopingFireSound();
                }
            }

            // Releasing the trigger or running dry ends the burst and its loop sound, so the next
            // burst starts the sound again after BurstDelay.
            if (!IsFiring || (UseAmmo && Ammo <= 0))
            {
                // Cutting a burst short also stamps LastBurstTime, so the next burst waits
                // BurstDelay counted from the release.
                if (BurstCount > 0)
                {
                    BurstCount = 0;
                    LastBurstTime = currentTime;
                }

                Barrels[0].StopLoopingFireSound();
            }

            foreach (Barrel2 barrel in Barrels)
            {
                // Uses Unity's frame delta, not currentTime, so barrels move on per frame whatever
                // clock drives the firing.
                barrel.Update(Time.deltaTime);
            }
        }
        
        public void CleanUp()
        {
            foreach (Barrel2 barrel in Barrels)
            {
                barrel.CleanUp();
            }

            Barrels.Clear();
            OwnTarget = null;
        }

        private void FireBullet(Vector3 firePointPosition, Vector3 firePointForward)
        {
            // Example: Deviation 4 gives up to plus or minus 2 degrees of pitch and yaw.
            float maxDegrees = GunData.Gun.Deviation / 2;
            Quaternion deviation = Quaternion.Euler(
                UnityEngine.Random.Range(-maxDegrees, maxDegrees), 
                UnityEngine.Random.Range(-maxDegrees, maxDegrees), 
                0);

            Vector3 direction;
            if (UseAimAssist)
            {
                Vector3 aimDirection = (AimPosition - firePointPosition).normalized;
                // Bends the direction at most AimAssistAngle degrees toward AimPosition; a target
                // further off is only partly corrected.
                firePointForward = Vector3.RotateTowards(firePointForward, aimDirection, AimAssistAngle * Mathf.Deg2Rad, 1);
            }

            // The spread is applied after aim assist, as a rotation about world axes.
            direction = deviation * firePointForward;
            // The speed varies by Deviation percent: MuzzleVelocity 1000 with Deviation 4 gives
            // 960 to 1040.
            float muzzleVelocity = GunData.Gun.MuzzleVelocity + UnityEngine.Random.Range(-GunData.Gun.MuzzleVelocity * GunData.Gun.Deviation / 100, GunData.Gun.MuzzleVelocity * GunData.Gun.Deviation / 100);
            Bullet2Manager.Instance.FireBullet(OwnTarget, BulletData, GunData.DisplayName, firePointPosition, direction * muzzleVelocity);
            
            Game2.Cameras.CameraShake.AddShakeAtPosition(firePointPosition, GunData.Shake.MinRadius, GunData.Shake.MaxRadius, GunData.Shake.Power);
            // The extra wait lies between zero and FireDelay times FireDelayRandomization.
            RandomDelay = UnityEngine.Random.Range(0, GunData.Gun.FireDelay * GunData.Gun.FireDelayRandomization);
            if (UseAmmo)
            {
                Ammo--;
            }
        }

        public bool IsReadyToFire(double time)
        {
            return (UseAmmo == false || (UseAmmo && Ammo > 0)) // If the weapon uses no ammo, or uses ammo and is not empty
                   && (time - LastFireTime) > GunData.Gun.FireDelay + RandomDelay;
        }

        public bool IsReadyToBurst(double time)
        {
            // Counted from the end of the last burst; it also includes the random extra delay from
            // the latest bullet.
            return (time - LastBurstTime) > (BurstDelay + RandomDelay);
        }

        public void Reload()
        {
            Ammo = GunData.AmmoCount;
        }

        public Transform GetFirePoint()
        {
            // In sequential mode this is the barrel that fires next; otherwise it is always the
            // first barrel.
            int index = GunData.Gun.UseSequentialFiring ? ActiveBarrelIndex : 0;
            return Barrels[index].FirePoint;
        }

        public float GetMaxRange()
        {
            // Distance covered at constant muzzle speed over the bullet's lifetime; for example,
            // 1000 times 2 s gives 2000.
            return GunData.Gun.MuzzleVelocity * BulletData.TimeToLive;
        }
    }
}
