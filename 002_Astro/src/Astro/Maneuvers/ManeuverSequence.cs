using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Spatial.Euclidean;

using Astro.Utils.Enums;

namespace Astro.Maneuvers {
    /// <summary>
    /// Represents a sequence of impulsive maneuvers, each with an attached epoch 
    /// and frame.
    /// </summary>
    public class ManeuverSequence {


        /// <summary>
        /// The total change in velocity across the entire sequence (km/s).
        /// </summary>
        public double TotalDv {
            // This is the sum of the burn magnitudes, not the magnitude of their vector sum. An
            // empty sequence gives 0.
            get => _seq.Sum(x => x.DeltaV.Length);
        }

        /// <summary>
        /// The total time required to run the sequence, from beginning to end.
        /// </summary>
        public TimeSpan TotalTime {
            // This uses insertion order, because nothing here sorts by time. Last() and First()
            // throw on an empty sequence.
            get => _seq.Last().DateTimeUtc.Subtract(_seq.First().DateTimeUtc);
        }

        /// <summary>
        /// The sequence of maneuvers associated with this instance.
        /// </summary>
        public IReadOnlyList<Maneuver> Maneuvers => _seq;

        private readonly List<Maneuver> _seq = new List<Maneuver>();

        #region Public methods

        /// <summary>
        /// Adds an array of maneuvers to this sequence.
        /// </summary>
        /// <param name="maneuvers">A collection of maneuvers to add.</param>
        public void Add(params Maneuver[] maneuvers) => _seq.AddRange(maneuvers);

        /// <summary>
        /// Adds a maneuver sequence to this maneuver sequence.
        /// </summary>
        /// <param name="ms">The set of maneuvers to add to this instance.</param>
        public void Add(ManeuverSequence ms) => Add(ms.Maneuvers.ToArray());

        /// <summary>
        /// Combines maneuvers that occur at the same time.
        /// </summary>
        public void Consolidate() {
            // Only maneuvers with exactly equal DateTimeUtc are merged. Groups keep
            // first-appearance order. A lone maneuver keeps its own instance, and a merged group
            // becomes a new Maneuver whose Δv is the vector sum.
            var combined = _seq.GroupBy(m => m.DateTimeUtc)
                .Select(g => g.Count() == 1 ? g.First() : new Maneuver(g.Key, g.Select(m => m.DeltaV).Aggregate((a, b) => a + b), ReferenceFrame.J2000))
                .ToList();
            // ToList above must run before Clear. A lazy query over _seq would otherwise yield
            // nothing after clearing.
            _seq.Clear();
            _seq.AddRange(combined);
        }

        #endregion Public methods

    }


}
