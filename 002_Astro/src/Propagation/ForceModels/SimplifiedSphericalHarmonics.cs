/*
 * Computes the perturbing acceleration from Earth's zonal harmonics J2 to J6 as closed-form sums
 * in an Earth-fixed frame. Because the model is frame dependent, the ForceModel base rotates the
 * incoming state into ITRF before ComputeForceModel and rotates the result back into the caller's
 * frame.
 */
using System;
using Astro.Conversions;
using Astro.Utils;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;

namespace Astro.Propagation.ForceModels
{
    /// <summary>
    /// General gravity model based on the zonal harmonics J2 to J6
    /// </summary>
    public class SimplifiedSphericalHarmonics : ForceModel
    {

        /// <summary>
        /// Earth's gravitational parameter
        /// </summary>
        public double Mu { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="mu">Defaults to Earth's</param>
        public SimplifiedSphericalHarmonics(double mu = Constants.MuKm)
        {
            Mu = mu;
            // The terms depend on r.Z measured along the rotation axis, so they need this
            // Earth-fixed frame. Since IsFrameIndependent is false, GetAcceleration never
            // overwrites it with the caller's frame.
            ForceModelFrame = ReferenceFrame.ITRF;
        }

        /// <summary>
        /// Keeps ForceModelFrame pinned to ITRF, so the base class always transforms into it.
        /// </summary>
        protected override bool IsFrameIndependent => false;

        protected override Vector3D ComputeForceModel(DateTime t, Vector3D r, Vector3D v)
        {

            // Equatorial radius in km. Term n is scaled by re^n, so its units have to match Mu and
            // the position.
            double re = 6378.1366;
            // Reads Earth's J coefficients into C2 to C6; the sign of each term below is written
            // into its formula.
            double C2 = Astro.CelestialBodies.SolarSystem.Earth.J2;
            double C3 = Astro.CelestialBodies.SolarSystem.Earth.J3;
            double C4 = Astro.CelestialBodies.SolarSystem.Earth.J4;
            double C5 = Astro.CelestialBodies.SolarSystem.Earth.J5;
            double C6 = Astro.CelestialBodies.SolarSystem.Earth.J6;

            // Accumulators for the x, y and z components. Each harmonic block adds its own
            // contribution, so any block can be removed independently.
            double i = 0;
            double j = 0;
            double k = 0;

            // J2

            i += -3 * C2 * Mu * Math.Pow(re, 2) * r.X / (2 * Math.Pow(r.Length, 5)) * (1 - 5 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2));

            // Same latitude factor as x with r.Y in place of r.X, so the in-plane part of every
            // term points along the projection of r on the equator.
            j += -3 * C2 * Mu * Math.Pow(re, 2) * r.Y / (2 * Math.Pow(r.Length, 5)) * (1 - 5 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2));

            // The z component uses 3 instead of 1 in the bracket, which makes it differ from x and
            // y even at the same latitude.
            k += -3 * C2 * Mu * Math.Pow(re, 2) * r.Z / (2 * Math.Pow(r.Length, 5)) * (3 - 5 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2));

            // J3

            i += -5 * C3 * Mu * Math.Pow(re, 3) * r.X / (2 * Math.Pow(r.Length, 7)) * (3 * r.Z - 7 * Math.Pow(r.Z, 3) / Math.Pow(r.Length, 2));

            j += -5 * C3 * Mu * Math.Pow(re, 3) * r.Y / (2 * Math.Pow(r.Length, 7)) * (3 * r.Z - 7 * Math.Pow(r.Z, 3) / Math.Pow(r.Length, 2));

            // No r.Z prefactor here, and the -0.6 r^2 term survives at the equator. With r.Z = 0
            // this reduces to 1.5 * C3 * Mu * re^3 / r^5.
            k += -5 * C3 * Mu * Math.Pow(re, 3) / (2 * Math.Pow(r.Length, 7)) * (6 * Math.Pow(r.Z, 2) - 7 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 2) - 0.6 * Math.Pow(r.Length, 2));

            // J4

            i += 15 * C4 * Mu * Math.Pow(re, 4) * r.X / (8 * Math.Pow(r.Length, 7)) * (1 - 14 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 21 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4));

            j += 15 * C4 * Mu * Math.Pow(re, 4) * r.Y / (8 * Math.Pow(r.Length, 7)) * (1 - 14 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 21 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4));

            k += 15 * C4 * Mu * Math.Pow(re, 4) * r.Z / (8 * Math.Pow(r.Length, 7)) * (5 - 70 * Math.Pow(r.Z, 2) / (3 * Math.Pow(r.Length, 2)) + 21 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4));

            // J5

            i += +3 * C5 * Mu * Math.Pow(re, 5) * r.X * r.Z / (8 * Math.Pow(r.Length, 9)) * (35 - 210 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 231 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4));

            j += +3 * C5 * Mu * Math.Pow(re, 5) * r.Y * r.Z / (8 * Math.Pow(r.Length, 9)) * (35 - 210 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 231 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4));

            // A Z^2-weighted polynomial plus a Z-independent part, -15 * C5 * Mu * re^5 / (8 r^7),
            // which is the only J5 z term left at the equator.
            k += 3 * C5 * Mu * Math.Pow(re, 5) * Math.Pow(r.Z, 2) / (8 * Math.Pow(r.Length, 9)) * (105 - 315 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 231 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4)) - 15 * C5 * Mu * Math.Pow(re, 5) / (8 * Math.Pow(r.Length, 7));

            // J6

            i += -C6 * Mu * Math.Pow(re, 6) * r.X / (16 * Math.Pow(r.Length, 9)) * (35 - 945 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 3465 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4) - 3003 * Math.Pow(r.Z, 6) / Math.Pow(r.Length, 6));

            j += -C6 * Mu * Math.Pow(re, 6) * r.Y / (16 * Math.Pow(r.Length, 9)) * (35 - 945 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 3465 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4) - 3003 * Math.Pow(r.Z, 6) / Math.Pow(r.Length, 6));

            k += -C6 * Mu * Math.Pow(re, 6) * r.Z / (16 * Math.Pow(r.Length, 9)) * (245 - 2205 * Math.Pow(r.Z, 2) / Math.Pow(r.Length, 2) + 4851 * Math.Pow(r.Z, 4) / Math.Pow(r.Length, 4) - 3003 * Math.Pow(r.Z, 6) / Math.Pow(r.Length, 6));

            // Components are in ITRF. A zero-length r divides by zero in every term above.
            return new Vector3D(i, j, k);
        }
    }
}
