/*
 * Gives a simulation object a list of children: visible ones are serialized as "children" and
 * hidden ones are kept apart. Adding a child validates it and sets its Parent to this object,
 * which copies time, frame and interpolation handler down. The child is then stored and ChildAdded
 * is raised. Removal clears the parent and raises ChildRemoved. Time and frame changes reach every
 * child in both lists after this object's own state updates, keeping the whole tree in step.
 */
using Astro.Simulation.Utils.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Astro.Simulation.Utils
{
	[Serializable]
    public abstract class SimObject<TParent, TChild> : SimObject<TParent> where TParent : SimObject where TChild : SimObject
    {
        #region Events

        public event Action ChildAdded;

        public event Action ChildRemoved;

        #endregion

        #region Private Fields
        private readonly List<TChild> _children = new List<TChild>();
        private readonly List<TChild> _hiddenChildren = new List<TChild>();

        #endregion

        #region Constructors

        protected SimObject() : base() { }

		#endregion

		#region Public Properties

		/// <summary>
		/// Read-only view; changes go through AddChild and RemoveChild so that parent links and
		/// events stay consistent.
		/// </summary>
		[JsonProperty("children")]
        public IReadOnlyList<TChild> Children => _children;

        [JsonIgnore]
        internal IReadOnlyList<TChild> HiddenChildren => _hiddenChildren;

        #endregion

        #region Public Methods
		/// <summary>
		/// Add child object(s) to <see cref="Children"/>.
		/// </summary>
		/// <param name="children">Object(s) to add.</param>
		public void AddChild(params TChild[] children)
		{
            // Children are validated one at a time, so an invalid child throws after earlier ones
            // are already attached.
            foreach (var child in children)
            {
                ValidateChild(child, false);
                child.Parent = this;
                _children.Add(child);

                // ChildAdded fires once per child, not once per call.
                OnChildAdded();
            }
		}

		/// <summary>
		/// Remove child object(s) from <see cref="Children"/>.
		/// </summary>
		/// <param name="children">Object(s) to remove (if present).</param>
		public void RemoveChild(params TChild[] children)
		{
            foreach (var child in children)
            {
                // Only children actually present are detached; others are skipped silently.
                if (_children.Remove(child))
                {
                    // Clearing Parent runs the child's parent-removed handling; for OrbitLine,
                    // that drops its cache.
                    child.Parent = null;
                    OnChildRemoved();
                }
            }
		}

        /// <summary>
        /// Adds a hidden child to the object (not included in JSON serialization).
        /// </summary>
        /// <param name="children">One or more children to add.</param>
        internal void AddHiddenChild(params TChild[] children)
        {
            foreach (var child in children)
            {
                // The duplicate check looks only at the hidden list.
                ValidateChild(child, true);
                child.Parent = this;
                _hiddenChildren.Add(child);
                OnChildAdded();
            }
        }

        /// <summary>
        /// Removes a hidden child if present.  Does nothing if child does not exist.
        /// </summary>
        /// <param name="children">One or more children to remove.</param>
        internal void RemoveHiddenChild(params TChild[] children)
        {
            foreach (var child in children)
            {
                if (_hiddenChildren.Remove(child))
                {
                    child.Parent = null;
                    OnChildRemoved();
                }
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnTimeUpdated(DateTime utc)
        {
            base.OnTimeUpdated(utc);

            // The time goes through each child's SimTimeUtc setter, so each child runs its own
            // OnTimeUpdated and passes it down its subtree.
            for (int i = 0; i < _children.Count; i++)
                _children[i].SimTimeUtc = utc;
            for (int i = 0; i < _hiddenChildren.Count; i++)
                _hiddenChildren[i].SimTimeUtc = utc;
        }

        protected override void OnFrameUpdated(Astro.Utils.Enums.ReferenceFrame frame)
        {
            base.OnFrameUpdated(frame);

            for (int i = 0; i < _children.Count; i++)
                _children[i].SimFrame = frame;
            for (int i = 0; i < _hiddenChildren.Count; i++)
                _hiddenChildren[i].SimFrame = frame;
        }

        protected virtual void OnChildAdded() 
        {
            ChildAdded?.Invoke();
        }

		protected virtual void OnChildRemoved()
        {
            ChildRemoved?.Invoke();
        }

		#endregion

		#region Private Methods

		private void ValidateChild(TChild child, bool isHidden)
		{
			// Checks run in order: duplicate in the target list, then self, then any ancestor.
			if (isHidden ? _hiddenChildren.Contains(child) : _children.Contains(child))
				throw new SimObjectException("This object already contains this child.");
            if (CheckIfSelf(child, false))
                throw new SimObjectException("Cannot add self as a child.");
            // Walks from the parent up to the root; only a child that is a TParent can match, and
            // the message says whether it matched the direct parent or a higher ancestor.
            for (SimObject eval = Parent; eval != null; eval = eval?.Parent)
                if (child is TParent && child == eval)
                    throw eval == Parent ?
                        new SimObjectException("Cannot add this object's parent as a child.") :
                        new SimObjectException("Cannot add this object's grandparent as a child.");
		}
		#endregion
	}
}
