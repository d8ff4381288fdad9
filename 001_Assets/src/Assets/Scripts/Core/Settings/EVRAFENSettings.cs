/*
 * Keeps user settings in static fields and moves them to and from a JSON file at
 * SaveDataPaths.UserSettings through SaveDataHandler. Load applies the file, or writes the current
 * values when nothing is read. CacheSettings reads the file once so LoadFromCache can reapply it
 * later without another read. SaveModelDeployment changes only memory, so Save must run for the
 * change to reach the file.
 */
using System.Collections.Generic;

public static class EVRAFENSettings {
  // This can be used to mock data for testing.
  private static SettingsJson cachedSettings;

  public static bool ShowAxis = true;
  public static bool ShowEquatorialPlane = false;
  public static bool MarkersVisibleBehindPlanets = true;
  public static bool VerboseDebuggingOfMacroUpdates = false;
  public static bool ShowEarthCloudCover = true;
  public static bool IsolateSelectedPlanet = false;
  public static ToastNotification.Locations ToastNotificationLocation =
      ToastNotification.Locations.TopRight;
  public static bool AlwaysUpdateTLEOnSatelliteLoad = true;

  // Map of model names to map of SIC Codes to deployment stages.
  public static Dictionary<string, Dictionary<string, int>>
      SavedDeploymentsPerSatCustomModels = new Dictionary<string, Dictionary<string, int>>();

  public static void Save() {
    SettingsJson settings = new SettingsJson();
    settings.ShowAxis = ShowAxis;
    settings.ShowEquatorialPlane = ShowEquatorialPlane;
    settings.MarkersVisibleBehindPlanets = MarkersVisibleBehindPlanets;
    settings.VerboseDebuggingOfMacroUpdates = VerboseDebuggingOfMacroUpdates;
    settings.ShowEarthCloudLayer = ShowEarthCloudCover;
    settings.IsolateSelectedPlanet = IsolateSelectedPlanet;
    settings.AlwaysUpdateTLEOnSatelliteLoad = AlwaysUpdateTLEOnSatelliteLoad;
    // The enum is stored by name and parsed back case-insensitively in Set.
    settings.ToastNotificationLocation = ToastNotificationLocation.ToString();
    // The live dictionary is passed, not a copy.
    settings.SavedDeploymentsPerSatCustomModels = SavedDeploymentsPerSatCustomModels;

    SaveDataHandler.SaveDataToJson(
        SaveDataPaths.UserSettings,
        settings,
        Newtonsoft.Json.Formatting.Indented);
  }

  public static void Load() {
    var settings = SaveDataHandler.LoadDataFromJson<SettingsJson>(SaveDataPaths.UserSettings);

    // Settings don't exist yet. Create default settings.
    if (settings == null) {
      // Writes the current static values, which are the field initialisers unless something
      // changed them, so that the file exists for the next Load.
      Save();
      return;
    }

    Set(settings);
  }

  private static void Set(SettingsJson settings) {
    ShowAxis = settings.ShowAxis;
    ShowEquatorialPlane = settings.ShowEquatorialPlane;
    MarkersVisibleBehindPlanets = settings.MarkersVisibleBehindPlanets;
    VerboseDebuggingOfMacroUpdates = settings.VerboseDebuggingOfMacroUpdates;
    ShowEarthCloudCover = settings.ShowEarthCloudLayer;
    IsolateSelectedPlanet = settings.IsolateSelectedPlanet;
    AlwaysUpdateTLEOnSatelliteLoad = settings.AlwaysUpdateTLEOnSatelliteLoad;
    // Becomes null if the file has no such map; SaveModelDeployment recreates the dictionary in
    // that case.
    SavedDeploymentsPerSatCustomModels = settings.SavedDeploymentsPerSatCustomModels;

    ToastNotification.Locations location;
    // An unrecognised or missing name fails the parse, and the previous location is kept.
    if (System.Enum.TryParse(
        settings.ToastNotificationLocation,
        true,
        out location)) {
      ToastNotificationLocation = location;
    }
  }

  public static void CacheSettings() {
    cachedSettings =
        SaveDataHandler.LoadDataFromJson<SettingsJson>(SaveDataPaths.UserSettings);
  }

  public static void LoadFromCache() {
    // Does nothing if CacheSettings was never called or read nothing.
    if (cachedSettings != null) {
      Set(cachedSettings);
    }
  }

  public static void SaveModelDeployment(
      string customModelName,
      string satID,
      int deploymentStageIndex) {
    if (SavedDeploymentsPerSatCustomModels == null) {
      SavedDeploymentsPerSatCustomModels =
          new Dictionary<string, Dictionary<string, int>>();
    }

    if (!SavedDeploymentsPerSatCustomModels.ContainsKey(customModelName)) {
      SavedDeploymentsPerSatCustomModels[customModelName] =
          new Dictionary<string, int>();
    }

    // Overwrites any earlier stage stored for the same model and satellite ID.
    SavedDeploymentsPerSatCustomModels[customModelName][satID] =
          deploymentStageIndex;
  }
}
