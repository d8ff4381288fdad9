/*
 * Finds when satellites can be seen from ground stations: the acquisition (AOS) and loss (LOS) of
 * signal times for each pass, plus the geometry those times rest on. Stateless helpers give
 * topocentric elevation and azimuth, local mean sidereal time, rotating surface positions and
 * normals, the geodetic sub-point and the satellite's ground-comms field-of-view test.
 * CalculatePasses samples each same-planet, non-crashed satellite against each station every two
 * minutes, reading positions that GroundStation and Satellite hold by sample index. It then
 * sharpens pass edges with bisection and per-second scans, and hands each closed pass to
 * ProcessPassDataLOS. ProcessPassDataLOS adds the 10-second track, the maximum elevation and
 * whether the station ever fell inside the satellite's field of view. The static tempCoords buffer
 * is shared by every call that takes a DateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVRAFEN.Core;
using EVRAFEN.Utilities;
using UnityEngine;
using Zeptomoby.OrbitTools;

namespace EVRAFEN.Core.Data.Overpass
{
    public static class OverpassCalculations
    {
        // throttle
        public const int CalculationIntervalMinutesCount = 2; // каждые 2 минуты рассчитываем, КА находится выше или ниже горизонта
        /// <summary>
        /// Gives elevation as asin of the unit line of sight dotted with the station normal, so
        /// normalPos must be a unit vector for the result to stay within [-π/2, π/2]. If the
        /// satellite and station coincide there is no direction, and straight up (π/2) is returned
        /// so asin is never fed 0/0.
        /// </summary>
        public static double CalculateSatelliteElevation(Vector satellitePosition, Vector groundStationPosition, Vector normalPos)
        {
            var vectorFromSurface = satellitePosition - groundStationPosition;

            if (vectorFromSurface.sqrmagnitude == 0)
            {
                return Math.PI / 2;
            }

            return Math.Asin((normalPos.x * vectorFromSurface.x + normalPos.y * vectorFromSurface.y + normalPos.z * vectorFromSurface.z) / vectorFromSurface.magnitude);
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so a negative sum is shifted into [0, 2π). Example:
        /// gmst 0.5, longitude -1.0 gives -0.5, which becomes about 5.783.
        /// </summary>
        public static double GetLocalMeanSiderealTime(double gmst, double longitudeInRadians)
        {
            var value = (gmst + longitudeInRadians) % (2 * Math.PI);

            if (value < 0)
            {
                value += 2 * Math.PI;
            }

            return value;
        }

        /// <summary>
        /// Builds the horizontal south axis at the station's local sidereal angle. The z term is
        /// stored as +cosLat and negated where it is used in GetSatelliteAzimuth.
        /// </summary>
        public static Vector CalculateTopS(double gmst, double sinLat, double cosLat, double longRad)
        {
            var lmst = GetLocalMeanSiderealTime(gmst, longRad);
            var topS = new Vector(0, 0, 0);
            topS.x = sinLat * Math.Cos(lmst);
            topS.y = sinLat * Math.Sin(lmst);
            topS.z = cosLat;
            return topS;
        }

        /// <summary>
        /// East axis of the local horizon, which lies in the equatorial plane, so z stays 0.
        /// </summary>
        public static Vector CalculateTopE(double gmst, double longRad)
        {
            var lmst = GetLocalMeanSiderealTime(gmst, longRad);
            var topE = new Vector(0, 0, 0);
            topE.x = -Math.Sin(lmst);
            topE.y = Math.Cos(lmst);
            return topE;
        }

        /// <summary>
        /// Single buffer shared by every time-based method here. Each caller reads Position or
        /// Velocity straight after CalculateEciCoords fills it, before any other call can refill
        /// it.
        /// </summary>
        static Zeptomoby.OrbitTools.EciTime tempCoords = new Zeptomoby.OrbitTools.EciTime();

        /// <summary>
        /// Works out every vector at the same instant and passes them to the vector overload below.
        /// </summary>
        private static double GetSatelliteAzimuth(DateTime time, GroundStation groundStation, Satellite satellite)
        {
            satellite.CalculateEciCoords(time, tempCoords);
            var satellitePos = tempCoords.Position;
            groundStation.CalculateSurfaceProperties(time, out _, out var surfacePos, out _);
            var topS = groundStation.CalculateTopS(time);
            var topE = groundStation.CalculateTopE(time);
            return GetSatelliteAzimuth(satellitePos, topS, topE, surfacePos);
        }

        /// <summary>
        /// The minus on the z term completes the south projection. Passing (-east, south) to atan2
        /// and adding π measures azimuth clockwise from north. Due north gives atan2(∓0, negative)
        /// = ±π, which becomes 0 after the shift and modulo. Due east gives atan2(-E, 0) = -π/2,
        /// which becomes π/2.
        /// </summary>
        public static double GetSatelliteAzimuth(Vector satellitePosition, Vector topS, Vector topE, Vector surfacePos)
        {
            var rho = satellitePosition - surfacePos;
            var south = topS.x * rho.x + topS.y * rho.y - topS.z * rho.z;
            var azimuth = Math.Atan2(-topE.x * rho.x + -topE.y * rho.y, south);
            return (azimuth + Math.PI) % (2 * Math.PI); // Convert to range from 0 to 2 PI
        }

        /// <summary>
        /// Râ†“ = ((Re / sqrt(1 - f(f - 2) * sin^2(Lat))) + h) * cos Lat
        /// Zâ†“ = ((Re * (1 - f^2) / sqrt(1 - f(f - 2) * sin^2(Lat))) + h) * sin Lat
        /// [{Râ†“cos Î¸} , {Râ†“ sin Î¸}, Zâ†“]
        /// where
        /// h = altitude above sea level in km i.e. metres / 1000
        /// Î¸ = Local Mean Solar Time = GMST + Longitude
        /// GMST = Greenwich Mean Side Time
        /// See: Satellite Communications Systems - Systems, Techniques and Technology 4rd Ed.
        /// G.Maral, M.Bousquet, Z. Sun.  Wiley Press. pp.51-53
        /// </summary>
        public static Vector CalculateReferenceSurfacePositionBasedOnLatitude(double planetFlatness, double planetEquatorialRadiusKm, double sinLatitude, double cosLatitude, double altitudeInMetres)
        {
            Vector result = new Vector(0, 0, 0);
            var degOfFlatness = planetFlatness;

            // x is 1/sqrt(1 - e²·sin²Lat), where e² = f(2 - f), written here as 1 + f(f -
            // 2)·sin²Lat.
            var x = 1 / Math.Sqrt(1 + degOfFlatness * (degOfFlatness - 2) * (sinLatitude * sinLatitude));
            // (1 - f)² equals 1 - e², the factor that shrinks the polar axis.
            var d = (1 - degOfFlatness) * (1 - degOfFlatness) * x;
            var margin = altitudeInMetres / 1000; // convert to km
            // x and y both hold the same equatorial-plane radius so that the time step can
            // multiply them by cos and sin of LMST. Check at latitude 0: x = 1, so the radius is
            // Re + h and z = 0. At the pole: x = 1/(1 - f), d = 1 - f, so z = Re(1 - f) + h.
            var a = (planetEquatorialRadiusKm * x + margin) * cosLatitude;
            result.x = a;
            result.y = a;
            result.z = (planetEquatorialRadiusKm * d + margin) * sinLatitude;
            return result;
        }

        /// <summary>
        /// Calculates a an ECI vector for the elevation of a point on
        /// earth altitude where:
        /// Râ†“ = ((Re / sqrt(1 - f(f - 2) * sin^2(Lat))) + h) * cos Lat
        /// Zâ†“ = ((Re * (1 - f^2) / sqrt(1 - f(f - 2) * sin^2(Lat))) + h) * sin Lat
        /// [{Râ†“cos Î¸} , {Râ†“ sin Î¸}, Zâ†“]
        /// where
        /// h = altitude above sea level in km i.e. metres / 1000
        /// Î¸ = Local Mean Solar Time = GMST + Longitude
        /// GMST = Greenwich Mean Side Time
        /// See: Satellite Communications Systems - Systems, Techniques and Technology 4rd Ed.
        /// G.Maral, M.Bousquet, Z. Sun.  Wiley Press. pp.51-53
        /// </summary>
        public static Vector CalculateSurfacePositionAtTime(Vector referenceSurfacePosition, double lmst)
        {
            Vector result = new Vector(0, 0, 0);
            result.x = referenceSurfacePosition.x * Math.Cos(lmst);
            result.y = referenceSurfacePosition.y * Math.Sin(lmst);
            result.z = referenceSurfacePosition.z;
            return result;
        }

        /// <summary>
        /// Returns the displacement between the positions at two sidereal angles. It is not divided
        /// by elapsed time, so its length depends on how far apart the two angles are.
        /// </summary>
        private static Vector CalculateSurfaceVelocity(Vector referenceSurfacePosition,
            double startLmst, double endLmst)
        {
            var startPos = CalculateSurfacePositionAtTime(referenceSurfacePosition, startLmst);
            var endPos = CalculateSurfacePositionAtTime(referenceSurfacePosition, endLmst);

            return endPos - startPos;
        }

        /// <summary>
        /// Same layout as the reference position: x and y both carry cosLat, ready to be scaled by
        /// cos and sin of LMST.
        /// </summary>
        public static Vector CalculateReferenceNormalBasedOnLatitude(double cosLatitude, double sinLatitude)
        {
            Vector result = Vector.zero;
            result.x = cosLatitude;
            result.y = cosLatitude;
            result.z = sinLatitude;
            return result;
        }

        /// <summary>
        /// Only normalPos.z is taken from the reference; x and y are rebuilt directly from
        /// cosLatitude.
        /// </summary>
        private static Vector CalculateNormalAtTime(double cosLatitude, Vector normalPos, double lmst)
        {
            Vector result = new Vector(0, 0, 0);
            result.x = cosLatitude * Math.Cos(lmst);
            result.y = cosLatitude * Math.Sin(lmst);
            result.z = normalPos.z;
            return result;
        }

        /// <summary>
        /// Normal and position are taken at startGmst. The velocity is the displacement from
        /// startGmst to endGmst, so callers choose the step by the GMST pair they pass.
        /// </summary>
        public static void CalculateSurfaceProperties(double cosLat, double longRad, Vector surfacePos, Vector normalPos, double startGmst, double endGmst, out Vector normalPosLmst, out Vector surfacePosLmst, out Vector surfaceVelLmst)
        {
            var startLmst = GetLocalMeanSiderealTime(startGmst, longRad);
            var endLmst = GetLocalMeanSiderealTime(endGmst, longRad);
            normalPosLmst = CalculateNormalAtTime(cosLat, normalPos, startLmst);
            surfacePosLmst = CalculateSurfacePositionAtTime(surfacePos, startLmst);
            surfaceVelLmst = CalculateSurfaceVelocity(surfacePos, startLmst, endLmst);
        }

        /// <summary>
        /// Gets GMST and both ECI positions at the same instant, then checks the station against
        /// the satellite's GroundComms sensor FOV.
        /// </summary>
        private static bool IsGroundstationVisible(DateTime time, GroundStation groundStation, Satellite satellite, out double satDot)
        {
            var gmst = JulianDate.ToGmst(time.ToJulianDay(), 24);
            groundStation.CalculateSurfaceProperties(time, out _, out var surfacePos, out _);
            satellite.CalculateEciCoords(time, tempCoords);
            var satellitePosition = tempCoords.Position;
            var satelliteGroundCommsFOVDeg = satellite.Sensors[Sensor.Defaults.GroundComms].FOV;
            return IsGroundstationVisible(gmst, satellite.Planet.Flatness, satellite.Planet.Radius_Km, surfacePos, satellitePosition, satelliteGroundCommsFOVDeg, out satDot);
        }

        /// <summary>
        /// The negated unit normal at the sub-point points from the satellite down toward the
        /// surface. It is compared with the direction from the satellite to the station. satDot is
        /// that cosine minus cos(FOV/2), so it is positive only when the station lies inside the
        /// half-angle cone. Example: FOV 90° gives cos 45° ≈ 0.707; a dot of 0.8 gives satDot ≈
        /// 0.093, which counts as visible.
        /// </summary>
        public static bool IsGroundstationVisible(double gmst, double planetFlatness, double planetRadiusKm, Vector surfacePos, Vector satellitePosition, double satelliteGroundCommsFOVDeg, out double satDot)
        {
            var subPoint = SubPoint(satellitePosition, gmst, planetFlatness, planetRadiusKm);
            var lmst = GetLocalMeanSiderealTime(subPoint.y, gmst);
            var normalGroundPositionEci = -1 * NormalPosition(subPoint.x, lmst, planetFlatness); // eci normal position
            var surfaceToSatelliteDirection = (satellitePosition - surfacePos).normalized;

            var dot = normalGroundPositionEci.Dot(-1 * surfaceToSatelliteDirection);
            var fovScalar = Math.Cos(satelliteGroundCommsFOVDeg * (Math.PI / 180) / 2);
            satDot = dot - fovScalar;
            return satDot > 0;
        }

        private static Vector NormalPosition(double lat, double lmst, double planetFlatness)
        {
            var r = 1 / (1 - Math.Pow(planetFlatness, 2));
            var vector = Vector.zero;
            vector.x = Math.Cos(lat) * Math.Cos(lmst);
            vector.y = Math.Cos(lat) * Math.Sin(lmst);
            vector.z = r * Math.Sin(lat);
            return Vector.Normalize(vector);
        }

        // Adapted with little modification From A hybrid side-sampling algorithm for computing satellite ground tracks (https://sci-hub.yt/10.1016/j.cageo.2012.03.029)
        public static Vector SubPoint(Vector satellitePosition, double gmst, double planetFlatness, double planetRadiusKm)
        {
            // Despite the name f, this is the eccentricity squared, e² = f(2 - f).
            var f = planetFlatness * (2 - planetFlatness);
            double lat, lastLat;
            double subLong;
            double sinLast;

            double x = satellitePosition.x;
            double y = satellitePosition.y;
            double z = satellitePosition.z;

            double R = Math.Sqrt(x * x + y * y);
            // The geocentric latitude is the starting guess for the fixed-point iteration.
            lat = Math.Atan2(z, R);

            var c = 0.0;
            // Each pass lifts z by Re·C·e²·sinφ and re-solves for the latitude. The loop stops
            // once the change is below 1e-7 rad, or after at most 100 passes.
            for (var i = 0; i < 100; i++)
            {
                lastLat = lat;
                sinLast = Math.Sin(lastLat);
                c = 1 / (Math.Sqrt(1 - f * (sinLast * sinLast)));
                lat = Math.Atan2(z + (planetRadiusKm * c * f * sinLast), R);
                if (Math.Abs(lat - lastLat) < 1e-7) break;
            }

            subLong = Math.Atan2(y, x) - gmst;
            Vector result = Vector.zero;
            result.x = lat;
            result.y = subLong;
            result.z = 0;

            return result;
        }

        /// <summary>
        /// Runs the expensive satellite-FOV test every time, even when satConstrainFOV is false, so
        /// satDot is always filled.
        /// </summary>
        public static double ConvertElevationToRelativeElevation(DateTime time, GroundStation groundStation, Satellite satellite, double elevation, bool gsConstrainFOV, bool satConstrainFOV, out double satDot)
        {
            double tempSatDot = 0;
            var isGroundStationVisible = IsGroundstationVisible(time, groundStation, satellite, out tempSatDot);
            satDot = tempSatDot;
            return ConvertElevationToRelativeElevation(gsConstrainFOV, satConstrainFOV, elevation,
                groundStation.FOVRadiansFromHorizon, isGroundStationVisible);
        }

        /// <summary>
        /// If the satellite FOV applies and the station is outside it, -1 rad is returned, which
        /// fails every "&gt; 0" test. Otherwise the station's horizon mask is subtracted when
        /// gsConstrainFOV is set. Example: elevation 0.30 rad with a 0.17 rad mask gives 0.13,
        /// which is visible.
        /// </summary>
        public static double ConvertElevationToRelativeElevation(bool gsConstrainFOV, bool satConstrainFOV, double elevation, double FOVFromHorizonRadians, bool isGroundStationVisible)
        {
            if (satConstrainFOV)
            {
                if (!isGroundStationVisible)
                {
                    return -1;
                }
            }

            var adjustedElevation = elevation;

            if (gsConstrainFOV)
            {
                adjustedElevation -= FOVFromHorizonRadians;
            }

            return adjustedElevation;
        }

        /// <summary>
        /// Index-based variant that reads the positions held by GroundStation and Satellite for
        /// sample timeIndex instead of propagating the orbit. CalculatePasses uses it for the
        /// coarse scan.
        /// </summary>
        public static double GetSatelliteElevation(int timeIndex, GroundStation groundStation, Satellite satellite)
        {
            var satellitePosition = satellite.GetOverpassPos(timeIndex);
            var normalPositionLmst = groundStation.GetNormalPositionLmst(timeIndex);
            var surfacePositionLmst = groundStation.GetSurfacePositionLmst(timeIndex);
            return CalculateSatelliteElevation(satellitePosition, surfacePositionLmst, normalPositionLmst);
        }

        /// <summary>
        /// Time-based variant: propagates the orbit and recomputes the station frame at the exact
        /// time, for use by refinements that fall between samples.
        /// </summary>
        public static double GetSatelliteElevation(DateTime time, GroundStation groundStation, Satellite satellite)
        {
            satellite.CalculateEciCoords(time, tempCoords);
            var satellitePosition = tempCoords.Position;
            groundStation.CalculateSurfaceProperties(time, out var normalPosLmst, out var surfacePosLmst, out _);
            return CalculateSatelliteElevation(satellitePosition, surfacePosLmst, normalPosLmst);
        }

        /// <summary>
        /// Lets the caller shift the window start; it is invoked again on every sample.
        /// </summary>
        public delegate DateTime CalculateStartTimeFunction(DateTime startTime);

        public static List<OverPassController.PassData> CalculatePasses(DateTime startTime,
            double durationHours,
            List<GroundStation> groundStations,
            List<Satellite> satellites,
            bool gsConstrainFOV,
            bool satConstrainFOV,
            CalculateStartTimeFunction calculateStartTime = null,
            Action<int, int> onCalculationProgressUpdated = null,
            Action<Action> mainThreadQueue = null,
            Action<List<OverPassController.PassData>> onGroundStationOverpassesCalculated = null,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Dropping milliseconds keeps every sample and every per-second scan on whole seconds.
            startTime = startTime.StripMillis();
            var durationMinutes = (int)(durationHours * 60);
            if (durationMinutes < CalculationIntervalMinutesCount)
            {
                Debug.Log("Overpass search duration is less than " + CalculationIntervalMinutesCount + " minutes. Can not continue search");
                return new List<OverPassController.PassData>();
            }

            // The +1 includes both ends of the window. Example: 24 h gives 1440 / 2 + 1 = 721
            // samples, at 0, 2, … 1440 minutes.
            var timeSamples = durationMinutes / CalculationIntervalMinutesCount + 1;

            // We add all of the seconds in the calculation to a simple counter for UI updates
            var onCalculationProgressCounter = 0;
            // Some simple progress metrics, we don't need to update the UI if we don't have a subscriber.
            onCalculationProgressUpdated?.Invoke(onCalculationProgressCounter, 0);

            var calculationIntervalMinutesCountSeconds = CalculationIntervalMinutesCount * 60;
            var passes = new List<OverPassController.PassData>();
            foreach (var groundStation in groundStations)
            {
                var currentGroundStationOverpasses = new List<OverPassController.PassData>();
                foreach (var satellite in satellites)
                {
                    // Cancellation returns only the passes from stations already finished; any
                    // passes gathered for the current station are dropped.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return passes;
                    }

                    // A satellite on another planet, or one that has crashed, cannot pass over
                    // this station, so it only advances the progress counter.
                    if (satellite.PlanetIndex != groundStation.Jsondata.planet || satellite.Crashed)
                    {
                        onCalculationProgressCounter += (int)(durationHours * 3600);
                        onCalculationProgressUpdated?.Invoke(onCalculationProgressCounter, passes.Count);
                        continue;
                    }

                    var passData = new OverPassController.PassData(groundStation, satellite);

                    // prevVisible and prevSatDotVisible carry the previous sample's results into
                    // the edge tests. passIsOngoing is true between a found AOS and its LOS.
                    var prevVisible = false;
                    bool prevSatDotVisible = false;
                    var passIsOngoing = false;

                    for (var t = 0; t < timeSamples; t++)
                    {
                        onCalculationProgressCounter += CalculationIntervalMinutesCount * 60;
                        onCalculationProgressUpdated?.Invoke(onCalculationProgressCounter, passes.Count);

                        var simStartTime = startTime;
                        if (calculateStartTime != null)
                        {
                            simStartTime = calculateStartTime.Invoke(simStartTime);
                        }
                        var fromStartTimeSeconsCount = t * calculationIntervalMinutesCountSeconds;
                        var currentTime = simStartTime.AddSeconds(fromStartTimeSeconsCount);

                        // The coarse visibility check reads the index-held positions for t, but
                        // runs the satellite FOV test at currentTime.
                        var visible = IsSatelliteVisible(currentTime, groundStation, satellite, t, gsConstrainFOV, satConstrainFOV);

                        var firstSurfacePos = groundStation.GetSurfacePositionLmst(t);
                        var firstSatellitePos = satellite.GetOverpassPos(t);
                        var firstSurfaceVel = groundStation.GetSurfaceVelocityLmst(t);
                        var firstSatelliteVel = satellite.GetOverpassVel(t);
                        // True when the satellite's velocity relative to the station points toward
                        // the station, meaning it is still approaching. A true-to-false change
                        // marks the closest approach.
                        var satDotVisible = ((firstSurfacePos - firstSatellitePos).normalized.Dot((firstSatelliteVel - firstSurfaceVel).normalized) > 0);

                        // If the window opens mid-pass, the start is found by stepping back one
                        // second at a time, up to a day. AOS becomes the first visible second. If
                        // no invisible second is found, AOS stays unset and passIsOngoing stays
                        // false.
                        if (t == 0 & visible)
                        {
                            for (int i = 0, ii = 60 * 60 * 24; i < ii; i++)
                            {
                                // new DateTime() is DateTime.MinValue, so the walk stops before
                                // AddSeconds would go below the earliest representable date.
                                if (currentTime.Subtract(new DateTime()).TotalSeconds < i) break; // don't go back past the earliest representable time
                                var backInTime = currentTime.AddSeconds(-i);
                                if (!IsSatelliteVisible(backInTime, groundStation, satellite, gsConstrainFOV, satConstrainFOV))
                                {
                                    passData.AOS = backInTime.AddSeconds(1);
                                    passIsOngoing = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            var lastSample = false;
                            // Marks a visible final sample, whose pass may run past the window.
                            if (t == timeSamples - 1 & visible)
                            {
                                lastSample = true;
                            }

                            if (passIsOngoing)
                            {
                                // The visible-to-hidden edge lies within the last two minutes.
                                // Bisection on relative elevation narrows the LOS down between the
                                // previous sample and this one.
                                if (prevVisible && !visible)
                                {
                                    // refine result to get accurate LOS
                                    passIsOngoing = false;
                                    // must use this function as to not to calculate IsGroundstationVisible too much, it is expensive
                                    var losTime = MathUtils.FindDateTimeBisection(currentTime.AddSeconds(-calculationIntervalMinutesCountSeconds), currentTime,
                                        (time =>
                                        {
                                            return GetRelativeSatelliteElevation(time, groundStation, satellite, gsConstrainFOV, satConstrainFOV);
                                        })
                                    );
                                    ProcessPassDataLOS(passData, losTime, gsConstrainFOV, satConstrainFOV, currentGroundStationOverpasses);
                                    // Each pass gets a fresh PassData for the same station and
                                    // satellite, so later AOS/LOS values do not overwrite the
                                    // stored one.
                                    passData = passData.CloneWithResetTimes();
                                }
                                else if (lastSample)
                                {
                                    // refine the pass data by checking if the SOL occurred outside the range
                                    for (int i = 0, ii = 60 * 60 * 24; i < ii; i++)
                                    {
                                        var forward = currentTime.AddSeconds(i);
                                        if (!IsSatelliteVisible(forward, groundStation, satellite, gsConstrainFOV, satConstrainFOV))
                                        {
                                            passIsOngoing = false;
                                            ProcessPassDataLOS(passData, forward, gsConstrainFOV, satConstrainFOV, currentGroundStationOverpasses);
                                            passData = passData.CloneWithResetTimes();
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Hidden-to-visible edge: bisection between the two samples gives
                                // the AOS.
                                if (!prevVisible && visible)
                                {
                                    // better approximate AOS.
                                    var aosTime = MathUtils.FindDateTimeBisection(currentTime.AddSeconds(-calculationIntervalMinutesCountSeconds), currentTime,
                                        (time => GetRelativeSatelliteElevation(time, groundStation, satellite, gsConstrainFOV, satConstrainFOV))
                                    );
                                    passData.AOS = aosTime;
                                    passIsOngoing = true;

                                    // refine the pass data by checking if the AOS occurred outside the range
                                    if (t == timeSamples - 1)
                                    {
                                        for (int i = 0, ii = 60 * 60 * 24; i < ii; i++)
                                        {
                                            var forward = aosTime.AddSeconds(i);
                                            if (!IsSatelliteVisible(forward, groundStation, satellite, gsConstrainFOV, satConstrainFOV))
                                            {
                                                passIsOngoing = false;
                                                ProcessPassDataLOS(passData, forward, gsConstrainFOV, satConstrainFOV, currentGroundStationOverpasses);
                                                passData = passData.CloneWithResetTimes();
                                                break;
                                            }
                                        }
                                    }
                                }
                                // split passes
                                else if (!prevVisible && !visible)
                                {
                                    // Closest approach fell in this interval. Bisection on the
                                    // direction dot finds it, and if the satellite is visible
                                    // there, AOS is bisected on the approach side and LOS on the
                                    // receding side.
                                    if (prevSatDotVisible && !satDotVisible)
                                    {
                                        var satDotHappenTime = MathUtils.FindDateTimeBisection(currentTime.AddSeconds(-calculationIntervalMinutesCountSeconds),
                                            currentTime,
                                            (time => GetSatelliteDirection(time, groundStation, satellite, gsConstrainFOV, satConstrainFOV)));

                                        if (IsSatelliteVisible(satDotHappenTime, groundStation, satellite, gsConstrainFOV, satConstrainFOV))
                                        {
                                            var aosTime = MathUtils.FindDateTimeBisection(currentTime.AddSeconds(-calculationIntervalMinutesCountSeconds),
                                                satDotHappenTime,
                                                (time => GetRelativeSatelliteElevation(time, groundStation, satellite, gsConstrainFOV, satConstrainFOV))
                                                );
                                            passData.AOS = aosTime;

                                            var losTime = MathUtils.FindDateTimeBisection(satDotHappenTime,
                                                currentTime,
                                                (time => GetRelativeSatelliteElevation(time, groundStation, satellite, gsConstrainFOV, satConstrainFOV)));

                                            ProcessPassDataLOS(passData, losTime, gsConstrainFOV, satConstrainFOV, currentGroundStationOverpasses);
                                            passData = passData.CloneWithResetTimes();
                                        }
                                    }
                                }
                            }
                        }

                        // Stored after the edge tests so the next sample compares against this
                        // one.
                        prevVisible = visible;
                        prevSatDotVisible = satDotVisible;
                    }
                }

                // The per-station callback runs only through mainThreadQueue. If no queue is
                // given, onGroundStationOverpassesCalculated is never invoked, though the passes
                // are still added to the result.
                mainThreadQueue?.Invoke(() =>
                {
                    onGroundStationOverpassesCalculated?.Invoke(currentGroundStationOverpasses);
                });
                passes.AddRange(currentGroundStationOverpasses);
            }

            return passes;
        }

        /// <summary>
        /// Coarse form: elevation comes from index-held positions for sample timeIndex.
        /// </summary>
        private static bool IsSatelliteVisible(DateTime time, GroundStation groundStation, Satellite satellite, int timeIndex, bool gsConstrainFOV, bool satConstrainFOV)
        {
            var elevation = GetSatelliteElevation(timeIndex, groundStation, satellite);
            var relativeElevation = ConvertElevationToRelativeElevation(time, groundStation, satellite, elevation, gsConstrainFOV, satConstrainFOV, out var tempSatDot);
            return relativeElevation > 0;
        }

        /// <summary>
        /// Exact form: elevation is propagated at time. It is used by the per-second scans.
        /// </summary>
        private static bool IsSatelliteVisible(DateTime time, GroundStation groundStation, Satellite satellite, bool gsConstrainFOV, bool satConstrainFOV)
        {
            var elevation = GetSatelliteElevation(time, groundStation, satellite);
            var relativeElevation = ConvertElevationToRelativeElevation(time, groundStation, satellite, elevation, gsConstrainFOV, satConstrainFOV, out var tempSatDot);
            return relativeElevation > 0;
        }

        /// <summary>
        /// A signed quantity, positive when visible, so its sign change marks an AOS or LOS for the
        /// bisection calls.
        /// </summary>
        private static double GetRelativeSatelliteElevation(DateTime time, GroundStation groundStation, Satellite satellite, bool gsConstrainFOV, bool satConstrainFOV)
        {
            var elevation = GetSatelliteElevation(time, groundStation, satellite);
            return ConvertElevationToRelativeElevation(time, groundStation, satellite, elevation, gsConstrainFOV, satConstrainFOV, out var tempSatDot);
        }

        /// <summary>
        /// Cosine between the satellite-to-station direction and the satellite's velocity relative
        /// to the surface. It is positive while approaching and negative while receding, with zero
        /// at closest approach. The two FOV flags do not affect it.
        /// </summary>
        private static double GetSatelliteDirection(DateTime time, GroundStation groundStation, Satellite satellite, bool gsConstrainFOV, bool satConstrainFOV)
        {
            satellite.CalculateEciCoords(time, tempCoords);
            groundStation.CalculateSurfaceProperties(time, out var normalPosLmst, out var surfacePosLmst, out var surfaceVelLmst);
            var surfacePos = surfacePosLmst;
            var surfaceVel = surfaceVelLmst;
            var satPos = tempCoords.Position;
            var satVel = tempCoords.Velocity;
            var satDotVisible = ((surfacePos - satPos).normalized.Dot((satVel - surfaceVel).normalized));
            return (satDotVisible);
        }

        /// <summary>
        /// A pass is stored only when both AOS and LOS differ from DateTime.MinValue. A LOS with no
        /// AOS is dropped without adding a track.
        /// </summary>
        private static void ProcessPassDataLOS(OverPassController.PassData passData, DateTime time, bool gsConstrainFOV, bool satConstrainFOV, List<OverPassController.PassData> overpasses)
        {
            passData.LOS = time;
            if (passData.AOS != DateTime.MinValue && passData.LOS != DateTime.MinValue)
            {
                CalculateOrbitalPositions(passData, gsConstrainFOV, satConstrainFOV);
                CheckPassForGroundStationVisibility(passData);
                overpasses.Add(passData);
                passData = passData.CloneWithResetTimes();
            }
        }

        /// <summary>
        /// Records azimuth and elevation in degrees every 10 s from AOS, stopping before LOS.
        /// Example: a 300 s pass gives samples at AOS + 0, 10, … 290. A pass whose LOS is not after
        /// its AOS gets no track and no MaxElevation.
        /// </summary>
        private static void CalculateOrbitalPositions(OverPassController.PassData passData, bool gsConstrainFOV, bool satConstrainFOV)
        {
            DateTime currentTime = passData.AOS;
            int intervalTime = 10;

            if (passData.LOS > passData.AOS)
            {
                double currentNearestValue = Double.MinValue;
                bool needToFindMaxElev = true;
                while (currentTime < passData.LOS)
                {
                    var aboveHorizonAzimuth = GetSatelliteAzimuth(currentTime, passData.GroundStation, passData.Satellite) * (180 / Math.PI);
                    var aboveHorizonElevation = GetSatelliteElevation(currentTime, passData.GroundStation, passData.Satellite) * (180 / Math.PI);

                    var sampleTime = currentTime;
                    // We don't sample from the Start time, instead we sample until we find a smaller number being calculated
                    if (needToFindMaxElev)
                    {
                        if (aboveHorizonElevation > currentNearestValue)
                        {
                            currentNearestValue = aboveHorizonElevation;
                        }
                        else
                        {
                            SetMaxElevation(currentTime.AddSeconds(-intervalTime),
                                sampleTime, passData, gsConstrainFOV, satConstrainFOV);
                            needToFindMaxElev = false;
                        }
                    }

                    passData.OrbitData.Add(new OverPassController.PassData.OrbitInfo(aboveHorizonAzimuth,
                        aboveHorizonElevation, true));

                    currentTime = currentTime.AddSeconds(intervalTime);
                }

                // If elevation never dropped, as in a pass cut off while still rising, the whole
                // AOS–LOS span is searched instead.
                if (needToFindMaxElev)
                {
                    SetMaxElevation(passData.AOS, passData.LOS, passData, gsConstrainFOV, satConstrainFOV);
                }
            }
        }

        /// <summary>
        /// Steps one second at a time from AOS to LOS inclusive, stopping at the first instant the
        /// station is inside the satellite's FOV. The cost grows with pass length.
        /// </summary>
        private static void CheckPassForGroundStationVisibility(OverPassController.PassData passData)
        {
            var startTime = passData.AOS;
            passData.GroundStationVisible = false;

            while (startTime <= passData.LOS)
            {
                var isVisible = IsGroundstationVisible(startTime, passData.GroundStation, passData.Satellite, out var groundStationDot);

                if (isVisible)
                {
                    passData.GroundStationVisible = true;
                    break;
                }

                startTime = startTime.AddSeconds(1);
            }
        }

        /// <summary>
        /// The time where the direction dot changes sign, the closest approach, is taken as the
        /// peak. Its elevation is stored in degrees.
        /// </summary>
        private static void SetMaxElevation(DateTime startTime, DateTime endTime, OverPassController.PassData passData, bool gsConstrainFOV, bool satConstrainFOV)
        {
            var maxElevationTimeValue = MathUtils.FindDateTimeBisection(startTime, endTime,
                (time) => GetSatelliteDirection(time, passData.GroundStation, passData.Satellite, gsConstrainFOV, satConstrainFOV));
            passData.MaxElevation = GetSatelliteElevation(maxElevationTimeValue, passData.GroundStation, passData.Satellite) * (180 / Math.PI);
        }
    }
}
