using System;
using Astro.Conversions;
using Astro.DataTypes.Utils;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Newtonsoft.Json;
using Astro.Utils;

namespace Astro.DataTypes
{
	/// <summary>
	/// Define an type-safe implementation of a Cartesian State Vector.
	/// </summary>
	[Serializable]
	public readonly struct StateVector : IAstroDataType
	{
		/// <summary>
		/// Instantiates a new instance of a OrbitState that uses a Cartesian coordinate system.
		/// </summary>
		/// <param name="rx">The x component of the position vector, in kilometers.</param>
		/// <param name="ry">The y component of the position vector, in kilometers.</param>
		/// <param name="rz">The z component of the position vector, in kilometers.</param>
		/// <param name="vx">The x component of the velocity vector, in kilometers per second.</param>
		/// <param name="vy">The y component of the velocity vector, in kilometers per second.</param>
		/// <param name="vz">The z component of the velocity vector, in kilometers per second.</param>
		/// <param name="epochUTC">ref <see cref="DateTime"> The DateTime of the state vector.</param>
		[JsonConstructorAttribute]
		public StateVector(double rx, double ry, double rz, double vx, double vy, double vz, DateTime utc, ReferenceFrame rf = ReferenceFrame.J2000) 
			: this(new Vector3D(rx, ry, rz), new Vector3D(vx, vy, vz), utc, rf) { }

		/// <summary>
		/// Instantiates a new instance of a OrbitState that uses a Cartesian coordinate system.
		/// </summary>
		/// <param name="position">ref <see cref="Vector3D"> The Cartesian position vector.</param>
		/// <param name="velocity">ref <see cref="Vector3D"> The Cartesian velocity vector.</param>
		/// <param name="epochUTC">ref <see cref="DateTime"> The DateTime of the state vector.</param>
		public StateVector(Vector3D position, Vector3D velocity, DateTime utc, ReferenceFrame rf = ReferenceFrame.J2000)
		{
			Position = position;
			Velocity = velocity;
			// Same epoch handling as Elset: milliseconds are kept, finer ticks are dropped, and
			// the Kind is forced to Utc with no conversion.
			EpochUtc = new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute, utc.Second, utc.Millisecond, new System.Globalization.GregorianCalendar(System.Globalization.GregorianCalendarTypes.USEnglish), DateTimeKind.Utc);
			ReferenceFrame = rf;
		}

		/// <summary>
		/// Transforms this structure to another reference frame.
		/// </summary>
		/// <param name="frame">Reference frame to transform to.</param>
		/// <returns>A state vector in the given frame.</returns>
		public StateVector TransformTo(ReferenceFrame frame)
		{
			// Same frame returns this unchanged, including when both sides are ITRF.
			if (frame == ReferenceFrame) return this;
			else 
			{
				MathNet.Numerics.LinearAlgebra.Matrix<double> transform;
				Vector3D pos = Position, 
				         vel = Velocity;
				DateTime time = EpochUtc;
				//If we're going to or from an Earth-centered rotational frame:
				if (frame == ReferenceFrame.ITRF ^ ReferenceFrame == ReferenceFrame.ITRF)
				{
					// Leaving ITRF: convert to J2000 first, then apply the generic matrix from
					// J2000 to the target frame.
					if (ReferenceFrame == ReferenceFrame.ITRF)
					{
						(pos, vel) = FrameConverter.ITRFToJ2000(time, pos, vel);
						transform = FrameConverter.GetTransform(ReferenceFrame.J2000, frame, time);
						pos = pos.TransformBy(transform);
						vel = vel.TransformBy(transform);
					}
					else if (frame == ReferenceFrame.ITRF)
					{
						// Entering ITRF: the order is reversed, so the generic matrix brings the
						// state to J2000 before the ITRF conversion.
						transform = FrameConverter.GetTransform(ReferenceFrame, ReferenceFrame.J2000, time);
						pos = pos.TransformBy(transform);
						vel = vel.TransformBy(transform);
						(pos, vel) = FrameConverter.J2000ToITRF(time, pos, vel);;
					}
				}
				else
				{
					//Get transform bet. 2 reference frames.
					transform = FrameConverter.GetTransform(ReferenceFrame, frame, EpochUtc);

					//Transform to new frame.
					pos = Position.TransformBy(transform);
					// The same matrix at EpochUtc rotates both position and velocity.
					vel = Velocity.TransformBy(transform);
				}
				
				//Return new Vectors.
				return new StateVector(pos, vel, time, frame);
			}
		}

		/// <summary>
		/// Converts the Cartesian State Vector to an Element Set.
		/// </summary>
		/// <param name="mu">Gravitational param of central body (default: 398600.4418).</param>
		/// <param name="frame">Reference frame of the resulting Element Set.</param>
		/// <returns></returns>
		public Elset ToElset(double mu = Constants.MuKm, ReferenceFrame frame = ReferenceFrame.J2000)
		{
			//Transform to the requested frame.
			var transform = FrameConverter.GetTransform(ReferenceFrame, frame, EpochUtc);
			// The matrix is applied directly here rather than through TransformTo.
			var pos = Position.TransformBy(transform);
			var vel = Velocity.TransformBy(transform);

			// Result order is a, e, i, RAAN, argument of periapsis, true anomaly. The angles go to
			// the degree constructor.
			double[] oe = OrbitalElementConverter.CartesianToKeplerian(pos, vel, mu);
			return new Elset(oe[0], oe[1], oe[2], oe[3], oe[4], oe[5], EpochUtc, frame);
		}

		/// <summary>
		/// Converts the Cartesian State Vector to a TLE.
		/// </summary>
		/// <returns></returns>
		public TLE ToTLE() => ToElset(frame: ReferenceFrame.TEME).ToTLE();

		/// <summary>
		/// Only position is used. It is brought to J2000 and the epoch is passed for the conversion
		/// to latitude, longitude and altitude.
		/// </summary>
		public LLA ToLLA() => FrameConverter.J2000ToLLA(Position.TransformBy(FrameConverter.GetTransform(ReferenceFrame, ReferenceFrame.J2000, EpochUtc)), EpochUtc);

		public AzElRange ToAzElRange(LLA site)
		{
			// The state is moved to ITRF so position and velocity are in the same Earth-fixed
			// frame as the site.
			var itrf = TransformTo(ReferenceFrame.ITRF);
			var pos = itrf.Position;
			var vel = itrf.Velocity;

			return FrameConverter.ITRFToAzElRange(site, pos, new Vector3D?(vel), 6378.1366, 0.081819221456);
		}

		//Member Variables
		[JsonProperty("position_km")]
		public readonly Vector3D Position;
		[JsonProperty("velocity_km/s")]
		public readonly Vector3D Velocity;
		[JsonProperty("epoch_utc")]
		public readonly DateTime EpochUtc;
		[JsonProperty("reference_frame")]
		public readonly ReferenceFrame ReferenceFrame;

		/// <summary>
		/// Creates a vector of the state vecor.
		/// </summary>
		/// <returns></returns>
		public MathNet.Numerics.LinearAlgebra.Vector<double> ToVector() => MathNet.Numerics.LinearAlgebra.Vector<double>.Build.DenseOfArray(new double[]
		{
			Position.X, Position.Y, Position.Z, Velocity.X, Velocity.Y, Velocity.Z
		});
	}
}
