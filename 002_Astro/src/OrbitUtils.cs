/*
 * Two-body orbit helpers working in km and seconds. They cover energy, eccentricity and node
 * vectors, conversions between true, eccentric and mean anomaly, period and mean motion, J2 nodal
 * precession and its sun-synchronous rearrangements, RSW frame matrices, conical umbra and
 * penumbra eclipse tests, an orbital-regime classifier and Stumpff functions. The class holds only
 * constants, so every method is a function of its arguments, with defaults taken from those
 * constants. Several methods build on others: DetermineRegimes calls the mean-motion, apsis,
 * period, conic-section and IsSunSync helpers, and GetTimeUntilApoapsis builds on
 * GetTimeUntilPeriapsis. GetDistanceFromOriginal combines the RSW matrix with a
 * BallisticPropagator.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Astro.CelestialBodies;
using Astro.DataTypes;
using Astro.Propagation;
using Astro.Propagation.Utils;
using Astro.Utils.Enums;
using Elset = Astro.DataTypes.Elset;
using Astro.Utils;

namespace Astro {
    public static class OrbitUtils {
        /// <summary>
        /// Default gravitational parameter for every method that takes mu; the mean motions and
        /// periods derived from it are in radians per second and seconds.
        /// </summary>
        private const double MuEarth = Constants.MuKm;
        /// <summary>
        /// Used to reflect an arccos result, which lies in [0, π], into the lower half-turn when a
        /// sign test says the angle is past π.
        /// </summary>
        private const double TwoPi = 6.283185307179586;
        private const double PlanetRadiusKm = 6378.1366;
        private const double J2 = 0.00108262999;
        /// <summary>
        /// Default target nodal precession rate, in radians per second, for the sun-synchronous
        /// helpers and IsSunSync.
        /// </summary>
        private const double SunSyncRate = 1.991063853e-07;
        /// <summary>
        /// Fallback star radius in the eclipse methods when no star body is given.
        /// </summary>
        private const double SolarRadiusKm = 6.955701e+05;

        #region Methods

        /// <summary> Calculates the distance between the original orbit of a vector and the orbit created by a change of velocity in RIC coordinates. </summary> 
        /// <param name="dvRicKms">DeltaV in the RIC frame in km/s.</param>
        /// <param name="sv">StateVector of the object to be changed.</param>
        /// <param name="span">TimeSpan between original orbit and comparison.</param>
        public static Vector3D GetDistanceFromOriginal(Vector3D dvRicKms, StateVector sv, TimeSpan span) {
            // One propagator instance serves both runs. The unperturbed state must be propagated
            // before BaseStateVector is replaced below.
            VectorPropagator prop = new BallisticPropagator(sv);
            StateVector original = prop.Propagate(sv.EpochUtc.Add(span));

            // Columns are the R, S and W unit vectors of the starting state, so this matrix maps
            // an RIC delta-v into the state's Cartesian frame.
            Matrix<double> j = GetRSWToCartesian(sv);

            // Only velocity changes; position, epoch and frame are kept, so both arcs start from
            // the same point at the same time.
            prop.BaseStateVector = new StateVector(sv.Position, sv.Velocity + dvRicKms.TransformBy(j), sv.EpochUtc, sv.ReferenceFrame);
            StateVector comparison = prop.Propagate(sv.EpochUtc.Add(span));

            // The result is a Cartesian position difference in the state's frame at epoch + span,
            // not a distance in RIC.
            return comparison.Position - original.Position;
        }

        public static double GetEnergy(double r, double v, double mu = MuEarth) {
            // Specific orbital energy v²/2 − mu/r. It is negative for bound orbits, zero for
            // parabolic ones and positive for hyperbolic ones.
            return Math.Pow(v, 2.0) / 2.0 - mu / r;
        }

        public static double GetEnergy(double a, double mu = MuEarth) {
            // Vis-viva energy from the semi-major axis alone: −mu/(2a). A negative a, as on a
            // hyperbola, gives positive energy.
            return -mu / 2.0 / a;
        }

        public static Vector3D GetAngularMomentum(Vector3D r, Vector3D v) {
            return r.CrossProduct(v);
        }

        public static UnitVector3D GetAscendingNode(Vector3D h) {
            // (−h.Y, h.X, 0) is the Z axis crossed with h, pointing toward the ascending node. For
            // an equatorial orbit h lies along Z and this vector has zero length.
            return new Vector3D(-h.Y, h.X, 0.0).Normalize();
        }

        public static double GetEccentricity(double a, double rp) {
            // Follows from rp = a(1 − e). For example, a = 10000 and rp = 7000 give e = 0.3.
            return 1.0 - rp / a;
        }

        public static double GetEccentricity(Vector3D r, Vector3D v, double mu = MuEarth) {
            return GetEccentricityVector(r, v, mu).Length;
        }

        public static Vector3D GetEccentricityVector(Vector3D r, Vector3D v, double mu = MuEarth) {
            // Eccentricity vector (v × h)/mu − r̂. It points to periapsis, and its length is the
            // eccentricity.
            return v.CrossProduct(GetAngularMomentum(r, v)).ScaleBy(1.0 / mu) - r.Normalize();
        }

        public static Angle GetRaan(UnitVector3D n) {
            // Arccos alone cannot tell the two half-planes apart. A node vector with negative Y is
            // mapped to 2π − acos, so n = (0, −1, 0) gives 3π/2 (270°) rather than 90°.
            if (n.Y >= 0.0)
                return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(Math.Acos(n.X / n.Length)));
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(TwoPi - Math.Acos(n.X / n.Length)));
        }

        public static Angle GetArgPeriapsis(Vector3D e, Vector3D n) {
            // Angle in [0, π] between the node and eccentricity vectors. Its quadrant is chosen
            // below by the sign of e.Z, because periapsis below the equatorial plane means the
            // angle is past π.
            var ap = Math.Acos(n.DotProduct(e) / (n.Length * e.Length));

            if (e.Z < 0.0)
                return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(TwoPi - ap));
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(ap));
        }

        public static Angle GetTrueAnomaly(Vector3D r, Vector3D v, Vector3D e) {
            var ta = Math.Acos(e.DotProduct(r) / (r.Length * e.Length));
            // A negative r·v means the body is moving toward periapsis, so the true anomaly lies
            // in (π, 2π) and the arccos value is reflected.
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(r.DotProduct(v) < 0.0 ? TwoPi - ta : ta));
        }

        public static Angle GetTrueAnomaly(double e, Angle M) {
            // Series for the equation of center, truncated after the e³ terms, with coefficients
            // 2e − e³/4, 5e²/4 and 13e³/12. The omitted terms grow with e, so accuracy drops for
            // eccentric orbits.
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(M.Radians + (2.0 * e - .25 * Math.Pow(e, 3)) * Math.Sin(M.Radians) +
                                      1.25 * Math.Pow(e, 2) * Math.Sin(2.0 * M.Radians) +
                                      ((1.0 / 12.0) * 13.0) * Math.Pow(e, 3) * Math.Sin(3.0 * M.Radians)));
        }

        public static Angle GetMeanAnomaly(double e, Angle E) {
            // Kepler's equation M = E − e·sin E, evaluated directly with no iteration.
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(E.Radians - e * Math.Sin(E.Radians)));
        }

        public static Angle GetMeanAnomalyFromTrue(double e, Angle f) {
            // Truncated series from true to mean anomaly through e⁴. The error grows with
            // eccentricity, and GetTimeUntilPeriapsis inherits it.
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(f.Radians - 2.0 * e * Math.Sin(f.Radians) +
                                      (3.0 / 4.0 * Math.Pow(e, 2) + 1.0 / 8.0 * Math.Pow(e, 4)) * Math.Sin(2.0 * f.Radians) -
                                      1.0 / 3.0 * Math.Pow(e, 3) * Math.Sin(3.0 * f.Radians) + 5.0 / 32.0 * Math.Pow(e, 4) *
                                      Math.Sin(4.0 * f.Radians)));
        }

        public static Angle GetEccentricAnomaly(double e, Angle f) {
            // Uses cos E = (e + cos f)/(1 + e·cos f). Arccos gives E in [0, π], so the half-turn
            // is taken from f. For e = 0 and f = 270°, ea = 90° is reflected to 270°.
            var ea = Math.Acos((e + Math.Cos(f.Radians)) / (1.0 + e * Math.Cos(f.Radians)));
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(MathUtils.WrapOneRevUnsigned(f).Radians > Math.PI ? TwoPi - ea : ea));
        }

        public static TimeSpan GetPeriod(double a, double mu = MuEarth) {
            // A zero or negative semi-major axis has no period, so the largest TimeSpan is
            // returned instead of evaluating a square root of a negative number.
            if (a <= 0.0)
                return TimeSpan.MaxValue;

            // T = 2π·√(a³/mu), in seconds because mu is per second squared.
            return TimeSpan.FromSeconds(TwoPi * Math.Sqrt(Math.Pow(a, 3) / mu));
        }

        public static double GetSemiLatusRectum(double a, double e) {
            // p = a(1 − e²). GetNodalPrecessionRate uses it to scale the J2 term.
            return a * (1.0 - Math.Pow(e, 2));
        }

        /// <summary>
        /// Gets time until the next periapsis.
        /// </summary>
        /// <param name="elset">Elset.</param>
        /// <param name="mu">Gravitational parameter (km^3/s). </param>
        /// <returns></returns>
        public static TimeSpan GetTimeUntilPeriapsis(Elset elset, double mu = MuEarth) {
            // Only ConicSectionType.Elliptical passes. Elsets that GetConicSection would class as
            // Circular (e < 0.01) are rejected here.
            if (elset.ConicSection != ConicSectionType.Elliptical)
                throw new ArgumentException("Orbit must be elliptical.");

            Angle M = GetMeanAnomalyFromTrue(elset.Eccentricity, elset.TrueAnom);
            Angle n = GetMeanMotion(elset.SemiMajorAxisKm, mu);
            // Mean anomaly divided by mean motion (rad/s) gives the seconds elapsed since the last
            // periapsis.
            TimeSpan timeSincePeriapsis = TimeSpan.FromSeconds((M.Radians / n.Radians));
            TimeSpan T = GetPeriod(elset.SemiMajorAxisKm, mu);

            // At periapsis itself (M = 0) this yields a full period, not zero.
            return T - timeSincePeriapsis;
        }

        /// <summary>
        /// Gets time until the next apoapsis.
        /// </summary>
        /// <param name="elset">Elset.</param>
        /// <param name="mu">Gravitational parameter (km^3/s).</param>
        /// <returns></returns>
        public static TimeSpan GetTimeUntilApoapsis(Elset elset, double mu = MuEarth) {
            if (elset.ConicSection != ConicSectionType.Elliptical)
                throw new ArgumentException("Orbit must be elliptical.");

            long t = GetPeriod(elset.SemiMajorAxisKm, mu).Ticks;
            long ta = t / 2;
            long tp = GetTimeUntilPeriapsis(elset, mu).Ticks;

            // Apoapsis comes half a period after periapsis. The modulo keeps the result below one
            // period: with T = 100, tp = 30 gives 80, and tp = 70 gives 120 % 100 = 20.
            return TimeSpan.FromTicks((tp + ta) % t);
        }

        public static double GetPeriapsis(double a, double e) {
            return (a * (1.0 - e));
        }

        public static double GetApoapsis(double a, double e) {
            return (a * (1.0 + e));
        }

        public static double GetSemiMajorAxis(Angle n, double mu = MuEarth) {
            // Inverse of GetMeanMotion: a = (mu/n²)^(1/3), with n in radians per second.
            return Math.Pow(mu/Math.Pow(n.Radians,2.0), 1.0/3.0);
        }

        public static Angle GetMeanMotion(double a, double mu = MuEarth) {
            return Angle.FromRadians(Math.Sqrt(mu / Math.Pow(a, 3)));
        }

        public static double GetMeanMotionRevDay(double a, double mu = MuEarth) {
            // Converts rad/s to revolutions per day through ×86400 / 2π. For example, n = 2π/86400
            // rad/s gives 1.0.
            return Math.Sqrt(mu / Math.Pow(a, 3)) * 86400.0 / 2.0 / Math.PI;
        }

        public static Angle GetInclination(Angle az, Angle lat) {
            // Launch relation cos i = cos(lat)·sin(az), with azimuth measured from north. Latitude
            // 30° with azimuth 90° gives i = 30°, the lowest inclination reachable from that
            // latitude.
            return MathUtils.WrapHalfRevUnsigned(Angle.FromRadians(Math.Acos(Math.Cos(lat.Radians) * Math.Sin(az.Radians))));
        }

        public static Angle GetAzimuth(Angle i, Angle lat) {
            // Inverse of the relation above: sin(az) = cos i / cos lat. When i is below the
            // latitude the ratio exceeds 1 and Math.Asin returns NaN. A negative arcsine is
            // wrapped into [0, 2π).
            return MathUtils.WrapOneRevUnsigned(Angle.FromRadians(Math.Asin(Math.Cos(i.Radians) / Math.Cos(lat.Radians))));
        }

        public static Angle GetNodalPrecessionRate(double a, double e, Angle i, double planetRadiusKm = PlanetRadiusKm, double mu = MuEarth, double j2 = J2) {
            // J2 secular node rate −1.5·J2·(R/p)²·n·cos i, in rad/s. It is negative (westward) for
            // i < 90°, zero at 90° and positive for retrograde orbits.
            return Angle.FromRadians(-1.5 * j2 * Math.Pow(planetRadiusKm / GetSemiLatusRectum(a, e), 2.0) *
                                     GetMeanMotion(a, mu).Radians * Math.Cos(i.Radians));
        }

        public static Angle GetLonDriftRate(Angle lon0, Angle lon24) {
            // Longitude change over the interval between the two samples, passed through
            // WrapHalfRev.
            return MathUtils.WrapHalfRev(lon24 - lon0);
        }

        /// <summary>
        /// Calculates the required inclination to be sun synchronous.
        /// </summary>
        /// <param name="a">Semi-major axis in km.</param>
        /// <param name="e">Eccentricity.</param>
        /// <param name="ssNodalPrec">Nodal precession rate in radians per second required to remain sun-synchronous.</param>
        /// <param name="planetRadius">Radius of the planet in km.</param>
        /// <param name="mu">Gravitational parameter of the planet.</param>
        /// <param name="j2">J2.</param>
        public static Angle GetSunSyncInclination(double a, double e = 0.0, double ssNodalPrec = SunSyncRate, double planetRadius = PlanetRadiusKm, double mu = MuEarth, double j2 = J2) {
            // The J2 node-rate formula solved for cos i. A positive required rate makes cos i
            // negative, giving a retrograde inclination. If a is too large the argument leaves
            // [−1, 1] and Math.Acos returns NaN.
            double c = Math.Acos(-2.0 * Math.Pow(a, 3.5) * ssNodalPrec * Math.Pow(1.0 - Math.Pow(e, 2.0), 2.0) / (3.0 * Math.Pow(planetRadius, 2.0) * j2 * Math.Sqrt(mu)));
            return (Angle.FromRadians(c));
        }

        /// <summary>
        /// Calculates the required semi-major axis to remain sun-synchronous at a given inclination.
        /// </summary>
        /// <param name="i">Inclination.</param>
        /// <param name="e">Eccentricity.</param>
        /// <param name="ssNodalPrec">Nodal precession rate in radians per second required to remain sun-synchronous.</param>
        /// <param name="planetRadius">Radius of the planet in km.</param>
        /// <param name="mu">Gravitational parameter of the planet.</param>
        /// <param name="j2">J2.</param>
        public static double GetSunSyncSemiMajorAxis(Angle i, double e = 0.0, double ssNodalPrec = SunSyncRate, double planetRadius = PlanetRadiusKm, double mu = MuEarth, double j2 = J2) {
            // This first computes a^3.5 from the same formula. With a positive rate, cos i must be
            // negative for the base to be positive; otherwise Math.Pow with a fractional exponent
            // returns NaN.
            double a = -3.0 * Math.Pow(planetRadius, 2.0) * j2 * Math.Sqrt(mu) * Math.Cos(i.Radians) / (2.0 * ssNodalPrec * Math.Pow(1.0 - Math.Pow(e, 2.0), 2.0));
            // Raising a^3.5 to the power 2/7 recovers a.
            return Math.Pow(a, 2.0 / 7.0);
        }

        /// <summary>
        /// Calculates the required eccentricity to be sun synchronous.
        /// </summary>
        /// <param name="i">Inclination.</param>
        /// <param name="a">Semi-major axis in km.</param>
        /// <param name="ssNodalPrec">Nodal precession rate in radians per second required to remain sun-synchronous.</param>
        /// <param name="planetRadius">Radius of the planet in km.</param>
        /// <param name="mu">Gravitational parameter of the planet.</param>
        /// <param name="j2">J2.</param>
        public static double GetSunSyncEccentricity(Angle i, double a, double ssNodalPrec = SunSyncRate, double planetRadius = PlanetRadiusKm, double mu = MuEarth, double j2 = J2) {
            // e2 holds (1 − e²)² from the rearranged node-rate formula, not e².
            double e2 = -3.0 * Math.Pow(planetRadius, 2.0) * j2 * Math.Sqrt(mu) * Math.Cos(i.Radians) / (2.0 * Math.Pow(a, 3.5) * ssNodalPrec);
            // One square root gives 1 − e², and subtracting that from 1 and taking a second root
            // gives e.
            return Math.Sqrt(1.0 - Math.Sqrt(e2));
        }

        /// <summary>
        /// Matrix to transform from RSW coordinates to cartesian coordinates.
        /// </summary>
        /// <param name="sv">Two-body state vector.</param>
        /// <example>
        /// j = GetRSWToCartesianMatrix(x0)
        /// dvCartesian = j * dvRSW;
        /// </example>
        public static Matrix<double> GetRSWToCartesian(StateVector sv) {
            Vector3D r = sv.Position;
            Vector3D v = sv.Velocity;

            var h = r.CrossProduct(v);

            // R is radial, W is along the angular momentum, and S = W × R completes a right-handed
            // set in the orbit plane.
            var ur = r.Normalize();
            var uh = h.Normalize();
            var us = uh.CrossProduct(ur);

            // The unit vectors are the columns, so the matrix is orthonormal and multiplying it by
            // an RSW vector gives Cartesian components.
            return Matrix<double>.Build.DenseOfColumnVectors(new[] { ur.ToVector(), us.ToVector(), uh.ToVector() });
        }

        /// <summary>
        /// Matrix to transform from cartesian coordinates to RSW coordinates.
        /// </summary>
        /// <param name="sv">Two-body state vector.</param>
        /// <example>
        /// j = GetCartesianToRSWMatrix(x0)
        /// dvRSW = j * dvCartesian;
        /// </example>
        public static Matrix<double> GetCartesianToRSW(StateVector sv) {
            return GetRSWToCartesian(sv).Inverse();
        }

        public static bool IsSunSync(double a, double e, Angle i, double ssNodalPrec = SunSyncRate, double planetRadius = PlanetRadiusKm, double mu = MuEarth, double j2 = J2) {
            // Compares the J2 node rate with the target within 1e-9 rad/s.
            return (Math.Abs(GetNodalPrecessionRate(a, e, i, planetRadius, mu, j2).Radians - ssNodalPrec) < 1.0E-9);
        }

        public static ConicSectionType GetConicSection(double a, double e) {
            // Checks run in order, so a near-zero eccentricity is tagged Circular before the
            // Elliptical test. Examples: a = 7000, e = 0.005 gives Circular; a = 7000, e = 0.5
            // gives Elliptical; a = −7000, e = 1.2 gives Hyperbolic; a = 7000, e = 1.2 matches
            // nothing and gives Undefined.
            if (a > 0.0 && e >= 0.0 && e < 0.01)
                return ConicSectionType.Circular;
            if (a > 0.0 && e < 1.0)
                return ConicSectionType.Elliptical;
            // Parabolic needs exact equality on both values, so only a = 0 with e = 1 exactly
            // qualifies.
            if (a == 0.0 && e == 1.0)
                return ConicSectionType.Parabolic;
            if (a < 0.0 && e > 1.0)
                return ConicSectionType.Hyperbolic;
            return ConicSectionType.Undefined;
        }

        /// <summary>
        /// Gets the eclipse type.
        /// </summary>
        /// <param name="sv">The State Vector</param>
        /// <returns>Type of eclipse.</returns>
        /// <param name="star">The occulting body</param>
        /// <param name="planet">The occulted body. Root frame will be this planet (i.e. they are at the origin)</param>
        public static ShadowType GetEclipseType(StateVector sv, CelestialBody star, CelestialBody planet) {
            // rp and rs are twice the equatorial radii. Only their ratio enters the apex distances
            // below, while the half-angles divide them by 2 again.
            double rp = planet?.EquatorialRadius * 2 ?? PlanetRadiusKm * 2;
            double rs = star?.EquatorialRadius * 2 ?? SolarRadiusKm * 2;

            Vector3D rStar = star.GetPosition(sv.EpochUtc, sv.ReferenceFrame);
            Vector3D rPlanet = planet.GetPosition(sv.EpochUtc, sv.ReferenceFrame);

            double dSun = (rStar - rPlanet).Length;

            // By similar triangles, h is the distance behind the planet to the apex of the umbral
            // cone.
            double h = rp * dSun / (rs - rp);
            var xiUmbra = Math.Asin(rp / 2.0 / h);
            // k is the distance from the planet toward the star to the apex of the penumbral cone.
            double k = rp * dSun / (rs + rp);
            var kappa = Math.Asin(rp / 2.0 / k);

            UnitVector3D uStar = (rStar - rPlanet).Normalize();
            Vector3D p = uStar.ScaleBy(sv.Position.DotProduct(uStar));
            // A positive projection onto the star direction means the body is on the lit side of
            // the planet, so it cannot be shadowed.
            if (sv.Position.DotProduct(uStar) > 0)
                return ShadowType.None;
            // Perpendicular offset of the body from the star–planet axis.
            Vector3D line = sv.Position - p;
            // The umbral cone narrows with distance behind the planet, while the penumbral cone
            // widens. Each radius is the distance from its apex times the tangent of its
            // half-angle.
            double rUmbra = (h - p.Length) * Math.Tan(xiUmbra);
            double rPenumbra = (k + p.Length) * Math.Tan(kappa);

            if (line.Length > rPenumbra)
                return ShadowType.None;
            if (line.Length <= rPenumbra && line.Length > rUmbra)
                return ShadowType.Penumbra;
            if (line.Length <= rUmbra)
                return ShadowType.Umbra;

            // Reached only when none of the comparisons holds, which happens when an offset or a
            // cone radius is NaN.
            throw new Exception("Error in xi or kappa calculation.");
        }

        /// <summary>
        /// Gets the eclipse geometry for a given time - relative position, umbral and penumbral half angles
        /// </summary>
        /// <param name="t">The Time</param>
        /// <param name="f">The Reference Frame</param>
        /// <param name="star">The occulting body</param>
        /// <param name="planet">The occulted body. Root frame will be this planet (i.e. they are at the origin)</param>
        public static (Vector3D starPositionVector, double umbralConeBoundary, double penumbralConeBoundary, Angle umbralHalfAngle, Angle penumbralHalfAngle) GetEclipseGeometry(DateTime t, ReferenceFrame f, CelestialBody star, CelestialBody planet) {
            double rp = planet?.EquatorialRadius * 2 ?? PlanetRadiusKm * 2;
            double rs = star?.EquatorialRadius * 2 ?? SolarRadiusKm * 2;

            Vector3D rStar = star.GetPosition(t, f);
            Vector3D rPlanet = planet.GetPosition(t, f);

            double dSun = (rStar - rPlanet).Length;

            // Named rUmbra and rPenumbra here, but these are the apex distances h and k from
            // GetEclipseType, returned as the two cone-boundary items.
            double rUmbra = rp * dSun / (rs - rp);
            double xiUmbra = Math.Asin(rp / 2.0 / rUmbra);
            double rPenumbra = rp * dSun / (rs + rp);
            double kappa = Math.Asin(rp / 2.0 / rPenumbra);

            return (rStar - rPlanet, rUmbra, rPenumbra, Angle.FromRadians(xiUmbra), Angle.FromRadians(kappa));
        }

        /// <summary>
        /// Creates a list of orbital regimes based on provided orbital elements.
        /// </summary>
        /// <param name="elset">Elset.</param>
        /// <param name="mu">Gravitational parameter of the planet.</param>
        /// <param name="eqrad">Equatorial radius of the planet in km..</param>
        /// <returns></returns>
        public static List<OrbitalRegime> DetermineRegimes(Elset elset, double mu = MuEarth, double eqrad = PlanetRadiusKm) {
            var r = new List<OrbitalRegime>();

            double a = elset.SemiMajorAxisKm;
            double e = elset.Eccentricity;
            double inc = elset.Inclination.Degrees;
            double w = elset.ArgOfPeriapsis.Degrees;

            double meanMotion;
            double periapsis;
            double apoapsis;
            TimeSpan period;

            try {
                // Any exception from these helpers ends classification with a list holding only
                // Hyperbolic.
                meanMotion = GetMeanMotionRevDay(a, mu);
                periapsis = GetPeriapsis(a, e);
                apoapsis = GetApoapsis(a, e);
                period = GetPeriod(a, mu);
            }
            catch (Exception) {
                r.Add(OrbitalRegime.Hyperbolic);
                return r;
            }

            // Exactly one shape tag is added first. Parabolic, Hyperbolic and Unknown stop
            // classification below, so the remaining tests apply only to circular or elliptical
            // orbits.
            switch (GetConicSection(a, e)) {
            case ConicSectionType.Circular:
                r.Add(OrbitalRegime.Circular);
                break;
            case ConicSectionType.Elliptical:
                r.Add(OrbitalRegime.Elliptical);
                break;
            case ConicSectionType.Parabolic:
                r.Add(OrbitalRegime.Parabolic);
                break;
            case ConicSectionType.Hyperbolic:
                r.Add(OrbitalRegime.Hyperbolic);
                break;
            case ConicSectionType.Undefined:
                r.Add(OrbitalRegime.Unknown);
                break;
            default:
                r.Add(OrbitalRegime.Unknown);
                break;
            }

            if (r.Contains(OrbitalRegime.Parabolic) || r.Contains(OrbitalRegime.Hyperbolic) || r.Contains(OrbitalRegime.Unknown))
                return r;

            // Mean motion near one revolution per day. The inner window of 0.99–1.01 gives GSO,
            // and GEO as well if the orbit is also near-circular and near-equatorial. The rest of
            // the 0.95–1.05 band gives GeoDrifter.
            if (meanMotion >= 0.95 && meanMotion <= 1.05) {
                if (meanMotion >= 0.99 && meanMotion <= 1.01) {
                    r.Add(OrbitalRegime.GSO);
                    if (e < 0.01 && Math.Abs(inc) < 1.0) r.Add(OrbitalRegime.GEO);
                }
                else {
                    r.Add(OrbitalRegime.GeoDrifter);
                }
            }

            // Above 11.25 revolutions per day with moderate eccentricity. Only here is the J2
            // sun-synchronous test applied.
            if (meanMotion > 11.25 && e < 0.25) {
                r.Add(OrbitalRegime.LEO);
                if (IsSunSync(a, e, elset.Inclination)) r.Add(OrbitalRegime.SunSync);
            }

            // Tests are independent, so a mean motion of 0.97 gets GeoDrifter above and Graveyard
            // or DeepSpace here.
            if (meanMotion < 0.99) {
                if (e < 0.01) r.Add(OrbitalRegime.Graveyard);
                else r.Add(OrbitalRegime.DeepSpace);
            }

            // Both patterns need an inclination within 1° of 63.4° and an argument of periapsis
            // within 1° of 90° or 270°. They are then told apart by period, eccentricity and
            // semi-major-axis windows.
            if (Math.Abs(inc - 63.4) < 1.0 && (Math.Abs(w - 270.0) < 1.0 || Math.Abs(w - 90.0) < 1.0)) {
                if (Math.Abs(period.TotalMinutes - 1436.0) < 5.0 && e >= 0.2 && e <= 0.4 && Math.Abs(a - 42154.0) < 1000.0) {
                    r.Add(OrbitalRegime.Tundra);
                }

                if (Math.Abs(period.TotalMinutes - 718.0) < 5.0 && e >= 0.7 && e <= 0.75 && Math.Abs(a - 26600.0) < 1000.0) {
                    r.Add(OrbitalRegime.Molniya);
                }
            }

            if (period.TotalMinutes >= 600 && period.TotalMinutes <= 800)
                r.Add(OrbitalRegime.MEO);

            if (e > 0.25)
                r.Add(OrbitalRegime.HEO);

            if (inc > 80.0 && inc < 100.0)
                r.Add(OrbitalRegime.Polar);

            // Exactly 90° is neither Prograde nor Retrograde, but 80°–100° exclusive is Polar.
            if (inc < 90.0)
                r.Add(OrbitalRegime.Prograde);

            if (inc > 90.0)
                r.Add(OrbitalRegime.Retrograde);

            // Periapsis below the planet's equatorial radius marks the orbit as Decayed.
            if (periapsis < eqrad)
                r.Add(OrbitalRegime.Decayed);

            if (Math.Abs(inc) < 1.0)
                r.Add(OrbitalRegime.Equatorial);

            // Apoapsis within 1000 km of 42164 with periapsis under 8400 km tags GTO. For example,
            // if meanMotion is 1.003, e = 0.0005, inc = 0.1°, and periapsis lies above eqrad, the
            // list is Circular, GSO, GEO, Prograde, Equatorial.
            if (Math.Abs(apoapsis - 42164) < 1000.0 && periapsis < 8400.0)
                r.Add(OrbitalRegime.GTO);

            if (r.Count == 0)
                r.Add(OrbitalRegime.Unknown);

            return r;
        }

        /// <summary>
        /// Evaluate the Stumpff Function S_n(z) for n = 0 to 4, for a given
        /// argument z.
        /// </summary>
        /// <param name="order">Integer taking values 0, 1, 2, 3 or 4.</param>
        /// <param name="z">The angle passed to the function.</param>
        public static double Stumpff(uint order, double z) {
            if (order < 0)
                return double.NaN;
            else if (order > 4)
                return double.NaN;

            // Outside ±1e-6 the closed forms are used. Nearer zero, the numerators cancel and the
            // divisors z², z³ and z⁴ become tiny, so the limits below are returned instead.
            if (z > 1.0E-6) {
                switch (order) {
                case 0:
                    return Math.Cos(z);
                case 1:
                    return Math.Sin(z) / z;
                case 2:
                    return (1.0 - Math.Cos(z)) / Math.Pow(z, 2.0);
                case 3:
                    return (z - Math.Sin(z)) / Math.Pow(z, 3.0);
                case 4:
                    return (Math.Cos(z) - (1.0 - z * z / 2.0)) / Math.Pow(z, 4.0);
                default:
                    return 0.0;
                }
            }
            else if (z < -1.0E-6) {
                // For negative z the hyperbolic forms are used, with the same structure as the
                // trigonometric ones.
                switch (order) {
                case 0:
                    return Math.Cosh(z);
                case 1:
                    return Math.Sinh(z) / z;
                case 2:
                    return (Math.Cosh(z) - 1.0) / Math.Pow(z, 2.0);
                case 3:
                    return (Math.Sinh(z) - z) / Math.Pow(z, 3.0);
                case 4:
                    return (Math.Cosh(z) - (1.0 + z * z / 2.0)) / Math.Pow(z, 4.0);
                default:
                    return 0.0;
                }
            }

            // z is close to 0
            switch (order) {
            // Limits at z = 0: orders 0 and 1 are 1, order 2 is 1/2, order 3 is 1/6 and order 4 is
            // 1/24. For example, z = 1e-7 with order 3 returns 1/6.
            case 0:
            case 1:
                return 1.0;
            case 4:
                return 1.0 / 24.0;
            case 2:
                return 1.0 / 2.0;
            case 3:
                return 1.0 / 6.0;
            }

            return double.NaN;
        }
    }
    #endregion
}
