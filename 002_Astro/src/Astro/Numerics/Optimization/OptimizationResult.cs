using MathNet.Numerics.LinearAlgebra;

namespace Astro.Numerics.Optimization
{
    /// <summary>
    /// Outcome of an optimiser run.
    /// </summary>
    public class OptimizationResult
    {
        /// <summary>
        /// Constructs a result holding the best parameters found.
        /// </summary>
        public OptimizationResult(Vector<double> bestParameters)
        {
            BestParameters = bestParameters;
        }

        /// <summary>
        /// Parameters with the lowest loss found.
        /// </summary>
        public Vector<double> BestParameters { get; }
    }
}
