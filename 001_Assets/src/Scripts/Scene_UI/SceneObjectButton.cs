/*
 * Binds a list row to one satellite, ground station or asteroid: it fills the title, subtitle,
 * icon and tooltip and sets the toggles from that object's current state. Toggle changes and
 * pointer clicks are relayed through the Action fields, which the owner assigns.
 * InitializeButtonToReference wires the toggle listeners. Unlink clears the Action fields and
 * listeners and restores the default toggle layout so the row can be bound again. Call Unlink
 * between two bindings, because AddListener adds a further listener on every call.
 */
using EVRAFEN.Utilities;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SceneManagement
{
    [RequireComponent(typeof(Button))]
    internal class SceneObjectButton : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Relay events for the owner. They are nulled by Unlink, so an owner must reassign them
        /// after each rebind.
        /// </summary>
        internal Action<bool> OnSelect;
        internal Action<bool> OnFavouriteSelect;
        internal Action OnClick;
        internal Action<bool> OnMarkerSelect;
        internal Action<bool> OnLineSelect;
        internal Action<bool> OnFOVSelect;

        [SerializeField]
        private TextMeshProUGUI title;
        [SerializeField]
        private TextMeshProUGUI subtitle;
        [SerializeField]
        private Tooltip tooltip;
        [SerializeField]
        private Image planetIcon;
        [SerializeField]
        private Sprite[] planetSprites;
        [SerializeField]
        private Sprite asteroidSprite;
        [SerializeField]
        private Toggle selector;
        [SerializeField]
        private Toggle makeFavourite;
        [SerializeField]
        private Toggle showName;
        [SerializeField]
        private Toggle showOrbitLine;
        [SerializeField]
        private Toggle showSatFOVCone;
        [SerializeField]
        private Toggle showGSFOVCone;

        /// <summary>
        /// X offsets for the toggle slots, indexed 0 to 2 by SetTogglePosition. The array needs at
        /// least three entries.
        /// </summary>
        [SerializeField]
        private float[] togglePositions;

        internal Component SceneObject { get; private set; }

        internal void InitializeButtonToReference(Component reference)
        {
            SceneObject = reference;

            // Each toggle's isOn is set before its listener is added further down, so applying the
            // initial state does not invoke the relay Actions.
            switch (SceneObject)
            {
                case Satellite sat:
                    makeFavourite.isOn = sat.IsFavourite;

                    title.text = sat.Name;
                    subtitle.text = sat.NoradID;
                    // PlanetNumber is treated as 1-based. For example, PlanetNumber 3 selects
                    // planetSprites[2].
                    planetIcon.sprite = planetSprites[sat.Planet.PlanetNumber - 1];

                    showName.isOn = sat.ShowMarker;
                    showOrbitLine.isOn = sat.ShowOrbit;
                    showSatFOVCone.gameObject.SetActive(true);
                    showSatFOVCone.isOn = sat.ShowGroundFOV;
                    showSatFOVCone.onValueChanged.AddListener(ToggleFOV);

                    // Example: NoradID "25544" gives "Name [25544] - Click to focus."; an empty
                    // NoradID gives "Name - Click to focus."
                    tooltip.toolTipText = sat.Name + (string.IsNullOrEmpty(sat.NoradID) ? " " : $" [{sat.NoradID}] ") + "- Click to focus.";

                    SetTogglePosition(showName, 0);
                    SetTogglePosition(showOrbitLine, 1);
                    SetTogglePosition(showSatFOVCone, 2);
                    break;
                case GroundStation station:
                    makeFavourite.isOn = station.Favourite;

                    title.text = station.Name;
                    subtitle.text = string.Empty;
                    planetIcon.sprite = planetSprites[station.Planet.PlanetNumber - 1];

                    showName.isOn = station.IsMarkerVisible;
                    // The orbit toggle is hidden here but still gets a listener below.
                    // ResetToggles shows it again.
                    showOrbitLine.gameObject.SetActive(false);
                    showGSFOVCone.gameObject.SetActive(true);
                    showGSFOVCone.isOn = station.IsFOVConeEnabled;
                    showGSFOVCone.onValueChanged.AddListener(ToggleFOV);

                    tooltip.toolTipText = station.Name + " - Click to focus.";

                    // Only the FOV toggle is moved. The name toggle keeps whatever position it
                    // already has.
                    SetTogglePosition(showGSFOVCone, 2);
                    break;
                // No toggle is repositioned for asteroids, so they rely on the layout ResetToggles
                // sets: name in slot 1, orbit in slot 2.
                case Asteroid asteroid:
                    makeFavourite.isOn = asteroid.Favourite;

                    title.text = asteroid.name;
                    subtitle.text = string.Empty;
                    planetIcon.sprite = asteroidSprite;

                    showName.isOn = asteroid.IsMarkerActive;
                    showOrbitLine.isOn = asteroid.IsOrbitLineActive;

                    tooltip.toolTipText = asteroid.name + " - Click to focus.";
                    break;
                default:
                    // An unsupported component is still stored as SceneObject, and the listeners
                    // below are still attached.
                    Debug.Log("[DEV BUG] The provided component reference is not supported: " + reference.name);
                    break;
            }

            selector.onValueChanged.AddListener(OnSelectorClick);
            makeFavourite.onValueChanged.AddListener(ToggleFavourite);
            showName.onValueChanged.AddListener(ToggleLabel);
            showOrbitLine.onValueChanged.AddListener(ToggleOrbitLine);
        }

        private void OnSelectorClick(bool isSelected) { OnSelect?.Invoke(isSelected); }
        private void ToggleFavourite(bool isSelected) { OnFavouriteSelect?.Invoke(isSelected); }
        public void OnPointerClick(PointerEventData eventData) { OnClick?.Invoke(); }
        private void ToggleLabel(bool isVisible) { OnMarkerSelect?.Invoke(isVisible); }
        private void ToggleOrbitLine(bool isVisible) { OnLineSelect?.Invoke(isVisible); }
        private void ToggleFOV(bool isVisible) { OnFOVSelect?.Invoke(isVisible); }

        /// <summary>
        /// With shouldNotify, assigning isOn fires onValueChanged, but only if the value changes.
        /// That reaches OnSelect through OnSelectorClick. Otherwise the toggle updates silently.
        /// </summary>
        internal void SetSelected(bool isSelected, bool shouldNotify = true)
        {
            if (shouldNotify)
                selector.isOn = isSelected;
            else
                selector.SetIsOnWithoutNotify(isSelected);
        }

        /// <summary>
        /// Never notifies, so an owner can mirror favourite state without OnFavouriteSelect echoing
        /// back.
        /// </summary>
        internal void SetFavourite(bool isFavourite) => makeFavourite.SetIsOnWithoutNotify(isFavourite);

        private void SetTogglePosition(Toggle toggle, int posIndex) => toggle.GetComponent<RectTransform>().anchoredPosition = new Vector2(togglePositions[posIndex], 0);

        internal void TogglePlanetIcon(bool isEnabled)
        {
            planetIcon.gameObject.SetActive(isEnabled);
        }

        /// <summary>
        /// Restores placeholder text and the icon (planetSprites[2]) so the row shows defaults
        /// while unbound.
        /// </summary>
        internal void Unlink()
        {
            title.text = "Button";
            subtitle.text = "Subtitle";
            planetIcon.gameObject.SetActive(true);
            planetIcon.sprite = planetSprites[2];

            ResetActions();
            ResetToggles();
        }

        /// <summary>
        /// The indices array covers the title's characters followed by the subtitle's. Example:
        /// title "ISS" and subtitle "25544" take 8 flags; flags 0 to 2 go to the title and 3 to 7
        /// to the subtitle. A null array does nothing.
        /// </summary>
        internal void HighlightCharacters(bool[] indices)
        {
            if (indices != null)
            {
                // If the length matches the title alone, only the title is highlighted and the
                // subtitle is left unchanged.
                if (indices.Length == title.text.Length)
                {
                    title.HighlightCharacters(indices);
                    return;
                }

                bool[] tIndices = new bool[title.text.Length];
                bool[] sIndices = new bool[subtitle.text.Length];
                // Array.Copy throws if indices is shorter than the title and subtitle lengths
                // combined.
                Array.Copy(indices, 0, tIndices, 0, title.text.Length);
                Array.Copy(indices, title.text.Length, sIndices, 0, subtitle.text.Length);
                title.HighlightCharacters(tIndices);
                subtitle.HighlightCharacters(sIndices);
            }
        }

        private void ResetActions()
        {
            OnSelect = null;
            OnFavouriteSelect = null;
            OnClick = null;
            OnMarkerSelect = null;
            OnLineSelect = null;
            OnFOVSelect = null;
        }

        private void ResetToggles()
        {
            // All six toggles are cleared, including the FOV toggles that only some types wire.
            // This makes the next InitializeButtonToReference start with no listeners.
            selector.onValueChanged.RemoveAllListeners();
            makeFavourite.onValueChanged.RemoveAllListeners();
            showName.onValueChanged.RemoveAllListeners();
            showOrbitLine.onValueChanged.RemoveAllListeners();
            showSatFOVCone.onValueChanged.RemoveAllListeners();
            showGSFOVCone.onValueChanged.RemoveAllListeners();

            showOrbitLine.gameObject.SetActive(true);
            showSatFOVCone.gameObject.SetActive(false);
            showGSFOVCone.gameObject.SetActive(false);

            // This is the default layout that asteroids and ground stations inherit. Satellites
            // overwrite it with slots 0 to 2.
            SetTogglePosition(showName, 1);
            SetTogglePosition(showOrbitLine, 2);
        }
    }
}
