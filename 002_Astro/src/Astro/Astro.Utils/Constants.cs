namespace Astro.Utils
{
    /// <summary>
    /// Constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The earth equatorial radius in meters.
        /// </summary>
        public const double EarthEqRadiusMeters = 6378137; // [m]

        /// <summary>
        /// The earth equatorial radius in km.
        /// </summary>
        public const double EarthEqRadiusKm = EarthEqRadiusMeters / 1000; // [km]

        /// <summary>
        /// WGS-84 earth eccentricty.
        /// </summary>
        public const double EarthEccentricityWgs84 = 0.08181_922145_6; // [unitless]

        /// <summary>
        /// Mu in meters.
        /// </summary>
        public const double MuMeters = 3.986_004418e14; // [m^3 / s^2]

        /// <summary>
        /// Mu in km.
        /// </summary>
        public const double MuKm = 3.986_004418e5; // [km^3 / s^2]

        /// <summary>
        /// Mu of the Moon in meters.
        /// </summary>
        public const double MuMoonMeters = 4.9048695e12; // [m^3 / s^2]

        /// <summary>
        /// WGS-84 earth flattening.
        /// </summary>
        public const double EarthFlatteningWgs84 = 0.003_352_810_664_747_48; // [unitless]

        /// <summary>
        /// Two times pi.
        /// </summary>
        public const double TwoPi = 2 * System.Math.PI; // [unitless]

        /// <summary>
        /// Radians to Degrees conversion multiplier.
        /// </summary>
        public const double RadToDeg = 180.0 / System.Math.PI; // [rad] to [deg]

        /// <summary>
        /// Degrees to Radians conversion multiplier.
        /// </summary>
        public const double DegToRad = System.Math.PI / 180; // [deg] to [rad]

        /// <summary>
        /// Sun to Earth distance in meters.
        /// </summary>
        public const double SunToEarthMeters = 149597870000; // [m]

        ///<summary>
        ///The universal gravitation constant, G.
        ///https://en.wikipedia.org/wiki/Gravitational_constant
        ///</summary>
        public const double GravitationalConstant = 6.67_408e-11; //[m^3 * kg^-1 * s^-2]

        /// <summary>
        /// Astronomical Unit (AU) to meter conversion multiplier.
        /// </summary>
        public const double AuToMeters = 149597900000; // [m]

        /// <summary>
        /// Meters to Astronomical Unit (AU) conversion multiplier.
        /// </summary>
        public const double MetersToAu = 1 / AuToMeters;

        /// <summary>
        /// Astronomical Unit conversion multiplier.
        /// </summary>
        public const double AuKm = 149597900; // [km]

        /// <summary>
        /// J2000 julian epoch.
        /// </summary>
        public const double J2000JulianEpoch = 2451545; // [JD]

        /// <summary>
        /// Seconds per solar day.
        /// </summary>
        public const double SecPerSolarDay = 24 * 60 * 60; // [s]

        /// <summary>
        /// Minutes per solar day.
        /// </summary>
        public const double MinutesPerSolarDay = 24 * 60; // [min]

        /// <summary>
        /// Seconds per sidereal day.
        /// </summary>
        public const double SecPerSiderealDay = 86164.09; // [s]

        /// <summary>
        /// Geo-sync altitude.
        /// </summary>
        public const double GeoSyncAltKm = 42241.892; // [km]

        /// <summary>
        /// Earth occulated radius.
        /// </summary>
        public const double EarthOcculatedRadiusMeters = 6.96e8; // [m]

        /// <summary>
        /// Earth rotation rate.
        /// </summary>
        public const double EarthRotationRateRadSec = 7.292_115e-5; // [rad/s]

        /// <summary>
        /// Negate.
        /// </summary>
        public const double Negate = -1;

        /// <summary>
        /// J2 constant for earth.
        /// </summary>
        public const double J2 = 0.00108262999;

        /// <summary>
        /// J3 constant for earth.
        /// </summary>
        public const double J3 = -0.000002532150;

        /// <summary>
        /// J4 constant for earth.
        /// </summary>
        public const double J4 = -0.00000161099;

        /// <summary>
        /// The minimum altitude that is considered on-orbit is 200km. Ref https://www.space.com/23151-where-does-space-begin-_.html
        /// </summary>
        public const double MinAltMeters = 200000; // [m]

        /// <summary>
        /// The minimum altitude that is considered on-orbit is 200km. Ref https://www.space.com/23151-where-does-space-begin-_.html
        /// </summary>
        public const double MinAltKm = 200; // [km]

        /// <summary>
        /// IEEE double precision uncertainty.
        /// </summary>
        public const double DoublePrecisionIEEE = 2.22e-16; //[unitless]

        /// <summary>
        /// Arcsecond to radian conversion multiplier.
        /// </summary>
        public const double ArcsecToRad = System.Math.PI / (180.0 * 3600.0); // [rad]

        /// <summary>
        /// Radians to arcsec conversion multiplier.
        /// </summary>
        public const double RadToArcsec = (180.0 * 3600.0) / System.Math.PI; // [arcsec]

        /// <summary>
        /// Seconds to radians conversion multiplier.
        /// </summary>
        public const double SecondToRad = System.Math.PI / (180.0 * 3600.0); // [rad]

        /// <summary>
        /// Avogadro's number.
        /// </summary>
        public const double Avogadro = 6.022_57e23; // [#]

        /// <summary>
        /// Sun sync nodal precession rate.
        /// </summary>
        public const double SunSyncNodalPrecRadSec = 1.991_063_853e-7; // [rad/s]
    }
}
