/*
 * Holds references to the buttons, labels and panels of a macro issuing confirmation window,
 * including fields for an error code and a server response. It has no behaviour of its own, so
 * other code drives these references.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class IssueMacroConfirmationWindow : MonoBehaviour
{
    public Button CancelIssueMacroBtn;
    public Button IssueMacroBtn;
    public Button CloseWindowBtn;
    public Button SelectMacroBtn;
    [SerializeField] private Text selectMacroBtnLabel;
    [SerializeField] private GameObject macroLoadingIcon;

    public Text GroundStationNameText;
    public Text SatelliteNameText;
    public Text LinkTimeText;
    public Text ConfirmationText;
    public Text ConfirmationButtonText;

    public GameObject IssueMacroControlsHolder;
    public GameObject IssueSuccessControlsHolder;
    public GameObject ErrorResponsePanel;
    public Text ErrorCodeText;
    public TMP_InputField ServerResponseText;
}
