// Stand-in for Unity's InputField and Dropdown: they hold their text, options and value, and fire their events when these change.
// TextMesh Pro's TMP_InputField and TMP_Dropdown build on the same bases, with a TMP_Text in place of a Text.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>An input field showing its text in a <typeparamref name="TText"/> (InputField: Text; TMP_InputField: TMP_Text).</summary>
    public abstract class InputFieldBase<TText> : Selectable, IPointerClickHandler where TText : Graphic
    {
        public enum ContentType
        {
            Standard,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Password
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected TText m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>Shows the text in the text component (masked for passwords) and fires onValueChanged on a change.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value ??= "";
                if (value == m_Text)
                {
                    return;
                }
                // Text is stored as given whatever the content type, unlike Unity, which drops
                // characters that the content type (such as IntegerNumber) does not allow.
                m_Text = value;
                // The placeholder is never shown or hidden here, unlike Unity, which enables it
                // only while the text is empty.
                if (m_TextComponent != null)
                {
                    Show(m_ContentType == ContentType.Password ? new string('*', value.Length) : value);
                }
                m_OnValueChanged.Invoke(value);
            }
        }

        public TText textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        /// <summary>Puts the shown text into the text component.</summary>
        protected abstract void Show(string shown);

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            isFocused = true;
            Select();
        }

        /// <summary>A click on an interactable field starts editing it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                ActivateInputField();
            }
        }
    }

    public class InputField : InputFieldBase<Text>
    {
        protected override void Show(string shown) => m_TextComponent.text = shown;
    }

    /// <summary>A drop-down showing its chosen option in a <typeparamref name="TText"/> (Dropdown: Text; TMP_Dropdown: TMP_Text).</summary>
    public abstract class DropdownBase<TText> : Selectable where TText : Graphic
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] protected TText m_CaptionText;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public TText captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool sendCallback)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                Show(m_Value < m_Options.Count ? m_Options[m_Value].text : "");
            }
        }

        /// <summary>Puts the chosen option's text into the caption.</summary>
        protected abstract void Show(string caption);
    }

    public class Dropdown : DropdownBase<Text>
    {
        protected override void Show(string caption) => m_CaptionText.text = caption;
    }
}
