/*
 * Builds an SGP4Lib satellite record from a TLE's two lines using WGS84 constants, then evaluates
 * it at minutes since the TLE epoch to give position and velocity in the TLE's frame. The
 * constructor parses the TLE and then propagates to the epoch to set BaseStateVector. A failure in
 * either step is rethrown as PropagatorExeption with the original message.
 */
using Astro.DataTypes;
using Astro.Propagation.Utils;
using Astro.Utils.Enums;
using Astro.Utils.Norad;
using MathNet.Spatial.Euclidean;
using System;

namespace Astro.Propagation
{
    /// <summary>
    /// Simplified General Perturbations 4 propagator supporting <see cref="TLE"/> updates.
    /// </summary>
    public class SGP4 : Propagator
    {
        private ElsetRec _satrec;
        private readonly SGP4Lib _sgp4Lib = new SGP4Lib();

        public SGP4(TLE tle) : base()
        {
            try
            {
                // The record written here is reused by every later Propagate call; the other three
                // out values are discarded.
                _sgp4Lib.TwoLine2RV(tle.Line1, tle.Line2, 'm', 'a', GravConstType.WGS84, out double _, out double _, out double _, out _satrec);
            }
            catch (Exception e)
            {
                throw new PropagatorExeption("Invalid TLE: " + e.Message);
            }

            TLE = tle;
            
            try
            {
                // Must follow the TLE assignment, because Propagate reads EpochUtc and
                // ReferenceFrame from it.
                BaseStateVector = Propagate(EpochUtc);
			}
            catch(Exception e)
            {
                throw new PropagatorExeption("Invalid TLE: " + e.Message + ".");
            }

        }

        public TLE TLE { get; }

        public override ReferenceFrame ReferenceFrame => TLE.ReferenceFrame;

        public override DateTime EpochUtc => TLE.Epoch;

        public override StateVector Propagate(DateTime utc)
        {
            try
            {
                // _satrec is passed by ref, so the library can change the record shared between
                // calls; time is in minutes and negative before the epoch.
                var (position, velocity) = _sgp4Lib.SGP4(ref _satrec, utc.Subtract(EpochUtc).TotalMinutes);
                Vector3D pos = new Vector3D(position[0], position[1], position[2]);
                Vector3D vel = new Vector3D(velocity[0], velocity[1], velocity[2]);
                return new StateVector(pos, vel, utc, TLE.ReferenceFrame);
            }
            catch (Exception e)
            {
                throw new PropagatorExeption("Cannot propagate TLE to desired time: " + e.Message);
            }
        }
    }
}
