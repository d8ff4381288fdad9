/*
 * Builds the right-click context menu for satellites, ground stations, asteroids and measurement
 * lines, then places it at the mouse cursor. Each Configure method fills parallel lists: button
 * label, icon and action for buttons, and label, initial state and action for toggles. It sets the
 * title, passes those lists and an item width to the shared EntityContextMenu, and then positions
 * the menu. Start must run before any Configure call, because it finds and initializes that menu.
 */
using System.Collections.Generic;
using UnityEngine;
using LlockhamIndustries.Decals;
using System;
using System.Linq;
using UnityEngine.UI;
using EVRAFEN.Utilities;
using TMPro;
using UnityEngine.Events;

namespace EVRAFEN.EntityContext
{
    /// <summary>
    /// Handles behaviours of the context menu using active buttons, toggles and sliders from a hand-designed pool.
    /// </summary>

    public class ContextMenuHandler : MonoBehaviour
    {
        // The parent context window layout containing the button panels
        private EntityContextMenu contextMenu;

        /// <summary>
        /// Icons paired with button labels in the tuples passed to OpenMenu; assigned in the
        /// Inspector.
        /// </summary>
        [SerializeField] private Sprite iconEnterExplodedView;

        [SerializeField] private Sprite iconViewLiveAttitude;

        [SerializeField] private Sprite iconDelete;

        [SerializeField] private Sprite iconCopy;

        /// <summary>
        /// Item width used for satellite menus; measurement lines use the same 195 locally, while
        /// ground station and asteroid menus pass 120.
        /// </summary>
        private const int itemWidthSatellite = 195;


        void Start()
        {
            // Order of hierarchy view child objects is important for active management
            contextMenu = transform.GetChild(0).GetComponent<EntityContextMenu>();
            // GetChild(0) requires the EntityContextMenu to be the first child in the hierarchy; a
            // Configure call before this runs would dereference a null contextMenu.
            contextMenu.Initialize();
        }

        /// <summary>
        /// Assigns and configures controls for the context menu with relation to a Satellite object
        /// </summary>
        /// <param name="sat"></param>
        public void ConfigureSatelliteContextMenu(Satellite sat, Satellite currentSat, RelativeOrbitline relativeOrbitLine)
        {
            // Missing or crashed satellites get no menu, and whatever the menu showed before is
            // left as it was.
            if (sat == null || sat.Crashed)
            {
                return;
            }

            List<string> toggleLabels;
            List<bool> isToggleChecked;
            List<UnityAction<bool>> toggleActions;

            // Non-tweakable controls
            (string, Sprite, bool)[] buttonsToEnable =
            {
                ("Enter Exploded View", iconEnterExplodedView, true),
                ("Delete", iconDelete, true)
            };

            // Index i here must match index i in buttonsToEnable: 0 is Enter Exploded View and 1
            // is Delete. Each delegate captures sat, so it acts on this satellite when clicked.
            List<UnityAction> buttonActions = new List<UnityAction>()
            {
                // Button actions in the same order as the button icons and text
                delegate {
                    // Exploded view focuses the camera on the satellite and then switches the
                    // diagnostics panel on.
                    Singletons.Instance.CameraControl.SetTarget(sat.transform);
                    Singletons.Instance.MainCanvas.SatDiagnostics.ToggleDiagnostics(true,true,true);
                },
                delegate {
                    Singletons.Instance.SatelliteManager.DeleteSatellite(sat, true);
                }
            };

            

            // Tweakable (exchangeable) controls
            if (sat.Equals(currentSat) || currentSat == null)
            {
                // Both branches build the same toggles: Show Velocity, plus the drift line toggle
                // for GEO satellites.
                toggleLabels = new List<string> { "Show Velocity" };

                // The initial checkbox state is read once, when the menu opens, from the
                // satellite's current visibility flag.
                isToggleChecked = new List<bool> { sat.IsVelocityLineVisible };

                toggleActions = new List<UnityAction<bool>>
                    {
                        // Show Velocity 
                        delegate (bool Visible) {
                        sat.SetVelocityVectorVisible(Visible);
                        }
                    };

                // GEO satellites append one entry to all three toggle lists together, so the lists
                // stay parallel. For example, a GEO satellite gets two toggles and any other
                // satellite gets one.
                if (sat.IsGEO())
                {
                    toggleLabels.Add("Show Longitude Drift Line");

                    isToggleChecked.Add(sat.IsLongDriftLineVisible);

                    toggleActions.Add(
                        // Show Longitude Drift Vector  
                        delegate (bool visible) {
                            sat.SetLongDriftVectorVisible(visible);
                        }
                    );
                }
            }
            else
            {
                toggleLabels = new List<string> { "Show Velocity" };

                isToggleChecked = new List<bool> { sat.IsVelocityLineVisible };
                    
                toggleActions = new List<UnityAction<bool>>
                    {
                        // Show Velocity
                        delegate (bool Visible) {
                            sat.SetVelocityVectorVisible(Visible);
                        }
                    };

                if (sat.IsGEO())
                {
                    toggleLabels.Add("Show Longitude Drift Line");

                    isToggleChecked.Add(sat.IsLongDriftLineVisible);

                    toggleActions.Add(
                        // Show Longitude Drift Vector  
                        delegate (bool visible) {
                            sat.SetLongDriftVectorVisible(visible);
                        }
                    );
                }
            }

            string title = sat.Name;
            
            // Set the menu title
            contextMenu.SetTitle(title);

            // Open the menu with button and/or toggle controls, but organise into a single list
            contextMenu.OpenMenu(
                itemWidthSatellite,
                buttonsToEnable,
                buttonActions,
                toggleLabels,
                isToggleChecked,
                toggleActions);

            // Positioning runs last, so the pivot is chosen from the menu's Width and Height as
            // they stand after OpenMenu.
            PositionContextMenu();
        }

