/*
 * Holds Inspector-assigned references to a selection button, an icon image and three text labels
 * for satellite, ground station and link time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SatMacroIconInfoUI : MonoBehaviour
{
    public class SatMacroIconInfo
    {
    }

    [SerializeField] private Button infoSelectionBtn;
    [SerializeField] private Image iconImage;
    [SerializeField] private TMP_Text satelliteText;
    [SerializeField] private TMP_Text groundStationText;
    [SerializeField] private TMP_Text linkTimeText;
}
