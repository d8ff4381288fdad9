using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VectorLine3dObject : MonoBehaviour
{
    [SerializeField]
    Transform vectorHolder;

    [SerializeField]
    Transform vector;

    [SerializeField]
    Transform vectorEnd;

    [SerializeField]
    TextMeshProUGUI label;

    [SerializeField]
    RectTransform labelTransform;

    Vector2 labelOffset = new Vector2(0,40);

    Color color = Color.cyan;

    private float length = 5f;

    private float thickness = 500f;

    private Camera cam;
   
    /// <summary>
    /// Call this before SetSize, SetOrientation or UpdateLabel, because those read cam and it has
    /// no other assignment. Each call also creates a new material.
    /// </summary>
    public void Init(float length, float thickness, Color color, float labelOffset, Camera cam)
    {
        this.cam = cam;
        this.length = length;
        this.thickness = thickness;
        this.labelOffset = new Vector2(0,labelOffset);
        this.label.color= color;
        LineRenderer vectorRenderer = vector.GetComponent<LineRenderer>();
        vectorRenderer.material = new Material(Shader.Find("Mobile/Particles/Alpha Blended"));
        vectorRenderer.startColor = color;
        vectorRenderer.endColor = color;
    }

    public void SetSize(Vector3 origin, float? inverseScaler = null)
    {
        float distance = Vector3.Distance(origin, cam.transform.position);
        // A null or zero inverseScaler leaves the distance unchanged, so there is never a division
        // by zero.
        if(inverseScaler.HasValue && inverseScaler != 0)
        {
            distance /= (float)inverseScaler;
        }
        // Length and thickness scale with camera distance. For example, distance 10 and length 5
        // give localScale.x 50.
        float newLength = distance * length;
        float newThickness = distance * thickness;
        vector.localScale = new Vector3(newLength, newThickness, 1);
    }
    public void SetOrientation(Vector3 origin, Vector3 forward)
    {
        //Model is turned towards the camera taking the scale off
        Vector3 forwardModified = (origin - cam.transform.position).normalized;
        vectorHolder.rotation = Quaternion.LookRotation(forward, forwardModified);
    }
    
    public void UpdateLabel(string newLabel)
    {
        //Align label to vectorline endpoint (which follows the label based on the orientation of the vectorline)
        var worldPos = cam.WorldToViewportPoint(vectorEnd.position);
        // labelOffset is in pixels, and dividing by the screen size turns it into viewport units.
        // For example, 40 px on a height of 1080 adds about 0.037 to y.
        worldPos.x = worldPos.x+labelOffset.x/Screen.width;
        worldPos.y = worldPos.y+labelOffset.y/ Screen.height;
        // Alignment can be set to fixed as there no scale changes; to change alignment to cursor this should become dynamic, too
        labelTransform.anchorMin = worldPos;
        labelTransform.anchorMax = worldPos;
        label.text = newLabel;
    }

   


}
