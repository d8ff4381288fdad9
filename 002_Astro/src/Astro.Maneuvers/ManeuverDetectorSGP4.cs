/*
 * Detects orbit maneuvers from a growing history of TLE element sets. Update merges new sets into
 * the stored list and sorts it by epoch. For every consecutive pair it propagates both sets with
 * SGP4 to the later epoch and records how semi-major axis, inclination and scaled energy differ
 * there. ExtractPeaks then slides two adjacent polynomial fits along each difference series and
 * flags times where the fits disagree by more than a sigma multiple. Flagged times become
 * DateTimes shifted by Offset, which are merged into the maneuver list, de-duplicated and sorted.
 */
using Astro.DataTypes;
using Astro.Maneuvers.Utils;
using Astro.Propagation;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using Astro.Utils;

namespace Astro.Maneuvers
{
    public class ManeuverDetectorSGP4 : ManeuverDetector
    {
        /// <summary>
        /// Orbit quantities that are tracked; each gets its own difference series and its own sigma
        /// multiplier through MapParamToSigmaMultiplier.
        /// </summary>
        protected enum Parameter
        {
            SemiMajorAxis,
            Inclination,
            Energy
        }

        /// <summary>
        /// Peak times found for one parameter, in seconds after the earliest TLE epoch.
        /// </summary>
        protected struct Peaks
        {
            public Parameter Parameter;
            public List<double> Times;

        }

        protected struct YAxis
        {
            public Parameter Parameter;
            public List<double> Values;
        }

        /// <summary>
        /// A shared time axis plus one difference series per Parameter; each Values list must match
        /// Times in length or ExtractPeaks throws.
        /// </summary>
        protected struct ParameterHandler
        {
            public double[] Times;
            public List<YAxis> Differences;
        }


        /// <summary>
        /// A filtered sample counts as a peak when its absolute value reaches the standard
        /// deviation of all filtered samples of its parameter times this factor.
        /// </summary>
        public double SemiMajorAxisSigmaMultiplier { get; set; } = 1.0;

        public double InclinationSigmaMultiplier { get; set; } = 2.0;

        public double EnergySigmaMultiplier { get; set; } = 0.10;

        /// <summary>
        /// Size of the trailing (training) window. ExtractPeaks yields Times.Length minus
        /// LagFilterLength minus LeadFilterLength filtered samples, so with 14 and 10 at least 26
        /// TLEs (25 differences) are needed before any maneuver can be reported.
        /// </summary>
        public int LagFilterLength { get; set; } = 14;

        /// <summary>
        /// Size of the leading window, which starts right after the trailing one.
        /// </summary>
        public int LeadFilterLength { get; set; } = 10;

