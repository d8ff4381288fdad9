/*
 * Checks ephemeris file parsing, merging and interpolation against a circular orbit computed in
 * closed form. Each test reads or builds samples as Ephemeris objects, then either compares the
 * samples directly with Circular or runs an EphemerisPropagator over them and compares the
 * interpolated states. Fixture files are read from an Astro/Data folder under the test output
 * directory. One test writes altered copies to the temp folder and deletes them in a finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using Astro.DataTypes;
using Astro.Propagation;
using Astro.Utils.Enums;
using Astro.Utils.Parsers;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Tests.Astro
{
    // The three files hold one circular orbit (a = 7000 km, i = 30 deg) sampled every minute from
    // 2024-03-01T00:00Z: STK over 0-4 min (in m), CCSDS over 5-9 min, FreeFlyer over 10-14 min.
    public class EphemerisTests
    {
        private static readonly DateTime Epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        // Position on the circular orbit t seconds after Epoch.
        public static Vector3D Circular(double t)
        {
            // The argument of latitude grows at the mean motion sqrt(mu / r^3). With r = 7000 km
            // that is about 1.078e-3 rad/s, so one 60 s sample step turns the position by about
            // 3.7 deg.
            double r = 7000, u = Math.Sqrt(398600.4418 / (r * r * r)) * t, i = Math.PI / 6;
            // Tilting the equatorial circle about the x axis by i keeps the node on +x, so the y
            // and z parts share the sin(u) factor.
            return new Vector3D(r * Math.Cos(u), r * Math.Sin(u) * Math.Cos(i), r * Math.Sin(u) * Math.Sin(i));
        }

        private static Ephemeris Parse(string file)
        {
            // Each fixture must parse to exactly one Ephemeris of five J2000 samples. The checks
            // below compare all three in km, so the metre-based file has to come out in km as
            // well.
            var ephems = Ephemeris.ParseFromFile(Path.Combine(AppContext.BaseDirectory, "Astro", "Data", file));
            Assert.Single(ephems);
            Assert.Equal(5, ephems[0].Count);
            Assert.Equal(ReferenceFrame.J2000, ephems[0].Frame);
            return ephems[0];
        }

        [Fact]
        public void ThreeFormatsConsolidateAndInterpolateOnTheOrbit()
        {
            Ephemeris stk = Parse("circular.e"), oem = Parse("circular.oem"), ff = Parse("circular.ffephem");
            Assert.Equal("TESTSAT", oem.Name);
            Assert.Equal("TESTSAT", ff.Name);

            // The files are passed out of time order, so the merged result must be ordered by
            // epoch to run from Epoch to 14 min with one sample per minute.
            var all = Ephemeris.Consolidate(ff, stk, oem);
            Assert.Equal(15, all.Count);
            Assert.Equal(Epoch, all.StartTime);
            Assert.Equal(Epoch.AddMinutes(14), all.StopTime);
            for (int i = 0; i < all.Count; i++)
                Assert.True((all.Ephemerides[i].Position - Circular(60 * i)).Length < 1e-5, "sample " + i);

            // between the samples, across the joins of the files
            var prop = new EphemerisPropagator(all);
            // 30 s lies inside the first file, and 450 s and 810 s lie mid-interval in the second
            // and third. 270 s and 570 s lie between the last sample of one file and the first of
            // the next.
            foreach (double t in new[] { 30.0, 270, 450, 570, 810 })
            {
                var sv = prop.Propagate(Epoch.AddSeconds(t));
                Assert.True((sv.Position - Circular(t)).Length < 0.01, "t = " + t);
                // The circular speed sqrt(mu / r) at 7000 km is about 7.546 km/s, so the
                // interpolated velocity must be within 1 m/s of it.
                Assert.InRange(sv.Velocity.Length, 7.545, 7.547);
            }
        }

        [Fact]
        public void SegmentsAfterACovarianceBlockAndSpacecraftAfterTheFirstAreRead()
        {
            // A random name keeps runs apart, and the two extensions added below pick the parser.
            string data = Path.Combine(AppContext.BaseDirectory, "Astro", "Data"), file = Path.Combine(Path.GetTempPath(), "evrafen-" + Guid.NewGuid().ToString("N"));
            // a CCSDS file whose second segment follows a covariance block and gives whole-second epochs
            string[] oem = File.ReadAllLines(Path.Combine(data, "circular.oem"));
            // The appended copy reuses the lines after the first four and drops ".000" before a
            // space. The second segment therefore repeats the samples of the first with
            // whole-second epochs.
            File.WriteAllLines(file + ".oem", oem.Concat(new[] { "COVARIANCE_START", "EPOCH = 2024-03-01T00:09:00.000", "COVARIANCE_STOP" })
                .Concat(oem.Skip(4).Select(line => line.Replace(".000 ", " "))));
            // a FreeFlyer file with a second spacecraft on each line
            File.WriteAllLines(file + ".ffephem", File.ReadAllLines(Path.Combine(data, "circular.ffephem"))
                .Select(line => line.Length > 0 && char.IsDigit(line[0]) ? line + line.Substring(line.IndexOf('\t')) : line));
            try
            {
                var segments = Ephemeris.ParseFromFile(file + ".oem");
                Assert.Equal(2, segments.Count);
                // Both segments come from the same samples, so their fifth positions are equal,
                // and the second must still end at 9 min once its whole-second epochs are read.
                Assert.Equal(segments[0].Ephemerides[4].Position, segments[1].Ephemerides[4].Position);
                Assert.Equal(Epoch.AddMinutes(9), segments[1].StopTime);

                var spacecraft = Ephemeris.ParseFromFile(file + ".ffephem");
                Assert.Equal(2, spacecraft.Count);
                Assert.Equal(spacecraft[0].Ephemerides[4].Position, spacecraft[1].Ephemerides[4].Position);
            }
            finally
            {
                File.Delete(file + ".oem");
                File.Delete(file + ".ffephem");
            }
        }

        [Fact]
        public void SparseEphemerisIsInterpolatedLinearlyThroughItsSamples()
        {
            // samples 10 min apart are too far apart for the spline
            var ephem = new Ephemeris(ReferenceFrame.J2000, SolarSystem.Earth);
            // Four samples at 0, 10, 20 and 30 min are given with zero velocities, so a result on
            // the chord cannot come from velocity data.
            for (int i = 0; i < 4; i++)
                ephem.Add(new StateVector(Circular(600 * i), new Vector3D(0, 0, 0), Epoch.AddMinutes(10 * i)));
            var prop = new EphemerisPropagator(ephem);

            for (int i = 0; i < 4; i++)
                Assert.True((prop.Propagate(Epoch.AddMinutes(10 * i)).Position - Circular(600 * i)).Length < 1e-9, "sample " + i);
            // Halfway between the 10 and 20 min samples, the chord midpoint lies about 363 km
            // inside the circle, so only linear interpolation meets the 1e-9 tolerance.
            var chordMiddle = (Circular(600) + Circular(1200)).ScaleBy(0.5);
            Assert.True((prop.Propagate(Epoch.AddMinutes(15)).Position - chordMiddle).Length < 1e-9);
        }

        [Fact]
        public void UnknownExtensionIsRefused()
        {
            // A file with an extension no parser handles must raise EphemParserException.
            Assert.Throws<EphemParserException>(() => Ephemeris.ParseFromFile("orbit.txt"));
        }
    }
}
