/*
 * Base for pooled context menu controls that wrap a Selectable. Subclasses cache the RectTransform
 * in Awake, and callers then set the width, text, icon and interactability. OnRelease detaches the
 * object from its parent when it returns to its pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.EntityContext
{
    /// <summary>
    /// Generic class that specifies attributes and behaviour for context menu controls
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class ContextMenuItem<T> : MonoBehaviour where T : Selectable
    {
        protected RectTransform ItemTransform;

        [SerializeField] protected T SelectableComponent;

        [SerializeField] protected TextMeshProUGUI ItemText;

        [SerializeField] private Image itemIcon;

        protected abstract void Awake();

        internal abstract void SetAction(UnityAction itemAction);

        internal void SetWidth(float width)
        {
            // Only the width changes and the height keeps its current value. This relies on Awake
            // having set ItemTransform first.
            ItemTransform.sizeDelta = new Vector2(width, ItemTransform.sizeDelta.y);
        }

        internal void SetText(string text)
        {
            ItemText.text = text;
        }

        internal void SetIcon(Sprite sprite)
        {
            // A null sprite hides the icon rather than showing an empty Image.
            itemIcon.enabled = sprite != null;
            itemIcon.sprite = sprite;
        }

        internal void SetInteractable(bool interactable)
        {
            SelectableComponent.interactable = interactable;
        }

        internal virtual void OnRelease()
        {
            transform.SetParent(null);
        }
    }
}
