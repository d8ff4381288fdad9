using MathNet.Spatial.Euclidean;
using Zeptomoby.OrbitTools;

namespace EVRAFEN.Utilities
{
    public static class Vector3DExtensions
    {
        /// <summary>
        /// The same vector as an OrbitTools vector.
        /// </summary>
        public static Vector AsVector(this Vector3D vector)
        {
            return new Vector(vector.X, vector.Y, vector.Z);
        }
    }
}
