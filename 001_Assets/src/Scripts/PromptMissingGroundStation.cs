using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Class that handles implementation of PromptMissingGroundStation
/// This is used to show users tips on how to get setup with ground stations.
/// </summary>
public class PromptMissingGroundStation : MonoBehaviour
{
    [SerializeField]
    private RectTransform window;
    [SerializeField]
    private Text confirmationText;
    [SerializeField]
    private Button noButton, yesButton, xButton, closeButton;
    [Space,SerializeField]
    private RectTransform responsePanel;
    [SerializeField]
    private LayoutElement responsePanelLayout;
    [Space,SerializeField]
    private GameObject errorResponsePanel;
    [SerializeField]
    private Text errorCodeText;
    [Space, SerializeField]
    private TMP_InputField groundStationList;
    [SerializeField]
    private TMP_InputField serverResponseText;

    private const int heightWithResponsePanel = 380;

    private bool hasRetrievedGroundStationData;
}
