/*
 * Keeps a numeric text field within configured bounds and reports accepted values. Each finished
 * edit runs CheckValue, which parses the text into Value, applies the clamp or wrap rule, updates
 * the step buttons and, when the input is valid, rewrites the text and fires onValidation. The
 * Increase and Decrease buttons are wired up only for whole numbers in Awake. They step Value
 * itself rather than the text, then send the result through the same onEndEdit path, so stepped
 * and typed values get the same validation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIQuantityInput : MonoBehaviour
{
    [Header("Scene Objects")]
    // Text Input
    public InputField Input;

    // Buttons that modify Input
    public Button Increase;
    public Button Decrease;

    // Error Box
    public GameObject ErrorBox;
    /// <summary>
    /// How long the error box stays visible after an out-of-range entry is corrected under the Fix
    /// action.
    /// </summary>
    private float ErrorBoxShowDuration = 0.25f;
    private WaitForSeconds ErrorBoxShowDurationEnumerator;

    // Custom events upon successful validation-- eg. button clicked or input focus changed
    [Serializable]
    public class ValidationEvent : UnityEngine.Events.UnityEvent { }
    public ValidationEvent onValidation = new ValidationEvent();

    public bool CanBeBlank = false;

    [Header("Settings")]
    public bool StartWithDefaultValue = true;
    public double DefaultValue = 3.0; // Must be within Min/Max range

    // Types
    public enum NumberType
    {
        Int, Float
    }
    public NumberType Type = NumberType.Int;

    // Minimum / Maximum
    public bool ClampMin = true;
    public double MinimumValue = 1.0;

    public bool ClampMax = true;
    public double MaximumValue = 6.0;

    // Cycle Type
    public enum CycleMode
    {
        /// <summary>
        /// Clamp holds Value at the bounds, Wrap jumps to the opposite bound, and None applies no
        /// bound.
        /// </summary>
        Clamp, Wrap, None
    }

    [Header("Clamping")]
    [SerializeField]
    private CycleMode Mode;

    // Clamp Type
    public enum ClampType
    {
        /// <summary>
        /// Fix replaces an out-of-range value with the nearest bound and hides the error box
        /// shortly after; Error rejects the entry and leaves the box shown.
        /// </summary>
        Fix, Error
    }
    public ClampType ClampAction;

    [SerializeField]
    private int DigitCount = 2;
    [SerializeField]
    private bool ShowExactDigitCount = false;

    [Header("Data")]
    public double Value;
    /// <summary>
    /// False after a parse failure or an Error-mode bound violation; in that case the text is not
    /// rewritten and onValidation is not fired.
    /// </summary>
    public bool ValidInput;

    private void Awake()
    {
        if (Type == NumberType.Int)
        {
            Increase.onClick.AddListener(IncreaseValue);
            Decrease.onClick.AddListener(DecreaseValue);

            Increase.gameObject.SetActive(true);
            Decrease.gameObject.SetActive(true);
            Input.contentType = InputField.ContentType.IntegerNumber;
        }
        else if (Type == NumberType.Float)
        {
            Increase.gameObject.SetActive(false);
            Decrease.gameObject.SetActive(false);
            Input.contentType = InputField.ContentType.DecimalNumber;
        }

        Input.onEndEdit.AddListener(CheckValue);
        ErrorBox.SetActive(false);

        if (StartWithDefaultValue)
        {
            Value = DefaultValue;
            // Value is a double here, so this picks the private overload, which only writes the
            // text and runs no validation; the button states are therefore set by hand below.
            SetValue(Value);

            if (Type == NumberType.Int)
            {
                if ((Mode == CycleMode.Clamp))
                {
                    if (ClampMin)
                    {
                        if (Value <= MinimumValue)
                            Decrease.interactable = false;
                    }
                    if (ClampMax)
                    {
                        if (Value >= MaximumValue)
                            Increase.interactable = false;
                    }
                }
            }
        }

        ErrorBoxShowDurationEnumerator = new WaitForSeconds(ErrorBoxShowDuration);
    }

    /// <summary>
    /// Reads the current text as a whole number and falls back to 1 when it does not parse, as with
    /// blank text or a decimal such as 2.5.
    /// </summary>
    public int GetValue()
    {
        if (int.TryParse(Input.text, out int parsedValue))
        {
            return parsedValue;
        }
        else
            return 1;
    }

    /// <summary>
    /// In Int mode the cast truncates toward zero, so 2.7 shows as 2 and -2.7 as -2.
    /// </summary>
    private void SetValue(double newValue)
    {
        if (Type == NumberType.Int)
        {
            Input.text = ((int)newValue).ToString();
        }
        else if (Type == NumberType.Float)
        {
            Input.text = newValue.ToString();
        }
    }

    private void SetTextValue(double newValue)
    {
        // With DigitCount 2, 5 becomes 05; the value is truncated to an integer first, so 3.9 also
        // shows as 03.
        if (ShowExactDigitCount)
            Input.text = ((int)newValue).ToString("d" + DigitCount.ToString());
        else
            Input.text = newValue.ToString();
    }

    /// <summary>
    /// Also overwrites DefaultValue, then validates the written text just as a finished edit would.
    /// </summary>
    public void SetValue(int newValue)
    {
        DefaultValue = newValue;
        SetTextValue(newValue);
        CheckValue(newValue.ToString());
    }

    // This functon is called by the button OnClickEvent
    public void IncreaseValue()
    {
        int InputValue = GetValue();
        // Steps from the stored Value, not from the text; with Minimum 1, Maximum 6 and Value 6,
        // Wrap gives 1, Clamp keeps 6 and disables Increase, and None shows 7.
        Value++;
        if (Value > MaximumValue)
        {
            if (Mode == CycleMode.Clamp)
            {
                Value = MaximumValue;
                SetButtonStates();
            }
            else if (Mode == CycleMode.Wrap)
            {
                Value = MinimumValue;
            }
        }

        SetTextValue(Value);
        // Raising onEndEdit sends the stepped text through CheckValue, which re-applies the bounds
        // and button states and fires onValidation.
        Input.onEndEdit.Invoke(Input.text);
    }

    // This functon is called by the button OnClickEvent
    public void DecreaseValue()
    {
        int InputValue = GetValue();
        Value--;
        if (Value < MinimumValue)
        {
            if (Mode == CycleMode.Clamp)
            {
                Value = MinimumValue;
                SetButtonStates();
            }
            else if (Mode == CycleMode.Wrap)
            {
                Value = MaximumValue;
            }
        }

        SetTextValue(Value);
        Input.onEndEdit.Invoke(Input.text);
    }

    // Check that the value in InputField's Value text is valid
    public void CheckValue(string value)
    {
        // Default State and appearence of error box message
        ValidInput = true;

        // Default to blank
        if (CanBeBlank && value == "")
            return;

        if (Type == NumberType.Int)
        {
            // Parses Input.text rather than the argument, which is used only for the blank check;
            // on failure Value keeps its previous number.
            ValidInput = int.TryParse(Input.text, out int ConvertedIntValue);
            if (ValidInput)
            {
                Value = ConvertedIntValue;
            }
        }
        else if (Type == NumberType.Float)
        {
            ValidInput = double.TryParse(Input.text, out double ConvertedDoubleValue);
            if (ValidInput)
            {
                Value = ConvertedDoubleValue;
            }
        }

        if (Mode == CycleMode.Clamp)
        {
            if (ClampMin && Value < MinimumValue)
            {
                // Default text value
                if (ClampAction == ClampType.Fix)
                {
                    Value = MinimumValue;
                }
                else
                    ValidInput = false;

                ShowErrorBox();
            }
            else if (ClampMax && Value > MaximumValue)
            {
                // Default text value
                if (ClampAction == ClampType.Fix)
                {
                    Value = MaximumValue;
                }
                else
                    ValidInput = false;

                ShowErrorBox();
            }
            else
            {
                // An in-range value clears any error box still showing from an earlier Error-mode
                // rejection.
                StartCoroutine(HideErrorBox(0f));
            }
        }
        else if (Mode == CycleMode.Wrap)
        {
            // Wrap ignores the ClampMin and ClampMax flags: with bounds 1 to 6, 0 becomes 6 and 9
            // becomes 1.
            if (Value < MinimumValue)
            {
                Value = MaximumValue;
            }
            else if (Value > MaximumValue)
            {
                Value = MinimumValue;
            }
        }

        if (Mode == CycleMode.Clamp)
        {
            SetButtonStates();
        }

        if (ValidInput)
        {
            // Writes the parsed number back in plain form, so 007 typed in Int mode becomes 7.
            SetValue(Value);
            onValidation.Invoke();
        }
    }

    private void SetButtonStates()
    {
        // Each button is disabled at or past its bound only when that bound's clamp flag is set.
        if (ClampMin && Value <= MinimumValue)
            Decrease.interactable = false;
        else
            Decrease.interactable = true;

        if (ClampMax && Value >= MaximumValue)
            Increase.interactable = false;
        else
            Increase.interactable = true;
    }

    private void ShowErrorBox()
    {
        ErrorBox.SetActive(true);
        // Under Error the box is not hidden here; it stays until a later in-range CheckValue hides
        // it.
        if (ClampAction == ClampType.Fix)
        {
            StartCoroutine(HideErrorBox(ErrorBoxShowDuration));
        }
    }

    IEnumerator HideErrorBox(float duration)
    {
        yield return new WaitForSeconds(duration);
        ErrorBox.SetActive(false);
    }
}
