/*
 * Watches an ObservationSet and raises a maneuver candidate when new observations no longer fit
 * one orbit. Once the set holds at least three observations, each new one triggers a coplanarity
 * test and an initial orbit fit, Herrick-Gibbs when the set is dense and Gibbs otherwise. A
 * non-coplanar set or a failed fit flags a candidate. OnManeuverCandidateFound raises
 * _obsSinceAnomaly, which makes the next two observations be skipped before testing resumes.
 */
using System;
using Astro.DataTypes;
using Astro.Maneuvers.Utils;
using Astro.OrbitDetermination;
using Astro.Utils;


namespace Astro.Maneuvers
{
    [Obsolete]
    public class ObservationManueverDetector : ManeuverDetector
    {
        /// <summary>
        /// The last successful orbit fit; replaced whenever the coplanar-branch fit succeeds.
        /// </summary>
        StateVector _lastIod;

        /// <summary>
        /// 0 means no recent candidate, 1 and 2 mean observations are being skipped, and above 2 an
        /// extra fit is tried first.
        /// </summary>
        int _obsSinceAnomaly = 0;

        public ObservationManueverDetector(ObservationSet obset)
        {
            ObservationSet = obset;

            ObservationSet.ObservationAdded += OnObservationAdded;


        }

        public ObservationSet ObservationSet { get; }

        protected virtual void OnObservationAdded(Observation ob)
        {
            if (ObservationSet.Count < 3)
                return;

            // Trace: a candidate sets the counter to 1, and the next two observations raise it to
            // 2 and 3 and return.
            if (_obsSinceAnomaly > 0 && _obsSinceAnomaly < 3)
            {
                _obsSinceAnomaly++;
                return;
            }
            else
            {
                StateVector sv;
                // The counter only goes back to 0 when this fit throws; after a successful fit it
                // stays above 2, so every later observation runs this fit again.
                if (_obsSinceAnomaly > 2)
                {
                    try
                    {
                        if (ObservationSet.IsDense)
                            sv = IOD.HerrickGibbs(ObservationSet, Constants.MuKm);
                        else 
                            sv = IOD.Gibbs(ObservationSet, Constants.MuKm) ;

                    }
                    catch (Exception)
                    {
                        _obsSinceAnomaly = 0;
                        return;
                    }
                }

                bool maneuverFlag = false;

                if (!ObservationSet.IsCoplanar)
                    maneuverFlag = true;
                else
                {
                    try
                    {
                        if (ObservationSet.IsDense)
                            _lastIod = IOD.HerrickGibbs(ObservationSet, Constants.MuKm);
                        else 
                            _lastIod = IOD.Gibbs(ObservationSet, Constants.MuKm);

                    }
                    catch (Exception)
                    {
                        maneuverFlag = true;

                    }
                }

                if (maneuverFlag)
                    OnManeuverCandidateFound();



            }


        }

        protected override void OnManeuverCandidateFound()
        {
            base.OnManeuverCandidateFound();
            // This increment starts the skip sequence checked in OnObservationAdded.
            _obsSinceAnomaly++;
        }

    }


}
