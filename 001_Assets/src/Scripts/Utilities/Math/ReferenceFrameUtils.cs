using UnityEngine;
using Zeptomoby.OrbitTools;

namespace EVRAFEN.Utilities
{
    /// <summary>
    /// Maps positions of the planet's inertial frame (km, z to the pole) to the scene (y up, 1 unit = 20 000 km).
    /// </summary>
    public static class ReferenceFrameUtils
    {
        /// <summary>
        /// Kilometres in one scene unit.
        /// </summary>
        public const float KilometresPerUnit = 20000f;

        /// <summary>
        /// The vector with y and z swapped, from the right-handed planet frame to Unity's left-handed axes.
        /// </summary>
        public static Vector3 VFlipped(Vector vector)
        {
            return new Vector3((float)vector.x, (float)vector.z, (float)vector.y);
        }

        /// <summary>
        /// A position (km) of the planet's frame in scene units relative to the planet, turned by its obliquity.
        /// </summary>
        public static Vector3 RealToUnityWRTPlanet(Vector vector, Planet planet)
        {
            return planet.Obl * VFlipped(vector) / KilometresPerUnit;
        }
    }
}
