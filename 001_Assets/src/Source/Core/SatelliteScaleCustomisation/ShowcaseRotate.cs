/*
 * Spins its object about its local Y axis by speed times multiplier degrees per frame, so the rate
 * depends on frame rate.
 */
using UnityEngine;

public class ShowcaseRotate : MonoBehaviour
{
    [Range(-10, 10)]
    public float rotationSpeedMultiplier = 1;

    float rotationSpeed = 1;
    void Update()
    {
        transform.Rotate(0, rotationSpeed * rotationSpeedMultiplier, 0);
    }
}
