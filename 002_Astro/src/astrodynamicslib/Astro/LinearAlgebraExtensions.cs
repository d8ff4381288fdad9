/*
 * Extension methods connect Math.NET matrices and vectors with Math.NET Spatial types. The matrix
 * helpers build their results from a decomposition or from element-wise loops. The quaternion
 * helpers turn a 3x3 matrix into a quaternion, then use a quaternion to rotate a Vector3D. No
 * method keeps state.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;

namespace Astro
{
    public static class LinearAlgebraExtensions
    {
        public static Vector<double> Zeros(this VectorBuilder<double> vb,int n)
        {
            // A negative n fails when the array is allocated, and zero gives an empty vector.
            var d = new double[n];
            for (int i = 0; i < d.Length; i++)
                d[i] = 0;

            return vb.DenseOfArray(d);
        }

        public static Matrix<double> SqrtSVD(this Matrix<double> m)
        {
            var svd = m.Svd(computeVectors: true);
            var sigma = svd.W;
            var vt = svd.VT;  // already transposed!!!!!!!
            var vals = sigma.Diagonal();
            for (int i = 0; i < vals.Count; i++)
                vals[i] = Math.Sqrt(vals[i]);
            // Rebuilds V·sqrt(Σ)·Vᵀ with the V from the SVD on both sides. For a symmetric
            // positive semidefinite input, squaring this result gives the input back.
            return vt.Transpose() * (Matrix<double>.Build.DiagonalOfDiagonalVector(vals) * vt);
            // vt^T ( d vt ) == vdv^T
        }

        public static Quaternion ToQuaternion(this Matrix<double> m)
        {
            if (m.RowCount != 3 || m.ColumnCount!=3)
                throw new Exception("Matrix must be 3x3.");
            var q = new Quaternion();
            double w;

            // Branches on the diagonal so that the chosen w term stays well above zero before the
            // division by sqrt(w).
            if(m[2,2] < 0)
            {
                if(m[0,0] > m[1,1])
                {
                    w = 1 + m[0, 0] - m[1, 1] - m[2, 2];
                    q = new Quaternion(w,
                        m[0, 1] + m[1, 0], 
                        m[2, 0] + m[0, 2], 
                        m[1, 2] - m[2, 1]);
                }
                else
                {
                    w = 1 - m[0, 0] + m[1, 1] - m[2, 2];
                    q = new Quaternion(
                        m[0, 1] + m[1, 0],
                        w,
                        m[1, 2] + m[2, 1],
                        m[2, 0] - m[0, 2]);
                }
            }
            else
            {
                if(m[0,0] < -m[1,1])
                {
                    w = 1 - m[0, 0] - m[1, 1] + m[2, 2];
                    q = new Quaternion(
                        m[2, 0] + m[0, 2],
                        m[1, 2] + m[2, 1],
                        w,
                        m[0, 1] - m[1, 0]);
                }
                else
                {
                    w = 1 + m[0, 0] + m[1, 1] + m[2, 2];
                    q = new Quaternion(
                        m[1, 2] - m[2, 1],
                        m[2, 0] - m[0, 2],
                        m[0, 1] - m[1, 0],
                        w);
                }
            }

            // Each branch fills the constructor slots in the order (x, y, z, real), so this line
            // reorders them to (real, x, y, z) and scales by 0.5/sqrt(w). For the identity matrix,
            // w = 4 and q holds (0,0,0,4), so the result is (1,0,0,0).
            return new Quaternion(q.ImagZ, q.Real, q.ImagX, q.ImagY) * (0.5/Math.Sqrt(w));
        }


        public static Vector3D TransformBy(this Vector3D v, Quaternion q)
        {
            var theta = q.Real;
            var qv = new Vector3D(q.ImagX, q.ImagY, q.ImagZ);


            // Expands q·v·q* as v + 2w(u×v) + 2u×(u×v), where u is the vector part. This is a pure
            // rotation only when q has unit norm.
            return v + qv.CrossProduct(v).ScaleBy(2*theta) + qv.CrossProduct(qv.CrossProduct(v)).ScaleBy(2);
        }


        /// <summary>
        /// Reads only the diagonal and lower triangle of mat, treating it as a Cholesky factor. The
        /// first pass substitutes forward column by column. The second pass substitutes backward
        /// and mirrors each entry, so the result is symmetric. A zero diagonal entry divides by
        /// zero.
        /// </summary>
        public static Matrix<double> CholeskyInverse(this Matrix<double> mat)
        {
            var numRows = mat.RowCount;
            var numCols = mat.ColumnCount;
            var ret = Matrix<double>.Build.Dense(numRows, numCols);

            for(int j = 0; j < numCols; j++)
            {
                for(int i = 0; i <= j; i++)
                {
                    double s = i == j ? 1 : 0;
                    for(int k = j - 1; k >= i; k--)
                        s -= mat[j, k] * ret[i, k];
                    ret[i, j] = s / mat[j, j];
                }
            }
            for(int j = numCols-1; j >= 0; j--)
            {
                for(int i = 0; i <= j; i++)
                {
                    double s = j < i ? 0 : ret[i, j];
                    for(int k = j+1; k < numCols; k++)
                        s -= mat[k, j] * ret[i, k];
                    ret[j, i] = ret[i, j] = s / mat[j, j];
                }
            }
            return ret;
        }

        public static Matrix<double> ToMatrix(this MathNet.Numerics.LinearAlgebra.Double.DenseMatrix m)
        {
            return Matrix<double>.Build.DenseOfArray(m.ToArray());
        }
    }
}
