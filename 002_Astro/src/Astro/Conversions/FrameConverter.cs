using System;
using Astro.DataTypes;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;

namespace Astro.Conversions
{
    /// <summary>
    /// Rotations between the J2000, TEME, GCRF and ITRF frames, and geodetic and topocentric conversions.
    /// A matrix R from X to Y is applied as <c>rX.TransformBy(R)</c>, i.e. rY = R * rX.
    /// Model: IAU-76/FK5 precession, the largest IAU-80 nutation terms, IAU-82 GMST, no polar motion, UT1 = UTC.
    /// </summary>
    public static class FrameConverter
    {
        private const double ArcSec = Math.PI / 180.0 / 3600.0;
        private const double EarthRateRadSec = 7.292115146706979E-5;
        private const double Wgs84RadiusKm = 6378.137;
        private const double Wgs84Ecc = 0.081819221456;

        /// <summary>
        /// Gets the rotation from one reference frame to another at the given time (identity when they are equal).
        /// </summary>
        public static Matrix<double> GetTransform(ReferenceFrame from, ReferenceFrame to, DateTime utc)
        {
            if (from == to) return Matrix<double>.Build.DenseIdentity(3);
            Matrix<double> toJ2000 = from switch
            {
                ReferenceFrame.TEME => TEMEToJ2000(utc),
                ReferenceFrame.GCRF => GCRFToJ2000(),
                ReferenceFrame.ITRF => ITRFToJ2000(utc),
                _ => Matrix<double>.Build.DenseIdentity(3),
            };
            Matrix<double> fromJ2000 = to switch
            {
                ReferenceFrame.TEME => J2000ToTEME(utc),
                ReferenceFrame.GCRF => J2000ToGCRF(),
                ReferenceFrame.ITRF => J2000ToITRF(utc),
                _ => Matrix<double>.Build.DenseIdentity(3),
            };
            return fromJ2000 * toJ2000;
        }

        /// <summary>
        /// Rotation from J2000 to ITRF: Earth rotation (GAST) * nutation * precession.
        /// </summary>
        public static Matrix<double> J2000ToITRF(DateTime utc)
        {
            double jd = utc.DateTimeToJulian();
            double t = TimeConverter.JulianToCenturiesTxxx(jd);
            (double dPsi, double epsMean, double eps) = Nutation(t);
            double gast = TimeConverter.GetGMST(jd).Radians + dPsi * Math.Cos(epsMean);
            return R3(gast) * NutationMatrix(dPsi, epsMean, eps) * PrecessionFk5(t).Transpose();
        }

        /// <summary>
        /// Rotation from ITRF to J2000.
        /// </summary>
        public static Matrix<double> ITRFToJ2000(DateTime utc) => J2000ToITRF(utc).Transpose();

        /// <summary>
        /// Rotation from J2000 to TEME (true equator, mean equinox): equation of the equinoxes * nutation * precession.
        /// </summary>
        public static Matrix<double> J2000ToTEME(DateTime utc)
        {
            double t = TimeConverter.JulianToCenturiesTxxx(utc.DateTimeToJulian());
            (double dPsi, double epsMean, double eps) = Nutation(t);
            return R3(dPsi * Math.Cos(epsMean)) * NutationMatrix(dPsi, epsMean, eps) * PrecessionFk5(t).Transpose();
        }

        /// <summary>
        /// Rotation from TEME to J2000.
        /// </summary>
        public static Matrix<double> TEMEToJ2000(DateTime utc) => J2000ToTEME(utc).Transpose();

        /// <summary>
        /// Rotation from J2000 to GCRF (the inverse of the constant frame bias).
        /// </summary>
        public static Matrix<double> J2000ToGCRF() => GCRFToJ2000().Transpose();

        /// <summary>
        /// Rotation from GCRF to J2000: the frame bias R1(-eta0) * R2(xi0) * R3(da0) of IERS 2003.
        /// </summary>
        public static Matrix<double> GCRFToJ2000() => R1(0.0068192 * ArcSec) * R2(-0.0166170 * ArcSec) * R3(-0.01460 * ArcSec);

        /// <summary>
        /// Transforms a J2000 state to ITRF, including the Earth-rotation velocity term.
        /// </summary>
        public static (Vector3D, Vector3D) J2000ToITRF(DateTime utc, Vector3D r, Vector3D v)
        {
            Matrix<double> m = J2000ToITRF(utc);
            Vector3D rItrf = r.TransformBy(m);
            return (rItrf, v.TransformBy(m) - EarthRate.CrossProduct(rItrf));
        }

        /// <summary>
        /// Transforms an ITRF state to J2000, including the Earth-rotation velocity term.
        /// </summary>
        public static (Vector3D, Vector3D) ITRFToJ2000(DateTime utc, Vector3D r, Vector3D v)
        {
            Matrix<double> m = ITRFToJ2000(utc);
            return (r.TransformBy(m), (v + EarthRate.CrossProduct(r)).TransformBy(m));
        }

