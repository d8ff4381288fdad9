using System;
using Astro.Conversions;
using Astro.DataTypes;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;

namespace Astro.Propagation.ForceModels
{
    /// <summary>
    /// Base abstract class for all force models. Force models are expressed in Cartesian acceleration in any given frame. All classes that extend
    /// <see cref="ForceModel"/> can be either inertial or non-inertial. Reference frame-independent force model must be marked with 
    /// <see cref="IsFrameIndependent"/> = true. All non-inertial force models must be defined in a terrestrial frame (i.e. <see cref="ReferenceFrame.ITRF"/>,
    /// <see cref="ReferenceFrame.ITOD"/>)
    /// </summary>
    public abstract class ForceModel : IForceModel
    {
        /// <summary>
        /// Checks wheter this <see cref="ForceModel"/> is reference frame dependent or not
        /// </summary>
        protected abstract bool IsFrameIndependent { get; }

        /// <summary>
        /// This is the frame ComputeForceModel works in. For frame-independent models it is
        /// overwritten with the caller's frame on every call.
        /// </summary>
        protected ReferenceFrame ForceModelFrame { get; set; }

        /// <summary>
        /// Retrieves the perturbing acceleration of this <see cref="ForceModel"/> given a <see cref="StateVector"/>
        /// </summary>
        /// <param name="sv"><see cref="StateVector"/> Base <see cref="StateVector"/></param>
        /// <returns>A <see cref="Vector3D"/> containing the perturbing acceleration of this <see cref="ForceModel"/></returns>
        public Vector3D GetAcceleration(StateVector sv)
        {
            // The caller's frame is kept so the result is rotated back into it, not left in
            // ForceModelFrame.
            ReferenceFrame frame = sv.ReferenceFrame;
            // This is set before TransformTo, so frame-independent models receive the state in its
            // own frame unchanged.
            if (IsFrameIndependent) ForceModelFrame = frame;
            // Frame-dependent models get the state converted into ForceModelFrame before
            // evaluation.
            sv = sv.TransformTo(ForceModelFrame);
            DateTime t = sv.EpochUtc;
            Vector3D r = sv.Position;
            Vector3D v = sv.Velocity;
            return GetAcceleration(t, r, v, frame);
        }

        /// <summary>
        /// Retrieves the perturbing acceleration of this <see cref="ForceModel"/> given a <see cref="DateTime"/> UTC, 
        /// position and velocity vector and coordinate frame
        /// </summary>
        /// <param name="t">Current UTC epoch <see cref="DateTime"/></param>
        /// <param name="r">Position <see cref="Vector3D"/> <see cref="StateVector.Position"/></param>
        /// <param name="v">Velocity <see cref="Vector3D"/> <see cref="StateVector.Velocity"/></param>
        /// <param name="f">Reference coordinate frame</param>
        /// <returns>A <see cref="Vector3D"/> containing the perturbing acceleration of this <see cref="ForceModel"/></returns>
        public Vector3D GetAcceleration(DateTime t, Vector3D r, Vector3D v, ReferenceFrame f)
        {
            // For frame-independent models the transform below goes from f to f.
            if (IsFrameIndependent) ForceModelFrame = f;
            // The acceleration is computed in ForceModelFrame and then rotated into f at epoch t.
            return ComputeForceModel(t, r, v).TransformBy(FrameConverter.GetTransform(ForceModelFrame, f, t));
        }

        /// <summary>
        /// Computes the acceleration perturbation of this <see cref="ForceModel"/>
        /// </summary>
        /// <param name="t">Current UTC epoch <see cref="DateTime"/></param>
        /// <param name="r">Position <see cref="Vector3D"/> <see cref="StateVector.Position"/></param>
        /// <param name="v">Velocity <see cref="Vector3D"/> <see cref="StateVector.Velocity"/></param>
        /// <returns>A <see cref="Vector3D"/> containing the perturbing acceleration of this <see cref="ForceModel"/></returns>
        protected abstract Vector3D ComputeForceModel(DateTime t, Vector3D r, Vector3D v);
    }
}
