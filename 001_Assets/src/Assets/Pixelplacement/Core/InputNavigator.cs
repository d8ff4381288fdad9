/*
 * Moves UI focus with Tab, from the selected object to the selectable on its right, or to the one
 * below when none lies to the right. Input fields also receive a pointer click so their caret
 * appears.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputNavigator : MonoBehaviour
{
	private EventSystem eventSystem;

	private void Start()
	{
		eventSystem = EventSystem.current;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Tab) && eventSystem.currentSelectedGameObject != null)
		{
			Selectable next = eventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight();

			if (next == null)
			{
				// Down is tried only when nothing lies to the right, so a row is walked before
				// moving to the next one.
				next = eventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
			}

			if (next != null)
			{
				InputField inputfield = next.GetComponent<InputField>();

				if (inputfield != null)
					inputfield.OnPointerClick(new PointerEventData(eventSystem));  //if it's an input field, also set the text caret

				eventSystem.SetSelectedGameObject(next.gameObject, new BaseEventData(eventSystem));
			}
		}
	}
}