        /// <summary>
        /// Converts a J2000 position to geodetic latitude, longitude and altitude on the WGS84 ellipsoid.
        /// </summary>
        public static LLA J2000ToLLA(Vector3D rJ2000, DateTime utc) => ECEFToLLA(rJ2000.TransformBy(J2000ToITRF(utc)), Wgs84RadiusKm, Wgs84Ecc);

        /// <summary>
        /// Converts an Earth-fixed position (km) to geodetic latitude, longitude and altitude.
        /// </summary>
        /// <param name="r">Earth-fixed position in km.</param>
        /// <param name="eqRadiusKm">Equatorial radius of the ellipsoid in km.</param>
        /// <param name="ecc">Eccentricity of the ellipsoid.</param>
        public static LLA ECEFToLLA(Vector3D r, double eqRadiusKm, double ecc)
        {
            double e2 = ecc * ecc, p = Math.Sqrt(r.X * r.X + r.Y * r.Y);
            double lat = Math.Atan2(r.Z, p * (1 - e2)), n = eqRadiusKm;
            for (int i = 0; i < 10; i++)
            {
                n = eqRadiusKm / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                lat = Math.Atan2(r.Z + e2 * n * Math.Sin(lat), p);
            }
            double alt = p * Math.Cos(lat) + r.Z * Math.Sin(lat) - eqRadiusKm * Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            return new LLA(Angle.FromRadians(lat), Angle.FromRadians(Math.Atan2(r.Y, r.X)), alt);
        }

        /// <summary>
        /// Converts geodetic latitude, longitude and altitude to an Earth-fixed position in km.
        /// </summary>
        /// <param name="lla">Geodetic position.</param>
        /// <param name="eqRadiusKm">Equatorial radius of the ellipsoid in km.</param>
        /// <param name="ecc">Eccentricity of the ellipsoid.</param>
        public static Vector3D LLAToECEF(LLA lla, double eqRadiusKm, double ecc)
        {
            double lat = lla.Latitude.Radians, lon = lla.Longitude.Radians, e2 = ecc * ecc;
            double n = eqRadiusKm / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            return new Vector3D((n + lla.AltitudeKm) * Math.Cos(lat) * Math.Cos(lon),
                                (n + lla.AltitudeKm) * Math.Cos(lat) * Math.Sin(lon),
                                (n * (1 - e2) + lla.AltitudeKm) * Math.Sin(lat));
        }

        /// <summary>
        /// Rotation from the site's topocentric South-East-Zenith frame to ECEF; its columns are S, E and Z.
        /// </summary>
        public static Matrix<double> SEZToECEF(LLA lla)
        {
            double sLat = Math.Sin(lla.Latitude.Radians), cLat = Math.Cos(lla.Latitude.Radians);
            double sLon = Math.Sin(lla.Longitude.Radians), cLon = Math.Cos(lla.Longitude.Radians);
            return Matrix<double>.Build.DenseOfArray(new[,]
            {
                { sLat * cLon, -sLon, cLat * cLon },
                { sLat * sLon, cLon, cLat * sLon },
                { -cLat, 0, sLat },
            });
        }

        /// <summary>
        /// Gets azimuth, elevation and range (with their rates when a velocity is given) of an ITRF position seen from a site.
        /// </summary>
        public static AzElRange ITRFToAzElRange(LLA site, Vector3D rItrf, Vector3D? vItrf, double eqRadiusKm, double ecc)
        {
            Matrix<double> toSez = SEZToECEF(site).Transpose();
            Vector3D rho = (rItrf - LLAToECEF(site, eqRadiusKm, ecc)).TransformBy(toSez);
            double range = rho.Length, horiz2 = rho.X * rho.X + rho.Y * rho.Y;
            Angle az = MathUtils.WrapOneRevUnsigned(Angle.FromRadians(Math.Atan2(rho.Y, -rho.X)));
            Angle el = Angle.FromRadians(Math.Asin(rho.Z / range));
            if (!vItrf.HasValue) return new AzElRange(az, el, range, null, null, null);

            Vector3D drho = vItrf.Value.TransformBy(toSez);
            double rangeRate = rho.DotProduct(drho) / range;
            double azRate = horiz2 > 0 ? (drho.X * rho.Y - drho.Y * rho.X) / horiz2 : 0;
            double elRate = horiz2 > 0 ? (drho.Z - rangeRate * Math.Sin(el.Radians)) / Math.Sqrt(horiz2) : 0;
            return new AzElRange(az, el, range, Angle.FromRadians(azRate), Angle.FromRadians(elRate), rangeRate);
        }

