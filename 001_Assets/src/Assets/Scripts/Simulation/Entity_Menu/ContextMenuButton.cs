/*
 * Adapts a Button to the context menu item base. Clicks run the given action until release removes
 * every listener and detaches the button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.EntityContext
{
    /// <summary>
    /// Implements ContextMenuItem base class to ensure type correctness
    /// </summary>
    internal class ContextMenuButton : ContextMenuItem<Button>
    {
        protected override void Awake()
        {
            ItemTransform = GetComponent<RectTransform>();
        }

        internal override void SetAction(UnityAction buttonAction)
        {
            SelectableComponent.onClick.AddListener(delegate () { buttonAction(); });
        }

        internal override void OnRelease()
        {
            // Without this, a pooled button that is reused would also run actions added for
            // earlier menus.
            SelectableComponent.onClick.RemoveAllListeners();
            base.OnRelease();
        }
    }
}
