using System;
using System.Collections.Generic;
using System.Linq;
using Astro.Utils.Enums;
using Astro.Utils.Parsers;

using Newtonsoft.Json;

using System.IO;

namespace Astro.DataTypes
{
	/// <summary>
	/// A series of OrbitStates used to define an orbit.
	/// </summary>
	[Serializable]
	public class Ephemeris
	{
		//Member Variables
		private readonly List<StateVector> _ephem;

		/// <summary>
		/// Creates an ephemeris of OrbitState ordered very fast. Ephemerides are assumed to be monotonically increasing and most are. 
		/// </summary>
		/// <param name="rf">Ephermeris's reference frame,</param>
		/// <param name="body">Ephermeris's central body.</param>
		/// <param name="source">Source of Ephermeris, readered by front ends.</param>
		public Ephemeris(ReferenceFrame rf, SolarSystem body, EphemerisSource source = EphemerisSource.DalvaRex)
		{
			Frame = rf;
			CentralBody = body;
			EphemerisFileSource = source;
			_ephem = new List<StateVector>();
		}

		[JsonProperty("reference_frame")]
		public ReferenceFrame Frame { get; protected internal set; }

		[JsonProperty("central_body")]
		public SolarSystem CentralBody { get; protected internal set; }

		[JsonProperty("start_time")]
		public DateTime StartTime => _ephem.Count > 0 ? _ephem.First().EpochUtc : DateTime.Now;

		[JsonProperty("stop_time")]
		public DateTime StopTime => _ephem.Count > 0 ? _ephem.Last().EpochUtc : DateTime.Now;

		[JsonProperty("source")]
		public EphemerisSource EphemerisFileSource { get; protected internal set; }

		public IReadOnlyList<StateVector> Ephemerides => _ephem;

		public int Count => _ephem.Count;

		public string Name { get; set; }

		public void TransformTo(ReferenceFrame frame)
		{
			Frame = frame;
			for (int i = 0; i < _ephem.Count; i++)
				_ephem[i] = _ephem[i].TransformTo(frame);
		}

		public static List<Ephemeris> ParseFromContents(TextReader contents, EphemerisSource source)
		{
			switch (source)
			{
				case EphemerisSource.STK:
					return new STKEphemerisParser().Parse(contents);
				case EphemerisSource.FreeFlyer:
					return new FreeFlyerEphemerisParser().Parse(contents);
				case EphemerisSource.CCSDS:
					return new CCSDSEphemerisParser().Parse(contents);
				case EphemerisSource.DalvaRex:
					throw new ArgumentException("Cannot parse DalvaRex format.");
				case EphemerisSource.Other:
					return new CCSDSEphemerisParser().Parse(contents);
				default: 
					return new CCSDSEphemerisParser().Parse(contents);
			}
		}

		public static List<Ephemeris> ParseFromContents(string contents, EphemerisSource source) =>
			ParseFromContents(new StringReader(contents), source);

		public static List<Ephemeris> ParseFromFile(string path)
		{
			//STK .e
			if (path.EndsWith(".e"))
				return ParseFromContents(File.OpenText(path), EphemerisSource.STK);
			//FreeFlyer .ffephem
			if (path.EndsWith(".ffephem"))
				return ParseFromContents(File.OpenText(path), EphemerisSource.FreeFlyer);
			//CCSDS .oem
			if (path.EndsWith(".oem"))
				return ParseFromContents(File.OpenText(path), EphemerisSource.CCSDS);
			else throw new EphemParserException("File type is not compatible with astro library ephemeris parser.");
		}

		/// <summary>
		/// Consolidates multiple ephemerides. Ephemerides must be in the same frame and timestamps must not be overlapping.
		/// </summary>
		/// <exception cref="ArgumentException">Triggers if Ephemerides are not in the same reference frame.</exception>
		/// <param name="ephems">Ephemerides to consolidate.</param>
		/// <returns>A new ephemeris that contains the elements of all consolidated ephemerides.</returns>
		public static Ephemeris Consolidate(params Ephemeris[] ephems)
		{
			Ephemeris result = new Ephemeris(ephems[0].Frame, ephems[0].CentralBody, EphemerisSource.DalvaRex);
			foreach (Ephemeris e in ephems)
			{
				if (e.Frame != result.Frame)
					throw new ArgumentException("Ephemerises must be in the same reference frame.");
				if (e.CentralBody != result.CentralBody)
					throw new ArgumentException("Ephemerises must have the same central body");
				result.Add(e.Ephemerides.ToArray());
			}
			return result;
		}

		/// <summary>
		/// Adds OrbitState objects.
		/// </summary>
		/// <param name="points">Unordered OrbitState objects.</param>
		public void Add(params StateVector[] points)
		{
			foreach (StateVector sv in points)
			{
				if (sv.ReferenceFrame != Frame)
					throw new ArgumentException("All added ephemerides must be in the correct reference frame.");
				_ephem.Add(sv);
			}
			_ephem.Sort((sv1, sv2) => sv1.EpochUtc.CompareTo(sv2.EpochUtc));
		}

		public void RemoveAll(Predicate<StateVector> f)
		{
			_ephem.RemoveAll(f);
		}

		public StateVector FindLast(Predicate<StateVector> f)
		{
			return _ephem.FindLast(f);
		}

		public StateVector Find(Predicate<StateVector> f)
		{
			return _ephem.Find(f);
		}

		public List<StateVector> FindAll(Predicate<StateVector> f)
		{
			return _ephem.FindAll(f);
		}

		/// <summary>
		/// Checks if a time lies within this ephemeris.
		/// </summary>
		/// <param name="utc">Time to check.</param>
		/// <returns>True or False depending if ephemerides exist and the time is within their range.</returns>
		public bool CheckIfInRange(DateTime utc) => _ephem.Count > 0 && utc >= StartTime && utc <= StopTime;


	}
}
