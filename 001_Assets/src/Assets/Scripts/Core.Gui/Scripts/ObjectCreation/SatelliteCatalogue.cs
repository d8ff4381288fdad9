/*
 * Drives the satellite catalogue panel: it lists TLE records, shows details for the selected one,
 * refreshes data from the API and hands a configured satellite to the satellite manager. Start
 * wires the search, sort, filter and update controls. Selecting a record parses its two TLE lines
 * into the info rows and builds a SatData. Create later adds the chosen model and display flags to
 * that SatData before loading it. The single-TLE update coroutine and FetchUpdate both push fresh
 * records back through OnItemSelected, so the info panel stays current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using EVRAFEN.ObjectCreation.Catalogue;

namespace EVRAFEN.ObjectCreation.Catalogue
{
   public class SatelliteCatalogue : UICatalogue<SatTleResult>
   {
      SatelliteManager manager;
      /// <summary>
      /// Rebuilt on every selection and completed in Create with the model and visibility choices.
      /// </summary>
      SatData satelliteToAdd;

      [SerializeField]
      private Toggle searchByName, searchByID, sortByName, sortByID, sortAscending,
         sortDescending, filterPayload, filterRocketBody, 
         filterDebris, filterTba, showName, showOrbitLine;

      [SerializeField]
      private Button filterTypesAll, filterTypesNone;

      /// <summary>
      /// Both arrays need at least eight entries, because DisplaySatInfo fills one label and one
      /// value for each of its eight rows by the same index.
      /// </summary>
      [SerializeField]
      private Text[] infoLabels = new Text[8];

      [SerializeField]
      private Text[] infoValues = new Text[8];

      SatelliteCatalogueSearchList satelliteSearchList;

      [SerializeField]
      SatelliteButtonPanel modelSelection;

      protected override string LoadDataPath => SaveDataPaths.SatelliteCatalogue;

      [SerializeField]
      Text infoName, infoTle;
      (string, string)[] infoStrings;

      [SerializeField]
      Button updateTLE;

      [SerializeField]
      Text updateMessage;

      protected override void Start()
      {
         base.Start();

         manager = MainCanvas.Instance.SatelliteManager;

         // The cast uses as, and later members use the result without a null check.
         satelliteSearchList = SearchList as SatelliteCatalogueSearchList;

         UpdateCatalogueButton.gameObject.SetActive(false);

         UpdateAllTextbox.gameObject.SetActive(false);

         searchByName.onValueChanged.AddListener(SearchByToggled);
         searchByID.onValueChanged.AddListener(SearchByToggled);

         sortByName.onValueChanged.AddListener(SortBy);
         sortByID.onValueChanged.AddListener(SortBy);
         sortAscending.onValueChanged.AddListener(SortBy);
         sortDescending.onValueChanged.AddListener(SortBy);

         filterPayload.onValueChanged.AddListener(_ => FilterCatalogue());
         filterRocketBody.onValueChanged.AddListener(_ => FilterCatalogue());
         filterDebris.onValueChanged.AddListener(_ => FilterCatalogue());
         filterTba.onValueChanged.AddListener(_ => FilterCatalogue());

         filterTypesAll.onClick.AddListener(() => ToggleAllTypeFilters());
         filterTypesNone.onClick.AddListener(() => ToggleAllTypeFilters(false));

         updateTLE.onClick.AddListener(() => StartCoroutine(UpdateSelectedSatTle()));

         // The button stays disabled until OnItemSelected enables it.
         updateTLE.interactable = false;

         // With no argument, every value row is blank and the name shows the placeholder text.
         DisplaySatInfo();
      }

      protected override void LoadCatalogueFromFile()
      {
         // Unpacking runs before the base load reads the catalogue.
         SaveDataHandler.UnpackPrefetchedSatelliteCatalogue();
         base.LoadCatalogueFromFile();
      }

      protected override void OnItemSelected(SatTleResult selectedSat)
      {
         // While an update runs, the button stays off; UpdateStopped enables it again.
         if (!IsUpdating)
         {
            updateTLE.interactable = true;
         }

         DisplaySatInfo(selectedSat);

         // The FOV and planet values are fixed defaults, and the NORAD number is stored as text.
         satelliteToAdd = new SatData
         {
            name = selectedSat.tle_line_0,
            line1 = selectedSat.tle_line_1,
            line2 = selectedSat.tle_line_2,
            noradID = $"{selectedSat.norad_cat_id}",
            objectType = selectedSat.object_type,
            groundFOV = 90,
            spaceFOV = 22.5,
            planet = 3
         };
         infoName.text = satelliteToAdd.name;
      }

      void DisplaySatInfo(SatTleResult selectedSat = null)
      {
         string id = "";
         string epochDate = "";
         string inclination = "";
         string rightAscension = "";
         string eccentricity = "";
         string argumentOfPerigee = "";
         string meanAnomaly = "";
         string meanMotion = "";

         if (selectedSat != null)
         {
            var line1 = selectedSat.tle_line_1;
            var line2 = selectedSat.tle_line_2;

            // Age is in days since last_updated, and the first threshold it passes picks the
            // colour; for example, 7.5 days is over 6 but not over 10, so it gets ffa500ff.
            var age = (DateTime.Now - DateTime.Parse(selectedSat.last_updated)).TotalDays;
            var ageColour = "ffffffff";
            if (age > 10)
               ageColour = "c02f1dff";
            else if (age > 6)
               ageColour = "ffa500ff";
            else if (age >= 3)
               ageColour = "ffff00ff";
            infoTle.text = $"<color=#{ageColour}>" + JulianDate.Instance.DaysToDayHourMin(age) + " old</color>\n" + line1 + "\n" + line2;
            id = selectedSat.norad_cat_id.ToString();



            int epochYear = int.Parse(line1.Substring(18, 2));
            double epochDay = double.Parse(line1.Substring(20, 11), CultureInfo.InvariantCulture);
            // Subtracting 2415018.5 turns the Julian date into the day count that
            // DateTime.FromOADate expects.
            epochDate = DateTime.FromOADate(JulianDateFromYearAndDay(2000 + epochYear, epochDay) - 2415018.5).ToString();

            inclination = double.Parse(line2.Substring(8, 8), CultureInfo.InvariantCulture).ToString();
            rightAscension = double.Parse(line2.Substring(17, 8), CultureInfo.InvariantCulture).ToString();
            // Eccentricity is stored with an implied leading decimal point, so "0006703" divided
            // by 10^7 gives 0.0006703.
            eccentricity = (double.Parse(line2.Substring(26, 7))/10000000).ToString();
            argumentOfPerigee = double.Parse(line2.Substring(34, 8), CultureInfo.InvariantCulture).ToString();
            meanAnomaly = double.Parse(line2.Substring(43, 8), CultureInfo.InvariantCulture).ToString();
            meanMotion = double.Parse(line2.Substring(52, 11), CultureInfo.InvariantCulture).ToString();
         }
         else
         {
            infoName.text = "No satellite selected";
         }

         infoStrings = new[]
         {
            ("Catalogue ID", id),
            ("Epoch", epochDate),
            ("Inclination", inclination),
            ("Right ascension", rightAscension),
            ("Eccentricity", eccentricity),
            ("Argument of perigee", argumentOfPerigee),
            ("Mean anomaly", meanAnomaly),
            ("Mean motion", meanMotion),
         };

         for (int i = 0; i < infoStrings.Length; i++)
         {
            infoLabels[i].text = infoStrings[i].Item1;
            infoValues[i].text = infoStrings[i].Item2;
         }
      }

      /// <summary>
      /// Returns the Julian date for a fractional day-of-year. It adds the day to a base built from
      /// the preceding year's day count and a century correction. For example, year 2000 and day
      /// 1.0 give year 1999, lastCentury 19, intsurplus -13 and intdays 730134. The sum 730134 +
      /// 428 + 1720994.5 - 13 + 1 is 2451544.5.
      /// </summary>
      double JulianDateFromYearAndDay(int year, double doy)
      {
         if (year < 1900 || year > 2100)
            throw new ArgumentOutOfRangeException(nameof(year));
         if (doy < 1 || doy >= 367)
            throw new ArgumentOutOfRangeException(nameof(doy));

         year -= 1;
         int lastCentury = year / 100;
         int intsurplus = 2 - lastCentury + (lastCentury / 4);
         int intdays = (int)(365.25 * year);

         return (intdays + 428 + 1720994.5 + intsurplus + doy);
      }

      IEnumerator UpdateSelectedSatTle()
      {
         UpdateStarted();

         // The ID is captured before the request, but the callback compares against the live
         // selection. A satellite selected while the request is in flight is therefore not
         // overwritten in the info panel.
         int satID = satelliteSearchList.SelectedSatelliteID;

         yield return StartCoroutine(manager.Api.FetchTle(SatelliteID: satID, OnSuccess: www =>
         {
            var updatedTLE = JsonConvert.DeserializeObject<SatTleResult>(www.downloadHandler.text);

            if (updatedTLE.norad_cat_id == satelliteSearchList.SelectedSatelliteID)
            {
               OnItemSelected(updatedTLE);
            }

            // Every catalogue entry with the same NORAD ID is replaced before the catalogue is
            // saved.
            for (int i = 0; i < CatalogueData.Count; i++)
            {
               if (updatedTLE.norad_cat_id == CatalogueData[i].norad_cat_id)
               {
                  CatalogueData[i] = updatedTLE;
               }
            }

            DisplayMessage(updateMessage, $"TLE for {updatedTLE.tle_line_0} updated");
            print($"TLE for {updatedTLE.tle_line_0} updated");

            SaveCatalogueToFile();
         }, 
            OnError: www =>
         {
            DisplayMessage(updateMessage, "Failed! Check log file for more details");
         }
         ));

         // This runs after either callback, so UpdateAllTextbox is cleared and the controls are
         // re-enabled whether the fetch succeeded or failed.
         DisplayMessage(UpdateAllTextbox, "");

         UpdateStopped();
      }

      protected override void UpdateStarted()
      {
         base.UpdateStarted();
         updateTLE.interactable = false;
      }

      protected override void UpdateStopped()
      {
         base.UpdateStopped();
         // A negative selected ID is treated as no selection, so the button stays disabled.
         if (satelliteSearchList.SelectedSatelliteID >= 0)
            updateTLE.interactable = true;
      }

      protected override IEnumerator FetchUpdate(List<SatTleResult> updatedTleResults)
      {
         // Records go into the caller's list, sorted by the name line. The current selection is
         // then re-selected from the new data so that the info panel matches it.
         yield return StartCoroutine(manager.Api.MassFetchTle(time: "201701230001", 
            type: ApiSatellite.TleType.All,
            pageSize: 1000,
            onSuccess: tleResults =>
            {
               tleResults.ForEach(tle => updatedTleResults.Add(tle));

               updatedTleResults.Sort((tle1, tle2) => tle1.tle_line_0.CompareTo(tle2.tle_line_0));

               int selectedNoradID = satelliteSearchList.SelectedSatelliteID;

               if (selectedNoradID >= 0)
               {
                  OnItemSelected(updatedTleResults.Find(tle => tle.norad_cat_id == selectedNoradID));
               }
            },
            onProgress: progress =>
            {
               // Progress is a fraction; 0.437 shows as 43%.
               DisplayMessage(UpdateAllTextbox, $"Fetching data {(int)(progress * 100)}%");
            },
            onError: www =>
            {
               DisplayMessage(UpdateAllTextbox, "Failed! Check log file for more details");
            }
         ));
      }

      void SearchByToggled(bool isOn)
      {
         // Events that switch a toggle off are ignored. The current state of both toggles decides
         // the mode, and the search bar is cleared after a change.
         if (isOn)
         {
            if (searchByName.isOn)
            {
               satelliteSearchList.SearchByName();
               Searchbar.PlaceholderText = "Name";
            } 
            else if (searchByID.isOn)
            {
               satelliteSearchList.SearchByID();
               Searchbar.PlaceholderText = "Norad ID";
            }
            Searchbar.Clear();
         }
      }

      protected override void SortBy(bool isOn = true)
      {
         if (isOn)
         {
            // Only sortDescending is read for direction; the ascending toggle just triggers a
            // re-sort when it turns on.
            bool descending = sortDescending.isOn;

            if (sortByName.isOn)
            {
               satelliteSearchList.SortByProp(tle => tle.tle_line_0, descending);
            }
            else if (sortByID.isOn)
            {
               satelliteSearchList.SortByProp(tle => tle.norad_cat_id, descending);
            }
         }
      }

      /// <summary>
      /// Setting isOn raises onValueChanged for each toggle whose value changes, so FilterCatalogue
      /// can run up to four times.
      /// </summary>
      void ToggleAllTypeFilters(bool isOn = true)
      {
         filterPayload.isOn = isOn;
         filterRocketBody.isOn = isOn;
         filterDebris.isOn = isOn;
         filterTba.isOn = isOn;
      }

      protected override bool FilterCatalogueCriteria(SatTleResult tle, string query)
      {
         // In ID mode, the NORAD number's text is matched by prefix. In name mode, the query is
         // upper-cased first, so "iss" matches a name starting with "ISS".
         bool nameMatches = searchByID.isOn ? 
            $"{tle.norad_cat_id}".StartsWith(query) :
            tle.tle_line_0.StartsWith(query.ToUpper());

         // The enabled type toggles are OR'd together. A record passes only if its type matches
         // one of them, so with every toggle off nothing passes.
         if (nameMatches)
         {
            if (filterPayload.isOn && IsSameTleType(ApiSatellite.TleType.Payload, tle.object_type))
               return true;

            if (filterRocketBody.isOn && IsSameTleType(ApiSatellite.TleType.RocketBody, tle.object_type))
               return true;

            if (filterDebris.isOn && IsSameTleType(ApiSatellite.TleType.Debris, tle.object_type))
               return true;

            if (filterTba.isOn && IsSameTleType(ApiSatellite.TleType.Tba, tle.object_type))
               return true;
         }

         return false;
      }

      bool IsSameTleType(ApiSatellite.TleType type1, string type2)
      {
         return ApiSatellite.IsSameTleType(type1, type2);
      }

      /// <summary>
      /// The toggles mean "show", while SatData stores "hide", so their values are inverted.
      /// </summary>
      protected override void Create()
      {
         satelliteToAdd.model = modelSelection.GetSelected();
         satelliteToAdd.hideOrbitLine = !showOrbitLine.isOn;
         satelliteToAdd.hideName = !showName.isOn;
         manager.Load(satelliteToAdd);
      }
   }
}
