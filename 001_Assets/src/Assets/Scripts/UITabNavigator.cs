/*
 * Lets Tab move focus through the Selectable controls under this object, and Shift+Tab move it
 * backward. Start stores the active EventSystem and takes a one-time list of the child
 * Selectables. Update watches for Tab and passes the direction to HandleHotkeySelect.
 * HandleHotkeySelect finds the current selection in that list and selects the neighbour that
 * FindNextSelectable picks, wrapping at both ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITabNavigator : MonoBehaviour
{
    private EventSystem eventSystem;
    private readonly List<Selectable> orderedSelectables = new List<Selectable>();

    void Start()
    {
        eventSystem = EventSystem.current;
        // GetComponentsInChildren returns components in hierarchy order, and that order becomes
        // the tab order; children added after Start are not in the list.
        orderedSelectables.AddRange(GetComponentsInChildren<Selectable>());
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab)) {
            HandleHotkeySelect(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        }
    }

    private void HandleHotkeySelect(bool isNavigateBackward)
    {
        GameObject currentSelected = eventSystem.currentSelectedGameObject;
        // If nothing is selected, or the selected object is inactive, focus falls back to the
        // first control in the list.
        if (currentSelected != null && currentSelected.activeInHierarchy) {
            Selectable currentSelectable = currentSelected.GetComponent<Selectable>();
            if (currentSelectable != null) {
                // IndexOf returns -1 for a Selectable that is not under this object; moving
                // forward from -1 lands on index 0.
                Selectable nextSelectable = FindNextSelectable(orderedSelectables.IndexOf(currentSelectable), isNavigateBackward);
                if (nextSelectable != null) {
                    nextSelectable.Select();
                }
            } else {
                SelectFirstSelectable();
            }
        } else {
            SelectFirstSelectable();
        }
    }

    private void SelectFirstSelectable()
    {
        if (orderedSelectables != null && orderedSelectables.Count > 0) {
            orderedSelectables[0].Select();
        }
    }

    private Selectable FindNextSelectable(int currentSelectableIndex, bool isNavigateBackward)
    {
        Selectable nextSelectable = null;
        int selectableCount = orderedSelectables.Count;
        // With zero or one control there is nowhere to move, so null comes back and the selection
        // stays. With 4 controls, forward from index 3 wraps to 0 and backward from 0 wraps to 3.
        if (orderedSelectables.Count > 1) 
        {
            if (isNavigateBackward) {
                if (currentSelectableIndex == 0) {
                    nextSelectable = orderedSelectables[selectableCount - 1];
                } else {
                    nextSelectable = orderedSelectables[currentSelectableIndex - 1];
                }
            } else {
                if (currentSelectableIndex == selectableCount - 1) {
                    nextSelectable = orderedSelectables[0];
                } else {
                    nextSelectable = orderedSelectables[currentSelectableIndex + 1];
                }
            }
        }
        return nextSelectable;
    }
}
