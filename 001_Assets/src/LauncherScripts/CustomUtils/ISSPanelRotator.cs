/*
 * Spins its object around its own up axis at speed degrees per second.
 */
using UnityEngine;

public class ISSPanelRotator : MonoBehaviour
{
    public float speed = 0.25f;

    void Update()
    {
        transform.Rotate(Vector3.up, speed * Time.deltaTime);
    }
}
