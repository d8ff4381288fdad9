using UnityEngine;

public class FakePlanetRotation : MonoBehaviour
{
    public float Speed = 0.25f;
    public Vector3 Direction = Vector3.zero;

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Direction, Speed * Time.deltaTime);
    }
}
