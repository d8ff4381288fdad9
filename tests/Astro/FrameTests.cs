/*
 * Checks conversions between reference frames, time scales and coordinate types against
 * closed-form values. The first test places a satellite at rest in ITRF over 0 N 10 E and follows
 * it through J2000, elements, latitude/longitude/altitude, and azimuth/elevation/range from two
 * ground sites. The second round-trips elements through state vectors, three other frames and a
 * TLE. The third checks how angles wrap into range.
 */
using System;
using Astro;
using Astro.Conversions;
using Astro.DataTypes;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Tests.Astro
{
    // Frames and time, LLA, AzElRange, RaDec, elements and TLE.
    public class FrameTests
    {
        /// <summary>
        /// Radii in km; the altitude and range checks below compare against differences of these
        /// two.
        /// </summary>
        private const double GeoRadius = 42164.17, Re = 6378.137;
        private static readonly DateTime J2000Epoch = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void GeostationarySatelliteIsFixedOverItsLongitude()
        {
            // J2000 is Julian date 2451545.0 by definition, and the GMST at that instant is
            // checked in degrees.
            Assert.Equal(2451545.0, J2000Epoch.DateTimeToJulian(), 9);
            Assert.Equal(280.46061837, TimeConverter.GetGMST(2451545.0).Degrees, 6);

            // at rest in ITRF over 0 N 10 E
            double lon = 10 * Math.PI / 180;
            var itrf = new StateVector(GeoRadius * Math.Cos(lon), GeoRadius * Math.Sin(lon), 0, 0, 0, 0, J2000Epoch, ReferenceFrame.ITRF);
            var j2000 = itrf.TransformTo(ReferenceFrame.J2000);
            // A point at rest in the rotating frame moves inertially at Earth's rotation rate
            // times its radius, about 3.07 km/s here.
            Assert.Equal(7.292115e-5 * GeoRadius, j2000.Velocity.Length, 4);
            var elset = j2000.ToElset();
            Assert.Equal(GeoRadius, elset.SemiMajorAxisKm, 0);
            Assert.True(elset.Eccentricity < 1e-4 && elset.Inclination.Degrees < 0.01);
            // Going back to ITRF must cancel that rotational velocity again.
            Assert.True(j2000.TransformTo(ReferenceFrame.ITRF).Velocity.Length < 1e-9);

            var lla = j2000.ToLLA();
            Assert.Equal(0, lla.Latitude.Degrees, 6);
            Assert.Equal(10, lla.Longitude.Degrees, 6);
            Assert.Equal(GeoRadius - Re, lla.AltitudeKm, 3);

            // straight overhead from the sub-satellite point; the zenith there is at RA = GMST + 10 deg, Dec = 0
            var below = new LLA(0, 10);
            var overhead = j2000.ToAzElRange(below);
            Assert.Equal(90, overhead.Elevation.Degrees, 4);
            Assert.Equal(GeoRadius - Re, overhead.RangeKm, 3);
            var raDec = overhead.ToRaDec(J2000Epoch, below);
            // The zenith right ascension is GMST 280.46 + 10 = 290.46 degrees, checked to 0.1
            // degree.
            Assert.Equal(290.46, raDec.RightAscension.Degrees, 1);
            Assert.Equal(0, raDec.Declination.Degrees, 1);

            // seen from 0 N 0 E it stands due east, at the elevation of a 10 deg central angle
            var west = j2000.ToAzElRange(new LLA(0, 0));
            double gamma = 10 * Math.PI / 180;
            Assert.Equal(90, west.Azimuth.Degrees, 4);
            // For a central angle gamma between site and sub-satellite point, tan(el) = (cos gamma
            // - Re/r) / sin gamma.
            Assert.Equal(Math.Atan((Math.Cos(gamma) - Re / GeoRadius) / Math.Sin(gamma)) * 180 / Math.PI, west.Elevation.Degrees, 4);
            // The slant range follows from the law of cosines on the triangle formed by Earth's
            // centre, the site and the satellite.
            Assert.Equal(Math.Sqrt(GeoRadius * GeoRadius + Re * Re - 2 * GeoRadius * Re * Math.Cos(gamma)), west.RangeKm, 3);
            // Satellite and site are both fixed in the rotating frame, so their distance does not
            // change.
            Assert.Equal(0, west.RangeRatePerSec.Value, 6);
        }

        [Fact]
        public void ElementsStateVectorAndTleGoRoundTrip()
        {
            var epoch = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
            var elset = new Elset(7000, 0.01, 51.6, 30, 40, 60, epoch);
            var sv = elset.ToStateVector();
            // r = a(1 - e^2) / (1 + e cos nu): with e = 0.01 and nu = 60 degrees, 7000 * 0.9999 /
            // 1.005 ≈ 6964.5 km.
            Assert.Equal(7000 * (1 - 0.0001) / (1 + 0.01 * Math.Cos(Math.PI / 3)), sv.Position.Length, 6);

            foreach (var frame in new[] { ReferenceFrame.TEME, ReferenceFrame.GCRF, ReferenceFrame.ITRF })
            {
                // Each frame is left and re-entered, so any difference comes only from the
                // transform pair.
                var back = sv.TransformTo(frame).TransformTo(ReferenceFrame.J2000);
                Assert.True((back.Position - sv.Position).Length < 1e-6 && (back.Velocity - sv.Velocity).Length < 1e-9, frame.ToString());
            }

            var again = sv.ToElset();
            Assert.Equal(7000, again.SemiMajorAxisKm, 6);
            Assert.Equal(0.01, again.Eccentricity, 9);
            Assert.Equal(51.6, again.Inclination.Degrees, 6);
            Assert.Equal(30, again.RAAN.Degrees, 6);
            Assert.Equal(40, again.ArgOfPeriapsis.Degrees, 6);
            Assert.Equal(60, again.TrueAnom.Degrees, 6);

            var tle = elset.ToTLE();
            // Mean motion sqrt(mu/a^3) in rad/s times 86400 / (2 pi): about 14.82 rev/day for a =
            // 7000 km.
            Assert.Equal(Math.Sqrt(398600.4418 / Math.Pow(7000, 3)) * 86400 / (2 * Math.PI), tle.MeanMotionRevDay, 7);
            Assert.Equal(epoch, tle.Epoch, TimeSpan.FromMilliseconds(1));
            var fromTle = tle.ToElset();
            Assert.Equal(7000, fromTle.SemiMajorAxisKm, 3);
            Assert.Equal(60, fromTle.TrueAnom.Degrees, 3);

            // past apoapsis, on the way back to periapsis
            var returning = new Elset(7000, 0.1, 51.6, 30, 40, 240, epoch);
            var state = returning.ToStateVector();
            Assert.Equal(240, OrbitUtils.GetTrueAnomaly(state.Position, state.Velocity, OrbitUtils.GetEccentricityVector(state.Position, state.Velocity)).Degrees, 6);
            // E = 2 atan(sqrt((1-e)/(1+e)) tan(nu/2)). For nu = 240 degrees, tan(120°) < 0, so
            // atan gives about -57.45 degrees, doubled to -114.9. Adding 360 puts it at about
            // 245.1 degrees.
            Assert.Equal(360 + 2 * Math.Atan(Math.Sqrt(0.9 / 1.1) * Math.Tan(Math.PI * 2 / 3)) * 180 / Math.PI, returning.EccAnom.Degrees, 6);
        }

        [Fact]
        public void AnglesWrapIntoTheirRangesAndKeepTheirEnds()
        {
            // Latitude stays at the pole, while longitude 190 wraps to -170.
            var pole = new LLA(90, 190);
            Assert.Equal(90, pole.Latitude.Degrees, 9);
            Assert.Equal(-170, pole.Longitude.Degrees, 9);
            // Longitude 180 may come back as either +180 or -180; only its magnitude is checked.
            Assert.Equal(180, Math.Abs(new LLA(-90, 180).Longitude.Degrees), 9);
            Assert.Equal(-90, new RaDec(370, -90).Declination.Degrees, 9);
            // Declination -90 is kept at its end of the range, and right ascension 370 wraps to
            // 10.
            Assert.Equal(10, new RaDec(370, -90).RightAscension.Degrees, 9);
        }
    }
}
