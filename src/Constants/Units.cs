/*
 * Converts between the SI values the simulation stores and the units shown to the player. The
 * constants come in forward and reverse pairs, and the enums name the selectable display units.
 * GetAbbreviation gives some of those units a short label. Each Convert method takes an SI input
 * (m/s, meters, kilograms or kg/s) and scales it to the chosen unit. A unit with no case of its
 * own returns the input unchanged, which is the right result for SI members such as Speed.Ms or
 * Altitude.Meters.
 */
using Falcon.DataDriven;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Constants
{
    public static class Units
    {
        public const float NewtonsToKiloNewtons = 0.001f;
        public const float KiloNewtonsToNewtons = 1000.0f;
        /// <summary>
        /// Kilograms-force per kilonewton, which is 1000 divided by standard gravity, 9.80665.
        /// </summary>
        public const float KiloNewtonsToKilogramsForce = 101.972f;
        public const float KilometersToNauticalMiles = 0.539957f;
        public const float NauticalMilesToKilometers = 1.852f;
        public const float NauticalMilesToMeters = 1852;
        public const float MetersToNauticalMiles = 0.000539957f;
        public const float MetersPerSecondToKnots = 1.94384f;
        public const float MetersPerSecondToKilometersPerHour = 3.6f;
        public const float KnotsToMetersSecond = 0.514444f;

        public const float FeetToMeters = 0.3048f;
        public const float MetersToFeet = 3.28084f;

        public const float KilogramsToPounds = 2.20462f;
        public const float PoundsToKilograms = 0.453592f;
        /// <summary>
        /// Kilograms to pounds times 3600 seconds per hour, so 1 kg/s is about 7936.64 lb/h.
        /// </summary>
        public const float KilogramsPerSecondToPoundsPerHour = 7936.64f;

        public enum Speed
        {
            Knots,
            KilometersPerHour,
            FeetPerSecond,
            FeetPerMinute,
            Ms
        }

        //Just for Altitude, Since Speed Can Be Higher Than 999 Kt/Kmh
        public enum Altitude
        {
            Feet,
            Meters
        }

        public enum Distance
        {
            NauticalMiles,
            Kilometers
        }

        public enum Weight
        {
            Pounds,
            Kilograms
        }

        public enum WeightRate
        {
            PoundsPerHour,
            KilogramsPerSecond
        }

        /// <summary>
        /// A value outside the listed cases gives an empty string rather than throwing; there is no
        /// overload for Speed.
        /// </summary>
        public static string GetAbbreviation(Weight weight)
        {
            switch (weight)
            {
                case Weight.Pounds:
                    return "lb";
                case Weight.Kilograms:
                    return "kg";
                default:
                    return "";
            }
        }

        public static string GetAbbreviation(Distance distance)
        {
            switch (distance)
            {
                case Distance.NauticalMiles:
                    return "nm";
                case Distance.Kilometers:
                    return "km";
                default:
                    return "";
            }
        }

        public static string GetAbbreviation(Altitude altitude)
        {
            switch (altitude)
            {
                case Altitude.Feet:
                    return "ft";
                case Altitude.Meters:
                    return "m";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Worked from 100 m/s, the results are 194.384 kt, 360 km/h, 328.084 ft/s, or about 19685
        /// ft/min after the extra factor of 60; Speed.Ms falls to the default and stays 100.
        /// </summary>
        public static float ConvertSpeed(float metersPerSecond, Speed unit)
        {
            switch (unit)
            {
                case Speed.Knots:
                    return metersPerSecond * MetersPerSecondToKnots;
                case Speed.KilometersPerHour:
                    return metersPerSecond * MetersPerSecondToKilometersPerHour;
                case Speed.FeetPerSecond:
                    return metersPerSecond * MetersToFeet;
                case Speed.FeetPerMinute:
                    return metersPerSecond * MetersToFeet * 60f;
                default:
                    return metersPerSecond;
            }
        }

        public static float ConvertAltitude(float meters, Altitude unit)
        {
            switch (unit)
            {
                case Altitude.Feet:
                    return meters * MetersToFeet;
                default:
                    return meters;
            }
        }

        /// <summary>
        /// Distance Conversions
        /// </summary>
        public static float ConvertDistance(float meters, Distance unit)
        {
            switch (unit)
            {
                case Distance.NauticalMiles:
                    return meters * MetersToNauticalMiles;
                case Distance.Kilometers:
                    // Dividing by KiloNewtonsToNewtons gives kilometers because its value is 1000,
                    // so 5000 m becomes 5 km.
                    return meters / KiloNewtonsToNewtons;
                default:
                    return meters;
            }
        }

        public static float ConvertWeight(float kilograms, Weight unit)
        {
            switch (unit)
            {
                case Weight.Pounds:
                    return kilograms * KilogramsToPounds;
                default:
                    return kilograms;
            }
        }

        /// <summary>
        /// Only pounds per hour is converted; 0.5 kg/s becomes about 3968 lb/h.
        /// </summary>
        public static float ConvertWeightRate(float kilogramsPerSecond, WeightRate unit)
        {
            switch (unit)
            {
                case WeightRate.PoundsPerHour:
                    return kilogramsPerSecond * KilogramsPerSecondToPoundsPerHour;
                default:
                    return kilogramsPerSecond;
            }
        }
    }
}
