using MathNet.Spatial.Units;
using Astro.Simulation.Utils.Exceptions;
using MathNet.Spatial.Euclidean;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;
using System;
using Astro.Utils.Enums;
using Astro.Conversions;

namespace Astro.Simulation.Utils
{
	/// <summary>
	/// A provider of geodetic information associated with a planet <see cref="SimObject{TParent, TChild}.Parent"/> property and its <see cref="SimObject.Parent"/> property.
	/// </summary>
    [Serializable]
	public abstract class GeodeticVectorProvider : SimObject<CelestialBodies.CelestialBody, SimObject>
    {
		public GeodeticVectorProvider(ReferenceFrame frame, DateTime utc) : base()
		{
			SetFrame(frame);
			SetTime(utc);
		}

		/// <summary>
		/// Gets the latitude angle object.
		/// </summary>
		[JsonProperty("latitude")]
		public abstract Angle Latitude { get; }

		/// <summary>
		/// Gets the longitude angle object.
		/// </summary>
		[JsonProperty("longitude")]
		public abstract Angle Longitude { get; }

		/// <summary>
		/// Gets the altitude in kilometers.
		/// </summary>
		[JsonProperty("altitude_km")]
		public abstract double Altitude { get; }

        /// <summary>
        /// With throwException false this returns false instead of throwing, so callers can test
        /// for a planet without catching.
        /// </summary>
        protected bool CheckForPlanet(bool throwException = true)
		{
			if (Parent == null)
			{
				if (throwException)
					throw new SimObjectException("This object must have a planet as its parent.");
				return false;
			}
			return true;
		}
		
		protected bool CheckForPlanetAndSun(bool throwException = true)
		{
			// Parent is tested first, so Parent.Parent is only read once a planet is attached.
			// Returns false instead of throwing when throwException is false.
			if (Parent == null || Parent.Parent == null)
			{
				if (throwException)
					throw new SimObjectException("This object must have a planet as its parent and a sun as its grandparent.");
				return false;
			}
			return true;
		}
	}
}
