using Astro.DataTypes;
using Astro.Numerics.Integration.Utils;
using Astro.Propagation.Numerical;

namespace Astro.Propagation
{
	/// <summary>
	/// <para>
	/// Numerical propagator that computes using an RK4(5) integrator and Cowell's method of differential equations.
	/// Accounts for all perturbations outlined using a Dormand-Prince wrapper for the RK4(5) integrator.
	/// </para>
	/// <para>
	/// Accounts for the following accelerations (computed via <see cref="Cowell.ComputeAcceleration"/>):
	/// <list type="bullet">
	/// <item>Two-Body (I. Newton, 1687)</item>
	/// <item>Non-Uniformity of the Earth (J2-6, GRACE, 2005)</item>
	/// <item>Solar Third-Body (Standish, 1998)</item>
	/// <item>Lunar Third-Body (Montenbruck & Gill, 2005)</item>
	/// <item>Atmospheric Drag (USSA76)</item>
	/// <item>Solar Radiation Pressure (Vallado, 2009)</item>
	/// </list>
	/// </para>
	/// </summary>
	public class NumericalPropagator : Cowell
	{
		/// <summary>
		/// Both constructors pass the initial state to Cowell with null as the second argument.
		/// Integration and force modelling are handled by the base class; this type adds no
		/// behaviour of its own.
		/// </summary>
		public NumericalPropagator(StateVector sv) : base(sv, null)
		{

        }

        public NumericalPropagator(Elset elset) : base(elset, null)
        {

        }
    }
}
