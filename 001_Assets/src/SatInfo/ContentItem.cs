/*
 * Base for rows under a header; Initialize resolves each row's child components once.
 */
using UnityEngine;

namespace SatInfo
{
    internal abstract class ContentItem: MonoBehaviour
    {
        internal virtual void Initialize()
        {
            AssignItems();
        }

        protected abstract void AssignItems();
    }
}
