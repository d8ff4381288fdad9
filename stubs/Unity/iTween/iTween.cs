// Stand-in for iTween's PutOnPath: places an object at a fraction of the length along a path of points.
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>Moves <paramref name="target"/> to the point <paramref name="percent"/> (0..1) of the way along the polyline <paramref name="path"/>.</summary>
    public static void PutOnPath(GameObject target, Vector3[] path, float percent)
    {
        if (path == null || path.Length == 0)
        {
            return;
        }
        float length = 0;
        for (int i = 1; i < path.Length; i++)
        {
            length += Vector3.Distance(path[i - 1], path[i]);
        }
        float remaining = Mathf.Clamp01(percent) * length;
        for (int i = 1; i < path.Length; i++)
        {
            float segment = Vector3.Distance(path[i - 1], path[i]);
            if (remaining <= segment && segment > 0)
            {
                target.transform.position = Vector3.Lerp(path[i - 1], path[i], remaining / segment);
                return;
            }
            remaining -= segment;
        }
        target.transform.position = path[path.Length - 1];
    }
}
