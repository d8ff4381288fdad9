/*
 * Holds observations as a list kept in UTC time order, raises an event for each insert made
 * through its own Add overloads, and answers geometry questions about the three most recent
 * entries. Each insert appends, notifies subscribers, then re-sorts, so after inserts through
 * these overloads the tail of the list holds the latest observations. The density and coplanarity
 * properties reuse the angle limits that the initial orbit methods apply, so a caller can check in
 * advance which method will accept the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;

using Astro.DataTypes;
using Astro.DataTypes.Utils;

namespace Astro.OrbitDetermination
{
    /// <summary>
    /// A class that holds multiple observations that can be transformed into measurements.
    /// </summary>
    [Serializable]
    public class ObservationSet : List<Observation>
    {
        /// <summary>
        /// Raised for each inserted observation before the list is re-sorted, so a handler that
        /// reads the list may see the new item still at the end rather than in time order.
        /// </summary>
        public event Action<Observation> ObservationAdded;

        public bool IsDense => CheckIfDense();

        public bool IsCoplanar => CheckIfCoplanar();

        public bool HasAtLeastThreeObs => CheckSize();

        public void Add(params Observation[] obs)
        {
            for (int i = 0; i < obs.Length; i++) Add(obs[i]);
        }
        
        public new void Add(IEnumerable<Observation> obs) => Add(obs.ToArray());
        
        /// <summary>
        /// Hides List.Add only: a caller holding the set typed as List&lt;Observation&gt; reaches
        /// the base method, which neither raises the event nor sorts.
        /// </summary>
        public new void Add(Observation ob)
        {
            base.Add(ob);
            OnObservationAdded(ob);
            // If a subscriber throws, this sort is skipped and the new item stays appended at the
            // end.
            Sort((x, y) => x.DateTimeUtc.CompareTo(y.DateTimeUtc));
        }

        /// <summary>
        /// Returns the latest three observations (t-2,t-1,t)
        /// </summary>
        public (Observation ob1, Observation ob2, Observation ob3) GetLatestThreeObs()
        {
            CheckSize(true);
            Observation ob3 = this[IndexOf(this.Last())];
            Observation ob2 = this[IndexOf(this.Last()) - 1];
            Observation ob1 = this[IndexOf(this.Last()) - 2];
            return (ob1, ob2, ob3);
        }

        /// <summary>
        /// Checks if the observation set has at least three observations.
        /// </summary>
        protected internal bool CheckSize(bool throwError = false)
        {
            // With throwError false this is a plain test; with true, a set of fewer than three
            // throws instead of returning false.
            if (this.Count < 3)
            {
                if (throwError)
                {
                    throw new Exception("Observation set must have at least three observations to run orbit determination");
                }
                return false;
            }
            else return true;
        }

        protected virtual void OnObservationAdded(Observation ob) => ObservationAdded?.Invoke(ob);

        protected bool CheckIfCoplanar()
        {
            // Fewer than three observations count as coplanar, while CheckIfDense treats the same
            // case as not dense.
            if (!HasAtLeastThreeObs) return true;
            var (ob1, ob2, ob3) = GetLatestThreeObs();
            Vector3D r1 = ob1.Position;
            Vector3D r2 = ob2.Position;
            Vector3D r3 = ob3.Position;
            Angle theta = GetObAngles(r1, r2, r3).thcop;
            if (Math.Abs(theta.Degrees) > 1) return false;
            return true;
        }

        protected bool CheckIfDense()
        {
            if (!HasAtLeastThreeObs) return false;
            var (ob1, ob2, ob3) = GetLatestThreeObs();
            Vector3D r1 = ob1.Position;
            Vector3D r2 = ob2.Position;
            Vector3D r3 = ob3.Position;
            var (thcop, th12, th23) = GetObAngles(r1, r2, r3);
            // Dense means both adjacent gaps are at most 5°, the same limit HerrickGibbs enforces;
            // gaps of 3° and 6° fail.
            if (th12.Degrees > 5 || th23.Degrees > 5) return false;
            return true;
        }

        protected static (Angle thcop, Angle th12, Angle th23) GetObAngles(Vector3D r1, Vector3D r2, Vector3D r3)
        {
            var num1 = r2.CrossProduct(r3);
            // thcop is 90° minus the angle between r1 and the normal r2×r3, the tilt of r1 out of
            // the plane of r2 and r3. For r1=(7000,0,0), r2=(0,7000,0) and r3=(5000,5000,0), the
            // normal lies on z, the dot product is 0, acos gives 90° and thcop is 0°. If r2 is
            // parallel to r3, the normal has zero length and the ratio is NaN; comparisons with
            // NaN are false, so CheckIfCoplanar reports true.
            Angle thcop = Angle.FromDegrees(90) - Angle.FromRadians(Math.Acos(num1.DotProduct(r1) / (num1.Length * r1.Length)));
            Angle th12 = Angle.FromRadians(Math.Acos(r1.DotProduct(r2) / (r1.Length * r2.Length)));
            Angle th23 = Angle.FromRadians(Math.Acos(r2.DotProduct(r3) / (r2.Length * r3.Length)));
            return (thcop, th12, th23);
        }
    }
}
