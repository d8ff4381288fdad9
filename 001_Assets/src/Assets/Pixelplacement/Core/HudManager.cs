/*
 * Drives the heads-up display: it shows the info window with the tab matching the selected star,
 * asteroid, satellite or ground station, and it wires the top navigation buttons to their windows
 * in Start. Other components call the Set... methods after a selection. Each of these activates
 * one tab, deactivates the other three and sets the favourite star without firing its listener.
 * Toggling that star goes through SetSelectedObjectFavourite to the scene manager, and
 * OnObjectFavouriteStateToggle feeds changes back into RefreshInfoWindowFavouriteStar. Update
 * handles the quit key.
 */
using System;
using System.Collections.Generic;
using EVRAFEN;
using EVRAFEN.Downlinking;
using SatInfo;
using SceneManagement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Manager for interactable comparasion between the objects in the simultation - GroundStations, Satellites, Stars etc.
/// </summary>
public class HudManager : MonoBehaviour
{
	private static HudManager _instance;
	public static HudManager Instance => _instance;

	private HotkeyManager hotkeys;

	[Header("Top Nav Buttons")]
	[SerializeField] Toggle openNotificationsPanel;
	[SerializeField] private Toggle openInfo;
	[SerializeField] private Button openFavourites;
	[SerializeField] private Button openTimeConversion;
	[SerializeField] private Toggle openExplodedView;
	[SerializeField] private Button openDownlinking;

	[Header("Info Window")]
	public GameObject InfoWindow;
	public GameObject AsteroidTab;
	public GameObject GroundStationTab;
	public GameObject SatelliteTab;
	public GameObject StarTab;
	public Text Entity_Name;
	public SatelliteParametersTab ParametersTab;
	[SerializeField] private SatelliteHardwareTab satHardwareTab;
	public Text StarValues;
	public Text AsteroidValues;
	public RawImage Picture;

	public TargetCursor TargetPointer;
	public GameObject Quit;
	private CharacterInfo characterInfo;
	private PointerEventData pointerData;

	public CameraControl mainCamera;
	[SerializeField] private SceneManager sceneManager;
	private DownlinkingWindow downlinkingWindow;
	[Header("Favourite System")]
	[SerializeField] private Toggle infoWindowFavouriteStar;

	public event Action OnFavouritesOpened;
	private readonly List<RaycastResult> uiResults = new List<RaycastResult>();

	[Header("Time Conversion")]
	[SerializeField] private GameObject timeConversionWindow;

	#region Unity Events
	private void Awake()
	{
		// Singleton Ensuring
		if (_instance != null && _instance != this)
		{
			// A second instance destroys its own GameObject and leaves the first as Instance.
			Destroy(this.gameObject);
		}
		else
		{
			_instance = this;
		}

		// Taken from MainCanvas.Instance, so that instance must exist before this Awake runs; the
		// downlinking button listener depends on it.
		downlinkingWindow = MainCanvas.Instance.DownlinkingWindow;
	}

	private void Start()
	{
		// HotkeyManager assigns Instance in its Awake, and Unity runs Awake before any Start, so
		// the reference is set here.
		hotkeys = HotkeyManager.Instance;
		pointerData = new PointerEventData(EventSystem.current);

		openNotificationsPanel.onValueChanged.AddListener(NotificationWindow.Instance.ToggleInterface);
		infoWindowFavouriteStar.onValueChanged.AddListener(SetSelectedObjectFavourite);
		openFavourites.onClick.AddListener(() => OnFavouritesOpened?.Invoke());
		openTimeConversion.onClick.AddListener(() => timeConversionWindow.SetActive(true));

		// Refreshes the star whenever SceneManager raises OnObjectFavouriteStateToggle for some
		// object.
		SceneManager.OnObjectFavouriteStateToggle += RefreshInfoWindowFavouriteStar;
		openExplodedView.onValueChanged.AddListener((bool _) => { Singletons.Instance.MainCanvas.SatDiagnostics.ToggleDiagnostics(); });
		// Flips the window from its current IsCurrentlyVisible state, so the button acts as a
		// toggle.
		openDownlinking.onClick.AddListener(() => { ShowDownlinkingWindow(!downlinkingWindow.IsCurrentlyVisible); });
		Singletons.Instance.MainCanvas.SatDiagnostics.OnToggleDiagnostics += (bool isOn) =>
		{
			// Setting the toggle without notify avoids firing the listener added above, which
			// would toggle diagnostics a second time.
			openExplodedView.SetIsOnWithoutNotify(isOn);
		};
	}
	#endregion

	public void ShowDownlinkingWindow(bool isVisible)
	{
		downlinkingWindow.gameObject.SetActive(isVisible);
	}

	public void SetCursorTarget(Transform obj)
	{
		TargetPointer.Target = obj;
	}

	public void SetStar(bool onOff)
	{
		// onOff only shows or hides the target pointer. The star tab and info window are shown
		// either way, and the favourite star is hidden because SetSelectedObjectFavourite has no
		// star case.
		TargetPointer.gameObject.SetActive(onOff);
		TargetPointer.SetStarCamera();
		GroundStationTab.SetActive(false);
		SatelliteTab.SetActive(false);
		AsteroidTab.SetActive(false);
		StarTab.SetActive(true);
		ShowInfoWindow(true);

		infoWindowFavouriteStar.SetIsOnWithoutNotify(false);
		infoWindowFavouriteStar.gameObject.SetActive(false);
	}

