using System;
using Astro.Propagation.Utils;
using Astro.DataTypes;
using MathNet.Spatial.Euclidean;
using Astro.Numerics.Integration.Utils;
using Astro.Conversions;
using MathNet.Numerics.LinearAlgebra;
using Astro.Utils.Enums;
using Astro.Utils;
using Astro.Propagation.ForceModels;

namespace Astro.Propagation.Numerical
{
    /// <summary>
    /// Fukushima's base analytical orbital propagator using KS elements. It does not require transformations between Cartesian and KS standard elements and can
    /// compute propagation in constant or variable timesteps. The algorithm has been enhanced using the Stiefel-Scheifele method to correctly evaluate periodical events.
    /// </summary>
    public class Fukushima : AbstractIntegratedPropagator
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="sv"><see cref="StateVector"/> with initial conditions</param>
        /// <param name="intr"><see cref="Integrator"/> to compute numerical integration</param>
        public Fukushima(StateVector sv, Integrator intr) : base(sv, intr) { }

        /// <summary>
        /// Initialize ODE propagation. This method computes numerical integration of the following ODE system:<br />
        /// {RP, RQ, WP, WQ, LI, LJ, K, S}<br/>
        /// ref: Fukushima, Toshio, Stumpff's Formulation with Elements KS in Cartesian Coordinates. Date of access: 29/04/2018, <a href="https://pdfs.semanticscholar.org/cbd1/cc51b45494e1ec60a4b1a408f17918aadefd.pdf"/>
        /// </summary>
        /// <returns>A <see cref="StateVector"/> representing the propagated state</returns>
        public override StateVector Propagate(DateTime utc)
        {
            // The base vector is used in its own frame with no inertial conversion. That same
            // frame is the output frame.
            Vector3D r0 = BaseStateVector.Position, v0 = BaseStateVector.Velocity;
            DateTime t0 = BaseStateVector.EpochUtc;
            
            KSVariables kSVariables = new KSVariables(r0, v0);
            ReferenceFrame frame = BaseStateVector.ReferenceFrame;

            // Compute ODE system's constants
            double EqOverRange = utc.Subtract(t0).TotalSeconds / r0.Length;

            // This overwrites InitialStep on the Integrator instance, so the value persists for
            // later uses of it.
            Integrator.InitialStep = EqOverRange / 10;
            // The IJK basis is fixed from the initial state and reused for every evaluation and
            // for the final conversion.
            UnitVector3D eI = kSVariables.CoordinateSystemIJK[0];
            UnitVector3D eJ = kSVariables.CoordinateSystemIJK[1];
            UnitVector3D eK = kSVariables.CoordinateSystemIJK[2];

            // The state order is {UP, UQ, WP, WQ, LI, LJ, K, S}; the derivatives and the final
            // unpack follow it. S starts at 0, so it counts seconds from t0.
            Vector<double> init = Vector<double>.Build.DenseOfArray(new[] { kSVariables.UP, kSVariables.UQ, kSVariables.WP, kSVariables.WQ, kSVariables.LI, kSVariables.LJ, kSVariables.K, kSVariables.S });
            
            // Compute ODE system using the specified Integrator
            Integral ode = Integrator.Integrate((y, s) =>
            {
                // The elements are rebuilt from y on each evaluation; R and V are derived from
                // them, not integrated directly.
                KSVariables ks = new KSVariables(y[0], y[1], y[2], y[3], y[4], y[5], y[6], y[7], eI, eJ, eK);

                Vector3D a = new Vector3D(0,0,0);

                // The loop casts each entry to ForceModel, so every entry in Perturbations must be
                // one or the cast throws.
                foreach (ForceModel perturbation in Perturbations)
                {
                    // The acceleration is requested in the base frame at t0 plus S seconds.
                    a += perturbation.GetAcceleration(t0.AddSeconds(ks.S), ks.R, ks.V, frame);
                }
                // N is the perturbing torque
                Vector3D N = ks.R.CrossProduct(a);

                UnitVector3D[] cs = ks.CoordinateSystemABC;
                UnitVector3D eA = cs[0];
                UnitVector3D eB = cs[1];
                UnitVector3D eC = cs[2];

                // GetCoordinateSystemABC returns {eB, eC, eA}, so eA here is that method's eB, and
                // so on.
                double aA = a.DotProduct(eA);
                double aB = a.DotProduct(eB);
                double aC = a.DotProduct(eC);

                double Ni = N.DotProduct(eI);
                double Nj = N.DotProduct(eJ);

                // L equals g in GetCoordinateSystemABC, and LK equals bb there. LK is NaN when LI²
                // + LJ² exceeds L².
                double xB = 2 * ks.UP * ks.UQ;
                double L = 2 * Math.Abs(ks.UP * ks.WQ - ks.UQ * ks.WP);
                double LK = Math.Sqrt(Math.Pow(L, 2) - (Math.Pow(ks.LI, 2) + Math.Pow(ks.LJ, 2)));
                Vector3D A = eI.ScaleBy(LK) - eK.ScaleBy(ks.LI);

                double alphaP = ks.UP * aA + ks.UQ * aB;
                double alphaQ = ks.UP * aB - ks.UQ * aA;

                // This divides by L and |A|, so zero angular momentum or A = 0 yields infinity or
                // NaN.
                double gamma = ks.R.Length * xB * aC * ks.LJ / (2 * L * A.Length);

                // The last entry, dS/ds = |r|, is what turns s into elapsed time.
                return Vector<double>.Build.DenseOfArray(new[] { ks.WP + gamma * ks.UQ,
                        ks.WQ - gamma * ks.UP,
                ks.K / 2 * ks.UP + gamma * ks.WQ + ks.R.Length / 2 * alphaP,
                ks.K / 2 * ks.UQ - gamma * ks.WP + ks.R.Length / 2 * alphaQ,
                ks.R.Length * Ni,
                ks.R.Length * Nj,
                2 * (ks.WP * alphaP + ks.WQ * alphaQ),
                ks.R.Length });

            }, init, new IntegrationSpan(0, EqOverRange));

            Vector<double> solution = ode.Solution;
            KSVariables fukushima = new KSVariables(solution[0], solution[1], solution[2], solution[3], solution[4], solution[5], solution[6], solution[7], eI, eJ, eK);
            return new StateVector(fukushima.R, fukushima.V, utc, frame);
        }

