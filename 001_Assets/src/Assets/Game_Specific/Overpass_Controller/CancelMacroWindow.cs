using UnityEngine;

/// <summary>
/// The window for cancelling an issued macro. Only referenced, by OverpassSatMacroWindow.
/// </summary>
public class CancelMacroWindow : MonoBehaviour
{
}
