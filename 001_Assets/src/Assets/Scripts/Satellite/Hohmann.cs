/*
 * Plans and shows transfers from the satellite this component sits on to a target satellite
 * orbiting the same planet, then hands the chosen transfer to that satellite. Listeners added in
 * Awake to the shared transfer window move a STATES value through target selection, calculation,
 * window selection and the committed phases. The CalcPlanetManeuver coroutine samples departure
 * times or delta-V caps. It runs SamePlanetTransfer for each sample, which pairs a Nelder-Mead
 * search with LambertSolve, and fills the table with the TransferData results. Drawing reuses the
 * line buffers, the marker list and the tempCoordsA/B scratch coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zeptomoby.OrbitTools;

public class Hohmann : MonoBehaviour
{

	/// <summary>
	/// Yielded before each sample of the search, so a recalculation spreads one optimization per
	/// step across frames instead of stalling one frame.
	/// </summary>
	readonly WaitForSeconds Delay = new WaitForSeconds(0.01f);
	/// <summary>
	/// Replaced on every calculation and sorted so that index 0 is the best row; UpdateHohmann
	/// removes entries whose departure has passed, and TrySetBestTransfer reads index 0.
	/// </summary>
	private List<TransferData> transfers = new List<TransferData>();
	/// <summary>
	/// Throttle for recalculation: slider-driven updates start only when at least 0.1 s of real
	/// time has passed since this was last set, and CalcPlanetManeuver sets it at both its start
	/// and its end.
	/// </summary>
	private DateTime LastUpdated = DateTime.Now;
	/// <summary>
	/// Scratch buffers for the transfer line. The three lists are parallel (one index and one
	/// colour per point) and are cleared by DrawManeuverOrbit before each redraw.
	/// </summary>
	private readonly List<int> indicies = new List<int>();
	private readonly List<Vector3> linePoints = new List<Vector3>();
	private readonly List<Color> colors = new List<Color>();
	/// <summary>
	/// Markers owned by this component; UpdateHohmann moves each one to the planet's position every
	/// call and ClearMarkers destroys them.
	/// </summary>
	private List<GameObject> PositionMarkers = new List<GameObject>();

	//---------- DATA TYPES ----------\\

	/// <summary>
	/// Set of data used for a transfer between planets.
	/// </summary>
	[System.Serializable]
	public class TransferData : ISerializable
	{
		/// <summary>
		/// Table row that shows this transfer; its instance id links the row back to the data when
		/// rows expire or are chosen. It is not serialized.
		/// </summary>
		public UnityEngine.UI.Button button;
		public Satellite targetSat;
		/// <summary>
		/// Carried through CloneWithMetadata and serialization; nothing in this class computes it.
		/// </summary>
		public DateTime key;
		public DateTime arrival;
		public DateTime departure;
		/// <summary>
		/// Parent's position at departure paired with the Lambert-required velocity, not the
		/// parent's own, so propagating this pair traces the transfer arc.
		/// </summary>
		public Zeptomoby.OrbitTools.Vector departurePosition;
		public Zeptomoby.OrbitTools.Vector departureVelocity;
		/// <summary>
		/// Burn vectors: required velocity minus the parent's velocity at departure, and required
		/// arrival velocity minus the target's velocity at arrival.
		/// </summary>
		public Zeptomoby.OrbitTools.Vector deltaVEnd;
		public Zeptomoby.OrbitTools.Vector deltaVStart;
		public double deltaVEndMag;
		public double deltaVStartMag;
		/// <summary>
		/// Holds the rendezvous offset in seconds (the result of GetTimeOffset), even though the
		/// constructor parameter is named for degrees.
		/// </summary>
		public double offset;
		/// <summary>
		/// Not serialized; filled by CalcPlanetManeuver or recomputed by PostLoad after loading.
		/// </summary>
		public double requiredPropellant;
		public double firstBurnPropellant, secondBurnPropellant;
		public string targetSatName;
		/// <summary>
		/// Stays -1 unless set; DrawManeuverOrbit draws the extra coasting ellipse only when this
		/// is positive.
		/// </summary>
		public double cancelledOrbitPeriod = -1;
		/// <summary>
		/// Free-form tag set through CloneWithMetadata; it takes part in Equals.
		/// </summary>
		public string state = "";

		/// <summary>
		/// A null argument gives false. Every compared field must match exactly; targetSat,
		/// targetSatName, key and cancelledOrbitPeriod are left out of the comparison.
		/// </summary>
		public bool Equals(TransferData other) {
			return other != null &&
				arrival.Equals(other.arrival) &&
				deltaVEnd.Equals(other.deltaVEnd) &&
				deltaVEndMag.Equals(other.deltaVEndMag) &&
				deltaVStart.Equals(other.deltaVStart) &&
				deltaVStartMag.Equals(other.deltaVStartMag) &&
				departure.Equals(other.departure) &&
				departurePosition.Equals(other.departurePosition) &&
				departureVelocity.Equals(other.departureVelocity) &&
				offset.Equals(other.offset) &&
				object.Equals(button, other.button) &&
				requiredPropellant.Equals(other.requiredPropellant) &&
				firstBurnPropellant.Equals(other.firstBurnPropellant) &&
				secondBurnPropellant.Equals(other.secondBurnPropellant) &&
				state.Equals(other.state);
		}

		/// <summary>
		/// Magnitudes are taken as given rather than computed from the vectors, so callers pass
		/// matching pairs.
		/// </summary>
		public TransferData(DateTime departure, DateTime arrival, Vector deltaVStart, double deltaVStartMag, Vector deltaVEnd, double deltaVEndMag, Vector departurePosition, Vector departureVelocity, double offsetDegrees) {
			this.departure = departure;
			this.arrival = arrival;
			this.deltaVStart = deltaVStart;
			this.deltaVStartMag = deltaVStartMag;
			this.deltaVEnd = deltaVEnd;
			this.deltaVEndMag = deltaVEndMag;
			this.departurePosition = departurePosition;
			this.departureVelocity = departureVelocity;
			this.offset = offsetDegrees;
		}

		/// <summary>
		/// Builds a new instance carrying every field across except state, which takes the given
		/// metadata.
		/// </summary>
		public TransferData CloneWithMetadata(string metadata) {
			return new TransferData(this.departure, this.arrival, this.deltaVStart, this.deltaVStartMag, this.deltaVEnd, this.deltaVEndMag, this.departurePosition, this.departureVelocity, this.offset) {
				button = this.button,
				requiredPropellant = this.requiredPropellant,
				firstBurnPropellant = this.firstBurnPropellant,
				secondBurnPropellant = this.secondBurnPropellant,
				cancelledOrbitPeriod = this.cancelledOrbitPeriod,
				state = metadata,
				targetSat = this.targetSat,
				targetSatName = this.targetSatName,
				key = this.key
			};
		}

		/// <summary>
		/// Deserialize this object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public TransferData(SerializationInfo info, StreamingContext context) {
			// Field initializers have already run, so state is "" and cancelledOrbitPeriod is -1
			// here. If an entry is missing, GetValue throws SerializationException; the catch then
			// leaves that field and every later one at its default. Magnitudes and propellant are
			// never stored, so PostLoad must follow.
			try {
				departure = GetDateTime(info, "departure");
				departure = GetDateTime(info, "departure");
				arrival = GetDateTime(info, "arrival");
				// Expects the underscore-joined form written by EncodeVector.
				deltaVStart = DecodeVector(GetString(info, "deltaVStart"));
				deltaVEnd = DecodeVector(GetString(info, "deltaVEnd"));
				departurePosition = DecodeVector(GetString(info, "departurePosition"));
				departureVelocity = DecodeVector(GetString(info, "departureVelocity"));
				state = GetString(info, "state");
				targetSatName = GetString(info, "targetSatName");
				// A stream without this entry ends reading here, leaving the field at -1 and key
				// at its default.
				cancelledOrbitPeriod = GetDouble(info, "cancelledOrbitPeriod");
				key = GetDateTime(info, "key");
			} catch (SerializationException) { }
		}

		private DateTime GetDateTime(SerializationInfo info, string name) {
			// SerializationInfo.GetValue throws SerializationException for an absent name, which
			// is what the constructor's catch relies on.
			return (DateTime)info.GetValue(name, typeof(DateTime));
		}

		private string GetString(SerializationInfo info, string name) {
			return (string)info.GetValue(name, typeof(string));
		}

		private double GetDouble(SerializationInfo info, string name) {
			return (double)info.GetValue(name, typeof(double));
		}

		/// <summary>
		/// Serialize this object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		/// 
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Writes only what is needed to rebuild the transfer. Button, target reference,
			// magnitudes and propellant are left out and rebuilt after load.
			info.AddValue("departure", departure);
			info.AddValue("arrival", arrival);
			info.AddValue("deltaVStart", EncodeVector(deltaVStart));
			info.AddValue("deltaVEnd", EncodeVector(deltaVEnd));
			info.AddValue("departurePosition", EncodeVector(departurePosition));
			info.AddValue("departureVelocity", EncodeVector(departureVelocity));
			info.AddValue("cancelledOrbitPeriod", cancelledOrbitPeriod);
			info.AddValue("state", state);
			info.AddValue("targetSatName", targetSatName);
			info.AddValue("key", key);
		}

		/// <summary>
		/// Rebuilds the derived values dropped by serialization. Total propellant comes from engine
		/// index 0, while the per-burn amounts use the MainPropulsion entry.
		/// </summary>
		public void PostLoad(Satellite parent) {
			deltaVStartMag = deltaVStart.magnitude;
			deltaVEndMag = deltaVEnd.magnitude;
            requiredPropellant = parent.engines[0].GetFuelForDeltaV(deltaVStartMag + deltaVEndMag);
            firstBurnPropellant = parent.engines[Engine.DefaultEngines.MainPropulsion].GetFuelForDeltaV(deltaVStartMag);
            secondBurnPropellant = parent.engines[Engine.DefaultEngines.MainPropulsion].GetFuelForDeltaV(deltaVEndMag);
        }
		/// <summary>
		/// Joins the components with '_', e.g. (1.5, -2, 3) gives "1.5_-2_3". DecodeVector splits
		/// on '_' and parses three doubles, so the round trip assumes the same culture settings on
		/// both ends.
		/// </summary>
		private string EncodeVector(Vector v) {
			return v.x.ToString() + "_" + v.y.ToString() + "_" + v.z.ToString();
		}

		private Vector DecodeVector(string s) {
			var split = s.Split('_');
			return new Vector(double.Parse(split[0]), double.Parse(split[1]), double.Parse(split[2]));
		}
	}

	/// <summary>
	/// Order matters: code compares states with &lt;, &gt; and &gt;=, for example state &gt;=
	/// WAITING_FOR_DEPARTURE meaning a transfer has been committed, so inserting or reordering
	/// values changes those checks.
	/// </summary>
	public enum STATES
	{
		DISABLED
			, SELECTING_TARGET
			, CALCULATING
			, SELECTING_TRANSFER_WINDOW
			, WAITING_FOR_DEPARTURE
			, PERIGEE_BURN
			, BALLISTIC_TRAJECTORY
			, APOGEE_BURN
	}

	/// <summary>
	/// Row currently picked in the table and not yet committed. currentTransfer is the one
	/// committed through ManeuverSet.
	/// </summary>
	[HideInInspector]
	public TransferData selectedTransfer;
	[HideInInspector]
	public TransferData currentTransfer;
	private Satellite _parent;
	/// <summary>
	/// Lazily finds the Satellite on the same GameObject, sets Ready and calls its PostLoad.
	/// _parent is assigned before parent.PostLoad() runs, so that nested property read returns it
	/// instead of recursing.
	/// </summary>
	public Satellite parent
	{
		get {
			if (_parent == null) {
				_parent = this.gameObject.GetComponent<Satellite>();
				Ready = true;
				parent.PostLoad();
			}
			return _parent;
		}
	}

	/// <summary>
	/// Target of the transfer. This class only ever clears it; a target arrives through this public
	/// field.
	/// </summary>
	[HideInInspector]
	public Satellite endSat;
	public Button DockingManeuverBtn;
	private Button executeBtn;
	private Button swapOptimize;
	public Button SelectTargetBtn;
	public Slider CustomizeSlider;
	public Slider OffsetSlider;
	public Slider FrequencySlider;
	private GameObject orbitLine;

	/// <summary>
	/// Also held in PositionMarkers; ClearDepartureMarker removes it from the list and destroys it,
	/// so it can be replaced alone.
	/// </summary>
	private GameObject DepartureMarker;
	public GameObject Button;
	private TransferWindow transferWindow;
	public GameObject ManeuversTab;
	private Transform transferTableContent;
	public Text Heading;

	private JulianDate Julian;

	/// <summary>
	/// Set by slider changes; the recalculation itself waits for the throttle in UpdateHohmann or
	/// SelectForManuever.
	/// </summary>
	private bool NeedsUpdate;
	private bool Working;
	/// <summary>
	/// Whether this satellite was the camera target on the previous UpdateHohmann call, used to act
	/// only on transitions in and out of selection.
	/// </summary>
	private bool WasSelected;
	public bool Ready;
	/// <summary>
	/// Scratch coordinates overwritten by each CalculateEciCoords call. Locals such as coordsA only
	/// alias these objects, so a later calculation into the same buffer changes what they hold.
	/// </summary>
	private EciTime tempCoordsA = new EciTime();
	private EciTime tempCoordsB = new EciTime();
	/// <summary>
	/// Convergence tolerance of the Lambert time-of-flight match, in seconds, and the band around
	/// zero where the series values of C and S are used.
	/// </summary>
	private const double TOL = 0.000001;
	/// <summary>
	/// Instance id of the chosen row's Button component, compared with GetInstanceID of table
	/// children.
	/// </summary>
	private double selectedRowId;
	public STATES state;
	/// <summary>
	/// Kept so OnDestroy can remove exactly these listeners from the shared UI.
	/// </summary>
	private UnityAction selectTargetAction, executeAction, swapOptimizeAction, dockingManeuverAction;
	private UnityAction<float> customizeAction, offsetAction, frequencyAction;


	public void Awake()
	{
		// The template object gets no UI wiring.
		if (this.name == "_SatelliteTemplate") { return; }
		Julian = JulianDate.Instance;
		transferWindow = MainCanvas.Instance.TransferWindow;
		executeBtn = transferWindow.ExecuteBtn;
		swapOptimize = transferWindow.SwapOptimizeBtn;
		SelectTargetBtn = transferWindow.SelectTargetBtn;
		transferTableContent = transferWindow.TransferTableContent;
		Heading = transferWindow.Heading;
		// Creates an empty line object so later SetActive calls have a target;
		// AppendManeuverOrbitPoints then reuses its mesh.
		orbitLine = LineManager.Instance.CreatePoints(new Vector3[0], new int[0], new Color[0]);

		// Every instance adds listeners to the same shared window, so each handler first checks
		// that the camera targets this satellite; only that instance reacts.
		SelectTargetBtn.onClick.AddListener(selectTargetAction = delegate {
			if (CameraControl.SatTarget != parent) { return; }
			ClearTable();
			if (orbitLine != null) orbitLine.SetActive(false);
			selectedTransfer = null;
			ClearMarkers();
			// The button label selects the mode. "Select Target" starts target selection; any
			// other label, set to "Cancel Maneuver" by execute and ResumeTransfer, cancels the
			// committed maneuver.
			if (SelectTargetBtn.transform.GetChild(0).GetComponent<Text>().text == "Select Target") {
				parent.PruneFutureTransferStates();
				SelectTargetBtn.interactable = false;
				Heading.text = "Select a target satellite";
				state = STATES.SELECTING_TARGET;
				OffsetSlider.gameObject.SetActive(false);
				CustomizeSlider.gameObject.SetActive(false);
				FrequencySlider.gameObject.SetActive(false);
				DehighlightTarget();
				ManeuversTab.transform.SetAsLastSibling();
			} else {
				DehighlightTarget();
				parent.CancelManeuver();
				state = STATES.DISABLED;
				Heading.text = "Select Transfer";
				OffsetSlider.gameObject.SetActive(false);
				CustomizeSlider.gameObject.SetActive(false);
				FrequencySlider.gameObject.SetActive(false);
				transferWindow.gameObject.SetActive(false);
				DockingManeuverBtn.enabled = true;
			}
			// Both paths drop the target and the committed transfer and put the label back to
			// "Select Target".
			endSat = null;
			currentTransfer = null;
			SelectTargetBtn.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Select Target";
		});

		// Commits the row chosen in the table; without a selection it does nothing.
		executeBtn.onClick.AddListener(executeAction = delegate
		{
			if (CameraControl.SatTarget != parent) { return; }
			if (selectedTransfer == null) { return; }
			state = STATES.WAITING_FOR_DEPARTURE;
			Heading.text = "Awaiting transfer window";
			executeBtn.interactable = false;
			SelectTargetBtn.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Cancel Maneuver";
			// Destroy all rows other than the one we chose.

			for (int i = 0; i < transferTableContent.childCount; i++) {
				// Unity's Destroy takes effect at the end of the frame, so childCount and the
				// child order stay fixed while this loop runs.
				var childButton = transferTableContent.GetChild(i).GetComponent<UnityEngine.UI.Button>();
				if (childButton.GetInstanceID() != selectedRowId) {
					Destroy(childButton.gameObject);
				}
			}

			// Runs after the other rows are queued for removal, so only the committed row remains.
			ManeuverSet();

		});

		// The button label names the mode a click switches to. "Optimize Time" means the
		// fuel-minimizing search is active; the click relabels the button and sliders and
		// recalculates in the other mode if a table is showing.
		swapOptimize.onClick.AddListener(swapOptimizeAction = delegate
		{
			if (CameraControl.SatTarget != parent) { return; }
			// minimizeFuel receives the negation: true exactly when the label read "Optimize Fuel"
			// before this click, which is the mode the new label no longer offers.
			var currentlyOptimizingTime = swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text == "Optimize Time";
			if (currentlyOptimizingTime) {
				swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Optimize Fuel";
				CustomizeSlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = "Maximum Delta-V:";
				FrequencySlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = "Frequency of Checks: " + ((int)FrequencySlider.value).ToString() + " per orbit";
			} else {
				swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Optimize Time";
				CustomizeSlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = "Latest Arrival:";
				FrequencySlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = "Frequency of Checks: " + ((int)FrequencySlider.value).ToString();
			}
			UpdateCustomizeSlider();
			if (state == STATES.SELECTING_TRANSFER_WINDOW) {
				StartCoroutine(CalcPlanetManeuver(minimizeFuel: !currentlyOptimizingTime, editTable: true));
			}
		});

		// Slider handlers only mark the table stale; the next throttled update recalculates.
		CustomizeSlider.onValueChanged.AddListener(customizeAction = delegate (float value)
		{
			if (CameraControl.SatTarget != parent) { return; }
			UpdateCustomizeSlider();
			NeedsUpdate = true;
		});

		OffsetSlider.onValueChanged.AddListener(offsetAction = delegate (float value)
		{
			if (CameraControl.SatTarget != parent) { return; }
			UpdateOffsetSlider();
			NeedsUpdate = true;
		});

		FrequencySlider.onValueChanged.AddListener(frequencyAction = delegate (float value)
		{
			if (CameraControl.SatTarget != parent) { return; }
			var currentlyOptimizingFuel = swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text != "Optimize Time";
			FrequencySlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = "Frequency of Checks: " + ((int)FrequencySlider.value).ToString() + (!currentlyOptimizingFuel ? " per orbit" : "");
			NeedsUpdate = true;
		});

		// Reopens the transfer window with an empty table and target selection available.
		DockingManeuverBtn.onClick.AddListener(dockingManeuverAction = delegate
		{
			if (CameraControl.SatTarget != parent) { return; }
			ClearTable();
			SelectTargetBtn.interactable = true;
			Heading.text = "Select Transfer";
			transferWindow.gameObject.SetActive(true);
		});
	}



	// Function used when we have deselected this maneuver to clean up visuals.
	public void Disable()
	{
		// Clears only the uncommitted choice; a committed transfer stays drawn in grey.
		selectedTransfer = null;
		ClearMarkers();

		// For a committed transfer, the green departure marker is shown only before the perigee
		// burn starts; afterwards only the arrival point and the grey arc remain.
		if (state >= STATES.WAITING_FOR_DEPARTURE && currentTransfer != null) {
			if (state < STATES.PERIGEE_BURN) {
				DrawDepartureMarkers(currentTransfer, Color.green, 100);
			}
			DrawTransferringMarker(currentTransfer, Color.grey, 30);
			DrawManeuverOrbit(currentTransfer.departure, currentTransfer.arrival, currentTransfer.departurePosition, currentTransfer.departureVelocity, Color.gray);
		} else {
			// Equal default start and end times add no points, so the line mesh is emptied.
			DrawManeuverOrbit(new DateTime(), new DateTime(), Vector.zero, Vector.zero, Color.white);
		}

		SelectTargetBtn.interactable = true;
		DockingManeuverBtn.enabled = true;
		// The window stays open when another satellite is targeted, since that satellite's
		// instance now owns it.
		if (CameraControl.SatTarget == null) {
			transferWindow.gameObject.SetActive(false);
		}
		DehighlightTarget();
		CustomizeSlider.gameObject.SetActive(false);
		OffsetSlider.gameObject.SetActive(false);
		FrequencySlider.gameObject.SetActive(false);
		SelectTargetBtn.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Select Target";
	}

	/// <summary>
	/// Update the customize slider's label to reflect the current mode.
	/// </summary>
	private void UpdateCustomizeSlider()
	{
		// Despite its name, this is true when the label is not "Optimize Time", that is, when the
		// time-minimizing search is active.
		bool currentlyOptimizingFuel = swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text != "Optimize Time";
		// Fuel mode shows the search window in hours, e.g. value 0.5 gives "T + 12h". Time mode
		// shows the delta-V cap truncated to two decimals, e.g. 0.4567 gives 456 / 100 = "4.56
		// km/s", the same value*10 cap CalcPlanetManeuver uses.
		CustomizeSlider.transform.GetChild(4).GetComponent<UnityEngine.UI.Text>().text = !currentlyOptimizingFuel ? "T + " + Format(CustomizeSlider.value * 24f) : ((int)(CustomizeSlider.value * 1000f) / 100.0).ToString() + " km/s";
	}

	private void UpdateOffsetSlider()
	{
		if (state > STATES.SELECTING_TARGET && endSat != null) {
			var circumference = GetCircumference(endSat);
			// The slider picks a fraction of half the target's orbit, e.g. circumference 40000 km
			// and value 0.25 give 5000 km. GetTimeOffset later converts this distance to seconds.
			var offsetDist = OffsetSlider.value * (circumference / 2);
			OffsetSlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = "Rendezvous Offset: " + ((int)(offsetDist * 100) / 100.0).ToString() + " km";
		} else {
			OffsetSlider.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Format given hours to "h" hours, "m" minutes.
	/// </summary>
	/// <param name="hours"></param>
	/// <returns></returns>
	private string Format(double hours)
	{
		// Truncates rather than rounds, e.g. 2.5 gives "2h 30m", and 0.01 has no whole minute so
		// it gives "0m".
		var formatted = "";
		var hoursWhole = (int)hours;
		if (hoursWhole > 0) {
			formatted = hoursWhole + "h";
		}
		var minutes = (int)((hours - hoursWhole) * 60);
		if (minutes > 0) {
			formatted += (formatted.Length == 0 ? "" : " ") + minutes.ToString() + "m";
		}
		if (formatted.Length == 0) {
			return "0m";
		}
		return formatted;
	}

	private string FormatSeconds(double sec)
	{
		var formatted = "";
		// Seconds are dropped, e.g. 90061 s gives 1501 min, 25 h and 1 day, so "1d 1h 1m"; under a
		// minute gives "0m".
		var minutes = ((int)sec) / 60;
		var hour = minutes / 60;
		var day = hour / 24;
		if (day > 0) {
			formatted = formatted + day + "d ";
		}
		hour = hour % 24;
		if (hour > 0) {
			formatted = formatted + hour + "h ";
		}
		minutes = minutes % 60;
		if (minutes > 0) {
			formatted = formatted + minutes + "m";
		}
		if (formatted.Length == 0) {
			return "0m";
		}
		return formatted;
	}

	/// <summary>
	/// Called when switching out of satellite view to raw physics.
	/// </summary>
	public void Cleanup()
	{
		// Unlike Disable, this also destroys the transfer line. Once it is destroyed the null
		// checks elsewhere skip it, and AppendManeuverOrbitPoints creates a new one.
		ClearTable();
		ClearOrbitLine();
		ClearMarkers();
		selectedTransfer = null;
		currentTransfer = null;
		DehighlightTarget();
		if (SelectTargetBtn != null) {
			SelectTargetBtn.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Select Target";
		}
		if (OffsetSlider != null) {
			OffsetSlider.gameObject.SetActive(false);
		}
		if (CustomizeSlider != null) {
			CustomizeSlider.gameObject.SetActive(false);
		}
		if (FrequencySlider != null) {
			FrequencySlider.gameObject.SetActive(false);
		}
		if (DockingManeuverBtn != null) {
			DockingManeuverBtn.enabled = true;
		}
		state = STATES.DISABLED;
	}

	/// <summary>
	/// Called when we're selecting a transfer window.
	/// </summary>
	public void SelectForManuever()
	{
		// Repeats the target and recalculation steps at the top of UpdateHohmann, without the
		// camera-target check.
		var justSelectedTarget = state == STATES.SELECTING_TARGET && endSat != null;
		if (justSelectedTarget) {
			HighlightTarget();
		}

		// A target that has just been chosen triggers an immediate calculation. CalcPlanetManeuver
		// switches state to CALCULATING before its first yield, so this is true only once, and no
		// second calculation starts while one is running.
		if (justSelectedTarget || (state == STATES.SELECTING_TRANSFER_WINDOW && NeedsUpdate && DateTime.Now.Subtract(LastUpdated).TotalSeconds >= 0.1)) {
			var currentlyOptimizingFuel = swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text != "Optimize Time";
			StartCoroutine(CalcPlanetManeuver(minimizeFuel: !currentlyOptimizingFuel, editTable: true));
		}
		// Re-selecting every call keeps the chosen row highlighted after clicks elsewhere in the
		// UI.
		if (state == STATES.SELECTING_TRANSFER_WINDOW && selectedTransfer != null && selectedTransfer.button != null) {
			selectedTransfer.button.Select();
		}
		if (justSelectedTarget) {
			OffsetSlider.gameObject.SetActive(true);
			CustomizeSlider.gameObject.SetActive(true);
			FrequencySlider.gameObject.SetActive(true);
			UpdateOffsetSlider();
		}
	}

	/// <summary>
	/// Update this object. This is called every frame when this satellite is selected, and ocassioanlly otherwise.
	/// </summary>
	public void UpdateHohmann()
	{
		// Check if we're waiting for the departure to start.
		if (CameraControl.SatTarget == parent) {
			// Same steps as SelectForManuever, run only while the camera targets this satellite.
			var justSelectedTarget = state == STATES.SELECTING_TARGET && endSat != null;
			if (justSelectedTarget) {
				HighlightTarget();
			}

			if (justSelectedTarget || (state == STATES.SELECTING_TRANSFER_WINDOW && NeedsUpdate && System.DateTime.Now.Subtract(LastUpdated).TotalSeconds >= 0.1)) {
				var currentlyOptimizingFuel = swapOptimize.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text != "Optimize Time";
				StartCoroutine(CalcPlanetManeuver(minimizeFuel: !currentlyOptimizingFuel, editTable: true));
			}
			if (state == STATES.SELECTING_TRANSFER_WINDOW && selectedTransfer != null && selectedTransfer.button != null) {
				selectedTransfer.button.Select();
			}
			if (justSelectedTarget) {
				OffsetSlider.gameObject.SetActive(true);
				CustomizeSlider.gameObject.SetActive(true);
				FrequencySlider.gameObject.SetActive(true);
				UpdateOffsetSlider();
			}
		}

		// Line and marker points are relative to the planet, so these objects follow the planet's
		// transform on every call, whether or not this satellite is selected.
		if (orbitLine != null)
			orbitLine.transform.position = parent.PlanetTransform.position;
		for (int i = 0; i < PositionMarkers.Count; i++) {
			var cur = PositionMarkers[i];
			if (cur != null) {
				cur.transform.position = parent.PlanetTransform.position;
			}
		}

		// Check if we're the currently selected maneuver.
		if (CameraControl.SatTarget != parent) {
			// Runs once on losing selection, switching the view to the grey committed transfer or
			// clearing it.
			if (WasSelected) {
				Disable();
			}
			WasSelected = false;
			return;
		}
		// On regaining selection with a committed transfer, rebuilds its single-row table, heading
		// and drawing.
		if (!WasSelected && currentTransfer != null && state >= STATES.WAITING_FOR_DEPARTURE) {
			ResumeTransfer();
		}
		WasSelected = true;

		// Before commitment, rows whose departure is earlier than the satellite's clock are
		// dropped. The departure is read back from the text CreateButton wrote into the row's
		// first column.
		if (state < STATES.WAITING_FOR_DEPARTURE) {
			var shouldRecalculateBestTransfer = false;
			// Remove/disable any window that have started.
			for (int i = 0; i < transferTableContent.childCount; i++) {
				var childButton = transferTableContent.GetChild(i).GetComponent<UnityEngine.UI.Button>();
				var text = childButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text;
				if (parent.SatTime > DateTime.Parse(text)) {
					// If the expired row was the one chosen, its drawing is hidden and the next
					// best remaining transfer is selected after the loop.
					if (childButton.GetInstanceID() == selectedRowId) {
						shouldRecalculateBestTransfer = true;
						if (orbitLine != null) orbitLine.SetActive(false);
						DeactivatePositionMarkers();
					}
					// Also removes the matching entry from transfers, so index 0 in
					// TrySetBestTransfer never points at a destroyed row.
					for (int j = transfers.Count - 1; j >= 0; j--) {
						if (transfers[j].button.GetInstanceID() == childButton.GetInstanceID()) {
							transfers.RemoveAt(j);
							break;
						}
					}
					Destroy(childButton.gameObject);
				}
			}
			if (shouldRecalculateBestTransfer) {
				TrySetBestTransfer();
			}
		}
		// Nothing is active, so any table left from another action is cleared on every call.
		if (state == STATES.DISABLED) {
			// Clear the table when nothing is selected.
			ClearTable();
		}
	}

	/// <summary>
	/// Hides the markers without destroying them; DrawPositionMarkers replaces them later.
	/// </summary>
	private void DeactivatePositionMarkers()
	{
		for (int i = 0; i < PositionMarkers.Count; i++) {
			PositionMarkers[i].SetActive(false);
		}
	}

	/// <summary>
	/// Restores the view of the committed transfer: white arc, markers, a heading for the current
	/// phase and a one-row table whose only action is cancel.
	/// </summary>
	public void ResumeTransfer(bool highlightTarget = true)
	{
		DrawManeuverOrbit(currentTransfer.departure, currentTransfer.arrival, currentTransfer.departurePosition, currentTransfer.departureVelocity, Color.white);
		ClearMarkers();
		DrawPositionMarkers(currentTransfer);
		if (highlightTarget) {
			HighlightTarget();
		}
		transferWindow.gameObject.SetActive(true);
		if (state == STATES.WAITING_FOR_DEPARTURE) {
			Heading.text = "Awaiting transfer window";
		} else if (state == STATES.PERIGEE_BURN) {
			Heading.text = "Initiating transfer perigee burn";
		} else if (state == STATES.BALLISTIC_TRAJECTORY) {
			Heading.text = "On ballistic trajectory";
		} else if (state == STATES.APOGEE_BURN) {
			Heading.text = "Initiating transfer apogee burn";
		}
		ClearTable();
		CreateButton(currentTransfer);
		executeBtn.interactable = false;
		SelectTargetBtn.interactable = true;
		SelectTargetBtn.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Cancel Maneuver";
	}

	/// <summary>
	/// Lets the owning satellite move the phase as the maneuver proceeds.
	/// </summary>
	public void UpdateState(STATES newState)
	{
		this.state = newState;
	}

	//---------- PLANETARY MANEUVER FUNCTIONS ----------\\\



	/// <summary>
	/// Solves the Lambert Problem given the sun's GM, initial and final position vectors, and the amount of time the Lambert problem should be solved for.
	/// </summary>
	/// <param name="GM_Km"></param>
	/// <param name="r1"></param>
	/// <param name="r2"></param>
	/// <param name="DeltaT_s"></param>
	/// <param name="v1req"></param>
	/// <param name="v2req"></param>
	private void LambertSolve(double GM_Km, Vector r1, Vector r2, double DeltaT_s, out Vector v1req, out Vector v2req)
	{
		//---------- Step 1: Compute ‖r1‖ and ‖ r2|| ----------\\
		var r1mag = r1.magnitude;
		// Universal-variable Lambert solver. GM is in km^3/s^2, positions in km and DeltaT_s in
		// seconds. It bisects on z until the time of flight matches DeltaT_s, then gets both
		// velocities from the Lagrange coefficients.
		var r2mag = r2.magnitude;

		//---------- Step 2: Compute delta theta (∆θ)----------\\
		var short_long = 0.0; //short_long = 1 means delta theta < 180
							  //short_long = -1 if delta theta > 180

		//---------- Step 3: Find α and β ----------\\
		var theta1 = Math.Atan2(r1.y, r1.x);
		// The transfer direction uses only the x-y projection: an angle under 180 degrees
		// counter-clockwise about +z counts as the short way (short_long = 1), otherwise the long
		// way (-1).
		var theta2 = Math.Atan2(r2.y, r2.x);
		var delta_theta = theta2 - theta1;
		if (delta_theta < 0) {
			delta_theta += 2 * Math.PI;
		}
		if (delta_theta < Math.PI) {
			short_long = 1;
		} else if (delta_theta > 2 * Math.PI) {
			print("Not a feasible value of delta theta");
			short_long = 0;
		} else {
			short_long = -1;
		}

		//---------- Step 4: Compute ∆θ----------\\

		delta_theta = Math.Acos((r1.Dot(r2)) / (r1mag * r2mag));
		// The angle is now taken from the dot product, in [0, pi], so the short/long choice
		// survives only through the sign of A.
		var A = short_long * Math.Sqrt(r1mag * r2mag * (1 + Math.Cos(delta_theta)));
		if ((delta_theta == 0) && (A == 0)) {
			print("Failed");
		}

		//---------- Step 5: Compute Initial Guesses for z values ----------\\
		var zvalue = 0.0;
		// Starts at z = 0 with the series limits C = 1/2 and S = 1/6. The bracket [-4 pi, 4 pi^2]
		// ends at the single-revolution limit, where z = (2 pi)^2.
		var upperC = 1.0 / 2.0;
		var upperS = 1.0 / 6.0;
		var zupper = 4 * Math.PI * Math.PI;
		var zlower = -4 * Math.PI;

		//---------- Compute y(z) ----------\\

		double yvalue, deltaTest;
		var counter = 0;
		do {
			// y(z) = r1 + r2 + A (z S - 1) / sqrt(C); the time of flight below needs y to be
			// non-negative.
			yvalue = r1mag + r2mag + (A) * (zvalue * upperS - 1) / Math.Sqrt(upperC); //this is the yvalue from the equation.

			// A negative y with A > 0 is pushed up by stepping z in 0.1 increments, using the
			// elliptic forms of C and S.
			if (A > 0 && yvalue < 0) { //Both tunner and initial guess are not satisfied. Adjust z values until y(z) isn't negative.

				while (yvalue < 0) {
					zvalue = zvalue + .1;
					upperC = (1 - Math.Cos(Math.Sqrt(zvalue))) / zvalue;
					upperS = (Math.Sqrt(zvalue) - Math.Sin(Math.Sqrt(zvalue))) / (Math.Sqrt(Math.Pow(zvalue, 3))); //The new upper value are the computed upper values after iterating.
					yvalue = r1mag + r2mag + (A) * (zvalue * upperS - 1) / Math.Sqrt(upperC);
				}
			}

			//---------- Compute DeltaT, which is the value that determines if the entered z values are correct. ----------\\

			deltaTest = (Math.Pow((Math.Sqrt(yvalue / upperC)), 3) * upperS + A * Math.Sqrt(yvalue)) / Math.Sqrt(GM_Km);
			//Test if deltaT = entered deltaT. If it is, that means z is the right value. Otherwise, it's not.
			if (deltaTest <= DeltaT_s) {
				// Time of flight is [(y/C)^(3/2) S + A sqrt(y)] / sqrt(GM). A flight too short
				// raises the lower bound and a flight too long lowers the upper bound, which
				// assumes the time grows with z.
				zlower = zvalue; //This becomes the new zlower if deltaT is less than delta t.
			} else {
				zupper = zvalue; //This becomes the new zupper if deltaT is greater than delta t. This is the proper bisection approach.
			}
			zvalue = (zupper + zlower) / 2; //the new zvalue is computed. 


			//Compute z

			if (zvalue > TOL) {
				// Positive z means elliptic trigonometric forms, negative z means hyperbolic
				// forms, and within TOL of zero the series limits are used.
				upperC = (1 - Math.Cos(Math.Sqrt(zvalue))) / zvalue;
				upperS = (Math.Sqrt(zvalue) - Math.Sin(Math.Sqrt(zvalue))) / (Math.Sqrt(Math.Pow(zvalue, 3))); //The new upper value are the computed upper values given z.
			} else if (zvalue < -TOL) {

				upperC = (1 - Math.Cosh(Math.Sqrt(-zvalue))) / zvalue;
				upperS = (Math.Sinh(Math.Sqrt(-zvalue)) - Math.Sqrt(-zvalue)) / (Math.Sqrt(Math.Pow(-zvalue, 3)));
			} else {

				upperC = 1.0 / 2.0;
				upperS = 1.0 / 6.0;
			}
			counter = counter + 1;


			//Exit loop if converged to solution
		} while (counter <= 2000 && Math.Abs(deltaTest - DeltaT_s) > TOL);

		//---------- Step 6: Use the Lagrange Coefficient f, g, gdot to compute the velocity vectors ----------\\

		var f = 1 - yvalue / r1mag;
		// Lagrange f, g and g-dot. The loop stops after 2001 passes even without a match, and the
		// last z is used with no error raised; DoesReachTarget later rejects such results.
		var g = A * Math.Sqrt(yvalue / GM_Km);
		var gdot = 1 - yvalue / r2mag;

		// v1 = (r2 - f r1) / g and v2 = (g-dot r2 - r1) / g.
		v1req = (r2 - r1 * f) / g;
		v2req = (r2 * gdot - r1) / g;
	}

	/// <summary>
	/// Requires selectedTransfer to be set, as the execute handler checks. It records the target on
	/// the transfer and hands it to the satellite as the committed maneuver.
	/// </summary>
	public void ManeuverSet()
	{
		if (endSat != null) {
			selectedTransfer.targetSat = endSat;
			selectedTransfer.targetSatName = endSat.name;
		}

		currentTransfer = selectedTransfer;
		parent.AssignManeuver(selectedTransfer, null);
		if (orbitLine != null) orbitLine.SetActive(true);
	}

	/// <summary>
	/// Clear the transfer table.
	/// </summary>
	public void ClearTable()
	{
		// Walks backwards while destroying children and also drops the uncommitted choice; the
		// transfers list itself is left as it is.
		selectedTransfer = null;
		if (transferTableContent != null) {
			for (int i = transferTableContent.childCount - 1; i >= 0; i--) {
				Destroy(transferTableContent.GetChild(i).gameObject);
			}
		}
	}

	/// <summary>
	/// Coroutine that rebuilds the transfer table. editTable controls the heading, row creation and
	/// propellant figures; minimizeFuel picks the sampling scheme and the sort order.
	/// </summary>
	IEnumerator CalcPlanetManeuver(bool editTable, bool minimizeFuel)
	{
		if (editTable) {
			Heading.text = "Calculating transfer windows..";
		}
		// While CALCULATING, the throttled triggers cannot start a second run.
		state = STATES.CALCULATING;
		enabled = true;
		if (editTable) {
			// In the middle of a recalculation, we don't need to clear the lines & shje dash the user is still viewing.
			ClearTable();
			if (!NeedsUpdate) {
				// We're just selecting the maneuver so we  remove any lines/paths as they'll likely be changing.
				if (orbitLine != null) orbitLine.SetActive(false);
				DeactivatePositionMarkers();
			}
		}

		NeedsUpdate = false;
		LastUpdated = DateTime.Now; // Don't start another calculation right away. Prevents lagging from massive calculations.
		// The first yield lets the heading change appear before any optimization work.
		yield return Delay;
		// Every sample is measured from this simulation time, captured once at the start.
		var earliestDeparture = Julian.TimeNow();

		var circumference = GetCircumference(endSat);
		var offsetDist = OffsetSlider.value * (circumference / 2);

		var numUpdates = FrequencySlider.value;

		double start;
		double end;
		double step;
		// Fuel mode steps the earliest allowed departure, e.g. period 5400 s and frequency 10 give
		// a 540 s step; slider 0.5 gives a 43200 s window, so 81 starts from 0 to 43200 s.
		if (minimizeFuel) {
			var latestDeparture = Julian.TimeNow().AddHours(CustomizeSlider.value * 24);
			var stepSeconds = (parent.Orbit.Period.TotalSeconds) / numUpdates;
			
			start = 0;
			end = latestDeparture.Subtract(earliestDeparture).TotalSeconds;
			step = stepSeconds;
		} else {
			// minimizing time.
			var startT = 0.0;
			// Time mode steps the delta-V cap instead, e.g. slider 0.5 and frequency 10 give caps
			// 0, 0.5, ... 5.0 km/s, each passed as maxDV.
			var endT = CustomizeSlider.value * 10;
			var stepT = (endT - startT) / numUpdates;
			start = startT;
			end = endT;
			step = stepT;
		}

		transfers = new List<TransferData>();
		for (double j = start; j <= end; j += step) {
			// One optimization per yield keeps the frame rate up during long searches.
			yield return Delay;
			TransferData data;
			if (minimizeFuel) {
				var StartLoc = earliestDeparture.AddSeconds(j);
				data = SamePlanetTransfer(StartLoc, offsetDist, -1);
			} else {
				data = SamePlanetTransfer(earliestDeparture, offsetDist, j);
			}
			if (data != null) {
				if (minimizeFuel) {
					// Drops fuel-mode results that arrive after the window or depart before the
					// current time. The clock moves while this runs, and the fuel search does not
					// bound the departure offset.
					if (data.arrival.Subtract(earliestDeparture).TotalSeconds > CustomizeSlider.value * 24 * 60 * 60) {
						continue;
					} else if (data.departure < Julian.TimeNow()) {
						continue;
					}
				} else {
					// Time mode drops results whose total delta-V exceeds the slider cap.
					if (data.deltaVStartMag + data.deltaVEndMag > CustomizeSlider.value * 10) {
						continue;
					}
				}

				// Can't duplicate a transfer.
				bool duplicate = false;
				// Neighbouring samples often settle on the same optimum. A result within 5 s on
				// both times and 0.05 on both burn vectors of an earlier one is discarded.
				for (int i = 0; i < transfers.Count; i++) {
					var transfer = transfers[i];
					if (Math.Abs(data.departure.Subtract(transfer.departure).TotalSeconds) <= 5) {
						if (Math.Abs(data.arrival.Subtract(transfer.arrival).TotalSeconds) <= 5) {
							if ((data.deltaVStart - transfer.deltaVStart).magnitude <= 0.05) {
								if ((data.deltaVEnd - transfer.deltaVEnd).magnitude <= 0.05) {
									duplicate = true;
									break;
								}
							}
						}
					}
				}
				if (!duplicate) {
					transfers.Add(data);
				}
			}

		}

		// Ascending total delta-V or ascending arrival time, so index 0 is the best row in either
		// mode.
		if (minimizeFuel) {
			transfers.Sort(new System.Comparison<TransferData>(
				delegate (TransferData t1, TransferData t2) {
					return (t1.deltaVStartMag + t1.deltaVEndMag).CompareTo(t2.deltaVStartMag + t2.deltaVEndMag);
				}
			));
		} else {
			transfers.Sort(new System.Comparison<TransferData>(
				delegate (TransferData t1, TransferData t2) {
					return t1.arrival.CompareTo(t2.arrival);
				}
			));
		}

		// Display data in a table.
		for (int i = 0; i < transfers.Count; i++) {
			// Propellant is computed only for displayed rows: total from engine index 0, each burn
			// from the MainPropulsion entry.
			TransferData data = transfers[i];
			if (editTable) {
				double propellantMass = parent.engines[0].GetFuelForDeltaV(data.deltaVStartMag + data.deltaVEndMag);
				data.requiredPropellant = propellantMass;
				data.firstBurnPropellant = parent.engines[Engine.DefaultEngines.MainPropulsion].GetFuelForDeltaV(data.deltaVStartMag);
				data.secondBurnPropellant = parent.engines[Engine.DefaultEngines.MainPropulsion].GetFuelForDeltaV(data.deltaVEndMag);

				// data and curButton are declared inside the loop, so each click handler keeps its
				// own row.
				Button curButton = CreateButton(data);
				// These are the buttons which actually represent the transfer.
				curButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
				{
					// Clicks count only while the table is open for choosing, not during a
					// recalculation or after commitment.
					if (state != STATES.SELECTING_TRANSFER_WINDOW) { return; }
					selectedRowId = curButton.GetInstanceID();
					DrawManeuverOrbit(data.departure, data.arrival, data.departurePosition, data.departureVelocity, Color.white);
					DrawPositionMarkers(data);
					selectedTransfer = data;
					executeBtn.interactable = true;
					if (orbitLine != null) orbitLine.SetActive(true);
				});
			}
		}
		// We're deselected the transfer so we cleanup the visuals.
		if (orbitLine != null) orbitLine.SetActive(false);
		// Hides the old selection's drawing; TrySetBestTransfer redraws it for row 0 when there is
		// one.
		DeactivatePositionMarkers();

		// Select the best transfer.
		TrySetBestTransfer();


		// Reached even when nothing was found, leaving an empty table that slider changes can
		// refresh.
		state = STATES.SELECTING_TRANSFER_WINDOW;
		if (editTable) {
			SelectTargetBtn.interactable = true;
			if (transfers.Count > 0) {
				Heading.text = "Select your desired transfer window";
			} else {
				Heading.text = "No transfer windows found.";
			}
		}

		LastUpdated = DateTime.Now; // When we finish, we get to begin the next calculation.
	}

	/// <summary>
	/// Column layout: departure, arrival, start and end delta-V, propellant, duration.
	/// UpdateHohmann parses column 0 back into a date, so its format has to stay parseable. The
	/// data keeps a link to the new row.
	/// </summary>
	private Button CreateButton(TransferData data)
	{
		var button = Instantiate(Button, transferTableContent).GetComponent<UnityEngine.UI.Button>();
		var trans = button.transform;
		trans.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = data.departure.ToString("dd - MMM - yyyy  HH:mm:ss");
		trans.GetChild(1).GetComponent<UnityEngine.UI.Text>().text = data.arrival.ToString("dd - MMM - yyyy  HH:mm:ss");
		trans.GetChild(2).GetComponent<UnityEngine.UI.Text>().text = data.deltaVStartMag.ToString("f2");
		trans.GetChild(3).GetComponent<UnityEngine.UI.Text>().text = data.deltaVEndMag.ToString("f2");
		trans.GetChild(4).GetComponent<UnityEngine.UI.Text>().text = data.requiredPropellant.ToString("n2");
		trans.GetChild(5).GetComponent<UnityEngine.UI.Text>().text = FormatSeconds((data.arrival - data.departure).TotalSeconds);
		data.button = button;
		return button;
	}

	/// <summary>
	/// Does nothing on an empty list. Otherwise it draws, selects and enables execution for the
	/// first (best) transfer.
	/// </summary>
	public void TrySetBestTransfer()
	{
		if (transfers.Count > 0) {
			DrawManeuverOrbit(transfers[0].departure, transfers[0].arrival, transfers[0].departurePosition, transfers[0].departureVelocity, Color.white);
			DrawPositionMarkers(transfers[0]);
			selectedTransfer = transfers[0];
			selectedRowId = transfers[0].button.GetInstanceID();
			transfers[0].button.Select();
			executeBtn.interactable = true;
			if (orbitLine != null) orbitLine.SetActive(true);
		}
	}

	private TransferData SamePlanetTransfer(DateTime startTime, double offsetDist, double maxDV = -1)
	{
		// Apply the optimizer to maximize our propellant.
		var goldenSectionRatio = (3 - System.Math.Sqrt(5)) / 2;
		// Calculates: Delta-V x Delta-x
		double t1;
		// The initial guesses are 0.382 (the golden-section fraction) of each satellite's period,
		// in seconds after startTime.
		double dt;
		double t2;
		// A negative maxDV means minimize delta-V. Otherwise minimize arrival time under that
		// delta-V cap, where a cap of 0 is still a cap.
		if (maxDV < 0) {
			// Minimize delta-V:
			// Create a guess from the two sats' period.
			var t1Guess = goldenSectionRatio * (parent.Orbit.Period.TotalSeconds);
			var dt_guess = goldenSectionRatio * endSat.Orbit.Period.TotalSeconds;
			// The search point is (departure offset, arrival offset). A negative duration scores
			// 1000 + |dt|, far above any realistic km/s total, so the search is pushed back toward
			// a forward transfer.
			var result = NelderMeadOptimizer.RunOptimization((point) =>
			{
				return CalculateDeltaVForTransfer(point.x, point.y, point.y - point.x, startTime, offsetDist);
			}, new double[] { t1Guess, dt_guess }, initWidth: 600, maxRuns: 800);
			t1 = result[0];
			t2 = result[1];
			dt = t2 - t1;
		} else {
			var t1Guess = goldenSectionRatio * (parent.Orbit.Period.TotalSeconds);
			// In this case, we ride the speed limit, maxDV, to get the best transfer orbit and minimize for time.
			var dtGuess = goldenSectionRatio * endSat.Orbit.Period.TotalSeconds - t1Guess;
			// Here the point is (departure offset, duration) and the score is the arrival offset
			// in seconds. Infeasible points score from 8e9 upward, above any feasible arrival, and
			// add their excess so the search has a slope toward feasibility. For example delta-V 6
			// under a cap of 5 scores 8000000001.
			var result = NelderMeadOptimizer.RunOptimization((point) =>
			{
				double time = point.x;
				double deltaTime = point.y;
				var arrivalTime = time + deltaTime;
				if (deltaTime < 0) {
					return 10000000000 + (-deltaTime);
				}
				if (time < 0) {
					return 9000000000 + (-time);
				}

				// Calculate target's position & delta-V at this time & deltaTime.
				var timeOffset = GetTimeOffset(offsetDist);
				// The target is aimed at timeOffset seconds after arrival, so a positive offset
				// puts the meeting point behind where the target is at arrival.
				parent.CalculateEciCoords(startTime.AddSeconds(time), tempCoordsA);
				var startCoords = tempCoordsA;
				endSat.CalculateEciCoords(startTime.AddSeconds(arrivalTime + timeOffset), tempCoordsB);
				var endCoords = tempCoordsB;
				Vector v1req, v2req;
				LambertSolve(parent.Planet.GM_Km, startCoords.Position, endCoords.Position, deltaTime, out v1req, out v2req);

				// Check for collisions
				var validity = GetOrbitValidity(startCoords.Position, v1req);
				// A perigee under the altitude floor is penalized by how far below it falls.
				if (validity < 0) {
					return 10000000000 + (-validity);
				}

				// Minimize time and maximize distance with a max delta-V constraint.
				var deltaV = (v1req - startCoords.Velocity).magnitude + (v2req - endCoords.Velocity).magnitude;
				if (deltaV > maxDV) {
					return 8000000000 + (deltaV - maxDV);
				}
				return arrivalTime;
			}, new double[] { t1Guess, dtGuess }, initWidth: 600, maxRuns: 800);
			t1 = result[0];
			dt = result[1];
			t2 = t1 + dt;
		}

		// Calculate the basic stats we need to know.
		var offsetSeconds = GetTimeOffset(offsetDist);
		// Recomputes the final solution, because the objective calls left tempCoordsA/B holding
		// the last trial point, not the best one.
		parent.CalculateEciCoords(startTime.AddSeconds(t1), tempCoordsA);
		var coordsA = tempCoordsA;
		endSat.CalculateEciCoords(startTime.AddSeconds(t2 + offsetSeconds), tempCoordsB);
		var coordsB = tempCoordsB;
		Vector v1req_, v2req_;
		LambertSolve(parent.Planet.GM_Km, coordsA.Position, coordsB.Position, dt, out v1req_, out v2req_);

		// Check for collisions
		if (!IsValidOrbit(coordsA.Position, v1req_)) {
			// Rejects a transfer whose arc dips below the planet's radius plus 200 km.
			return null;
		}

		var departure = startTime.AddSeconds(t1);
		var arrival = startTime.AddSeconds(t2);
		// Check that we actually intercept the target.
		if (!DoesReachTarget(coordsA.Position, v1req_, departure, arrival, offsetSeconds)) {
			// Rejects a solution whose propagated arc misses the aimed point, as happens when the
			// Lambert bisection did not converge.
			return null;
		}

		// Create a data structure encapsulating all of the mission data required for a streamlined transfer.
		return new TransferData(
		   departure,
		   arrival,
		   deltaVStart: (v1req_ - coordsA.Velocity),
		   deltaVStartMag: (v1req_ - coordsA.Velocity).magnitude,
		   deltaVEnd: (v2req_ - coordsB.Velocity),
		   deltaVEndMag: (v2req_ - coordsB.Velocity).magnitude,
		   departurePosition: new Vector(coordsA.Position),
		   departureVelocity: v1req_,
		   offsetDegrees: offsetSeconds);
	}

	/// <summary>
	/// Perimeter of the satellite's orbit by Ramanujan's second approximation, in the units of
	/// SemiMajor.
	/// </summary>
	private double GetCircumference(Satellite sat)
	{
		// Refreshes the orbital elements if this satellite has not run its update yet, so
		// SemiMajor and Eccentricity are current.
		if (!sat.RanSatUpdate) {
			sat.UpdateElements();
		}
		var a = sat.SemiMajor;
		// a - a(1 - e) equals a e, so this is b = a sqrt(1 - e^2).
		var b = Math.Sqrt((a * a) - Math.Pow(a - (a * (1.0 - sat.Orbit.Eccentricity)), 2));
		var h = Math.Pow(a - b, 2) / Math.Pow(a + b, 2);
		// For a circle, e.g. a = 7000 and e = 0 give b = 7000 and h = 0, so the result is 2 pi *
		// 7000, about 43982 km.
		return Math.PI * (a + b) * (1 + (3 * h / (10 + Math.Sqrt(4 - (3 * h)))));
	}

	private double GetTimeOffset(double distanceOffset)
	{
		// Zero distance returns 0 without touching the target's orbit.
		if (Math.Abs(distanceOffset) < double.Epsilon) {
			return 0;
		}
		// Distance divided by mean orbital speed, e.g. 5000 km on a 43982 km orbit with a 5800 s
		// period is about 7.58 km/s, so about 659 s.
		return distanceOffset / (GetCircumference(endSat) / endSat.Orbit.Period.TotalSeconds);
	}

	/// <summary>
	/// Total delta-V of a transfer departing t1 seconds and arriving t2 seconds after StartTime; dt
	/// is passed in as t2 - t1.
	/// </summary>
	private double CalculateDeltaVForTransfer(double t1, double t2, double dt, DateTime StartTime, double offsetDist)
	{
		if (dt < 0) {
			return 1000 + (-dt);
		}
		var timeOffset = GetTimeOffset(offsetDist);
		parent.CalculateEciCoords(StartTime.AddSeconds(t1), tempCoordsA);
		var coordsA = tempCoordsA;
		endSat.CalculateEciCoords(StartTime.AddSeconds(t2 + timeOffset), tempCoordsB);
		var coordsB = tempCoordsB;
		Vector v1req, v2req;
		LambertSolve(parent.Planet.GM_Km, coordsA.Position, coordsB.Position, dt, out v1req, out v2req);
		// Total delta-V
		return (v1req - coordsA.Velocity).magnitude + (v2req - coordsB.Velocity).magnitude;
	}

	public bool IsValidOrbit(Vector Position, Vector Velocity)
	{
		double x2;
		double ecc;
		double sma;
		// Only eccentricity and semi-major axis are used; x2 absorbs every other element.
		OrbitUpdate.rv2coe(Position, Velocity, parent.Planet.GM_Km, out ecc, out x2, out sma, out x2, out x2, out x2, out x2, out x2, out x2, out x2, out x2);
		var perigee = (sma * (1 - ecc));

		// The perigee a(1 - e) has to clear the planet's radius plus 200 km.
		return (perigee > parent.Planet.Radius_Km + 200);
	}

	public double GetOrbitValidity(Vector Position, Vector Velocity)
	{
		double x2;
		double ecc;
		double sma;
		OrbitUpdate.rv2coe(Position, Velocity, parent.Planet.GM_Km, out ecc, out x2, out sma, out x2, out x2, out x2, out x2, out x2, out x2, out x2, out x2);
		var perigee = (sma * (1 - ecc));

		// Signed form of the same test: positive is the clearance above the floor and negative is
		// the shortfall, which the time search uses as a penalty size.
		return perigee - (parent.Planet.Radius_Km + 200);
	}

	/// <summary>
	/// Coasts the departure state to the arrival time and accepts it only if the end point lies
	/// within 1 position unit (km, as in the positions) of the target's point at arrival plus
	/// offset.
	/// </summary>
	public bool DoesReachTarget(Vector Position, Vector Velocity, DateTime DepartureTime, DateTime ArrivalTime, double offset)
	{
		var newPos = Position;
		var newVel = Velocity;
		OrbitUpdate.UVPropagate(ref newPos, ref newVel, DepartureTime, ArrivalTime, parent.Planet.GM_Km);
		var targetCoords = new EciTime();
		endSat.CalculateEciCoords(ArrivalTime.AddSeconds(offset), targetCoords);
		// Calculate the difference between our ending position, and the target's position:
		var targetPos = targetCoords.Position;
		return (newPos - targetPos).magnitude <= 1;            
	}

	public void DrawManeuverOrbit(DateTime DepartureTime, DateTime ArrivalTime, Vector CurrentPos, Vector CurrentVelocity, Color color)
	{
		linePoints.Clear();
		indicies.Clear();
		colors.Clear();
		AppendManeuverOrbitPoints(DepartureTime, ArrivalTime, CurrentPos, CurrentVelocity, color);
		// A committed transfer with a recorded orbit period also gets the coasting ellipse after
		// arrival. It is drawn from the arrival state up to departure plus that period, whichever
		// transfer is being drawn.
		if (currentTransfer != null && currentTransfer.cancelledOrbitPeriod > 0) {
			var pos = CurrentPos;
			var vel = CurrentVelocity;
			OrbitUpdate.UVPropagate(ref pos, ref vel, DepartureTime, ArrivalTime, parent.Planet.GM_Km);
			// Grey follows a white arc; a darker grey follows any other arc colour.
			var elipseColor = color == Color.white ? Color.grey : new Color(0.3f, 0.3f, 0.3f);
			AppendManeuverOrbitPoints(ArrivalTime, DepartureTime.AddSeconds(currentTransfer.cancelledOrbitPeriod), pos, vel, elipseColor);
		}
	}

	public void AppendManeuverOrbitPoints(DateTime Start, DateTime End, Vector StartPos, Vector StartVel, Color color)
	{
		// Counting starts after points already appended, so a second call keeps indices unique and
		// the parity test covers the whole mesh.
		var numPoints = indicies.Count;
		// One point per 30 s of simulated time. Each is propagated from the start state rather
		// than from the previous point, so errors do not build up along the arc.
		for (DateTime CurTime = Start; CurTime < End; CurTime = CurTime.AddSeconds(30)) {
			var tStart = StartPos;
			var vStart = StartVel;
			OrbitUpdate.UVPropagate(ref tStart, ref vStart, Start, CurTime, parent.Planet.GM_Km);
			colors.Add(color);
			indicies.Add(numPoints);
			numPoints++;
			// ECI y and z are swapped into Unity's y-up axes, rotated by the planet's obliquity
			// and scaled down by 20000.
			linePoints.Add(parent.Planet.Obl * new Vector3((float)tStart.x, (float)tStart.z, (float)tStart.y) / 20000f);
		}
		// Lines topology joins indices in pairs (0-1, 2-3, ...), which gives the dashed look and
		// needs an even count. An odd total gets the exact end position as one more point.
		if (numPoints % 2 == 1) {
			var tStart = StartPos;
			var vStart = StartVel;
			OrbitUpdate.UVPropagate(ref tStart, ref vStart, Start, End, parent.Planet.GM_Km);
			colors.Add(color);
			indicies.Add(numPoints);
			numPoints++;
			linePoints.Add(parent.Planet.Obl * new Vector3((float)tStart.x, (float)tStart.z, (float)tStart.y) / 20000f);
		}
		if (orbitLine == null) {
			orbitLine = LineManager.Instance.CreatePoints(linePoints.ToArray(), indicies.ToArray(), colors.ToArray());
		} else {
			// Reuses the existing mesh instead of creating a new line object on every redraw.
			Mesh mesh = orbitLine.GetComponent<MeshFilter>().mesh;
			mesh.Clear();
			mesh.vertices = linePoints.ToArray();
			mesh.SetIndices(indicies.ToArray(), MeshTopology.Lines, 0);
			mesh.colors = colors.ToArray();
			orbitLine.GetComponent<MeshFilter>().mesh = mesh;
		}
		orbitLine.name = parent.name + " TRANSFER ORBIT";
		// The line is shown every time it is rebuilt, so callers that want it hidden call
		// SetActive(false) afterwards.
		orbitLine.SetActive(true);
	}

	public void ClearOrbitLine()
	{
		Destroy(orbitLine);
		ClearMarkers();
	}

	/// <summary>
	/// Drops both the committed and the chosen transfer and frees target selection; state is not
	/// changed here.
	/// </summary>
	public void ManeuverComplete()
	{
		DehighlightTarget();
		currentTransfer = null;
		selectedTransfer = null;
		SelectTargetBtn.interactable = true;
	}

	public void DehighlightTarget()
	{
		if (endSat != null && !endSat.Crashed) endSat.UpdateIconColor(Color.white);
	}
	private void HighlightTarget()
	{
		// The tint marks the chosen target; DehighlightTarget resets it to white, and crashed
		// satellites are left alone.
		if (endSat != null && !endSat.Crashed) endSat.UpdateIconColor(new Color(179.0f / 255.0f, 1, 1));
	}

	/// <summary>
	/// Walks backwards while removing, then destroys the departure marker separately.
	/// </summary>
	public void ClearMarkers()
	{
		for (int i = PositionMarkers.Count - 1; i >= 0; i--) {
			Destroy(PositionMarkers[i]);
			PositionMarkers.RemoveAt(i);
		}
		ClearDepartureMarker();
	}

	/// <summary>
	/// Magenta marks the departure point (only before the perigee burn), yellow the end of the
	/// transfer arc and cyan the target at arrival time. With a rendezvous offset, yellow and cyan
	/// lie apart by about that distance.
	/// </summary>
	public void DrawPositionMarkers(TransferData data)
	{
		ClearMarkers();
		if (state < STATES.PERIGEE_BURN) {
			DrawDepartureMarkers(data, Color.magenta, 100);
		}
		DrawTransferringMarker(data, Color.yellow, 100);
		DrawTargetMarker(data, Color.cyan, 100);
	}

	public void ClearDepartureMarker()
	{
		PositionMarkers.Remove(DepartureMarker);
		Destroy(DepartureMarker);
	}

	public void DrawDepartureMarkers(TransferData data, Color color, int numPoints)
	{
		// A transfer whose end burn magnitude is zero or less gets no departure bubble.
		if(data.deltaVEndMag <= 0) {
			// Do not show the starting bubble if the target isn't reached.
			return;
		}
		ClearDepartureMarker();
		DepartureMarker = DrawPositionMarker(data.departurePosition, color, numPoints);
	}

	public void DrawTransferringMarker(TransferData data, Color color, int numPoints)
	{
		var pos = data.departurePosition;
		var vel = data.departureVelocity;
		// Propagating the stored departure state to arrival gives the point where the transfer arc
		// ends.
		OrbitUpdate.UVPropagate(ref pos, ref vel, data.departure, data.arrival, parent.Planet.GM_Km);
		DrawPositionMarker(pos, color, numPoints);
	}

	public void DrawTargetMarker(TransferData data, Color color, int numPoints)
	{
		// Needs a target and a positive end burn, the same condition as the departure marker.
		if (endSat != null && data.deltaVEndMag > 0) {
			endSat.CalculateEciCoords(data.arrival, tempCoordsA);
			DrawPositionMarker(tempCoordsA.Position, color, 100);
		}
	}

	/// <summary>
	/// Registers the marker so UpdateHohmann moves it with the planet and ClearMarkers destroys it.
	/// </summary>
	public GameObject DrawPositionMarker(Vector position, Color color, int numPoints)
	{
		var obj = DrawPositionMarker(position, color, numPoints, parent.Planet);
		PositionMarkers.Add(obj);
		return obj;
	}

	/// <summary>
	/// Static form for callers without a Hohmann component; the caller owns the returned object and
	/// keeps it positioned.
	/// </summary>
	public static GameObject DrawPositionMarker(Vector position, Color color, int numPoints, Planet planet)
	{
		int[] indices;
		Color[] colors;
		Vector3[] pointsA;
		CalcPositionMarker(position, color, numPoints, planet, out indices, out colors, out pointsA);

		//Draw a line using those points.
		var obj = LineManager.Instance.CreatePoints(pointsA, indices, colors);
		obj.SetActive(true);
		obj.transform.position = planet.transform.position;

		return obj;
	}

	/// <summary>
	/// Rebuilds an existing marker's mesh in place instead of creating a new object.
	/// </summary>
	public static GameObject UpdatePositionMarker(GameObject marker, Vector position, Color color, int numPoints, Planet planet)
	{
		int[] indices;
		Color[] colors;
		Vector3[] pointsA;
		CalcPositionMarker(position, color, numPoints, planet, out indices, out colors, out pointsA);

		//Draw a line using those points.
		marker.SetActive(true);
		marker.transform.position = planet.transform.position;
		var mesh = marker.GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		mesh.vertices = pointsA;
		mesh.SetIndices(indices, MeshTopology.LineStrip, 0);
		mesh.colors = colors;
		marker.GetComponent<MeshFilter>().mesh = mesh;

		return marker;
	}

	private static void CalcPositionMarker(Vector position, Color color, int numPoints, Planet planet, out int[] indices, out Color[] colors, out Vector3[] pointsA)
	{
		//Convert origional cartesian coords to unity coords.
		var ogUnityPoint = new Vector3((float)position.x, (float)position.z, (float)position.y);

		var points = new List<Vector3>();
		// The centre gets the same axis swap, obliquity rotation and 1/20000 scale as the transfer
		// line, so markers sit on it.
		var CenterPoint = planet.Obl * ogUnityPoint / 20000f;

		//--- sphere ---
		double circlerad = 0.005;


		// numPoints/2 rings at polar steps of 2 pi / numPoints, each with numPoints points, e.g.
		// 100 gives 50 rings of 100 points, so 5000 vertices on a 0.005-unit sphere.
		for (var i = 0; i < numPoints / 2; i++) {
			var theta1 = (2 * Math.PI / numPoints) * i;
			var X = new Vector3(0, 0, (float)(circlerad * Math.Cos(theta1)));
			var radius = (float)(circlerad * Math.Sin(theta1));

			for (var j = 0; j < numPoints; j++) {
				var theta2 = (2 * Math.PI / numPoints) * j;

				var Y = new Vector3(
					 (float)(radius * Math.Cos(theta2)),
					 (float)(radius * Math.Sin(theta2)),
					 0);

				points.Add(CenterPoint + Y + X);
			}
		}

		// Indices just follow vertex order, so consecutive points, and ring to ring, are joined
		// when drawn.
		indices = new int[points.Count];
		colors = new Color[points.Count];
		pointsA = new Vector3[points.Count];
		for (int i = 0; i < points.Count; i++) {
			indices[i] = i;
			colors[i] = color;
			pointsA[i] = points[i];
		}
	}

	/// <summary>
	/// Removes the listeners added in Awake so the shared window holds no handlers of a destroyed
	/// component.
	/// </summary>
	private void OnDestroy()
	{
		DockingManeuverBtn.onClick.RemoveListener(dockingManeuverAction);
		executeBtn.onClick.RemoveListener(executeAction);
		swapOptimize.onClick.RemoveListener(swapOptimizeAction);
		SelectTargetBtn.onClick.RemoveListener(selectTargetAction);
		FrequencySlider.onValueChanged.RemoveListener(frequencyAction);
		CustomizeSlider.onValueChanged.RemoveListener(customizeAction);
		OffsetSlider.onValueChanged.RemoveListener(offsetAction);
	}
}
