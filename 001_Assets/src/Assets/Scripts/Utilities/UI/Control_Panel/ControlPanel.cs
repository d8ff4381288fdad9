/*
 * Drives the navigation bar and status icon of a control panel. Nav toggles and close buttons all
 * go through ToggleMenu, which updates a toggle without re-firing it and then raises that menu's
 * event. Awake subscribes the root page (index 0) of each add-object and science array to those
 * events, so the event is what shows or hides the root page. Sub-menu buttons activate one page by
 * enum index and then close the root. Camera target switches enable or gray out the add-object
 * toggles by the focused object's layer, and SetStatus swaps the status icon's sprite, tooltip and
 * click action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN {
    [RequireComponent(typeof(ToggleGroup))]
    public class ControlPanel : MonoBehaviour {
        /// <summary>
        /// Each value needs a sprite entry in controlPanelStatusSprites, since SetStatus indexes
        /// that dictionary directly.
        /// </summary>
        public enum Status {
            Standby, //user has not yet interacted with the software
            Normal, //standard operation
            Caution, //needs attention - no time constraints
            Serious, //needs immediate attention
            Critical //needs immediate attention, triggers changes in other status indicators
        }

        public enum Menu {
            SceneManager, AddSatellite, AddGroundStation, Science, Settings
        }

        /// <summary>
        /// Values are cast to int as indexes into addSatelliteMenus, so the inspector array must
        /// list pages in this order with the root menu at index 0; for example, Ephemeris = 5 needs
        /// at least six entries.
        /// </summary>
        private enum SatelliteMenu {
            SatelliteRootMenu, SatelliteCatalogue, CustomByTwoLineElements, CustomByKeplerian, Constellation, Ephemeris
        }

        /// <summary>
        /// Indexes addGroundStationMenus the same way: root at 0, catalogue at 1, parameters page
        /// at 2.
        /// </summary>
        private enum GroundStationMenu {
            GroundStationRootMenu, GroundStationCatalogue, CustomByParameters
        }
        
        /// <summary>
        /// Indexes scienceMenus: root at 0, asteroid page at 1, star page at 2.
        /// </summary>
        private enum ScienceMenu {
            ScienceRootMenu, Asteroids, Stars
        }

        [Header("Navigation Menus")]
        [SerializeField] private Toggle sceneMenuToggle;
        [SerializeField] private Toggle satelliteMenuToggle;
        [SerializeField] private Toggle groundStationMenuToggle;
        [SerializeField] private Toggle scienceMenuToggle;
        [SerializeField] private Toggle settingsMenuToggle;
        
        [Header("Status Icon")]
        [SerializeField] private Button statusButton;
        /// <summary>
        /// Fetched from statusButton in Awake; SetStatus writes the sprite and tooltip text through
        /// these.
        /// </summary>
        private Image controlPanelStatusButtonImage;
        private Tooltip controlPanelStatusButtonTooltip;
        [SerializeField] private Sprite standbyStatusSprite;
        [SerializeField] private Sprite normalStatusSprite;
        [SerializeField] private Sprite cautionStatusSprite;
        [SerializeField] private Sprite seriousStatusSprite;
        [SerializeField] private Sprite criticalStatusSprite;

        [Header("Add Object Menus")]
        [SerializeField] private GameObject[] addSatelliteMenus;
        [SerializeField] private GameObject[] addGroundStationMenus;
        [SerializeField] private GameObject[] scienceMenus;

        [Header("Add Satellite Buttons")]
        [SerializeField] private Button addSatelliteMenuCloseButton;
        [SerializeField] private Button addSatelliteFromCatalogueButton;
        [SerializeField] private Button addSatelliteFromTLEButton;
        [SerializeField] private Button addSatelliteFromKeplerianButton;
        [SerializeField] private Button addSatelliteConstellationButton;
        [SerializeField] private Button addSatelliteFromEphemerisButton;

        [Header("Add Ground Station Buttons")]
        [SerializeField] private Button addGroundStationMenuCloseButton;
        [SerializeField] private Button addGroundStationFromCatalogueButton;
        [SerializeField] private Button addGroundStationFromParametersButton;

        [Header("Science Menu Buttons")]
        [SerializeField] private Button scienceMenuCloseButton;
        [SerializeField] private Button openAsteroidCatalogueButton;
        [SerializeField] private Button openStarCatalogueButton;

        [Header("Licence-Specific Features")]
        [SerializeField] private RectTransform satelliteFlightDynamicsGroup;

        /// <summary>
        /// The ToggleGroup on this object; calling SetAllTogglesOff on it closes whichever
        /// add-object menus are open.
        /// </summary>
        private ToggleGroup addObjectToggles;

        private Dictionary<Status, Sprite> controlPanelStatusSprites;

        public event Action<bool> OnSceneManagerToggled;
        public event Action<bool> OnSatelliteMenuToggled;
        public event Action<bool> OnGroundStationMenuToggled;
        public event Action<bool> OnScienceMenuToggled;
        public event Action<bool> OnSettingsMenuToggled;
        public event Action OnStatusIconClicked;

        public event Action OnAsteroidCatalogueOpened;
        public event Action OnStarCatalogueOpened;

        private void Awake() {
            addObjectToggles = GetComponent<ToggleGroup>();

            // Both components are read from the status button itself, so it must carry an Image
            // and a Tooltip.
            controlPanelStatusButtonImage = statusButton.GetComponent<Image>();
            controlPanelStatusButtonTooltip = statusButton.GetComponent<Tooltip>();
            // Keys cover every Status value, so the lookup in SetStatus finds a sprite for any
            // status passed in.
            controlPanelStatusSprites = new Dictionary<Status, Sprite>() {
                {Status.Standby, standbyStatusSprite},
                {Status.Normal, normalStatusSprite},
                {Status.Caution, cautionStatusSprite},
                {Status.Serious, seriousStatusSprite},
                {Status.Critical, criticalStatusSprite},
            };

            // These subscriptions are made in Awake, before Start wires any toggle, so the first
            // ToggleMenu call for these menus already shows or hides root page 0.
            OnSatelliteMenuToggled += addSatelliteMenus[0].SetActive;
            OnGroundStationMenuToggled += addGroundStationMenus[0].SetActive;
            OnScienceMenuToggled += scienceMenus[0].SetActive;

            //Hide the ground station catalogue button and shrink its parent to fit
            addGroundStationFromCatalogueButton.gameObject.SetActive(false);
            // Height comes from the button's sizeDelta, which equals its real height when its
            // vertical anchors coincide; for example, a 200-unit parent and a 40-unit button leave
            // the parent at 160.
            float buttonHeight = addGroundStationFromCatalogueButton.GetComponent<RectTransform>().sizeDelta.y;
            RectTransform parent = (RectTransform)addGroundStationFromCatalogueButton.transform.parent;
            parent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parent.sizeDelta.y - buttonHeight);

            //Hide the satellite flight dynamics group and shrink its parent to fit
            satelliteFlightDynamicsGroup.gameObject.SetActive(false);
            // Same subtraction as above, using the flight dynamics group's own sizeDelta height.
            float objectHeight = satelliteFlightDynamicsGroup.sizeDelta.y;
            RectTransform parent2 = (RectTransform) satelliteFlightDynamicsGroup.transform.parent;
            parent2.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parent2.sizeDelta.y - objectHeight);
        }

        private void Start() {
            //Nav Buttons
            sceneMenuToggle.onValueChanged.AddListener((bool isOpening) => { ToggleMenu(Menu.SceneManager, isOpening); });
            satelliteMenuToggle.onValueChanged.AddListener((bool isOpening) => { ToggleMenu(Menu.AddSatellite, isOpening); });
            groundStationMenuToggle.onValueChanged.AddListener((bool isOpening) => { ToggleMenu(Menu.AddGroundStation, isOpening); });
            scienceMenuToggle.onValueChanged.AddListener((bool isOpening) => { ToggleMenu(Menu.Science, isOpening); });
            settingsMenuToggle.onValueChanged.AddListener((bool isOpening) => { ToggleMenu(Menu.Settings, isOpening); });

            //Add Object Buttons
            addSatelliteMenuCloseButton.onClick.AddListener(() => { ToggleMenu(Menu.AddSatellite, false); });
            // Each sub-menu button opens its page by enum index first and then closes the root
            // menu; the sub-page stays active because only index 0 is bound to the toggle event.
            addSatelliteFromCatalogueButton.onClick.AddListener(() => {
                addSatelliteMenus[(int)SatelliteMenu.SatelliteCatalogue].SetActive(true);
                ToggleMenu(Menu.AddSatellite, false);
            });
            addSatelliteFromTLEButton.onClick.AddListener(() => {
                addSatelliteMenus[(int)SatelliteMenu.CustomByTwoLineElements].SetActive(true);
                ToggleMenu(Menu.AddSatellite, false);
            });
            addSatelliteFromKeplerianButton.onClick.AddListener(() => {
                addSatelliteMenus[(int)SatelliteMenu.CustomByKeplerian].SetActive(true);
                ToggleMenu(Menu.AddSatellite, false);
            });
            addSatelliteConstellationButton.onClick.AddListener(() => {
                addSatelliteMenus[(int)SatelliteMenu.Constellation].SetActive(true);
                ToggleMenu(Menu.AddSatellite, false);
            });
            addSatelliteFromEphemerisButton.onClick.AddListener(() => {
                addSatelliteMenus[(int)SatelliteMenu.Ephemeris].SetActive(true);
                ToggleMenu(Menu.AddSatellite, false);
            });
            
            addGroundStationMenuCloseButton.onClick.AddListener(() => { ToggleMenu(Menu.AddGroundStation, false); });
            addGroundStationFromCatalogueButton.onClick.AddListener(() => {
                addGroundStationMenus[(int)GroundStationMenu.GroundStationCatalogue].SetActive(true);
                ToggleMenu(Menu.AddGroundStation, false);
            });
            addGroundStationFromParametersButton.onClick.AddListener(() => {
                addGroundStationMenus[(int)GroundStationMenu.CustomByParameters].SetActive(true);
                ToggleMenu(Menu.AddGroundStation, false);
            });
            
            //Science Buttons
            scienceMenuCloseButton.onClick.AddListener(() => { ToggleMenu(Menu.Science, false); });
            openAsteroidCatalogueButton.onClick.AddListener(() => {
                scienceMenus[(int)ScienceMenu.Asteroids].SetActive(true);
                // Listeners are notified after the catalogue page is activated and before the root
                // science menu closes.
                OnAsteroidCatalogueOpened.Invoke();
                ToggleMenu(Menu.Science, false);
            });
            openStarCatalogueButton.onClick.AddListener(() => {
                scienceMenus[(int) ScienceMenu.Stars].SetActive(true);
                OnStarCatalogueOpened.Invoke();
                ToggleMenu(Menu.Science, false);
            });

            // From here on, every camera target switch re-evaluates which add-object toggles may
            // be used.
            CameraControl.OnCameraTargetSwitch += SetMenuButtonInteractability;
        }

        private void SetMenuButtonInteractability(Transform focusedObject) {
            // Compared against Utilities.Layer values; a focused object on any other layer leaves
            // the toggles as they were.
            int layer = focusedObject.gameObject.layer;

            switch (layer) {
                //Satellite(s) are focused
                case (int)Utilities.Layer.Satellite:
                    satelliteMenuToggle.interactable = groundStationMenuToggle.interactable = true;
                    break;

                //A reference frame, ground station or ground track is focused
                case (int)Utilities.Layer.ECI:
                case (int)Utilities.Layer.ECEF:
                case (int)Utilities.Layer.GroundStation:
                case (int)Utilities.Layer.GroundTrack:
                    //Close any open add object menus and gray out their toggles
                    addObjectToggles.SetAllTogglesOff(true);
                    // The SetAllTogglesOff call above passes true, so every toggle it switches off
                    // fires onValueChanged and ToggleMenu hides that root menu before the toggles
                    // are grayed out.
                    satelliteMenuToggle.interactable = groundStationMenuToggle.interactable = false;
                    break;
            }
        }

        /// <summary>
        /// Single entry point for opening or closing a nav menu, used by both toggle listeners and
        /// buttons. It sets the toggle state silently and raises the menu's event with
        /// shouldOpenMenu; the event subscribers do the actual showing or hiding.
        /// </summary>
        public void ToggleMenu(Menu menuToToggle, bool shouldOpenMenu) {
            switch (menuToToggle) {
                case Menu.SceneManager:
                    sceneMenuToggle.SetIsOnWithoutNotify(shouldOpenMenu);
                    OnSceneManagerToggled.Invoke(shouldOpenMenu);
                    // Opening the scene manager turns off every toggle in this object's group with
                    // notification, so any open add-object menus close through their own
                    // ToggleMenu calls.
                    if (shouldOpenMenu) addObjectToggles.SetAllTogglesOff(true);
                    break;
                
                case Menu.AddSatellite:
                    satelliteMenuToggle.SetIsOnWithoutNotify(shouldOpenMenu);
                    OnSatelliteMenuToggled.Invoke(shouldOpenMenu);
                    break;
                
                case Menu.AddGroundStation:
                    groundStationMenuToggle.SetIsOnWithoutNotify(shouldOpenMenu);
                    OnGroundStationMenuToggled.Invoke(shouldOpenMenu);
                    break;

                case Menu.Science:
                    scienceMenuToggle.SetIsOnWithoutNotify(shouldOpenMenu);
                    OnScienceMenuToggled.Invoke(shouldOpenMenu);
                    break;
                
                case Menu.Settings:
                    settingsMenuToggle.SetIsOnWithoutNotify(shouldOpenMenu);
                    OnSettingsMenuToggled.Invoke(shouldOpenMenu);
                    break;
            }
        }

        //Disables all sub-menus of a submenu group
        private void CloseSubMenus(Menu menuGroupToClose) {
            // Loops start at 1 so that the root page at index 0, which ToggleMenu controls, is
            // left alone; an array of length 1 runs no iterations, and Scene Manager and Settings
            // have no case, so they do nothing.
            switch (menuGroupToClose) {
                case Menu.AddSatellite:
                    //If the submenu is an add satellite menu, close all of its sub-menus
                    for (int i = 1; i < addSatelliteMenus.Length; i++) {
                        addSatelliteMenus[i].SetActive(false);
                    }

                    break;
                
                case Menu.AddGroundStation:
                    //If the submenu is an add ground station menu, close all of its sub-menus
                    for (int i = 1; i < addGroundStationMenus.Length; i++) {
                        addGroundStationMenus[i].SetActive(false);
                    }
                    
                    break;
                
                case Menu.Science:
                    //If the submenu is a science menu, close all of its sub-menus
                    for (int i = 1; i < scienceMenus.Length; i++) {
                        scienceMenus[i].SetActive(false);
                    }
                    
                    break;
            }
        }
        
        /// <summary>
        /// A null statusMessage gives a default tooltip built from the enum name; for example,
        /// Status.Caution yields "Status Caution".
        /// </summary>
        public void SetStatus(Status status, string statusMessage = null, Action onClickAction = null) {
            //Set image
            controlPanelStatusButtonImage.sprite = controlPanelStatusSprites[status];

            //Set tooltip text
            controlPanelStatusButtonTooltip.toolTipText = statusMessage ?? $"Status {status}";
            
            //Set onClick behaviour
            statusButton.onClick.RemoveAllListeners();
            //The button is only interactable if there is a valid status onClick
            statusButton.interactable = onClickAction != null;
            // RemoveAllListeners above clears runtime listeners, so repeated SetStatus calls do
            // not stack these; a click raises OnStatusIconClicked before it runs onClickAction.
            statusButton.onClick.AddListener(() => {
                OnStatusIconClicked?.Invoke();
                onClickAction.Invoke();
            });
        }
    }
}
