/*
 * Treats a primary body and its orbiting secondary as a circular restricted three-body system,
 * deriving its quantities from both bodies' positions, velocities and masses at a requested UTC.
 * The barycenter and its velocity come from the mass ratio. The rotating (synodic) frame has x
 * toward the secondary, z along the orbit normal and y completing a right-handed set.
 * GetRotatingToPrimaryInertial builds a 6x6 position-velocity transform. The two mapping methods
 * use it or its inverse, the barycenter offset, and the characteristic length and time to convert
 * between nondimensional synodic states and J2000 state vectors.
 */
using Astro.DataTypes;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Linq;
using Astro.Conversions;
using MathNet.Spatial.Euclidean;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Units;
using Astro.Utils;
using MathNet.Numerics.Providers.LinearAlgebra;
using Astro.Simulation.Utils.Exceptions;

namespace Astro.CelestialBodies
{
    /// <summary>
    /// Classical 3-body problem specialization for a primary body and it's 
    /// satellite.
    /// </summary>
    public class CR3BPSystem
    {
        /// <summary>
        /// Rejects the same body passed twice, a secondary whose Parent is not the primary, and a
        /// lighter primary. Equal masses pass and give MassRatio 1.
        /// </summary>
        public CR3BPSystem(CelestialBody primary, CelestialBody secondary)
        {
            if (primary == secondary)
                throw new SimObjectException(
                    "Secondary body cannot also be the primary body.");

            if (secondary.Parent != primary)
                throw new SimObjectException(
                    "Cannot create system from these celestial bodies. " +
                    "Secondary must be a child of the primary.");

            if (primary.Mass < secondary.Mass)
                throw new ArgumentException(
                    "Primary must be more massive than secondary.");

            Primary = primary;
            Secondary = secondary;
        }

        public CelestialBody Primary { get; }

        public CelestialBody Secondary { get; }

        public DateTime DateTimeUtc => Primary.SimTimeUtc;

        /// <summary>
        /// m2/m1, at most 1 after the constructor check; for example, about 0.0123 for Earth and
        /// Moon.
        /// </summary>
        public double MassRatio => Secondary.Mass / Primary.Mass;

        #region Calculation Methods

        public Vector3D FindBarycenter(ReferenceFrame frame, DateTime utc)
        {
            var p1 = Primary.GetPosition(utc, frame);
            var p2 = Secondary.GetPosition(utc, frame);

            var rp2p1 = p2 - p1;
            var rp2p1_hat = rp2p1.Normalize();
            // d/(1 + m1/m2) equals d·m2/(m1+m2). With a ratio of 0.0123 and d = 384400 km, this
            // places the barycenter about 4671 km from the primary; a massless secondary makes it
            // 0.
            double bcenter_dist = rp2p1.Length / (1.0 + 1 / MassRatio);

            return p1 + rp2p1_hat.ScaleBy(bcenter_dist);
        }

        public LagrangePoints FindLagrangePoints(
            ReferenceFrame frame, DateTime utc)
        {
            // barycenter location
            Vector3D bcenter = FindBarycenter(frame, utc);

            // body position vector
            var pos_pri = Primary.GetPosition(utc, frame);
            var pos_sec = Secondary.GetPosition(utc, frame);

            // rotating frame basis vectors
            var rsp = pos_sec - bcenter;
            var rsb = pos_pri - bcenter;

            double rbarycenter_pri = rsb.Length;
            double rbarycenter_sec = rsp.Length;

            var x_hat = rsp.Normalize();
            // Here z comes from the secondary's own velocity in the given frame, unlike
            // GetRotatingToPrimaryInertial, which uses the velocity relative to the primary.
            var z_hat = x_hat.CrossProduct(Secondary.GetVelocity(utc, frame))
                    .Normalize();
            var y_hat = z_hat.CrossProduct(x_hat);

            // Full primary-secondary separation, since the barycenter lies between the two bodies.
            double rpp = rbarycenter_pri + rbarycenter_sec;

            // L1 lagrange point
            double rl1 = rpp * (1 - Math.Pow(MassRatio / 3.0, 1.0 / 3.0));

            // L2 lagrange point
            double rl2 = rbarycenter_sec * (1 + Math.Pow(MassRatio / 3.0, 1.0 / 3.0));

            // L3 lagrange point
            double rl3 = rbarycenter_pri + rbarycenter_sec *
                (1.0 + 5.0 * MassRatio / 12.0);

            // L4 lagrange point
            double x_l45 = rpp / 2.0;
            // L4 and L5 form equilateral triangles with the two bodies: half the separation along
            // x and √3/2 of it along ±y, measured from the primary.
            double y_l45 = Math.Sqrt(3) / 2.0 * rpp;

            // L{ 1 2 3 4 5 } lagrange point, r = {x, y, z} in inertial
            var l1_r_xyz = pos_pri + x_hat.ScaleBy(rl1);
            // L1 is offset from the primary, while L2 and L3 are offset from the barycenter,
            // matching how each distance was defined. For a ratio of 0.0123, (0.0041)^(1/3) ≈
            // 0.160, which puts L1 at about 0.84 of the separation.
            var l2_r_xyz = bcenter + x_hat.ScaleBy(rl2);
            var l3_r_xyz = bcenter - x_hat.ScaleBy(rl3);
            var l4_r_xyz = pos_pri + x_hat.ScaleBy(x_l45) + y_hat
                .ScaleBy(y_l45);
            var l5_r_xyz = pos_pri + x_hat.ScaleBy(x_l45) + y_hat.ScaleBy(-y_l45);

            // return the struct
            return new LagrangePoints()
            {
                L1 = l1_r_xyz,
                L2 = l2_r_xyz,
                L3 = l3_r_xyz,
                L4 = l4_r_xyz,
                L5 = l5_r_xyz,
                DateTimeUtc = utc,
                ReferenceFrame = frame,
            };
        }

