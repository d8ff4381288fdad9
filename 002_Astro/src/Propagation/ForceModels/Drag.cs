using System;
using MathNet.Spatial.Euclidean;

namespace Astro.Propagation.ForceModels
{
    /// <summary>
    /// Model the effect of the atmospheric drag that causes a decrease of the total orbital energy resulting in a loss of altitude.
    /// </summary>
    public class Drag : ForceModel
    {
        public Drag()
        {
            
        }

        protected override bool IsFrameIndependent => false;

        /// <summary>
        /// Uses the velocity relative to a frame turning about Z at omegaE. The result opposes that
        /// relative velocity and grows with its square.
        /// </summary>
        protected override Vector3D ComputeForceModel(DateTime t, Vector3D r, Vector3D v)
        {
            Vector3D omegaE = new Vector3D(-r.Y, r.X, 0).ScaleBy(7.29211514670698e-05);

            Vector3D V = v - omegaE;


            // At Z = 0 this radius is 6378.1366. It shrinks as |Z|/|r| grows toward the poles.
            double surfaceRadiusKm = 6378.1366 * (1 - Math.Pow(0.08181819 * r.Z / r.Length, 2));

            double h = r.Length - surfaceRadiusKm;
            double rho0 = 0.6 *  Math.Exp(-(h - 175) * (29.4 - 0.012 * h) / 915);
            double Cd = 3.36131e-9;
            return V.ScaleBy(-rho0 * Cd * V.Length);
        }
    }
}
