/*
 * Base for a pool of reusable context objects: subclasses fill the unassigned and assigned lists
 * in InitializeObjectPool and move objects between them through Request and Release.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVRAFEN.EntityContext
{
    internal abstract class EntityContextObjectPool<T>
    {
        //General
        protected T ContextObj;
        protected List<T> UnassignedObjs { get; } = new List<T>();
        protected List<T> AssignedObjs { get; } = new List<T>();

        protected abstract void InitializeObjectPool(int size);

        internal abstract T Request();
        internal abstract void Release(T objectToRelease);
    }
}