        /// <summary>
        /// Encapsulates the standard KS variables in Fukushima's formulation and provides multiple ways to instantiate variables using Fukushima's extended formulation
        /// </summary>
        public struct KSVariables
        {
            public readonly Vector3D R;
            public readonly Vector3D V;
            public readonly double UP;
            public readonly double UQ;
            public readonly double WP;
            public readonly double WQ;
            public readonly double LI;
            public readonly double LJ;
            public readonly double K;
            public readonly double S;
            /// <summary>
            /// e1 lies along r and e3 along r×v of the state that fixed the basis.
            /// </summary>
            public readonly UnitVector3D[] CoordinateSystemIJK;
            /// <summary>
            /// These are stored in the order {eB, eC, eA} as returned by GetCoordinateSystemABC.
            /// </summary>
            public readonly UnitVector3D[] CoordinateSystemABC;

            /// <summary>
            /// Creates a <see cref="KSVariables"/> instance from position and velocity vectors and a gravitational parameter
            /// </summary>
            /// <param name="r"><see cref="Vector3D"/> containing position vector <see cref="StateVector.Position"/></param>
            /// <param name="v"><see cref="Vector3D"/> containing velocity vector <see cref="StateVector.Velocity"/></param>
            /// <param name="mu">Earth's Gravitational parameter</param>
            public KSVariables(Vector3D r, Vector3D v, double mu = Constants.MuKm)
            {
                R = r;
                V = v;
                // Only the element values are taken from this second instance. R and V keep the
                // given vectors, and mu affects only K.
                KSVariables fuk = CartesianToFukushima(R, V, mu);
                UP = fuk.UP;
                UQ = fuk.UQ;
                WP = fuk.WP;
                WQ = fuk.WQ;
                LI = fuk.LI;
                LJ = fuk.LJ;
                K = fuk.K;
                S = fuk.S;
                // Recomputed from the same r and v, this matches the basis CartesianToFukushima
                // used.
                CoordinateSystemIJK = GetCoordinateSystemIJK(R, V);
                CoordinateSystemABC = GetCoordinateSystemABC(UP, UQ,  WP, WQ, LI, LJ, CoordinateSystemIJK);
            }

