using System;

namespace Astro.Maneuvers.Utils {
    /// <summary>
    /// Represents a class that can detect maneuvers in measurements of satellites.
    /// </summary>
    public abstract class ManeuverDetector {

        /// <summary>
        /// Triggers when a maneuver is detected.
        /// </summary>
        public event Action<Maneuver> ManeuverDetected;

        /// <summary>
        /// Triggers when a candidate maneuver is found.
        /// </summary>
        public event Action ManeuverCandidateDetected;

        /// <summary>
        /// Produces the event when invoked.
        /// </summary>
        protected virtual void OnManeuverCandidateFound() {
            ManeuverCandidateDetected?.Invoke();
        }

    }
}
