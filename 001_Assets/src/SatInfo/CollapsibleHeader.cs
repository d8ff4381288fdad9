/*
 * Manages one collapsible section: it gathers the ContentItem components under HeaderContent,
 * shows or hides them along with the arrow icons, and resizes its own LayoutElement to fit. Owners
 * call Initialize once before anything else. UpdateContent and SetButtonActions then walk the
 * items in child order and hand the next array entry to each matching item, so array order must
 * follow the order of those items in the hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SatInfo
{
    [RequireComponent(typeof(LayoutElement))]
    internal class CollapsibleHeader : MonoBehaviour
    {
        public GameObject ArrowExpand;
        public GameObject ArrowCollapse;
        public RectTransform HeaderContent;
        /// <summary>
        /// Extra height added to the content when the section is open; for example, content 200
        /// high gives a preferred height of 225.
        /// </summary>
        private const int headerOffset = 25;
        private LayoutElement headerLayout;
        private readonly List<ContentItem> contentItems = new List<ContentItem>();

        /// <summary>
        /// Every child of HeaderContent needs a ContentItem. contentItems[i] is the entry just
        /// added only while the list starts empty, so this runs once.
        /// </summary>
        internal void Initialize()
        {
            headerLayout = GetComponent<LayoutElement>();
            for(int i = 0; i < HeaderContent.childCount; i++)
            {
                contentItems.Add(HeaderContent.GetChild(i).GetComponent<ContentItem>());
                contentItems[i].Initialize();
            }
        }

        internal void ToggleDropDown(bool open)
        {
            ArrowExpand.SetActive(!open);
            ArrowCollapse.SetActive(open);
            HeaderContent.gameObject.SetActive(open);
            // When closed, the height falls back to the layout's minHeight.
            headerLayout.preferredHeight = open ? HeaderContent.sizeDelta.y + headerOffset : headerLayout.minHeight;
        }

        internal ContentItem GetContentItem(int childIndex)
        {
            // Returns null instead of throwing for any index outside the list.
            return (childIndex < 0 || childIndex > contentItems.Count - 1) ? null : contentItems[childIndex];
        }

        /// <summary>
        /// Only ContentItemWithText items consume entries: with items text, button, text,
        /// content[0] and content[1] fill the two texts. Fewer entries than text items throws
        /// IndexOutOfRangeException, and extra entries are ignored.
        /// </summary>
        internal void UpdateContent(string[] content)
        {
            int iterator = 0;
            for (int i = 0; i < contentItems.Count; i++)
            {
                ContentItemWithText txtItem = contentItems[i] as ContentItemWithText;
                if (txtItem != null)
                {
                    txtItem.UpdateContent(content[iterator]);
                    iterator++;
                }
            }
        }

        /// <summary>
        /// Listeners are cleared first because SetAction adds to them, so repeated calls would
        /// otherwise stack actions. Each button item takes one tuple: a single button uses Item1,
        /// and a two-button item uses Item1 for the left button and Item2 for the right.
        /// </summary>
        internal void SetButtonActions(Tuple<Action, Action>[] buttonActions)
        {
            ResetButtons();
            int iterator = 0;
            for (int i = 0; i < contentItems.Count; i++)
            {
                ContentItemWithButton singleBtnItem = contentItems[i] as ContentItemWithButton;
                if (singleBtnItem != null)
                {
                    singleBtnItem.SetAction(buttonActions[iterator].Item1);
                    iterator++;
                }
                else
                {
                    TwoButtonContentItem twoBtnItem = contentItems[i] as TwoButtonContentItem;
                    if (twoBtnItem != null)
                    {
                        twoBtnItem.SetAction(0, buttonActions[iterator].Item1);
                        twoBtnItem.SetAction(1, buttonActions[iterator].Item2);
                        iterator++;
                    }
                }
            }
        }

        private void ResetButtons()
        {
            for(int i = 0; i < contentItems.Count; i++)
            {
                ContentItemWithButton singleBtnItem = contentItems[i] as ContentItemWithButton;
                if (singleBtnItem != null)
                {
                    singleBtnItem.RemoveAction();
                }
                else
                {
                    TwoButtonContentItem twoBtnItem = contentItems[i] as TwoButtonContentItem;
                    if (twoBtnItem != null)
                    {
                        twoBtnItem.RemoveAllActions();
                    }
                }
            }
        }
    }
}
