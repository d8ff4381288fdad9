using System;
using System.Collections.Generic;
using System.Linq;
using Astro.DataTypes;
using Astro.Propagation.Utils;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using Astro.Numerics;
using MathNet.Spatial.Euclidean;

namespace Astro.Propagation
{
    /// <inheritdoc/>
    /// <summary>
    /// A SatellitePropagator object, which provides interpolation on external ephemerides.
    /// </summary>
    public class EphemerisPropagator : Propagator
    {
        #region Public Constructors

        /// <inheritdoc/>
        /// <summary>
        /// Instanciates an EphemerisPropagator
        /// </summary>
        public EphemerisPropagator(Ephemeris ephem)
        {
            SetEphemeris(ephem);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The ephemeris which this propagator will propagate from.
        /// </summary>
        public Ephemeris Ephemeris { get; protected set; }

        /// <inheritdoc/>
        public override ReferenceFrame ReferenceFrame => Ephemeris.Frame;

        /// <inheritdoc/>
        public override DateTime EpochUtc => Ephemeris.StartTime;

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// The interpolating spline for the ephemeris.
        /// </summary>
        protected MatrixSpline EphemSpline { get; private set; }

        #endregion Protected Properties

        #region Private Fields

        private bool _useSpline;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Sets the Ephemeris property with an external ephemeris
        /// </summary>
        /// <param name="ephem"></param>
        public void SetEphemeris(Ephemeris ephem)
        {
            Ephemeris = ephem;
            // An empty ephemeris returns here, before BaseStateVector or the spline is set.
            if (Ephemeris.Count == 0) return;
            // A spline needs more than three points; with three or fewer, Propagate interpolates
            // linearly.
            _useSpline = Ephemeris.Count > 3;

            List<(DateTime, Matrix<double>)> ephemMatrix = new List<(DateTime, Matrix<double>)>();
            DateTime time;
            DateTime previous = Ephemeris.Ephemerides[0].EpochUtc;
            Matrix<double> value;
            for (int i = 0; i < Ephemeris.Count; i++)
            {
                time = Ephemeris.Ephemerides[i].EpochUtc;
                var difference = previous - time;
                difference = difference.Duration();
                // A gap of more than five minutes between consecutive epochs turns the spline off
                // for the whole ephemeris, in either time order, so Propagate falls back to linear
                // segments.
                if (difference.TotalMinutes > 5)
                {
                    _useSpline = false;
                    ephemMatrix = null;
                    break;
                }
                // Each state becomes a single-column matrix, and Propagate reads rows 0 to 5 back
                // in the same order.
                value = Matrix<double>.Build.DenseOfColumnVectors(new[]
                {
                    Ephemeris.Ephemerides[i].ToVector()
                });
                ephemMatrix.Add((
                    time,
                    value
                ));
                previous = time;
            }

            if (_useSpline)
                EphemSpline = new MatrixSpline(ephemMatrix);

            BaseStateVector = Ephemeris.Ephemerides[0];
        }
        /// <summary>
        /// Gets the state vector at a given time through interpolations on the external ephemeris.
        /// </summary>
        /// <param name="utc"></param>
        /// <returns></returns>
        public override StateVector Propagate(DateTime utc)
        {
            // Return no-data if the time is clearly outside the ephemeris span.
            if (utc > Ephemeris.StopTime.AddSeconds(1) || 
                utc < Ephemeris.StartTime.AddSeconds(-1))
            {
                // Times up to one second outside the span still interpolate; beyond that the
                // caller gets NaN vectors rather than an exception.
                return new StateVector(Vector3D.NaN, Vector3D.NaN, utc, ReferenceFrame);
            }

            // If the ephem span is large enough, use splines to output smooth
            // state vectors. Otherwise use linear segments
            if (_useSpline)
            {
                var rVector = EphemSpline.Interpolate(utc);
                return new StateVector(
                    rVector[0, 0],
                    rVector[1, 0],
                    rVector[2, 0],
                    rVector[3, 0],
                    rVector[4, 0],
                    rVector[5, 0],
                    utc, ReferenceFrame
                );
            }
            var before =
                Ephemeris.FindLast(sv => sv.EpochUtc <= utc);
            var next =
                Ephemeris.Find(sv => sv.EpochUtc > utc);
            // Whenever next is not later than utc, the earlier state's position and velocity are
            // held and only the time changes.
            if (next.EpochUtc <= utc)
                return new StateVector(before.Position, before.Velocity, utc, ReferenceFrame);

            var t1 = before.EpochUtc;
            var t2 = next.EpochUtc;
            var timeDelta = t2.Subtract(t1).TotalSeconds;
            var elapsedSeconds = utc.Subtract(t1).TotalSeconds; //"between-ness"
            // For example, t1 = 0 s, t2 = 60 s and utc = 15 s give 0.25, a quarter of the way from
            // before to next.
            var weightedBetweenness = elapsedSeconds / timeDelta;

            var f1 = (next.Position - before.Position).ScaleBy(weightedBetweenness);
            // Velocity is interpolated on its own, not derived from the interpolated positions.
            var f2 = (next.Velocity - before.Velocity).ScaleBy(weightedBetweenness);

            return new StateVector(
                before.Position + f1,
                before.Velocity + f2,
                utc, ReferenceFrame
            );
        }

        /// <inheritdoc/>
        /// <summary>
        /// Extends Propagator.CreateEphemeris by throwing an ArgumentException if start/end are
        /// outside the Ephemeris in this propagator.
        /// </summary>
        public override Ephemeris CreateEphemeris(DateTime start, DateTime end, TimeSpan step,
            ReferenceFrame frame)
        {
            // This is stricter than Propagate, which allows a one-second margin at each end.
            if (start < Ephemeris.StartTime || end > Ephemeris.StopTime)
                throw new ArgumentException(
                    "Start and end times must be within the base ephemeris of this propagator.");
            return base.CreateEphemeris(start, end, step, frame);
        }

        #endregion Public Methods
    }
}
