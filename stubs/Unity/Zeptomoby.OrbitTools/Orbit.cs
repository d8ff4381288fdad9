// Stand-in for Zeptomoby.OrbitTools.Pro's Orbit: reads a Tle through the SGP4Lib stand-in and moves it by two-body motion from its mean elements.
using System;
using Astro.Utils.Norad;

namespace Zeptomoby.OrbitTools.Pro
{
    public class Orbit
    {
        /// <summary>The gravity models as SGP4Lib names them.</summary>
        enum Gravity
        {
            WGS72,
            WGS84
        }

        static readonly SGP4Lib Sgp4 = new SGP4Lib();
        ElsetRec rec;

        public Tle Tle { get; }

        public WgsModel WgsModel { get; }

        public Orbit(Tle tle, WgsModel model)
        {
            Tle = tle;
            WgsModel = model;
            UpdateOrbit();
        }

        /// <summary>Reads the Tle again (after Tle.TleUpdate).</summary>
        public void UpdateOrbit()
        {
            Sgp4.TwoLine2RV(Tle.Line1, Tle.Line2, 'm', 'a', WgsModel is Wgs84 ? Gravity.WGS84 : Gravity.WGS72,
                out _, out _, out _, out rec);
        }

        public string TleLine1 => Tle.Line1;

        public string TleLine2 => Tle.Line2;

        public DateTime EpochTime => rec.EpochUtc;

        public double Eccentricity => rec.Ecco;

        /// <summary>Inclination, right ascension of the ascending node, argument of perigee and mean anomaly at epoch (radians).</summary>
        public double Inclination => rec.Inclo;

        public double RAAN => rec.Nodeo;

        public double ArgPerigee => rec.Argpo;

        public double MeanAnomaly => rec.Mo;

        public TimeSpan Period => TimeSpan.FromMinutes(2 * Math.PI / rec.No);

        /// <summary>Sets the position (km) and velocity (km/s) at <paramref name="utc"/>.</summary>
        public void Propagate(DateTime utc, EciTime coords)
        {
            (double[] r, double[] v) = Sgp4.SGP4(ref rec, (utc - EpochTime).TotalMinutes);
            coords.Position = new Vector(r[0], r[1], r[2]);
            coords.Velocity = new Vector(v[0], v[1], v[2]);
            coords.Date = utc;
        }
    }
}