        /// <summary>
        /// Added to every reported maneuver time.
        /// </summary>
        public TimeSpan Offset { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Polynomial degree of the training fit; with 1 the window is fitted by a straight line.
        /// </summary>
        protected int TrainingFilterDegree { get; set; } = 1;

        protected int LeadingFilterDegree { get; set; } = 1;

        


        /// <summary>
        /// Accumulates across calls; each Update appends to it, then de-duplicates and sorts.
        /// </summary>
        private List<DateTime> _maneuvers = new List<DateTime>();

        private List<TLE> _tles = new List<TLE>();


        public IReadOnlyList<TLE> TLEs { get => _tles; }

        public IReadOnlyList<DateTime> Maneuvers { get => _maneuvers; }



        /// <summary>
        /// Every call recomputes all differences over the full stored history, so earlier maneuvers
        /// can be found again; the Distinct step at the end removes exact repeats.
        /// </summary>
        public void Update(params TLE [] tles )
        {
            _tles.AddRange(tles);

            // A single set gives no pair to difference; it is still kept for later calls.
            if (_tles.Count < 2)
                return;

            // Sorting must come before pairing so that prev is always the earlier epoch and Times
            // never decreases.
            _tles = _tles.OrderBy(tle => tle.Epoch).ToList();

            var pH = new ParameterHandler
            {
                Times = new double[_tles.Count - 1],
                Differences = new List<YAxis>
                {
                    new YAxis
                    {
                        Parameter = Parameter.SemiMajorAxis,
                        Values = new List<double>()
                    },
                    new YAxis
                    {
                        Parameter = Parameter.Inclination,
                        Values = new List<double>()
                    },
                    new YAxis
                    {
                        Parameter = Parameter.Energy,
                        Values = new List<double>()
                    }
                }


            };

            // Produces Count - 1 samples; sample i - 1 belongs to the pair (i - 1, i).
            for (int i = 1; i < _tles.Count; i++)
            {
                var cur = _tles[i];
                var prev = _tles[i - 1];

                var propCur = new SGP4(cur);
                var propPrev = new SGP4(prev);

                var svCur = propCur.Propagate(cur.Epoch);
                // Both sets are evaluated at the later epoch, so each difference measures how far
                // the newer set departs from what the older set predicts at the same instant.
                var svPrev = propPrev.Propagate(cur.Epoch);

                var eltCur = svCur.ToElset(Constants.MuKm, ReferenceFrame.J2000);
                var eltPrev = svPrev.ToElset(Constants.MuKm, ReferenceFrame.J2000);

                var aCur = eltCur.SemiMajorAxisKm;
                var aPrev = eltPrev.SemiMajorAxisKm;

                var incCur = eltCur.Inclination.Degrees;
                var incPrev = eltPrev.Inclination.Degrees;

                // Energy comes from the position and velocity magnitudes and is divided by 1e6
                // before differencing.
                var engCur = OrbitUtils.GetEnergy(svCur.Position.Length, svCur.Velocity.Length, Constants.MuKm) / 1e6; ;
                var engPrev = OrbitUtils.GetEnergy(svPrev.Position.Length, svPrev.Velocity.Length, Constants.MuKm) / 1e6; ;

                var current = cur.Epoch;
                // Seconds from the earliest epoch; for example, epochs at 0, 1 and 3 days give
                // Times of 86400 and 259200.
                var difference = (current - _tles[0].Epoch).TotalSeconds;


                
                pH.Times[i - 1] = difference;
                // The order of Differences is fixed: index 0 is semi-major axis in km, 1 is
                // inclination in degrees, 2 is energy.
                pH.Differences[0].Values.Add(aCur - aPrev);
                pH.Differences[1].Values.Add(incCur - incPrev);
                pH.Differences[2].Values.Add(engCur - engPrev);



            }

            foreach (var p in ExtractPeaks(pH))
            {
                for(int i = 0;i < p.Times.Count; i++)
                {
                    // Turns a peak time back into a DateTime counted from the earliest epoch, then
                    // shifts it by Offset.
                    _maneuvers.Add(_tles[0].Epoch.AddSeconds(p.Times[i]).Add(Offset));

                }
            }

            // Collapses repeats across parameters and across calls; only exactly equal DateTimes
            // are merged.
            _maneuvers = _maneuvers.Distinct().ToList();
            _maneuvers.Sort();

        }


        public void Update(IEnumerable<TLE> tles) => Update(tles.ToArray());

        /// <summary>
        /// Works on each series independently and returns one Peaks entry per series, whose Times
        /// list may be empty.
        /// </summary>
        protected List<Peaks> ExtractPeaks(ParameterHandler ph)
        {
            var peaks = new List<Peaks>();

            foreach(var yAxis in ph.Differences)
            {
                if (ph.Times.Length != yAxis.Values.Count)
                    throw new ArgumentException("Time and value arrays must be the same length.");

                var pk = new Peaks
                {
                    Parameter = yAxis.Parameter,
                    Times = new List<double>()
                };



                var foundPeaks = new List<(double fStamp, double fPeak)>();

                bool isFound = false;

                double mulSigma = MapParamToSigmaMultiplier(yAxis.Parameter);


                var filteredPeaks = new List<double>();
                var timeStamps = new List<double>();

                // Windows slide one sample at a time. With 30 samples and the default lengths, i
                // runs from 0 to 5; at i = 0 the trailing window holds samples 0–13 and the
                // leading window holds samples 14–23.
                for (int i = 0; i < ph.Times.Length - LagFilterLength - LeadFilterLength; i++)
                {
                    var timeChunkOne = ph.Times.SkipWhile((_, index) => index < i).TakeWhile((_, index) => index < LagFilterLength).ToArray();

                    var timeChunkTwo = ph.Times.SkipWhile((_, index) => index < i + LagFilterLength).TakeWhile((_, index) => index < LeadFilterLength).ToArray();

                    var dataChunkOne = yAxis.Values.SkipWhile((_, index) => index < i).TakeWhile((_, index) => index < LagFilterLength).ToArray();

                    var dataChunkTwo = yAxis.Values.SkipWhile((_, index) => index < i + LagFilterLength).TakeWhile((_, index) => index < LeadFilterLength).ToArray();


                    //The current time of the observation
                    var oldT = ((timeChunkTwo[timeChunkTwo.Length - 1] - timeChunkOne[0]) / 2.0) + timeChunkOne[0];

                    //Training filter fits lager chunk of data before peak
                    var tf = MathNet.Numerics.Polynomial.Fit(timeChunkOne, dataChunkOne, TrainingFilterDegree, DirectRegressionMethod.QR);

                    //Leading filter fits smaller chunk of data before peak
                    var lf = MathNet.Numerics.Polynomial.Fit(timeChunkTwo, dataChunkTwo, LeadingFilterDegree, DirectRegressionMethod.QR);

                    //Net filter
                    var nf = lf.Evaluate(oldT) - tf.Evaluate(oldT);

                    // The net value is the leading fit minus the training fit at the midpoint
                    // between the first trailing time and the last leading time; a step in the
                    // differences makes the two lines diverge there.
                    filteredPeaks.Add(nf);
                    timeStamps.Add(oldT);
                }


                // The spread of this parameter's own filtered samples sets the detection scale, so
                // the threshold follows each series' noise level.
                var sigma = MathNet.Numerics.Statistics.Statistics.StandardDeviation(filteredPeaks);


                // Consecutive samples at or above the threshold form a run; when a sample falls
                // back below it, the run is reduced to one peak. A run that is still open when the
                // samples end adds no time.
                for(int i = 0;i < filteredPeaks.Count; i++)
                {
                    if(Math.Abs(filteredPeaks[i]) >= sigma * mulSigma)
                    {
                        isFound = true;
                        foundPeaks.Add((timeStamps[i], filteredPeaks[i]));

                    }

                    if(Math.Abs(filteredPeaks[i]) < sigma * mulSigma & isFound == true)
                    {
                        // Picks the run member with the largest absolute net value; for example,
                        // run values 0.3, -0.8 and 0.5 report the time of -0.8.
                        double largestValue = double.MinValue;
                        double peakTime = 0;

                        for (int j = 0; j < foundPeaks.Count; j++)
                        {
                            var value = Math.Abs(foundPeaks[j].fPeak);
                            var time = foundPeaks[j].fStamp;

                            if (value > largestValue)
                            {
                                largestValue = value;
                                peakTime = time;
                            }
                        }

                        // Keeps a time from being listed twice for this parameter.
                        if(pk.Times.Contains(peakTime) == false)
                            pk.Times.Add(peakTime);

                        



                        isFound = false;
                        // Starts a fresh run for the next crossing.
                        foundPeaks = new List<(double fStamp, double fPeak)>();
                    }
                }
                peaks.Add(pk);
            }

            return peaks;
        }

        /// <summary>
        /// Any value outside the three named cases gets the energy multiplier.
        /// </summary>
        protected double MapParamToSigmaMultiplier(Parameter p)
        {
            switch (p)
            {
                case Parameter.SemiMajorAxis:
                    return SemiMajorAxisSigmaMultiplier;
                case Parameter.Inclination:
                    return InclinationSigmaMultiplier;
                case Parameter.Energy:
                    return EnergySigmaMultiplier;
                default:
                    return EnergySigmaMultiplier;
            }
        }
    }
}
