/*
 * Switches between tab panels inside one window. The active tab is drawn on top, gets the active
 * colours and shows its header container, while the other tabs get the inactive colours and hidden
 * containers. Each tab needs its button as child 0 and its header container as child 1. The active
 * tab's parent is treated as the window, and its height is set from the active tab's height.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SatInfo
{
    /// <summary>
    /// This object is intended to contain multiple objects that hosts tabs to switch between.
    /// </summary>
    public class InfoWindow : MonoBehaviour
    {
        [Header("Inactive Colors")]
        [SerializeField]
        private ColorBlock InactiveColorBlock;
        [Header("Active Colors")]
        [SerializeField]
        private ColorBlock ActiveColorBlock;
        [Header("Tabs")]
        [SerializeField]
        private RectTransform[] Tabs;
        [Header("Window Sizing")]
        [SerializeField]
        private float WindowOffset;
        [Header("Favourite Toggle")]
        [SerializeField]
        private Toggle favouriteStar;
        private int? activeTabIndex;

        /// <summary>
        /// Returns -1 until a tab has been activated.
        /// </summary>
        public int ActiveTab => activeTabIndex == null ? -1 : activeTabIndex.GetValueOrDefault();

        public event UnityAction<int> OnTabChanged;
        public event UnityAction<bool> OnFavouriteToggle;

        private void OnEnable()
        {
            // The first enable opens the last tab; later enables restore the previously active
            // tab.
            SetTabActive(activeTabIndex == null ? Tabs.Length - 1 : activeTabIndex.GetValueOrDefault());
        }

        public void SetTabActive(int tabIndex)
        {
            activeTabIndex = tabIndex;

            // Listeners are told before the visuals change.
            OnTabChanged?.Invoke(tabIndex);
            RectTransform TabTransform = Tabs[tabIndex];
            // Moving the tab to the last sibling draws it over the others.
            TabTransform.SetAsLastSibling();
            Button activeButton = TabTransform.GetChild(0).GetComponent<Button>();
            RectTransform headerContainer = TabTransform.GetChild(1) as RectTransform;
            activeButton.colors = ActiveColorBlock;
            headerContainer.gameObject.SetActive(true);

            RectTransform window = TabTransform.parent as RectTransform;
            // For example, a tab 300 high with WindowOffset 40 gives a window height of 340.
            float preferredHeight = TabTransform.sizeDelta.y + WindowOffset;
            //Set remaining tabs to inactive state.
            for (int i = 0; i < Tabs.Length; i++)
            {
                if (i != activeTabIndex)
                {
                    Tabs[i].GetChild(0).GetComponent<Button>().colors = InactiveColorBlock;
                    Tabs[i].GetChild(1).gameObject.SetActive(false);
                }
            }

            // If the window has a LayoutElement, its preferred height is set so the layout sizes
            // the window; otherwise sizeDelta is set directly.
            if (window.GetComponent<LayoutElement>() != null)
            {
                window.GetComponent<LayoutElement>().preferredHeight = preferredHeight; //Adjusts window depending on tab contents.
            }
            else
            {
                window.sizeDelta = new Vector2(window.sizeDelta.x, preferredHeight);
            }
        }

        public void SetTabEnabled(int tabIndex, bool isEnabled = true)
        {
            Tabs[tabIndex].gameObject.SetActive(isEnabled);
        }
    }
}
