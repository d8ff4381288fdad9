using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListElementInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Highlight Background
    /// </summary>
    [SerializeField]
    private GameObject HighlightObj;

    /// <summary>
    /// Even background colour
    /// </summary>
    [SerializeField]
    private GameObject BackgroundEven;

    /// <summary>
    /// Odd background colour
    /// </summary>
    [SerializeField]
    private GameObject BackgroundOdd;

    private void Awake()
    {
        HighlightObj.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HighlightObj.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HighlightObj.SetActive(false);
    }

    /// <summary>
    /// Initialise and determine if background for list element is odd/even
    /// </summary>
    public void Init(int index)
    {
        BackgroundEven.SetActive(index % 2 == 0);
        BackgroundOdd.SetActive(index % 2 != 0);
    }
}
