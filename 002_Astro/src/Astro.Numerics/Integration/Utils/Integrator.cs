using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Astro.Numerics.Integration.Utils
{
    /// <summary>
    /// Base Integrator class
    /// </summary>
    public abstract class Integrator
    {
        #region Properties
        /// <summary>
        /// Absolute tolerance of the integrator
        /// </summary>
        public double AbsoluteTolerance { get; set; } = 1.0E-6;
        /// <summary>
        /// Relative tolerance of the integrator
        /// </summary>
        public double RelativeTolerance { get; set; } = 1.0E-3;
        /// <summary>
        /// Maximum number of permitted iterations to perform.
        /// </summary>
        public uint MaxIterations { get; set; } = 100;

        /// <summary>
        /// Initial step size to use (optional).
        /// </summary>
        public double? InitialStep { get; set; }
        #endregion
        #region Events
        /// <summary>
        /// Occurs when an <see cref="Integral"/> is complete
        /// </summary>
        public event Action<Integral> IntegrationComplete;
        /// <summary>
        /// Occurs when an integration step is complete
        /// </summary>
        public event Action<SolPoint> StepCompleted;
        #endregion
        #region Methods
        #region Exposed
        /// <summary>
        /// Solves the system of equations using specific algorithm.
        /// </summary>
        /// <param name="f">Function of equations to solve</param>
        /// <param name="y0">Vector of initial condition</param>
        /// <param name="span">Span of integration</param>
        /// <returns>Returns the <see cref="Integral"/></returns>
        public Integral Integrate(Func<Vector<double>, double, Vector<double>> f, Vector<double> y0, IntegrationSpan span)
        {
            CheckProperties();

            if (f is null)
                throw new ArgumentNullException(nameof(f));

            

			var result = Solve(f, y0, span);

            IntegrationComplete?.Invoke(result);

            return result;
        }
        /// <summary>
        /// Solves the system of equations using specific algorithm.
        /// </summary>
        /// <param name="f">Function of equations to solve</param>
        /// <param name="y0">Vector of initial condition</param>
        /// <param name="t0">Initial condition of time</param>
        /// <param name="tf">Final condition of time</param>
        /// <returns>Returns the <see cref="Integral"/></returns>
        public Integral Integrate(Func<Vector<double>, double, Vector<double>> f, Vector<double> y0, double t0, double tf)
               => Integrate(f, y0, new IntegrationSpan(t0, tf));
		/// <summary>
		/// Solves the system of equations using specific algorithm.
		/// </summary>
		/// <param name="f">Function of equations to solve.</param>
		/// <param name="y0">Vector of initial condition.</param>
		/// <param name="span">Length of integration span.</param>
		/// <returns>Returns the <see cref="Integral"/>.</returns>
		public Integral Integrate(Func<Vector<double>, double, Vector<double>> f, Vector<double> y0, double span)
			   => Integrate(f, y0, 0, span);

		/// <summary>
		/// Solves the system of equations using specific algorithm.
		/// </summary>
		/// <param name="f">Function of equations to solve</param>
		/// <param name="y0">Array of initial condition</param>
		/// <param name="span">Span of integration</param>
		/// <returns>Returns the <see cref="Integral"/></returns>
		public Integral Integrate(Func<double[], double, double[]> f, double[] y0, IntegrationSpan span)
		{
			Vector<double> yVec = Vector<double>.Build.DenseOfArray(y0);
			return Integrate(
				(y, t) => Vector<double>.Build.DenseOfArray(f(y.ToArray(), t)), 
				yVec, 
				span);
		}

		/// <summary>
		/// Solves the system of equations using specific algorithm.
		/// </summary>
		/// <param name="f">Function of equations to solve</param>
		/// <param name="y0">Array of initial condition</param>
		/// <param name="t0">Initial condition for t</param>
		/// <param name="tf">Final condition for t</param>
		/// <returns>Returns the <see cref="Integral"/></returns>
		public Integral Integrate(Func<double[], double, double[]> f, double[] y0, double t0, double tf) => Integrate(f, y0, new IntegrationSpan(t0, tf));


		/// <summary>
		/// Solves the system of equations using specific algorithm.
		/// </summary>
		/// <param name="f">Function of equations to solve</param>
		/// <param name="y0">Array of initial condition</param>
		/// <param name="span">Span of t for the integration</param>
		/// <returns>Returns the <see cref="Integral"/></returns>
		public Integral Integrate(Func<double[], double, double[]> f, double[] y0, double span)
			   => Integrate(f, y0, 0, span);

		public Integral Integrate(Func<double, double, double> f, double y0, IntegrationSpan span)
		{
			Vector<double> yVec = Vector<double>.Build.DenseOfArray(new double[] { y0 });
			return Integrate(
				(y, t) => Vector<double>.Build.DenseOfArray(new double[] { f(y[0], t) }),
				yVec,
				span);
		}

		public Integral Integrate(Func<double, double, double> f, double y0, double t0, double tf) => Integrate(f, y0, new IntegrationSpan(t0, tf));

		public Integral Integrate(Func<double, double, double> f, double y0, double span)
			   => Integrate(f, y0, 0, span);

		protected virtual void CheckProperties()
        {
            if (RelativeTolerance <= 0)
                throw new IntegratorException("Relative tolerance must be greater than zero.");



        }
        #endregion

        /// <summary>
        /// Solves the objective function differential equation
        /// </summary>
        /// <param name="f">Differential equation to solve</param>
        /// <param name="y0">Initial condition vector</param>
        /// <param name="span">Span of integration</param>
        /// <returns>Returns the <see cref="Integral"/></returns>
        protected abstract Integral Solve(Func<Vector<double>, double, Vector<double>> f, Vector<double> y0, IntegrationSpan span);
        protected void OnStepCompleted(SolPoint pt)
        {
            StepCompleted?.Invoke(pt);
        }
        #endregion
    }

    /// <summary>
    /// Represents the span of integration from [start, end]
    /// </summary>
    public struct IntegrationSpan
    {
        /// <summary>
        /// Start of the integration
        /// </summary>
        public readonly double Start;

        /// <summary>
        /// Stopping point of the integration
        /// </summary>
        public readonly double Stop;

        /// <summary>
        /// Constructs a new <see cref="IntegrationSpan"/>
        /// </summary>
        /// <param name="start">Start of the integration</param>
        /// <param name="stop">Stopping point of the integration</param>
        public IntegrationSpan(double start, double stop)
        {
            Start = start;
            Stop = stop;
        }
		public IntegrationSpan(double span) : this(0, span)
		{

		}

		/// <summary>
		/// Length of the integration
		/// </summary>
		public double Length => Stop - Start;

        /// <summary>
        /// Specifies whether the <see cref="Integrator"/> will travel forward (+) or backward (-)
        /// </summary>
        public bool IsForward => Length > 0;

        /// <summary>
        /// Specifies whether this <see cref="IntegrationSpan"/> is trivial (Length = 0)
        /// </summary>
        public bool IsTrivial => Length == 0;
        
    }

    #region Results
    /// <summary>
    /// Represents a solution of a <see cref="Integrator"/>
    /// </summary>
    public class Integral
    {
        public event Action<SolPoint> StepCompleted;
        /// <summary>
        /// The vector solution at the end of the timespan
        /// </summary>
        public Vector<double> Solution { get => _results[_results.Count - 1].Y; }
        public IReadOnlyList<SolPoint> Results { get => _results; }

        internal void Add(SolPoint sp)
        {
            _results.Add(sp);
            StepCompleted?.Invoke(sp);
        }

		private List<SolPoint> _results = new List<SolPoint>();
        
    }

	public struct SolPoint
	{
		/// <summary>
		/// The solution vector at time <see cref="T"/>
		/// </summary>
		public readonly Vector<double> Y;
		/// <summary>
		/// The time at which <see cref="Y"/> occurs.
		/// </summary>
		public readonly double T;
		/// <summary>
		/// The Jacobian <see cref="Matrix{double}"/> of <see cref="Y"/> at time <see cref="T"/>.
		/// </summary>
		public readonly Matrix<double> Jacobian;
		/// <summary>
		/// The Hessian <see cref="Matrix{double}"/> of <see cref="Y"/> at time <see cref="T"/>.
		/// </summary>
		public readonly Matrix<double> Hessian;

		public SolPoint(double t, Vector<double> y)
		{
			Y = y;
			T = t;
			Jacobian = null;
			Hessian = null;
		}
		public SolPoint(double t, Vector<double> y, Matrix<double> jac)
		{
			Y = y;
			this.T = t;
			Jacobian = jac;
			Hessian = null;
		}

		public SolPoint(double t, Vector<double> y, Matrix<double> jac, Matrix<double> hess)
		{
			Y = y;
			this.T = t;
			Jacobian = jac;
			Hessian = hess;
		}


	}


	#endregion
	#region Errors
	public class IntegratorException : Exception
    {
        public IntegratorException(string e) : base(e)
        {

        }
    }
    #endregion
}