            /// <summary>
            /// Creates a <see cref="KSVariables"/> instance from Fukushima's element and a Cartesian coordinate system
            /// </summary>
            /// <param name="up"><see cref="UP"/></param>
            /// <param name="uq"><see cref="UQ"/></param>
            /// <param name="wp"><see cref="WP"/></param>
            /// <param name="wq"><see cref="WQ"/></param>
            /// <param name="li"><see cref="LI"/></param>
            /// <param name="lj"><see cref="LJ"/></param>
            /// <param name="k"><see cref="K"/></param>
            /// <param name="s"><see cref="S"/></param>
            /// <param name="eI"><see cref="UnitVector3D"/> representation of <see cref="Vector3D.I"/> base Cartesian coordinate system vector</param>
            /// <param name="eJ"><see cref="UnitVector3D"/> representation of <see cref="Vector3D.J"/> base Cartesian coordinate system vector</param>
            /// <param name="eK"><see cref="UnitVector3D"/> representation of <see cref="Vector3D.K"/> base Cartesian coordinate system vector</param>
            public KSVariables(double up, double uq, double wp, double wq, double li, double lj, double k, double s, UnitVector3D eI, UnitVector3D eJ, UnitVector3D eK)
            {
                UP = up;
                UQ = uq;
                WP = wp;
                WQ = wq;
                LI = li;
                LJ = lj;
                K = k;
                S = s;
                (Vector3D R, Vector3D V, UnitVector3D[] CoordinateSystemABC) fuk = FukushimaToCartesian(UP, UQ, WP, WQ , LI, LJ, eI, eJ, eK);
                R = fuk.R;
                V = fuk.V;
                CoordinateSystemABC = fuk.CoordinateSystemABC;
                CoordinateSystemIJK = new[] { eI, eJ, eK };
                CoordinateSystemABC = GetCoordinateSystemABC(UP, UQ, WP, WQ, LI, LJ, CoordinateSystemIJK);
            }

