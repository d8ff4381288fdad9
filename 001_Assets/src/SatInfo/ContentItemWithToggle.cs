/*
 * A row exposing the Toggle in its second child for its state, change actions and interactivity.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SatInfo
{
    internal class ContentItemWithToggle : ContentItem
    {
        private Toggle toggle;

        protected override void AssignItems()
        {
            toggle = transform.GetChild(1).GetComponent<Toggle>();
        }

        internal void SetState(bool isOn)
        {
            // Sets the state without notifying listeners, so syncing from data doesn't trigger the
            // SetAction callback.
            toggle.SetIsOnWithoutNotify(isOn);
        }

        internal void SetAction(Action<bool> toggleAction)
        {
            toggle.onValueChanged.AddListener(isOn => toggleAction(isOn));
        }

        internal void MakeInteractable(bool interactable)
        {
            toggle.interactable = interactable;
        }
    }
}
