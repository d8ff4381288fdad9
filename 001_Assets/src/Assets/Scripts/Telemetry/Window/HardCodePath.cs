/*
 * Moves this object over a fixed span of Julian days: it sits on CP before the span, follows
 * `points` through iTween during it, and sits on FP after it. Start first trims the
 * inspector-supplied list and logs a derived value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HardCodePath : MonoBehaviour
{
    public GameObject CP;
    public GameObject FP;
    public List<Vector3> points = new List<Vector3>();
    private double dep = 2458073.5;
    private double arr = 2459198.5;

    void Start()
    {
        // Each RemoveAt shifts later points down by one, so every index refers to the list left by
        // the previous call: after RemoveAt(27), RemoveAt(31) drops the point that was first at
        // 32.
        points.RemoveAt(27);
        points.RemoveAt(31);
        points.RemoveAt(31);
        points.RemoveAt(33);
        points.RemoveAt(26);
        points.RemoveAt(31);
        points.RemoveAt(47);
        points.RemoveAt(47);
        points.RemoveAt(35);
        points.RemoveAt(42);
        points.RemoveAt(39);
        points.RemoveAt(28);
        points.RemoveAt(31);
        points.RemoveAt(36);
        points.RemoveAt(32);

        double Ro = 149.6 * Math.Pow(10, 6);
        double R1 = 228 * Math.Pow(10, 6);

        double S0 = 0.18 / 3.1e6;

        double A = 132712439935.5;
        double B = 1 / S0 * (Math.Sqrt(A / Ro) - Math.Sqrt(A / R1));
        double C = B / 86400;


        double IspHO = 290;
        double VexHo = 3100;
        double Gravity = 9.8067;
        double e = 2.71828;


        double m0 = VexHo * (1- Math.Pow(e, -14.19 / (Gravity * IspHO)));
        Debug.Log((m0 *1000));
    }
    void Update()
    {
        // Adding 2415018.5 turns the OLE Automation date into a Julian day number, the same scale
        // as dep and arr.
        double currentTime = JulianDate.Instance.TimeNow().ToOADate() + 2415018.5;
        // The tests are strict, so a time exactly equal to dep or arr fails both and snaps to FP.
        if (currentTime < dep)
        {
            transform.position = CP.transform.position;
        }
        else if (currentTime > dep && currentTime < arr)
        {
            double elapsed = currentTime - dep;
            double duration = arr - dep;
            // The path fraction runs from 0 to 1; e.g. 562.5 of the 1125 days between dep and arr
            // gives 0.5, halfway along the points.
            iTween.PutOnPath(this.gameObject, points.ToArray(), (float)(elapsed / duration));
        }
        else
        {
            transform.position = FP.transform.position;
        }
    }
}
