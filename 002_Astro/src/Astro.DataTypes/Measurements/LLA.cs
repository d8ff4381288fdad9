using System;
using Astro.Conversions;
using Astro.DataTypes.Utils;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Newtonsoft.Json;

namespace Astro.DataTypes
{
	/// <summary>
	/// A data structure containing latitude, longitude and altiitude.
	/// </summary>
	[Serializable]
	public readonly struct LLA : IAstroDataType
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LLA"/> struct. 
		/// Assumes altitude is zero if not provided.
		/// </summary>
		/// <param name="latitude">Latitude in degrees.</param>
		/// <param name="longitude">Longitude in degrees.</param>
		/// <param name="altitudeKm">Altitude in kilometers.</param>
		[JsonConstructorAttribute]
		public LLA(double latitudeDeg, double longitudeDeg, double altitudeKm = 0 ) 
			: this(Angle.FromDegrees(latitudeDeg), Angle.FromDegrees(longitudeDeg), altitudeKm) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LLA"/> struct.
		/// Assumes altitude is zero if not provided.
		/// </summary>
		/// <param name="latitude">Latitude.</param>
		/// <param name="longitude">Longitude.</param>
		/// <param name="altitudeKm">Altitude in kilometers.</param>
		public LLA(Angle latitude, Angle longitude, double altitudeKm = 0 )
			{
			Latitude = MathUtils.WrapQuarterRev(latitude);
			Longitude = MathUtils.WrapHalfRev(longitude);
			AltitudeKm = altitudeKm;
		}

		[JsonProperty("latitude")]
		public readonly Angle Latitude;
		[JsonProperty("longitude")]
		public readonly Angle Longitude;
		[JsonProperty("altitude_km")]
		public readonly double AltitudeKm;

		/// <summary>
		/// Converts this LLA structure to an ECEF cartesian vector.
		/// </summary>
		/// <returns>The converted ECEF.</returns>
		public Vector3D ToECEF() => FrameConverter.LLAToECEF(this, 6378.137, 0.081819221456);

		public Vector<double> ToVector() => Vector<double>.Build.DenseOfArray(new double[]{ Latitude.Degrees, Longitude.Degrees, AltitudeKm });
	}
}
