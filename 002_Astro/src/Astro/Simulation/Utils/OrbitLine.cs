/*
 * Keeps a cached ephemeris of the parent satellite's path in a chosen frame. For elliptical or
 * circular orbits it covers about one period centred on the given time; otherwise it covers one
 * day on each side. Update samples the parent's base propagator every Step, rotates each state
 * into this frame, and extends a usable cache at either end instead of rebuilding it. Time updates
 * drive Update when the satellite uses an orbit line, and position and velocity queries go
 * straight to the parent.
 */
using Astro.DataTypes;
using Astro.Propagation;
using MathNet.Spatial.Euclidean;
using System;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using Astro.Utils.Parsers;

namespace Astro.Simulation.Utils
{
    public class OrbitLine : SimObject<Satellite>
    {
        public OrbitLine(ReferenceFrame frame, TimeSpan step) : base()
        {
            ReferenceFrame = frame;
            Step = step;

            // Starts with an empty Earth-centred cache; OnParentAdded keeps it if present.
            CachePropagator = new EphemerisPropagator(new Ephemeris(ReferenceFrame, SolarSystem.Earth, EphemerisSource.DalvaRex));
        }

        #region Public Properties

        public TimeSpan Step { get; set; }

        public ReferenceFrame ReferenceFrame { get; set; }

        public DateTime StartTime { get => CachePropagator.Ephemeris.StartTime; }

        public DateTime StopTime { get => CachePropagator.Ephemeris.StopTime; }

        public EphemerisPropagator CachePropagator { get; private set; }

        public Ephemeris Ephemeris { get => CachePropagator?.Ephemeris; }
        #endregion

        #region Public Methods

        public void Update(DateTime utc)
        {
            // Nothing is sampled without a parent, without a base propagator, or when the parent
            // already propagates from an ephemeris.
            if (Parent == null || Parent.BasePropagator is EphemerisPropagator || Parent.BasePropagator == null)
                return;

            bool circEll = Parent.ConicSection == ConicSectionType.Elliptical || Parent.ConicSection == ConicSectionType.Circular;

            // For example, a 90 min period gives a window of utc ±45 min.
            DateTime start = utc.Add(circEll ?
                new TimeSpan(-Parent.Period.Ticks / 2) : -TimeSpan.FromDays(1));
            DateTime stop = utc.Add(circEll ?
                new TimeSpan(Parent.Period.Ticks / 2) : TimeSpan.FromDays(1));

            // A side is refilled only when it reaches more than one Step past the cached span.
            bool updateForward = stop > StopTime + Step;
            bool updateBackward = start < StartTime - Step;

            // Also refills when the cache is empty or its frame differs from ReferenceFrame.
            if (!updateForward && !updateBackward && Ephemeris.Count > 0 && Ephemeris.Frame == ReferenceFrame)
                return;

            // An empty cache, or one in another frame, is replaced by a new ephemeris centred on
            // the satellite's parent body, or Earth if there is none.
            Ephemeris ephem = Ephemeris != null && Ephemeris.Frame == ReferenceFrame && Ephemeris.Count != 0 ?
                Ephemeris : new Ephemeris(ReferenceFrame, Parent?.Parent?.Name ?? SolarSystem.Earth, EphemerisSource.DalvaRex);

            // Samples outside the new window are dropped first, so the cache follows the moving
            // window.
            ephem.RemoveAll(x => x.EpochUtc < start || x.EpochUtc > stop);

            DateTime index;

            if (ephem.Count == 0)
            {
                index = start;
            }
            else 
            {
                // The backward fill starts one Step before the cached start and walks back until
                // it passes start - Step.
                index = StartTime - Step;

                while (index >= start - Step)
                {
                    StateVector sv = Parent.BasePropagator.Propagate(index);
                    // Each sample is rotated at its own time, using the interpolation handler when
                    // the time is in its range.
                    Matrix<double> transform = GetFrameTransform(Parent.BasePropagator.ReferenceFrame, this.ReferenceFrame, index);
                    Vector3D pos = sv.Position.TransformBy(transform);
                    Vector3D vel = sv.Velocity.TransformBy(transform);
                    ephem.Add(new StateVector(pos, vel, index, this.ReferenceFrame));

                    index -= Step;
                }

                // The forward fill resumes one Step after the cached stop.
                index = StopTime + Step;
            }

            // Runs one Step past stop so the window end is covered; an empty cache is filled from
            // start all the way through.
            while (index <= stop + Step)
            {
                StateVector sv = Parent.BasePropagator.Propagate(index);
                Matrix<double> transform = GetFrameTransform(Parent.BasePropagator.ReferenceFrame, this.ReferenceFrame, index);
                Vector3D pos = sv.Position.TransformBy(transform);
                Vector3D vel = sv.Velocity.TransformBy(transform);
                ephem.Add(new StateVector(pos, vel, index, this.ReferenceFrame));

                index += Step;
            }

            // The finished ephemeris is handed to the cache propagator only after both fills.
            CachePropagator.SetEphemeris(ephem);
        }

        /// <summary>
        /// Replaces the cache with a supplied ephemeris without sampling.
        /// </summary>
        public void Update(Ephemeris ephem) => CachePropagator.SetEphemeris(ephem);

        public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame) => Parent.GetPosition(utc, frame);

        public override Vector3D GetVelocity(DateTime utc, ReferenceFrame frame) => Parent.GetVelocity(utc, frame);

        #endregion

        #region Protected Methods

        protected override void OnTimeUpdated(DateTime utc)
        {
            // Update runs before the base handling, which stores the time and raises TimeUpdated.
            if (Parent.UseOrbitLine && !(Parent?.BasePropagator is EphemerisPropagator))
                Update(utc);

            base.OnTimeUpdated(utc);
        }

        protected override void OnParentAdded(SimObject parent)
        {
            // An existing cache is kept; a new one is made only after OnParentRemoved cleared it,
            // centred on the satellite's parent body or Earth.
            CachePropagator = CachePropagator ?? 
                new EphemerisPropagator(new Ephemeris(ReferenceFrame, (parent.Parent as CelestialBodies.CelestialBody)?.Name ?? SolarSystem.Earth, EphemerisSource.DalvaRex));

            base.OnParentAdded(parent);
        }

        protected override void OnParentRemoved(SimObject parent)
        {
            // With no cache, Ephemeris returns null until a parent is added again.
            CachePropagator = null;
            base.OnParentRemoved(parent);
        }

        #endregion
    }
}
