using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;

using Astro.Utils;
using Astro.Utils.Enums;
using Astro.Conversions;
using Astro.DataTypes;
using Astro.Propagation;
using Astro.Propagation.ForceModels;
using Astro.Propagation.Utils;
using Astro.CelestialBodies;
using Astro.CelestialBodies.SolarSystem;
using Astro.Simulation.Utils;
using Astro.Simulation.Utils.Exceptions;
using FrameConverter = Astro.Conversions.FrameConverter;

namespace Astro.Simulation
{
    /// <summary>
    /// A satellite object
    /// </summary>
    [Serializable]
    public class Satellite : GeodeticVectorProvider
    {
        #region Public Fields

        /// <summary>
        /// Time between subsequent points in OrbitLine
        /// </summary>
        public static TimeSpan DefaultOrbitLineStep = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Origin of the satellite data
        /// </summary>
        [JsonProperty("data_origin")]
        public readonly DataOrigin DataOrigin;

        /// <summary>
        /// Base propagator
        /// </summary>
        [JsonIgnore]

        public readonly Propagator BasePropagator;

        /// <summary>
        /// Working orbit line object for display
        /// </summary>
        [JsonIgnore]

        public OrbitLine OrbitLine { get; private set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Changed only through ToggleOrbitLine. When it is false, OrbitLine is null.
        /// </summary>
        private bool _useOrbitLine = false;

        /// <summary>
        /// Changed only through ToggleNumericalPropagator. It survives parent removal even though
        /// the propagator itself is dropped.
        /// </summary>
        private bool _useNumericalPropagator = false;

        #endregion

        #region Public Properties

        [JsonIgnore]
        public bool UseOrbitLine
        {
            get => _useOrbitLine;
        }

        [JsonIgnore]
        public bool UseNumericalPropagator
        {
            get => _useNumericalPropagator;
        }

        /// <summary>
        /// Null until enabled, and cleared whenever the parent is removed.
        /// </summary>
        [JsonIgnore]
        public NumericalPropagator NumericalPropagator { get; set; }

        /// <summary>
        /// With no parent, Earth's gravitational parameter from Constants is used.
        /// </summary>
        [JsonProperty("mu_gravitational_parameter_km3_s2")]
        public double Mu => Parent?.Mu ?? Constants.MuKm;

        [JsonProperty("semi_major_axis_km")]
        public double SemiMajorAxisKm => SimElset.SemiMajorAxisKm;

        [JsonProperty("eccentricity")]
        public double Eccentricity => SimElset.Eccentricity;

        [JsonProperty("inclination")]
        public Angle Inclination => SimElset.Inclination;

        [JsonProperty("raan")]
        public Angle RAAN => SimElset.RAAN;

        [JsonProperty("arg_periapsis")]
        public Angle ArgOfPeriapsis => SimElset.ArgOfPeriapsis;

        [JsonProperty("true_anom")]
        public Angle TrueAnom => SimElset.TrueAnom;

        [JsonProperty("mean_anom")]
        public Angle MeanAnom => SimElset.MeanAnom;

        [JsonProperty("eccentric_anom")]
        public Angle EccAnom => SimElset.EccAnom;

        [JsonProperty("mean_motion_per_s")]
        public Angle MeanMotion => OrbitUtils.GetMeanMotion(SemiMajorAxisKm, Mu);

        [JsonProperty("mean_motion_rev_day")]
        public double MeanMotionRevDay => OrbitUtils.GetMeanMotionRevDay(SemiMajorAxisKm, Mu);

        [JsonProperty("period")]
        public TimeSpan Period => OrbitUtils.GetPeriod(SemiMajorAxisKm, Mu);

        /// <summary>
        /// Non-elliptical conics have no closed period, so all four timing properties return
        /// TimeSpan.MaxValue for them.
        /// </summary>
        [JsonProperty("time_until_apoapsis")]
        public TimeSpan TimeUntilApoapsis => ConicSection != ConicSectionType.Elliptical && ConicSection != ConicSectionType.Circular ? TimeSpan.MaxValue : OrbitUtils.GetTimeUntilApoapsis(SimElset, Mu);

        [JsonProperty("time_until_periapsis")]
        public TimeSpan TimeUntilPeriapsis => ConicSection != ConicSectionType.Elliptical && ConicSection != ConicSectionType.Circular ? TimeSpan.MaxValue : OrbitUtils.GetTimeUntilPeriapsis(SimElset, Mu);

        /// <summary>
        /// Time since apoapsis is the period minus the time until apoapsis, and Duration() keeps it
        /// non-negative. For example, a 90-minute period with 30 minutes to apoapsis gives 60
        /// minutes.
        /// </summary>
        [JsonProperty("time_since_apoapsis")]
        public TimeSpan TimeSinceApoapsis => ConicSection != ConicSectionType.Elliptical && ConicSection != ConicSectionType.Circular ? TimeSpan.MaxValue : (Period - OrbitUtils.GetTimeUntilApoapsis(SimElset, Mu)).Duration();

        [JsonProperty("time_since_periapsis")]
        public TimeSpan TimeSincePeriapsis => ConicSection != ConicSectionType.Elliptical && ConicSection != ConicSectionType.Circular ? TimeSpan.MaxValue : (Period - OrbitUtils.GetTimeUntilPeriapsis(SimElset, Mu)).Duration();

        [JsonIgnore]
        public bool IsSunSync => OrbitUtils.IsSunSync(SemiMajorAxisKm, Eccentricity, Inclination);

        /// <summary>
        /// 6378.1366 km is the equatorial radius used when there is no parent body.
        /// </summary>
        [JsonIgnore]
        public Angle NodalPrecessionRate => OrbitUtils.GetNodalPrecessionRate(SemiMajorAxisKm, Eccentricity, Inclination, Parent?.EquatorialRadius ?? 6378.1366, Mu);

        /// <summary>
        /// Drift compares the current longitude with the longitude one day ahead. If an ephemeris
        /// does not cover that day, the drift is reported as zero instead of extrapolating.
        /// </summary>
        [JsonIgnore]
        public Angle LonDriftRate => BasePropagator is EphemerisPropagator e && e.Ephemeris.CheckIfInRange(SimTimeUtc.AddDays(1)) == false ? Angle.FromDegrees(0) : OrbitUtils.GetLonDriftRate(Longitude, BasePropagator.Propagate(SimTimeUtc.AddDays(1)).ToLLA().Longitude);

        /// <summary>
        /// When there is no parent, a new Sun and Earth are used as the light source and the
        /// occulting body.
        /// </summary>
        [JsonIgnore]
        public ShadowType ShadowType => OrbitUtils.GetEclipseType(SimStateVector, Parent?.Parent ?? new Sun(), Parent ?? new Earth());

        [JsonProperty("orbital_regimes")]
        public List<OrbitalRegime> OrbitalRegimes => OrbitUtils.DetermineRegimes(SimElset, Mu, Parent?.EquatorialRadius ?? 6378.1366);

        [JsonProperty("conic_section_type")]
        public ConicSectionType ConicSection => OrbitUtils.GetConicSection(SemiMajorAxisKm, Eccentricity);

        public override Angle Latitude => Lla.Latitude;

        public override Angle Longitude => Lla.Longitude;

        public override double Altitude => Lla.AltitudeKm;

        /// <summary>
        /// Returns a state vector of the satellite at the current <see cref="SimTimeUtc"/>, propagated using the base propagator.
        /// </summary>
        public StateVector SimStateVector { get; private set; }

        /// <summary>
        /// Returns an elset of the satellite at the current <see cref="SimTimeUtc"/>. Angles returned are in relation to J2000.
        /// </summary>
        public Elset SimElset { get; private set; }

        /// <summary>
        /// Geodetic latitude, longitude and altitude of the satellite
        /// </summary>
        protected LLA Lla => FrameConverter.ECEFToLLA(GetPosition(SimTimeUtc, ReferenceFrame.ITRF), Parent?.EquatorialRadius ?? 6378.1366, Parent?.EllipsoidEccentricity ?? 0.081819221456);

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initialize and earth satellite using a propagator.
        /// </summary>
        public Satellite(Propagator prop) : base(prop.ReferenceFrame, prop.EpochUtc)
        {
            // The chained constructors run this body first and then overwrite DataOrigin with
            // their own origin, so Propagator remains only when this constructor is called
            // directly.
            DataOrigin = DataOrigin.Propagator;
            BasePropagator = prop;
            SimStateVector = prop.BaseStateVector;
            // The initial elset always uses Constants.MuKm in J2000, even though the Mu property
            // follows Parent's value when a parent exists.
            SimElset = SimStateVector.ToElset(Constants.MuKm, ReferenceFrame.J2000);
        }

        /// <summary>
        /// Initialize an earth satellite using a TLE.
        /// </summary>
        public Satellite(TLE tle) : this(new SGP4(tle)) => DataOrigin = DataOrigin.TLE;

        /// <summary>
        /// Initialize an earth satellite using a state vector.
        /// </summary>
        public Satellite(StateVector sv) : this(new BallisticPropagator(sv)) => DataOrigin = DataOrigin.StateVector;

        /// <summary>
        /// Initialize an earth satellite using an elset.
        /// </summary>
        public Satellite(Elset elset) : this(elset.ToStateVector(Constants.MuKm)) => DataOrigin = DataOrigin.Elset;

        /// <summary>
        /// Initialize an earth satellite using an ephemeris.
        /// </summary>
        public Satellite(Ephemeris ephem) : this(new EphemerisPropagator(ephem)) => DataOrigin = DataOrigin.Ephemeris;

        #endregion

        #region Public Methods

        /// <summary>
        /// Get RIC state between this satellite (primary) and another.
        /// </summary>
        /// <param name="sat">Other satellite (secondary).</param>
        /// <param name="utc">UTC time.</param>
        /// <returns>RIC state vector</returns>
        public (Vector3D RelativePosition, Vector3D RelativeVelocity) GetRIC(Satellite sat, DateTime utc)
            => (GetRIC(sat.SimPosition, SimFrame, utc), GetRIC(sat.SimVelocity, SimFrame, utc, true));

        /// <summary>
        /// Get the RIC difference between a target state vector and the primary's.
        /// </summary>
        /// <returns>RIC position vector of target.</returns>
        public Vector3D GetRIC(Vector3D targetVector, ReferenceFrame targetFrame, DateTime utc, bool isVelocity = false)
        {
            // Convert target vector to J2000
            Vector3D targetJ2K = targetVector.TransformBy(GetFrameTransform(targetFrame, ReferenceFrame.J2000, utc));

            // Primary state
            StateVector primarySvJ2K = new StateVector(GetPosition(utc, ReferenceFrame.J2000), GetVelocity(utc, ReferenceFrame.J2000), utc, ReferenceFrame.J2000);

            // RIC relative position = (vehicle 1 absolute position - vehicle 0 absolute position) in RIC
            //                       = (vehicle 1 absolute position - vehicle 0 absolute position) * inverted matrix C
            // The RIC coordinate system is defined using the primary satellite
            Matrix<double> C = OrbitUtils.GetCartesianToRSW(primarySvJ2K);

            // Using position or velocity?
            var primaryJ2K = isVelocity ? GetVelocity(utc, ReferenceFrame.J2000) : GetPosition(utc, ReferenceFrame.J2000);

            // C is linear, so transforming each vector before subtracting gives the same result as
            // transforming the difference. The result is the target relative to the primary,
            // expressed in the primary's RSW axes.
            return targetJ2K.TransformBy(C) - primaryJ2K.TransformBy(C);
        }

        /// <summary>
        /// Get the overpasses of this satellite.
        /// </summary>
        /// <param name="start">Start time for the search.</param>
        /// <param name="end">End time for the search.</param>
        /// <param name="step">Time between each check.</param>
        /// <param name="sites">Ground sites to examine.</param>
        public List<Overpass> GetOverpasses(DateTime start, DateTime end, TimeSpan step, params GroundSite[] sites)
        {
            var overpasses = new List<Overpass>();
            // Results are grouped site by site in the order the sites are passed. No sites gives
            // an empty list.
            foreach(var site in sites) overpasses.AddRange(site.GetOverpasses(start, end, step, this));
            return overpasses;
        }

        /// <summary>
        /// Get the conjunctions of this satellite with others. All others must be in the same simulation as this satellite.
        /// </summary>
        /// <param name="start">Start time for the search.</param>
        /// <param name="end">End time for the search.</param>
        /// <param name="step">Time between each check.</param>
        /// <param name="others">Other satellites to examine.</param>
        /// <returns>List of conjunctions</returns>
        public List<Conjunction> GetConjunctions(DateTime start, DateTime end, TimeSpan step, double conjunctionThresholdKm, params Satellite[] others)
        {
            TimeUtils.CheckTimeSpan(start, end, step);

            // To account for bounce
            if (end.Subtract(start).TotalMinutes < 30)
                throw new ArgumentException("Conjunction check timespan must be greater than 30 minutes.");

            // Checks
            if (Parent == null) throw new SimObjectException("Cannot use this method if satellite is not in a simulation.");

            // If the frame interpolation does not reach the start time
            if (start > SimInterpHandler.End) SimInterpHandler.UpdateFocusTime(start.Add(new TimeSpan((end.Subtract(start).Ticks / 2L))));

            var cjns = new List<Conjunction>();

            // Conjunction state
            bool isCjn = false;
            // MaxValue makes sure the first sample always sets poca, toca and the states at toca.
            double poca = double.MaxValue;
            DateTime toca = start, cjnStart = start, cjnEnd = end;
            // These are placeholders until the first sample replaces them. They are only read when
            // a conjunction is saved, which always happens after at least one sample.
            StateVector primaryStateAtToca = SimStateVector, secondaryStateAtToca = SimStateVector;

            Satellite pSat;
            // Attempt to propagate primary sat
            try
            {
                // If the primary cannot be propagated, the whole search fails. A secondary that
                // fails is only skipped.
                pSat = GetConjunctions_GetSat(this);
            }
            catch (Exception e)
            {
                // The original exception is replaced, and only its message is kept in the new
                // text.
                throw new ArgumentException("Primary satellite cannot be propagated through the entire timespan: " + e.Message);
            }
            
            // Iterate through other sats
            foreach(var sat in others)
            {
                // Reset conjunction state
                GetConjunctions_ResetConjunctionState();

                // Check sat
                if (CheckIfSelf(sat, true) || CheckIfSameSatNo(sat, true)) continue;

                // Attempt to propagate other satellite - catch if cannot
                Satellite secSat;
                try
                {
                    secSat = GetConjunctions_GetSat(sat);
                }
                catch(Exception)
                {
                    // A secondary that cannot be loaded contributes no conjunctions and does not
                    // stop the other secondaries.
                    continue;
                }

                // Iterate through time
                for (DateTime currentTime = start; currentTime <= end; currentTime = currentTime.Add(step))
                {
                    StateVector pStateAtTime, sStateAtTime;
                    // Catch exception of other satellite not existing at that time
                    try
                    {
                        pStateAtTime = pSat.BasePropagator.Propagate(currentTime);
                        sStateAtTime = secSat.BasePropagator.Propagate(currentTime);
                    }
                    catch
                    {
                        // The first time either satellite fails to propagate, the time scan for
                        // this secondary ends. Any conjunction still open at that point is closed
                        // below with end as its end time.
                        break;
                    }

                    // Calculate distance
                    Vector3D pPosAtTime = pStateAtTime.Position;
                    Vector3D sPosAtTime = sStateAtTime.Position;
                    double distanceKm = (pPosAtTime - sPosAtTime).Length;

                    // Begin conjunction mode
                    if (distanceKm <= conjunctionThresholdKm && !isCjn)
                    {
                        isCjn = true;
                        // The start is the first sampled time inside the threshold, so the true
                        // crossing can be up to one step earlier.
                        cjnStart = pStateAtTime.EpochUtc;
                    }

                    // POCA
                    if (distanceKm < poca)
                    {
                        // The minimum is tracked on every sample since the last reset. A saved
                        // conjunction always has at least one sample within the threshold, so its
                        // POCA is within the threshold as well.
                        poca = distanceKm;
                        toca = pStateAtTime.EpochUtc;
                        primaryStateAtToca = pStateAtTime;
                        secondaryStateAtToca = sStateAtTime;
                    }

                    // End of conjunction
                    if (distanceKm > conjunctionThresholdKm && isCjn)
                    {
                        // The end is the first sample back outside the threshold, not the last one
                        // inside it.
                        cjnEnd = pStateAtTime.EpochUtc;
                        GetConjunctions_AddConjunction(secSat);
                        // After the reset, a later approach by the same secondary is recorded as a
                        // separate conjunction.
                        GetConjunctions_ResetConjunctionState();
                    }
                }

                // Check if there is an ongoing conjunction at the end of the timeframe
                if (poca < conjunctionThresholdKm && isCjn)
                {
                    // A conjunction still open when the scan stops gets end as its end time, even
                    // if the scan stopped early because propagation failed.
                    cjnEnd = end;
                    GetConjunctions_AddConjunction(secSat);
                    GetConjunctions_ResetConjunctionState();
                }
            }

            // The local functions below are declared after the return, which C# allows. They
            // capture and change the loop's state variables.
            return cjns;

            #region Local Functions

            // Reset everything
            void GetConjunctions_ResetConjunctionState()
            {
                isCjn = false;
                poca = double.MaxValue;
                toca = start;
                cjnStart = start;
                cjnEnd = end;
                primaryStateAtToca = SimStateVector;
                secondaryStateAtToca = SimStateVector;
            }
            
            // Save conjunction
            void GetConjunctions_AddConjunction(Satellite secondary) => cjns.Add(new Conjunction()
            {
                PrimarySat = this,
                SecondarySat = secondary,
                ThresholdKm = conjunctionThresholdKm,
                POCA = poca,
                TOCA = toca,
                ConjunctionStartTime = cjnStart,
                ConjunctionEndTime = cjnEnd,
                PrimaryStateAtTOCA = primaryStateAtToca,
                SecondaryStateAtTOCA = secondaryStateAtToca
            });

            // Load sat
            Satellite GetConjunctions_GetSat(Satellite sat)
            {
                // Steps under five minutes go through a five-minute ephemeris first, so later
                // per-step Propagate calls read from that ephemeris rather than the satellite's
                // own propagator. Steps of five minutes or more use the satellite unchanged.
                if (step.TotalMinutes < 5)
                {
                    sat = new Satellite(GetConjunctions_GetEphem(sat));
                }
                return sat;
            }

            // Get an ephemeris for a sat
            Ephemeris GetConjunctions_GetEphem(Satellite sat)
            {
                // The ephemeris takes the base propagator's frame so the states added to it below
                // need no conversion.
                var ephem = new Ephemeris(sat.BasePropagator.ReferenceFrame, SolarSystem.Earth, Astro.Utils.Parsers.EphemerisSource.DalvaRex);

                var states = new List<StateVector>();
                // Samples fall every five minutes from start and the last is never after end. For
                // a 32-minute window this gives samples at 0, 5, …, 30 minutes (7 states), and
                // nothing at the final 2 minutes.
                for(DateTime time = start; time <= end; time = time.Add(TimeSpan.FromMinutes(5)))
                {
                    var state = sat.BasePropagator.Propagate(time);

                    // Convert positions and velocities
                    var pos = state.Position.TransformBy(GetFrameTransform(state.ReferenceFrame, SimFrame, time));
                    var vel = state.Velocity.TransformBy(GetFrameTransform(state.ReferenceFrame, SimFrame, time));

                    // The stored state keeps the base propagator's own frame, which matches the
                    // frame the ephemeris was created with.
                    states.Add(state);
                }
                ephem.Add(states.ToArray());
                return ephem;
            }

            #endregion
        }

        /// <summary>
        /// Get the conjunctions of this satellite.
        /// </summary>
        /// <param name="start">Start time for the search.</param>
        /// <param name="end">End time for the search.</param>
        /// <param name="step">Time between each check.</param>
        /// <param name="others">Other satellites to examine.</param>
        /// <returns>List of conjunctions</returns>
        public List<Conjunction> GetConjunctions(DateTime start, DateTime end, TimeSpan step, double conjunctionThresholdKm, IEnumerable<Satellite> others) => GetConjunctions(start, end, step, conjunctionThresholdKm, others.ToArray());
        
        /// <summary>
        /// Enable the OrbitLine. Disabling sets it to null.
        /// </summary>
        /// <param name="on">On or off.</param>
        public void ToggleOrbitLine(bool on)
        {
            // Turn on
            if (on)
            {
                // Don't need to do anything if already using orbit line
                if (_useOrbitLine) return;

                // The flag is set before the line is built, and the line is registered as a hidden
                // child only after it has been filled from an ephemeris when one is available.
                _useOrbitLine = true;
                OrbitLine = OrbitLine ?? new OrbitLine(SimFrame, DefaultOrbitLineStep);

                // Check if possible to update it
                if (BasePropagator is EphemerisPropagator e) OrbitLine.Update(e.Ephemeris);

                AddHiddenChild(OrbitLine);
            }

            // Disable
            else
            {
                // The line is unregistered before the reference is cleared, so no hidden child is
                // left without a reference.
                if (OrbitLine != null) RemoveHiddenChild(OrbitLine);
                OrbitLine = null;
                _useOrbitLine = false;
            }
        }

        /// <summary>
        /// Toggle the propagation type.
        /// </summary>
        /// <param name="on">On or off.</param>
        public void ToggleNumericalPropagator(bool on)
        {
            // Disable
            if (on == false)
            {
                NumericalPropagator = null;
                _useNumericalPropagator = false;
            }

            // Enable
            else
            {
                // The propagator is seeded from the base propagator's epoch state, not the current
                // sim state. Each enable builds a new one and drops any perturbations added
                // earlier.
                NumericalPropagator = new NumericalPropagator(BasePropagator.BaseStateVector);
                _useNumericalPropagator = true;

                // If satellite is around earth - apply perturbations
                if (Parent is Earth)
                {
                    // Base earth perturbation
                    NumericalPropagator.Perturbations.Add(new SimplifiedSphericalHarmonics(Constants.MuKm));
                    // Drag is added only for satellites around Earth.
                    NumericalPropagator.Perturbations.Add(new Drag());

                    // Check for existence of planets in system
                    if(CheckForPlanetAndSun(false))
                    {
                        NumericalPropagator.Perturbations.Add(new ThirdBodyAttraction(Parent.Parent));
                        foreach(var child in Parent.Parent.Children)
                        {
                            // The parent is left out here because it is the central body of the
                            // orbit, not a third body.
                            if (child is CelestialBody c && !(child == Parent))
                                NumericalPropagator.Perturbations.Add(new ThirdBodyAttraction(child as CelestialBody));
                        }
                    }

                    // Check for planets around this spacecraft
                    foreach(var child in Parent.Children)
                    {
                        // Bodies orbiting the parent, such as moons, are added as third bodies.
                        if (child is CelestialBody c)
                            NumericalPropagator.Perturbations.Add(new ThirdBodyAttraction(child as CelestialBody));
                    }
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Get satellite position.
        /// </summary>
        /// <param name="utc">UTC time.</param>
        /// <param name="frame">Reference frame.</param>
        /// <returns>Position vector</returns>
        public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame)
        {
            // Get the absolute position
            var state = TryGetExistingState(utc);

            // Transform the absolute position to desired frame
            return state.Position.TransformBy(GetFrameTransform(state.ReferenceFrame, frame, utc));
        }

        /// <summary>
        /// Get satellite velocity.
        /// </summary>
        /// <param name="utc">UTC time.</param>
        /// <param name="frame">Reference frame.</param>
        /// <returns>Velocity vector</returns>
        public override Vector3D GetVelocity(DateTime utc, ReferenceFrame frame)
        {
            // ITRF velocity uses a full state transform
            if (frame == ReferenceFrame.ITRF) return TryGetExistingState(utc).TransformTo(frame).Velocity;

            // Get the absolute velocity
            var state = TryGetExistingState(utc);

            // Transform the absolute velocity to desired frame
            return state.Velocity.TransformBy(GetFrameTransform(state.ReferenceFrame, frame, utc));
        }

        /// <summary>
        /// Checks if a satellite has the same NORAD ID. Only checks TLE propagators.
        /// </summary>
        /// <param name="sat">Other satellite.</param>
        /// <param name="throwError">Throw error.</param>
        /// <returns>True if a satellite has the same NORAD ID.</returns>
        protected bool CheckIfSameSatNo(Satellite sat, bool throwError = false)
        {
            // Only two SGP4 propagators are compared. Any other pairing never counts as the same
            // satellite.
            if (BasePropagator is SGP4 p1 && sat.BasePropagator is SGP4 p2)
                if (p1.TLE.SatNo == p2.TLE.SatNo)
                {
                    // With throwError set, a match throws instead of returning true. This is how
                    // GetConjunctions uses it.
                    if (throwError) throw new ArgumentException("Cannot compare satellites with the same NORAD ID.");
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Attempt to use existing state if a propagation request is done at <see cref="SimTimeUtc"/>
        /// </summary>
        /// <returns>State vector</returns>
        protected StateVector TryGetExistingState(DateTime utc)
        {
            // Already cached
            if (utc == SimStateVector.EpochUtc) return SimStateVector;

            // Try orbit line cache
            if (OrbitLine?.CachePropagator.Ephemeris.CheckIfInRange(utc) ?? false) return OrbitLine.CachePropagator.Propagate(utc);

            // Propagate
            return BasePropagator.Propagate(utc);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The new state and elset are set before base handling runs for the new time.
        /// </summary>
        protected override void OnTimeUpdated(DateTime utc)
        {
            // Update sim state vector
            SimStateVector = TryGetExistingState(utc);
            // The elset always uses Earth's gravitational parameter in J2000, matching the
            // constructor.
            SimElset = SimStateVector.ToElset(Constants.MuKm, ReferenceFrame.J2000);

            base.OnTimeUpdated(utc);
        }

        protected override void OnParentAdded(SimObject parent)
        {
            // The rebuild below reads Parent to choose perturbations, so base handling runs first.
            base.OnParentAdded(parent);

            // Refresh numerical propagator if needed
            if (UseNumericalPropagator) ToggleNumericalPropagator(true);
        }

        protected override void OnParentRemoved(SimObject parent)
        {
            base.OnParentRemoved(parent);

            // The flag is kept, so adding a new parent rebuilds the numerical propagator with
            // perturbations for that parent.
            NumericalPropagator = null;
        }

        #endregion
    }
}
