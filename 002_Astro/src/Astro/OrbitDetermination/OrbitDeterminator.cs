/*
 * Runs sequential orbit estimation. Observations arrive through an ObservationSet, and once at
 * least three are present, each new one triggers an unscented Kalman filter predict to its time
 * followed by an update with it. The filter's process model borrows the Propagator to move a state
 * forward, and every filter state update is written back as the propagator's base state, so the
 * propagator's epoch tracks the filter. Initial orbit determination is attempted with
 * HerrickGibbs, falling back to Gibbs, the first time the set reaches three observations, or
 * whenever a whole set of three or more is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;

using Astro.DataTypes;
using Astro.DataTypes.Utils;
using Astro.Utils.Enums;
using Astro.Numerics.StateEstimation;
using Astro.Propagation.Utils;

namespace Astro.OrbitDetermination
{
    /// <summary>
    /// A class for performing orbit determination.
    /// </summary>
    /// <typeparam name="T">Inherits the class "Observation".</typeparam>
    public class OrbitDeterminator<T> where T : Observation
    {
        private StateVector _iod;
        /// <summary>
        /// Latest filter covariance, set by the StateUpdated handler and by Predict; null until one
        /// of them runs.
        /// </summary>
        private Matrix<double> _covariance;
        private ObservationSet _obset = new ObservationSet();
        private readonly UnscentedKalmanFilter _ukf;
        private readonly Func<Vector<double>, double, Vector<double>> _ode;
        /// <summary>
        /// Stops OnObservationAdded from retrying IOD after one attempt succeeds; the ObSet setter
        /// runs IOD regardless of it.
        /// </summary>
        private bool _iodComplete = false;

        /// <summary>Accounts for random acceleration.</summary>
        public Matrix<double> ProcessNoiseCovariance { get; set; } =
            Matrix<double>.Build.DenseOfArray(new double[,]
        {
                { 1e-9,0,0 },
                { 0,1e-9,0 },
                { 0,0,1e-9 }
        });

        public OrbitDeterminator(Propagator prop)
        {
            Propagator = prop;
            _ukf = new UnscentedKalmanFilter(
                    Propagator.BaseStateVector.ToVector(),
                    null);
            // Process model: y is a six-element state at the propagator's current base epoch and t
            // is seconds from that epoch. The base state is swapped for y, propagated, then
            // restored, so the propagator is left as it was unless Propagate throws.
            _ode = (y, t) =>
            {
                StateVector b = Propagator.BaseStateVector;
                Propagator.BaseStateVector = new StateVector(y[0], y[1], y[2], y[3], y[4], y[5], b.EpochUtc, b.ReferenceFrame);
                Vector<double> next = Propagator.Propagate(b.EpochUtc.AddSeconds(t)).ToVector();
                Propagator.BaseStateVector = b;
                return next;
            };

            // connect updated state to propagator
            _ukf.StateUpdated += (state, cov, time) =>
            {
                // Each filter update moves the propagator's base state and epoch to the filter's
                // time, which is why predict steps measure dt from BaseStateVector.EpochUtc.
                Astro.Utils.Enums.ReferenceFrame frame = Propagator.ReferenceFrame;
                Propagator.BaseStateVector = new StateVector(
                                state[0], state[1], state[2],
                                state[3], state[4], state[5],
                                time, frame);
                _covariance = cov;
            };

            // trigger update when new observation added
            _obset.ObservationAdded += OnObservationAdded;
        }

        private void OnObservationAdded(Observation ob)
        {
            // With fewer than three observations, the new one is only stored; no IOD or filtering
            // happens until the third arrives.
            if(_obset.CheckSize())
            {
                // If TryIod throws, the exception escapes through ObservationSet.Add after the
                // item is appended but before the set is re-sorted.
                if (!_iodComplete) TryIod(_obset);
                // dt is the new observation's time minus the current base epoch, so an observation
                // older than that epoch gives a negative step; only the newly added observation is
                // fed to the filter.
                _ukf.Predict(_ode, ob.DateTimeUtc.Subtract(BaseStateVector.EpochUtc).TotalSeconds, ProcessNoiseCovariance);
                _ukf.Update(new Measurement[] { ob });
            }
        }

        /// <summary>
        /// Observation set.
        /// </summary>
        public ObservationSet ObSet
        {
            get { return _obset; }
            set
            {
                // Assigning a set of three or more reruns IOD and replays every observation in
                // list order through predict and update, starting from the filter's current state;
                // a smaller set is adopted without filtering.
                if(value.CheckSize())
                {
                    TryIod(value);
                    for (int i = 0; i < value.Count; i++)
                    {
                        _ukf.Predict(_ode, value[i].DateTimeUtc.Subtract(BaseStateVector.EpochUtc).TotalSeconds, ProcessNoiseCovariance);
                        _ukf.Update(new Measurement[] { value[i] });
                    }
                }
                // The handler moves to the new set only after the replay, so if IOD throws, the
                // old set stays attached.
                _obset.ObservationAdded -= OnObservationAdded;
                _obset = value;
                _obset.ObservationAdded += OnObservationAdded;
            }
        }

        public Propagator Propagator { get; }

        /// <summary>
        /// Propagator's base state vector.
        /// </summary>
        public StateVector BaseStateVector => Propagator.BaseStateVector;

        /// <summary>
        /// Orbit determination base state covariance.
        /// </summary>
        public Matrix<double> BaseStateCovariance => _covariance;

        /// <summary>
        /// central body gravitational parameter.
        /// </summary>
        protected double Mu => Propagator.Mu;

        /// <summary>
        /// Orbit determination base state reference frame.
        /// </summary>
        protected ReferenceFrame Frame => Propagator.ReferenceFrame;

        /// <summary>
        /// Estimate the state of the orbiting body at the given time using unscented transform.
        /// </summary>
        public (StateVector state, Matrix<double> cov) Predict(DateTime utc)
        {
            // Throws unless at least three observations are in the set.
            _obset.CheckSize(true);
            var (vector, covariance) = _ukf.Predict(_ode, utc.Subtract(BaseStateVector.EpochUtc).TotalSeconds, ProcessNoiseCovariance);
            // the filter now stands at utc: keep the propagator's base state with it
            Propagator.BaseStateVector = new StateVector(vector[0],vector[1],
                    vector[2],vector[3],vector[4],vector[5],
                    utc, Frame);
            _covariance = covariance;
            return (Propagator.BaseStateVector, covariance);
        }

        /// <summary>Add new observations.</summary>
        public void AddObs(params T[] obs) => _obset.Add(obs);
        /// <summary>Add new observations.</summary>
        public void AddObs(IEnumerable<T> obs) => AddObs(obs.ToArray());

        private void TryIod(ObservationSet obset)
        {
            try
            {
                // HerrickGibbs is tried first. Any exception, including its sparse or non-coplanar
                // rejection, falls through to Gibbs, and if Gibbs also throws, both errors are
                // replaced by a generic Exception.
                _iod = IOD.HerrickGibbs(obset, Mu);
                _iodComplete = true;
            }
            catch
            {
                try
                {
                    _iod = IOD.Gibbs(obset, Mu);
                    _iodComplete = true;
                }
                catch
                {
                    throw new Exception("Initial orbit determination failed.");
                }
            }
        }
    }
}
