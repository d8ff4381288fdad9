/*
 * Builds and shows a pooled context menu of toggles and buttons under this object's transform,
 * sized to one item width. Initialize must run first to create the two pools. OpenMenu then
 * requests items from the pools and wires each item to its own action plus CloseMenu. CloseMenu
 * hides the menu and hands every item back through ClearMenu. The two item lists hold what is on
 * screen between opening and closing, and menuTransform is only set once OpenMenu has run, so
 * SetPivot depends on that.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.EntityContext
{
    internal class EntityContextMenu : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Title;
        [SerializeField] private ContextMenuButton ContextMenuButtonPrefab;
        [SerializeField] private ContextMenuButton ContextMenuSubmenuButtonPrefab;
        [SerializeField] private ContextMenuToggle ContextMenuTogglePrefab;

        /// <summary>
        /// Null until Initialize runs, so OpenMenu and ClearMenu need Initialize to have been
        /// called first.
        /// </summary>
        private ContextButtonObjectPool contextButtonObjectPool;
        private ContextToggleObjectPool contextToggleObjectPool;
        /// <summary>
        /// Items currently shown, kept so ClearMenu can return exactly these to their pools.
        /// </summary>
        private readonly List<ContextMenuButton> contextMenuButtons = new List<ContextMenuButton>();
        private readonly List<ContextMenuToggle> contextMenuToggles = new List<ContextMenuToggle>();
        private RectTransform menuTransform;

        internal int Width { get; private set; }
        internal int Height { get; private set; }

        internal void Initialize()
        {
            contextButtonObjectPool = new ContextButtonObjectPool(ContextMenuButtonPrefab, 1);
            contextToggleObjectPool = new ContextToggleObjectPool(ContextMenuTogglePrefab, 1);
        }
        internal void SetTitle(string menuTitle)
        {
            Title.text = menuTitle;
        }
        /// <summary>
        /// Each button tuple is label, icon and interactable flag, matched by index to actions;
        /// toggles, toggleStates and binaryActions are matched by index in the same way. A group is
        /// built only when all its lists are non-null and equal in length, otherwise it is skipped
        /// without error, so passing only buttons and actions gives a menu with no toggles.
        /// </summary>
        internal void OpenMenu(
            float itemWidth,
            (string,Sprite,bool)[] buttons = default,
            List<UnityAction> actions = default,
            List<string> toggles = default,
            List<bool> toggleStates = default,
            List<UnityAction<bool>> binaryActions = default
            )
        {
            if (transform.childCount > 2)
            {
                ClearMenu();
            }
            gameObject.SetActive(true);
            menuTransform = (RectTransform)transform;
            // For creating toggle item
            if (toggles != null && toggleStates != null && binaryActions != null && toggles.Count == toggleStates.Count && toggleStates.Count == binaryActions.Count)
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    ContextMenuToggle toggle = contextToggleObjectPool.Request();
                    toggle.transform.SetParent(transform);
                    toggle.transform.localScale = Vector3.one;
                    toggle.SetWidth(itemWidth);
                    toggle.SetText(toggles[i]);
                    toggle.SetState(toggleStates[i]);
                    toggle.SetAction(binaryActions[i]);
                    toggle.SetAction(CloseMenu); // Includes the toggle closing the menu after being pressed
                    contextMenuToggles.Add(toggle);
                }
            }
            // For creating button item
            if (buttons != null && actions != null && buttons.Length == actions.Count)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    ContextMenuButton menuButton = contextButtonObjectPool.Request();
                    menuButton.transform.SetParent(transform);
                    menuButton.transform.localScale = Vector3.one;
                    menuButton.SetWidth(itemWidth);
                    menuButton.SetText(buttons[i].Item1);
                    menuButton.SetIcon(buttons[i].Item2);
                    menuButton.SetAction(actions[i]);
                    menuButton.SetAction(CloseMenu);
                    menuButton.SetInteractable(buttons[i].Item3);
                    contextMenuButtons.Add(menuButton);
                }
            }
            // Must be set after we assign the width to all items
            menuTransform.sizeDelta = new Vector2(itemWidth + 12f, menuTransform.sizeDelta.y);
            // Width is the item width plus 12, e.g. itemWidth 200 gives 212; Height is read back
            // from the transform's current height, which this method does not change.
            Width = (int)menuTransform.sizeDelta.x;
            Height = (int)menuTransform.sizeDelta.y;
        }
        internal void SetPivot(Vector2 pivotPt)
        {
            menuTransform.pivot = pivotPt;
        }
        /// <summary>
        /// Does nothing if the menu is already hidden, so calling it from several item actions or
        /// twice in a row does not release items twice.
        /// </summary>
        internal void CloseMenu()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                ClearMenu();
            }
        }
        /// <summary>
        /// Leaves the menu's active state alone; OpenMenu calls it to empty a previous menu before
        /// filling a new one.
        /// </summary>
        private void ClearMenu()
        {
            // Return the items back to the pool
            for (int i = 0; i < contextMenuButtons.Count; i++)
            {
                contextButtonObjectPool.Release(contextMenuButtons[i]);
            }
            for (int i = 0; i < contextMenuToggles.Count; i++)
            {
                contextToggleObjectPool.Release(contextMenuToggles[i]);
            }
            // Clear the lists so we can populate again when we add the next menu popup
            contextMenuButtons.Clear();
            contextMenuToggles.Clear();
        }
    }
}
