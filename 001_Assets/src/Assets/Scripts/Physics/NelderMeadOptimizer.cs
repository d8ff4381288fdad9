/*
 * Minimizes a two-variable function with a Nelder–Mead downhill simplex. RunOptimization builds a
 * right-triangle simplex from the start point, evaluates and sorts it, then calls DoRun
 * repeatedly. Each run replaces the worst vertex with a reflected, expanded or contracted point,
 * or shrinks the two worse vertices toward the best, and then re-sorts. The simplex array is
 * shared state that DoRun expects sorted ascending by value, with the best vertex at index 0.
 * Optimization stops after maxRuns runs or after 20 consecutive runs whose vertex values have zero
 * spread, and returns the best vertex's coordinates.
 */
using System;
using UnityEngine;

/// <summary>
/// A 2D point with a cached function value. The arithmetic operators build new points whose value
/// stays 0 until the caller evaluates them, while the ordering operators compare only value.
/// </summary>
public class Point
    {
        public double x;
        public double y;
        public double value;

        public Point(double x, double y) {
            this.x = x;
            this.y = y;
        }

        public static Point operator + (Point p1, Point p2) => new Point(p1.x + p2.x, p1.y + p2.y);
        public static Point operator - (Point p1, Point p2) => new Point(p1.x - p2.x, p1.y - p2.y);
        public static Point operator * (Point p1, double num) => new Point(p1.x * num, p1.y * num);
        public static Point operator * (double num, Point p1) => p1 * num;
        public static Point operator / (Point p1, double num) => p1 * (1 / num);
        /// <summary>
        /// Equality needs both operands to be non-null and to match in x, y and value, so two null
        /// references compare unequal.
        /// </summary>
        public static bool operator == (Point p1, Point p2) => !ReferenceEquals(p1, null) && !ReferenceEquals(p2, null) && p1.x == p2.x 
                                                               && p1.y == p2.y && p1.value == p2.value;
        public static bool operator != (Point p1, Point p2) => !(p1 == p2);
        public static bool operator > (Point p1, Point p2) => p1.value > p2.value;
        public static bool operator < (Point p1, Point p2) => p1.value < p2.value;
        public static bool operator >= (Point p1, Point p2) => p1.value >= p2.value;
        public static bool operator <= (Point p1, Point p2) => p1.value <= p2.value;

        public void Print() => Debug.Log($"    ( {x}, {y} ) --> {value}");
    }

    public class NelderMeadOptimizer
    {
        private const double REFLECTION_COEFF = 1.0;
        private const double EXPANSION_COEFF = 2.0;
        /// <summary>
        /// Contraction and shrink both move a quarter of the distance, so shrinking (1,0) toward
        /// (0,0) gives (0.25,0).
        /// </summary>
        private const double CONTRACTION_COEFF = 0.25;
        private const double SHRINK_COEFF = 0.25;

        /// <summary>
        /// This is the midpoint of the two best vertices; with three vertices it is the centroid of
        /// all but the worst.
        /// </summary>
        private static Point Centroid(Point p1, Point p2) => (p1 + p2) / 2;
        /// <summary>
        /// Example: worst (0,1) reflected through centroid (0.5,0) gives (1,-1).
        /// </summary>
        private static Point Reflect(Point point, Point centroid) =>
            centroid + REFLECTION_COEFF * (centroid - point);
        /// <summary>
        /// This goes from the centroid past the reflected point to twice its distance: (1,-1) with
        /// centroid (0.5,0) gives (1.5,-2).
        /// </summary>
        private static Point Expand(Point point, Point centroid) =>
            centroid + EXPANSION_COEFF * (point - centroid);
        /// <summary>
        /// This moves a quarter of the way from the centroid toward the point DoRun passes, which
        /// is the reflected point: (1,-1) gives (0.625,-0.25).
        /// </summary>
        private static Point Contract(Point point, Point centroid) =>
            centroid + CONTRACTION_COEFF * (point - centroid);
        private static Point Shrink(Point point, Point origin) =>
            origin + SHRINK_COEFF * (point - origin);
        /// <summary>
        /// The sort is ascending by value, so index 0 is the lowest (best) vertex and index 2 the
        /// worst.
        /// </summary>
        private static void Sort(Point[] simplex) => Array.Sort(simplex, (p1, p2) => p1.value.CompareTo(p2.value));

        /// <summary>
        /// init must hold at least two entries, and initWidth is the length of the triangle's legs;
        /// with maxRuns 0 the best of the three starting vertices is returned.
        /// </summary>
        public static double[] RunOptimization(Func<Point, double> function, double[] init, double initWidth, int maxRuns)
        {
            int numSmallRuns = 0;
            Point[] simplex = { new Point(init[0], init[1]), new Point(init[0] + initWidth, init[1]), new Point(init[0], init[1] + initWidth) };
            foreach (Point p in simplex)
                p.value = function(p);
            Sort(simplex);

            for (int i = 0; i < maxRuns; i++)
            {
                DoRun(function, simplex);
                // STDEV is never negative, so it is below double.Epsilon only when it is exactly
                // zero, meaning all three values are equal; any run with spread resets the count.
                if (STDEV(simplex) < double.Epsilon)
                    numSmallRuns++;
                else
                    numSmallRuns = 0;
                if (numSmallRuns >= 20) break;
            }

            return new [] { simplex[0].x, simplex[0].y };
        }

        private static double Mean(Point[] simplex)
        {
            double total = 0;
            for (var i = 0; i < simplex.Length; i++)
            {
                var point = simplex[i];
                total += point.value;
            }

            return total / simplex.Length;
        }

        /// <summary>
        /// Returns the sum of squared deviations of the vertex values from their mean, with no
        /// division or square root; RunOptimization only compares it against zero.
        /// </summary>
        private static double STDEV(Point[] simplex)
        {
            double total = 0;
            double mean = Mean(simplex);
            for (int i = 0; i < simplex.Length; i++)
            {
                double diff = simplex[i].value - mean;
                total += diff * diff;
            }

            return total;
        }

        /// <summary>
        /// Performs one simplex step on an array sorted ascending by value; the final Sort restores
        /// that order for the next call.
        /// </summary>
        private static void DoRun(Func<Point, double> function, Point[] simplex)
        {
            // 1. Order according to the values at the vertices
            // fo to f(n+1)
            Point worst = simplex[2];
            Point second = simplex[1];
            Point best = simplex[0];

            // 2. Calculate x0, the centroid of all points except x(n+1).
            // x0 = (x1 + x2 + . . . + xn)/n
            Point centroid = Centroid(best, second);

            // 3. Reflection - reflect worst value to reflected point xr through centroid
            // xr = x0 + α(x0 − x(n+1)) α = 1.0
            Point reflected = Reflect(worst, centroid);
            reflected.value = function(reflected);
            // A reflected point better than the best is pushed further in the same direction, and
            // whichever of the expanded and reflected points has the lower value replaces the
            // worst.
            if (reflected < best) {
                // 4. Expanding - expand reflected point to extended point xe
                // xe = x0 + γ(xr − x0) γ = 2.0
                Point expanded = Expand(reflected, centroid);
                expanded.value = function(expanded);
                if (expanded < reflected) {
                    simplex[2] = expanded;
                }
                else
                {
                    simplex[2] = reflected;
                }
            }
            // 5. If above order doesn't work then replace worst one
            else if (reflected <= second)
            {
                // When the reflected point falls between best and second, it is accepted with no
                // expansion or contraction.
                simplex[2] = reflected;
            }
            // 6. Contraction
            else
            {
                // 7. Contract between centroid and reflected point
                // xc = x0 + β(xr − x0) β = 0.25
                Point contracted = Contract(reflected, centroid);
                contracted.value = function(contracted);
                // The contracted point is kept if it is no worse than the old worst; otherwise the
                // whole simplex shrinks.
                if (contracted <= worst)
                {
                    simplex[2] = contracted;
                }
                else
                {
                    // 8. Shrink - contract towards the better value
                    // e.g. xi = x1 + δ(xi − x1) i=0/1/2/.../n+1 δ = 0.25
                    for (int i = 1; i < 3; i++)
                    {
                        // Indices 1 and 2 move a quarter of the way toward best, which stays fixed
                        // at index 0, and each new point is evaluated before it is stored.
                        Point p = Shrink(simplex[i], best);
                        p.value = function(p);
                        simplex[i] = p;
                    }
                }
            }

            Sort(simplex);
        }
    }
