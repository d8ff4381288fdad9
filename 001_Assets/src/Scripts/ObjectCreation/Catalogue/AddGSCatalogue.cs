/*
 * A Unity catalogue panel that lists ground stations fetched from an API, lets the user sort and
 * filter them, shows details of the selected station and loads it onto the globe. Start wires the
 * sort, location, telecom and band controls to their handlers and subscribes to the minimap's
 * range selection. FetchUpdate fills the list from the manager's API, orders it by name and
 * reselects the previously chosen station by ID. OnItemSelected fills one shared GSData that
 * Create passes to the manager. Every filter pass reads the current state of the UI controls
 * rather than cached values.
 */
using EVRAFEN.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EVRAFEN.ObjectCreation.Catalogue
{
	public class AddGSCatalogue : UICatalogue<GroundStationResult>
	{
		protected override string LoadDataPath => "";

		/// <summary>
		/// Reused across selections: each OnItemSelected overwrites its fields, and Create loads
		/// whatever it holds at that moment.
		/// </summary>
		private readonly GSData groundStationToAdd = new GSData();

		private GroundStationManager manager;
		private DayNightMiniMap miniMap;

		[SerializeField] private Toggle sortByName;
		[SerializeField] private Toggle sortByID;
		[SerializeField] private Toggle sortAscending;
		[SerializeField] private Toggle sortDescending;

		[SerializeField] private Button filterTelecomsAll;
		[SerializeField] private Button filterTelecomsNone;
		[SerializeField] private Toggle filterCanTransmit;
		[SerializeField] private Toggle filterCanReceive;
		[SerializeField] private Toggle filterCanRotate;

		[SerializeField] private Button filterBandsAll;
		[SerializeField] private Button filterBandsNone;
		/// <summary>
		/// PassFilterByBandsCriteria uses each toggle's label text, taken from its second child, as
		/// the band name to match.
		/// </summary>
		[SerializeField] private Toggle[] filterBands = new Toggle[13];

		[SerializeField] private Toggle filterLatitude;
		[SerializeField] private Toggle filterLongitude;
		[SerializeField] private InputField filterLatitudeStart;
		[SerializeField] private InputField filterLatitudeEnd;
		[SerializeField] private InputField filterLongitudeStart;
		[SerializeField] private InputField filterLongitudeEnd;

		private GSCatalogueSearchList groundStationSearchList;

		//Middle panel
		[SerializeField] private Text infoName;
		/// <summary>
		/// Both arrays need at least five entries, because DisplayGSInfo indexes them by position
		/// for each info row.
		/// </summary>
		[SerializeField] private Text[] infoLabels = new Text[5],
				infoValues = new Text[5];

		private (string, string)[] infoStrings;

		[SerializeField] private Text infoTelecoms;

		protected override void Start()
		{
			base.Start();
			manager = MainCanvas.Instance.GroundStationManager;
			miniMap = MainCanvas.Instance.MiniMap;

			// SearchList must be a GSCatalogueSearchList, otherwise this cast throws an
			// InvalidCastException.
			groundStationSearchList = (GSCatalogueSearchList)SearchList;
			miniMap = MainCanvas.Instance.MiniMap;

			//Sorting
			sortByName.onValueChanged.AddListener(SortBy);
			// All four sort toggles share one handler, which acts only on "on" events.
			sortByID.onValueChanged.AddListener(SortBy);
			sortAscending.onValueChanged.AddListener(SortBy);
			sortDescending.onValueChanged.AddListener(SortBy);

			//Location fitlering buttons
			filterLatitude.onValueChanged.AddListener(ToggleLocationFilters);
			filterLongitude.onValueChanged.AddListener(ToggleLocationFilters);
			// A range drawn on the minimap is written into the four location input fields.
			miniMap.OnRangeSelected += UpdateLocationFilters;

			//Telecoms filter buttons
			filterTelecomsAll.onClick.AddListener(() => ToggleAllTelecomsFilters());
			filterTelecomsNone.onClick.AddListener(() => ToggleAllTelecomsFilters(false));
			filterCanTransmit.onValueChanged.AddListener(_ => FilterCatalogue());
			filterCanReceive.onValueChanged.AddListener(_ => FilterCatalogue());
			filterCanRotate.onValueChanged.AddListener(_ => FilterCatalogue());

			//Bands filter buttons
			filterBandsAll.onClick.AddListener(() => ToggleAllBandsFilters());
			filterBandsNone.onClick.AddListener(() => ToggleAllBandsFilters(false));
			// Every band toggle re-runs the filter whenever it changes.
			Array.ForEach(filterBands, filter => filter.onValueChanged.AddListener(_ => FilterCatalogue()));

			// Called with no selection so the panels start in their empty state.
			DisplayGSInfo();
		}

		protected override void OnItemSelected(GroundStationResult selectedGS)
		{
			DisplayGSInfo(selectedGS);

			//This will be loaded onto the globe once added
			groundStationToAdd.id = selectedGS.gs_id;
			// The field of view is fixed at 90 degrees for every station.
			groundStationToAdd.fov = 90;    //degrees
			groundStationToAdd.apiData = selectedGS; //for the I button

			// The chained assignment sets the panel title and the GSData name in one step.
			infoName.text = groundStationToAdd.name = selectedGS.gs_name;
			groundStationToAdd.latitude = selectedGS.latitude;
			groundStationToAdd.longitude = selectedGS.longitude;
			groundStationToAdd.altitude = selectedGS.altitude;

			groundStationToAdd.planet = (int)Astro.Utils.Enums.SolarSystem.Earth;
		}

		private void DisplayGSInfo(GroundStationResult selectedGS = null)
		{
			// With no selection, the rows below still get labels. The Latitude and Longitude
			// values show only "°", because a null value concatenates as an empty string.
			if (selectedGS == null)
			{
				infoName.text = "No groundstation selected";
			}

			//Update info panel
			infoStrings = new (string, string)[]
			{
					("ID",              selectedGS?.gs_id),
					("Latitude",        selectedGS?.latitude + "°"),
					("Longitude",       selectedGS?.longitude + "°"),
					("Altitude",        selectedGS != null ? FormatUtils.Altitude(selectedGS.altitude) : ""),
					("Commission date", Regex.Replace(selectedGS?.commission_date ?? "", @"(.*\d{4})( )(.*)", "$1\n$3") )
			};

			// The commission date regex greedily finds the last four-digit run followed by a space
			// and turns that space into a line break. For example, "12 March 2001 10:00" becomes
			// "12 March 2001" and "10:00" on two lines.
			for (var i = 0; i < infoStrings.Length; i++)
			{
				infoLabels[i].text = infoStrings[i].Item1;
				infoValues[i].text = infoStrings[i].Item2;
			}

			//Update telecom panel
			if (selectedGS != null && selectedGS.telecoms.Length != 0)
			{
				// Collects one rich-text block per telecom in array order.
				var info = "";
				Array.ForEach(selectedGS.telecoms, t =>
				{
					(string, string)[] telecomStrings = new (string, string)[]
					{
					("Name",                t.telecom_name + " (" + t.telecom_type + ")"),
					("Upper frequency",     t.frequency_upper != null ? FormatUtils.FrequencyAdaptive((double)t.frequency_upper, 2) : ""),
					("Centre frequency",    FormatUtils.FrequencyAdaptive(t.frequency_centre, 2)),
					("Lower frequency",     t.frequency_lower != null ? FormatUtils.FrequencyAdaptive((double)t.frequency_lower, 2) : ""),
					("IEEE bands",          string.Join(", ", t.ieee_band)),
					("Antenna gain",        t.antenna_gain.ToString()),
					("Modulations",         null),
					("Beamwidth",           t.beamwidth.ToString()),
					("Noise factor",        t.noise_factor.ToString()),
					("Receives",            t.receives.ToString()),
					("Transmits",           t.transmits.ToString()),
					("Rotatable",           t.rotatable.ToString())
					};

					// The Name row is shown bold with no key. Other rows whose value is null or
					// empty show "key: n/a" in translucent white, so Modulations always appears
					// that way.
					for (var i = 0; i < telecomStrings.Length; i++)
					{
						var (key, value) = telecomStrings[i];
						if (i == 0)
						{
							info += $"<b>{value}</b>";
						}
						else
						{
							if (string.IsNullOrEmpty(value))
							{
								info += $"\n<color=#ffffff80>{key}: n/a</color>";
							}
							else
							{
								// bool.ToString yields exactly "True" or "False", which are
								// recoloured as Yes or No. Any other value is shown unchanged.
								if (value == "True")
								{
									value = "<color=#008000>Yes</color>";
								}
								else if (value == "False")
								{
									value = "<color=#a52a2a>No</color>";
								}

								info += $"\n{key}: {value}";
							}
							// Two newlines after each telecom's last row separate the blocks, and
							// TrimEnd removes the pair after the final block.
							if (i == telecomStrings.Length - 1) info += "\n\n";
						}
					}
				});
				infoTelecoms.text = info.TrimEnd();
			}
			else
			{
				// Also shown when the selected station has an empty telecoms array.
				infoTelecoms.text = "No telecom info to display";
			}
		}

		protected override IEnumerator FetchUpdate(List<GroundStationResult> updatedGSResults)
		{
			// The three callbacks handle success, progress and failure. Yielding waits for the
			// fetch coroutine to finish.
			yield return StartCoroutine(manager.Api.FetchGroundStations(
					groundStations =>
					{
						updatedGSResults.AddRange(groundStations);

						//Need this for bands filtering
						updatedGSResults.Sort((gs1, gs2) => gs1.gs_name.CompareTo(gs2.gs_name));

						//Preserve the index selection when content refreshed
						var selectedGSID = groundStationSearchList.SelectedGroundStationID;
						// Reselecting by ID refills the panel and the shared GSData from the
						// freshly fetched data. An ID that no longer exists is only logged.
						if (!string.IsNullOrEmpty(selectedGSID))
						{
							if (updatedGSResults.Find(gs => gs.gs_id == selectedGSID) is GroundStationResult selectedGS)
							{
								OnItemSelected(selectedGS);
							}
							else
							{
								print("Previously selected gs (" + selectedGSID + ") could not be found.");
							}
						}
					},
					progress => { DisplayMessage(UpdateAllTextbox, $"Fetching data {(int)(progress * 100)}%"); },
					www => { DisplayMessage(UpdateAllTextbox, "Failed! Check log file for more details"); }
			));
		}

		protected override void SortBy(bool isOn)
		{
			// "Off" events are ignored, so only a toggle switching on triggers a sort. Direction
			// comes from sortDescending alone. If neither field toggle is on, nothing is sorted.
			if (!(isOn)) return;

			var isDescending = sortDescending.isOn;

			if (sortByName.isOn)
			{
				groundStationSearchList.SortByProp(gs => gs.gs_name, isDescending);
			}
			else if (sortByID.isOn)
			{
				groundStationSearchList.SortByProp(gs => gs.gs_id, isDescending);
			}

			return;
		}

		private void ToggleLocationFilters(bool IsOn)
		{
			//If the minimap is small and either toggle is on, make big the minimap
			//If the minimap is big, untoggle the toggles and make small the minimap

			if (IsOn && !miniMap.IsBig ||
					(miniMap.IsBig && !filterLatitude.isOn && !filterLongitude.isOn))
			{
				// Enlarges a small minimap when either axis toggle switches on. Shrinks a big one
				// once both are off. For example, turning latitude off while longitude is still on
				// leaves the map big.
				miniMap.ToggleSize();
			}

			// Tells the minimap which axes are unrestricted.
			miniMap.IsLatitudeAll = !filterLatitude.isOn;
			miniMap.IsLongitudeAll = !filterLongitude.isOn;

			// The range fields are editable only while their axis filter is on.
			filterLatitudeStart.interactable = filterLatitude.isOn;
			filterLatitudeEnd.interactable = filterLatitude.isOn;
			filterLongitudeStart.interactable = filterLongitude.isOn;
			filterLongitudeEnd.interactable = filterLongitude.isOn;

			FilterCatalogue();
		}

		private void UpdateLocationFilters(float LatStart, float LatEnd, float LongStart, float LongEnd)
		{
			// Written with the current culture; PassFilterByLocation parses with double.TryParse,
			// which also uses the current culture.
			filterLatitudeStart.text = LatStart.ToString();
			filterLatitudeEnd.text = LatEnd.ToString();
			filterLongitudeStart.text = LongStart.ToString();
			filterLongitudeEnd.text = LongEnd.ToString();

			// Re-filters only when a location filter is active, since otherwise the ranges have no
			// effect.
			if (filterLatitude.isOn || filterLongitude.isOn)
			{
				FilterCatalogue();
			}
		}

		private void ToggleAllTelecomsFilters(bool isOn = true)
		{
			filterCanTransmit.isOn = isOn;
			filterCanReceive.isOn = isOn;
			filterCanRotate.isOn = isOn;
		}

		private void ToggleAllBandsFilters(bool isOn = true)
		{
			Array.ForEach(filterBands, filter => filter.isOn = isOn);
		}

		/// <summary>
		/// Name matching is a case-insensitive prefix test, so an empty query matches every name.
		/// The remaining checks short-circuit left to right.
		/// </summary>
		protected override bool FilterCatalogueCriteria(GroundStationResult gs, string query) =>
				gs.gs_name.ToUpper().StartsWith(query.ToUpper()) &&
				PassFilterByLocation(gs) &&
				PassFilterByTransmitReceiveCriteria(gs.telecoms) &&
				PassFilterByRotatableCriteria(gs.telecoms) &&
				PassFilterByBandsCriteria(gs.telecoms);

		private bool PassFilterByLocation(GroundStationResult gs)
		{
			// A failed parse leaves 0. For example, an empty latitude end with a start of -30
			// keeps only latitudes from -30 to 0. Ranges are inclusive, and a start above the end
			// matches nothing.
			double.TryParse(filterLatitudeStart.text, out var latStart);
			double.TryParse(filterLatitudeEnd.text, out var latEnd);
			double.TryParse(filterLongitudeStart.text, out var longStart);
			double.TryParse(filterLongitudeEnd.text, out var longEnd);

			return (!filterLatitude.isOn || (latStart <= gs.latitude && gs.latitude <= latEnd)) &&
					(!filterLongitude.isOn || (longStart <= gs.longitude && gs.longitude <= longEnd));
		}

		private bool PassFilterByTransmitReceiveCriteria(GroundStationTelecom[] telecoms)
		{
			// With neither toggle on, every station passes. Transmit alone needs some transmitting
			// telecom, and receive alone needs some receiving one. With both on, a single telecom
			// must do both. An empty telecoms array fails whenever either toggle is on.
			return
			(
					!(filterCanTransmit.isOn || filterCanReceive.isOn) ||
					(!filterCanTransmit.isOn && filterCanReceive.isOn && Array.Exists(telecoms, t => t.receives)) ||
					(filterCanTransmit.isOn && !filterCanReceive.isOn && Array.Exists(telecoms, t => t.transmits)) ||
					(filterCanTransmit.isOn && filterCanReceive.isOn && Array.Exists(telecoms, t => t.transmits && t.receives))
			);
		}

		private bool PassFilterByRotatableCriteria(GroundStationTelecom[] telecoms)
		{
			// An empty telecoms array fails whenever the rotate toggle is on.
			return (!filterCanRotate.isOn || (filterCanRotate.isOn && Array.Exists(telecoms, t => t.rotatable == true)));
		}

		private bool PassFilterByBandsCriteria(GroundStationTelecom[] telecoms)
		{
			// If no band toggle is on, the array is empty and the station passes without any band
			// check.
			var toggledBandFilters = Array.ConvertAll(
					Array.FindAll(filterBands, filter => filter.isOn),
					filter => filter.transform.GetChild(1).GetComponent<Text>().text
			);
			// Passes if any telecom lists any band exactly equal, case-sensitively, to any toggled
			// label.
			return toggledBandFilters.Length == 0 || Array.Exists(telecoms, telecom => Array.Exists(telecom.ieee_band, band => Array.Exists(toggledBandFilters, toggledBand => toggledBand == band)));
		}

		protected override void Create()
		{
			// Loads the shared GSData as last filled by OnItemSelected.
			manager.Load(groundStationToAdd, true, true);
		}
	}
}
