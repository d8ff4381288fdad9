/*
 * Drives one row of a two-level systems-and-commands list, where the row is either a parent
 * (system) or a child (command). SetType swaps the visible label, holder and button colors to
 * match the row's type. Awake starts the row closed and routes both add buttons to the one OnAdded
 * event. Name must be set before SetLabel copies it into both labels, and Type must be set before
 * SetAlert and HighlightCharacters pick which icon or label to use. In exploded mode, hovering a
 * row selects the matching part and leaving clears it; child rows use ParentName.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using EVRAFEN.Utilities;
using Telemetry = EVRAFEN.Telemetry;

[RequireComponent(typeof(Button))]
public class SystemsAndCommandsButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	#region Fields
	#region Serialized Fields
	[SerializeField] private GameObject ParentHolder;
	[SerializeField] private GameObject ChildHolder;

	[SerializeField] private GameObject parentAlertIcon;
	[SerializeField] private GameObject childAlertIcon;
	[SerializeField] private GameObject ClosedIcon;
	[SerializeField] private GameObject OpenIcon;

	[SerializeField] private TextMeshProUGUI Label;
	[SerializeField] private TextMeshProUGUI IndentLabel;

	[Header("Systems"), SerializeField] private ColorBlock SystemColorBlock;
	[Header("Commands"), SerializeField] private ColorBlock CommandColorBlock;
	#endregion

	#region Components
	public Button UIButton;
	public Button ParentAddBtn;
	public Button ChildAddBtn;
	private string _Name;
	#endregion

	#region Event Handlers
	public UnityEvent OnAdded;
	#endregion

	#region State and Data
	public ItemType Type;
	/// <summary>
	/// Awake immediately overwrites this with Closed, so the Opened initializer only holds before
	/// Awake runs.
	/// </summary>
	private State ButtonState = State.Opened;

	private readonly Color childHighlightColor = new Color(0, 1, 1, 0.3f);
	#endregion
	#endregion

	#region Properties
	public string ParentName { get; set; }
	public string Name
	{
		get => _Name;
		set
		{
			_Name = value;
		}
	}
	#endregion

	#region Classes

	public enum ItemType
	{
		Parent,
		Child
	}

	public enum State
	{
		Closed,
		Opened
	}
	#endregion

	void Awake()
	{
		SetState(State.Closed);
		// Both add buttons raise the same event, so listeners cannot tell which one was pressed.
		ParentAddBtn.onClick.AddListener(() => OnAdded.Invoke());
		ChildAddBtn.onClick.AddListener(() => OnAdded.Invoke());
	}

	public void ToggleAddButton(bool canBeAdded)
	{
		ParentAddBtn.gameObject.SetActive(canBeAdded);
		ChildAddBtn.gameObject.SetActive(canBeAdded);
	}

	public void SetType(ItemType type)
	{
		Type = type;
		// A parent row hides both open and closed icons, while the child branch leaves them in
		// whatever state SetState last set.
		if (Type == ItemType.Parent)
		{
			#region Animation: no size interpolation; just toggle Parent/Child holders
			Label.gameObject.SetActive(true);
			IndentLabel.gameObject.SetActive(false);
			#endregion

			#region Changing Button ColorBlock Animation
			// Reference: https://docs.unity3d.com/ScriptReference/UI.Button-colors.html
			var cb = UIButton.colors;
			// cb starts as a copy of the button's current block, so only these four colors change.
			// The selected color, multiplier and fade duration are kept. The struct must be
			// assigned back for the change to apply.
			cb.normalColor = SystemColorBlock.normalColor;
			cb.highlightedColor = SystemColorBlock.highlightedColor;
			cb.pressedColor = SystemColorBlock.pressedColor;
			cb.disabledColor = SystemColorBlock.disabledColor;
			UIButton.colors = cb;
			#endregion


			// various states
			ParentHolder.SetActive(true);
			ChildHolder.SetActive(false);
			ClosedIcon.SetActive(false);
			OpenIcon.SetActive(false);
		}
		else if (Type == ItemType.Child)
		{
			#region Animation: no size interpolation; just toggle Parent/Child holders
			Label.gameObject.SetActive(false);
			IndentLabel.gameObject.SetActive(true);
			#endregion

			#region Changing Button ColorBlock Animation
			// Reference: https://docs.unity3d.com/ScriptReference/UI.Button-colors.html
			var cb = UIButton.colors;
			cb.normalColor = CommandColorBlock.normalColor;
			cb.highlightedColor = CommandColorBlock.highlightedColor;
			cb.pressedColor = CommandColorBlock.pressedColor;
			cb.disabledColor = CommandColorBlock.disabledColor;
			UIButton.colors = cb;
			#endregion

			// various states
			ParentHolder.SetActive(false);
			ChildHolder.SetActive(true);
		}
	}

	public void SetLabel()
	{
		Label.text = Name;
		IndentLabel.text = Name;
	}

	/// <summary>
	/// Flips between the two states and returns the new one; a Closed row becomes Opened and
	/// returns Opened.
	/// </summary>
	public State ToggleState()
	{
		if (ButtonState == State.Closed)
			SetState(State.Opened);
		else if (ButtonState == State.Opened)
			SetState(State.Closed);
		return ButtonState;
	}

	/// <summary>
	/// At most one alert icon is visible: the icon for the other type is always forced off, and any
	/// non-parent type uses the child icon.
	/// </summary>
	public void SetAlert(bool hasAlert)
	{
		if (Type == ItemType.Parent)
		{
			parentAlertIcon.SetActive(hasAlert);
			childAlertIcon.SetActive(false);
		}
		else
		{
			parentAlertIcon.SetActive(false);
			childAlertIcon.SetActive(hasAlert);
		}
	}

	public void SetState(State state)
	{
		ButtonState = state;
		if (state == State.Closed)
		{
			ClosedIcon.SetActive(true);
			OpenIcon.SetActive(false);
		}
		else if (state == State.Opened)
		{
			ClosedIcon.SetActive(false);
			OpenIcon.SetActive(true);
		}
	}

	/// <summary>
	/// Hides the expand icons and add buttons and clears the alert. A later SetState call makes an
	/// open or closed icon visible again.
	/// </summary>
	public void SetNoChildren()
	{
		#region Alert Icons
		ClosedIcon.SetActive(false);
		OpenIcon.SetActive(false);
		ParentAddBtn.gameObject.SetActive(false);
		ChildAddBtn.gameObject.SetActive(false);
		SetAlert(false);
		#endregion
	}

	public void OnPointerEnter(PointerEventData pointerEventData) 
	{
		if (EvrafenSceneState.ExplodedMode)
		{
			// Parent rows pass the GameObject's own name, not the Name property.
			if (Type == ItemType.Parent)
				EVRAFEN.Singletons.Instance.ExplodedView.SelectPartByName(name);
			else if (Type == ItemType.Child)
				EVRAFEN.Singletons.Instance.ExplodedView.SelectPartByName(ParentName);
		}
	}

	public void OnPointerExit(PointerEventData pointerEventData)
	{
		// fullyExited is false when the pointer only moves onto a child element of this row, so
		// the selection is kept while the pointer is still over the row.
		if (pointerEventData.fullyExited == false) return;

		if (EvrafenSceneState.ExplodedMode)
		{
			if (Type == ItemType.Parent)
				EVRAFEN.Singletons.Instance.ExplodedView.ClearSelectionPartByName(name);
			else if (Type == ItemType.Child)
				EVRAFEN.Singletons.Instance.ExplodedView.ClearSelectionPartByName(ParentName);
		}
	}

	/// <summary>
	/// Parent rows highlight with the label's default color; child rows use childHighlightColor, a
	/// cyan at 0.3 alpha.
	/// </summary>
	internal void HighlightCharacters(bool[] indices)
	{
		if (Type == ItemType.Parent)
			Label.HighlightCharacters(indices, false);
		else
			IndentLabel.HighlightCharacters(indices, childHighlightColor, false);
	}
}
