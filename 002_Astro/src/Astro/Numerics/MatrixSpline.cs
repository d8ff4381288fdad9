using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;

namespace Astro.Numerics
{
    /// <summary>
    /// Interpolates a time series of equally sized matrices with one cubic spline per matrix element,
    /// over the seconds elapsed since the first epoch.
    /// </summary>
    public class MatrixSpline
    {
        private readonly DateTime _start;
        private readonly CubicSpline[,] _splines;

        /// <summary>
        /// Builds the splines from time-ordered (epoch, matrix) samples. With four or more samples the end slopes
        /// come from the cubic through the four end samples, so a cubic is reproduced exactly; with fewer the spline is natural.
        /// </summary>
        /// <param name="samples">Samples sorted by time; all matrices of one size.</param>
        public MatrixSpline(List<(DateTime utc, Matrix<double> mat)> samples)
        {
            if (samples == null || samples.Count < 2)
                throw new ArgumentException("At least two samples are needed to build a spline.");

            _start = samples[0].utc;
            int rows = samples[0].mat.RowCount, cols = samples[0].mat.ColumnCount;
            double[] x = samples.Select(s => (s.utc - _start).TotalSeconds).ToArray();
            _splines = new CubicSpline[rows, cols];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    double[] y = samples.Select(s => s.mat[i, j]).ToArray();
                    int n = x.Length;
                    _splines[i, j] = n < 4
                        ? CubicSpline.InterpolateNaturalSorted(x, y)
                        : CubicSpline.InterpolateBoundariesSorted(x, y,
                            SplineBoundaryCondition.FirstDerivative, EndSlope(x, y, 0, 1),
                            SplineBoundaryCondition.FirstDerivative, EndSlope(x, y, n - 1, -1));
                }
            }
        }

        /// <summary>
        /// Interpolates the matrix at the given time.
        /// </summary>
        /// <param name="utc">Time of interpolation (UTC).</param>
        /// <returns>The interpolated matrix.</returns>
        public Matrix<double> Interpolate(DateTime utc)
        {
            double t = (utc - _start).TotalSeconds;
            return Matrix<double>.Build.Dense(_splines.GetLength(0), _splines.GetLength(1), (i, j) => _splines[i, j].Interpolate(t));
        }

        // Slope at x[e] of the cubic through the four samples x[e], x[e+dir], x[e+2dir], x[e+3dir].
        private static double EndSlope(double[] x, double[] y, int e, int dir)
        {
            int[] k = { e, e + dir, e + 2 * dir, e + 3 * dir };
            double slope = 0;
            for (int a = 0; a < 4; a++)
            {
                double num = 1, den = 1, sum = 0;
                for (int b = 0; b < 4; b++)
                {
                    if (b == a)
                        continue;
                    den *= x[k[a]] - x[k[b]];
                    if (a == 0)
                        sum += 1 / (x[e] - x[k[b]]);
                    else if (b != 0)
                        num *= x[e] - x[k[b]];
                }
                slope += y[k[a]] * (a == 0 ? sum : num / den);
            }
            return slope;
        }
    }
}
