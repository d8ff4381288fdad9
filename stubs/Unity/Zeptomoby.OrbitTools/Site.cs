// Stand-in for Zeptomoby.OrbitTools' Site, TopoTime and the WGS-72/WGS-84 Earth models: look angles from a place on the ellipsoid.
using System;

namespace Zeptomoby.OrbitTools
{
    public abstract class WgsModel
    {
        /// <summary>Equatorial radius (km) and flattening of the ellipsoid.</summary>
        public abstract double RadiusKm { get; }

        public abstract double Flattening { get; }
    }

    public class Wgs72 : WgsModel
    {
        public override double RadiusKm => 6378.135;

        public override double Flattening => 1 / 298.26;
    }

    public class Wgs84 : WgsModel
    {
        public override double RadiusKm => 6378.137;

        public override double Flattening => 1 / 298.257223563;
    }

    /// <summary>Azimuth and elevation of a target seen from a site.</summary>
    public class TopoTime
    {
        public double AzimuthDeg { get; }

        public double ElevationDeg { get; }

        public TopoTime(double azimuthDeg, double elevationDeg)
        {
            AzimuthDeg = azimuthDeg;
            ElevationDeg = elevationDeg;
        }
    }

    public class Site
    {
        readonly double lat, lon, altKm;
        readonly WgsModel model;

        /// <summary>A site at geodetic latitude and longitude (degrees) and height (km) on the model's ellipsoid.</summary>
        public Site(double latDeg, double lonDeg, double altKm, WgsModel model, string name)
        {
            lat = latDeg * Math.PI / 180.0;
            lon = lonDeg * Math.PI / 180.0;
            this.altKm = altKm;
            this.model = model;
        }

        /// <summary>The look angles to an inertial position at its time (the site turns with the Earth by Greenwich sidereal time).</summary>
        public TopoTime GetLookAngle(EciTime eci)
        {
            double f = model.Flattening, e2 = f * (2 - f);
            double sinLat = Math.Sin(lat), cosLat = Math.Cos(lat);
            double n = model.RadiusKm / Math.Sqrt(1 - e2 * sinLat * sinLat);
            double theta = Gmst(eci.Date) + lon;
            double sinT = Math.Sin(theta), cosT = Math.Cos(theta);
            double rxy = (n + altKm) * cosLat;
            double dx = eci.Position.x - rxy * cosT;
            double dy = eci.Position.y - rxy * sinT;
            double dz = eci.Position.z - (n * (1 - e2) + altKm) * sinLat;

            double south = sinLat * cosT * dx + sinLat * sinT * dy - cosLat * dz;
            double east = -sinT * dx + cosT * dy;
            double up = cosLat * cosT * dx + cosLat * sinT * dy + sinLat * dz;
            double range = Math.Sqrt(dx * dx + dy * dy + dz * dz);

            double az = Math.Atan2(east, -south) * 180.0 / Math.PI;
            return new TopoTime((az + 360.0) % 360.0, Math.Asin(up / range) * 180.0 / Math.PI);
        }

        /// <summary>Greenwich mean sidereal time (radians), IAU 1982.</summary>
        static double Gmst(DateTime utc)
        {
            double t = ((utc - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays) / 36525.0;
            double seconds = 67310.54841 + (876600.0 * 3600 + 8640184.812866) * t + 0.093104 * t * t - 6.2e-6 * t * t * t;
            double rad = (seconds % 86400.0) / 86400.0 * 2 * Math.PI;
            return rad < 0 ? rad + 2 * Math.PI : rad;
        }
    }
}
