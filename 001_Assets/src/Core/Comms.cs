/*
 * Draws a line between two satellites and colors it by their relationship. The constructor
 * attaches a LineRenderer to the target satellite's GameObject. Each updateLinePosition call then
 * sets the color and both end points and activates that GameObject.
 */
using System;
using ChartAndGraph;
using UnityEngine;


public class CommLink
{
    private readonly Satellite parentSat;
    private readonly Satellite targetSat;
    private readonly LineRenderer line;

    public CommLink(Satellite theParent, Satellite theTarget)
    {
        parentSat = theParent;
        targetSat = theTarget;
        try
        {
            // The line tapers from 0.001 wide at the start to 0.005 at the end, and stays red with
            // both points at the origin until the first update.
            line = targetSat.gameObject.AddComponent<LineRenderer>();
            line.SetPosition(0, Vector3.zero);
            line.SetPosition(1, Vector3.zero);
            line.startColor = Color.red;
            line.endColor = Color.red;
            line.startWidth = 0.001f;
            line.endWidth = 0.005f;
            Material mat = new Material(Shader.Find("Particles/Additive"));
            line.material = mat;
        }
        catch (System.Exception)
        {
        }
    }

    public Satellite getTarget()
    {
        return targetSat;
    }

    public LineRenderer getLine()
    {
        return line;
    }

    public void updateLinePosition(Vector3 fromPos, Vector3 toPos)
    {
        // Gray wins when solarEclipse is true for the two positions. Otherwise a shared category
        // comes first, so two NEUTRAL satellites get the FRIEND color, and any target category
        // other than NEUTRAL or UNKNOWN counts as FOE.
        if (SatTargetting.solarEclipse(fromPos, toPos))
        {
            line.startColor = Color.gray;
            line.endColor = Color.gray;
        }
        else
        {
            Color col = new Color(1, 1, 1);
            
            if (targetSat.Category == parentSat.Category)
            {
                col = Category.getColor(Categories.FRIEND);
            }
            else if (targetSat.Category == Categories.NEUTRAL)
            {
                col = Category.getColor(Categories.NEUTRAL);
            }
            else if (targetSat.Category == Categories.UNKNOWN)
            {
                col = Category.getColor(Categories.UNKNOWN);
            }
            else
            {
                col = Category.getColor(Categories.FOE);
            }

            line.startColor = col;
            line.endColor = col;
        }
        line.SetPosition(0, fromPos);
        line.SetPosition(1, toPos);
        line.gameObject.SetActive(true);
    }
}
