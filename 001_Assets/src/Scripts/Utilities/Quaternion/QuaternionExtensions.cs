/*
 * Quaternion extension methods: one swaps y and z and negates w in a new quaternion; the other
 * wraps Quaternion.Inverse.
 */
using UnityEngine;

namespace EVRAFEN.Utilities {
    public static class QuaternionExtensions {
        public static Quaternion RHSToLHS(this Quaternion quaternion) {
            return new Quaternion(quaternion.x, quaternion.z, quaternion.y, -quaternion.w);
        }

        public static Quaternion Inverse(this Quaternion quaternion) {
            return Quaternion.Inverse(quaternion);
        }
    }
}
