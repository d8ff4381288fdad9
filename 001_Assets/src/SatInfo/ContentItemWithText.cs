/*
 * A row that shows a single string in the Text component of its second child.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SatInfo
{
    internal class ContentItemWithText : ContentItem
    {
        private Text item;

        protected override void AssignItems()
        {
            item = transform.GetChild(1).GetComponent<Text>();
        }

        internal void UpdateContent(string content)
        {
            item.text = content;
        }
    }
}
