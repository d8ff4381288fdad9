using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Class for the telemetry wizard
/// </summary>
public class TelemetryWizard : MonoBehaviour
{
    #region Fields and Stuff
    InputField[] myFields = new InputField[4];
    Workbench Bench;
    HotkeyManager Hotkeys;
    #endregion

    void Awake()
    {
        // Child 0 is the title text, so the four input fields are read from children 1 to 4.
        for (int i = 0; i < myFields.Length; i++)
        {myFields[i] = transform.GetChild(i + 1).GetComponent<InputField>();}
        Bench = Workbench.Instance;
    }

    private void Start()
    {
        Hotkeys = HotkeyManager.Instance;
    }

    /// <summary>
    /// Sets the title of the wizard window
    /// </summary>
    /// <param name="title">String to assign to be the title</param>
    /// <param name="partNumber">This part's number - part of the wizard gui</param>
    /// <param name="totalParts">Number of parts to fill values with - part of the wizard gui</param>
    public void SetTitle(string title, int partNumber, int totalParts)
    {
        // An empty title shows the default heading.
        if(title.Length > 0)
        {
            transform.GetChild(0).GetComponent<Text>().text = "Adding to "+title;
        }
        else
        {
            transform.GetChild(0).GetComponent<Text>().text = "Telemetry Wizard";
        }
        // Child 8 shows progress, for example part 2 of 5 as "2/5".
        transform.GetChild(8).GetComponent<Text>().text = partNumber.ToString()+"/"+totalParts.ToString();
    }
    #region Value Methods
    public string MinValue() { return myFields[0].text; }
    public string UnitValue() { return myFields[1].text; }
    public string MaxValue() { return myFields[2].text; }
    public string setNameValue() { return myFields[3].text; }
    public void ClearValues()
    {
        for (int i = 0; i < myFields.Length; i++)
        {
            myFields[i].text = "";
        }
    }
    #endregion

    /// <summary>
    /// Updates for keyboard shortcuts
    /// </summary>
    void Update()
    {
        //activating the next input field goes to the next textbox
        if (Hotkeys.KeyDown(HotkeyManager.KeyNames.TelemetryActivateInputField, false))
        {
            for (int i = 0; i < myFields.Length; i++)
            {
                if (myFields[i].isFocused)
                {
                    // The modulo wraps focus from the last field back to the first, so index 3
                    // moves to index 0.
                    myFields[(i + 1) % myFields.Length].ActivateInputField();
                }
            }
        }
        //validating will either add or skip depending on if any fields are filled out or not
        if (Hotkeys.KeyDown(HotkeyManager.KeyNames.TelemetryValidate, false))
        {
            Validate();
        }
    }
    /// <summary>
    /// Adds the values when all fields are filled out, or skips the part when all are empty
    /// </summary>
    public void Validate()
    {
        int value = 0;
        for (int i = 0; i < myFields.Length; i++)
        {
            if (myFields[i].text == "")
            {
                value--;
            }
            else
            {
                value++;
            }
        }
        // The counter reaches +4 only when every field is filled and -4 only when every field is
        // empty, so a mix such as three filled and one empty (value 2) neither adds nor skips.
        if (value == myFields.Length)
        {
            Bench.WizardAdd();
            myFields[0].ActivateInputField();
        }
        else if (value == -myFields.Length)
        {
            Bench.WizardScan(true);
            myFields[0].ActivateInputField();
        }
    }
}
