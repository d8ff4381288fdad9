using System;
using Astro.CelestialBodies;
using Astro.DataTypes;
using MathNet.Spatial.Euclidean;

namespace Astro.Propagation.ForceModels
{
    /// <summary>
    /// Simple third body attraction model
    /// </summary>
    public class ThirdBodyAttraction : ForceModel
    {
        /// <summary>
        /// <see cref="CelestialBody"/> representing the third body attractor
        /// </summary>
        public CelestialBody ThirdBody { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="thirdBody"><see cref="ThirdBody"/></param>
        public ThirdBodyAttraction(CelestialBody thirdBody)
        {
            ThirdBody = thirdBody;
        }


        protected override bool IsFrameIndependent => true;

        protected override Vector3D ComputeForceModel(DateTime t, Vector3D r, Vector3D v)
        {
            Vector3D rB_E = ThirdBody.GetPosition(t, ForceModelFrame);
            Vector3D rB_S = rB_E - r;
            double distEarth = Math.Pow(rB_E.Length, 2);
            double distSat = Math.Pow(rB_S.Length, 2);
            double mu = ThirdBody.Mu;
            return rB_S.ScaleBy(mu / (distSat * Math.Sqrt(distSat))) + rB_E.ScaleBy(-mu / (distEarth * Math.Sqrt(distEarth)));
        }
    }
}
