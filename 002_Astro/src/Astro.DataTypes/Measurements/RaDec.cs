using Astro.DataTypes.Utils;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Units;
using System;
using Newtonsoft.Json;

namespace Astro.DataTypes
{
	/// <summary>
	/// Represents right ascension and declination.
	/// </summary>
	[Serializable]
	public readonly struct RaDec : IAstroDataType
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RaDec"/> struct in degrees.
		/// </summary>
		/// <param name="ra">Right ascension degrees.</param>
		/// <param name="dec">Declination degrees.</param>
		[JsonConstructorAttribute]
		public RaDec(double raDeg, double decDeg) : this(Angle.FromDegrees(raDeg), Angle.FromDegrees(decDeg)) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RaDec"/> struct from angles.
		/// </summary>
		/// <param name="ra">Right ascension.</param>
		/// <param name="dec">Declination.</param>
		public RaDec(Angle ra, Angle dec)
		{
			RightAscension = MathUtils.WrapOneRevUnsigned(ra);
			Declination = MathUtils.WrapQuarterRev(dec);
		}

		[JsonProperty("right_ascension")]
		public readonly Angle RightAscension;
		[JsonProperty("declination")]
		public readonly Angle Declination;

		/// <summary>
		/// Returns a vector of this data type.
		/// </summary>
		/// <returns>A vector.</returns>
		public Vector<double> ToVector() => Vector<double>.Build.DenseOfArray(new double[]
		{ RightAscension.Degrees, Declination.Degrees });
	}
}
