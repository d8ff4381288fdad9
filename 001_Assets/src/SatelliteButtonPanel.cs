/*
 * Builds one button per satellite model taken from the main canvas's satellite manager and tracks
 * which one was picked. Start derives a default and a green highlighted colour block from the
 * prefab, then PopulateList creates the buttons. A click first resets every button through
 * SetSelected and then paints the clicked one green, so only one stays highlighted.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SatelliteButtonPanel : MonoBehaviour 
{
   
    const string acceptableExtension = ".prefab";
    string directory;

    GameObject[] existingSat;

    public Button blankButtonPrefab;

    /// <summary>
    /// Starts at 0, so the first model counts as selected before any click.
    /// </summary>
    int selectedSatelliteIndex = 0;

    Button[] buttonList;

    ColorBlock defaultCol;

    ColorBlock highlightedCol;

    void Start()
    {
        existingSat = MainCanvas.Instance.SatelliteManager.SatelliteModels;

        defaultCol = blankButtonPrefab.colors;
        highlightedCol = defaultCol;

        highlightedCol.normalColor = new Color(0.0f,0.7f,0.0f,1.0f);
        highlightedCol.highlightedColor = highlightedCol.normalColor;
        highlightedCol.colorMultiplier = 1.0f;

        // Must be sized before PopulateList fills it by index.
        buttonList = new Button[existingSat.Length];

        PopulateList();
    }

    void PopulateList()
    {
        for(int i = 0; i < existingSat.Length; i++) //Pre-defined satellites
        {
            var newButton = Instantiate(blankButtonPrefab, transform).transform;
            // Copied on each pass so every click handler captures its own index rather than the
            // shared loop variable.
            int SatModelIndex = i;
            newButton.GetChild(0).GetComponent<Text>().text = existingSat[i].name; //Set text as the name of the file
            newButton.GetComponent<Button>().onClick.AddListener( () => { SetSelected(SatModelIndex); newButton.GetComponent<Button>().colors = highlightedCol; });
            buttonList[i] = newButton.GetComponent<Button>();
        }
    }

    public void SetSelected(int index)
    {
        for(int i = 0; i < buttonList.Length; i++)
        {
            buttonList[i].colors = defaultCol;
        }
        selectedSatelliteIndex = index;
    }

    public int GetSelected()
    {
        return selectedSatelliteIndex;
    }

    void CustomeAdd() // custom add a satellite
    {    
        
        directory = Application.dataPath + "/Resources/SatellitePrefabs/";


        foreach (string file in Directory.GetFiles(directory))
        {
            FileInfo Info = new FileInfo(file);

            // The comparison ignores case because the file's extension is lowercased first.
            if (acceptableExtension == Info.Extension.ToLower())
            {
                GameObject newButton = Instantiate(blankButtonPrefab, transform).gameObject;
                string fileSubstring = System.IO.Path.GetFileNameWithoutExtension(Info.Name); //Gets the name without the extension
                newButton.transform.GetChild(0).GetComponent<Text>().text = fileSubstring; //Set text as the name of the file
                newButton.GetComponent<Button>().onClick.AddListener( () => { return; });
            }
        }
        
    }

    public GameObject GetSelectedSatellitePrefab()
    {
        // The resource name is the index number itself, so index 2 loads SatellitePrefabs/2.
        return Resources.Load<GameObject>("SatellitePrefabs/" + selectedSatelliteIndex);
    }
}
