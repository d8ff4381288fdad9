using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using Astro.DataTypes.Utils;
using Astro.Conversions;
using Astro.Utils.Enums;

namespace Astro.DataTypes {
    /// <summary>
    /// Represents observations of a particular satellite from a sensor.
    /// </summary>
    /// <remarks>
    /// This uses the <see cref="Measurement"/> as the base type.
    /// The underlying measurements available from this class
    /// are position and velocity. If a sensor provides angles,
    /// these angles must be converted into cartesian reprsentation
    /// via <seealso cref="FrameConverter.AzElRangeToITRF"/> or other
    /// <see cref="FrameConverter"/> conversion.
    /// </remarks>
    /// <remarks>
    /// Note that the base <see cref="Astro.DataTypes.Utils.Measurement"/>
    /// will produce the vector via position and velocity stacking.
    /// </remarks>
    public class Observation : Measurement {

        /// <summary>
        /// Without a covariance, the 3×3 covariance is all zeros.
        /// </summary>
        public Observation(DateTime t, Vector3D r, ReferenceFrame frame = ReferenceFrame.J2000) 
            : this(t, r, Matrix<double>.Build.DenseDiagonal(3, 3, 0), frame) { }

        /// <summary>
        /// The three uncertainties go on the covariance diagonal unchanged and are also kept as the
        /// Uncertainties vector.
        /// </summary>
        public Observation(DateTime t, Vector3D r, Vector3D uncertainties, ReferenceFrame frame = ReferenceFrame.J2000)
            : this(t, r, Matrix<double>.Build.DiagonalOfDiagonalVector(uncertainties.ToVector()), frame) {
            Uncertainties = uncertainties.ToVector();
        }

        public Observation(DateTime t, Vector3D r, Matrix<double> covariance, ReferenceFrame frame = ReferenceFrame.J2000) : base(t, r.ToVector(), covariance) {
            Position = r;
            Frame = frame;
        }

        /// <summary>
        /// The measurement vector has six entries, position first and then velocity. The covariance
        /// is handed to the base as given.
        /// </summary>
        public Observation(DateTime t, Vector3D r, Vector3D v, Matrix<double> covariance, ReferenceFrame frame = ReferenceFrame.J2000) 
            : base(t, Vector<double>.Build.DenseOfArray(new[] { r.X, r.Y, r.Z, v.X, v.Y, v.Z }), covariance) {
            Position = r;
            Velocity = v;
            Frame = frame;
        }

        public Observation(StateVector sv, Matrix<double> covariance) : this(sv.EpochUtc, sv.Position, sv.Velocity, covariance, sv.ReferenceFrame) {
            
        }

        /// <summary>
        /// The base measurement vector here is the azimuth/elevation/range vector. Position and
        /// Velocity hold the cartesian state in the requested frame.
        /// </summary>
        public Observation(DateTime t, AzElRange aer, LLA site, Matrix<double> covariance, 
            ReferenceFrame frame = ReferenceFrame.J2000) 
            : base(t, aer.ToVector(), covariance) {

            // this method also converts to the ECEF
            var (itrfPos, itrfVel) = FrameConverter.AzElRangeToITRF(aer, site);
            Vector3D pos;
            Vector3D? vel;
            Matrix<double> trans;
            // When a velocity exists and the target frame is not ITRF, the state goes through
            // J2000 first, because ITRFToJ2000 converts position and velocity together. Otherwise
            // the ITRF state is only rotated by the ITRF-to-target transform.
            if (frame != ReferenceFrame.ITRF && itrfVel.HasValue) {
                (pos, vel) = FrameConverter.ITRFToJ2000(t, itrfPos, itrfVel.Value);
                trans = FrameConverter.GetTransform(ReferenceFrame.J2000, frame, t);
                pos = pos.TransformBy(trans);
                vel = vel.Value.TransformBy(trans);
            } else {
                trans = FrameConverter.GetTransform(ReferenceFrame.ITRF, frame, t);
                pos = itrfPos.TransformBy(trans);
                // Velocity stays null when the conversion gives none.
                vel = itrfVel?.TransformBy(trans);
            }
            Position = pos;
            Velocity = vel;
            Frame = frame;
        }

        /// <summary>
        /// The zero covariance is sized to the length of the azimuth/elevation/range vector.
        /// </summary>
        public Observation(DateTime t, AzElRange aer, LLA site, ReferenceFrame frame = ReferenceFrame.J2000) : 
            this(t, aer, site, Matrix<double>.Build.DenseDiagonal(aer.ToVector().Count, 0), frame) {}


        public Vector3D Position { get; protected set; }
        public Vector3D? Velocity { get; protected set; }
        public ReferenceFrame Frame { get; protected set; }
    }
}
