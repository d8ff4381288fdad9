// Stand-in for ChartAndGraph's graph chart: categories and their points, view and scrolling values are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ChartAndGraph
{
    public class GraphChartBase : MonoBehaviour
    {
        public GraphData DataSource { get; } = new GraphData();

        public double HorizontalScrolling { get; set; }

        public double VerticalScrolling { get; set; }

        public bool HorizontalPanning { get; set; } = true;

        public bool VerticalPanning { get; set; } = true;

        public float WidthRatio { get; set; } = 600;

        public float HeightRatio { get; set; } = 300;

        /// <summary>Format of the axis numbers ("" for the default).</summary>
        public string CustomNumberFormat { get; set; } = "";

        /// <summary>Axis values shown as text instead of numbers.</summary>
        public Dictionary<double, string> VerticalValueToStringMap { get; } = new Dictionary<double, string>();

        public UnityEvent NonHovered = new UnityEvent();
    }

    public class GraphChart : GraphChartBase
    {
    }

    /// <summary>The categories of a graph with their points (x, y), and the visible window of values.</summary>
    public class GraphData
    {
        public class Category
        {
            public Material LineMaterial, PointMaterial, FillMaterial;
            public double LineThickness, PointSize;
            public ChartItemEffect LineHover, PointHover;
            public readonly List<(double X, double Y)> Points = new List<(double X, double Y)>();
        }

        public readonly Dictionary<string, Category> Categories = new Dictionary<string, Category>();

        public bool AutomaticHorizontalView { get; set; } = true;

        public bool AutomaticVerticallView { get; set; } = true;

        public double HorizontalViewSize { get; set; } = 100;

        public double HorizontalViewOrigin { get; set; }

        public double VerticalViewSize { get; set; } = 100;

        public double VerticalViewOrigin { get; set; }

        public void AddCategory(string category, Material lineMaterial, double lineThickness, MaterialTiling lineTiling,
            Material innerFill, bool strechFill, Material pointMaterial, double pointSize, bool maskPoints)
        {
            Categories[category] = new Category
            {
                LineMaterial = lineMaterial, LineThickness = lineThickness, FillMaterial = innerFill,
                PointMaterial = pointMaterial, PointSize = pointSize,
            };
        }

        public void Set2DCategoryPrefabs(string category, ChartItemEffect lineHover, ChartItemEffect pointHover)
        {
            Category c = Get(category);
            c.LineHover = lineHover;
            c.PointHover = pointHover;
        }

        public void RemoveCategory(string category)
        {
            Categories.Remove(category);
        }

        public void ClearCategory(string category)
        {
            if (Categories.TryGetValue(category, out Category c))
            {
                c.Points.Clear();
            }
        }

        /// <summary>Adds a point whose x is a date (as ChartDateUtility.DateToValue gives it).</summary>
        public void AddPointToCategory(string category, DateTime x, double y, double pointSize = -1)
        {
            Get(category).Points.Add((ChartDateUtility.DateToValue(x), y));
        }

        /// <summary>Changes between StartBatch and EndBatch are drawn at once; nothing is drawn here.</summary>
        public void StartBatch()
        {
        }

        public void EndBatch()
        {
        }

        Category Get(string category) =>
            Categories.TryGetValue(category, out Category c) ? c : throw new ArgumentException($"No category named {category}");
    }

    [Serializable]
    public class MaterialTiling
    {
    }

    /// <summary>The effect shown on a hovered point.</summary>
    public class ChartItemEffect : MonoBehaviour
    {
    }

    /// <summary>Follows the pointer over a chart: whether it is outside and where it is on the screen.</summary>
    public class CustomChartPointer : MonoBehaviour
    {
        public bool IsOut { get; set; } = true;

        public Vector2 ScreenPosition { get; set; }
    }

    public class ChartDivisionInfo
    {
        public enum DivisionMessure
        {
            TotalDivisions,
            DataUnits,
            FixedCount
        }

        public float UnitsPerDivision;
        public DivisionMessure Messure;
        public int Total;
    }

    /// <summary>The divisions of a chart's vertical axis.</summary>
    public class VerticalAxis : MonoBehaviour
    {
        public ChartDivisionInfo MainDivisions = new ChartDivisionInfo();
        public ChartDivisionInfo SubDivisions = new ChartDivisionInfo();
    }

    /// <summary>Dates as chart values: seconds since 1970-01-01 UTC.</summary>
    public static class ChartDateUtility
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double DateToValue(DateTime date) => (date - Epoch).TotalSeconds;

        public static double TimeSpanToValue(TimeSpan span) => span.TotalSeconds;
    }
}
