/*
 * Keeps clones of one toggle template in two lists. Request moves the first free toggle to the
 * assigned list, cloning one more when none is free. Release moves it back and resets it through
 * OnRelease.
 */
using UnityEngine;

namespace EVRAFEN.EntityContext
{
    /// <summary>
    /// Manages the creation and organisation of context menu toggle objects
    /// </summary>
    internal sealed class ContextToggleObjectPool : EntityContextObjectPool<ContextMenuToggle>
    {
        internal ContextToggleObjectPool(ContextMenuToggle toggleObject, int size)
        {
            ContextObj = toggleObject;
            InitializeObjectPool(size);
        }

        protected override void InitializeObjectPool(int size)
        {
            // The loop runs size times, so a size of zero or less creates nothing.
            for (int i = 1; i <= size; i++)
            {
                ContextMenuToggle newToggle = GameObject.Instantiate(ContextObj);
                UnassignedObjs.Add(newToggle);
            }
        }

        internal override ContextMenuToggle Request()
        {
            // Extend pool if all objects are in use
            if (UnassignedObjs.Count < 1)
            {
                // The pool grows by a single clone for each request made while it is empty.
                InitializeObjectPool(1);
            }

            ContextMenuToggle nextUnassignedToggle = UnassignedObjs[0];

            UnassignedObjs.Remove(nextUnassignedToggle);
            AssignedObjs.Add(nextUnassignedToggle);

            return nextUnassignedToggle;
        }

        internal override void Release(ContextMenuToggle toggleToRelease)
        {
            // A null toggle, or one that is not assigned, is ignored. This includes a toggle that
            // was already released, so a double release cannot add a duplicate to the free list.
            if (toggleToRelease != null && AssignedObjs.Contains(toggleToRelease))
            {
                AssignedObjs.Remove(toggleToRelease);

                UnassignedObjs.Add(toggleToRelease);

                toggleToRelease.OnRelease();
            }
        }
    }
}