            /// <summary>
            /// Retrieves the position and velocity vector of Fukushima's element with respect to an inertial frame using the method exposed in 7.3 section of the
            /// same document
            /// </summary>
            /// <param name="up"><see cref="UP"/></param>
            /// <param name="uq"><see cref="UQ"/></param>
            /// <param name="wp"><see cref="WP"/></param>
            /// <param name="wq"><see cref="WQ"/></param>
            /// <param name="li"><see cref="LI"/></param>
            /// <param name="lj"><see cref="LJ"/></param>
            /// <param name="eI"><see cref="UnitVector3D"/> representation of <see cref="Vector3D.I"/> base Cartesian coordinate system vector</param>
            /// <param name="eJ"><see cref="UnitVector3D"/> representation of <see cref="Vector3D.J"/> base Cartesian coordinate system vector</param>
            /// <param name="eK"><see cref="UnitVector3D"/> representation of <see cref="Vector3D.K"/> base Cartesian coordinate system vector</param>
            /// <returns>A tuple <see cref="Tuple{Vector3D, Vector3D, UnitVector3D[]}"/> with a <see cref="Vector3D"/> Position vector <see cref="StateVector.Position"/>,
            /// a <see cref="Vector3D"/> Velocity vector <see cref="StateVector.Velocity"/> and a <see cref="UnitVector3D"/> used for the <see cref="Vector3D"/> change of base.</returns>
            public static (Vector3D R, Vector3D V, UnitVector3D[] CoordinateSystemABC) FukushimaToCartesian(double up, double uq, double wp, double wq, double li, double lj, UnitVector3D eI, UnitVector3D eJ, UnitVector3D eK)
            {
                // g = 2|UP·WQ − UQ·WP|. bb is NaN when LI² + LJ² > g², and g = 0 divides by zero
                // below.
                double g = 2 * Math.Abs(up * wq - uq * wp);
                double bb = Math.Sqrt(Math.Pow(g, 2) - Math.Pow(li, 2) - Math.Pow(lj, 2));

                UnitVector3D e = (eI.ScaleBy(li) + eJ.ScaleBy(lj) + eK.ScaleBy(bb)).ScaleBy(1 / g).Normalize();
                Vector3D n = eI.ScaleBy(bb) - eK.ScaleBy(li);
                double nf = Math.Sqrt(Math.Pow(li, 2) + Math.Pow(bb, 2));
                UnitVector3D nvect = n.ScaleBy(1 / nf).Normalize();
                UnitVector3D ncross = e.CrossProduct(nvect);

                // Since (UP²−UQ²)² + (2·UP·UQ)² = (UP²+UQ²)², |Rv| equals uv. Example: UP = 2 and
                // UQ = 1 give api 3, aqi 4 and |Rv| = 5 = uv.
                double uv = Math.Pow(up, 2) + Math.Pow(uq, 2);
                double api = Math.Pow(up, 2) - Math.Pow(uq, 2);
                double aqi = 2 * up * uq;

                Vector3D Rv = nvect.ScaleBy(api) + ncross.ScaleBy(aqi);

                // Both rates divide by uv, so UP = UQ = 0 (R at the origin) is undefined.
                double vfn = 2 / uv * (up * wp - uq * wq);
                double vfe = 2 / uv * (up * wq + uq * wp);

                Vector3D Vv = nvect.ScaleBy(vfn) + ncross.ScaleBy(vfe);

                return (Rv, Vv, new[] { nvect, ncross, e});

            }

            /// <summary>
            /// Retrieves the Fukushima's element of an inertial frame vector of position and velocity vectors using the method exposed in 7.2.1 section of the
            /// same document
            /// </summary>
            /// <param name="r"><see cref="Vector3D"/> containing position vector <see cref="StateVector.Position"/></param>
            /// <param name="v"><see cref="Vector3D"/> containing velocity vector <see cref="StateVector.Velocity"/></param>
            /// <param name="mu">Earth's Gravitational parameter</param>
            /// <returns>A <see cref="KSVariables"/> containing all the Fukushima's elements</returns>
            public static KSVariables CartesianToFukushima(Vector3D r, Vector3D v, double mu = Constants.MuKm)
            {
                // Requires r non-zero and r×v non-zero; otherwise the basis has no direction.
                UnitVector3D[] cs = GetCoordinateSystemIJK(r, v);

                UnitVector3D e1 = cs[0];
                UnitVector3D e2 = cs[1];
                UnitVector3D e3 = cs[2];

                double LI_, LJ_, S_;

                Vector3D c_ = r.CrossProduct(v);
                UnitVector3D cvect_ = c_.Normalize();

                // Since e1 lies along r and e3 along r×v, both projections are 0 for the state
                // that defined the basis.
                LI_ = c_.DotProduct(e1);
                LJ_ = c_.DotProduct(e2);

                // With c along e3, e2×c lies along e1, so r1 = |r| and r2 = 0. This gives UP =
                // √|r| (about 83.67 for |r| = 7000) and UQ = 0.
                Vector3D nvectp_ = e2.CrossProduct(c_);
                UnitVector3D nvect_ = nvectp_.Normalize();

                UnitVector3D nvectp2 = cvect_.CrossProduct(nvect_);

                double r1 = r.DotProduct(nvect_), r2 = r.DotProduct(nvectp2);
                double v1 = v.DotProduct(nvect_), v2 = v.DotProduct(nvectp2);

                double rn = Math.Sqrt(Math.Pow(r1, 2) + Math.Pow(r2, 2));

                double UP_, UQ_, K_;

                // Both branches satisfy UP² − UQ² = r1 and 2·UP·UQ = r2. The branch is chosen so
                // that the square root taken is the larger one.
                if (r1 >= 0d)
                {
                    UP_ = Math.Sqrt((rn + r1) / 2);
                    UQ_ = r2 / 2 / UP_;
                }
                else
                {
                    UQ_ = Math.Sign(r2) * Math.Sqrt((rn - r1) / 2);
                    UP_ = r2 / 2 / UQ_;
                }

                // These use the same in-plane basis as r1 and r2.
                double WP_ = (UP_ * v1 + UQ_ * v2) / 2;
                double WQ_ = (UP_ * v2 - UQ_ * v1) / 2;


                // This is the specific two-body energy. v is normal to r×v, so v1 and v2 carry all
                // of the speed.
                K_ = (Math.Pow(v1, 2) + Math.Pow(v2, 2)) / 2 - mu / rn;
                // S starts at 0, so it counts seconds from the base epoch.
                S_ = 0;

                return new KSVariables(UP_, UQ_, WP_, WQ_, LI_, LJ_, K_, S_, e1, e2, e3);
            }

