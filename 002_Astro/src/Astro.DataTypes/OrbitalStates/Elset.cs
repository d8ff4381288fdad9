using System;
using Astro.Conversions;
using Astro.DataTypes.Utils;
using Astro.Utils.Enums;
using Newtonsoft.Json;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Astro.Utils;

namespace Astro.DataTypes
{
	/// <summary>
	/// Immutable Keplerian element set. The constructor normalizes the inputs and derives the conic
	/// section, eccentric anomaly and mean anomaly from them.
	/// </summary>
	[Serializable]
	public readonly struct Elset : IAstroDataType
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Elset"/> struct in degrees.
		/// </summary>
		/// <param name="semiMajorAxis">Semi major axis.</param>
		/// <param name="eccentricity">Eccentricity.</param>
		/// <param name="inclination">Inclination.</param>
		/// <param name="raan">Right Ascension of the Ascending Node (RAAN).</param>
		/// <param name="argPeri">Argument of Periapsis.</param>
		/// <param name="trueAnom">True Anomaly.</param>
		/// <param name="utc">The DateTime of the element set data.</param>
		[JsonConstructorAttribute]
		public Elset(double semiMajorAxis, double eccentricity, double inclination, double raan, double argPeri, double trueAnom, DateTime utc, ReferenceFrame rf = ReferenceFrame.J2000)
			: this(semiMajorAxis, eccentricity, Angle.FromDegrees(inclination), Angle.FromDegrees(raan), Angle.FromDegrees(argPeri), Angle.FromDegrees(trueAnom), utc, rf)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="Elset"/> struct from angles.
		/// </summary>
		/// <param name="semiMajorAxis">Semi major axis.</param>
		/// <param name="eccentricity">Eccentricity.</param>
		/// <param name="inclination">Inclination.</param>
		/// <param name="raan">Right Ascension of the Ascending Node (RAAN).</param>
		/// <param name="argPeri">Argument of Periapsis.</param>
		/// <param name="trueAnom">True Anomaly.</param>
		/// <param name="utc">The DateTime of the element set data.</param>
		public Elset(double semiMajorAxis, double eccentricity, Angle inclination, Angle raan, Angle argPeri, Angle trueAnom, DateTime utc, ReferenceFrame rf = ReferenceFrame.J2000)
		{
			// Elements are accepted in any frame except ITRF, which throws. This means
			// StateVector.ToElset with frame ITRF also throws.
			if (rf == ReferenceFrame.ITRF) throw new ArgumentException("Elset cannot be defined in ITRF.");
			SemiMajorAxisKm = semiMajorAxis;
			// Negative eccentricity is clamped to zero, so -0.001 is stored as a circular orbit.
			// Values of 1 and above pass through unchanged.
			Eccentricity = eccentricity < 0 ? 0 : eccentricity;
			// Inclination uses the half-revolution wrap and the other three angles use the
			// one-revolution wrap. Angles given with extra turns therefore store the same values.
			Inclination = MathUtils.WrapHalfRevUnsigned(inclination);
			RAAN = MathUtils.WrapOneRevUnsigned(raan);
			ArgOfPeriapsis = MathUtils.WrapOneRevUnsigned(argPeri);
			TrueAnom = MathUtils.WrapOneRevUnsigned(trueAnom);
			// Rebuilding from components drops ticks below one millisecond and stamps the Kind as
			// Utc without converting. For example, 12:00:00.1234567 Local becomes 12:00:00.123
			// Utc.
			EpochUtc = new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute, utc.Second, utc.Millisecond, new System.Globalization.GregorianCalendar(System.Globalization.GregorianCalendarTypes.USEnglish), DateTimeKind.Utc);
			ReferenceFrame = rf;
			// These three must come after the clamping and wrapping above, because they read the
			// stored, normalized fields.
			ConicSection = OrbitUtils.GetConicSection(SemiMajorAxisKm, Eccentricity);
			EccAnom = OrbitUtils.GetEccentricAnomaly(Eccentricity, TrueAnom);
			MeanAnom = OrbitUtils.GetMeanAnomalyFromTrue(Eccentricity, TrueAnom);
		}

		/// <summary>
		/// Longitude of Periapsis.
		/// </summary>
		[JsonIgnore]
		public Angle LonOfPeriapsis => MathUtils.WrapOneRevUnsigned(RAAN + ArgOfPeriapsis);

		/// <summary>
		/// The true latitude.
		/// </summary>
		[JsonIgnore]
		public Angle TrueLat => MathUtils.WrapOneRevUnsigned(RAAN + TrueAnom);

		/// <summary>
		/// The True Longitude.
		/// </summary>
		[JsonIgnore]
		public Angle TrueLon => MathUtils.WrapOneRevUnsigned(RAAN + ArgOfPeriapsis + TrueAnom);

		/// <summary>
		/// The Argument of Latitude.
		/// </summary>
		[JsonIgnore]
		public Angle ArgLat => MathUtils.WrapOneRevUnsigned(TrueAnom + ArgOfPeriapsis);

		/// <summary>
		/// The derived fields are written to JSON but are not constructor parameters. On
		/// deserialization they are recomputed from the six elements.
		/// </summary>
		[JsonProperty("semi_major_axis_km")]
		public readonly double SemiMajorAxisKm;
		[JsonProperty("eccentricity")]
		public readonly double Eccentricity;
		[JsonProperty("inclination")]
		public readonly Angle Inclination;
		[JsonProperty("raan")]
		public readonly Angle RAAN;
		[JsonProperty("argument_of_periapsis")]
		public readonly Angle ArgOfPeriapsis;
		[JsonProperty("true_anomaly")]
		public readonly Angle TrueAnom;
		[JsonProperty("epoch_utc")]
		public readonly DateTime EpochUtc;
		[JsonProperty("reference_frame")]
		public readonly ReferenceFrame ReferenceFrame;
		[JsonProperty("conic_section")]
		public readonly ConicSectionType ConicSection;
		[JsonProperty("eccentric_anomaly")]
		public readonly Angle EccAnom;
		[JsonProperty("mean_anomaly")]
		public readonly Angle MeanAnom;

		/// <summary>
		/// Converts the Element Set to a State Vector.
		/// </summary>
		/// <param name="mu">Gravitational param of central body (default: 398600.4418).</param>
		/// <returns>An OrbitalState.</returns>
		public StateVector ToStateVector(double mu = Constants.MuKm)
		{
			(Vector3D position, Vector3D velocity) = OrbitalElementConverter.KeplerianToCartesian(new double[]
			{ 
				SemiMajorAxisKm, Eccentricity, Inclination.Degrees, RAAN.Degrees, ArgOfPeriapsis.Degrees, TrueAnom.Degrees
			}, mu);

			return new StateVector(position, velocity, EpochUtc, ReferenceFrame);
		}

		/// <summary>
		/// The elements are passed as stored, with no frame conversion. StateVector.ToTLE converts
		/// to TEME before calling this. Mean motion comes from the semi-major axis and mu.
		/// </summary>
		public TLE ToTLE(double mu = Constants.MuKm) => OrbitalElementConverter.CreateTLE(
			utc: EpochUtc,
			inc: Inclination,
			raan: RAAN,
			e: Eccentricity,
			argPerigee: ArgOfPeriapsis,
			meanAnom: MeanAnom,
			revDay: OrbitUtils.GetMeanMotionRevDay(SemiMajorAxisKm, mu)
		);

		/// <summary>
		/// LLA and az/el go through the Cartesian state computed with the default mu.
		/// </summary>
		public LLA ToLLA() => ToStateVector().ToLLA();

		public AzElRange ToAzElRange(LLA site) => ToStateVector().ToAzElRange(site);

		/// <summary>
		/// Order is a, e, i, RAAN, argument of periapsis, true anomaly. The four angles are in
		/// degrees.
		/// </summary>
		public Vector<double> ToVector() => Vector<double>.Build.DenseOfArray(new double[]
		{
			SemiMajorAxisKm, Eccentricity, Inclination.Degrees, RAAN.Degrees, ArgOfPeriapsis.Degrees, TrueAnom.Degrees
		});
	}
}
