using System;
using Astro.DataTypes.Utils;
using MathNet.Numerics.LinearAlgebra;

namespace Astro.Numerics.StateEstimation
{
    /// <summary>
    /// Unscented Kalman filter (scaled unscented transform, alpha = 1, beta = 2, kappa = 0: all weights positive).
    /// A measurement of k values observes the first k state elements (e.g. position, or position and velocity).
    /// </summary>
    public class UnscentedKalmanFilter
    {
        private const double Alpha = 1, Beta = 2, Kappa = 0;

        private Vector<double> _x;
        private Matrix<double> _p;

        /// <summary>
        /// Constructs the filter from an initial state and covariance (identity when null).
        /// </summary>
        /// <param name="x0">Initial state.</param>
        /// <param name="P0">Initial covariance, or null for unit variances.</param>
        public UnscentedKalmanFilter(Vector<double> x0, Matrix<double> P0)
        {
            _x = x0.Clone();
            _p = P0?.Clone() ?? Matrix<double>.Build.DenseIdentity(x0.Count);
        }

        /// <summary>
        /// Occurs after each measurement update with the state, its covariance and the measurement time.
        /// </summary>
        public event Action<Vector<double>, Matrix<double>, DateTime> StateUpdated;

        /// <summary>
        /// Corrects the state with each measurement in turn, its covariance taken as the measurement noise.
        /// </summary>
        public void Update(Measurement[] measurements)
        {
            foreach (Measurement m in measurements)
            {
                int k = m.State.Count;
                var (chi, wm, wc) = SigmaPoints();
                var zs = new Vector<double>[chi.Length];
                Vector<double> zMean = Vector<double>.Build.Dense(k);
                for (int i = 0; i < chi.Length; i++)
                {
                    zs[i] = chi[i].SubVector(0, k);
                    zMean += zs[i] * wm[i];
                }
                Matrix<double> pzz = m.Covariance.Clone();
                Matrix<double> pxz = Matrix<double>.Build.Dense(_x.Count, k);
                for (int i = 0; i < chi.Length; i++)
                {
                    Vector<double> dz = zs[i] - zMean;
                    pzz += dz.OuterProduct(dz) * wc[i];
                    pxz += (chi[i] - _x).OuterProduct(dz) * wc[i];
                }
                Matrix<double> gain = pxz * pzz.Inverse();
                _x += gain * (m.State - zMean);
                _p -= gain * pzz * gain.Transpose();
                _p = (_p + _p.Transpose()) / 2;
                StateUpdated?.Invoke(_x.Clone(), _p.Clone(), m.DateTimeUtc);
            }
        }

        /// <summary>
        /// Predicts the state dtSeconds ahead and makes the prediction the filter's state.
        /// </summary>
        /// <param name="ode">Transition: the state dt seconds after the given state.</param>
        /// <param name="dtSeconds">Prediction interval in seconds.</param>
        /// <param name="Q">Process noise: added whole when of the state's size; a smaller one (3x3 random acceleration
        /// for a position/velocity state) is added to the trailing, velocity, block.</param>
        /// <returns>The predicted state and covariance.</returns>
        public (Vector<double>, Matrix<double>) Predict(Func<Vector<double>, double, Vector<double>> ode, double dtSeconds, Matrix<double> Q)
        {
            var (chi, wm, wc) = SigmaPoints();
            Vector<double> x = Vector<double>.Build.Dense(_x.Count);
            for (int i = 0; i < chi.Length; i++)
            {
                chi[i] = ode(chi[i], dtSeconds);
                x += chi[i] * wm[i];
            }
            Matrix<double> p = Matrix<double>.Build.Dense(_x.Count, _x.Count);
            for (int i = 0; i < chi.Length; i++)
            {
                Vector<double> d = chi[i] - x;
                p += d.OuterProduct(d) * wc[i];
            }
            if (Q != null)
            {
                int off = _x.Count - Q.RowCount;
                p.SetSubMatrix(off, off, p.SubMatrix(off, Q.RowCount, off, Q.RowCount) + Q);
            }
            _x = x;
            _p = p;
            return (_x.Clone(), _p.Clone());
        }

        // Sigma points x, x +/- sqrt(n + lambda) * columns of the symmetric square root of P, with their weights.
        private (Vector<double>[] chi, double[] wm, double[] wc) SigmaPoints()
        {
            int n = _x.Count;
            double lambda = Alpha * Alpha * (n + Kappa) - n;
            Matrix<double> root = _p.SqrtSVD() * Math.Sqrt(n + lambda);
            var chi = new Vector<double>[2 * n + 1];
            var wm = new double[2 * n + 1];
            var wc = new double[2 * n + 1];
            chi[0] = _x;
            wm[0] = lambda / (n + lambda);
            wc[0] = wm[0] + 1 - Alpha * Alpha + Beta;
            for (int i = 0; i < n; i++)
            {
                chi[1 + i] = _x + root.Column(i);
                chi[1 + n + i] = _x - root.Column(i);
                wm[1 + i] = wm[1 + n + i] = wc[1 + i] = wc[1 + n + i] = 1 / (2 * (n + lambda));
            }
            return (chi, wm, wc);
        }
    }
}
