using System;
using System.Linq;
using Astro.DataTypes;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using Newtonsoft.Json.Linq;
using Astro.Utils;

namespace Astro.Maneuvers {
    /// <summary>
    /// Optimal single or bi-impulsive transfers moving between two orbital elements.
    /// </summary>
    public static class Transfers {
        /// <summary>
        /// Wrapper function that generates the minimum Δv between a target and a chaser.
        /// </summary>
        /// <remarks>
        /// This doesn't consider plane changes anywhere.
        /// This assumes that the chaser is the prior state and the
        /// source of the chaser is in the <see cref="ReferenceFrame.J2000"/> reference frame.
        /// </remarks>
        /// <param name="s0">The initial chaser state.</param>
        /// <param name="s1">The target state (∀ direction).</param>
        /// <param name="maxT">The maximum allowed transfer time.</param>
        /// <param name="mu">Standard gravitational parameter.</param>
        /// <returns>The minimum Δv maneuver.</returns>
        public static ManeuverSequence SelectMinEnergyTransfer(StateVector s0, StateVector s1, double maxT,
            double mu = Constants.MuKm) {
            // The target's semi-major axis is used as the destination radius.
            var e1 = s1.ToElset(mu);
            var raT = e1.SemiMajorAxisKm;
            var periRatio = raT / s0.Position.Length;
            var raToPeri = raT;
            // The intermediate radius grows in 1000 km steps while the two half-ellipse times
            // still fit within 90% of maxT. If even the first check fails, it stays equal to raT.
            while (maxT * 0.9 >= Math.PI * Math.Sqrt(Math.Pow((s0.Position.Length + raToPeri) / 2, 3) / mu) +
                   Math.PI * Math.Sqrt(Math.Pow((raToPeri + raT) / 2, 3) / mu))
                raToPeri += 1000;
            // Below a radius ratio of 11.94, Hohmann needs less Δv than any bi-elliptic transfer.
            if (periRatio < 11.94) return HohmannTransfer(s0, raT, mu);

            // Between 11.94 and 15.58, the choice depends on how far out the intermediate radius
            // is, which the threshold pairs below check.
            var checkHohmannLimits = periRatio >= 11.94 && periRatio < 15.58;
            var apoPeriRatio = raToPeri / s0.Position.Length;
            if (checkHohmannLimits && periRatio >= 15.0 && apoPeriRatio >= 18.19) return BiellipticTransfer(s0, raT, raToPeri, mu);
            if (checkHohmannLimits && periRatio >= 14.0 && apoPeriRatio >= 26.10) return BiellipticTransfer(s0, raT, raToPeri, mu);
            if (checkHohmannLimits && periRatio >= 13.0 && apoPeriRatio >= 48.90) return BiellipticTransfer(s0, raT, raToPeri, mu);
            // At a ratio of 15.58 or more, the bi-elliptic transfer is chosen.
            return checkHohmannLimits ? HohmannTransfer(s0, raT, mu) : BiellipticTransfer(s0, raT, raToPeri, mu);
        }

        /// <summary>
        /// Bi-impulsive transfer maneuver that transfers between an initial state at t<sub>0</sub> and a final state.
        /// </summary>
        /// <param name="initialState">The starting state containing time, position, and velocity.</param>
        /// <param name="targetSma">The final semi-major axis of the final orbit (km).</param>
        /// <param name="mu">The standard gravitational parameter.</param>
        /// <returns>The Δv required to go from <c>s0</c> to <c>s1</c>.</returns>
        public static ManeuverSequence HohmannTransfer(StateVector initialState, double targetSma,
            double mu = Constants.MuKm) {
            var maneuverSequence = new ManeuverSequence();
            var r1Vec = initialState.Position;
            var v0Vec = initialState.Velocity;

            var r0 = r1Vec.Length;
            var v0 = v0Vec.Length;
            /*
             * Compute the opposite position location at target SMA.
             * This ensures the target and chaser are coplanar for Hohmann.
             */
            var r1Vec2 = r1Vec.Negate().ScaleBy(targetSma / r0);
            var r1 = r1Vec2.Length;

            var v1 = Math.Sqrt(mu / targetSma);
            // The arrival velocity is the circular speed at targetSma, pointing opposite the
            // initial velocity.
            var v1Vec2 = v0Vec.Negate().ScaleBy(v1 / v0);
            var epoch0 = initialState.EpochUtc;
            // sma of the transfer orbit
            var transferSma = (r1Vec.Length + r1Vec2.Length) / 2;
            // req velocities to adapt orbit
            var transferVr1 = Math.Sqrt(2 * mu / r0 - mu / transferSma);
            var transferVr2 = Math.Sqrt(2 * mu / r1 - mu / transferSma);
            // velocity maneuvers
            var dv1 = v0Vec.Normalize().ScaleBy(transferVr1 - v0);
            var dv2 = v1Vec2.Normalize().ScaleBy(v1 - transferVr2);
            // epoch uses T / 2 expression
            var epoch1 = epoch0.AddSeconds(Math.PI * Math.Sqrt(Math.Pow(transferSma, 3) / mu));
            maneuverSequence.Add(new Maneuver(epoch0, dv1, ReferenceFrame.J2000));
            maneuverSequence.Add(new Maneuver(epoch1, dv2, ReferenceFrame.J2000));
            return maneuverSequence;
        }

