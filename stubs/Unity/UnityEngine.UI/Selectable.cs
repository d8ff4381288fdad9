// Stand-in for Unity's UI controls: Selectable with ColorBlock, Button, Toggle, ToggleGroup, Slider and Scrollbar hold their values and fire their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    /// <summary>A control that can be interactable or not; its target graphic takes the ColorBlock colour of its state.</summary>
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;
        bool hovered;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                ApplyColor();
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                m_Colors = value;
                ApplyColor();
            }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable() => m_Interactable;

        public Selectable FindSelectableOnRight() => FindSelectable(Vector3.right);

        public Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);

        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        /// <summary>The nearest active, interactable control lying in the given direction from this one.</summary>
        Selectable FindSelectable(Vector3 direction)
        {
            Selectable best = null;
            float bestScore = float.PositiveInfinity;
            foreach (Selectable other in FindObjectsOfType<Selectable>())
            {
                Vector3 offset = other.transform.position - transform.position;
                float along = Vector3.Dot(offset, direction);
                if (other == this || !other.IsInteractable() || along <= 0f)
                {
                    continue;
                }
                float score = offset.sqrMagnitude / along;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        public virtual void Select()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        protected void ApplyColor()
        {
            if (m_TargetGraphic != null)
            {
                // Only the disabled, highlighted and normal colours are used here, applied at once
                // and without colorMultiplier; Unity's Selectable also shows the pressed and
                // selected colours, multiplies the tint by colorMultiplier and fades over
                // fadeDuration.
                m_TargetGraphic.CrossFadeColor(!m_Interactable ? m_Colors.disabledColor : hovered ? m_Colors.highlightedColor : m_Colors.normalColor, 0f, true, true);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            ApplyColor();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
            ApplyColor();
        }

        /// <summary>
        /// Pointer down, pointer up and select change no state in this stub, so the pressed and
        /// selected colours never show; Unity's Selectable tracks these states and recolours its
        /// target graphic.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public Graphic graphic;

        public ToggleEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (value != null && IsActive())
                {
                    value.RegisterToggle(this);
                    if (m_IsOn)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>Sets the state; a toggle in a group turns the others off, and the last one on stays on unless the group allows switching off.</summary>
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            if (!value && m_Group != null && m_Group.isActiveAndEnabled && !m_Group.allowSwitchOff && !m_Group.ActiveToggles().Any(t => t != this))
            {
                return;
            }
            m_IsOn = value;
            graphic?.CrossFadeAlpha(value ? 1f : 0f, 0f, true);
            if (value && m_Group != null && m_Group.isActiveAndEnabled)
            {
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(value);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Group?.RegisterToggle(this);
        }

        protected override void OnDisable()
        {
            m_Group?.UnregisterToggle(this);
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
            {
                toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);

        /// <summary>Turns the group's other toggles off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A toggle that is not registered in this group is accepted here, whereas Unity's
            // ToggleGroup throws an ArgumentException for a toggle outside the group.
            foreach (Toggle other in toggles.ToArray())
            {
                if (other != toggle && other.isOn)
                {
                    bool allow = m_AllowSwitchOff;
                    m_AllowSwitchOff = true;
                    if (sendCallback)
                    {
                        other.isOn = false;
                    }
                    else
                    {
                        other.SetIsOnWithoutNotify(false);
                    }
                    m_AllowSwitchOff = allow;
                }
            }
        }

        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn).ToArray();

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool allow = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle toggle in toggles.ToArray())
            {
                if (sendCallback)
                {
                    toggle.isOn = false;
                }
                else
                {
                    toggle.SetIsOnWithoutNotify(false);
                }
            }
            m_AllowSwitchOff = allow;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>Clamps the value; a change fires onValueChanged when asked.</summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            // The value is clamped but never rounded, because this stub has no wholeNumbers option
            // like Unity's Slider, and no handle or fill graphic is moved.
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            // The value is clamped to 0..1 and never snapped, because this stub has no
            // numberOfSteps option like Unity's Scrollbar.
            float v = Mathf.Clamp01(input);
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(v);
            }
        }
    }
}
