/*
 * Caches time-varying frame rotation matrices in a window centred on a focus time, so repeated
 * transforms can be interpolated instead of recomputed. The window spans Period, half before and
 * half after DateTimeUtc, and is sampled every Step. Four MatrixSplines hold J2000↔ITRF and
 * J2000↔TEME, while J2000↔GCRF is computed once as constant matrices. GetFrameTransform chains
 * these through J2000 for other pairs and falls back to FrameConverter outside the window.
 * UpdateFocusTime recentres the window only after the focus drifts more than a quarter period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Astro.Utils.Enums;
using Astro.Numerics;
using Astro.Conversions;

namespace Astro.Simulation.Utils
{
    public class InterpolationHandler
    {
        // Constructor
        public InterpolationHandler(DateTime utc, TimeSpan step, TimeSpan period)
        {
            // A Period shorter than Step is rejected; when Period equals Step, the window still
            // gets two samples, one at each end.
            if (period < step)
                throw new ArgumentException("Step cannot be greater than period.");

            DateTimeUtc = utc;
            Step = step;
            Period = period;

            // Sampling reads DateTimeUtc, Step and Period, so they must be assigned first.
            ResetFrameSplines();

            J2000ToGCRF = FrameConverter.J2000ToGCRF();
            GCRFToJ2000 = FrameConverter.GCRFToJ2000();
        }

        // Public Properties
        public DateTime DateTimeUtc { get; private set; }

        /// <summary>
        /// Changing Step or Period does not rebuild the splines until UpdateFocusTime next resets
        /// them.
        /// </summary>
        public TimeSpan Step { get; set; }

        public TimeSpan Period { get; set; }

        public DateTime Start { get => DateTimeUtc - SemiPeriod; }

        public DateTime End { get => DateTimeUtc + SemiPeriod; }

        /// <summary>
        /// Half of Period in ticks; for example, a 2 h period gives 1 h on either side of
        /// DateTimeUtc.
        /// </summary>
        public TimeSpan SemiPeriod { get => new TimeSpan(Period.Ticks / 2); }

        // Protected properties (in case InterpolationHandler class needs to be inherited for some reason
        // and need to reset spline at different timings)
        protected MatrixSpline J2000ToITRF { get; set; }

        protected MatrixSpline ITRFToJ2000 { get; set; }

        protected MatrixSpline J2000ToTEME { get; set; }

        protected MatrixSpline TEMEToJ2000 { get; set; }

        protected Matrix<double> J2000ToGCRF { get; }

        protected Matrix<double> GCRFToJ2000 { get; }

        // Public Methods

        public void UpdateFocusTime(DateTime utc)
        {
            // The threshold is half of SemiPeriod, a quarter of Period: with a 2 h period,
            // recentring happens only when utc is more than 30 min from the focus in either
            // direction.
            if ((utc - DateTimeUtc).Duration() > new TimeSpan(SemiPeriod.Duration().Ticks / 2))
            {
                DateTimeUtc = utc;
                ResetFrameSplines();
            }
        }

        public Matrix<double> GetFrameTransform(ReferenceFrame from, ReferenceFrame to, DateTime utc)
        {
            // Outside the sampled window the exact transform is computed directly.
            if (utc > End || utc < Start)
                return FrameConverter.GetTransform(from, to, utc);

            // Mixed pairs are composed through J2000: the right-hand matrix takes the vector into
            // J2000 and the left-hand one takes it out.
            switch (from)
            {
                case ReferenceFrame.J2000:
                    switch (to)
                    {
                        case ReferenceFrame.J2000:
                            break;
                        case ReferenceFrame.TEME:
                            return J2000ToTEME.Interpolate(utc);
                        case ReferenceFrame.GCRF:
                            return J2000ToGCRF;
                        case ReferenceFrame.ITRF:
                            return J2000ToITRF.Interpolate(utc);
                    }
                    break;
                case ReferenceFrame.TEME:
                    switch (to)
                    {
                        case ReferenceFrame.J2000:
                            return TEMEToJ2000.Interpolate(utc);
                        case ReferenceFrame.TEME:
                            break;
                        case ReferenceFrame.GCRF:
                            return J2000ToGCRF * TEMEToJ2000.Interpolate(utc);
                        case ReferenceFrame.ITRF:
                            return J2000ToITRF.Interpolate(utc) * TEMEToJ2000.Interpolate(utc);
                    }
                    break;
                case ReferenceFrame.GCRF:
                    switch (to)
                    {
                        case ReferenceFrame.J2000:
                            return GCRFToJ2000;
                        case ReferenceFrame.TEME:
                            return J2000ToTEME.Interpolate(utc) * GCRFToJ2000;
                        case ReferenceFrame.GCRF:
                            break;
                        case ReferenceFrame.ITRF:
                            return J2000ToITRF.Interpolate(utc) * GCRFToJ2000;
                    }
                    break;
                case ReferenceFrame.ITRF:
                    switch (to)
                    {
                        case ReferenceFrame.J2000:
                            return ITRFToJ2000.Interpolate(utc);
                        case ReferenceFrame.TEME:
                            return J2000ToTEME.Interpolate(utc) * ITRFToJ2000.Interpolate(utc);
                        case ReferenceFrame.GCRF:
                            return J2000ToGCRF * ITRFToJ2000.Interpolate(utc);
                        case ReferenceFrame.ITRF:
                            break;
                    }
                    break;
            }
            // Same-frame pairs break out to here and get the 3x3 identity, as do frames not listed
            // above.
            return Matrix<double>.Build.DiagonalIdentity(3, 3);
        }

        // Private/Protected Methods
        private void ResetFrameSplines()
        {
            var itrfList = new List<(DateTime utc, Matrix<double> mat)>();
            var j2kList = new List<(DateTime utc, Matrix<double> mat)>();
            var temeList = new List<(DateTime utc, Matrix<double> mat)>();
            var invTemeList = new List<(DateTime utc, Matrix<double> mat)>();

            // Samples from Start up to End inclusive; for example, Period 2 h with Step 30 min
            // gives five samples, at -60, -30, 0, +30 and +60 min.
            for (DateTime beg = DateTimeUtc - SemiPeriod; beg <= DateTimeUtc + SemiPeriod; beg += Step)
            {
                // Forward and inverse matrices are computed at each sample time and paired with
                // it.
                itrfList.Add((beg, FrameConverter.J2000ToITRF(beg)));
                j2kList.Add((beg, FrameConverter.ITRFToJ2000(beg)));
                temeList.Add((beg, FrameConverter.J2000ToTEME(beg)));
                invTemeList.Add((beg, FrameConverter.TEMEToJ2000(beg)));
            }
            J2000ToITRF = new MatrixSpline(itrfList);
            ITRFToJ2000 = new MatrixSpline(j2kList);
            J2000ToTEME = new MatrixSpline(temeList);
            TEMEToJ2000 = new MatrixSpline(invTemeList);
        }
    }
}
