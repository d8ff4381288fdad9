// Stand-in for the fork's OrbitUpdate: classical elements from a state vector (Vallado's rv2coe) and universal-variable Kepler propagation.
using System;

namespace Zeptomoby.OrbitTools
{
    public static class OrbitUpdate
    {
        /// <summary>The value given to an element that the orbit's shape leaves undefined.</summary>
        const double Undefined = 999999.1;
        const double Infinite = 999999.9;
        const double Small = 1e-8;
        const double TwoPi = 2 * Math.PI;

        /// <summary>
        /// Classical orbital elements of position <paramref name="r"/> (km) and velocity <paramref name="v"/> (km/s) about a body of
        /// gravitational parameter <paramref name="mu"/> (km^3/s^2). Distances in km, angles in radians; an angle the orbit's shape
        /// leaves undefined (node of an equatorial orbit, perigee of a circular one) is 999999.1, in Vallado's way: a circular
        /// inclined orbit gives the argument of latitude, a circular equatorial one the true longitude, an elliptical equatorial
        /// one the longitude of perigee. <paramref name="p"/> is the semi-latus rectum.
        /// </summary>
        public static void rv2coe(Vector r, Vector v, double mu, out double ecc, out double p, out double a, out double incl,
            out double raan, out double argp, out double nu, out double m, out double arglat, out double lonper, out double truelon)
        {
            ecc = p = a = incl = raan = argp = nu = m = arglat = lonper = truelon = Undefined;
            double magr = r.magnitude, magv = v.magnitude;
            Vector h = r.Cross(r, v);
            double magh = h.magnitude;
            if (magh < Small)
            {
                return;
            }
            var node = new Vector(-h.y, h.x, 0);
            double magn = node.magnitude, rdotv = r.Dot(v);
            Vector e = ((magv * magv - mu / magr) * r - rdotv * v) / mu;
            ecc = e.magnitude;
            double energy = magv * magv / 2 - mu / magr;
            a = Math.Abs(energy) > Small ? -mu / (2 * energy) : Infinite;
            p = magh * magh / mu;
            incl = Math.Acos(Clamp(h.z / magh));

            bool circular = ecc < Small;
            bool equatorial = incl < Small || Math.Abs(incl - Math.PI) < Small;
            if (magn > Small)
            {
                raan = Math.Acos(Clamp(node.x / magn));
                if (node.y < 0) raan = TwoPi - raan;
            }
            if (!circular && !equatorial)
            {
                argp = Angle(node, e);
                if (e.z < 0) argp = TwoPi - argp;
            }
            if (!circular)
            {
                nu = Angle(e, r);
                if (rdotv < 0) nu = TwoPi - nu;
                m = MeanFromTrue(ecc, nu);
            }
            if (circular && !equatorial)
            {
                arglat = Angle(node, r);
                if (r.z < 0) arglat = TwoPi - arglat;
                m = arglat;
            }
            if (!circular && equatorial)
            {
                lonper = Math.Acos(Clamp(e.x / ecc));
                if (e.y < 0) lonper = TwoPi - lonper;
                if (incl > Math.PI / 2) lonper = TwoPi - lonper;
            }
            if (circular && equatorial)
            {
                truelon = Math.Acos(Clamp(r.x / magr));
                if (r.y < 0) truelon = TwoPi - truelon;
                if (incl > Math.PI / 2) truelon = TwoPi - truelon;
                m = truelon;
            }
        }

        /// <summary>
        /// Moves the state (<paramref name="r"/> km, <paramref name="v"/> km/s) from <paramref name="t0"/> to <paramref name="t1"/>
        /// along its two-body orbit (any conic), solving Kepler's equation in the universal variable.
        /// </summary>
        public static void UVPropagate(ref Vector r, ref Vector v, DateTime t0, DateTime t1, double mu)
        {
            double dt = (t1 - t0).TotalSeconds;
            if (dt == 0)
            {
                return;
            }
            double sqrtMu = Math.Sqrt(mu), r0 = r.magnitude, vr0 = r.Dot(v) / r0;
            double alpha = 2 / r0 - v.sqrmagnitude / mu;
            double x = sqrtMu * Math.Abs(alpha) * dt, c = 0.5, s = 1.0 / 6, z = 0;
            for (int i = 0; i < 200; i++)
            {
                z = alpha * x * x;
                Stumpff(z, out c, out s);
                double f = r0 * vr0 / sqrtMu * x * x * c + (1 - alpha * r0) * x * x * x * s + r0 * x - sqrtMu * dt;
                double df = r0 * vr0 / sqrtMu * x * (1 - z * s) + (1 - alpha * r0) * x * x * c + r0;
                double step = f / df;
                x -= step;
                if (Math.Abs(step) < 1e-10 * Math.Max(1, Math.Abs(x)))
                {
                    break;
                }
            }
            z = alpha * x * x;
            Stumpff(z, out c, out s);
            double lagF = 1 - x * x / r0 * c, lagG = dt - x * x * x / sqrtMu * s;
            Vector rNew = lagF * r + lagG * v;
            double rn = rNew.magnitude;
            double lagFDot = sqrtMu / (rn * r0) * (z * s - 1) * x, lagGDot = 1 - x * x / rn * c;
            v = lagFDot * r + lagGDot * v;
            r = rNew;
        }

        static void Stumpff(double z, out double c, out double s)
        {
            if (Math.Abs(z) < 1e-6)
            {
                c = 0.5 - z / 24;
                s = 1.0 / 6 - z / 120;
            }
            else if (z > 0)
            {
                double q = Math.Sqrt(z);
                c = (1 - Math.Cos(q)) / z;
                s = (q - Math.Sin(q)) / (q * q * q);
            }
            else
            {
                double q = Math.Sqrt(-z);
                c = (Math.Cosh(q) - 1) / -z;
                s = (Math.Sinh(q) - q) / (q * q * q);
            }
        }

        /// <summary>Mean anomaly from true anomaly: elliptic in [0, 2pi), parabolic and hyperbolic where the orbit reaches.</summary>
        static double MeanFromTrue(double ecc, double nu)
        {
            if (ecc < 1 - Small)
            {
                double denom = 1 + ecc * Math.Cos(nu);
                double ea = Math.Atan2(Math.Sqrt(1 - ecc * ecc) * Math.Sin(nu) / denom, (ecc + Math.Cos(nu)) / denom);
                double m = (ea - ecc * Math.Sin(ea)) % TwoPi;
                return m < 0 ? m + TwoPi : m;
            }
            double nuSigned = nu > Math.PI ? nu - TwoPi : nu;
            if (ecc > 1 + Small)
            {
                if (Math.Abs(nuSigned) + 1e-5 >= Math.PI - Math.Acos(1 / ecc))
                {
                    return Infinite;
                }
                double f = Math.Asinh(Math.Sqrt(ecc * ecc - 1) * Math.Sin(nuSigned) / (1 + ecc * Math.Cos(nuSigned)));
                return ecc * Math.Sinh(f) - f;
            }
            if (Math.Abs(nuSigned) >= 168 * Math.PI / 180)
            {
                return Infinite;
            }
            double b = Math.Tan(nuSigned / 2);
            return b + b * b * b / 3;
        }

        static double Angle(Vector a, Vector b)
        {
            double mags = a.magnitude * b.magnitude;
            return mags > Small * Small ? Math.Acos(Clamp(a.Dot(b) / mags)) : Undefined;
        }

        static double Clamp(double x) => Math.Max(-1, Math.Min(1, x));
    }
}
