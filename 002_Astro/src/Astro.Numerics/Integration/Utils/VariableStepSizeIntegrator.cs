/*
 * Provides a base for integrators that adapt their step size, with step and scale limits,
 * per-component tolerance vectors and an Order that subclasses supply. InitializeStep picks a
 * first step from the start state, its derivative and one extra call to f, then clamps its size to
 * MinStep..MaxStep and gives it the sign of the direction.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;


namespace Astro.Numerics.Integration.Utils
{
    public abstract class VariableStepSizeIntegrator : Integrator
    {
        public double MaxStep { get; set; } = 1e6;
        public double MinStep { get; set; } = 1e-6;
        public double MaxScale { get; set; } = 1.1;
        public double MinScale { get; set; } = 0.9;

        /// <summary>
        /// Order of the integrator's method, which sets the first step.
        /// </summary>
        public abstract int Order { get; }

		public Vector<double> AbsoluteToleranceVec { get; set; }

		public Vector<double> RelativeToleranceVec { get; set; }

		protected double InitializeStep(bool forward, Vector<double> scale, 
            Vector<double> y0, Vector<double> yDot0, Func<Vector<double>, double, Vector<double>> f)
        {
            double d0 = 0, d1 = 0;

            for (int i = 0; i < scale.Count; i++)
            {
                double ratio = y0[i] / scale[i];
                d0 += ratio * ratio;

                var scaledRate = yDot0[i] * scale[i];
                d1 += scaledRate * scaledRate;
            }

            double h0;
            // If either sum is below 1e-10 a fixed 1e-6 trial step is used; otherwise, for
            // example, d0=4 and d1=1 give 0.01*sqrt(4)=0.02.
            if (d0 < 1.0e-10 || d1 < 1.0e-10)
                h0 = 1.0e-6;
            else
                h0 = 0.01 * Math.Sqrt(d0 / d1);
            if (!forward)
                h0 = -h0;

            var y1 = y0 + (yDot0.Multiply(h0));
            var yDot1 = f(y1, h0);

            double d2 = 0.0;
            for (int i = 0; i < scale.Count; i++)
            {
                double ratio = (yDot1[i] - yDot0[i]) / scale[i];
                d2 += ratio * ratio;
            }
            d2 = Math.Sqrt(d2) / h0;

            double d = Math.Max(Math.Sqrt(d1), d2);

            // With d=1e-4 and Order 4, h1 = (0.01/1e-4)^(1/4) = 100^0.25 ≈ 3.16, and the next line
            // keeps the result at most 100 times the trial step's size.
            double h1 = (d < 1.0e-15) ? Math.Max(1e-6, 0.001 * Math.Abs(h0)) : Math.Pow(0.01 / d, 1.0 / (Order));
            h0 = Math.Min(100 * Math.Abs(h0), h1);
            h0 = Math.Max(h0, 1e-12 * Math.Abs(0));


            // Clamping works on the magnitude; the sign for backward integration is restored just
            // after.
            if (h0 < MinStep)
                h0 = MinStep;
            if (h0 > MaxStep)
                h0 = MaxStep;

            if (!forward)
                h0 = -h0;

            return h0;
        }
	}
}
