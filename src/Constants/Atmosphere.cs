/*
 * Supplies standard-atmosphere lookups from three smoothed AnimationCurves that the static
 * constructor builds once: speed of sound in knots keyed by feet, air density keyed by meters, and
 * a true-to-indicated airspeed ratio keyed by feet. Each public method first converts its altitude
 * argument into the unit its curve is keyed by, so the feet and meter variants of one quantity
 * read the same curve. The sea-level density is read back from the smoothed density curve and is
 * the divisor for the normalized density methods.
 */
using UnityEngine;

namespace Falcon.Constants
{
    public static class Atmosphere
    {
        /// <summary>
        /// Sea-level speed of sound in meters per second; the altitude curve below gives it in
        /// knots instead.
        /// </summary>
        public const float kSpeedOfSound = 343;
        public const float kSpeedOfSoundAudio = 686; //2X Actual Speed because scene scale

        /// <summary>
        /// Keyed by altitude in feet and valued in knots: 661 kt at 0 ft, falling to 573 kt at
        /// 40000 ft.
        /// </summary>
        private static AnimationCurve speedOfSoundAtAltitudeCurve;
        /// <summary>
        /// Keyed by altitude in meters, unlike the other two curves, and valued in kg per cubic
        /// meter; its keys run from -1000 m to 25000 m.
        /// </summary>
        private static AnimationCurve densityAtAltitude;
        public static readonly float kAirDensityAtSeaLevel;
        /// <summary>
        /// Keyed by feet; the value is the factor that turns true airspeed into indicated airspeed,
        /// and it is exactly 1 at sea level.
        /// </summary>
        private static AnimationCurve trueToIndicatedAtAltitudeCurve;

        static Atmosphere()
        {
            speedOfSoundAtAltitudeCurve = new AnimationCurve(new Keyframe[]{
                new Keyframe(-15000,694),
                new Keyframe(-10000,683),
                new Keyframe(-5000,672),
                new Keyframe(0,661),
                new Keyframe(5000,650),
                new Keyframe(10000,638),
                new Keyframe(15000,626),
                new Keyframe(20000,614),
                new Keyframe(25000,602),
                new Keyframe(30000,589),
                new Keyframe(35000,574),
                new Keyframe(40000,573)
            });
            densityAtAltitude = new AnimationCurve(new Keyframe[]{
                new Keyframe(-1000,1.347f),
                new Keyframe(0,1.225f),
                new Keyframe(1000,1.112f),
                new Keyframe(2000,1.007f),
                new Keyframe(3000,0.9093f),
                new Keyframe(4000,0.8194f),
                new Keyframe(5000,0.7364f),
                new Keyframe(6000,0.6601f),
                new Keyframe(7000,0.59f),
                new Keyframe(8000,0.5258f),
                new Keyframe(9000,0.4671f),
                new Keyframe(10000,0.4135f),
                new Keyframe(15000,0.1948f),
                new Keyframe(20000,0.08891f),
                new Keyframe(25000,0.04008f)
            });
            trueToIndicatedAtAltitudeCurve = new AnimationCurve(new Keyframe[]{
                new Keyframe(-3280,1.0996f),
                new Keyframe(0,1),
                new Keyframe(5000,0.9138f),
                new Keyframe(10000,0.8515f),
                new Keyframe(15000,0.7865f),
                new Keyframe(20000,0.7231f),
                new Keyframe(25000,0.6603f),
                new Keyframe(30000,0.6065f),
                new Keyframe(35000,0.5494f),
                new Keyframe(40000,0.4888f),
                new Keyframe(45000,0.432f),
                new Keyframe(50000,0.3783f),
                new Keyframe(55000,0.3249f)
            });

            // Smoothing runs before the sea-level read, so kAirDensityAtSeaLevel comes from the
            // final curve; only tangents change, so the value at 0 m stays 1.225.
            SmoothCurve(ref speedOfSoundAtAltitudeCurve);
            SmoothCurve(ref densityAtAltitude);
            SmoothCurve(ref trueToIndicatedAtAltitudeCurve);
            kAirDensityAtSeaLevel = densityAtAltitude.Evaluate(0);
        }

        /// <summary>
        /// Smooths the tangents of every keyframe with a weight of 0, so the curve bends smoothly
        /// through each key value instead of kinking there.
        /// </summary>
        private static void SmoothCurve(ref AnimationCurve curve)
        {
            for (int i = 0; i < curve.length; i++)
            {
                curve.SmoothTangents(i, 0);
            }
        }

        public static float SpeedOfSoundKtAtAltitudeFt(float altitudeFeet)
        {
            return speedOfSoundAtAltitudeCurve.Evaluate(altitudeFeet);
        }

        public static float SpeedOfSoundKtAtAltitudeMeters(float altitudeMeters)
        {
            return speedOfSoundAtAltitudeCurve.Evaluate(altitudeMeters * Units.MetersToFeet);
        }

        /// <summary>
        /// Divides knots by the local speed of sound in knots: 661 kt at 0 m gives Mach 1.0, and so
        /// does 589 kt at 9144 m, which converts to 30000 ft.
        /// </summary>
        public static float GetMachAtAltitudeMeters(float speedKnots, float altitudeMeters)
        {
            return speedKnots / speedOfSoundAtAltitudeCurve.Evaluate(altitudeMeters * Units.MetersToFeet);
        }

        /// <summary>
        /// Multiplies by FeetToMeters because the density curve is keyed in meters; 10000 ft
        /// becomes 3048 m and is read between the 3000 m and 4000 m keys.
        /// </summary>
        public static float DensityAtAltitudeFeet(float feet)
        {
            return densityAtAltitude.Evaluate(feet * Units.FeetToMeters);
        }

        public static float DensityAtAltitudeMeters(float meters)
        {
            return densityAtAltitude.Evaluate(meters);
        }

        /// <summary>
        /// Dividing by the sea-level density gives 1 at sea level; at 5000 m the result is 0.7364 /
        /// 1.225, about 0.60.
        /// </summary>
        public static float DensityAtAltitudeFeetNormalized(float feet)
        {
            return DensityAtAltitudeFeet(feet) / kAirDensityAtSeaLevel;
        }

        public static float DensityAtAltitudeMetersNormalized(float meters)
        {
            return DensityAtAltitudeMeters(meters) / kAirDensityAtSeaLevel;
        }

        /// <summary>
        /// Returns a ratio, not a speed, so a true airspeed is multiplied by it: at 10000 ft, 300
        /// kt true becomes 0.8515 × 300, about 255 kt indicated.
        /// </summary>
        public static float TASToIASAtAltitudeMeters(float meters)
        {
            return trueToIndicatedAtAltitudeCurve.Evaluate(meters * Units.MetersToFeet);
        }
        public static float TASToIASAtAltitudeFeet(float feet)
        {
            return trueToIndicatedAtAltitudeCurve.Evaluate(feet);
        }
        /// <summary>
        /// The reciprocal of the same ratio; at 10000 ft it is 1 / 0.8515, about 1.174.
        /// </summary>
        public static float IASToTASAtAltitudeMeters(float meters)
        {
            return 1f / trueToIndicatedAtAltitudeCurve.Evaluate(meters * Units.MetersToFeet);
        }
    }
}
