using System.Collections.Generic;
using EVRAFEN.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class ManipulateWindows : MonoBehaviour
{
    //Variables
    public List<GameObject> windowsToClose;
    public List<GameObject> windowsToOpen;
    private CameraControl cam;

    // Start is called before the first frame update
    void Start()
    {
        cam = Camera.main.GetComponent<CameraControl>();
    }

    public void CloseAllWindows()
    {
        for (int i = 0; i < windowsToClose.Count; i++)
        {// Loop all windows

            windowsToClose[i].SetActive(false);// Set it as disabled

        }
    }
    public void OpenWindows()
    {
        // The close list goes first, so a window in both lists ends up open.
        CloseAllWindows();
        for (int i = 0; i < windowsToOpen.Count; i++)
        {// Loop all windows

            windowsToOpen[i].SetActive(true);// Set it as enabled

        }
    }
    public void ToggleWindows()
    {
        // Check if windows are opened
        bool allOpen = true;
        // An empty list counts as all open, so toggling then only closes.
        for (int i = 0; i < windowsToOpen.Count; i++)
        {
            if (windowsToOpen[i].activeSelf == false) allOpen = false;
        }

        // This closes the windowsToClose list, not windowsToOpen.
        if (allOpen)
        {
            CloseAllWindows();
        }
        else
        {
            OpenWindows();
        }
    }

    public void EditToggle()
    {
        // Check if windows are opened
        bool anyOpen = false;
        for (int i = 0; i < windowsToOpen.Count; i++)
        {
            if (windowsToOpen[i].activeSelf == true) anyOpen = true;
        }

        if (anyOpen)
        {
            CloseAllWindows();
        }
        else
        {
            // Open stars and bodies edit
            switch (CameraControl.CurrentTarget.gameObject.layer)
            {
                case (int)Layer.Satellite: windowsToOpen[0].SetActive(true); break;
                case (int)Layer.GroundStation: windowsToOpen[1].SetActive(true); break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Adds the content to the scrollview.
    /// </summary>
    /// <param name="scroll"></param>
    /// <param name="prefabElement"></param>
    /// <param name="theText"></param>
    public static GameObject AddToScroll(GameObject scroll, GameObject prefabElement, string theText)
    {
        GameObject aux = Instantiate(prefabElement, scroll.transform);
        // The prefab needs a Toggle with a Text among its children.
        aux.GetComponent<Toggle>().GetComponentInChildren<Text>().text = theText;
        return aux;
    }
}
