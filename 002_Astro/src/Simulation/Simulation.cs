using System;
using Astro.CelestialBodies;
using Astro.Simulation.Utils;
using Astro.Utils.Enums;
using Newtonsoft.Json;

namespace Astro.Simulation
{
    /// <summary>
    /// General simulation. All coordinates should be calculated in J2K.
    /// </summary>
    [Serializable]
    public class Simulation<TPrimaryBody> where TPrimaryBody : CelestialBody
    {
        #region Public Events

        /// <summary>
        /// Event handler for time update.
        /// </summary>
        public event Action<DateTime> TimeUpdated;

        /// <summary>
        /// Event handler for frame update.
        /// </summary>
        public event Action<ReferenceFrame> FrameUpdated;

        #endregion

        #region Public Fields

        /// <summary>
        /// Default interpolation step when updating reference frames.
        /// </summary>
        public static TimeSpan DefaultFrameInterpolationStep = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Default time span used when updating reference frames.
        /// </summary>
        public static TimeSpan DefaultFrameInterpolationSpan = TimeSpan.FromDays(7);

        #endregion

        #region Public Properties

        /// <summary>
        /// Current simulation time in UTC.
        /// </summary>
        [JsonProperty("sim_time_utc")]
        public DateTime SimTimeUtc => Primary.SimTimeUtc;

        /// <summary>
        /// Current simulation reference frame.
        /// </summary>
        [JsonProperty("sim_frame")]
        public ReferenceFrame SimFrame => Primary.SimFrame;

        /// <summary>
        /// Available precomputed frame transforms.
        /// </summary>
        [JsonIgnore]
        public InterpolationHandler SimInterpHandler { get => Primary.SimInterpHandler; set => Primary.SimInterpHandler = value; }

        /// <summary>
        /// Origin of the simulation.
        /// </summary>
        [JsonProperty("primary")]
        public TPrimaryBody Primary { get; }

        #endregion

        #region Public Constructors

        public Simulation(TPrimaryBody primary, DateTime startTime, ReferenceFrame simFrame)
        {
            Primary = primary;
            Primary.SimTimeUtc = startTime;
            Primary.SimFrame = simFrame;
            Primary.SimInterpHandler = new InterpolationHandler(startTime, DefaultFrameInterpolationStep, DefaultFrameInterpolationSpan);

            // Time and frame handlers - two objects cannot have events triggered
            Primary.TimeUpdated += new Action<DateTime>(t => { if (t != SimTimeUtc) TimeUpdated?.Invoke(t); });
            Primary.FrameUpdated += new Action<ReferenceFrame>(f => { if (f != SimFrame) FrameUpdated?.Invoke(f); });
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Update the time - the time matches the simulation.
        /// </summary>
        public void UpdateTime(DateTime utc)
        {
            // Update current task frame
            Primary.SimInterpHandler.UpdateFocusTime(utc);

            Primary.SimTimeUtc = utc;
            TimeUpdated?.Invoke(utc);
        }

        /// <summary>
        /// Update the reference frame - simulation matches the update.
        /// </summary>
        public void UpdateFrame(ReferenceFrame frame)
        {
            // Update all frames in computation
            Primary.SimFrame = frame;

            FrameUpdated?.Invoke(frame);
        }

        /// <summary>
        /// Update the frame interpolation handler.
        /// </summary>
        public void UpdateSimInterpHandler(TimeSpan step, TimeSpan span)
        {
            if (step > span) throw new ArgumentException("Step cannot be greater than span.");
            SimInterpHandler = new InterpolationHandler(SimTimeUtc, step, span);
        }

        #endregion
    }
}
