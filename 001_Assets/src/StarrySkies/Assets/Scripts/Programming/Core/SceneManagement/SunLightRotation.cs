using UnityEngine;

public class SunLightRotation : MonoBehaviour
{
    // Update is called once per frame
    private void Update()
    {
        transform.LookAt(CameraControl.CurrentTarget);
    }
}
