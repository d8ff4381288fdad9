/*
 * Maps named actions to Unity key codes and answers per-frame key queries for other components,
 * which reach it through the static Instance set in Awake. Most queries first check that no
 * InputField or TMP_InputField holds UI focus, so typing text does not trigger shortcuts.
 * KeyUpAnytime and the override flag of KeyDown skip that check. Update raises
 * ProgramShowDebugInfoKeyDown on its key even while text is being typed.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HotkeyManager : MonoBehaviour
{
	public static HotkeyManager Instance;

	public enum KeyNames
	{
		MinimapToggleSize,
		CameraFrameObject,
		CameraEnterFreeRoam,
		CameraFastSpeed,
		CameraSlowSpeed,
		CameraRollLeft,
		CameraRollRight,
		CreateMeasurement,
		GroundstationIncreaseAzimuth,
		GroundstationDecreaseAzimuth,
		GroundstationIncreaseElevation,
		GroundstationDecreaseElevation,
		MultiSelectR,
		MultiSelectL,
		TelemetryAddSet,
		TelemetryActivateInputField,
		TelemetryValidate,
		ProgramQuit,
		ProgramShowDebugInfo
	}

	/// <summary>
	/// Holds one binding per KeyNames member, filled in Awake. A member added to the enum without
	/// an Add makes every lookup of it throw KeyNotFoundException, and adding a member twice throws
	/// in Awake.
	/// </summary>
	readonly Dictionary<KeyNames, KeyCode> hotkeys = new Dictionary<KeyNames, KeyCode>();
	private EventSystem eventSystem;

	public static event Action ProgramShowDebugInfoKeyDown;

	#region Unity Events
	void Awake()
	{
		Instance = this;

		hotkeys.Add(KeyNames.MinimapToggleSize, KeyCode.M);
		hotkeys.Add(KeyNames.CameraFrameObject, KeyCode.F);
		hotkeys.Add(KeyNames.CameraEnterFreeRoam, KeyCode.Space);
		hotkeys.Add(KeyNames.CameraFastSpeed, KeyCode.LeftShift);
		hotkeys.Add(KeyNames.CameraSlowSpeed, KeyCode.LeftControl);
		hotkeys.Add(KeyNames.CameraRollLeft, KeyCode.Q);
		hotkeys.Add(KeyNames.CameraRollRight, KeyCode.E);
		hotkeys.Add(KeyNames.CreateMeasurement, KeyCode.R);
		hotkeys.Add(KeyNames.GroundstationIncreaseAzimuth, KeyCode.J);
		hotkeys.Add(KeyNames.GroundstationDecreaseAzimuth, KeyCode.L);
		hotkeys.Add(KeyNames.GroundstationIncreaseElevation, KeyCode.I);
		hotkeys.Add(KeyNames.GroundstationDecreaseElevation, KeyCode.K);
		// MultiSelectL shares LeftShift with CameraFastSpeed, and TelemetryValidate shares Return
		// with TelemetryAddSet, so both names of each pair report the same press.
		hotkeys.Add(KeyNames.MultiSelectL, KeyCode.LeftShift);
		hotkeys.Add(KeyNames.MultiSelectR, KeyCode.RightShift);
		hotkeys.Add(KeyNames.TelemetryAddSet, KeyCode.Return);
		hotkeys.Add(KeyNames.TelemetryActivateInputField, KeyCode.Tab);
		hotkeys.Add(KeyNames.TelemetryValidate, KeyCode.Return);
		hotkeys.Add(KeyNames.ProgramQuit, KeyCode.Escape);
		hotkeys.Add(KeyNames.ProgramShowDebugInfo, KeyCode.Equals);
	}

	private void Start()
	{
		eventSystem = EventSystem.current;
	}

	void Update()
	{
		// Passing the override lets the debug toggle fire even with a text field focused.
		if (KeyDown(KeyNames.ProgramShowDebugInfo, true))
		{
			ProgramShowDebugInfoKeyDown?.Invoke();
		}
	}
	#endregion

	#region Public Functions
	/// <summary>
	/// Detects key press one single time.
	/// </summary>
	/// <param name="keyName">Requested key.</param>
	/// <param name="overrideInputFieldCheck">Checks if selected object is an input field programmatically overriden.</param>
	public bool KeyDown(KeyNames keyName, bool overrideInputFieldCheck = false)
	{
		// Without the override, a press counts only on a frame where Input.anyKeyDown is set and
		// focus is not in a text field. For example, pressing R while typing in a TMP_InputField
		// returns false for CreateMeasurement.
		if (overrideInputFieldCheck == true || (Input.anyKeyDown == true && NoSelectableOrInputFieldSelected() == true))
		{
			if (Input.GetKeyDown(hotkeys[keyName]) == true)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Detects key ready to be let go.
	/// </summary>
	/// <param name="keyName">Requested key.</param>
	public bool KeyUp(KeyNames keyName)
	{
		if (NoSelectableOrInputFieldSelected() == true && Input.GetKeyUp(hotkeys[keyName]) == true)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Detects key ready to be let go no matter what.
	/// </summary>
	/// <param name="keyName">Requested key.</param>
	public bool KeyUpAnytime(KeyNames keyName)
	{
		// Reports the release whether or not a text field has focus.
		if (Input.GetKeyUp(hotkeys[keyName]) == true)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Detects key press at all times.
	/// </summary>
	/// <param name="keyName">Requested key.</param>
	public bool Key(KeyNames keyName)
	{
		// True on every frame the key is held, unlike KeyDown, but still only outside text fields.
		if (NoSelectableOrInputFieldSelected() == true && Input.GetKey(hotkeys[keyName]) == true)
		{
			return true;
		}

		return false;
	}
	#endregion

	#region Private Functions
	/// <summary>
	/// True when nothing is selected or the selection has neither input field type, so a selected
	/// button still yields true. Relies on eventSystem captured in Start.
	/// </summary>
	private bool NoSelectableOrInputFieldSelected()
	{
		return (eventSystem.currentSelectedGameObject == null || (eventSystem.currentSelectedGameObject.GetComponent<InputField>() == null && (eventSystem.currentSelectedGameObject.GetComponent<TMP_InputField>() == null)));
	}
	#endregion
}
