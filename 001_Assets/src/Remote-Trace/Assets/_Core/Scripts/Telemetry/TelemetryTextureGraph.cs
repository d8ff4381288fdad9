/*
 * Turns a telemetry time series into pixel positions on a fixed 600 by 250 texture and draws them,
 * showing a progress bar while drawing runs. Awake sets the drawing style, subscribes the progress
 * handler to OnDrawingPercentUpdated and builds the texture, so it must run before
 * ProcessDataForTexture. That method scales each time across 0..Width and each value across
 * 0..Height, stores the points as drawnPoints, shows the bar and calls DrawTexture. The bar hides
 * itself when the reported percent reaches exactly 100.
 */
using ChartAndGraph;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using EVRAFEN.Utilities;
using static EVRAFEN.Graphing.TextureGraph;
using EVRAFEN.Graphing;

namespace EVRAFEN.Telemetry
{
    [RequireComponent(typeof(TelemetryGraph))]
    internal class TelemetryTextureGraph : TextureGraph
    {
        [SerializeField] private GameObject pointsProcessingUI;
        [SerializeField] private RectTransform pointsProcessingFeedbackUI;

        /// <summary>
        /// Fraction of the height left free above and below boolean graphs, so the two states sit
        /// just inside the edges instead of on them.
        /// </summary>
        private const float yOffsetBool = 0.01f;

        private void Awake()
        {
            Width = 600;
            Height = 250;
            DrawLines = true;
            PointRadius = 3;
            LineThickness = 1;
            AntialiasLines = true;
            PointColor = Color.red;
            LineColor = Color.blue;
            TransparentBorder = true;
            OnDrawingPercentUpdated += UpdatePointsProgressBar;

            pointsProcessingUI.SetActive(false);
            SetupTexture();
        }

        internal void ProcessDataForTexture(bool isBoolGraph, List<System.DateTime> times, List<double> values, double minX, double maxX, double minY, double maxY)
        {
            List<Vector2> points = new List<Vector2>();
            List<Color> colors = new List<Color>();

            // Mismatched lists are logged and nothing is drawn, so the previous drawnPoints stay
            // in place.
            if(times.Count != values.Count)
            {
                Debug.Log("X and Y value lists are not the same length!");
                return;
            }

            for (int i = 0; i < times.Count; i++)
            {
                // The time is mapped from minX..maxX onto 0..1 and then scaled by Width, so a time
                // halfway through the range lands near x = 300.
                double timeValueTransformed = MathUtils.LinearTransform(ChartDateUtility.DateToValue(times[i]), minX, maxX, 0, 1) * Width;
                double yValueTransformed = CalculateYPoint(isBoolGraph, values[i], minY, maxY) * Height;

                points.Add(new Vector2((float)timeValueTransformed, (float)yValueTransformed));
                colors.Add(PointColor);
            }

            drawnPoints = new DrawnPoints(points, colors);
            InitializePointsProgressBar();
            DrawTexture();
        }

        private void InitializePointsProgressBar()
        {
            pointsProcessingUI.SetActive(true);
            UpdatePointsProgressBar(0);
        }

        public void UpdatePointsProgressBar(float percent)
        {
            // Only an exact 100 hides the bar. Any other value is clamped to 0..100 and becomes
            // the bar's x scale, so 40 gives a scale of 0.4.
            if (percent == 100)
            {
                pointsProcessingUI.SetActive(false);
                return;
            }

            float progress = Mathf.Clamp(percent, 0f, 100) / 100;
            Vector3 scale = pointsProcessingFeedbackUI.localScale;
            scale.x = progress;
            pointsProcessingFeedbackUI.localScale = scale;
        }

        private double CalculateYPoint(bool isBoolValue, double value, double minY, double maxY)
        {
            //If the value is a bool, we ignore the range given and instead show it at either the top of bottom of the graph
            if (isBoolValue)
            {
                // Boolean values are mapped into 0.01..0.99 of the height. With minY 0 and maxY 1,
                // false lands at 2.5 pixels and true at 247.5.
                return MathUtils.LinearTransform(value, minY, maxY, yOffsetBool, 1 - yOffsetBool);
            }

            double linearTransformOutput = MathUtils.LinearTransform(value, minY, maxY, 0, 1);

            // With a flat range the point is placed at mid-height, 125 pixels on the 250-pixel
            // texture, and the transform result computed above is ignored.
            if(maxY - minY == 0)
            {
                return 0.5f;
            }
            else
            {
                return linearTransformOutput;
            }
        }
    }
}
