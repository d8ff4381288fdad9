/*
 * Builds each file and folder path the app saves to, mostly under Unity's persistentDataPath, plus
 * the user's Documents and Downloads folders.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveDataPaths
{
    private static readonly string PersistentDataPath = Application.persistentDataPath;
    private static readonly string UserProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    private static readonly string UserDatFileName = "user.dat";

    public static readonly string UserDatFile = Path.Combine(PersistentDataPath, UserDatFileName);
    public static readonly string UserSettings = Path.Combine(PersistentDataPath, "settings.json");
    public static readonly string RecentScenes = Path.Combine(PersistentDataPath, "RecentScenes.json");

    /// <summary>
    /// Static initializers run in textual order, so this must stay above the fields built from it.
    /// </summary>
    private static readonly string SaveDataDirectory = Path.Combine(PersistentDataPath, "SaveData");

    /// <summary>
    /// These fields are not readonly, but derived paths such as SavedSceneDefault are computed once
    /// when the type loads, so changing SavedSceneDirectory later does not move SavedSceneDefault.
    /// </summary>
    public static string SavedSceneDirectory = SaveDataDirectory;
    public static string SavedSceneDefault = Path.Combine(SavedSceneDirectory, "Default.json");
    public static readonly string Documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    /// <summary>
    /// Built by appending Downloads to the user profile folder rather than by asking the OS for the
    /// Downloads location.
    /// </summary>
    public static readonly string Downloads = Path.Combine(UserProfilePath, "Downloads");

    public static string AlertLog = Path.Combine(SaveDataDirectory, "Log.json");
    public static string Logs = Path.Combine(PersistentDataPath, "Logs");
    /// <summary>
    /// Relative to a Resources folder and with no extension, as Resources.Load expects.
    /// </summary>
    public static string SatelliteCataloguePrefetched = Path.Combine("DataFiles", "SatelliteCataloguePrefetched");

    private static string SatelliteCatalogueDirectory = Path.Combine(SaveDataDirectory, "Catalogue");
    public static string SatelliteCatalogue = Path.Combine(SatelliteCatalogueDirectory, "Catalogue.json");

    public static string SatelliteFactoryCustomSatellites = Path.Combine(PersistentDataPath, "User_Satellites");
    public static string TelemetryItemsLayoutDirectory = Path.Combine(SaveDataDirectory, "Telemetry_Items_Layout");
    public static string TelemetryItemsLayoutFile = Path.Combine(TelemetryItemsLayoutDirectory, "Telemetry_Items_Layout_Autosave.json");
}
