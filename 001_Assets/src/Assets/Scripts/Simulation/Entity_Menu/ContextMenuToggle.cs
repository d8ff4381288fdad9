/*
 * Adapts a Toggle to the context menu item base. It accepts callbacks with or without the new
 * state and resets the toggle to off on release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.EntityContext
{
    /// <summary>
    /// Extends ContextMenuItem base class to ensure type correctness
    /// </summary>
    internal class ContextMenuToggle : ContextMenuItem<Toggle>
    {
        protected override void Awake()
        {
            ItemTransform = GetComponent<RectTransform>();
        }

        internal void SetState(bool isOn)
        {
            SelectableComponent.isOn = isOn;
        }

        internal void SetAction(UnityAction<bool> toggleAction)
        {
            SelectableComponent.onValueChanged.AddListener(toggleAction);
        }

        internal override void SetAction(UnityAction toggleAction)
        {
            // The bool is discarded, so the plain action runs on every change, both on and off.
            SelectableComponent.onValueChanged.AddListener(delegate (bool on) { toggleAction(); });
        }

        internal override void OnRelease()
        {
            SelectableComponent.onValueChanged.RemoveAllListeners();
            // Listeners are removed first, so this reset fires none of the callbacks added through
            // SetAction.
            SelectableComponent.isOn = false;
            base.OnRelease();
        }
    }
}
