/*
 * Integrates an ODE system with the 12-stage DOP853 Runge-Kutta scheme and a step size that adapts
 * to the error. Each trip through the loop evaluates stages 1 to 11 from k[0], forms the 8th order
 * solution and the two error vectors, and calls f once more at the new point. On acceptance that
 * last evaluation becomes k[0] of the next step. A scaled error norm decides whether the step is
 * accepted or retried, and Clamp keeps every new step size within MinStep..MaxStep.
 */
using System;
using Astro.Numerics.Integration.Utils;
using MathNet.Numerics.LinearAlgebra;

namespace Astro.Numerics.Integration
{
    /// <summary>
    /// Adaptive explicit Runge-Kutta integrator of order 8 with the embedded 5th and 3rd order error estimators
    /// of Dormand and Prince (DOP853; Hairer, Norsett and Wanner, Solving Ordinary Differential Equations I, II.10).
    /// </summary>
    public class DormandPrince853 : VariableStepSizeIntegrator, IButcherArray
    {
        /// <summary>
        /// Safety scales each proposed step factor, and MinFactor and MaxFactor bound how far one
        /// step can shrink or grow.
        /// </summary>
        private const double Safety = 0.9, MinFactor = 0.2, MaxFactor = 10;

        /// <summary>
        /// Node of each stage as a fraction of the step: stage s is evaluated at t + _c[s] * hs.
        /// </summary>
        private static readonly double[] _c =
        {
            0.0, 0.05260015195876773, 0.0789002279381516, 0.1183503419072274, 0.2816496580927726, 0.3333333333333333,
            0.25, 0.3076923076923077, 0.6512820512820513, 0.6, 0.8571428571428571, 1.0
        };

        /// <summary>
        /// Lower-triangular stage matrix: row s holds s coefficients, one for each earlier stage,
        /// so row 0 is empty.
        /// </summary>
        private static readonly double[][] _a =
        {
            new double[0],
            new[] { 0.05260015195876773 },
            new[] { 0.0197250569845379, 0.0591751709536137 },
            new[] { 0.02958758547680685, 0.0, 0.08876275643042054 },
            new[] { 0.2413651341592667, 0.0, -0.8845494793282861, 0.924834003261792 },
            new[] { 0.037037037037037035, 0.0, 0.0, 0.17082860872947386, 0.12546768756682242 },
            new[] { 0.037109375, 0.0, 0.0, 0.17025221101954405, 0.06021653898045596, -0.017578125 },
            new[] { 0.03709200011850479, 0.0, 0.0, 0.17038392571223998, 0.10726203044637328, -0.015319437748624402, 0.008273789163814023 },
            new[] { 0.6241109587160757, 0.0, 0.0, -3.3608926294469414, -0.868219346841726, 27.59209969944671, 20.154067550477894, -43.48988418106996 },
            new[] { 0.47766253643826434, 0.0, 0.0, -2.4881146199716677, -0.590290826836843, 21.230051448181193, 15.279233632882423, -33.28821096898486, -0.020331201708508627 },
            new[] { -0.9371424300859873, 0.0, 0.0, 5.186372428844064, 1.0914373489967295, -8.149787010746927, -18.52006565999696, 22.739487099350505, 2.4936055526796523, -3.0467644718982196 },
            new[] { 2.273310147516538, 0.0, 0.0, -10.53449546673725, -2.0008720582248625, -17.9589318631188, 27.94888452941996, -2.8589982771350235, -8.87285693353063, 12.360567175794303, 0.6433927460157636 }
        };

        /// <summary>
        /// Zero entries are skipped when yNew is accumulated, which saves a vector multiply-add for
        /// each of them.
        /// </summary>
        private static readonly double[] _b =
        {
            0.054293734116568765, 0.0, 0.0, 0.0, 0.0, 4.450312892752409, 1.8915178993145003, -5.801203960010585,
            0.3111643669578199, -0.1521609496625161, 0.20136540080403034, 0.04471061572777259
        };

