/*
 * Sizes a field-of-view cone: WidthAdjust sets its base width from a cone angle, and Update can
 * scale the parent object from Altitude every frame.
 */
using System;
using UnityEngine;

public class FOVCone : MonoBehaviour
{
    private const double Deg2Rad = 0.0174532925199433;

    public float Altitude;
    public bool MaxToggle = true;

    public bool AlwaysUpdate = true;

    public void WidthAdjust(double FOVwidth = 90)
    {
        // 0.5 × tan × 2 reduces to tan(FOVwidth/2), so the default 90 degrees gives a width of 1.
        float tan = (float)(0.5f * Math.Tan(FOVwidth / 2.0 * Deg2Rad) * 2.0);
        transform.localScale = new Vector3(tan, 0.5f, tan);
    }

    void Update()
    {
        if (AlwaysUpdate)
        {
            float alt = Altitude / 1000; // convert to thousands of km, as thats how the cone is scaled
            // The parent's scale is Altitude / 500; for example, 2000 gives 4.
            transform.parent.localScale = Vector3.one * alt * 2;
        }
    }
}
