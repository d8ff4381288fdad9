using UnityEngine;

namespace EVRAFEN.EntityContext
{
    /// <summary>
    /// Handles the creation and organisation of context menu button objects
    /// </summary>
    internal sealed class ContextButtonObjectPool : EntityContextObjectPool<ContextMenuButton>
    {
        internal ContextButtonObjectPool(ContextMenuButton buttonObject, int size)
        {
            ContextObj = buttonObject;
            InitializeObjectPool(size);
        }

        protected override void InitializeObjectPool(int size)
        {
            // Create a pool of objects for storing and retrieving as needed
            for (int i = 1; i <= size; i++)
            {
                ContextMenuButton newButton = GameObject.Instantiate(ContextObj);
                UnassignedObjs.Add(newButton);
            }
        }

        internal override ContextMenuButton Request()
        {
            // Extend pool if all objects are in use
            if (UnassignedObjs.Count < 1)
            {
                InitializeObjectPool(1);
            }

            ContextMenuButton nextUnassignedBtn = UnassignedObjs[0];

            UnassignedObjs.Remove(nextUnassignedBtn);
            AssignedObjs.Add(nextUnassignedBtn);

            return nextUnassignedBtn;
        }

        internal override void Release(ContextMenuButton buttonToRelease)
        {
            if (buttonToRelease != null && AssignedObjs.Contains(buttonToRelease))
            {
                AssignedObjs.Remove(buttonToRelease);

                UnassignedObjs.Add(buttonToRelease);

                buttonToRelease.OnRelease();
            }
        }
    }
}
