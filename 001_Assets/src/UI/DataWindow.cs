/*
 * Shows a window with a title, a data heading and an editable text field. Awake hooks the close
 * button to CloseWindow, Init fills both titles and optionally the text, and CloseWindow empties
 * the text and hides the object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DataWindow : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI windowTitle;
    [SerializeField]
    private TextMeshProUGUI dataTitle;
    [SerializeField]
    private TMP_InputField dataText;
    public Button CloseButton;

    private void Awake()
    {
        CloseButton.onClick.AddListener(CloseWindow);
    }

    public void Init(string windowTitle, string dataTitle, string data = null)
    {
        SetWindowTitle(windowTitle);
        SetDataTitle(dataTitle);
        // A null data argument keeps whatever text the field already holds, which is empty after a
        // close.
        if (data != null)
        {
            SetData(data);
        }
    }
    public void SetWindowTitle(string title)
    {
        this.windowTitle.text = title;
    }

    public void SetDataTitle(string title)
    {
        this.dataTitle.text = title;
    }

    public void SetData(string data)
    {
        this.dataText.text = data;
    }

    public void CloseWindow()
    {
        this.dataText.text = "";
        base.gameObject.SetActive(false);
    }
}
