using System;
using Astro.DataTypes;
using Astro.Utils;
using Astro.Utils.Enums;
using Astro.Utils.Parsers;

namespace Astro.Propagation.Utils
{
    /// <summary>
    /// Abstract base for all date-time propagators. This encapsulates a generic <see cref="StateVector"/> arbitrarly
    /// defined.
    /// </summary>
    public abstract class Propagator
    {
        /// <summary>
        /// Gravitational parameter
        /// </summary>
        public double Mu { get; set; } = Constants.MuKm;

        /// <summary>
        /// Propagates the date time <see cref="System.DateTime"/> into a <see cref="StateVector"/> using the 
        /// propagator dynamics.
        /// </summary>
        /// <param name="utc">The point in time UTC to retrieve the <see cref="StateVector"/></param>
        /// <returns>The computed <see cref="StateVector"/> at the given time</returns>
        public abstract StateVector Propagate(DateTime utc);

        /// <summary>
        /// Retrieves/sets the base state vector defining the state of the propagator at its initial condition
        /// </summary>
        public StateVector BaseStateVector { get; set; }

        /// <summary>
        /// Retrieves the <see cref="Elset"/> stored into this <see cref="Propagator"/>
        /// </summary>
        public Elset Elset => BaseStateVector.ToElset(Constants.MuKm, ReferenceFrame.J2000);

        /// <summary>
        /// Retrieves the UTC time of the <see cref="StateVector"/> used as a base for the propagation.
        /// </summary>
        public virtual DateTime EpochUtc => BaseStateVector.EpochUtc;

        /// <summary>
        /// Retrieves the Reference Frame of the <see cref="StateVector"/> used as a base for the propagation.
        /// </summary>
        public virtual ReferenceFrame ReferenceFrame => BaseStateVector.ReferenceFrame;

        /// <summary>
        /// Propagates the date time <see cref="System.DateTime"/> into a <see cref="StateVector"/> using the 
        /// propagator dynamics.
        /// </summary>
        /// <param name="utc">The point in time UTC to retrieve the <see cref="StateVector"/></param>
        /// <param name="frame">The <see cref="ReferenceFrame"/> to transform the <see cref="StateVector"/> into</param>
        /// <returns>The computed <see cref="StateVector"/> at the given time</returns>
        public StateVector Propagate(DateTime utc, ReferenceFrame frame) => Propagate(utc).TransformTo(frame);

        /// <summary>
        /// Creates an <see cref="Ephemeris"/> from the propagator and a given input
        /// </summary>
        /// <param name="start">Start <see cref="System.DateTime"/></param>
        /// <param name="end">End<see cref="System.DateTime"/></param>
        /// <param name="step">Step<see cref="System.TimeSpan"/></param>
        /// <param name="frame">The <see cref="ReferenceFrame"/> of the resulting <see cref="Ephemeris"/></param>
        /// <returns>The generated <see cref="Ephemeris"/></returns>
        public virtual Ephemeris CreateEphemeris(DateTime start, DateTime end, TimeSpan step, ReferenceFrame frame)
        {
            TimeUtils.CheckTimeSpan(start, end, step);
            // The ephemeris is built in the propagator's base frame; conversion to the requested
            // frame happens afterwards.
            Ephemeris ephemeris = new Ephemeris(ReferenceFrame, SolarSystem.Earth, EphemerisSource.DalvaRex);
            // A negative step walks backward down to end. end is included when a step lands
            // exactly on it. Example: 00:00 to 00:10 with a 5-minute step gives 3 points.
            for (DateTime dt = start; step < TimeSpan.Zero ? dt >= end : dt <= end; dt = dt.Add(step))
            {
                try
                {
                    // A failed propagation drops that epoch silently, so the result can have gaps
                    // or be empty with no error reaching the caller.
                    ephemeris.Add(Propagate(dt));
                }
                catch (Exception)
                {
                }
            }
            // The conversion is skipped when the requested frame equals the base frame.
            if (frame != ReferenceFrame)
            {
                Ephemeris ephemerisTrasformed = new Ephemeris(frame, SolarSystem.Earth, EphemerisSource.DalvaRex);
                // Points are copied in order, so the time order of the first pass is kept.
                for (int i = 0; i < ephemeris.Count; i++) ephemerisTrasformed.Add(ephemeris.Ephemerides[i].TransformTo(frame));
                ephemeris = ephemerisTrasformed;
            }
            return ephemeris;
        }
    }

    /// <summary>
    /// Exception thrown by the propagator in negative case.
    /// </summary>
    public class PropagatorExeption : Exception
    {
        /// <summary>
        /// Exception constructor with custom message
        /// </summary>
        /// <param name="message">Custom message</param>
        public PropagatorExeption(string message) : base(message) { }
    }
}
