// Stand-in for the LoopScrollRect asset: a vertical list that makes only the items in view from a prefab, and moves that window as it scrolls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Fills a made item with the data of the given index.</summary>
    public abstract class LoopScrollDataSource
    {
        public abstract void ProvideData(Transform transform, int idx);
    }

    /// <summary>The prefab the items are made from.</summary>
    [Serializable]
    public class LoopScrollPrefabSource
    {
        public GameObject prefabName;
    }

    public abstract class LoopScrollRect : ScrollRect
    {
        public LoopScrollPrefabSource prefabSource = new LoopScrollPrefabSource();

        /// <summary>The number of items in the list.</summary>
        public int totalCount;

        [NonSerialized] public LoopScrollDataSource dataSource;

        /// <summary>The index of the first item made.</summary>
        [NonSerialized] protected int itemTypeStart;

        [NonSerialized] bool refilling;

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(_ =>
            {
                if (!refilling)
                {
                    int first = Mathf.RoundToInt((1 - verticalNormalizedPosition) * Math.Max(0, totalCount - VisibleCount()));
                    if (first != itemTypeStart)
                    {
                        Fill(first);
                    }
                }
            });
        }

        /// <summary>Remakes the items in view, the first being <paramref name="startItem"/>, and scrolls to it.</summary>
        public void RefillCells(int startItem = 0)
        {
            startItem = Math.Max(0, Math.Min(startItem, totalCount - VisibleCount()));
            Fill(startItem);
            refilling = true;
            int hidden = totalCount - VisibleCount();
            verticalNormalizedPosition = hidden > 0 ? 1 - (float)startItem / hidden : 1;
            refilling = false;
        }

        /// <summary>Marks the layout for rebuilding (nothing is laid out here).</summary>
        public void SetDirtyCaching()
        {
        }

        /// <summary>Makes the item of index <paramref name="itemIdx"/> under the content and has the data source fill it.</summary>
        protected virtual RectTransform InstantiateNextItem(int itemIdx)
        {
            var item = (RectTransform)Instantiate(prefabSource.prefabName, content, false).transform;
            item.gameObject.SetActive(true);
            dataSource?.ProvideData(item, itemIdx);
            return item;
        }

        /// <summary>Gives back an item that has gone out of view.</summary>
        protected virtual void ReturnObject(Transform go)
        {
            // Each item is destroyed here, while the LoopScrollRect asset hands it back to its
            // pool for reuse.
            go.SetParent(null);
            Destroy(go.gameObject);
        }

        void Fill(int first)
        {
            if (content == null)
            {
                return;
            }
            var old = new List<Transform>();
            foreach (Transform child in content)
            {
                old.Add(child);
            }
            old.ForEach(ReturnObject);
            itemTypeStart = first;
            int end = Math.Min(totalCount, first + VisibleCount());
            for (int i = first; i < end; i++)
            {
                InstantiateNextItem(i);
            }
        }

        /// <summary>How many items fit in the viewport (all of them when the item has no height).</summary>
        int VisibleCount()
        {
            var view = viewport != null ? viewport : transform as RectTransform;
            var item = prefabSource.prefabName != null ? prefabSource.prefabName.transform as RectTransform : null;
            float itemHeight = item != null ? item.rect.height : 0;
            if (view == null || itemHeight <= 0)
            {
                return totalCount;
            }
            return Math.Min(totalCount, Mathf.CeilToInt(view.rect.height / itemHeight) + 1);
        }
    }

    public class LoopVerticalScrollRect : LoopScrollRect
    {
    }
}
