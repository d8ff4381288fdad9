using System;
using System.Linq;
using MathNet.Spatial.Euclidean;
using MathNet.Numerics.LinearAlgebra;
using Astro.Numerics;
using Newtonsoft.Json;
using Astro.Simulation.Utils.Exceptions;
using Astro.Utils.Enums;
using Astro.Conversions;

namespace Astro.Simulation.Utils
{
    /// <summary>
    /// A base class for all simulation objects.  All orbital information should be able to return a <see cref="Vector3D"/>
    /// given a <see cref="DateTime"/> and a <see cref="ReferenceFrame"/>
    /// </summary>
    [Serializable]
    public abstract class SimObject
    {
        /// <summary>
        /// Invoked when this simulation object's time has been changed.
        /// </summary>
        public event Action<DateTime> TimeUpdated;

        /// <summary>
        /// Invoked when the simulation object's reference frame has been changed.
        /// </summary>
        public event Action<ReferenceFrame> FrameUpdated;

        /// <summary>
        /// Invoked when a parent is added to this simulation object.
        /// </summary>
        public event Action<SimObject> ParentAdded;

        /// <summary>
        /// Invoked when a parent is removed from this simulation object.
        /// </summary>
        public event Action<SimObject> ParentRemoved;

        #region Public Properties

        #region Simulation Utilities

        /// <summary>
        /// A null value means the handler is inherited from Parent.
        /// </summary>
        private InterpolationHandler _interp = null;

        [JsonIgnore]
        public virtual SimObject Parent
		{
            // The parent is stored untyped and cast back on read.
            get => _parent as SimObject;
			protected internal set
			{
				// Assigning null clears the parent and raises ParentRemoved with null rather than
				// with the previous parent.
				if (value != null)
				{
                    _parent = value;
                    // OnParentAdded runs after the field is set, so the parent is already visible
                    // when time, frame and handler are copied.
                    OnParentAdded(value);
				}
				else
				{
                    _parent = null;
                    OnParentRemoved(value);
				}
			}
		}

        /// <summary>
        /// Returns the simulation object position given <see cref="SimTimeUtc"/> and <see cref="SimFrame"/>.  Requires
        /// a set time and frame.
        /// </summary>
        [JsonIgnore]
        public Vector3D SimPosition { get => GetPosition(SimTimeUtc, SimFrame); }

        /// <summary>
        /// Returns the simulation object velocity given <see cref="SimTimeUtc"/> and <see cref="SimFrame"/>.  Requires
        /// a set time and frame.
        /// </summary>
        [JsonIgnore]
        public Vector3D SimVelocity { get => GetVelocity(SimTimeUtc, SimFrame); }

        /// <summary>
        /// Gets and sets the simulation object interpolation handler object.  If property is set on the parent, children will inherit
        /// interpolation object automatically.  If left unset, frame transformations are computed on a per-call basis.
        /// </summary>
        [JsonIgnore]
        public InterpolationHandler SimInterpHandler
        {
            get
            {
                var interpHandler = _interp;
                if (interpHandler == null)
                {
                    // Each ancestor applies the same rule, so the nearest non-null handler up the
                    // chain is used.
                    interpHandler = Parent?.SimInterpHandler;
                }
                return interpHandler;
            }
            protected internal set => _interp = value;
        }

        /// <summary>
        /// Gets and sets the simulation object time in Coordinated Universal Time (UTC).
        /// Setting this will update all frame transformations if interpolation utility is set.
        /// </summary>
        [JsonIgnore]
        public DateTime SimTimeUtc
        {
            // While a parent exists, reads return the parent's time and ignore _utc. Writes still
            // store locally and raise TimeUpdated.
            get => Parent?.SimTimeUtc ?? _utc;
            protected internal set => OnTimeUpdated(value);
        }