        /// <summary>
        /// Bielliptic transfer maneuver that transfers between an initial state and a target, given an apoapsis.
        /// </summary>
        /// <remarks>This only supports bi-impulsive maneuvers as discussed in Vallado.</remarks>
        /// <param name="initialState">The starting state containing time, position, and velocity.</param>
        /// <param name="targetSma">The final semi-major axis of the final orbit (km).</param>
        /// <param name="apoapsis">The radius of the vertex of the transfer ellipse (km).</param>
        /// <param name="mu">The standard gravitational parameter.</param>
        /// <returns></returns>
        public static ManeuverSequence BiellipticTransfer(StateVector initialState, double targetSma, double apoapsis,
            double mu = Constants.MuKm) {
            var maneuverSequence = new ManeuverSequence();
            var r0Vec = initialState.Position;
            var v0Vec = initialState.Velocity;

            var r0 = r0Vec.Length;
            var r1Vec = r0Vec.Negate().ScaleBy(targetSma / r0);
            var r1 = r1Vec.Length;
            // braking impulse and mvr
            var v0 = v0Vec.Length;
            // cvr
            var v1 = Math.Sqrt(mu / targetSma);
            var v1Vec2 = v0Vec.Negate().ScaleBy(v1 / v0);
            var epoch0 = initialState.EpochUtc;
            // There are two half-ellipses: r0 out to the apoapsis, then the apoapsis to r1.
            var sma0 = (r0 + apoapsis) / 2;
            var sma1 = (apoapsis + r1) / 2;
            // velocities there and back
            var v01 = Math.Sqrt(2 * mu / r0 - mu / sma0);
            var v11 = Math.Sqrt(2 * mu / apoapsis - mu / sma0);
            var v012 = Math.Sqrt(2 * mu / apoapsis - mu / sma1);
            var v112 = Math.Sqrt(2 * mu / r1 - mu / sma1);
            // velocity maneuvers
            var dv1 = v0Vec.Normalize().ScaleBy(v01 - v0);
            var dv2 = v1Vec2.Normalize().ScaleBy(v012 - v11);
            var dv3 = v0Vec.Normalize().ScaleBy(v1 - v112);
            // epoch uses T / 2 expression
            var epoch1 = epoch0.AddSeconds(Math.PI * Math.Sqrt(Math.Pow(sma0, 3) / mu));
            var epoch2 = epoch1.AddSeconds(Math.PI * Math.Sqrt(Math.Pow(sma1, 3) / mu));
            maneuverSequence.Add(new Maneuver(epoch0, dv1, initialState.ReferenceFrame));
            maneuverSequence.Add(new Maneuver(epoch1, dv2, initialState.ReferenceFrame));
            maneuverSequence.Add(new Maneuver(epoch2, dv3, initialState.ReferenceFrame));
            return maneuverSequence;
        }

        /// <summary>
        /// Computes a phasing maneuver for the chaser to be coplanar in the target's orbital path.
        /// </summary>
        /// <param name="chase">The chaser vehicle.</param>
        /// <param name="target">The target to match the chaser.</param>
        /// <param name="mu">The standard gravitational parameter.</param>
        /// <returns>The required maneuver to be coplanar.</returns>
        public static Maneuver PhasingManeuver(StateVector chase, StateVector target,
            double mu = Constants.MuKm) {
            var elset0 = chase.ToElset(mu);
            var elset1 = target.ToElset(mu);
            var raT = elset1.SemiMajorAxisKm;
            var r0 = chase.Position.Length;
            // The phase gap is wrapped into [0, 2π).
            var dTheta = MathUtils.WrapOneRevUnsigned(elset1.TrueAnom - elset0.TrueAnom).Radians;
            // The phasing orbit period is dThetaC/ω, and its semi-major axis comes from Kepler's
            // third law. Example: a gap of π/2 gives a period of 0.75 of the target's, so raD ≈
            // 0.825·raT.
            var dThetaC = 2 * Math.PI - dTheta;
            // ω
            var omega = Math.Sqrt(mu / Math.Pow(raT, 3));
            // raD
            var raD = Math.Pow(mu * Math.Pow(dThetaC / 2 / Math.PI / omega, 2), 1.0 / 3.0);
            var vd = Math.Sqrt(2 * mu / r0 - mu / raD);
            var vVec = chase.Velocity;
            // The burn rescales the current velocity to vd and keeps its direction.
            return new Maneuver(chase.EpochUtc, vVec.ScaleBy(vd / vVec.Length) - vVec, ReferenceFrame.J2000);
        }
    }
}