        public Matrix<double> GetRotatingToPrimaryInertial(ReferenceFrame frame,
            DateTime utc)
        {
            FrameConverter.CheckIfInertial(frame, true);

            // body position vector
            var pos_pri = Primary.GetPosition(utc, frame);
            var pos_sec = Secondary.GetPosition(utc, frame);

            // body velocity vector
            var vel_pri = Primary.GetVelocity(utc, frame);
            var vel_sec = Secondary.GetVelocity(utc, frame);
            
            // rotating frame basis vectors
            var rsp = pos_sec - pos_pri;
            var vsp = vel_sec - vel_pri;

            var x_hat = rsp.Normalize();
            var z_hat = rsp.CrossProduct(vsp).Normalize();
            var y_hat = z_hat.CrossProduct(x_hat);

            // then we can calculate the angular velocity of the rotating frame
            double angvel = rsp.CrossProduct(vsp).Length / Math.Pow(rsp.Length, 2);

            // finally, assemble the transformation matrix (6x6)
            var Wi = Matrix<double>.Build
                .DenseOfColumnVectors(new[]
                {
                    x_hat             .ToVector(),
                    y_hat             .ToVector(),
                    z_hat             .ToVector(),
                });

            // Zero block, so the result is [[W,0],[S,W]]: positions map through W alone, while
            // velocities get W·v plus the rotation term S·r.
            var Os = Matrix<double>.Build.Dense(3, 3);

            // Columns are ω·y_hat, -ω·x_hat and 0, which is the time derivative of W for a frame
            // spinning at ω about z_hat. Here ω = |r×v|/|r|², which for a circular orbit reduces
            // to v/r.
            var St = Matrix<double>.Build
                .DenseOfArray(new double[,]
                {
                    {angvel * Wi[0, 1], -angvel * Wi[0, 0], 0},
                    {angvel * Wi[1, 1], -angvel * Wi[1, 0], 0},
                    {angvel * Wi[2, 1], -angvel * Wi[2, 0], 0},
                });

            // Element-by-element copy of Wi in the same orientation, not its transpose.
            var Wt = Matrix<double>.Build
                .DenseOfArray(new double[,]
                {
                    {Wi[0, 0], Wi[0, 1], Wi[0, 2]},
                    {Wi[1, 0], Wi[1, 1], Wi[1, 2]},
                    {Wi[2, 0], Wi[2, 1], Wi[2, 2]},
                });

            // array the tranform together
            return Matrix<double>.Build.DenseOfMatrixArray(new Matrix<double>[,]
            {
                {Wt, Os},
                {St, Wt},
            });
        }

        /// <summary>
        /// Inverts the whole 6x6 matrix numerically, and so inherits the forward transform's frame
        /// check and geometry.
        /// </summary>
        public Matrix<double> GetPrimaryInertialToRotating(ReferenceFrame frame,
            DateTime utc)
        {
            return GetRotatingToPrimaryInertial(frame, utc).Inverse();
        }