        // b minus the 3rd order weights, and the 5th order error weights.
        private static readonly double[] _e3 =
        {
            -0.18980075407240762, 0.0, 0.0, 0.0, 0.0, 4.450312892752409, 1.8915178993145003, -5.801203960010585,
            -0.4226823213237919, -0.1521609496625161, 0.20136540080403034, 0.02265179219836082
        };

        /// <summary>
        /// Combined with k these give the 5th order error vector; unlike yNew, it is only
        /// multiplied by hs later, inside the norm.
        /// </summary>
        private static readonly double[] _e5 =
        {
            0.01312004499419488, 0.0, 0.0, 0.0, 0.0, -1.2251564463762044, -0.4957589496572502, 1.6643771824549864,
            -0.35032884874997366, 0.3341791187130175, 0.08192320648511571, -0.022355307863886294
        };

        /// <summary>
        /// Order of the method.
        /// </summary>
        public override int Order => 8;

        /// <summary>
        /// Runge-Kutta matrix of the 12 stages.
        /// </summary>
        public double[][] A => _a;

        /// <summary>
        /// 8th order weights.
        /// </summary>
        public double[] B => _b;

        /// <summary>
        /// Nodes of the 12 stages.
        /// </summary>
        public double[] C => _c;

        /// <summary>
        /// Integrates from span.Start to span.Stop (either direction) with error control on every component:
        /// a step is kept when the DOP853 error norm, scaled by AbsoluteToleranceVec + RelativeToleranceVec * |y|
        /// (the scalar tolerances when the vectors are unset or of another size), is at most one.
        /// </summary>
        protected override Integral Solve(Func<Vector<double>, double, Vector<double>> f, Vector<double> y0, IntegrationSpan span)
        {
            // Results start with the initial point, so a trivial span still returns one point.
            var result = new Integral();
            double t = span.Start;
            // y is a copy, so the caller's y0 vector is never reassigned through y.
            Vector<double> y = y0.Clone();
            result.Add(new SolPoint(t, y));
            if (span.IsTrivial)
                return result;

            int n = y.Count;
            double dir = span.IsForward ? 1 : -1;
            // A per-component tolerance vector is used only when its length matches the state;
            // otherwise the scalar tolerance is spread over all n components.
            Vector<double> atol = AbsoluteToleranceVec?.Count == n ? AbsoluteToleranceVec : Vector<double>.Build.Dense(n, AbsoluteTolerance);
            Vector<double> rtol = RelativeToleranceVec?.Count == n ? RelativeToleranceVec : Vector<double>.Build.Dense(n, RelativeTolerance);

            var k = new Vector<double>[13];
            // k[0] must hold f at the current (y, t) before each step; later it is refilled from
            // k[12] rather than recomputed.
            k[0] = f(y, t);
            // Without an explicit InitialStep, the first step is sized from the problem with the
            // scale atol + rtol*|y0|. The size is taken as an absolute value and the direction is
            // applied later through dir.
            double h = InitialStep ?? InitializeStep(span.IsForward, atol + rtol.PointwiseMultiply(y.PointwiseAbs()), y, k[0], f);
            h = Clamp(Math.Abs(h));
            bool rejected = false;

            // The sign of dir makes the same test work for backward spans, where Stop < t.
            while (dir * (span.Stop - t) > 0)
            {
                double remaining = Math.Abs(span.Stop - t);
                // When the proposed step reaches or passes Stop, it is cut to the remaining
                // distance. This makes the last step land exactly on Stop.
                bool last = h >= remaining;
                double hs = dir * (last ? remaining : h);

                for (int s = 1; s < 12; s++)
                {
                    // Each stage starts from a fresh copy of y, so y stays unchanged if the step
                    // is rejected.
                    Vector<double> ys = y.Clone();
                    for (int j = 0; j < s; j++)
                        if (_a[s][j] != 0)
                            ys += k[j] * (hs * _a[s][j]);
                    // Only stages 1..11 are computed here; stage 0 is the k[0] carried over from
                    // the previous step.
                    k[s] = f(ys, t + _c[s] * hs);
                }
                Vector<double> yNew = y.Clone();
                // err5 and err3 are linear combinations of the stage slopes, without the step
                // length; the factor |hs| enters once, in err below.
                Vector<double> err5 = Vector<double>.Build.Dense(n), err3 = Vector<double>.Build.Dense(n);
                for (int j = 0; j < 12; j++)
                {
                    if (_b[j] != 0)
                        yNew += k[j] * (hs * _b[j]);
                    err5 += k[j] * _e5[j];
                    err3 += k[j] * _e3[j];
                }
                // On the last step tNew is set to Stop itself instead of t + hs, so rounding
                // cannot leave a tiny leftover interval that keeps the loop running.
                double tNew = last ? span.Stop : t + hs;
                // This 13th evaluation, at the new point, is only used if the step is accepted,
                // where it becomes the next step's k[0].
                k[12] = f(yNew, tNew);

                double n5 = 0, n3 = 0;
                for (int i = 0; i < n; i++)
                {
                    // Each component is scaled by the larger of its old and new magnitudes. Its
                    // errors are divided by that scale and squared, so n5 and n3 are sums of
                    // squares, not norms.
                    double sc = atol[i] + rtol[i] * Math.Max(Math.Abs(y[i]), Math.Abs(yNew[i]));
                    n5 += err5[i] * err5[i] / (sc * sc);
                    n3 += err3[i] * err3[i] / (sc * sc);
                }
                // Example: n = 2, n5 = 0.5, n3 = 50, hs = 0.1 gives 0.1 * 0.5 / sqrt((0.5 + 0.5) *
                // 2) ≈ 0.035, so the step is accepted. The explicit zero case avoids 0/0 when both
                // errors vanish.
                double err = n5 == 0 && n3 == 0 ? 0 : Math.Abs(hs) * n5 / Math.Sqrt((n5 + 0.01 * n3) * n);

                if (err <= 1)
                {
                    t = tNew;
                    y = yNew;
                    // The evaluation at the new point is reused, so each accepted step costs 12
                    // new calls to f.
                    k[0] = k[12];
                    var pt = new SolPoint(t, y);
                    result.Add(pt);
                    OnStepCompleted(pt);
                    // With err = 0.035 the factor is 0.9 * 0.035^(-1/8) ≈ 1.37. A zero error jumps
                    // straight to MaxFactor.
                    double factor = err == 0 ? MaxFactor : Math.Min(MaxFactor, Safety * Math.Pow(err, -1.0 / 8));
                    // Right after a rejection the accepted step may not grow: the factor is capped
                    // at 1.
                    h = Clamp(Math.Abs(hs) * (rejected ? Math.Min(1, factor) : factor));
                    rejected = false;
                }
                else
                {
                    // A step that fails at the smallest allowed size cannot be shrunk further, so
                    // integration stops with an exception.
                    if (Math.Abs(hs) <= MinStep)
                        throw new IntegratorException($"Step size fell below MinStep ({MinStep}) at t = {t}.");
                    // A NaN error (from NaN or infinite stage values) fails the err <= 1 test and
                    // lands here. The step is then cut by MinFactor, the largest allowed
                    // reduction.
                    double factor = double.IsNaN(err) ? MinFactor : Math.Max(MinFactor, Safety * Math.Pow(err, -1.0 / 8));
                    h = Clamp(Math.Abs(hs) * factor);
                    rejected = true;
                }
            }
            return result;
        }

        /// <summary>
        /// NaN and too-small sizes both become MinStep; anything above MaxStep is cut to MaxStep.
        /// </summary>
        private double Clamp(double h) => double.IsNaN(h) || h < MinStep ? MinStep : Math.Min(h, MaxStep);
    }
}
