/*
 * Places a pass marker inside its parent range window on a timeline. The marker's width comes from
 * the pass length between AOS and LOS, and its horizontal position comes from the days elapsed
 * since AOS. Start sizes the marker and positions it once. Update recomputes the elapsed time
 * every frame but moves the marker only after the clock leaves a 30-second band around the last
 * move.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OverPassPoint : MonoBehaviour
{
    public DateTime AOS;
    public DateTime LOS;
    public int SatID;
    private JulianDate _JD;
    private RectTransform RangeWindow;
    private RectTransform canvas;
    private Image Icon;
    private DateTime futureJD;
    private DateTime pastJD;
    private double ATime;
    private double LTime;
    private const float tickerrorHour = 0.5f;

    private void Start()
    {
        _JD = JulianDate.Instance;
        RangeWindow = transform.parent.GetComponent<RectTransform>();
        canvas = GetComponent<RectTransform>();
        Icon = GetComponent<Image>();
        col = Icon.color;
        // Elapsed days since AOS plus the 0.5 offset, so a pass starting right now gives 0.5.
        ATime = (_JD.TimeNow() - AOS).TotalDays + tickerrorHour;
        LTime = (_JD.TimeNow() - LOS).TotalDays + tickerrorHour;
        Size.y = 27;
        // Width is the pass length in minutes plus a small constant, scaled by 1.09375 and floored
        // at 2; a 10-minute pass gives about 10.94.
        Size.x = (float)((LOS - AOS).TotalMinutes + 0.0006944444444444445);
        Size.x = Size.x * 1.09375f;
        if (Size.x < 2)
        {
            Size.x = 2;
        }
        canvas.sizeDelta = Size;
        MovePoint();
    }

    private Vector2 Size = Vector3.zero;

    private Color col;

    private Vector3 Pos = Vector3.zero;
    private void Update()
    {
        ATime = (_JD.TimeNow() - AOS).TotalDays + tickerrorHour;

        // Movement is throttled: futureJD and pastJD bound a one-minute band set by MovePoint, and
        // the marker moves only once the clock leaves it.
        if (_JD.TimeNow() > futureJD)
        {
            MovePoint();
        }
        else if (_JD.TimeNow() < pastJD)
        {
            MovePoint();
        }
    }
    private void MovePoint()
    {
        //From bottom right to top left
        futureJD = _JD.TimeNow().AddSeconds(30);
        pastJD = _JD.TimeNow().AddSeconds(-30);
        float RectWidth = RangeWindow.rect.xMax - RangeWindow.rect.xMin;

        // One day of elapsed time spans the full window width, so later times shift the marker
        // left; with a width of 1000 and ATime 0.5, the marker sits 500 left of xMax, plus half
        // its own width.
        Pos.x = RangeWindow.rect.xMax - RectWidth * (float)ATime + (Size.x / 2);
        canvas.localPosition = Pos;
    }
}
