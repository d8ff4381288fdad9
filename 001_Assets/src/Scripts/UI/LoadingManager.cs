using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the loading bar and its message while a long load runs
/// </summary>
public class LoadingManager : MonoBehaviour
{
    public static LoadingManager Instance;

    [SerializeField] private GameObject loadingPanel;
    [SerializeField] private Image progressBar;
    [SerializeField] private Text messageText;

    private void Awake()
    {
        Instance = this;
    }

    public void LoadStart()
    {
        progressBar.fillAmount = 0;
        messageText.text = string.Empty;
        loadingPanel.SetActive(true);
    }

    /// <param name="progress">From 0 to 1</param>
    public void LoadProgress(float progress)
    {
        progressBar.fillAmount = progress;
    }

    public void Message(string message)
    {
        messageText.text = message;
    }

    public void LoadDone()
    {
        loadingPanel.SetActive(false);
    }
}
