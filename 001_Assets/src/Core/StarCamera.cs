using UnityEngine;

public class StarCamera : MonoBehaviour
{
    public Camera maincamera;
    private Camera starCamera;
    // Start is called before the first frame update
    void Start()
    {
        // Needs a Camera component on this same GameObject.
        starCamera = GetComponent<Camera>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Copied after every Update so this frame's turns show; position is never copied.
        transform.rotation = maincamera.transform.rotation;
        starCamera.fieldOfView = maincamera.fieldOfView;
    }
}
