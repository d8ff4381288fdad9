/*
 * Logs in through the ApiHandler base when F1 is pressed, using the credentials set on the
 * component, and loads systems when the search list is empty. The refresh button of
 * SystemsAndCommandsWindow also triggers LoadSystems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Astro;

public class TestMacroMakerWindow : ApiHandler
{
    public SystemsAndCommandsSearchList SystemsAndCommandsList;
    public string UserName;
    public string Password;

    private ApiSatellite Api;
    public string satId;
    public List<string> Systems;

    void Awake()
    {
        Api = GetComponent<ApiSatellite>();
    }

    // Start is called before the first frame update
    protected override void Start()
    {
        // Runs the ApiHandler's own Start before the button listener is added.
        base.Start();
        SystemsAndCommandsWindow.Instance.RefreshListButton.onClick.AddListener(LoadSystems);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            StartCoroutine(ApiLoginHandler(UserName, Password));

            // Checked in the same frame the login coroutine starts, so the login may not have
            // finished yet.
            if (SystemsAndCommandsList.totalCount == 0)
            {
                LoadSystems();
            }
        }
    }

    void LoadSystems()
    {
       
    }
}