        /// <summary>
        /// Converts azimuth, elevation and range seen from a WGS84 site to an ITRF position (and velocity when the rates are known).
        /// </summary>
        public static (Vector3D pos, Vector3D? vel) AzElRangeToITRF(AzElRange aer, LLA site)
        {
            double sAz = Math.Sin(aer.Azimuth.Radians), cAz = Math.Cos(aer.Azimuth.Radians);
            double sEl = Math.Sin(aer.Elevation.Radians), cEl = Math.Cos(aer.Elevation.Radians), rho = aer.RangeKm;
            Matrix<double> toEcef = SEZToECEF(site);
            Vector3D pos = LLAToECEF(site, Wgs84RadiusKm, Wgs84Ecc) + new Vector3D(-rho * cEl * cAz, rho * cEl * sAz, rho * sEl).TransformBy(toEcef);
            if (aer.AzimuthRatePerSec == null || aer.ElevationRatePerSec == null || aer.RangeRatePerSec == null)
                return (pos, null);

            double dAz = aer.AzimuthRatePerSec.Value.Radians, dEl = aer.ElevationRatePerSec.Value.Radians, dRho = aer.RangeRatePerSec.Value;
            var dSez = new Vector3D(
                -dRho * cEl * cAz + rho * sEl * cAz * dEl + rho * cEl * sAz * dAz,
                dRho * cEl * sAz - rho * sEl * sAz * dEl + rho * cEl * cAz * dAz,
                dRho * sEl + rho * cEl * dEl);
            return (pos, dSez.TransformBy(toEcef));
        }

        /// <summary>
        /// Converts the look direction of an azimuth/elevation observation to topocentric J2000 right ascension and declination.
        /// </summary>
        public static RaDec AzElToRaDec(DateTime utc, LLA site, AzElRange aer)
        {
            double el = aer.Elevation.Radians, az = aer.Azimuth.Radians;
            Vector3D u = new Vector3D(-Math.Cos(el) * Math.Cos(az), Math.Cos(el) * Math.Sin(az), Math.Sin(el))
                .TransformBy(SEZToECEF(site)).TransformBy(ITRFToJ2000(utc));
            return new RaDec(Angle.FromRadians(Math.Atan2(u.Y, u.X)), Angle.FromRadians(Math.Asin(u.Z / u.Length)));
        }

        /// <summary>
        /// Tells whether a frame is inertial (ITRF is the only rotating one).
        /// </summary>
        /// <param name="frame">Frame to check.</param>
        /// <param name="throwIfNot">Throw an <see cref="ArgumentException"/> when the frame is not inertial.</param>
        public static bool CheckIfInertial(ReferenceFrame frame, bool throwIfNot)
        {
            bool inertial = frame != ReferenceFrame.ITRF;
            if (!inertial && throwIfNot) throw new ArgumentException($"Reference frame {frame} is not inertial.");
            return inertial;
        }

        /// <summary>
        /// IAU-76/FK5 precession: rotation from the mean equator and equinox of date to J2000 (mean of J2000).
        /// </summary>
        /// <param name="julianCenturiesTT">Julian centuries since J2000.0.</param>
        public static Matrix<double> PrecessionFk5(double julianCenturiesTT)
        {
            double t = julianCenturiesTT;
            double zeta = (2306.2181 * t + 0.30188 * t * t + 0.017998 * t * t * t) * ArcSec;
            double theta = (2004.3109 * t - 0.42665 * t * t - 0.041833 * t * t * t) * ArcSec;
            double z = (2306.2181 * t + 1.09468 * t * t + 0.018203 * t * t * t) * ArcSec;
            return R3(zeta) * R2(-theta) * R3(z);
        }

        private static Vector3D EarthRate => new Vector3D(0, 0, EarthRateRadSec);

        // Nutation in longitude, mean and true obliquity (rad) from the largest IAU-80 terms.
        private static (double dPsi, double epsMean, double eps) Nutation(double t)
        {
            double node = (125.04452 - 1934.136261 * t) * Math.PI / 180;
            double lSun = (280.4665 + 36000.7698 * t) * Math.PI / 180;
            double lMoon = (218.3165 + 481267.8813 * t) * Math.PI / 180;
            double dPsi = (-17.20 * Math.Sin(node) - 1.32 * Math.Sin(2 * lSun) - 0.23 * Math.Sin(2 * lMoon) + 0.21 * Math.Sin(2 * node)) * ArcSec;
            double dEps = (9.20 * Math.Cos(node) + 0.57 * Math.Cos(2 * lSun) + 0.10 * Math.Cos(2 * lMoon) - 0.09 * Math.Cos(2 * node)) * ArcSec;
            double epsMean = (84381.448 - 46.8150 * t - 0.00059 * t * t + 0.001813 * t * t * t) * ArcSec;
            return (dPsi, epsMean, epsMean + dEps);
        }

        // Rotation from mean of date to true of date.
        private static Matrix<double> NutationMatrix(double dPsi, double epsMean, double eps) => R1(-eps) * R3(-dPsi) * R1(epsMean);

        private static Matrix<double> R1(double a) => Matrix<double>.Build.DenseOfArray(new[,]
            { { 1, 0, 0 }, { 0, Math.Cos(a), Math.Sin(a) }, { 0, -Math.Sin(a), Math.Cos(a) } });

        private static Matrix<double> R2(double a) => Matrix<double>.Build.DenseOfArray(new[,]
            { { Math.Cos(a), 0, -Math.Sin(a) }, { 0, 1, 0 }, { Math.Sin(a), 0, Math.Cos(a) } });

        private static Matrix<double> R3(double a) => Matrix<double>.Build.DenseOfArray(new[,]
            { { Math.Cos(a), Math.Sin(a), 0 }, { -Math.Sin(a), Math.Cos(a), 0 }, { 0, 0, 1 } });
    }
}
