/*
 * Propagates a Cartesian position-velocity state over a time span under a zonal field given by an
 * equatorial radius, mu, j2 and j3, and returns the new state in the input units. BallisticProp
 * first runs Kepler1, a two-body universal-variable solver, to get a starting anomaly advance. It
 * rejects orbits whose Keplerian periapsis is below 210 input distance units. It then works in
 * units where radius and mu are one and maps the state onto offset oblate spheroidal coordinates.
 * Orbit constants come from short fixed-point loops, and a Newton solve finds the anomaly whose
 * time change equals the span; that anomaly is turned back into position and velocity.
 */
using System;
using System.Collections.Generic;
using Astro.Propagation.Utils;
using Astro.Utils;

namespace Astro.Propagation.Utils
{
    public static class BallisticPropagatorUtils
    {
        /// <summary>
        /// x0 holds position in entries 0 to 2 and velocity in entries 3 to 5, in units consistent
        /// with eqrad and mu. j2 must be non-zero because h1 divides by it. A new six-element array
        /// is returned, and a plain Exception is thrown for low periapsis.
        /// </summary>
        public static double[] BallisticProp(double[] x0, double span, double eqrad, double mu, double j2, double j3)
        {
            double[] x1 = new double[6];
            double pi = 3.141592653589793;

            double re = eqrad;
            double mm = mu;
            double c20 = j2;
            double c30 = j3;
            // Packed with the radius at index 0 and mu at index 1, which is where Kepler1 reads
            // them.
            double[] earth = new double[4] { re, mm, c20, c30 };

            int i, k1, k3, k4;
            double[] xpn = new double[3];
            double[] vpn = new double[3];
            double[] r1 = new double[3];
            double[] v1 = new double[3];
            double[] pv = new double[3];

            double tim0 = 0.0;
            double timf = span;
            double twopi = 2.0 * pi;
            double xxx = 0.0;

            // Runs the two-body problem from time 0 to span and leaves in xxx the converged
            // universal anomaly multiplied by sqrt(re). That value later seeds ua before the
            // Newton loop.
            Kepler1(earth, tim0, x0, timf, x1, ref xxx);
            // Undoes Kepler1's final sqrt(re) scaling, so xxx is in the canonical units used for
            // ua.
            xxx /= Math.Sqrt(re);

            // Angular momentum r x v in input units; pvp is its squared length h^2.
            pv[0] = x0[1] * x0[5] - x0[2] * x0[4];
            pv[1] = x0[2] * x0[3] - x0[0] * x0[5];
            pv[2] = x0[0] * x0[4] - x0[1] * x0[3];

            double pvp = pv[0] * pv[0] + pv[1] * pv[1] + pv[2] * pv[2];
            double rp0 = Math.Sqrt(x0[0] * x0[0] + x0[1] * x0[1] + x0[2] * x0[2]);
            double vp0 = Math.Sqrt(x0[3] * x0[3] + x0[4] * x0[4] + x0[5] * x0[5]);

            // aaa is the inverse semi-major axis 2/r - v^2/mu: positive when bound, zero for a
            // parabola, negative for a hyperbola.
            double aaa = 2.0 / rp0 - vp0 * vp0 / mm;
            double rl_par;

            // Near-parabolic case: the periapsis is p/2 with p = h^2/mu, which avoids the blow-up
            // of 1/aaa.
            if (Math.Abs(aaa) < 1e-15)
            {
                rl_par = pvp / (2.0 * mm);
            }
            else
            {
                // Periapsis q = a(1 - e) with e = sqrt(1 - h^2/(mu a)). For a hyperbola, a and 1 -
                // e are both negative, so q stays positive. Example with mu = 1, r = 1, v = 1, h =
                // 1: aaa = 1, dd_dumy = 0, e = 0, so q = 1.
                rl_par = 1.0 / aaa;
                double dd_dumy = 1.0 - aaa * pvp / mm;
                double ee_dumy;

                // For a circular orbit rounding can leave e^2 slightly below zero; it is clamped
                // to zero instead of taking the root of a negative.
                if (dd_dumy <= 0.0)
                {
                    ee_dumy = 0.0;
                }
                else
                {
                    ee_dumy = Math.Sqrt(dd_dumy);
                }

                rl_par = rl_par * (1.0 - ee_dumy);
            }

            // The check uses only the Keplerian periapsis and happens before any spheroidal work.
            if (rl_par < 210.0)
            {
                throw new Exception("Trajectory enters Vinti forbidden zone [WARNING: SPOOKY].");
            }

            // Canonical units: distance in re, time in t0 = sqrt(re^3/mu), velocity in v0 = re/t0,
            // so mu becomes one. With re = 4 and mu = 16, t0 = 2 and v0 = 2. b0 is always 0
            // because the start time is fixed at zero.
            double t0 = Math.Sqrt(re * re * re / mm);
            double v0 = re / t0;
            double b0 = tim0 / t0;

            for (i = 0; i < 3; i++)
            {
                xpn[i] = x0[i] / re;
                vpn[i] = x0[i + 3] / v0;
            }

            double bf = timf / t0;
            // h1 = -j3/(2 j2) shifts the origin along z, and alp0 = j2 - h1^2 is the squared focal
            // distance of the spheroidal coordinates. With j2 = 1e-3 and j3 = -2e-6: h1 = 1e-3 and
            // alp0 = 9.99e-4.
            double h1 = -c30 / 2.0 / c20;
            double alp0 = c20 * (1.0 - h1 * h1 / c20);
            double r0 = Math.Sqrt(xpn[0] * xpn[0] + xpn[1] * xpn[1]);
            // Right ascension of the start position, moved into [0, 2pi); it becomes the base of
            // lonConst.
            double alp = Math.Atan2(xpn[1], xpn[0]);
            if (alp < 0.0) alp = twopi + alp;
            double rppp0 = r0 * r0 + xpn[2] * xpn[2];
            double qq0 = xpn[2] + h1;
            // u0 is the radial spheroidal coordinate. u0^2 is the positive root w of w^2 - dqq*w -
            // alp0*qq0^2 = 0, and rp = qq0/u0 is the matching latitude-like coordinate, so z + h1
            // = u0*rp.
            double dqq = rppp0 - alp0 + h1 * (qq0 + xpn[2]);
            double u0 = Math.Sqrt(dqq + Math.Sqrt(dqq * dqq + 4.0 * alp0 * (qq0 * qq0))) / Math.Sqrt(2.0);
            double u2 = u0 * u0;
            double rp = qq0 / u0;
            // vrn is r.v in canonical units; it doubles as the starting ua when xn is near zero.
            double vrn = xpn[0] * vpn[0] + xpn[1] * vpn[1] + xpn[2] * vpn[2];
            double fl = h1 * rp;
            double dpar = alp0 * rp;
            double dp2 = u2 + dpar * rp;
            // de is the spheroidal potential term at the start point, so g is the specific energy
            // in canonical units.
            double de = -(u0 + fl) / dp2;
            double vsn = Math.Sqrt(vpn[0] * vpn[0] + vpn[1] * vpn[1] + vpn[2] * vpn[2]);
            // pz_par is the z component of angular momentum. It is carried unchanged to the end,
            // where it sets lonRate, and its sign orients rt1 and rt2.
            double pz_par = xpn[0] * vpn[1] - xpn[1] * vpn[0];
            double pz2 = pz_par * pz_par;
            double g = 0.5 * vsn * vsn + de;
            double p2 = u0 * vrn + (dpar + h1 * u0) * vpn[2];
            double q2 = -rp * vrn - (fl - u0) * vpn[2];
            // kk is the separation constant formed from the energy and the momenta p2 and pz; r2
            // is its root and term2 = 1 - pz^2/kk.
            double kk = 2.0 * u0 + 2.0 * g * u2 + (alp0 * pz2 - p2 * p2) / (u2 + alp0);
            double r2 = Math.Sqrt(kk);
            double gg = 2.0 * g;
            double alg = alp0 * gg;
            double term1 = kk;
            double term2 = 1.0 - pz2 / kk;
            double aa = term1 - alg;
            double bb = alp0 * term2 * term1;
            double xdum = 0.0;
            double nn = bb / aa;
            double m = (alp0 - nn) / aa;
            double spp = 0.0;
            double dt2 = 0.0;
            double suba = 0.0;
            double ln = 0.0;
            double dnum = 0.0;
            double xn = 0.0;
            double sEa = 0.0;
            double cEa = 0.0;

            // Fixed-point iteration for nn and m, at most five passes, stopping once m moves by
            // less than 1e-15. It also leaves ln, dnum, spp and xn = 2g/ln. For positive ln, the
            // sign of xn matches the energy and picks the trigonometric (negative) or hyperbolic
            // (positive) branch below.
            for (k1 = 1; k1 <= 5; k1++)
            {
                ln = 1.0 + gg * m;
                dnum = aa + nn * gg - 4.0 * m * ln;
                xn = gg / ln;
                spp = dnum / ln;
                nn = bb / dnum;
                m = (alp0 - ln * nn) / dnum;
                double deld = m - xdum;
                if (Math.Abs(deld) < 1.0e-15)
                {
                    break;
                }
                xdum = m;
            }

            // dl2 = sqrt(|xn|) converts ua into the angle ea; dl3 below is xn*dl2.
            double dl2;
            if (xn < 0.0)
                dl2 = Math.Sqrt(-xn);
            else
                dl2 = Math.Sqrt(xn);

            double k2Prev = 0.0;
            double a2 = 0.0;
            double k2 = 1.0;
            // Second fixed-point loop, at most five passes, solving k2, a2, dt2 and suba together;
            // it stops when k2 changes by less than 1e-15.
            for (k3 = 1; k3 <= 5; k3++)
            {
                double subb = term1 * k2;
                suba = -alg / subb;
                dt2 = 2.0 * h1 / subb - 2.0 * suba * a2;
                a2 = h1 / subb - term2 * dt2 / (2.0 * k2);
                k2 = (aa - term2 * term1 * suba) / ((1.0 - 2.0 * a2 * dt2) * term1);
                double dk2 = k2 - k2Prev;
                if (Math.Abs(dk2) < 1.0e-15)
                {
                    break;
                }
                k2Prev = k2;
            }

            double dl3 = xn * dl2;
            double es = term2 / k2;
            double a2n = a2 * a2 + es;

            // A negative a2n from rounding is clamped to give sq = 0, which later sets the
            // starting psi to zero.
            double sq;
            if (a2n < 0.0)
                sq = 0.0;
            else
                sq = Math.Sqrt(a2n);

            double x2 = sq * sq;
            double x4 = x2 * x2;
            double g2 = 1.0 + dt2 * a2 - suba * a2 * a2 - suba * x2;
            double del2 = (dt2 - 2.0 * suba * a2) / g2;
            double del = del2 * del2;
            // Written as -del2/(1 + sqrt(1 - del*x2)), so there is no subtraction of nearly equal
            // terms when del*x2 is small.
            double gmdel = -del2 / (1.0 + Math.Sqrt(1.0 - del * x2));
            double bp = a2 + gmdel * x2;
            double bp2 = 1.0 + gmdel * a2;
            double bp21 = gmdel * gmdel;
            double bp2_2 = bp * bp;
            double bp2_3 = bp2 * bp2;
            double r21bp21 = bp * bp2;
            double dumm1 = 1.0 + dt2 * bp - suba * bp2_2;
            double dumm2 = (suba * bp2_3 - dt2 * bp2 * gmdel - bp21) / dumm1;
            double dum20 = dumm2 * x2;
            double dum = Math.Sqrt((1.0 - bp21 * x2) / (k2 * dumm1));
            double lp2 = 1.0 + spp * xn;
            double lp1 = Math.Sqrt(lp2);
            double num = spp / (1.0 + lp1);

            // cc1 and cc2 equal the x^2 and x^3 coefficients of (1 - 2 m x + nn x^2)^(-1/2). cc3
            // to cc5 keep only part of the higher coefficients; for example, cc3 omits the m^4
            // term.
            double mSq = m * m;
            double nnSq = nn * nn;
            double cc1 = (3.0 * mSq - nn) / 2.0;
            double cc2 = 2.5 * mSq * m - 1.5 * m * nn;
            double cc3 = 0.375 * (nnSq - 10.0 * mSq * nn);
            double cc4 = 1.875 * m * nnSq;
            double cc5 = -0.3125 * nnSq * nn;

            double lp3 = lp2 * lp1;
            double lp4 = lp2 * lp2;
            double lp5 = lp3 * lp2;
            double lp6 = lp3 * lp3;
            double sp2 = spp * spp;
            double sp3 = sp2 * spp;
            double sp4 = sp2 * sp2;
            double sp5 = sp3 * sp2;
            double sp6 = sp4 * sp2;

            // The f tables give closed forms for vsK, the integral from 0 to vAnom of ((1 + lp1
            // cos v)/spp)^K, written in sinV and sinV cosV^j. For K = 1 this is vAnom/spp + lp1
            // sinV/spp. These forms make rho1^K the derivatives used in deriv1.
            double f1a = 1.0 / spp;
            double f1b = lp1 / spp;
            double f2c = 0.5 * lp2 / sp2;
            double f2b = 2.0 * lp1 / sp2;
            double f2a = 1.0 / sp2 + f2c;
            double f3d = lp3 / (3.0 * sp3);
            double f3c = 1.5 * lp2 / sp3;
            double f3b = 3.0 * lp1 / sp3 + 2.0 * f3d;
            double f3a = 1.0 / sp3 + f3c;
            double f4e = f2c * f2c;
            double f4d = 4.0 * f3d * f1a;
            double f4c = 3.0 * lp2 / sp4 + 1.5 * f4e;
            double f4b = 4.0 * lp1 / sp4 + 2.0 * f4d;
            double f4a = 1.0 / sp4 + f4c;
            double f5f = 0.2 * lp5 / sp5;
            double f5e = 1.25 * lp4 / sp5;
            double f5d = 10.0 * lp3 / (3.0 * sp5) + 4.0 * f5f / 3.0;
            double f5c = 5.0 * lp2 / sp5 + 1.5 * f5e;
            double f5b = 5.0 * lp1 / sp5 + 2.0 * f5d;
            double f5a = 1.0 / sp5 + f5c;
            double f6g = lp6 / (6.0 * sp6);
            double f6f = 1.2 * lp5 / sp6;
            double f6e = 3.75 * lp4 / sp6 + 1.25 * f6g;
            double f6d = 20.0 * lp3 / (3.0 * sp6) + f6f / 0.75;
            double f6c = 7.5 * lp2 / sp6 + 1.5 * f6e;
            double f6b = 6.0 * lp1 / sp6 + 2.0 * f6d;
            double f6a = 1.0 / sp6 + f6c;

            // The tc values weight ua, shFn, vAnom and vs1 to vs4 in the time equation. The zc
            // values weight vAnom and vs1 to vs6 in the angular equation, and the lc values weight
            // vs2 to vs6 in the longitude equation.
            double invSqrtLn = 1.0 / Math.Sqrt(ln);
            double invSqrtLnSp = invSqrtLn / Math.Sqrt(spp);
            double tc0 = (num + m) * invSqrtLn;
            double tc1 = lp1 * invSqrtLn;
            double tc2 = cc1 * invSqrtLnSp;
            double tc3 = cc2 * invSqrtLnSp;
            double tc4 = cc3 * invSqrtLnSp;
            double tc5 = cc4 * invSqrtLnSp;
            double tc6 = cc5 * invSqrtLnSp;
            double zc0 = Math.Sqrt(term1 / dnum);
            double zc1 = m * zc0;
            double zc2 = cc1 * zc0;
            double zc3 = cc2 * zc0;
            double zc4 = cc3 * zc0;
            double zc5 = cc4 * zc0;
            double zc6 = cc5 * zc0;
            double lc0 = pz_par * invSqrtLnSp;
            double lc1 = m * lc0;
            double lc2 = (cc1 - alp0) * lc0;
            double lc3 = (cc2 - m * alp0) * lc0;
            double lc4 = cc3 * lc0 - alp0 * lc2;

            // ra1 and ra2 are the two factors of the longitude integral in psi. rt1 and rt2 take
            // the sign of pz_par, so a retrograde orbit turns longitude the other way.
            double bpm = bp2 - gmdel;
            double bpp = bp2 + gmdel;
            double omb = 1.0 - bp;
            double opb = 1.0 + bp;
            double ra1 = bpm / omb;
            double ra2 = -bpp / opb;
            double ra1Sq = ra1 * ra1;
            double ra1Cu = ra1Sq * ra1;
            double ra2Sq = ra2 * ra2;
            double ra2Cu = ra2Sq * ra2;
            double rt1 = Math.Sqrt(1.0 - ra1Sq * x2);
            if (rt1 * pz_par < 0.0) rt1 = -rt1;
            double rt2 = Math.Sqrt(1.0 - ra2Sq * x2);
            if (rt2 * pz_par < 0.0) rt2 = -rt2;
            double kap = h1 / (term1 * (k2 - term2 * suba));
            double kap2 = suba + 2.0 * dt2 * kap;
            double hzFac = dum * pz_par / (2.0 * r2);
            double omKap = 1.0 - kap2;
            double bcoef = bp2 - bp * gmdel;
            double amp1 = bcoef / bpm * Math.Sqrt(omKap / (dumm1 * (1.0 - dumm2 / ra1Sq) * (1.0 - 2.0 * kap)));
            double amp2 = bcoef / bpp * Math.Sqrt(omKap / (dumm1 * (1.0 - dumm2 / ra2Sq) * (1.0 + 2.0 * kap)));
            double dh1 = dumm2 / 2.0;
            double dh2 = dh1 * gmdel;
            double dh3 = 1.5 * dh1 * dh1;
            double dh4 = dh3 * gmdel;
            double dh5 = dh1 * dh3 / 0.6;
            // Running sums: each of s1a to s1f and s2a to s2f adds one more term in a lower
            // negative power of ra1 or ra2, so later sums include all earlier ones.
            double s1a = dh5 / (ra1Cu * ra1Cu);
            double s1b = s1a + dh4 / (ra1Sq * ra1Cu);
            double s1c = s1b + dh3 / (ra1Sq * ra1Sq);
            double s1d = s1c + dh2 / ra1Cu;
            double s1e = s1d + dh1 / ra1Sq;
            double s1f = s1e + gmdel / ra1;
            double s2a = dh5 / (ra2Cu * ra2Cu);
            double s2b = s2a + dh4 / (ra2Sq * ra2Cu);
            double s2c = s2b + dh3 / (ra2Sq * ra2Sq);
            double s2d = s2c + dh2 / ra2Cu;
            double s2e = s2d + dh1 / ra2Sq;
            double s2f = s2e + gmdel / ra2;

            double ra1s = ra1 * sq;
            double ra1s2 = ra1s * ra1s;
            double ra1s4 = ra1s2 * ra1s2;
            double ra2s = ra2 * sq;
            double ra2s2 = ra2s * ra2s;
            double ra2s4 = ra2s2 * ra2s2;
            double dum20Sq = dum20 * dum20;
            double dum20Cu = dum20Sq * dum20;
            // eps is a cubic series in dum20. cs2, cs4 and cs6 are the sine coefficients that turn
            // the mean angle psiMean into psi in the Newton loop.
            double eps = dum20 / 16.0 + dum20Sq / 32.0 + 21.0 * dum20Cu / 1024.0;
            double eps2 = eps * eps;
            double eps3 = eps2 * eps;
            double cs2 = 2.0 * eps / (1.0 + eps2);
            double cs4 = eps2 / (1.0 + eps2 * eps2);
            double cs6 = 2.0 * eps3 / (3.0 * (1.0 + eps3 * eps3));
            double onePlus2Eps = 1.0 + eps + eps;
            double psiScale = onePlus2Eps * onePlus2Eps * dum;
            // wc0 to wc6 weight psi and ip1 to ip6 in timePsi. rs1 to rs3 weight only the even
            // integrals ip2, ip4 and ip6 in latPsi.
            double wf = dum / r2;
            double wc0 = wf * bp2_2;
            double wc1 = wf * 2.0 * r21bp21 * sq;
            double wc2 = wf * (bp2_3 - 4.0 * r21bp21 * gmdel) * x2;
            double wc3 = wf * (dumm2 * r21bp21 - 2.0 * bp2_3 * gmdel) * x2 * sq;
            double wc4 = wf * (3.0 * bp2_3 * bp21 + dumm2 * bp2_3 / 2.0) * x4;
            double wc5 = -wf * dumm2 * bp2_3 * gmdel * x4 * sq;
            double wc6 = 0.375 * wf * dumm2 * dumm2 * bp2_3 * x4 * x2;
            double rs1 = 0.5 * dum20 * dum;
            double rs2 = 0.375 * dum20Sq * dum;
            double rs3 = 0.3125 * dum20Cu * dum;
            // lcf0 to lcf5 combine both partial-fraction sums into the psi-series part of the
            // longitude.
            double hk1 = hzFac / omb;
            double hk2 = hzFac / opb;
            double lcf0 = -hk1 * s1f - hk2 * s2f;
            double lcf1 = -hk1 * s1e * ra1s - hk2 * s2e * ra2s;
            double lcf2 = -hk1 * s1d * ra1s2 - hk2 * s2d * ra2s2;
            double lcf3 = -hk1 * s1c * ra1s2 * ra1s - hk2 * s2c * ra2s2 * ra2s;
            double lcf4 = -hk1 * s1b * ra1s4 - hk2 * s2b * ra2s4;
            double lcf5 = -hk1 * s1a * ra1s4 * ra1s - hk2 * s2a * ra2s4 * ra2s;

            double psi;
            // An equatorial start (sq = 0) puts psi at zero. Otherwise psi comes from atan2, so
            // its quadrant follows the signs of rp - bp and q2.
            if (sq == 0.0)
            {
                psi = 0.0;
            }
            else
            {
                double pqRoot = Math.Sqrt(k2 * term1 * (1.0 + dt2 * rp - suba * rp * rp));
                double psiNum = (rp - bp) * pqRoot;
                double psiDen = q2 * Math.Sqrt(1.0 - bp21 * x2);
                psi = Math.Atan2(psiNum, psiDen);
            }

            double cpsi = Math.Cos(psi);
            double spsi = Math.Sin(psi);
            double spsi2 = spsi * spsi;
            double spsi4 = spsi2 * spsi2;
            // ipK is the integral from 0 to psi of sin^K, built by the reduction ipK = ((K-1)
            // ip(K-2) - cos sin^(K-1))/K. For example, ip2 = (psi - cos psi sin psi)/2.
            double ip1 = 1.0 - cpsi;
            double ip2 = (psi - cpsi * spsi) / 2.0;
            double ip3 = (2.0 * ip1 - cpsi * spsi2) / 3.0;
            double ip4 = (3.0 * ip2 - cpsi * spsi2 * spsi) / 4.0;
            double ip5 = (4.0 * ip3 - cpsi * spsi4) / 5.0;
            double ip6 = (5.0 * ip4 - cpsi * spsi4 * spsi) / 6.0;

            double ua;
            // Starting ua from the state, chosen by the sign of xn with a 1e-14 dead band. In the
            // bound case, atan2 gives an angle moved into [0, 2pi) and divided by dl2. Degenerate
            // inputs (lp1 or p2 near zero, or u0 close to num) fall back to ua = 0.
            if (xn < -1e-14)
            {
                if (Math.Abs(lp1) < 1e-10 || Math.Abs(p2) < 1e-10 || Math.Abs(u0 - num) < 1e-05)
                {
                    ua = 0.0;
                }
                else
                {
                    double tmpE = Math.Abs(p2) / p2 * Math.Sqrt(xn * u2 + 2.0 * u0 - spp) / lp1;
                    double tmpF = (u0 - num) * xn / lp1 + 1.0;
                    double angle = Math.Atan2(tmpE * dl2, tmpF);
                    if (angle < 0.0) angle = twopi + angle;
                    ua = angle / dl2;
                }
            }
            else if (xn > 1e-14)
            {
                // Unbound case: ua = acosh(coshArg)/sqrt(xn), with acosh written as a logarithm,
                // and then given the sign of p2.
                if (Math.Abs(lp1) < 1e-10 || Math.Abs(p2) < 1e-10)
                {
                    ua = 0.0;
                }
                else
                {
                    double ratio = (u0 - num) / lp1;
                    double coshArg = xn * ratio + 1.0;
                    ua = Math.Log(coshArg + Math.Sqrt(coshArg * coshArg - 1.0)) / Math.Sqrt(xn);
                    if (p2 < 0.0) ua = -ua;
                }
            }
            else
            {
                // Near zero energy, the radial product vrn is used directly as ua.
                ua = vrn;
            }

            // Maps ua to vAnom. When bound, ea acts as an eccentric anomaly and vAnom = ea + 2
            // atan(lp1 sin ea/(1 + sqrt(1 - lp2) - lp1 cos ea)). When unbound, the sinh/cosh form
            // is used. Near xn = 0 it is 2 atan(ua/sqrt(spp)).
            double ea = dl2 * ua;
            double vAnom;
            double ch;
            if (xn < -1e-14)
            {
                sEa = Math.Sin(ea);
                cEa = Math.Cos(ea);
                double sqOmLp = Math.Sqrt(1.0 - lp2);
                double corr = 2.0 * Math.Atan(lp1 * sEa / (1.0 + sqOmLp - lp1 * cEa));
                vAnom = ea + corr;
            }
            else if (xn > 1e-14)
            {
                sEa = Math.Sinh(ea);
                cEa = Math.Cosh(ea);
                ch = (cEa - 1.0) / xn;
                double shRatio = sEa / dl2;
                vAnom = Math.Atan2(Math.Sqrt(spp) * shRatio, num - ch);
            }
            else
            {
                vAnom = 2.0 * Math.Atan(ua / Math.Sqrt(spp));
            }

            double sinV = Math.Sin(vAnom);
            double cosV = Math.Cos(vAnom);
            double sc1 = sinV * cosV;
            double sc2 = sc1 * cosV;
            double sc3 = sc2 * cosV;
            double sc4 = sc3 * cosV;
            double sc5 = sc4 * cosV;
            double vs1 = f1a * vAnom + f1b * sinV;
            double vs2 = f2a * vAnom + f2b * sinV + f2c * sc1;
            double vs3 = f3a * vAnom + f3b * sinV + f3c * sc1 + f3d * sc2;
            double vs4 = f4a * vAnom + f4b * sinV + f4c * sc1 + f4d * sc2 + f4e * sc3;
            double vs5 = f5a * vAnom + f5b * sinV + f5c * sc1 + f5d * sc2 + f5e * sc3 + f5f * sc4;
            double vs6 = f6a * vAnom + f6b * sinV + f6c * sc1 + f6d * sc2 + f6e * sc3 + f6f * sc4 + f6g * sc5;

            double shFn;
            // ch and shFn are universal functions of ua. Below |xn| = 1e-14 they switch to their
            // xn-to-zero limits ua^2/2 and ua^3/6, which avoids dividing by a vanishing xn.
            if (Math.Abs(xn) >= 1e-14)
            {
                ch = (cEa - 1.0) / xn;
                shFn = (sEa - ea) / dl3;
            }
            else
            {
                ch = ua * ua / 2.0;
                shFn = ua * ua * ua / 6.0;
            }

            // This evaluation at the start state builds constants that are subtracted later, so
            // the solve measures change since the start.
            double timeTerm = tc0 * ua + tc1 * shFn + tc2 * vAnom + tc3 * vs1 + tc4 * vs2 + tc5 * vs3 + tc6 * vs4;
            double angTerm = zc0 * vAnom + zc1 * vs1 + zc2 * vs2 + zc3 * vs3 + zc4 * vs4 + zc5 * vs5 + zc6 * vs6;

            double sHalf = Math.Sin(0.5 * psi);
            double cHalf = Math.Cos(0.5 * psi);
            double den1 = cHalf - ra1s * sHalf;
            double ang1 = Math.Atan(rt1 * sHalf / den1);
            // atan loses the quadrant; adding pi when den1 is negative restores it, the same as an
            // atan2. ang2 gets the same treatment.
            if (den1 * Math.Cos(ang1) < 0.0) ang1 = pi + ang1;
            double den2 = cHalf - ra2s * sHalf;
            double ang2 = Math.Atan(rt2 * sHalf / den2);
            if (den2 * Math.Cos(ang2) < 0.0) ang2 = pi + ang2;
            double lonSeries = lc0 * vs2 + lc1 * vs3 + lc2 * vs4 + lc3 * vs5 + lc4 * vs6;
            double lonPsi = amp1 * ang1 + amp2 * ang2 + lcf0 * psi + lcf1 * ip1 + lcf2 * ip2 + lcf3 * ip3 + lcf4 * ip4 + lcf5 * ip5;
            double timePsi = wc0 * psi + wc1 * ip1 + wc2 * ip2 + wc3 * ip3 + wc4 * ip4 + wc5 * ip5 + wc6 * ip6;
            double latPsi = dum * psi + rs1 * ip2 + rs2 * ip4 + rs3 * ip6;
            double latConst = latPsi - angTerm;
            // targetTime equals the starting value of alp0*timePsi + timeTerm plus (bf - b0), so
            // the Newton loop makes that sum grow by exactly span in canonical time.
            double timeConst = b0 - timeTerm - alp0 * timePsi;
            double targetTime = bf - timeConst;
            // lonConst anchors the longitude so that at the start it reproduces alp.
            double lonConst = alp + alp0 * lonSeries - lonPsi;

            // Adds the Keplerian anomaly advance as the first guess, so Newton starts near the
            // answer.
            ua += xxx;

            // Newton iteration on ua, at most ten passes. Each pass recomputes vAnom, the vs
            // series, psi from the angular equation and the time, then steps by timeErr/deriv. It
            // stops once the step is below 1e-14; otherwise the last ua is kept and no error is
            // raised.
            for (k4 = 1; k4 <= 10; k4++)
            {
                ea = dl2 * ua;
                if (xn < -1e-14)
                {
                    sEa = Math.Sin(ea);
                    cEa = Math.Cos(ea);
                    double sqOmLp = Math.Sqrt(1.0 - lp2);
                    double corr = 2.0 * Math.Atan(lp1 * sEa / (1.0 + sqOmLp - lp1 * cEa));
                    vAnom = ea + corr;
                }
                else if (xn > 1e-14)
                {
                    sEa = Math.Sinh(ea);
                    cEa = Math.Cosh(ea);
                    ch = (cEa - 1.0) / xn;
                    double shRatio = sEa / dl2;
                    vAnom = Math.Atan2(Math.Sqrt(spp) * shRatio, num - ch);
                }
                else
                {
                    vAnom = 2.0 * Math.Atan(ua / Math.Sqrt(spp));
                }

                sinV = Math.Sin(vAnom);
                cosV = Math.Cos(vAnom);
                double lpCos = lp1 * cosV;
                // rhoS and rho1 = (1 + lp1 cosV)/spp exist only to build deriv.
                double rhoS = (1.0 + lpCos) / Math.Sqrt(spp);
                double rho1 = (1.0 + lpCos) / spp;
                double rho2 = rho1 * rho1;
                double rho3 = rho1 * rho2;
                double rho4 = rho2 * rho2;
                sc1 = sinV * cosV;
                sc2 = sc1 * cosV;
                sc3 = sc2 * cosV;
                sc4 = sc3 * cosV;
                sc5 = sc4 * cosV;
                vs1 = f1a * vAnom + f1b * sinV;
                vs2 = f2a * vAnom + f2b * sinV + f2c * sc1;
                vs3 = f3a * vAnom + f3b * sinV + f3c * sc1 + f3d * sc2;
                vs4 = f4a * vAnom + f4b * sinV + f4c * sc1 + f4d * sc2 + f4e * sc3;
                vs5 = f5a * vAnom + f5b * sinV + f5c * sc1 + f5d * sc2 + f5e * sc3 + f5f * sc4;
                vs6 = f6a * vAnom + f6b * sinV + f6c * sc1 + f6d * sc2 + f6e * sc3 + f6f * sc4 + f6g * sc5;

                if (Math.Abs(xn) >= 1e-14)
                {
                    ch = (cEa - 1.0) / xn;
                    shFn = (sEa - ea) / dl3;
                }
                else
                {
                    ch = ua * ua / 2.0;
                    shFn = ua * ua * ua / 6.0;
                }

                timeTerm = tc0 * ua + tc1 * shFn + tc2 * vAnom + tc3 * vs1 + tc4 * vs2 + tc5 * vs3 + tc6 * vs4;
                angTerm = zc0 * vAnom + zc1 * vs1 + zc2 * vs2 + zc3 * vs3 + zc4 * vs4 + zc5 * vs5 + zc6 * vs6;

                // psi follows from the angular equation rather than Newton: psiMean is rescaled by
                // psiScale, then corrected by the sin(2k psiMean) series.
                double psiMean = (angTerm + latConst) / psiScale;
                psi = psiMean + cs2 * Math.Sin(2.0 * psiMean) + cs4 * Math.Sin(4.0 * psiMean) + cs6 * Math.Sin(6.0 * psiMean);
                cpsi = Math.Cos(psi);
                spsi = Math.Sin(psi);
                spsi2 = spsi * spsi;
                spsi4 = spsi2 * spsi2;
                ip1 = 1.0 - cpsi;
                ip2 = (psi - cpsi * spsi) / 2.0;
                ip3 = (2.0 * ip1 - cpsi * spsi2) / 3.0;
                ip4 = (3.0 * ip2 - cpsi * spsi2 * spsi) / 4.0;
                ip5 = (4.0 * ip3 - cpsi * spsi4) / 5.0;
                ip6 = (5.0 * ip4 - cpsi * spsi4 * spsi) / 6.0;
                timePsi = wc0 * psi + wc1 * ip1 + wc2 * ip2 + wc3 * ip3 + wc4 * ip4 + wc5 * ip5 + wc6 * ip6;

                double timeNow = alp0 * timePsi + timeTerm;
                double timeErr = timeNow - targetTime;
                // deriv is the rate of timeTerm with respect to ua: tc0 from ua, tc1*ch from shFn,
                // and powers of rho1 times rhoS from vAnom and vs1 to vs4. The alp0*timePsi part
                // is left out of it.
                double deriv1 = tc2 + tc3 * rho1 + tc4 * rho2 + tc5 * rho3 + tc6 * rho4;
                double deriv = tc0 + tc1 * ch + deriv1 * rhoS;
                double step = timeErr / deriv;
                ua -= step;
                if (Math.Abs(step) < 1e-14)
                {
                    break;
                }
            }

            // The longitude terms are rebuilt with the final psi and the vs values from the last
            // pass.
            sHalf = Math.Sin(0.5 * psi);
            cHalf = Math.Cos(0.5 * psi);
            den1 = cHalf - ra1s * sHalf;
            ang1 = Math.Atan(rt1 * sHalf / den1);
            if (den1 * Math.Cos(ang1) < 0.0) ang1 = pi + ang1;
            den2 = cHalf - ra2s * sHalf;
            ang2 = Math.Atan(rt2 * sHalf / den2);
            if (den2 * Math.Cos(ang2) < 0.0) ang2 = pi + ang2;
            lonSeries = lc0 * vs2 + lc1 * vs3 + lc2 * vs4 + lc3 * vs5 + lc4 * vs6;
            lonPsi = amp1 * ang1 + amp2 * ang2 + lcf0 * psi + lcf1 * ip1 + lcf2 * ip2 + lcf3 * ip3 + lcf4 * ip4 + lcf5 * ip5;

            // Position comes from offset oblate spheroidal coordinates. z = rho*eta - h1, the
            // cylindrical radius is sqrt((rho^2 + alp0)(1 - eta^2)), and lon is measured from the
            // x axis.
            double sinBeta = sq * spsi;
            double lon = lonConst - alp0 * lonSeries + lonPsi;
            double rho = num + lp1 * ch;
            double eta = (bp + bp2 * sinBeta) / (1.0 + gmdel * sinBeta);
            r1[2] = rho * eta - h1;
            double rhoSq = rho * rho;
            double etaSq = eta * eta;
            double rhoAlp = rhoSq + alp0;
            double cyl = Math.Sqrt(rhoAlp * (1.0 - etaSq));
            double sinLon = Math.Sin(lon);
            double cosLon = Math.Cos(lon);
            r1[0] = cyl * cosLon;
            r1[1] = cyl * sinLon;

            // cylDot comes from differentiating cyl^2 = (rho^2 + alp0)(1 - eta^2). lonRate =
            // pz/cyl^2 follows from the constant z angular momentum.
            double uaDot = ua + xn * shFn;
            double denom = rhoSq + alp0 * etaSq;
            double radQ = rhoSq - 2.0 * m * rho + nn;
            double radFac = Math.Sqrt(ln * radQ) / denom;
            double rhoDot = lp1 * uaDot * radFac;
            double etaQ = (1.0 + dt2 * eta - suba * etaSq) * (1.0 - bp21 * x2) * k2;
            double etaDot = r2 * sq * Math.Sqrt(etaQ) / denom * cpsi / (1.0 + gmdel * sinBeta);
            double cylDotA = (1.0 - etaSq) * (rho * rhoDot);
            double cylDotB = rhoAlp * eta * etaDot;
            double cylDot = (cylDotA - cylDotB) / cyl;
            double lonRate = pz_par / (cyl * cyl);
            v1[0] = cylDot * cosLon - r1[1] * lonRate;
            v1[1] = cylDot * sinLon + r1[0] * lonRate;
            v1[2] = eta * rhoDot + rho * etaDot;

            // Rescales position by re and velocity by v0 back to input units, writing all six
            // entries of x1.
            for (i = 0; i < 3; i++)
            {
                x1[i] = r1[i] * re;
                x1[i + 3] = v1[i] * v0;
            }

            return x1;
        }

