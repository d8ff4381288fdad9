using Astro.Conversions;
using Astro.DataTypes;
using Astro.Simulation.Utils;
using Astro.Utils;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Astro.Simulation
{
	/// <summary>
	/// Site fixed on the parent body's surface. Its ITRF position comes from LLA and its ITRF
	/// velocity is zero, so every other frame is reached by rotating the stored ITRF vector.
	/// </summary>
	[Serializable]
	public class GroundSite : GeodeticVectorProvider
	{
		/// <inheritdoc/>
		[JsonProperty("data_origin")]
		public readonly DataOrigin DataOrigin;

		/// <summary>
		/// The latitude, longitude, and altitude of the object relative to its parent body.
		/// </summary>
        [JsonIgnore]
		public readonly LLA LLA;

		/// <summary>
		/// Sites coordinate transform matrix from SEZ to ECEF.
		/// </summary>
		private readonly Matrix<double> _sez2ecef;

		/// <summary>
		/// Sites coordinate transform matrix from ECEF to SEZ
		/// </summary>
		private readonly Matrix<double> _ecef2sez;

		/// <summary>
		/// Creates a new instance of a ground site.
		/// </summary>
		/// <param name="latLonAlt">Site location</param>
		public GroundSite(LLA latLonAlt) : base(ReferenceFrame.ITRF, DateTime.UtcNow)
		{
			DataOrigin = DataOrigin.LLA;
			LLA = latLonAlt;
			// Default ellipsoid used until a parent is attached. OnParentAdded recomputes this
			// from the parent's radius and eccentricity, and OnParentRemoved restores these
			// values.
			PositionITRF = FrameConverter.LLAToECEF(LLA, 6378.137, 0.081819221456);
			VelocityITRF = SimObject.Zero;

			// Defaults accept every azimuth, the sky from the horizon to zenith, and ranges from 0
			// to 1,000,000 (compared against RangeKm).
			MinAzimuth = Angle.FromDegrees(0);
			MaxAzimuth = Angle.FromDegrees(360);
			MinElevation = Angle.FromDegrees(0);
			MaxElevation = Angle.FromDegrees(90);
			MinRange = 0;
			MaxRange = 1000000;

			// The local basis vectors below are derived from this matrix, so it must be built
			// first.
			_sez2ecef = FrameConverter.SEZToECEF(LLA);
			_ecef2sez = _sez2ecef.Inverse();

			// SEZ axes are x = south, y = east, z = zenith. Transforming each unit axis gives that
			// direction in ECEF.
			Vector3D a = new Vector3D(1, 0, 0);
			a = a.TransformBy(_sez2ecef);
			South = a.Normalize();
			North = South.Negate();

			a = new Vector3D(0, 1, 0);
			a = a.TransformBy(_sez2ecef);
			East = a.Normalize();
			West = East.Negate();

			a = new Vector3D(0, 0, 1);
			a = a.TransformBy(_sez2ecef);
			Zenith = a.Normalize();
			Nadir = Zenith.Negate();
		}

		/// <summary>
		/// Creates a new instance of a ground site.
		/// </summary>
		/// <param name="latDeg">Latitude in degrees</param>
		/// <param name="lonDeg">Longitude in degrees</param>
		/// <param name="altKm">Altitude in kilometers</param>
		public GroundSite(double latDeg, double lonDeg, double altKm) : this(new LLA(latDeg, lonDeg, altKm)) { }

		/// <summary>
		/// Creates a new instance of a ground site.
		/// </summary>
		/// <param name="latDeg">Latitude in degrees</param>
		/// <param name="lonDeg">Longitude in degrees</param>
		public GroundSite(double latDeg, double lonDeg) : this(new LLA(latDeg, lonDeg, 0)) { }

		/// <summary>
		/// The sites lowest elevation angle in view.
		/// </summary>
		[JsonProperty("minimum_elevation")]
		public Angle MinElevation { get; set; }

		/// <summary>
		/// The sites highest elevation angle in view.
		/// </summary>
		[JsonProperty("maximum_elevation")]
		public Angle MaxElevation { get; set; }

		/// <summary>
		/// The sites smallest azimuth angle in view.
		/// </summary>
		[JsonProperty("minimum_azimuth")]
		public Angle MinAzimuth { get; set; }

		/// <summary>
		/// The sites largest azimith angle in view
		/// </summary>
		[JsonProperty("maximum_azimuth")]
		public Angle MaxAzimuth { get; set; }

		/// <summary>
		/// The sites minimum range in view.
		/// </summary>
		[JsonProperty("minimum_range")]
		public double MinRange { get; set; }

		/// <summary>
		/// The sites maximum range in view
		/// </summary>
		[JsonProperty("maximum_range")]
		public double MaxRange { get; set; }

        /// <inheritdoc/>
        public override Angle Latitude
        {
            get => LLA.Latitude;
        }

        /// <inheritdoc/>
        public override Angle Longitude
        {
            get => LLA.Longitude;
        }

        /// <inheritdoc/>
        public override double Altitude
        {
            get => LLA.AltitudeKm;
        }

		/// <summary>
		/// A unit vector pointing north from the ground site (in ECEF).
		/// </summary>
		[JsonIgnore]
		public UnitVector3D North { get; }

		/// <summary>
		/// A unit vector pointing south from the ground site (in ECEF).
		/// </summary>
		[JsonIgnore]
		public UnitVector3D South { get; }

		/// <summary>
		/// A unit vector pointing east from the ground site (in ECEF).
		/// </summary>
		[JsonIgnore]
		public UnitVector3D East { get; }

		/// <summary>
		/// A unit vector pointing west from the ground site (in ECEF).
		/// </summary>
		[JsonIgnore]
		public UnitVector3D West { get; }

		/// <summary>
		/// A unit vector pointing straight up from the ground site (in ECEF).
		/// </summary>
		[JsonIgnore]
		public UnitVector3D Zenith { get; }

		/// <summary>
		/// A unit vector pointing straight down from the ground site (in ECEF).
		/// </summary>
		[JsonIgnore]
		public UnitVector3D Nadir { get; }

        /// <summary>
        /// The position of the object in the International Terrestrial Reference Frame at the current time.
        /// </summary>
        [JsonIgnore]
        internal Vector3D PositionITRF { get; private set; }

        /// <summary>
        /// The velocity of the object in the International Terrestrial Reference Frame at the current time.
        /// </summary>
        [JsonIgnore]
        internal Vector3D VelocityITRF { get; }

		/// <summary>
		/// Determines whether a SimObject is in the field of view given its look angles from the ground site.
		/// </summary>
		/// <param name="azelr">The look angles from the site to the SimObject</param>
		/// <returns>True if the SimObject is in the site's field of view.</returns>
		public bool IsInFieldOfView(AzElRange azelr)
		{
			bool isWithinAzimuthRange;
			// Min > Max means the window wraps through 0°. Both comparisons cannot hold at once
			// then, so XOR acts as OR. For example, with Min 300° and Max 60°, azimuth 350° and
			// 30° pass but 180° fails. All bounds are inclusive.
			if (MinAzimuth > MaxAzimuth)
				isWithinAzimuthRange = azelr.Azimuth >= MinAzimuth ^ azelr.Azimuth <= MaxAzimuth;
			else
				isWithinAzimuthRange = azelr.Azimuth >= MinAzimuth && azelr.Azimuth <= MaxAzimuth;

			return isWithinAzimuthRange && azelr.Elevation >= MinElevation && azelr.Elevation <= MaxElevation && azelr.RangeKm >= MinRange && azelr.RangeKm <= MaxRange;
		}

		/// <summary>
		/// Gets the look angles from the GroundSite to a SimObject (azimuth, elevation, and range).
		/// </summary>
		/// <param name="obj">SimObject</param>
		/// <param name="utc">Date and time in UTC</param>
		/// <returns>Look angles struct</returns>
		public AzElRange GetLookAngles(SimObject obj, DateTime utc)
		{
			Vector3D r_ITRF = obj.GetPosition(utc, ReferenceFrame.ITRF);
			Vector3D v_ITRF = obj.GetVelocity(utc, ReferenceFrame.ITRF);
			// Without a parent, a fixed default ellipsoid is used.
			return FrameConverter.ITRFToAzElRange(LLA, r_ITRF, v_ITRF, Parent?.EquatorialRadius ?? 6378.1366, Parent?.EllipsoidEccentricity ?? 0.081819221456);
		}

		/// <summary>
		/// Gets the visibility and look angles of a SimObject as seen from a GroundSite.
		/// </summary>
		/// <param name="sat">SimObject</param>
		/// <param name="utc">Date and time in UTC</param>
		/// <returns>Visibilty and look angles</returns>
		public (Visibility, AzElRange) GetVisibility(Satellite sat, DateTime utc)
		{
			// Needs a parent and a grandparent. Parent.Parent is used as the sun below.
			CheckForPlanetAndSun();

			Visibility visibility;
			var azelr = GetLookAngles(sat, utc);
			if (IsInFieldOfView(azelr))
			{
				Vector3D sunVec = Parent.Parent.GetPosition(utc, ReferenceFrame.ITRF);
				// The sun is on the site's side of the body. This is reported as VisibleRadarSun
				// without checking whether the satellite is lit.
				if (sunVec.DotProduct(PositionITRF) > 0)
					visibility = Visibility.VisibleRadarSun;
				else
				{
					Vector3D satPos = sat.GetPosition(utc, ReferenceFrame.ITRF);
					// Asin limits sep to [0°, 90°].
					Angle sep = Angle.FromRadians(System.Math.Asin(sunVec.CrossProduct(satPos).Length / sunVec.Length / satPos.Length));
					// Cos(sep - 90°) equals sin(sep), so this is the perpendicular distance from
					// the body–sun line. For example, |r| = 7000 km and sep = 30° give 3500 km.
					double distanceFromSunLine = satPos.Length * System.Math.Cos(sep.Radians - Math.PI / 2);
					// Cylindrical shadow of radius EquatorialRadius. The satellite is lit if it is
					// on the sun side or outside the cylinder; otherwise it is in shadow and only
					// radar-visible.
					if (satPos.DotProduct(sunVec) > 0 || distanceFromSunLine > Parent.EquatorialRadius)
						visibility = Visibility.VisibleOptical;
					else
						visibility = Visibility.VisibleRadarNight;
				}
			}
			else
				visibility = Visibility.NotVisible;

			return (visibility, azelr);
		}

		/// <summary>
		/// Computes the times when one or more satellites will be visible from a ground stations's location.
		/// </summary>
		/// <param name="start">Start time in UTC</param>
		/// <param name="end">End time in UTC</param>
		/// <param name="step">Time step to check for overpasses. Step must be greater than zero.</param>
		/// <param name="sats">List of satellites</param>
		/// <returns>List of times of overpasses in ascending order</returns>
		public List<Overpass> GetOverpasses(DateTime start, DateTime end, TimeSpan step, params Satellite[] sats)
		{
			CheckForPlanetAndSun();
			TimeUtils.CheckTimeSpan(start, end, step);
			List<Overpass> overpasses = new List<Overpass>();

			(Visibility, AzElRange) visibility;
			// visible and count carry across satellites. While visible is true, overpasses[count]
			// is the pass currently open, because count advances exactly once per closed pass.
			bool visible = false;
			int count = 0;
			foreach (var t in sats)
			{
				// The end time is inclusive.
				for (DateTime t2 = start; t2 <= end; t2 = t2.Add(step))
				{
					// Any failure stops scanning this satellite. An open pass is closed at the
					// failing time, and the loop moves on to the next satellite.
					try { visibility = GetVisibility(t, t2); } catch (Exception) { if (visible) { overpasses[count].LOS = t2; count++; } visible = false; break; }

					if (visibility.Item1 != Visibility.NotVisible && !visible)
					{
						visible = true;
						// LOS starts one step ahead and is pushed forward at each visible sample.
						// The opening sample also falls through and is recorded below.
						overpasses.Add(new Overpass(this, t) { AOS = t2, LOS = t2.Add(step) });
					}

					if (visibility.Item1 == Visibility.NotVisible && visible)
					{
						visible = false;
						// LOS is the first sample found not visible, and that sample is not
						// recorded.
						overpasses[count].LOS = t2;
						count++;
						continue;
					}

					if(visible)
					{
						overpasses[count].LookAngles.Add((t2, visibility.Item2));
						overpasses[count].Visibilities.Add((t2, visibility.Item1));
						overpasses[count].LOS = t2.Add(step);
					}
				}

				// A pass still open at the end of the scan is clipped to end.
				if (visible && overpasses.Count > 0)
				{
					overpasses[overpasses.Count - 1].LOS = end;
					count++;
				}
				// Reset so the next satellite starts with no open pass.
				visible = false;
			}
			// Passes are grouped by satellite in argument order, and each group is ascending by
			// AOS.
			return overpasses;
		}

		/// <summary>
		/// Gets a state vector a satellite would have after a launch on J2000 frame.
		/// </summary>
		/// <param name="launchTimeUtc">Time in UTC for launch</param>
		/// <param name="azimuthDeg">Launch azimuth in degrees</param>
		/// <param name="orbitAltitudeKm">Circular orbit altitude in kilometers</param>
		/// <param name="frame">Frame to generate the launch in (J2000 recommended)</param>
		/// <returns>A state vector representing the satellite's launch in the specified frame.</returns>
		/// <exception cref="ArgumentException">Orbit altitude cannot be less than 0.</exception>
		public StateVector GenerateLaunchNominal(DateTime launchTimeUtc, double azimuthDeg, double orbitAltitudeKm, ReferenceFrame frame = ReferenceFrame.J2000)
		{
			Angle az = MathUtils.WrapOneRevUnsigned(Angle.FromDegrees(azimuthDeg));
			return GenerateLaunchNominal(launchTimeUtc, az, orbitAltitudeKm, frame);
		}

		/// <summary>
		/// Gets a state vector a satellite would have after a launch on J2000 frame.
		/// </summary>
		/// <param name="launchTimeUtc">Time in UTC for launch</param>
		/// <param name="azimuth">Launch azimuth</param>
		/// <param name="orbitAltitudeKm">Circular orbit altitude in kilometers</param>
		/// <param name="frame">Frame to generate the launch in (J2000 recommended)</param>
		/// <returns>A state vector representing the satellite's launch in the specified frame.</returns>
		/// <exception cref="ArgumentException">Orbit altitude cannot be less than 0.</exception>
		public StateVector GenerateLaunchNominal(DateTime launchTimeUtc, Angle azimuth, double orbitAltitudeKm, ReferenceFrame frame = ReferenceFrame.J2000)
		{
			// Zero altitude is accepted.
			if (orbitAltitudeKm < 0)
				throw new ArgumentException("Altitude cannot be less than zero.");

			CheckForPlanet();
			// The launch is always built in J2000. The requested frame is applied only at the end.
			var transform = GetFrameTransform(ReferenceFrame.ITRF, ReferenceFrame.J2000, launchTimeUtc);
			UnitVector3D north = North.TransformBy(transform).Normalize();
			UnitVector3D nadir = Nadir.TransformBy(transform).Normalize();
			// Radial scaling of the site position. The resulting radius is |site|·(alt + R)/R, so
			// a site at the equator at 0 km with alt 500 km gives 6878.137 km. Sites closer to the
			// centre end up slightly lower.
			Vector3D pos = GetPosition(launchTimeUtc, ReferenceFrame.J2000).ScaleBy((orbitAltitudeKm + Parent.EquatorialRadius) / Parent.EquatorialRadius);
			// Horizontal direction obtained by turning north about nadir by the azimuth. Speed is
			// circular, sqrt(Mu/r): r = 6878 km and Mu = 398600 km³/s² give about 7.61 km/s.
			Vector3D vel = north.Rotate(nadir, azimuth).ScaleBy(Math.Sqrt(Parent.Mu / pos.Length));
			return new StateVector(pos, vel, launchTimeUtc, ReferenceFrame.J2000).TransformTo(frame);
		}

		/// <summary>
		/// Gets the dawn and dusk launch times for a Sun Syncronous Orbit.
		/// </summary>
		/// <param name="altKm">Orbit altitude</param>
		/// <param name="start">Start time</param>
		/// <param name="end">End time</param>
		/// <returns>List of dawn and dusk times.</returns>
		/// <exception cref="ArgumentException">end - start must be a positive value</exception>
		/// <exception cref="ArgumentException">Semimajor axis must not exceed 12352 and altitude must not be less than 50.</exception>
		public List<DateTime> GetSunSyncDawnDuskLaunchTimes(double altKm, DateTime start, DateTime end)
		{
			// Must precede the next line, which reads Parent.
			CheckForPlanetAndSun();
			double semimajor = altKm + Parent.EquatorialRadius;
			TimeUtils.CheckTimeSpan(start, end);

			if (semimajor > 12352)
				throw new ArgumentException("Altitude is too high.");

			if (altKm < 50)
				throw new ArgumentException("Altitude is too low.");

			Angle inclination = OrbitUtils.GetSunSyncInclination(semimajor);
			// Used as radians per second, since the quotient below is passed to FromSeconds. For
			// example, π/2 rad at 7.292e-5 rad/s is about 21541 s, or about 5.98 h.
			Angle precessionRate = Parent.SpinRate;
			Angle azimuth = OrbitUtils.GetAzimuth(inclination, Latitude);
			Vector3D sunVec = Parent.Parent.GetPosition(start, ReferenceFrame.J2000);
			// Body spin axis expressed in J2000. The angle below is measured about it.
			UnitVector3D lineOfNodes = UnitVector3D.ZAxis.TransformBy(GetFrameTransform(ReferenceFrame.ITRF, ReferenceFrame.J2000, start)).Normalize();
			StateVector prelim = GenerateLaunchNominal(start, azimuth, altKm, ReferenceFrame.J2000);
			Vector3D h = OrbitUtils.GetAngularMomentum(prelim.Position, prelim.Velocity);
			// Angle from the trial orbit normal to the sun direction at start. Wrapping to a half
			// revolution puts the first launch within half a spin of start.
			Angle angleFromSunVector = MathUtils.WrapHalfRevUnsigned(h.SignedAngleTo(sunVec, lineOfNodes));
			TimeSpan firstAppear = TimeSpan.FromSeconds(angleFromSunVector.Radians / precessionRate.Radians);
			DateTime prelimLaunch = start + firstAppear;
			List<DateTime> launches = new List<DateTime>();
			while (prelimLaunch <= end)
			{
				launches.Add(prelimLaunch);
				// The orbit normal and the sun line align twice per rotation. The sun direction is
				// held at its value at start.
				prelimLaunch += TimeSpan.FromHours(12);
			}
			return launches;
		}

		/// <summary>
		/// Gets the noon and midnight launch times fora Sun Syncronous Orbit
		/// </summary>
		/// <param name="altKm">Orbit altitude</param>
		/// <param name="start">Start time</param>
		/// <param name="end">End time</param>
		/// <returns>List of noon and midnight times</returns>
		public List<DateTime> GetSunSyncNoonMidnightLaunchTimes(double altKm, DateTime start, DateTime end)
		{
			List<DateTime> duskDawn = GetSunSyncDawnDuskLaunchTimes(altKm, start, end);
			List<DateTime> doubledUp = new List<DateTime>();
			if (duskDawn.Count > 0)
			{
				// The slot 6 h before the first dawn/dusk time can still fall after start.
				// Out-of-range times are removed by the filter below. For example, 03:00 and 15:00
				// yield 21:00 (previous day), 09:00 and 21:00.
				doubledUp.Add(duskDawn[0].AddHours(-6));
				for (int i = 0; i < duskDawn.Count; i++)
				{
					doubledUp.Add(duskDawn[i].AddHours(6));
				}
			}
			return doubledUp.Where(t => t >= start && t <= end).ToList();
		}

		/// <summary>
		/// Gets the times of sunrise and sunset in UTC for the SimObject.
		/// </summary>
		/// <param name="days">Particular days for which to calculate sunrise and sunset</param>
		public List<(SunRiseSet riseset, DateTime time)> GetSunRiseSunSetTimes(params DateTime[] days)
		{
			CheckForPlanetAndSun();
			List<(SunRiseSet, DateTime)> times = new List<(SunRiseSet, DateTime)>();
			// Days are deduplicated by UT1 date, so repeated dates give one pair. No days gives an
			// empty list.
			HashSet<double> uniqueDays = new HashSet<double>();

			foreach (var t in days)
			{
				DateTime ut1 = t.UTCToUT1();
				double day = ut1.Date.DateTimeToJulian() + 1;
				if (uniqueDays.Contains(day))
					continue;

				uniqueDays.Add(day);
				// First guesses at 0.25 and 0.75 day, shifted by longitude where 360° is one day.
				// A longitude of 90° moves the guess 0.25 day earlier.
				double jdRiseUtc = day + 0.25 - Longitude.Degrees / 360;
				double jdSetUtc = day + 0.75 - Longitude.Degrees / 360;

				// Julian centuries from the J2000 epoch.
				double t1 = (jdRiseUtc - 2451545) / 36525;
				double t2 = (jdSetUtc - 2451545) / 36525;

				DateTime pre1 = jdRiseUtc.JulianToDateTime();
				DateTime pre2 = jdSetUtc.JulianToDateTime();

				// Computed once at the rise guess and reused for sunset. It serves as the zenith
				// angle in the hour-angle formula.
				Angle sep = GetPosition(pre1, ReferenceFrame.J2000).AngleTo(Parent.Parent.GetPosition(pre1, ReferenceFrame.J2000));
				Angle meanLong = Angle.FromDegrees(280.4606184 + (36000.77005361 * t1) % 360);
				Angle meanAnomaly = Angle.FromDegrees(357.5291092 + (35999.05034 * t1) % 360);
				Angle eclipLong = meanLong + Angle.FromDegrees((1.914666471 * Math.Sin(meanAnomaly.Radians)) + (0.019994643 * Math.Sin(2 * meanAnomaly.Radians)));
				Angle eclipObliq = Angle.FromDegrees(23.439291 - (0.0130042 * t1) % 360);
				Angle rightAscen = Angle.FromRadians(Math.Atan(Math.Cos(eclipObliq.Radians) * Math.Tan(eclipLong.Radians)));
				Angle declin = Angle.FromRadians(Math.Asin(Math.Sin(eclipObliq.Radians) * Math.Sin(eclipLong.Radians)));
				// Acos returns NaN when the ratio leaves [-1, 1]. The NaN then carries into the
				// time computed from it.
				Angle hourAngle = MathUtils.WrapOneRevUnsigned(Angle.FromRadians(Math.Acos((Math.Cos(sep.Radians) - Math.Sin(declin.Radians) * Math.Sin(Latitude.Radians)) / (Math.Cos(declin.Radians) * Math.Cos(Latitude.Radians)))));
				Angle negativeAngle = MathUtils.WrapOneRevUnsigned(Angle.FromDegrees(360) - hourAngle);
				Angle gmst = TimeConverter.GetGMST(jdRiseUtc) - Angle.FromDegrees(90);
				Angle rise = MathUtils.WrapOneRevUnsigned(negativeAngle + rightAscen - gmst);

				meanLong = Angle.FromDegrees(280.4606184 + (36000.77005361 * t2) % 360);
				meanAnomaly = Angle.FromDegrees(357.5291092 + (35999.05034 * t2) % 360);
				eclipLong = meanLong + Angle.FromDegrees((1.914666471 * Math.Sin(meanAnomaly.Radians)) + (0.019994643 * Math.Sin(2 * meanAnomaly.Radians)));
				eclipObliq = Angle.FromDegrees(23.439291 - (0.0130042 * t2) % 360);
				rightAscen = Angle.FromRadians(Math.Atan(Math.Cos(eclipObliq.Radians) * Math.Tan(eclipLong.Radians)));
				declin = Angle.FromRadians(Math.Asin(Math.Sin(eclipObliq.Radians) * Math.Sin(eclipLong.Radians)));
				hourAngle = MathUtils.WrapOneRevUnsigned(Angle.FromRadians(Math.Acos((Math.Cos(sep.Radians) - Math.Sin(declin.Radians) * Math.Sin(Latitude.Radians)) / (Math.Cos(declin.Radians) * Math.Cos(Latitude.Radians)))));
				negativeAngle = MathUtils.WrapOneRevUnsigned(Angle.FromDegrees(360) - hourAngle);
				gmst = TimeConverter.GetGMST(jdSetUtc) + Angle.FromDegrees(90);
				Angle set = MathUtils.WrapOneRevUnsigned(hourAngle + rightAscen - gmst);

				// Angles are turned into seconds after midnight of t's calendar date, where 360°
				// is 86400 s. For example, 90° becomes 06:00.
				times.Add((SunRiseSet.Sunrise, t.Date.AddSeconds(rise.Degrees / 360 * 86400)));
				times.Add((SunRiseSet.Sunset, t.Date.AddSeconds(set.Degrees / 360 * 86400)));
			}
			// Sorted by time across all days, so the order of days does not matter.
			return times.OrderBy(t => t.Item2).ToList();
		}

		/// <inheritdoc />
		public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame)
		{
			return frame == ReferenceFrame.ITRF ? PositionITRF : PositionITRF.TransformBy(GetFrameTransform(ReferenceFrame.ITRF, frame, utc));
        }

		/// <inheritdoc />
		public override Vector3D GetVelocity(DateTime utc, ReferenceFrame frame)
		{
			// Outside ITRF this is a one-second backward difference, giving position units per
			// second.
			return frame == ReferenceFrame.ITRF ? VelocityITRF : GetPosition(utc, frame) - GetPosition(utc.AddSeconds(-1), frame);
        }

        /// <inheritdoc />
        protected override void OnParentAdded(SimObject parent)
        {
			base.OnParentAdded(parent);
			// Recomputed from the attached body's ellipsoid. LLA and the basis vectors stay
			// unchanged.
			PositionITRF = FrameConverter.LLAToECEF(LLA, Parent.EquatorialRadius, Parent.EllipsoidEccentricity);
        }

        /// <inheritdoc />
        protected override void OnParentRemoved(SimObject parent)
        {
			base.OnParentRemoved(parent);
			// Same default ellipsoid as the constructor.
			PositionITRF = FrameConverter.LLAToECEF(LLA, 6378.137, 0.081819221456);
        }
    }
}
