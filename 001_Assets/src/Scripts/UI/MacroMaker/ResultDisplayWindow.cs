/*
 * Shows the result of a server request in a popup. IssueSuccessful writes the message and hides
 * the error panel. IssueFailed writes either the error message or the raw downloaded text, fills
 * in the error code and shows the error panel. The close button hides the layout and clears both
 * texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultDisplayWindow : MonoBehaviour
{
    [SerializeField] private GameObject layout;
    [SerializeField] private Button closeWindowBtn;

    [SerializeField] private GameObject errorResponsePanel;
    [SerializeField] private TextMeshProUGUI errorCodeText;
    [SerializeField] private TMP_InputField serverResponseText;


    private void Awake()
    {
        // The listener is added once in Awake. Closing hides the layout first and then clears the
        // texts, so a reopened window stays blank until an Issue method fills it.
        closeWindowBtn.onClick.AddListener(() =>
        {
            ToggleWindow(false);
            Reset();
        });
    }

    /// <summary>
    /// Toggles this dialog popup window
    /// </summary>
    public void ToggleWindow(bool isVisible)
    {
        layout.SetActive(isVisible);
    }

    public void IssueSuccessful(string message)
    {
        UpdateServerMessage(message);
        // Reset never hides this panel, so a success must hide it here. Otherwise the panel left
        // over from an earlier failure would still show.
        errorResponsePanel.SetActive(false);
    }

    public void IssueFailed(ApiHandler.ErrorInfo errorInfo, bool showRawText = false)
    {
        if (showRawText)
        {
            UpdateServerMessage(errorInfo.RawDownloadedText);
        }
        else
        {
            UpdateServerMessage(errorInfo.ErrorMessage);
        }

        errorCodeText.text = errorInfo.ErrorCode.ToString();
        errorResponsePanel.SetActive(true);
    }

    private void UpdateServerMessage(string message)
    {
        serverResponseText.text = message;
    }

    public void Reset()
    {
        errorCodeText.text = "";
        serverResponseText.text = "";
    }
}
