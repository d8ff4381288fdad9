/*
 * Holds inspector-set settings and no logic: a digit-matching switch and name, a primary color
 * with its part list, and secondary-line text, color and parts.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelLabelManager : MonoBehaviour
{
    public bool OnlyShowDigitsForMatchingNames = false;
    public string MatchingNameForDigits = "";

    public Color PrimaryLineColor = Color.green;
    public List<Transform> LabelledParts = new List<Transform>();


    public string SecondaryLine = "";
    public Color SecondaryLineColor = Color.green;
    public List<Transform> LabelledPartsSecondaryLine = new List<Transform>();
}
