using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using MathNet.Numerics.Optimization.ObjectiveFunctions;

namespace Astro.Numerics.Optimization
{
    /// <summary>
    /// Box-bounded quasi-Newton minimiser (MathNet's BFGS-B) with a forward-difference gradient, at MathNet's default steps and tolerances.
    /// </summary>
    public class LBFGS
    {
        private readonly Vector<double> _lowerBound, _upperBound;

        /// <summary>
        /// Constructs the minimiser for the box [lowerBound, upperBound].
        /// </summary>
        public LBFGS(Vector<double> lowerBound, Vector<double> upperBound)
        {
            _lowerBound = lowerBound;
            _upperBound = upperBound;
        }

        /// <summary>
        /// Minimises the loss from the initial guess x0, which must lie within the bounds.
        /// </summary>
        public OptimizationResult Optimize(Func<Vector<double>, double> loss, Vector<double> x0)
        {
            var objective = new ForwardDifferenceGradientObjectiveFunction(ObjectiveFunction.Value(loss), _lowerBound, _upperBound, 1e-5, 1e-8);
            var result = new BfgsBMinimizer(1e-5, 1e-5, 1e-5, 1000).FindMinimum(objective, _lowerBound, _upperBound, x0);
            return new OptimizationResult(result.MinimizingPoint);
        }
    }
}
