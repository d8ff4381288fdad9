/*
 * Serializable data for one macro. It holds the macro's identity, its issue and dispatch times,
 * its root commands, the chosen pass with candidate ground stations, the API result, and flags for
 * cancellation, editing and immediate issue.
 */
using Astro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SatMacro
{
    private MacroTemplateContainer macroTemplateContainer;

    public string ID = "";
    /// <summary>
    /// The satellite is not stored separately; it is always read through PassData.
    /// </summary>
    public Satellite Satellite => PassData.Satellite;
    public string Status = "Issued";
    public string IssuedBy = "";
    public DateTime IssuedTime;
    public DateTime DispatchedAtTime;
    /// <summary>
    /// DispatchedAtTime left at default(DateTime) means the macro has not been dispatched; any
    /// other value counts as dispatched.
    /// </summary>
    public bool HasBeenDispatched => DispatchedAtTime != default;
    public DateTime LinkTime;

    public List<SatCommandItem> RootCommandItems = new List<SatCommandItem>();
    public OverPassController.PassData PassData = new();
    public List<GroundStation> PotentialGroundStations = new();
    public DateTime DeltaTime;
    public bool CommandAcceptedByAPI;

    public DateTime LastUpdateTime;
    public SatMacroResult ApiSatReturn;

    /// <summary>
    /// Identifies if this macro has been canceled
    /// </summary>
    public bool Cancelled;

    public string supersedesMacroID = "";
    public DateTime CancelledTime;

    public DateTime UpdatedTime;

    public bool AutoUpdate = false;

    public bool IsEditingMacro;

    public bool IssueImmediately;
}
