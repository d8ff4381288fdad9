using Astro.Conversions;
using Astro.DataTypes.Utils;
using Astro.Utils.Enums;
using Astro.Utils.Norad;
using MathNet.Spatial.Units;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Astro.Utils;

namespace Astro.DataTypes
{
	/// <summary>
	/// Represents a Two-Line element object.
	/// </summary>
	[Serializable]
	public readonly struct TLE
	{
		/// <summary>
		/// Initalizes a TLE object.
		/// </summary>
		/// <param name="name">The identifier chosen by the user for the orbiting object.</param>
		/// <param name="line1">Line 1 of the two-line element.</param>
		/// <param name="line2">Line 2 of the two-line element.</param>
		public TLE(string line1, string line2, string name = null)
		{
			//Check TLE validity -- use catch to return code for general readability
			try
			{
				// Validity check by running the SGP4 parser. Its outputs are discarded. Any
				// exception becomes an ArgumentException carrying only the message.
				new SGP4Lib().TwoLine2RV(line1, line2, 'm', 'a', GravConstType.WGS84, out _, out _, out _, out _);
			}
			catch (Exception e) { throw new ArgumentException("Invalid TLE format: " + e.Message); }

			//Get groups for lines 1 and 2.
			Regex regex1 = new Regex(@"1\s([A-Z,a-z,0-9]{5})(.)\s(.{8})\s(\d{2})(\d{3}\.\d{8})\s(.)(.{9})\s(.)(.{5})(.{2})\s(.)(.{5})(.{2})\s.\s(.{4}).");
			// Fields are read by fixed-width groups. If a line fails to match, every group value
			// is empty and the parses below throw FormatException.
			Regex regex2 = new Regex(@"2\s([A-Z,a-z,0-9]{5})\s(.{3}.\d{4})\s(.{3}.\d{4})\s(\d{7})\s(.{3}.\d{4})\s(.{3}.\d{4})\s(.{2}.\d{8})(.{5}).{1}");
			GroupCollection gcTLELine1 = regex1.Match(line1).Groups;
			GroupCollection gcTLELine2 = regex2.Match(line2).Groups;

			Name = name ?? string.Empty;
			Line1 = line1;
			SatNo = gcTLELine1[1].Value;
			IntlDesignator = gcTLELine1[3].Value;

			//Get Epoch
			int yearEpoch = int.Parse((int.Parse(gcTLELine1[4].Value) >= 57 && int.Parse(gcTLELine1[4].Value) < 100 ? "19" : "20") + gcTLELine1[4].Value);
			// A two-digit year of 57 to 99 maps to 19xx and 00 to 56 maps to 20xx, so "98" becomes
			// 1998 and "24" becomes 2024. Day 1.5 is January 1 at 12:00, hence the minus one.
			Epoch = new DateTime(yearEpoch, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(double.Parse(gcTLELine1[5].Value) - 1);

			// The sign is a separate one-character group in front of the value.
			DMeanMotion = gcTLELine1[6].Value == "-" ? -double.Parse(gcTLELine1[7].Value) : double.Parse(gcTLELine1[7].Value);

			//Mantissas of the DDMeanMotion and BStar have an assumed decimal at beginning.
			DDMeanMotion = gcTLELine1[8].Value == "-" ? -double.Parse("." + gcTLELine1[9].Value) * Math.Pow(10, int.Parse(gcTLELine1[10].Value))
													 : double.Parse("." + gcTLELine1[9].Value) * Math.Pow(10, int.Parse(gcTLELine1[10].Value));
			// The exponent group includes its sign. For example, mantissa "12345" with exponent
			// "-4" gives 0.12345e-4, which is 1.2345e-5.
			BStar = gcTLELine1[11].Value == "-" ? -double.Parse("." + gcTLELine1[12].Value) * Math.Pow(10, int.Parse(gcTLELine1[13].Value))
											   : double.Parse("." + gcTLELine1[12].Value) * Math.Pow(10, int.Parse(gcTLELine1[13].Value));

			Line2 = line2;
			Inclination = Angle.FromDegrees(double.Parse(gcTLELine2[2].Value));
			RAAN = Angle.FromDegrees(double.Parse(gcTLELine2[3].Value));
			// For example, "0001234" becomes 0.0001234.
			Eccentricity = double.Parse("." + gcTLELine2[4].Value); //7 digits, assumed decimal at beginning
			ArgPeri = Angle.FromDegrees(double.Parse(gcTLELine2[5].Value));
			MeanAnom = Angle.FromDegrees(double.Parse(gcTLELine2[6].Value));
			MeanMotionRevDay = double.Parse(gcTLELine2[7].Value);
			RevNumAtEpoch = int.Parse(gcTLELine2[8].Value);
			//Calculate Period
			Period = OrbitUtils.GetPeriod(OrbitUtils.GetSemiMajorAxis(Angle.FromRadians(MeanMotionRevDay * 2* Math.PI / 86400), Constants.MuKm), Constants.MuKm);
		}

		//Get information from TLE
		[JsonProperty("orbital_regimes")]
		public List<OrbitalRegime> OrbitalRegimes => OrbitUtils.DetermineRegimes(ToElset(), Constants.MuKm, 6378.1366);
		
		/// <summary>
		/// The reference frame of the TLE.
		/// </summary>
		[JsonIgnore]
		public ReferenceFrame ReferenceFrame => ReferenceFrame.TEME;

		/// <summary>
		/// Creates an Element Set object from the TLE.
		/// </summary>
		/// <returns>An Element Set.</returns>
		public Elset ToElset()
		{
			// Converts rev/day to rad/s. For example, 15 rev/day × 2π / 86400 ≈ 0.001091 rad/s.
			double interval = MeanMotionRevDay * (2 * Math.PI) / (24 * 60 * 60);
			// The TLE stores mean anomaly, so true anomaly is solved from it. The result is tagged
			// TEME.
			return new Elset(
				semiMajorAxis: OrbitUtils.GetSemiMajorAxis(Angle.FromRadians(interval), Constants.MuKm),
				eccentricity: Eccentricity,
				inclination: Inclination.Degrees,
				raan: RAAN.Degrees,
				argPeri: ArgPeri.Degrees,
				trueAnom: OrbitUtils.GetTrueAnomaly(Eccentricity, MeanAnom).Degrees,
				utc: Epoch,
				rf: ReferenceFrame.TEME);
		}

		/// <summary>
		/// Converts this record to a Cartesian State.
		/// </summary>
		/// <returns>A state vector.</returns>
		public StateVector ToStateVector() => ToElset().ToStateVector();

		/// <summary>
		/// Only name, line1, line2, epoch and orbital_regimes are written. On reading, the single
		/// constructor reparses the lines and rebuilds every other field.
		/// </summary>
		[JsonProperty("name")]
		public readonly string Name;
		[JsonProperty("line1")]
		public readonly string Line1;
		[JsonProperty("line2")]
		public readonly string Line2;
		[JsonIgnore]
		public readonly string SatNo;
		[JsonIgnore]
		public readonly string IntlDesignator;
		[JsonProperty("epoch_utc")]
		public readonly DateTime Epoch;
		[JsonIgnore]
		public readonly double DMeanMotion;
		[JsonIgnore]
		public readonly double DDMeanMotion;
		[JsonIgnore]
		public readonly double BStar;
		[JsonIgnore]
		public readonly double MeanMotionRevDay;
		[JsonIgnore]
		public readonly double Eccentricity;
		[JsonIgnore]
		public readonly Angle Inclination;
		[JsonIgnore]
		public readonly Angle RAAN;
		[JsonIgnore]
		public readonly Angle ArgPeri;
		[JsonIgnore]
		public readonly Angle MeanAnom;
		[JsonIgnore]
		public readonly int RevNumAtEpoch;
		[JsonIgnore]
		public readonly TimeSpan Period;
	}
}
