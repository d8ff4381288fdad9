using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Instantiates and populates that UI list of telemetry fields
/// </summary>
public class TelemetryList : MonoBehaviour
{
    public GameObject existingSetPrefab;

    public ScrollRect scroll;

    private List<RectTransform> myExistingSets = new List<RectTransform>();
    private Vector2 originalPosition;

    #region Singleton
    private static TelemetryList _instance;
    public static TelemetryList Instance{
        get
        {
            return _instance;
        }
    }
    private void Awake()
    {
        //singleton setup
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }
    #endregion

    private void Start()
    {
        originalPosition = GetComponent<RectTransform>().anchoredPosition;
        ToggleVisible(false);
    }

    /// <summary>
    /// Fills the proper element with the proper values from the <paramref name="part"/>
    /// </summary>
    /// <param name="part"></param>
    public void Populate(GameObject part)
    {
        ToggleVisible(true);
        for (int i = 0; i < myExistingSets.Count; i++)
        {
            Destroy(myExistingSets[i].gameObject);
        }
        myExistingSets.Clear();
    }

    /// <summary>
    /// Moves the list in/out of view
    /// </summary>
    /// <param name="x"></param>
    public void ToggleVisible(bool x)
    {
        if (x)
        {
            GetComponent<RectTransform>().anchoredPosition = originalPosition;
        }
        else
        {
            GetComponent<RectTransform>().anchoredPosition = new Vector2(50000, 50000);
        }
    }
}
