using System;
using MathNet.Numerics.LinearAlgebra;

namespace Astro.DataTypes.Utils
{
	/// <summary>
	/// The base implementation of a Measurement with statistical uncertainty.
	/// </summary>
	public abstract class Measurement : IAstroDataType
	{
		/// <summary>
		/// Construct a measurement using a vector.
		/// </summary>
		/// <param name="t">The timestamp of the measurement.</param>
		/// <param name="state">The state vector.</param>
		protected Measurement(DateTime t, Vector<double> state) 
			: this(t, state, Matrix<double>.Build.DenseDiagonal(state.Count, state.Count, 0)) { }

		/// <summary>
		/// Construct a measurement using a vector and vector of uncertainties (sigmas).
		/// </summary>
		/// <param name="t">The timestamp of the measurement.</param>
		/// <param name="state">The state vector.</param>
		/// <param name="uncertainties">The sigma vector.</param>
		protected Measurement(DateTime t, Vector<double> state, Vector<double> uncertainties)
			: this(t, state, Matrix<double>.Build.DenseDiagonal(state.Count, state.Count, i => uncertainties[i] * uncertainties[i])) 
		{
			// This overwrites the value with the diagonal again, so it holds variances rather than
			// the sigmas passed in. For example, a sigma of 2 is stored as 4.
			Uncertainties = Covariance.Diagonal();
		}

		/// <summary>
		/// Construct a measurement using a vector and covariance matrix.
		/// </summary>
		/// <param name="t">The timestamp of the measurement.</param>
		/// <param name="state">The state vector.</param>
		/// <param name="covariance">The covariance matrix.</param>
		public Measurement(DateTime t, Vector<double> state, Matrix<double> covariance)
		{
			// An oversized covariance, square or not, is trimmed to its top-left N×N block. For
			// example, 8×8 with a 6-element state keeps the top-left 6×6. A matrix too small in
			// either dimension throws.
			if (covariance.RowCount > state.Count || covariance.ColumnCount > state.Count)
				covariance = covariance.Resize(state.Count,state.Count);
			if (covariance.RowCount < state.Count || covariance.ColumnCount < state.Count)
				throw new ArgumentException("Covariance must be a square matrix of at least NxN where N is the size of the vector.");
			DateTimeUtc = t;
			State = state;
			// Holds the variances on the diagonal, not standard deviations.
			Uncertainties = covariance.Diagonal();
			Covariance = covariance;
		}

		/// <summary>
		/// The timestamp of the measurement.
		/// </summary>
		public DateTime DateTimeUtc { get; protected set; }

		/// <summary>
		/// The state vector.
		/// </summary>
		public Vector<double> State { get; protected set; }

		/// <summary>
		/// The diagonal vector of the covariance matrix, which represents the squared a standard deviations or variance.
		/// </summary>
		public Vector<double> Uncertainties { get; protected set; }

		/// <summary>
		/// The covariance matrix, which has variance along the diagonal, and co-variance elsewhere.
		/// </summary>
		public Matrix<double> Covariance { get; protected set; }

		/// <summary>
		/// The state of the measurement.
		/// </summary>
		/// <returns>A vector representing the state.</returns>
		public Vector<double> ToVector() => State;
	}
}
