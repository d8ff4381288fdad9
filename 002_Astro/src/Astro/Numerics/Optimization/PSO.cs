using System;
using MathNet.Numerics.LinearAlgebra;

namespace Astro.Numerics.Optimization
{
    /// <summary>
    /// Particle-swarm minimiser over a box of bounds.
    /// </summary>
    public class PSO
    {
        private readonly Vector<double> _lowerBound, _upperBound;
        private readonly Random _random = new Random();

        /// <summary>
        /// Constructs a swarm searching the box [lowerBound, upperBound].
        /// </summary>
        public PSO(Vector<double> lowerBound, Vector<double> upperBound)
        {
            _lowerBound = lowerBound;
            _upperBound = upperBound;
        }

        /// <summary>
        /// Cognitive weight: pull of each particle towards its own best position.
        /// </summary>
        public double C1 { get; set; } = 1.5;

        /// <summary>
        /// Social weight: pull of each particle towards the swarm's best position.
        /// </summary>
        public double C2 { get; set; } = 1.5;

        /// <summary>
        /// Inertia weight of the particle velocities.
        /// </summary>
        public double W { get; set; } = 0.7;

        /// <summary>
        /// Number of particles in the swarm.
        /// </summary>
        public int NumParticles { get; set; } = 30;

        /// <summary>
        /// Number of swarm iterations.
        /// </summary>
        public int MaxIterations { get; set; } = 100;

        /// <summary>
        /// Best position found by the swarm; a handler of <see cref="IterationComplete"/> may replace it (e.g. by a local refinement).
        /// </summary>
        public Vector<double> BestGlobalPosition { get; set; }

        /// <summary>
        /// Occurs after each iteration with the best position, its loss and the loss function.
        /// </summary>
        public event Action<Vector<double>, double, Func<Vector<double>, double>> IterationComplete;

        /// <summary>
        /// Minimises the loss; x0 seeds the first particle, the others start uniformly within the bounds.
        /// </summary>
        public OptimizationResult Optimize(Func<Vector<double>, double> loss, Vector<double> x0)
        {
            int n = Math.Max(1, NumParticles);
            var x = new Vector<double>[n];
            var v = new Vector<double>[n];
            var best = new Vector<double>[n];
            var bestLoss = new double[n];
            Vector<double> span = _upperBound - _lowerBound;
            double globalLoss = double.PositiveInfinity;
            BestGlobalPosition = null;

            for (int p = 0; p < n; p++)
            {
                x[p] = p == 0 ? Clip(x0.Clone(), null) : Uniform(_lowerBound, _upperBound);
                v[p] = Uniform(_lowerBound - x[p], _upperBound - x[p]);
                best[p] = x[p];
                bestLoss[p] = loss(x[p]);
                if (BestGlobalPosition == null || bestLoss[p] < globalLoss)
                {
                    BestGlobalPosition = x[p];
                    globalLoss = bestLoss[p];
                }
            }

            for (int it = 0; it < MaxIterations; it++)
            {
                for (int p = 0; p < n; p++)
                {
                    Vector<double> vel = v[p].Clone();
                    for (int i = 0; i < vel.Count; i++)
                    {
                        vel[i] = W * vel[i] + C1 * _random.NextDouble() * (best[p][i] - x[p][i])
                            + C2 * _random.NextDouble() * (BestGlobalPosition[i] - x[p][i]);
                        vel[i] = Math.Max(-span[i], Math.Min(span[i], vel[i]));
                    }
                    x[p] = Clip(x[p] + vel, vel);
                    v[p] = vel;

                    double l = loss(x[p]);
                    if (l < bestLoss[p])
                    {
                        best[p] = x[p];
                        bestLoss[p] = l;
                        if (l < globalLoss)
                        {
                            BestGlobalPosition = x[p];
                            globalLoss = l;
                        }
                    }
                }

                Vector<double> reported = BestGlobalPosition;
                IterationComplete?.Invoke(reported, globalLoss, loss);
                if (!ReferenceEquals(reported, BestGlobalPosition))
                    globalLoss = loss(BestGlobalPosition);
            }
            return new OptimizationResult(BestGlobalPosition);
        }

        // Keeps a position within the bounds, stopping the velocity along each clipped axis.
        private Vector<double> Clip(Vector<double> pos, Vector<double> vel)
        {
            for (int i = 0; i < pos.Count; i++)
            {
                if (pos[i] < _lowerBound[i] || pos[i] > _upperBound[i])
                {
                    pos[i] = Math.Max(_lowerBound[i], Math.Min(_upperBound[i], pos[i]));
                    if (vel != null)
                        vel[i] = 0;
                }
            }
            return pos;
        }

        private Vector<double> Uniform(Vector<double> low, Vector<double> high) =>
            Vector<double>.Build.Dense(low.Count, i => low[i] + _random.NextDouble() * (high[i] - low[i]));
    }
}
