/*
 * Holds Inspector-assigned references to the sliders, labels and buttons of a range fan window,
 * with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class RangeFanWindow : MonoBehaviour
{
    [Header("Sliders")]
    public Slider DVSlider;
    public Slider IncSlider;
    public Slider SMASlider;
    public Slider TimeSlider;

    [Header("Labels")]
    public Text FuelLabel;
    public Text IncLabel;
    public Text SMALabel;

    [Header("Buttons")]
    public Button CloseWindowButton;
    public Button ResetButton;
}