        public void ConfigureGroundStationContextMenu(GroundStation groundStation)
        {
            (string, Sprite, bool)[] buttonsToEnable =
                {  
                    ("Delete", iconDelete, true)
                };

            List<UnityAction> buttonActions = new List<UnityAction>()
            {
                delegate {
                    GroundStationManager.Instance.DeleteGroundStation(groundStation, true);
                }
            };

            contextMenu.SetTitle(groundStation.Name);

            // Passing null for all three toggle lists gives a menu with only the Delete button.
            contextMenu.OpenMenu(120, buttonsToEnable, buttonActions, null, null, null);

            PositionContextMenu();
        }

        public void ConfigureAsteroidContextMenu(Asteroid asteroid)
        {
           (string, Sprite, bool)[] buttonsToEnable =
                {
                    ("Delete", iconDelete, true)
                };

            List<UnityAction> buttonActions = new List<UnityAction>()
            {
                delegate {
                    AsteroidManager.Instance.DeleteAsteroid(asteroid, true);
                }
            };

            // Uses the Unity object name, not a Name property like the other entity types.
            contextMenu.SetTitle(asteroid.name);

            contextMenu.OpenMenu(120, buttonsToEnable, buttonActions, null, null, null);

            PositionContextMenu();
        }

        public void ConfigureMeasurementLineContextMenu(MeasurementLine line)
        {
            if (line == null)
            {
                return;
            }

            List<string> toggleLabels = new List<string>();
            List<bool> isToggleChecked = new List<bool>();
            List<UnityAction<bool>> toggleActions = new List<UnityAction<bool>>();

            const float itemWidth = 195;

            // Adds one toggle per Unit enum value, in declaration order. The foreach variable is a
            // fresh variable on each pass, so each delegate keeps its own unit. For example, the
            // second toggle always calls SetUnit with the second value.
            foreach (MeasurementLine.Unit unit in Enum.GetValues(typeof(MeasurementLine.Unit)))
            {
                toggleLabels.Add(unit.ToString());
                isToggleChecked.Add(line.CurrentUnit == unit);
                toggleActions.Add(delegate (bool isOn)
                {
                    // Only a toggle being switched on changes the unit; the off event from the
                    // previously checked toggle is ignored.
                    if (isOn)
                    {
                        line.SetUnit(unit);
                    }
                });
            }

            (string, Sprite, bool)[] buttonsToEnable =
            {
                ("Copy value to clipboard", iconCopy, true),
                ("Delete", iconDelete, true)
            };

            List<UnityAction> buttonActions = new List<UnityAction>()
            {
                delegate
                {
                    // A Unity TextEditor holding the distance text is selected in full and copied,
                    // which puts the string on the system clipboard.
                    TextEditor TE = new TextEditor();
                    TE.text = line.GetDistanceString();
                    TE.SelectAll();
                    TE.Copy();
                },
                delegate
                {
                    MeasureModeManager.Instance.DeleteLine(line, true);
                }
            };

            // Altitude lines name a single target; other modes name both endpoints.
            if (line.CurrentDistanceMode == MeasurementLine.DistanceMode.Altitude)
            {
                contextMenu.SetTitle("Altitude of " + line.AltitudeTarget.Name);
            }
            else
            {
                contextMenu.SetTitle("Distance: " + line.TargetA.Name + " - " + line.TargetB.Name);
            }

            contextMenu.OpenMenu(itemWidth, buttonsToEnable, buttonActions, toggleLabels, isToggleChecked, toggleActions);

            PositionContextMenu();
        }

        private void PositionContextMenu()
        {
            // The mouse position is in screen pixels. If it lies outside the screen, nothing below
            // runs and the menu keeps its previous position.
            Vector3 pos = Input.mousePosition;

            // Anchor the context menu correctly depending on mouse position relative to screen space
            if (pos.x > 0 && pos.x < Screen.width && pos.y > 0 && pos.y < Screen.height)
            {
                // If the distance to the right is less than the width of the context menu
                if (Screen.width - pos.x < contextMenu.Width)
                {
                    // Anchor to top right
                    contextMenu.SetPivot(new Vector2(1, 1));
                }
                else if (pos.y < contextMenu.Height)
                {
                    // Anchor to bottom left
                    contextMenu.SetPivot(new Vector2(0, 0));
                }
                else
                {
                    // Anchor to top left
                    contextMenu.SetPivot(new Vector2(0, 1));
                }
                // The pivot decides which corner of the menu sits on the cursor. For example, on a
                // 1920-wide screen with the cursor at x = 1800 and a menu 195 wide, 120 < 195, so
                // pivot (1,1) makes the menu extend left and down from the cursor.
                contextMenu.transform.position = new Vector3(pos.x, pos.y);
            }
        }

        public void CloseContextMenu()
        {
            // Closing is delegated to the menu, so every entity type closes the same way.
            contextMenu.CloseMenu();
        }
    }
}
