/*
 * Holds a velocity change to apply at one instant, along with the reference frame in which its
 * components are expressed.
 */
using Astro.DataTypes;
using Astro.Numerics;
using Astro.OrbitDetermination;
using Astro.Utils.Enums;
using System;

namespace Astro.Maneuvers
{
    public struct Maneuver
    {
        /// <summary>
        /// When no frame is given, J2000 is used; the time is stored as passed, without any
        /// conversion of its Kind to UTC.
        /// </summary>
        public Maneuver(DateTime utc, MathNet.Spatial.Euclidean.Vector3D dv, ReferenceFrame frame = ReferenceFrame.J2000)
        {
            DateTimeUtc = utc;
            DeltaV = dv;
            ReferenceFrame = frame;
        }

        public DateTime DateTimeUtc { get; set; }
        public MathNet.Spatial.Euclidean.Vector3D DeltaV { get; set; }
        public ReferenceFrame ReferenceFrame { get; set; }
     }
}
