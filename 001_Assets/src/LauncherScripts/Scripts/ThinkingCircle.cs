/*
 * Spins a UI element clockwise about its z axis at 600 degrees per second.
 */
using UnityEngine;

public class ThinkingCircle : MonoBehaviour
{
    private RectTransform rectComponent;
    private float rotateSpeed = 600f;

    void Start()
    {
        rectComponent = GetComponent<RectTransform>();
    }

    void Update()
    {
        rectComponent.Rotate(0f, 0f, -rotateSpeed * Time.deltaTime);
    }
}
