/*
 * On Awake, reshapes the header list held in this object's second child: it hides the list's first
 * entry, shows the third and fourth, and fixes the list's height at 390 units.
 */
using UnityEngine;

namespace SatInfo
{
    public class SatelliteHardwareTab : MonoBehaviour
    {
        [SerializeField] ContentItemWithText antennaEncryptionLabel;
        [SerializeField] ContentItemWithDropdown antennaEncryptionDropdown;
        [SerializeField] ContentItemWithToggle antennaEncryptionToggle;
        [SerializeField] ContentItemWithText antennaEncryptionUpdateStatus;
        [SerializeField] RectTransform HeaderContainer;

        private void Awake()
        {
            RectTransform Header = transform.GetChild(1) as RectTransform;
            Header.GetChild(0).gameObject.SetActive(false);
            Header.sizeDelta = new Vector2(Header.sizeDelta.x, 390f);
            Header.GetChild(2).gameObject.SetActive(true);
            Header.GetChild(3).gameObject.SetActive(true);
        }
    }
}
