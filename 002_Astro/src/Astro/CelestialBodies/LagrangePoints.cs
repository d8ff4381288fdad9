/*
 * Plain struct holding the five Lagrange point positions together with the epoch and reference
 * frame they belong to.
 */
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using System;

namespace Astro.CelestialBodies
{
    [Serializable]
    public struct LagrangePoints
    {
        public Vector3D L1;
        public Vector3D L2;
        public Vector3D L3;
        public Vector3D L4;
        public Vector3D L5;
        public DateTime DateTimeUtc;
        public ReferenceFrame ReferenceFrame;
    }
}
