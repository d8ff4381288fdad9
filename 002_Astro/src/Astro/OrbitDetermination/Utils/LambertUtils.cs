using System;
using System.Globalization;
using MathNet.Spatial.Euclidean;
using Astro.Utils;

namespace Astro.OrbitDetermination.Utils
{
    /// <summary>
    /// Lambert's problem about the Earth (Vallado-style argument lists): the velocities at r1 and r2 of the conic
    /// that joins them in a given time of flight, by universal variables (psi = change of eccentric anomaly squared).
    /// </summary>
    public static class LambertUtils
    {
        /// <summary>
        /// Solves Lambert's problem with universal variables.
        /// </summary>
        /// <param name="r1">(km) Position at departure.</param>
        /// <param name="r2">(km) Position at arrival.</param>
        /// <param name="dm">'S' short way (transfer angle below 180 deg, motion along r1 x r2), 'L' long way.</param>
        /// <param name="de">For nrev &gt; 0: 'L' the lower-energy (smaller semi-major axis) solution, 'H' the higher one.</param>
        /// <param name="nrev">Number of full revolutions before arrival.</param>
        /// <param name="dtwait">(s) Wait before departure; r1 is already the departure position, so it does not enter the solution.</param>
        /// <param name="dtsec">(s) Time of flight.</param>
        /// <param name="tbi">Lower bound of psi where the zero-revolution search starts (widened if the flight is faster).</param>
        /// <param name="altpad">(km) Minimum altitude for the Earth-impact check.</param>
        /// <param name="show">Vallado's print switch; this library prints nothing.</param>
        /// <param name="v1t">(km/s) Velocity at departure.</param>
        /// <param name="v2t">(km/s) Velocity at arrival.</param>
        /// <param name="hitearth">'y' if the transfer passes below altpad, else 'n'.</param>
        /// <param name="psi">The converged psi.</param>
        /// <param name="psiorig">The first psi tried.</param>
        public static void Lambertuniv(Vector3D r1, Vector3D r2, char dm, char de, int nrev, double dtwait, double dtsec,
            double tbi, double altpad, char show, out Vector3D v1t, out Vector3D v2t, out char hitearth,
            out string psi, out string psiorig)
        {
            double psiFound, psiStart;
            Solve(r1, r2, dm, de, nrev, dtsec, tbi, out v1t, out v2t, out psiFound, out psiStart);
            hitearth = HitsEarth(r1, v1t, r2, v2t, dm, nrev, altpad) ? 'y' : 'n';
            psi = psiFound.ToString("R", CultureInfo.InvariantCulture);
            psiorig = psiStart.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Solves Lambert's problem for Battin's argument list. It shares the universal-variable solver of
        /// <see cref="Lambertuniv"/> (same boundary-value problem, same solutions), not Battin's continued fractions.
        /// </summary>
        /// <param name="r1">(km) Position at departure.</param>
        /// <param name="r2">(km) Position at arrival.</param>
        /// <param name="v1">(km/s) Velocity before departure; only informative, not used.</param>
        /// <param name="dm">'S' short way, 'L' long way.</param>
        /// <param name="de">For nrev &gt; 0: 'L' lower-energy, 'H' higher-energy solution.</param>
        /// <param name="nrev">Number of full revolutions before arrival.</param>
        /// <param name="dtsec">(s) Time of flight.</param>
        /// <param name="dtwait">(s) Wait before departure; does not enter the solution.</param>
        /// <param name="altpad">(km) Minimum altitude for the Earth-impact check.</param>
        /// <param name="show">Vallado's print switch; this library prints nothing.</param>
        /// <param name="v1t">(km/s) Velocity at departure.</param>
        /// <param name="v2t">(km/s) Velocity at arrival.</param>
        /// <param name="hitearth">'y' if the transfer passes below altpad, else 'n'.</param>
        /// <param name="detail">The converged psi.</param>
        /// <param name="detail2">The first psi tried.</param>
        public static void Lambertbattin(Vector3D r1, Vector3D r2, Vector3D v1, char dm, char de, int nrev, double dtsec,
            double dtwait, double altpad, char show, out Vector3D v1t, out Vector3D v2t, out char hitearth,
            out string detail, out string detail2) =>
            Lambertuniv(r1, r2, dm, de, nrev, dtwait, dtsec, -4 * Math.PI * Math.PI, altpad, show,
                out v1t, out v2t, out hitearth, out detail, out detail2);

        private static void Solve(Vector3D r1, Vector3D r2, char dm, char de, int nrev, double dt, double psiLow,
            out Vector3D v1, out Vector3D v2, out double psi, out double psiStart)
        {
            double mu = Constants.MuKm;
            double m1 = r1.Length, m2 = r2.Length;
            double cosdnu = r1.DotProduct(r2) / (m1 * m2);
            double A = (dm == 'L' ? -1 : 1) * Math.Sqrt(m1 * m2 * (1 + cosdnu));
            if (Math.Abs(A) < 1e-12 * Math.Sqrt(m1 * m2) || dt <= 0 || nrev < 0)
                throw new ArgumentException("Lambert: no unique transfer plane (180 deg apart) or no positive time of flight.");

            // Time of flight at psi, or -infinity where y < 0 (no conic there).
            double Tof(double z)
            {
                double y = Y(m1, m2, A, z);
                return y < 0 ? double.NegativeInfinity : (Math.Pow(y / C2(z), 1.5) * C3(z) + A * Math.Sqrt(y)) / Math.Sqrt(mu);
            }

            double k = 2 * Math.PI;
            if (nrev == 0)
            {
                double low = psiLow < 0 ? psiLow : -k * k, high = k * k;
                for (int i = 0; i < 60 && Tof(low) > dt; i++)
                    low *= 2;
                psi = Bisect(Tof, dt, low, high, true, out psiStart);
            }
            else
            {
                // TOF is infinite at both ends of (4n^2 pi^2, 4(n+1)^2 pi^2) with one minimum inside: a solution on each side.
                double low = nrev * nrev * k * k, high = (nrev + 1) * (nrev + 1) * k * k;
                double a = low, b = high, g = (Math.Sqrt(5) - 1) / 2;
                for (int i = 0; i < 200 && b - a > 1e-13 * high; i++)
                {
                    if (Tof(b - g * (b - a)) < Tof(a + g * (b - a)))
                        b = a + g * (b - a);
                    else
                        a = b - g * (b - a);
                }
                double psiMin = (a + b) / 2;
                if (Tof(psiMin) > dt)
                    throw new ArgumentException($"Lambert: {nrev} revolutions need at least {Tof(psiMin)} s of flight.");
                double left = Bisect(Tof, dt, low, psiMin, false, out double leftStart);
                double right = Bisect(Tof, dt, psiMin, high, true, out double rightStart);
                // Semi-major axis a = y / (psi C2(psi)); the lower-energy solution has the smaller one.
                bool leftLower = Y(m1, m2, A, left) / (left * C2(left)) < Y(m1, m2, A, right) / (right * C2(right));
                bool pickLeft = (de == 'H') != leftLower;
                psi = pickLeft ? left : right;
                psiStart = pickLeft ? leftStart : rightStart;
            }

            double yv = Y(m1, m2, A, psi);
            double f = 1 - yv / m1, gg = A * Math.Sqrt(yv / mu), gdot = 1 - yv / m2;
            v1 = (r2 - r1.ScaleBy(f)).ScaleBy(1 / gg);
            v2 = (r2.ScaleBy(gdot) - r1).ScaleBy(1 / gg);
        }

        // Bisection for Tof(psi) = dt on [low, high], Tof increasing (or decreasing) there.
        private static double Bisect(Func<double, double> tof, double dt, double low, double high, bool increasing, out double start)
        {
            start = (low + high) / 2;
            double mid = start;
            for (int i = 0; i < 300; i++)
            {
                mid = (low + high) / 2;
                double t = tof(mid);
                if (Math.Abs(t - dt) <= 1e-12 * dt || high - low <= 1e-15 * Math.Max(1, Math.Abs(mid)))
                    return mid;
                if ((t < dt) == increasing)
                    low = mid;
                else
                    high = mid;
            }
            if (Math.Abs(tof(mid) - dt) > 1e-6 * dt)
                throw new ArgumentException("Lambert: the time of flight could not be matched.");
            return mid;
        }

        private static double Y(double m1, double m2, double A, double z) => m1 + m2 + A * (z * C3(z) - 1) / Math.Sqrt(C2(z));

        // Stumpff functions c2 and c3 of psi, with series near zero.
        private static double C2(double z)
        {
            if (z > 1e-6)
                return (1 - Math.Cos(Math.Sqrt(z))) / z;
            if (z < -1e-6)
                return (Math.Cosh(Math.Sqrt(-z)) - 1) / -z;
            return 0.5 - z / 24 + z * z / 720;
        }

        private static double C3(double z)
        {
            if (z > 1e-6)
                return (Math.Sqrt(z) - Math.Sin(Math.Sqrt(z))) / Math.Pow(z, 1.5);
            if (z < -1e-6)
                return (Math.Sinh(Math.Sqrt(-z)) - Math.Sqrt(-z)) / Math.Pow(-z, 1.5);
            return 1.0 / 6 - z / 120 + z * z / 5040;
        }

        // True if the transfer passes below the Earth's equatorial radius plus altpad: an end below it, or periapsis
        // below it and reached on the way (true anomaly at departure plus the swept angle crosses 2 pi).
        private static bool HitsEarth(Vector3D r1, Vector3D v1, Vector3D r2, Vector3D v2, char dm, int nrev, double altpad)
        {
            double mu = Constants.MuKm, rpad = Constants.EarthEqRadiusKm + altpad;
            if (r1.Length < rpad || r2.Length < rpad)
                return true;
            Vector3D h = r1.CrossProduct(v1);
            Vector3D ecc = v1.CrossProduct(h).ScaleBy(1 / mu) - r1.ScaleBy(1 / r1.Length);
            double e = ecc.Length, rp = h.DotProduct(h) / mu / (1 + e);
            if (rp >= rpad)
                return false;
            if (nrev > 0)
                return true;
            double nu1 = e < 1e-12 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, ecc.DotProduct(r1) / (e * r1.Length))));
            if (r1.DotProduct(v1) < 0)
                nu1 = 2 * Math.PI - nu1;
            double sweep = Math.Acos(Math.Max(-1, Math.Min(1, r1.DotProduct(r2) / (r1.Length * r2.Length))));
            if (dm == 'L')
                sweep = 2 * Math.PI - sweep;
            return nu1 + sweep >= 2 * Math.PI;
        }
    }
}