            /// <summary>
            /// Retrieves the Cartesian local coordinate system using the method exposed in 7.2.2 section of the
            /// same document
            /// </summary>
            /// <param name="r">Position <see cref="StateVector.Position"/></param>
            /// <param name="v">Position <see cref="StateVector.Velocity"/></param>
            /// <returns>An array of <see cref="UnitVector3D"/> containing e1, e2, e3 coordinate system in <see cref="Vector3D.I"/>, <see cref="Vector3D.J"/>, <see cref="Vector3D.K"/> directions</returns>
            public static UnitVector3D[] GetCoordinateSystemIJK(Vector3D r, Vector3D v)
            {
                // e1 lies along r, e3 along r×v, and e2 completes a right-handed set. Zero r, or r
                // parallel to v, divides by zero.
                double rn = Math.Sqrt(r.DotProduct(r));
                Vector3D h = r.CrossProduct(v);
                double hn = Math.Sqrt(h.DotProduct(h));

                UnitVector3D e1 = r.ScaleBy(1/rn).Normalize();
                UnitVector3D e3 = h.ScaleBy(1/hn).Normalize();
                UnitVector3D e2 = e3.CrossProduct(e1);

                return new[] { e1, e2, e3 };
            }

            /// <summary>
            /// Retrieves the Cartesian coordinate system for perturbation direction using the method exposed in 7.2 section of the
            /// same document
            /// </summary>
            /// <param name="up"><see cref="UP"/></param>
            /// <param name="uq"><see cref="UQ"/></param>
            /// <param name="wp"><see cref="WP"/></param>
            /// <param name="wq"><see cref="WQ"/></param>
            /// <param name="li"><see cref="LI"/></param>
            /// <param name="lj"><see cref="LJ"/></param>
            /// <param name="ijk">Coordinate system as retrieved from <see cref="GetCoordinateSystemIJK(Vector3D, Vector3D)"/></param>
            /// <returns>An array of <see cref="UnitVector3D"/> containing eA, eB, eC coordinate system in <see cref="Vector3D.I"/>, <see cref="Vector3D.J"/>, <see cref="Vector3D.K"/> directions</returns>
            public static UnitVector3D[] GetCoordinateSystemABC(double up, double uq, double wp, double wq, double li, double lj, UnitVector3D[] ijk)
            {

                // g and bb are computed the same way as in FukushimaToCartesian.
                double g = 2 * Math.Abs(up * wq - uq * wp);
                double bb = Math.Sqrt(Math.Pow(g, 2) - Math.Pow(li, 2) - Math.Pow(lj, 2));
                Vector3D eAp = ijk[0].ScaleBy(li) + ijk[1].ScaleBy(lj) + ijk[2].ScaleBy(bb);
                UnitVector3D eA = eAp.Normalize();
                Vector3D eBp = ijk[0].ScaleBy(bb) - ijk[2].ScaleBy(li);
                UnitVector3D eB = eBp.Normalize();
                UnitVector3D eC = eA.CrossProduct(eB);

                // The return order is {eB, eC, eA}, and callers index by position.
                return new[] { eB, eC, eA };
            }
        
        
            
        }
    }
}
