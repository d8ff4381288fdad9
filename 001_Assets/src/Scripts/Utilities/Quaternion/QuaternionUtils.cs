/*
 * Computes the rotation offset between two frames, each given by a forward axis and an up axis.
 */
using UnityEngine;

namespace EVRAFEN.Utilities {
    public static class QuaternionUtils {
        public static Quaternion CalculateOffset(Vector3 sourceAxisA, Vector3 sourceAxisB, Vector3 targetAxisA, Vector3 targetAxisB) {
            // Multiplies the target look rotation by Inverse() of the source one; quaternion
            // products don't commute, so in this order the source's Inverse is applied first.
            return Quaternion.LookRotation(targetAxisA, targetAxisB) * Quaternion.LookRotation(sourceAxisA, sourceAxisB).Inverse();
        }
    }
}
