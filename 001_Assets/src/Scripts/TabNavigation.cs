/*
 * Tab moves focus to the selectable below by UI navigation, Shift+Tab to the one above. Nothing
 * happens with no focused selectable or no neighbour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabNavigation : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable current = EventSystem.current.currentSelectedGameObject?.GetComponent<Selectable>();

            if (current == null)
                return;

            Selectable next = Input.GetKey(KeyCode.LeftShift) ? current.FindSelectableOnUp() : current.FindSelectableOnDown();

            if (next == null)
                return;

            next.Select();
        }
    }
}
