/*
 * Keeps satellites and ground stations in lists that line up with one toggle each in two scroll
 * lists, and on Calculate collects the toggled pairs and gets their overpasses either from an API
 * request per pair or from OverPassController's local calculation. Results build up in Overpasses
 * through AddOverpass, and AllOverpassesCalculated removes the controller event handlers and
 * starts UpdateOverpassDisplay. That coroutine sorts and formats the results into the text columns
 * and into Data, which the CSV export writes. While isCalculatingOverpasses is set, Update redraws
 * the progress bar from the counts that UpdateCalculationProgress stores. The date range is set
 * through SetFromDate and SetToDate from the duration window.
 */
using SimpleFileBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class OverPassInfo : MonoBehaviour
{
	[SerializeField] GameObject MainPanel;  // UI.OverPassMenu.OverPassData
	[SerializeField] GameObject SatList;    // UI.OverPassMenu.OverPassData.Scroll.Viewport.SatList.SatList
	[SerializeField] GameObject GsList;     // UI.OverPassMenu.OverPassData.Scroll.Viewport.GSList.GSList
	[SerializeField] GameObject ToggleButtonPrefab;

	[SerializeField] Button CalculateButton;
	[SerializeField] Button SetDateTimeButton;
	[SerializeField] Toggle JulianDateToggle;
	[SerializeField] Toggle OverpassAPIToggle;
	[SerializeField] Button AbortButton;
	[SerializeField] Button ExportButton;

	[SerializeField] GameObject SetDateTimeWindow; // UI.OverPassMenu.OverPassData.SetDateTime
	[SerializeField] OverPassDurationSet DurationSet;
	[SerializeField] Text FromTimeText;
	[SerializeField] Text ToTimeText;
	DateTime FromTime;
	DateTime ToTime;

	[SerializeField] Text SatText;
	[SerializeField] Text AOStext;
	[SerializeField] Text LOStext;
    [SerializeField] Text GSText;
    [SerializeField] Text DurationText;
	[SerializeField] Scrollbar scroll;
	/// <summary>
	/// Counts the rows formatted in the current display pass, so that only the first
	/// maxOverpassPrints rows reach the text columns.
	/// </summary>
	int TotalPrint;

	/// <summary>
	/// Maintains a record of the carriage return delimited overpass information in the order that they are displayed to the user.
	/// This allows the list to retain whatever sorted or filtered state that it is in when it is passed to the file saving logic.
	/// </summary>
	private readonly List<string> Data = new List<string>();
	private List<GroundStation> Groundstations = new List<GroundStation>();
	private List<Satellite> Satellites = new List<Satellite>();
	/// <summary>
	/// GSCheck and SatCheck line up by index with Groundstations and Satellites: the Add methods
	/// append to both, the Remove methods remove at the same index, and Calculate pairs them by
	/// index.
	/// </summary>
	private List<Toggle> GSCheck = new List<Toggle>();
	private List<Toggle> SatCheck = new List<Toggle>();
	private List<OverPassController.PassData> Overpasses = new List<OverPassController.PassData>();

	[Header("Progress Bar")]
	[SerializeField] GameObject ProgressBarHolder;
	[SerializeField] Transform ProgressBar;
	[SerializeField] Text ProgressFeedbackText;
	const string LastOverpassSaveDirectory = "LastOverpassSaveDirectory";
	bool isCalculatingOverpasses;
	int overpassCount;
	/// <summary>
	/// Limits only the rows shown in the text columns, while Data still gets every row, so the
	/// export holds all results.
	/// </summary>
	const int maxOverpassPrints = 700;
	int marksProcessingCount;
	int numMarksToProcess;
	/// <summary>
	/// Seconds waited after each API request in Calculate before the next one is sent.
	/// </summary>
	const float apiFetchDelay = 0.5f; // Prevent API exhaustion

	CancellationTokenSource cancellationTokenSource;
	/// <summary>
	/// Set once in Start, so the same delegate is both added to and removed from
	/// OnAllLocalOverpassesCalculated.
	/// </summary>
	private Action onAllOverpassesCalculatedCallback;

	// Start is called before the first frame update
	private void Start()
	{
		SetDateTimeButton.onClick.AddListener(ShowSetDateTimeWindow);

		// The default range is the 24 hours after the current UTC time.
		FromTime = DateTime.UtcNow;
		ToTime = FromTime.AddDays(1);

		FromTimeText.text = FromTime.ToString("dd-MMM-yyyy HH:mm:ss");
		ToTimeText.text = ToTime.ToString("dd-MMM-yyyy HH:mm:ss");

		Data.Clear();
		ProgressBarHolder.SetActive(false);

		CalculateButton.onClick.AddListener(() => { StartCoroutine(Calculate()); });
		// Abort only reaches a local calculation, and cancellationTokenSource stays null until the
		// first local run starts.
		AbortButton.onClick.AddListener(() => { cancellationTokenSource?.Cancel(); });
		// Changing the Julian date toggle reformats the overpasses already stored, with no new
		// calculation.
		JulianDateToggle.onValueChanged.AddListener((value) => StartCoroutine(UpdateOverpassDisplay()));
		OverpassAPIToggle.gameObject.SetActive(false);
        ExportButton.onClick.AddListener(ShowExportDialog);

		onAllOverpassesCalculatedCallback = AllOverpassesCalculated;
    }

	// Update is called once per frame
	private void Update()
	{
		if (isCalculatingOverpasses)
		{
			// Draws the bar as a fraction of its full width: for example, 300 of 1200 marks
			// processed gives a scale of 0.25.
			ProgressBar.localScale = new Vector3((float)marksProcessingCount / (float)numMarksToProcess, 1, 1);
			ProgressFeedbackText.text = $"Calculating Overpasses... {overpassCount} found so far";
		}
	}

	public void OpenPanel()
	{
		MainPanel.SetActive(true);
	}

	public void ToggleCalculateButton(bool isInteractive)
	{
		CalculateButton.interactable = isInteractive;
	}

	public void AddSat(Satellite satellite)
	{
		var newButton = Instantiate(ToggleButtonPrefab, SatList.transform);
		newButton.transform.GetChild(2).GetComponent<Text>().text = satellite.name;

		// Calculate reads this list under the same lock.
		lock (Satellites)
		{
			Satellites.Add(satellite);
		}
		SatCheck.Add(newButton.GetComponent<Toggle>());
	}

	public void AddGroundStation(GameObject obj)
	{
		var newButton = Instantiate(ToggleButtonPrefab, GsList.transform);
		newButton.transform.GetChild(2).GetComponent<Text>().text = obj.name;

		lock (Groundstations)
		{
			Groundstations.Add(obj.GetComponent<GroundStation>());
		}
		GSCheck.Add(newButton.GetComponent<Toggle>());
	}

	public void RemoveGS(GroundStation GS)
	{
		lock (Groundstations)
		{
			// The toggle at the station's index is destroyed and removed along with the station,
			// so the lists stay lined up.
			int GSIndex = Groundstations.IndexOf(GS);
			Destroy(GSCheck[GSIndex].gameObject);
			GSCheck.RemoveAt(GSIndex);
			Groundstations.Remove(GS);
		}
	}

	public void RemoveSat(Satellite theSat)
	{
		// A satellite that is not in the list is ignored.
		int satIndex = Satellites.IndexOf(theSat);
		if (satIndex == -1)
			return;

		Destroy(SatCheck[satIndex].gameObject);
		SatCheck.RemoveAt(satIndex);

		lock (Satellites)
		{
			Satellites.Remove(theSat);
		}
	}

	private void ShowSetDateTimeWindow()
	{
		SetDateTimeWindow.SetActive(true);
		SetDateTimeWindow.GetComponent<RectTransform>().SetAsLastSibling();

		DurationSet.SetDefaultTimes();
	}
    #region DateTime_Getters/Setters
    public void SetFromDate(DateTime time)
	{
		FromTime = time;
		FromTimeText.text = FromTime.ToString("dd-MMM-yyyy HH:mm:ss");
	}

	public void SetToDate(DateTime time)
	{
		ToTime = time;
		ToTimeText.text = ToTime.ToString("dd-MMM-yyyy HH:mm:ss");
	}

	public DateTime GetToDate()
	{
		return ToTime;
	}

	public DateTime GetFromDate()
	{
		return FromTime;
	}
    #endregion

    IEnumerator Calculate()
	{
		SetInteractionEnabled(false);

		ProgressBarHolder.SetActive(true);
		ProgressBar.localScale = Vector3.zero;

		TotalPrint = 0;
		SatText.text = "";
		AOStext.text = "";
		LOStext.text = "";
		GSText.text = "";
		DurationText.text = "";
		scroll.value = 1;

		List<bool> gsCheckIsOn = new List<bool>();
		List<bool> satCheckIsOn = new List<bool>();

		// Toggle states are copied first, so that gsCheckIsOn[i] matches Groundstations[i] in the
		// filter below.
		for (int i = 0; i < GSCheck.Count; i++)
			gsCheckIsOn.Add(GSCheck[i].isOn);

		for (int j = 0; j < SatCheck.Count; j++)
			satCheckIsOn.Add(SatCheck[j].isOn);

		List<Satellite> satellitesToCheck = new List<Satellite>();
		List<GroundStation> groundStationsToCheck = new List<GroundStation>();
		lock (Groundstations)
		{
			for (int i = 0; i < Groundstations.Count; i++)
			{
				if (gsCheckIsOn[i])
				{
					groundStationsToCheck.Add(Groundstations[i]);
				}
			}
		}

		lock (Satellites)
		{
			for (int j = 0; j < Satellites.Count; j++)
			{
				if (satCheckIsOn[j])
				{
					satellitesToCheck.Add(Satellites[j]);
				}
			}
		}

		// At least one station and one satellite must be selected; if not, the controls are turned
		// back on and the bar is hidden.
		if (groundStationsToCheck.Count > 0 && satellitesToCheck.Count > 0)
		{
            Overpasses.Clear();

            if (OverpassAPIToggle.isOn)
			{
				ProgressFeedbackText.text = $"Fetching overpasses from API...";
                yield return null; // Needed so that the UI element above will update prior to the next API calls.

                foreach (var groundStation in groundStationsToCheck)
				{
					foreach (var satellite in satellitesToCheck)
					{
						// Sends one request per station and satellite pair, and each success
						// callback adds its results and rebuilds the display. For example, 2
						// stations and 3 satellites give 6 requests, 0.5 s apart.
						OverPassController.Instance.Api.FetchOverpasses(satellite.PrivedexID, groundStation.ID, FromTime, ToTime, (results) =>
						{
							foreach (OverpassResult result in results)
							{
								AddOverpass(new OverPassController.PassData(groundStation, satellite)
								{
									IdAPI = result.id,
									AOS = DateTime.Parse(result.aos),
									LOS = DateTime.Parse(result.los),
									MaxElevation = result.maximum_el
								});
							}
							AllOverpassesCalculated();

						}, (request) =>
						{
							ProgressFeedbackText.text = $"Failed to fetch overpasses from API. See log for more details.";
							SetInteractionEnabled(true);

							try
							{
								// The error body is parsed to log its message; if parsing throws,
								// the request's own error text is logged instead.
								ServerResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerResponse>(request.downloadHandler.text);
								Debug.Log(response.msg);
							}
							catch (Exception)
							{
								Debug.Log(request.error);
							}
						});

						yield return new WaitForSeconds(apiFetchDelay); // Allow some time between API requests.
					}
				}
            }
			else
            {
				ProgressFeedbackText.text = $"Caching Positions...";
                cancellationTokenSource = new CancellationTokenSource();

                var totalSeconds = ToTime.Subtract(FromTime).TotalSeconds;
				var totalHours = totalSeconds / 3600;

				// Sample rate in seconds
				var sampleRate = 120d;
				// For one day this is 86400 s: floor(86400 / 120) + 1 = 721, and 721 × 120 =
				// 86520. With 2 stations and 3 satellites, numMarksToProcess is 519120.
				var numMarks = (int)(sampleRate * (Math.Floor(totalSeconds / sampleRate) + 1));
				numMarksToProcess = groundStationsToCheck.Count * satellitesToCheck.Count * numMarks;

				// Progress counts come back through UpdateCalculationProgress, and results come
				// back through the events subscribed below.
				OverPassController.Instance.PassCheck(FromTime, totalHours, groundStationsToCheck, satellitesToCheck, UpdateCalculationProgress, cancellationTokenSource.Token, false);
				OverPassController.Instance.OnCachingPositionsCalculated += CachingPositionsCompleted;
				OverPassController.Instance.OnOverpassCalculated += AddOverpass;
				OverPassController.Instance.OnAllLocalOverpassesCalculated += onAllOverpassesCalculatedCallback;
			}
		}
		else
		{
			SetInteractionEnabled(true);
			ProgressBarHolder.SetActive(false);
		}

    }

    private void CachingPositionsCompleted()
    {
		ProgressBar.localScale = Vector3.zero;
		// From here on, Update redraws the bar from marksProcessingCount.
		isCalculatingOverpasses = true;
		ProgressFeedbackText.text = $"Calculating Overpasses...";
		
    }

	private void UpdateCalculationProgress(int markerCount, int overpassCount) {
		marksProcessingCount = markerCount;
		this.overpassCount = overpassCount;
	}

	private void AddOverpass(OverPassController.PassData overpass) {
		Overpasses.Add(overpass);
	}

	private void AllOverpassesCalculated()
    {
		isCalculatingOverpasses = false;
		// Removing the handlers here means a later Calculate does not leave two sets attached.
		OverPassController.Instance.OnCachingPositionsCalculated -= CachingPositionsCompleted;
		OverPassController.Instance.OnOverpassCalculated -= AddOverpass;
		OverPassController.Instance.OnAllLocalOverpassesCalculated -= onAllOverpassesCalculatedCallback;

		StartCoroutine(UpdateOverpassDisplay());
    }

	private void SetInteractionEnabled(bool enabled) {
		CalculateButton.interactable = enabled;
		SetDateTimeButton.interactable = enabled;
		JulianDateToggle.interactable = enabled;
		OverpassAPIToggle.interactable = enabled;
		ExportButton.interactable = enabled;
		AbortButton.interactable = !enabled;
	}

	private IEnumerator UpdateOverpassDisplay()
	{
		Data.Clear();
		ProgressBarHolder.SetActive(true);
		TotalPrint = 0;
		SatText.text = "";
		AOStext.text = "";
		LOStext.text = "";
		GSText.text = "";
		DurationText.text = "";
		scroll.value = 1;

		ProgressFeedbackText.text = $"Displaying Overpasses...";
        yield return null; // Needed so that the UI element above will update prior to the next operations.

        // Sorts by satellite name, then by AOS. Data is filled in this same order, so the export
        // matches the display.
        Overpasses = Overpasses.OrderBy(passData => passData.Satellite.Name).ThenBy(passData => passData.AOS).ToList();

        foreach (var passData in Overpasses)
        {
            TimeSpan ts = passData.LOS - passData.AOS;

            var satelliteName = passData.Satellite.Name.TrimEnd();
			// The OLE Automation day zero, midnight on 30 Dec 1899, is Julian Date 2415018.5.
			// Invariant culture keeps '.' as the decimal separator so the CSV fields stay intact.
			var AOS = JulianDateToggle.isOn ? (passData.AOS.ToOADate() + 2415018.5).ToString(System.Globalization.CultureInfo.InvariantCulture) : passData.AOS.ToString("dd-MMM-yyyy HH:mm:ss");
			var LOS = JulianDateToggle.isOn ? (passData.LOS.ToOADate() + 2415018.5).ToString(System.Globalization.CultureInfo.InvariantCulture) : passData.LOS.ToString("dd-MMM-yyyy HH:mm:ss");
            var groundstation = passData.GroundStation.Name.Trim();
			
			// The duration is written as whole seconds, for example 630 for a pass that lasts 10
			// min 30 s.
			Data.Add($"{satelliteName}, {AOS}, {LOS}, {groundstation}, {ts.TotalSeconds}");

            if (TotalPrint < maxOverpassPrints)
            {
                SatText.text += satelliteName + "\n";
                AOStext.text += AOS + "\n";
                LOStext.text += LOS + "\n";
                GSText.text += groundstation + "\n";
                // Adds the span to DateTime's zero value so it can be formatted as a time of day,
                // for example 630 s becomes 00:10:30.
                DurationText.text += new DateTime().Add(ts).ToString("HH:mm:ss") + "\n";
            }
            TotalPrint++;
        }

        SetInteractionEnabled(true);
		// Overrides the line above, so Export stays off when no overpasses were found.
		ExportButton.interactable = Data.Count > 0;
        ProgressBarHolder.SetActive(false);
		scroll.gameObject.SetActive(false);
		scroll.gameObject.SetActive(true);
	}

	private void ShowExportDialog()
    {
		// The controls stay off until ExportData or CancelExport turns them back on.
		SetInteractionEnabled(false);

        FileBrowser.SetFilters(false, new FileBrowser.Filter("CSV File", ".csv"));

        // The dialog opens in the directory stored in PlayerPrefs, or in Documents if none is
        // stored.
        FileBrowser.ShowSaveDialog(
            ExportData,
            CancelExport,
            FileBrowser.PickMode.Files,
            false,
            PlayerPrefs.GetString(LastOverpassSaveDirectory, SaveDataPaths.Documents),
            "OverpassData.csv",
            "Export Overpass Data to CSV",
            "Export"
            );
    }

	private void ExportData(string[] paths)
    {
        var header = "Satellite, AOS, LOS, Ground Station, Duration (seconds)";
        // Only the first chosen path is used, and the header columns match the fields of each Data
        // row.
        SaveDataHandler.SaveOverpassData(paths[0], header, Data.ToArray());
        SetInteractionEnabled(true);
    }

	private void CancelExport()
    {
        SetInteractionEnabled(true);
    }
}
