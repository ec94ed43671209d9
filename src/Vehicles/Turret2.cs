/*
 * Steers a two-axis vehicle turret each frame. A targeting object supplies the target, and the
 * turret turns it into an aim point. It then moves its azimuth and elevation transforms toward
 * that point at capped rates and gives the gun the aim point and a fire flag. The constructor
 * creates a gun only for gun-type turrets and chooses radar or visual targeting based on whether a
 * radar is passed. Azimuth and Elevation carry the current angles in degrees from frame to frame.
 * CleanUp nulls the transforms and the targeting object, so Update must not run after it.
 */
using Falcon.Targeting;
using Falcon.Weapons;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
    public class Turret2
    {
        public VehicleTurretData Data;

        public Transform Parent;
        public Transform RotatorAzimuth;
        public Transform RotatorElevation;

        public Target OwnTarget;

        public Gun2 Gun;

        public Turret2Targeting Targeting;

        /// <summary>
        /// World position of the current target, or zero while idle.
        /// </summary>
        public Vector3 AimTarget = Vector3.zero;

        /// <summary>
        /// Target velocity, used for leading only in GunAim mode.
        /// </summary>
        public Vector3 AimVelocity = Vector3.zero;

        public AimingMode Mode;

        /// <summary>
        /// Chooses the second ballistic solution when the calculator reports two.
        /// </summary>
        public bool PreferHighAngle;

        /// <summary>
        /// Unlimited traverse sets the azimuth transform's rotation directly and reads Azimuth back
        /// from it, so the idle path eases back from where the turret points.
        /// </summary>
        private float Azimuth;

        /// <summary>
        /// Degrees, positive upward, kept within -Depression..Elevation while aiming and applied as
        /// a negative rotation about local x.
        /// </summary>
        private float Elevation;

        /// <summary>
        /// Generates a new Turret object.
        /// </summary>
        /// <param name="parent">Overall parent that's used for traverse limitations.</param>
        /// <param name="rotatorAzimuth">Outer Rotator.</param>
        /// <param name="rotatorElevation">Inner Rotator.</param>
        /// <param name="barrels">Pool of barrels for turret's gun.</param>
        /// <param name="data">Turret's sim data.</param>
        /// <param name="ownTarget">Parent Vehicle's Target object.</param>
        /// <param name="radar">Radar used for targeting; visual targeting is used when null.</param>
        public Turret2(Transform parent, Transform rotatorAzimuth, Transform rotatorElevation, List<Barrel2> barrels, VehicleTurretData data, Target ownTarget, Radar radar)
        {
            Data = data;
            Parent = parent;
            RotatorAzimuth = rotatorAzimuth;
            RotatorElevation = rotatorElevation;
            OwnTarget = ownTarget;

            // Non-gun turrets leave Gun null. Every later use of Gun checks for null, and Update
            // then aims in LookAt mode.
            if (data.Type == VehicleTurretType.Gun)
            {
                GunData gunData = GunLoader.GetGunData(data.Weapon);
                BulletData bulletData = BulletLoader.GetBulletData(gunData.Bullet);

                Gun = new Gun2(gunData, bulletData, barrels, OwnTarget);
                Gun.UseAimAssist = true;

                // Burst delay and length are set only when the data enables burst firing;
                // otherwise this constructor leaves them unset.
                if (data.Firing.IsBurstFiring)
                {
                    Gun.BurstDelay = data.Firing.BurstDelay;
                    Gun.BurstLength = data.Firing.BurstLength;
                }
            }

            if (radar != null)
            {
                Targeting = new Turret2TargetingRadar(ownTarget, radar, data.Targeting);
            }
            else
            {
                Targeting = new Turret2TargetingVisual(ownTarget, data.Targeting);
            }
        }

        public void Update(float deltaTime)
        {
            // Targeting is updated first so GetTarget returns the result of this frame's search.
            Targeting.Update(deltaTime);
            Target newTarget = Targeting.GetTarget();

            bool acquired = false;
            if (newTarget != null)
            {
                Mode = Gun != null ? AimingMode.GunAim : AimingMode.LookAt;
                AimTarget = newTarget.Position;
                AimVelocity = newTarget.Velocity;
                acquired = true;
            }
            else
            {
                Mode = AimingMode.Idle;
                AimTarget = Vector3.zero;
                AimVelocity = Vector3.zero;
            }

            // Idle eases both angles toward zero at their rate limits. For example, TraverseSpeed
            // 30 with deltaTime 0.1 moves azimuth 3 degrees per frame. MoveTowardsAngle takes the
            // short way round, so an azimuth of 350 read back from unlimited traverse rises to 360
            // instead of sweeping back through 180. The gun is still updated, with firing off.
            if (Mode == AimingMode.Idle)
            {
                Azimuth = Mathf.MoveTowardsAngle(Azimuth, 0f, Data.Motion.TraverseSpeed * deltaTime);
                Elevation = Mathf.MoveTowardsAngle(Elevation, 0f, Data.Motion.ElevationSpeed * deltaTime);

                Quaternion azimuthRotation = Quaternion.AngleAxis(Azimuth, Vector3.up);
                Quaternion elevationRotation = Quaternion.AngleAxis(-Elevation, Vector3.right);

                RotatorAzimuth.localRotation = azimuthRotation;
                RotatorElevation.localRotation = elevationRotation;

                if (Gun != null)
                {
                    Gun.IsFiring = false;

                    Gun.Update(Time.timeAsDouble);
                }
                return;
            }

            // Aim point calc
            Vector3 aimPoint;
            switch (Mode)
            {
                case AimingMode.LookAt:
                    aimPoint = AimTarget;
                    break;
                case AimingMode.GunAim:
                    aimPoint = CalculateBallisticAimPoint(AimTarget, AimVelocity, PreferHighAngle);
                    break;
                default:
                    aimPoint = AimTarget;
                    break;
            }

            Vector3 parentUp = Parent.up;
            // Azimuth orientation
            Vector3 azimuthDirection = Vector3.ProjectOnPlane(aimPoint - RotatorElevation.position, Parent.up);

            // Limited traverse measures the angle from Parent.forward around the parent's up and
            // clamps it to [-LeftLimit, RightLimit]. For example, a target at 120 degrees right
            // with RightLimit 90 gives 90. Plain MoveTowards is used, so the turret never wraps
            // through the blocked rear arc.
            if (Data.Motion.IsTraverseLimited)
            {
                float destinationAzimuth = Vector3.SignedAngle(Parent.forward, azimuthDirection, parentUp);
                destinationAzimuth = Mathf.Clamp(destinationAzimuth, -Data.Motion.LeftLimit, Data.Motion.RightLimit);
                Azimuth = Mathf.MoveTowards(Azimuth, destinationAzimuth, Data.Motion.TraverseSpeed * deltaTime);
                RotatorAzimuth.localRotation = Quaternion.AngleAxis(Azimuth, Vector3.up);
            }
            else
            {
                // Unlimited traverse turns the world rotation by at most TraverseSpeed * deltaTime
                // degrees toward the flattened aim direction, keeping the parent's up. The local
                // yaw read back lies in 0..360.
                RotatorAzimuth.rotation = Quaternion.RotateTowards(Quaternion.LookRotation(RotatorAzimuth.forward, parentUp),
                    Quaternion.LookRotation(azimuthDirection, parentUp), Data.Motion.TraverseSpeed * deltaTime);
                Azimuth = RotatorAzimuth.localEulerAngles.y;
            }

            // Elevation Orientation
            Vector3 localAimPoint = RotatorAzimuth.InverseTransformDirection(aimPoint - RotatorElevation.position);
            // Elevation is the angle between the aim vector, taken in the azimuth rotator's frame,
            // and its horizontal projection, signed by its vertical part. For example, local (0,
            // 1, 1) gives 45 and (0, -1, 1) gives -45.
            float destinationElevation = Vector3.Angle(Vector3.ProjectOnPlane(localAimPoint, Vector3.up), localAimPoint);
            destinationElevation *= Mathf.Sign(localAimPoint.y);

            destinationElevation = Mathf.Clamp(destinationElevation, -Data.Motion.Depression, Data.Motion.Elevation);
            Elevation = Mathf.MoveTowards(Elevation, destinationElevation, Data.Motion.ElevationSpeed * deltaTime);

            // In Unity a positive rotation about x tips forward downward, so the angle is negated
            // to raise the barrel.
            RotatorElevation.localRotation = Quaternion.AngleAxis(-Elevation, Vector3.right);

            // Gun stuff
            if (Gun != null)
            {
                Vector3 gunToAimPoint = aimPoint - Gun.GetFirePoint().position;

                // Angle between where the fire point actually faces and the line from it to the
                // aim point.
                float misalignment = Vector3.Angle(Gun.GetFirePoint().forward, gunToAimPoint);

                Gun.UseAimAssist = true;
                Gun.AimAssistAngle = 2.5f;
                Gun.AimPosition = aimPoint;
                // Firing requires a target this frame and a barrel within 2.5 degrees of the aim
                // point, the same value given as the aim assist angle.
                Gun.IsFiring = acquired && misalignment < 2.5f;
                Gun.Update(Time.timeAsDouble);
            }
        }

        public void CleanUp()
        {
            Parent = null;
            RotatorAzimuth = null;
            RotatorElevation = null;
            OwnTarget = null;
            if (Gun != null)
            {
                Gun.CleanUp();
            }

            Targeting.CleanUp();
            Targeting = null;
        }

        /// <summary>
        /// The gun's reach is capped by targeting reach. For example, a gun range of 3000 with a
        /// targeting MaxRange of 2000 returns 2000.
        /// </summary>
        public float GetMaxGunRange()
        {
            // Non-gun turrets (Gun null) reach as far as their targeting.
            return Gun != null ? Mathf.Min(Gun.GetMaxRange(), Data.Targeting.MaxRange) : Data.Targeting.MaxRange;
        }

        /// <summary>
        /// Computes a lead point from the target's position and velocity, the fire point and the
        /// muzzle velocity. If the bullet has positive gravity, it replaces that point with the
        /// fire point plus a ballistic solution vector aimed at the lead point. The gravity passed
        /// in is the bullet's gravity scale times the magnitude of Physics.gravity.y.
        /// </summary>
        private Vector3 CalculateBallisticAimPoint(Vector3 aimTarget, Vector3 aimVelocity, bool preferHighAngle)
        {
            Vector3 leadAimPoint = GunCalculator.ComputeGunLead(aimTarget, aimVelocity, Gun.GetFirePoint().position, Vector3.zero, Gun.GunData.Gun.MuzzleVelocity);

            // Now gravity shows up
            if (Gun.BulletData.Gravity > 0f)
            {
                Vector3 firePointPosition = Gun.GetFirePoint().position;

                var (solCount, sol1, sol2) = GunCalculator.GetBallisticAngle(firePointPosition, Gun.GunData.Gun.MuzzleVelocity, leadAimPoint, Mathf.Abs(Gun.BulletData.Gravity * Physics.gravity.y));
                if (solCount == 0)
                {
                    // We'll aim directly at the point. We also cannot rightfully "kick the can" in order to wait until it has solutions; the calculations are not linear and therefore cannot be predicted.
                    return leadAimPoint;
                }

                // If they want to high-angle, give it the high-angle sol instead.
                if (solCount > 1 & preferHighAngle)
                {
                    // The second solution is used only when two exist; otherwise the first is
                    // returned.
                    return firePointPosition + sol2;
                }

                return firePointPosition + sol1;
            }

            return leadAimPoint;
        }

        /// <summary>
        /// Idle returns the turret to rest, LookAt aims at the raw target position, and GunAim aims
        /// at the lead and ballistic point.
        /// </summary>
        public enum AimingMode
        {
            Idle,
            LookAt,
            GunAim
        }
    }
}
