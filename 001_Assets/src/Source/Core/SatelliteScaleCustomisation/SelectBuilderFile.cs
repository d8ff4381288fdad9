/*
 * Rebuilds, each time it is enabled, a vertical list with one button per saved custom satellite
 * file from SatelliteFactory. Each button's label is the file name, and a click passes that file's
 * full path to Workbench.Load.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;
using Text = UnityEngine.UI.Text;

public class SelectBuilderFile : MonoBehaviour
{
    public Transform parentTransform;
    public GameObject fileButtonPrefab;
    Workbench Bench;
    SatelliteFactory Factory;

    private void Awake()
    {
        Bench = Workbench.Instance;
        Factory = SatelliteFactory.Instance;
    }

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Destroy waits until the end of the frame, so childCount stays fixed while this loop
        // runs.
        for (int i = 0; i < parentTransform.childCount; i++)
        {
            Destroy(parentTransform.GetChild(i).gameObject);
        }

        List<FileInfo> allFiles = Factory.GetCustomSatelliteFiles();

        int x = 0;

        for (int i = 0; i < allFiles.Count; i++)
        {
            // The copy gives each click handler its own index instead of the shared loop variable.
            int tempI = i;
            Button newButton = Instantiate(fileButtonPrefab, parentTransform).GetComponent<Button>();
            newButton.transform.GetChild(0).GetComponent<Text>().text = allFiles[i].Name;
            // Each button sits 26 units below the one before it, relative to the prefab's own
            // anchored position.
            newButton.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -26 * x);

            newButton.onClick.AddListener(() => { Bench.Load(allFiles[tempI].FullName); });

            x++;
        }
    }
}
