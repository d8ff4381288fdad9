/*
 * Holds one star's catalogue values as text, filled in by StarFieldCreator.Load, and formats them
 * as one newline-separated info block.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StarParameters : MonoBehaviour
{
    public string Name;
    public string ID;
    public string Magnitude;
    public string AbsoluteMagnitude;
    public string ColorIndex;
    public string RightAscension;
    public string Declination;
    public string Constellation;
    public Color color;

    public string Info()
    {
        // RightAscension is parsed as a decimal value, rounded to 4 places, then split into
        // h:mm:ss, so 6.7525 gives 6, then 45.15 minutes, so 45 and 9 seconds, shown as 6:45:09.
        double rightascensiont = Math.Round(double.Parse(RightAscension), 4);
        int rh = Mathf.FloorToInt((float)rightascensiont);
        double rm = (rightascensiont - rh) * 60;
        int raMinutes = Mathf.FloorToInt((float)rm);
        double rs = (rm - raMinutes) * 60;
        return Name + "\n\n" +
        ID + "\n\n" +
        Magnitude + "\n\n" +
        AbsoluteMagnitude + "\n\n" +
        ColorIndex + "\n\n" +
        rh.ToString() + ":" + raMinutes.ToString("00") + ":" + rs.ToString("00") + "\n\n" +
        Declination + "°" + "\n\n" +
        Constellation;
    }

}
