using Astro.Simulation.Utils;
using Astro.Simulation.Utils.Exceptions;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using System;

namespace Astro.Simulation
{
    /// <summary>
    /// A simulation object mounted on a parent (satellite or ground site) that points along a boresight.
    /// Without a target the boresight points nadir, towards the parent's central body.
    /// </summary>
    [Serializable]
    public class AttitudeProvider : SimObject<SimObject>
    {
        /// <summary>
        /// The object this provider is pointed at, if any.
        /// </summary>
        public SimObject Target { get; private set; }

        /// <summary>
        /// Points the boresight of this provider at another simulation object.
        /// </summary>
        public void PointToTarget(SimObject target)
        {
            CheckIfSelf(target, true);
            Target = target;
        }

        /// <summary>
        /// Gets the boresight direction at the given time in the given frame.
        /// </summary>
        public UnitVector3D GetAttitude(DateTime utc, ReferenceFrame frame)
        {
            Vector3D position = GetPosition(utc, frame);
            return (Target == null ? position.Negate() : Target.GetPosition(utc, frame) - position).Normalize();
        }

        public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame) =>
            (Parent ?? throw new SimObjectException("Attitude provider has no parent.")).GetPosition(utc, frame);

        public override Vector3D GetVelocity(DateTime utc, ReferenceFrame frame) =>
            (Parent ?? throw new SimObjectException("Attitude provider has no parent.")).GetVelocity(utc, frame);
    }
}