        /// <summary>
        /// Two-body propagation from t0 to t1 by Laguerre iteration on the universal anomaly, using
        /// planet[0] as the radius and planet[1] as mu. It writes the new state into x1 and the
        /// converged anomaly, scaled by sqrt(rad), into xxx.
        /// </summary>
        private static void Kepler1(IReadOnlyList<double> planet, double t0, IReadOnlyList<double> x0, double t1, IList<double> x1, ref double xxx)
        {
            int i;
            double[] pvec = new double[3];
            double[] vvec = new double[3];

            double rad = planet[0];
            double eta0 = planet[1];
            double tim = t1 - t0;

            // Spans under 1e-10 copy the state unchanged and report a zero anomaly.
            if (Math.Abs(tim) < 1e-10)
            {
                for (i = 0; i < 6; i++)
                {
                    x1[i] = x0[i];
                }
                xxx = 0.0;
                return;
            }

            // Uses the same canonical units as BallisticProp, so mu is one and alpha below is 1/a.
            double aa = Math.Sqrt(rad * rad * rad / eta0);
            double vs0 = rad / aa;
            tim /= aa;

            for (i = 0; i < 3; i++)
            {
                pvec[i] = x0[i] / rad;
                vvec[i] = x0[i + 3] / vs0;
            }

            double pw1 = Math.Sqrt(pvec[0] * pvec[0] + pvec[1] * pvec[1] + pvec[2] * pvec[2]);
            double vmag = Math.Sqrt(vvec[0] * vvec[0] + vvec[1] * vvec[1] + vvec[2] * vvec[2]);
            double vr0 = pvec[0] * vvec[0] + pvec[1] * vvec[1] + pvec[2] * vvec[2];

            double dot = vr0 / 1.0;

            // alpha is positive for bound orbits, zero for parabolic and negative for hyperbolic
            // ones; it selects the Stumpff branch.
            double alpha = 2.0 / pw1 - vmag * vmag;

            double rr = 0.0;
            double psi0 = 0.0;
            double s2 = 0.0;
            double c2 = 0.0;
            double dt = alpha * tim;
            double c0 = 0.0;
            double s0 = 0.0;
            double sd0 = 0.0;

            // The first guess is alpha*tim for bound orbits; otherwise it is 0.5*tim/r0.
            if (alpha <= 0.0)
                dt = 0.5 * tim / pw1;

            // At most ten passes. c2 and s2 are the Stumpff functions C and S of psi0 =
            // alpha*dt^2, in the form suited to each conic type.
            for (i = 1; i <= 10; i++)
            {
                double sp0;
                // Hyperbolic
                if (alpha < 0.0)
                {
                    psi0 = alpha * dt * dt;
                    sp0 = Math.Sqrt(-psi0);
                    c2 = (1.0 - Math.Cosh(sp0)) / psi0;
                    s2 = (Math.Sinh(sp0) - sp0) / (sp0 * sp0 * sp0);
                }
                // Parabolic
                else if (alpha == 0.0)
                {
                    psi0 = 0.0;
                    c2 = 0.5;
                    s2 = 1.0 / 6.0;
                }
                // Elliptic
                else if (alpha > 0.0)
                {
                    psi0 = alpha * dt * dt;
                    sp0 = Math.Sqrt(psi0);
                    c2 = (1.0 - Math.Cos(sp0)) / psi0;
                    s2 = (sp0 - Math.Sin(sp0)) / (sp0 * sp0 * sp0);
                }

                // c0, s0 and sd0 are the universal functions U1, U2 and U3. fp0 is the residual of
                // Kepler's equation r0 U1 + (r.v) U2 + U3 - t; rr, its derivative, is the radius,
                // and dot1 is its second derivative.
                c0 = dt * (1.0 - psi0 * s2);
                s0 = dt * dt * c2;
                sd0 = dt * dt * dt * s2;
                double fp0 = pw1 * c0 + dot * s0 + sd0 - tim;
                rr = dot * c0 + (1.0 - alpha * pw1) * s0 + pw1;
                double dot1 = dot * (1.0 - psi0 * c2) + (1.0 - alpha * pw1) * c0;
                double dot2 = rr / Math.Abs(rr);
                // Laguerre step of order 5: 16 = (5-1)^2 and 20 = 5*4, and the root takes the sign
                // of rr. A non-positive radicand falls back to halving dt.
                double dot3 = 16.0 * rr * rr - 20.0 * fp0 * dot1;
                double dd;
                if (dot3 > 0.0)
                    dd = 5.0 * fp0 / (rr + dot2 * Math.Sqrt(dot3));
                else
                    dd = 0.5 * dt;

                // Stops once the correction falls below 1e-10.
                if (Math.Abs(dd) < 0.0000000001)
                {
                    break;
                }

                dt = dt - dd;
            }

            // Lagrange coefficients with mu = 1: f = 1 - U2/r0, g = t - U3, fdot = -U1/(r r0),
            // gdot = 1 - U2/r.
            double fFac = 1.0 - s0 / pw1;
            double gFac = tim - sd0;
            double fDot = -1.0 * c0 / (rr * pw1);
            double gDot = 1.0 - s0 / rr;

            for (i = 0; i < 3; i++)
            {
                x1[i] = (fFac * pvec[i] + gFac * vvec[i]) * rad;
                x1[i + 3] = (fDot * pvec[i] + gDot * vvec[i]) * vs0;
            }

            // Scaled by sqrt(rad) before return; BallisticProp divides this factor back out.
            dt = dt * Math.Sqrt(rad);
            xxx = dt;
        }
    }
}
