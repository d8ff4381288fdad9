using System;
using System.Collections.Generic;

[Serializable]
public class SettingsJson {
  public bool ShowAxis;
  public bool ShowEquatorialPlane;
  public bool MarkersVisibleBehindPlanets;
  public bool VerboseDebuggingOfMacroUpdates;
  public bool ShowEarthCloudLayer;
  public bool IsolateSelectedPlanet;
  public bool AlwaysUpdateTLEOnSatelliteLoad;
  public string ToastNotificationLocation;

  // Map of model names to map of SIC Codes to deployment stages.
  public Dictionary<string, Dictionary<string, int>> SavedDeploymentsPerSatCustomModels;
}
