/*
 * Shows a message with either a Cancel/Accept pair or a single Close button. Init picks the
 * visible control group, sets both texts and sizes the window. The three Set methods attach button
 * handlers that run the caller's action and then close, which raises onClosed and destroys the
 * dialog's GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConfirmationDialog : MonoBehaviour
{
    /// <summary>
    /// Raised from CloseWindow just before the GameObject is destroyed, whichever button closed the
    /// dialog.
    /// </summary>
    public event UnityAction onClosed;

    public enum ConfirmationDialogType
    {
        CancelAccept,
        Close
    }
    public enum ConfirmationWindowSizeNames
    {
        Small, Medium
    }
    [SerializeField]
    private RectTransform window;
    [SerializeField]
    private Text message;
    [SerializeField]
    private Text acceptButtonMessage;

    [SerializeField]
    private GameObject controlsClose;
    [SerializeField]
    private GameObject controlsCancelAccept;

    [SerializeField]
    private Button closeBtn;
    [SerializeField]
    private Button cancelBtn;
    [SerializeField]
    private Button acceptBtn;
    private readonly Hashtable windowSizes = new Hashtable();

    public void Init(ConfirmationDialogType type = ConfirmationDialogType.CancelAccept, string userMessage = "", string acceptMessage = "Accept", ConfirmationWindowSizeNames size = ConfirmationWindowSizeNames.Small)
    {
        SetConfirmationDialogType(type);
        message.text = userMessage;
        acceptButtonMessage.text = acceptMessage;

        // Hashtable.Add throws on a key already present, so Init can run only once per instance.
        this.windowSizes.Add(nameof(ConfirmationWindowSizeNames.Small), new Vector2(300, 130));
        this.windowSizes.Add(nameof(ConfirmationWindowSizeNames.Medium), new Vector2(450, 200));

        // The enum name doubles as the key, e.g. Medium gives "Medium" and a 450 by 200 size.
        window.sizeDelta = (Vector2)this.windowSizes[size.ToString()];
    }

    public void SetAcceptFunction(UnityAction acceptFunction)
    {
        // Each call adds another listener rather than replacing one, so repeated calls run every
        // supplied action, each before the dialog closes.
        acceptBtn.onClick.AddListener(() =>
        {
            acceptFunction?.Invoke();
            CloseWindow();
        });
    }

    public void SetCancelFunction(UnityAction cancelFunction)
    {
        cancelBtn.onClick.AddListener(() =>
        {
            cancelFunction?.Invoke();
            CloseWindow();
        });
    }
    public void SetCloseFunction(UnityAction closeFunction)
    {
        closeBtn.onClick.AddListener(() =>
        {
            closeFunction?.Invoke();
            CloseWindow();
        });
    }

    private void CloseWindow()
    {
        // onClosed fires before Destroy, which Unity carries out at the end of the current frame.
        this.onClosed?.Invoke();
        Destroy(base.gameObject);
    }

    private void SetConfirmationDialogType(ConfirmationDialogType type)
    {
        // Both groups are hidden first so only the chosen one shows; a type outside the two cases
        // leaves none visible.
        this.controlsCancelAccept.SetActive(false);
        this.controlsClose.SetActive(false);
        switch (type)
        {
            case ConfirmationDialogType.CancelAccept:
                this.controlsCancelAccept.SetActive(true);
                break;
            case ConfirmationDialogType.Close:
                this.controlsClose.SetActive(true);
                break;
        }
    }
}
