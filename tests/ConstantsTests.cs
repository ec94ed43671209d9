/*
 * Checks the static atmosphere lookups and unit conversions against fixed expected values, each
 * compared to a set number of decimal places; nothing is shared between the calls, so the
 * assertions can run in any order.
 */
using Falcon.Constants;
using Xunit;

namespace Tests
{
    public class ConstantsTests
    {
        [Fact]
        public void AtmosphereGivesTheTableAtItsKeysAndBetweenThem()
        {
            Assert.Equal(0.7364f, Atmosphere.DensityAtAltitudeMeters(5000f), 3);
            Assert.Equal(1.225f, Atmosphere.DensityAtAltitudeMeters(0f), 3);
            // 5500 lies between the table's keys, so the result is only required to fall between
            // the densities around it rather than match one entry.
            float between = Atmosphere.DensityAtAltitudeMeters(5500f);
            Assert.InRange(between, 0.6601f, 0.7364f);
            Assert.Equal(0.04008f, Atmosphere.DensityAtAltitudeMeters(40000f), 4);
            Assert.Equal(661f, Atmosphere.SpeedOfSoundKtAtAltitudeFt(0f), 1);
            // The expected 0.5 is 330.5 divided by 661, the figure the line above expects at zero
            // altitude.
            Assert.Equal(0.5f, Atmosphere.GetMachAtAltitudeMeters(330.5f, 0f), 2);
            Assert.Equal(0.8515f, Atmosphere.TASToIASAtAltitudeFeet(10000f), 3);
        }

        [Fact]
        public void UnitsConvertMetresAndKilograms()
        {
            // 100 × 1.944 gives 194.4, 1000 m is 3280.8 ft, 1852 m is one nautical mile and 1000
            // kg is 2204.6 lb.
            Assert.Equal(194.4f, Units.ConvertSpeed(100f, Units.Speed.Knots), 1);
            Assert.Equal(3280.8f, Units.ConvertAltitude(1000f, Units.Altitude.Feet), 1);
            Assert.Equal(1f, Units.ConvertDistance(1852f, Units.Distance.NauticalMiles), 3);
            Assert.Equal(2204.6f, Units.ConvertWeight(1000f, Units.Weight.Pounds), 1);
        }
    }
}
