using Astro.Conversions;
using Astro.DataTypes.Utils;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Units;
using Newtonsoft.Json;
using System;

namespace Astro.DataTypes
{
	/// <summary>
	/// A structure holding observations of azimuth, elevation, and range from ground sites.
	/// </summary>
	[Serializable]
	public readonly partial struct AzElRange : IAstroDataType
	{
		/// <summary>
		/// Creates a new AzElRange observation with no rate information from value pairs.
		/// </summary>
		/// <param name="azimuthDeg">Azimuthal angle from North in degrees.</param>
		/// <param name="elevationDeg">Elevation angle from horizon in degrees</param>
		/// <param name="rangeKm">Range from observer to observed in kilometers.</param>
		public AzElRange(double azimuthDeg, double elevationDeg, double rangeKm) 
			: this(azimuthDeg, elevationDeg, rangeKm, null, null, null) { }

		/// <summary>
		/// Creates a new AzElRange observation with no rate information.
		/// </summary>
		/// <param name="azimuth">Azimuthal angle from North.</param>
		/// <param name="elevation">Elevation angle from horizon.</param>
		/// <param name="rangeKm">Range from observer to observed in kilometers.</param>
		public AzElRange(Angle azimuth, Angle elevation, double rangeKm) 
			: this(azimuth, elevation, rangeKm, null, null, null) { }

		/// <summary>
		/// Creates a new AzElRange observation from value pairs, with optional rates per second.
		/// </summary>
		public AzElRange(double azimuthDeg, double elevationDeg, double rangeKm, double? azimuthRateDeg, double? elevationRateDeg, double? rangeRateKm)
			: this(Angle.FromDegrees(azimuthDeg), Angle.FromDegrees(elevationDeg), rangeKm,
				  azimuthRateDeg.HasValue ? Angle.FromDegrees(azimuthRateDeg.Value) : null,
				  elevationRateDeg.HasValue ? Angle.FromDegrees(elevationRateDeg.Value) : null, rangeRateKm) { }

		/// <summary>
		/// Creates a new AzElRange observation with optional rates per second.
		/// </summary>
		public AzElRange(Angle azimuth, Angle elevation, double rangeKm, Angle? azimuthRate, Angle? elevationRate, double? rangeRate)
		{
			Azimuth = azimuth;
			Elevation = elevation;
			RangeKm = rangeKm;
			AzimuthRatePerSec = azimuthRate;
			ElevationRatePerSec = elevationRate;
			RangeRatePerSec = rangeRate;
		}

		[JsonProperty("azimuth")]
		public readonly Angle Azimuth;
		[JsonProperty("elevation")]
		public readonly Angle Elevation;
		[JsonProperty("range_km")]
		public readonly double RangeKm;

		public Angle? AzimuthRatePerSec { get; }
		public Angle? ElevationRatePerSec { get; }
		public double? RangeRatePerSec { get; }

		/// <summary>
		/// Converts this AzElRange struct to an RA/DEC.
		/// </summary>
		/// <param name="utc">The time of epoch.</param>
		/// <param name="site">The site in LLA that observed the measurementss.</param>
		/// <returns>An RA/DEC structure.</returns>
		public RaDec ToRaDec(DateTime utc, LLA site) => FrameConverter.AzElToRaDec(utc, site, this);

		/// <summary>
		/// Pulls State information out into a Vector. 
		/// </summary>
		/// <returns>State Vector with the same order as the Tuple.</returns>
		public Vector<double> ToVector()
		{
			if (AzimuthRatePerSec == null || ElevationRatePerSec == null || RangeRatePerSec == null)
			{
				return Vector<double>.Build.DenseOfArray(new double[]
				{
					Azimuth.Degrees, Elevation.Degrees, RangeKm
				});
			}
			else return Vector<double>.Build.DenseOfArray(new double[]
			{
				Azimuth.Degrees, Elevation.Degrees, RangeKm, AzimuthRatePerSec.Value.Degrees, ElevationRatePerSec.Value.Degrees, RangeRatePerSec.Value
			});
		}
	}
}
