/*
 * Holds the references for one command row in a satellite macro view: the text fields, a
 * SatCommandItem, three buttons and three DataWindow panels. Each panel reports itself open from
 * its GameObject's active flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OverpassSatMacroText : MonoBehaviour
{
    /// <summary>
    /// Only the window's own active flag is read, so a window inside an inactive parent still
    /// counts as open.
    /// </summary>
    public bool CommandResponsesWindowIsOpen => CommandResponsesWindow.gameObject.activeSelf;
    public bool CommandArgumentWindowIsOpen => CommandArgumentWindow.gameObject.activeSelf;
    public bool CommandDataWindowIsOpen => CommandDataWindow.gameObject.activeSelf;

    [Header("Text Objects")]
    [SerializeField] private TextMeshProUGUI commandText;
    [SerializeField] private TextMeshProUGUI dateTimeText;

    [SerializeField] public SatCommandItem SatCommandItem;

    [SerializeField] private UnityEngine.UI.Button openResponsesButton;
    [SerializeField] private UnityEngine.UI.Button openArgumentsButton;
    [SerializeField] private UnityEngine.UI.Button openDataButton;

    public DataWindow CommandResponsesWindow;
    public DataWindow CommandArgumentWindow;
    public DataWindow CommandDataWindow;

    public bool HasExistingSatCommandItem;

}
