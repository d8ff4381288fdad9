/*
 * Gives a catalogue button's part name to the workbench, or to the model tool's cursor when the
 * bench already holds something.
 */
using UnityEngine;
using UnityEngine.UI;

public class CatalogueButton : MonoBehaviour
{
    ModelTool Tool;
    Workbench Bench;
    string Name;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => { RetrieveItem(); });
        Tool = ModelTool.Instance;
        Bench = Workbench.Instance;
        // The part name is read from the first child of this button's third child, so the prefab
        // hierarchy must keep that layout.
        Name = transform.GetChild(2).GetChild(0).gameObject.name;
    }

    void RetrieveItem()
    {
        if (Bench.transform.childCount > 0)
        {
            Tool.SetCursorModel(Name);
        }
        else Bench.New(Name);
    }
}
