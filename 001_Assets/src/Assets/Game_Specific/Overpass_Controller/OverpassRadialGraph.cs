using System.Collections.Generic;
using UnityEngine;

public class OverpassRadialGraph : EVRAFEN.Graphing.TextureGraph
{

    /// <summary>
    /// Determines the radius of the graph
    /// </summary>
    private const int radius = 100;

    [SerializeField]
    private GameObject UI;

    private void Awake()
    {
        // 200 equals radius * 2, the pixel range CreatePoint maps to. It must be set before
        // SetupTexture.
        Width = Height = 200;
        ToggleInterface(false);
        SetupTexture();
    }

    public void ToggleInterface(bool visible)
    {
        UI.SetActive(visible);
    }

    /// <summary>
    /// Calculates the graph of an overpass
    /// Note: This assumes that the whole overpass is visible on the graph
    /// </summary>
    public void SetupGraph(List<OverPassController.PassData.OrbitInfo> orbitInfo)
    {

        // Parallel lists: colors[i] belongs to points[i], in orbitInfo order.
        List<Vector2> points = new List<Vector2>();
        List<Color> colors = new List<Color>();

        //Save the points to plot the radial graph
        foreach (OverPassController.PassData.OrbitInfo info in orbitInfo)
        {
            Vector2 point;
            Color color;
            CreatePoint((float)info.Elevation, (float)info.Azimuth, info.Visible, out point, out color);
            points.Add(point);
            colors.Add(color);
        }

        drawnPoints = new DrawnPoints(points, colors); 

        DrawTexture();
    }


    /// <summary>
    /// Convert from azimuth to a position vector on the texture2d
    /// </summary>
    /// <param name="elevation"></param>
    /// <param name="asimuth"></param>
    /// <param name="isVisible"></param>
    /// <param name="point"></param>
    /// <param name="color"></param>
    private void CreatePoint(float elevation, float asimuth, bool isVisible, out Vector2 point, out Color color)
    {
        /*
         * The elevation is reasonabe because a 0 azimuth and 0 elevation after the conversion
         * would result on the edge of the circle correspond to an eleevation of 0, and an 
         * azimuth of 90, because the north of circle would be facing upwards, while the east
         * would be facing rightwards.
         */
        elevation = Mathf.Clamp(elevation, 0, 90);
        //Translates the range from [0, 90] to [0, 1]
        elevation = 1 - elevation / 90;

        //1. Convert from polar to Carthesian
        var x = Mathf.Cos((90 - asimuth) * Mathf.Deg2Rad) * (elevation);
        // sin(az + 90°) equals cos(az), so azimuth 0 points up and 90 points right. The scaled
        // elevation is the radius: 90° gives the centre and 0° the edge. For elevation 45 and
        // azimuth 90, the point is x 0.5, y 0.
        var y = Mathf.Sin((asimuth + 90) * Mathf.Deg2Rad) * (elevation);

        // The arguments map the range -1..1 onto 0..radius*2.
        x = EVRAFEN.Utilities.MathUtils.LinearTransform(x, -1, 1, 0, radius * 2);
        y = EVRAFEN.Utilities.MathUtils.LinearTransform(y, -1, 1, 0, radius * 2);

        point = new Vector2(x, y);

        // Red marks the points where the orbit info is flagged visible.
        color = isVisible ? Color.red : Color.black;
    }
}