        /// <summary>
        /// Gets and sets the simulation object reference frame.  Only recommended for use in the highest level simulation object.
        /// All children will inherit the frame from parent upon being added to the object instance.
        /// </summary>
        [JsonIgnore]
        public ReferenceFrame SimFrame
		{
			// Reads come from the parent when one exists, in the same way as SimTimeUtc.
			get => Parent?.SimFrame ?? _frame;
			protected internal set => OnFrameUpdated(value);
		}
		#endregion

		#endregion

		#region Protected Fields
		protected static readonly Vector3D Zero = new Vector3D(0, 0, 0);

		private DateTime _utc;
		private ReferenceFrame _frame;

        private object _parent;


        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the simulation object position.
        /// </summary>
        /// <param name="utc">The desired time to query.</param>
        /// <param name="frame">The desired reference frame to query.</param>
        /// <returns>Position vector.</returns>
        public abstract Vector3D GetPosition(DateTime utc, ReferenceFrame frame);

        /// <summary>
        /// Gets the simulation object velocity.
        /// </summary>
        /// <param name="utc">The desired time to query.</param>
        /// <param name="frame">The desired reference frame to query.</param>
        /// <returns>Velocity vector.</returns>
        public abstract Vector3D GetVelocity(DateTime utc, ReferenceFrame frame);

        public Vector3D GetPosition(DateTime utc) => GetPosition(utc, SimFrame);

        public Vector3D GetVelocity(DateTime utc) => GetVelocity(utc, SimFrame);

        public Matrix<double> GetFrameTransform(ReferenceFrame from, ReferenceFrame to, DateTime utc)
        {
            // With no handler set, every call computes the transform directly.
            if (SimInterpHandler == null)
                return FrameConverter.GetTransform(from, to, utc);

            // The window bounds are inclusive. Times outside them bypass the splines.
            if (utc <= SimInterpHandler.End && utc >= SimInterpHandler.Start)
                return SimInterpHandler.GetFrameTransform(from, to, utc);

            return FrameConverter.GetTransform(from, to, utc);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// This writes the field directly, with no FrameUpdated event and no cascade to children.
        /// It is allowed only on an object without a parent.
        /// </summary>
        protected void SetFrame(ReferenceFrame frame)
        {
            if (Parent == null)
                _frame = frame;
            else
                throw new ArgumentException("This method cannot be used if object has a parent.");
        }

        /// <summary>
        /// Like SetFrame, this bypasses TimeUpdated and is allowed only without a parent.
        /// </summary>
        protected void SetTime(DateTime utc)
        {
            if (Parent == null)
                _utc = utc;
            else
                throw new ArgumentException("This method cannot be used if object has a parent.");
        }

        protected bool CheckIfSelf(SimObject other, bool throwError = false)
        {
            // SimObject defines no == overload, so this compares references.
            if (this == other)
            {
                if (throwError) throw new Exception("Cannot compare an object to itself.");
                return true;
            }
            return false;
        }

        protected virtual void OnFrameUpdated(ReferenceFrame frame)
        {
            _frame = frame;
            FrameUpdated?.Invoke(_frame);
        }

		protected virtual void OnTimeUpdated(DateTime utc)
		{
            _utc = utc;
            TimeUpdated?.Invoke(_utc);
		}

		protected virtual void OnParentAdded(SimObject parent)
		{
            // These assignments go through the property setters, so overridden handlers can
            // cascade the parent's time and frame further down.
            SimTimeUtc = parent.SimTimeUtc;
            SimFrame = parent.SimFrame;
            // A non-null handler copied here is stored in _interp. Later changes to the parent's
            // handler are then no longer picked up through inheritance.
            SimInterpHandler = parent.SimInterpHandler;

			// Raised last, after this object has been synced to its parent.
			ParentAdded?.Invoke(parent);
		}

		protected virtual void OnParentRemoved(SimObject parent)
		{
			ParentRemoved?.Invoke(parent);
		}


        #endregion
    }
}