        public StateVector MapSynodicToStateVector(Vector<double> synodicState,
            DateTime utc, ReferenceFrame frame)
        {
            // Only the length is checked; the entries are read as x, y, z, vx, vy, vz.
            if (synodicState.Count != 6)
                throw new ArgumentException(
                    "synodicState must be a 6D vector.");

            // this returns dimensional units: velocity is kilometers per second
            // and position is in kilometers.
            var Rri = GetRotatingToPrimaryInertial(ReferenceFrame.J2000, utc);

            // scale based on the characteristic length and time
            double rscale = GetCharacteristicLengthKm(utc);
            // L/T in km/s. Earth-Moon with L ≈ 384400 km and m1+m2 ≈ 6.05e24 kg gives T ≈ 375000
            // s, so one nondimensional velocity unit is about 1.02 km/s.
            double vscale = rscale * NormalizeTime(TimeSpan.FromSeconds(1), utc);

            var dimState = Vector<double>.Build.DenseOfArray(new[]
            {
                synodicState[0] * rscale,
                synodicState[1] * rscale,
                synodicState[2] * rscale,
                synodicState[3] * vscale,
                synodicState[4] * vscale,
                synodicState[5] * vscale,
            });

            // multiply by the state vector
            var r = Rri * dimState;

            // Both the transform and the barycenter offsets are in J2000, so the sum is a J2000
            // state; it is converted to the requested frame only at the end.
            Vector3D bcenter_eci = FindBarycenter(ReferenceFrame.J2000, utc);
            Vector3D bvel_eci = FindBarycenterVelocity(ReferenceFrame.J2000, utc);
            r += Vector<double>.Build
                .DenseOfArray(new[]
                {
                    bcenter_eci.X,
                    bcenter_eci.Y,
                    bcenter_eci.Z,
                    bvel_eci.X,
                    bvel_eci.Y,
                    bvel_eci.Z,
                });

            return new StateVector(r[0], r[1], r[2], r[3], r[4], r[5],
                utc, ReferenceFrame.J2000).TransformTo(frame);
        }

        /// <summary>
        /// Reverses MapSynodicToStateVector step by step: convert to J2000, subtract the barycenter
        /// state, apply the inverse transform, then divide by the same scales.
        /// </summary>
        public Vector<double> MapSVToSynodic(StateVector sv)
        {
            // get the cartesian state as an ECI state
            var eci = sv.TransformTo(ReferenceFrame.J2000);
            var utc = eci.EpochUtc;

            // get the barycenter position vector in the simulation frame
            var bcenter = FindBarycenter(ReferenceFrame.J2000, utc);
            var bvel = FindBarycenterVelocity(ReferenceFrame.J2000, utc);

            // shift the state vector so it is wrt the barycenter
            var inertial = eci.ToVector();
            var inertial_wrt_bcenter = Vector<double>.Build.DenseOfArray(
                new double[]
                {
                    inertial[0] - bcenter.X,
                    inertial[1] - bcenter.Y,
                    inertial[2] - bcenter.Z,
                    inertial[3] - bvel.X,
                    inertial[4] - bvel.Y,
                    inertial[5] - bvel.Z,
                });

            // get the reverse transform
            var Rir = GetPrimaryInertialToRotating(ReferenceFrame.J2000, utc);

            // get the normalized cartesian data
            double rscale = GetCharacteristicLengthKm(utc);

            double vscale = rscale * NormalizeTime(TimeSpan.FromSeconds(1), utc);

            var s = Rir * inertial_wrt_bcenter;
            return Vector<double>.Build.DenseOfArray(new[]
            {
                s[0] / rscale,
                s[1] / rscale,
                s[2] / rscale,
                s[3] / vscale,
                s[4] / vscale,
                s[5] / vscale,
            });
        }

        /// <summary>
        /// Uses the same weight m2/(m1+m2) as FindBarycenter, so this is the time derivative of the
        /// barycenter position.
        /// </summary>
        private Vector3D FindBarycenterVelocity(ReferenceFrame frame, DateTime utc)
        {
            var v1 = Primary.GetVelocity(utc, frame);
            var v2 = Secondary.GetVelocity(utc, frame);
            return v1 + (v2 - v1).ScaleBy(1.0 / (1.0 + 1 / MassRatio));
        }

        /// <summary>
        /// Divides tspan by T = sqrt(L³/(G(m1+m2))), with L in metres. G is in SI units, so masses
        /// must be in kg; one nondimensional unit is a circular period at separation L divided by
        /// 2π.
        /// </summary>
        public double NormalizeTime(TimeSpan tspan, DateTime utc)
        {
            double m1 = Primary.Mass;
            double m2 = Secondary.Mass;
            double gconst = 6.67408E-11;

            double lengthKm = GetCharacteristicLengthKm(utc);
            double timeSeconds = Math.Sqrt(Math.Pow(lengthKm * 1000, 3) / (gconst * (m1 + m2)));

            return tspan.TotalSeconds / timeSeconds;
        }

        /// <summary>
        /// Current separation, recomputed on every call, so both scale factors change with epoch if
        /// the separation changes. NormalizeTime's ×1000 treats the value as km.
        /// </summary>
        public double GetCharacteristicLengthKm(DateTime utc)
        {
            var pos_pri = Primary.GetPosition(utc, ReferenceFrame.J2000);
            var pos_sec = Secondary.GetPosition(utc, ReferenceFrame.J2000);
            var del = pos_sec - pos_pri;

            return del.Length;
        }

        #endregion
    }
}
