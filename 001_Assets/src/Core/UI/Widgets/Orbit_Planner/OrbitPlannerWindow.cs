/*
 * Declares no behavior, only inspector-assigned references to five sliders, three buttons and one
 * info text label.
 */
using SatInfo;
using UnityEngine;
using UnityEngine.UI;

public class OrbitPlannerWindow : MonoBehaviour
{
    [Header("Sliders")]
    public Slider DVSlider;
    public Slider ThetaSlider;
    public Slider PhiSlider;
    public Slider TimeSlider;
    public Slider GraphicsSlider;
    [Header("Buttons")]
    public Button CloseWindowButton;
    public Button ResetButton;
    public Button ExecuteButton;
    [Header("Labels")]
    public Text InfoLabel;
}
