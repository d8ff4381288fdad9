using UnityEngine;

/// <summary>
/// Creates the line meshes of orbits, axes and markers. The lines are its children.
/// </summary>
public class LineManager : MonoBehaviour
{
    public static LineManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Creates a line through the points in the order of the indices, coloured per point
    /// </summary>
    /// <returns>The line object, whose MeshFilter holds the points</returns>
    public GameObject CreatePoints(Vector3[] points, int[] indices, Color[] colors)
    {
        var line = new GameObject("Line", typeof(MeshFilter), typeof(MeshRenderer));
        line.transform.SetParent(transform, false);

        var mesh = new Mesh();
        mesh.vertices = points;
        mesh.colors = colors;
        mesh.SetIndices(indices, MeshTopology.LineStrip, 0);
        line.GetComponent<MeshFilter>().mesh = mesh;
        line.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Sprites/Default"));

        return line;
    }
}
