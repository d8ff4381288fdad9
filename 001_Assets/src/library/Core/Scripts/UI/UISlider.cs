using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI wrapper for a Unity default slider object. Enables the custom behaviour of a fixed origin. 
/// </summary>
public class UISlider : MonoBehaviour
{
    public Slider slider;

    public Text Label;

    public float Value;

    [SerializeField]
    public string LabelPrefix;

    [SerializeField]
    private Image Background;

    [SerializeField]
    private Image Fill;

    [SerializeField]
    private Text DisplayLabel;

    [SerializeField]
    private Button[] ResetButtons;

    // Start is called before the first frame update
    void Start()
    {
        foreach (Button ResetButton in ResetButtons)
        {
            ResetButton.onClick.AddListener(ResetSlider);
        }

        UpdateUI(slider.value);
    }

    public void UpdateUI(float newValue)
    {
        newValue = (float)System.Math.Round(newValue, 1);

        Value = newValue;

        if (string.IsNullOrEmpty(LabelPrefix))
            Label.text = newValue.ToString();
        else
            Label.text = string.Format("{0}: {1}", LabelPrefix, newValue);
    }

    public void Enable()
    {
        slider.interactable = true;

        foreach (Button ResetButton in ResetButtons)
        {
            ResetButton.interactable = true;
        }

        // Change the colors of the UI
        Background.color = Color.white;
        Fill.color = Color.white;
        DisplayLabel.color = Color.white;
    }

    public void Disable()
    {
        // set values to default
        slider.value = 0.5f;

        slider.interactable = false;

        foreach (Button ResetButton in ResetButtons)
        {
            ResetButton.interactable = false;
        }

        // Change the colors of the UI
        Background.color = Color.gray;
        Fill.color = Color.gray;
        DisplayLabel.color = Color.gray;
    }

    public void ResetSlider()
    {
        slider.value = 0.5f;
        UpdateUI(0.5f);
    }
}
