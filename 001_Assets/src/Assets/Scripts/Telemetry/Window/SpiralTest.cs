/*
 * For each ratio in a fixed list, finds an angle by the secant method and then evaluates an
 * arctangent from it. The component's Start and Update are empty.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SpiralTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void Spiral()
    {
        var list = new List<double> { 0.05, 0.1, 0.125, 0.15, 0.20, 0.30 };

        var D = 0.9;

        for (int i = 1; i < list.Count; i++)
        {
            var J = 9.12 * D / (1.53 / list[i]);
            double n1 = 10;
            double n2 = 30;
            double n3 = 40;
            double n4 = 0;




            // Secant iteration in degrees on f(n) = ratio − 2/cos n · (1 − 2tan²n)/(2 − tan²n),
            // starting from 30 and 40 and stopping once successive estimates differ by at most
            // 1e-8.
            do
            {
                var A = list[i] - (2.0 / Math.Cos(n2 * (Math.PI / 180)) * ((1 - 2 * Math.Pow(Math.Tan(n2 * (Math.PI / 180)), 2)) / (2 - Math.Pow(Math.Tan(n2 * (Math.PI / 180)), 2))));
                var B = list[i] - (2.0 / Math.Cos(n3 * (Math.PI / 180)) * ((1 - 2 * Math.Pow(Math.Tan(n3 * (Math.PI / 180)), 2)) / (2 - Math.Pow(Math.Tan(n3 * (Math.PI / 180)), 2))));
                var slope = (B - A) / (n3 - n2);
                n4 = n3 + (0 - B) / slope;
                n1 = Math.Abs(n4 - n3);
                n2 = n3;
                n3 = n4;
            }
            while (n1 > 0.00000001);

            // Converts the root from degrees to radians for the trigonometric calls.
            var n5 = n4 * (Math.PI / 180);

            Math.Atan((2 * list[i] * Math.Pow(Math.Cos(n5), 2) * Math.Sin(n5)) / (1 - list[i] * Math.Pow(Math.Cos(n5), 3)));
        }
    }
}