	public void SetAsteroid(bool onOff)
	{
		TargetPointer.gameObject.SetActive(onOff);
		TargetPointer.SetMainCamera();
		GroundStationTab.SetActive(false);
		SatelliteTab.SetActive(false);
		AsteroidTab.SetActive(true);
		StarTab.SetActive(false);
		ShowInfoWindow(true);

		// The star state comes from CameraControl.CurrentAsteroid, so that must already point at
		// this asteroid.
		infoWindowFavouriteStar.SetIsOnWithoutNotify(CameraControl.CurrentAsteroid.Favourite);
		infoWindowFavouriteStar.gameObject.SetActive(true);
	}

	public void SetAsteroidInfo(string info)
	{
		AsteroidValues.text = info;
		SetVisible(true);
	}

	public void SetStarInfo(string info, Color color)
	{
		StarValues.text = info;
		Picture.color = color;
		SetVisible(true);
	}

	public void ShowInfoWindow(bool onOff)
	{
		InfoWindow.SetActive(onOff);
	}

	public void SetVisible(bool OnOff)
	{
		// Setting isOn through the property fires openInfo's onValueChanged listeners, unlike the
		// SetIsOnWithoutNotify calls used for the favourite star.
		openInfo.isOn = OnOff;
		openInfo.interactable = OnOff;
	}

	public void SatelliteSelected(Satellite satellite)
	{
		// NewSelection hides this button, and only a satellite selection shows it again.
		openExplodedView.gameObject.SetActive(true);
		SetSatelliteInfo(satellite);
	}

	public void SetSatelliteInfo(Satellite satellite)
	{
		GroundStationTab.SetActive(false);
		SatelliteTab.SetActive(true);
		AsteroidTab.SetActive(false);
		StarTab.SetActive(false);
		SetVisible(true);
		ShowInfoWindow(true);

		// The star state is read from CameraControl.SatTarget, not from the satellite argument.
		infoWindowFavouriteStar.SetIsOnWithoutNotify(CameraControl.SatTarget.IsFavourite);
		infoWindowFavouriteStar.gameObject.SetActive(true);

		ParametersTab.SetView(new[] { 0 }); // Update Launch Window
		ParametersTab.SetView(new[] { 1 }); // Update Orbit Params
	}

	public void SetGroundInfo()
	{
		GroundStationTab.SetActive(true);
		SatelliteTab.SetActive(false);
		AsteroidTab.SetActive(false);
		StarTab.SetActive(false);
		SetVisible(true);
		ShowInfoWindow(true);

		infoWindowFavouriteStar.SetIsOnWithoutNotify(CameraControl.GSTarget.Favourite);
		infoWindowFavouriteStar.gameObject.SetActive(true);
	}

	//This will set the name on the info panel
	public void SetInfoName(string name)
	{
		Entity_Name.text = name;
	}

	private void RefreshInfoWindowFavouriteStar(Component target)
	{
		// A hidden star, as after SetStar, needs no refresh.
		if (infoWindowFavouriteStar.gameObject.activeSelf == false)
		{
			return;
		}

		Satellite satellite = target as Satellite;
		// Updates only when the changed object is the current target of its type. Favouriting a
		// satellite that is not SatTarget leaves the star as it is.
		if (satellite != null && CameraControl.SatTarget == satellite)
		{
			infoWindowFavouriteStar.SetIsOnWithoutNotify(satellite.IsFavourite);
		}

		GroundStation groundStation = target as GroundStation;
		if (groundStation != null && CameraControl.GSTarget == groundStation)
		{
			infoWindowFavouriteStar.SetIsOnWithoutNotify(groundStation.Favourite);
		}

		Asteroid asteroid = target as Asteroid;
		if (asteroid != null && CameraControl.CurrentAsteroid == asteroid)
		{
			infoWindowFavouriteStar.SetIsOnWithoutNotify(asteroid.Favourite);
		}
	}

	public void SetSelectedObjectFavourite(bool isFavourite)
	{
		Component currentSelected = CameraControl.CurrentTarget;
		
		Satellite satellite = currentSelected.GetComponent<Satellite>();
		GroundStation groundStation = currentSelected.GetComponent<GroundStation>();
		// The asteroid comes from CameraControl.CurrentAsteroid, not from the target. Whenever it
		// is set, it is updated along with any satellite or ground station found on the target.
		Asteroid asteroid = CameraControl.CurrentAsteroid;

		if (satellite != null)
		{
			sceneManager.SetFavouriteSatellite(satellite, isFavourite);
		}

		if (groundStation != null)
		{
			sceneManager.SetFavouriteGroundStation(groundStation, isFavourite);
		}

		if (asteroid != null)
		{
			sceneManager.SetFavouriteAsteroid(asteroid, isFavourite);
		}

	}
	#region Update
	void Update()
	{
		// Quit Simulation
		if (hotkeys.KeyDown(HotkeyManager.KeyNames.ProgramQuit))
		{
			// The steps run in priority order: close an open quit dialog, else clear measurement
			// targets, else open the dialog. With a measurement target selected, the first press
			// clears it and the second opens the dialog.
			if (Quit.activeSelf == true)
			{
				Quit.SetActive(false);
			}
			else
			{
				if (MeasureModeManager.Instance.MeasureModeEnabled == true && MeasureModeManager.Instance.HasSelectedTarget == true)
				{
					MeasureModeManager.Instance.ClearTargets(true);
				}
				else
				{
					Quit.SetActive(true);
				}
			}
		}
	}
	#endregion

	public void NewSelection()
	{
		// Resets the buttons that depend on the selection; SatelliteSelected shows the exploded
		// view button again.
		openExplodedView.gameObject.SetActive(false);
		openDownlinking.gameObject.SetActive(false);
	}
}
