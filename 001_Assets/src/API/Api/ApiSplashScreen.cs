/*
 * Runs the login screen as a small state machine. Start restores the saved username, refresh token
 * and remember-me flag, then enters STARTUP, which shows the quick-login panel when a token was
 * remembered. The button or the Enter key moves to LOGGING_IN, which starts a token or
 * username/password login coroutine. Update then polls the shared ApiHandler.LoggedIn flag and
 * returnedErrorMessage every frame to decide the next state. After a successful login, build index
 * 2 loads in the background with activation held back until the progress wheel fills, and entering
 * DONE releases it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;


public class ApiSplashScreen : ApiHandler
{
    /// <summary>
    /// ChangeState runs each stage's entry actions once, and Update runs its per-frame checks.
    /// </summary>
    enum LoadState
    {
        STARTUP,
        LOGGING_IN,
        LOGIN_BAD,
        SERVER_SLOW,
        IDLE,
        LOADSCENE,
        LOADMATERIALS,
        DONE
    };



    /// <summary>
    /// Starting at DONE makes the first ChangeState(STARTUP) differ from the current state, so its
    /// entry actions run.
    /// </summary>
    private LoadState state = LoadState.DONE;
    /// <summary>
    /// A single cached one-second wait is reused, so LoadALevel samples progress once per second.
    /// </summary>
    WaitForSeconds waitTime = new WaitForSeconds(1);

    /// <summary>
    /// Assigned by LoadALevel and read when entering DONE, so DONE must only follow a load that has
    /// started.
    /// </summary>
    AsyncOperation async;

    /// <summary>
    /// These are static, so they keep their values across scene loads.
    /// </summary>
    public static string userNInput = "";
    public static bool rememberMe = false;

    /// <summary>
    /// A fraction from 0 to 1 that LoadALevel sets.
    /// </summary>
    float progress = 0;

    public Button EVRAFENSimpleButton;
    public Image loadingwheel;
    public Image mainloadingwheel;
    /// <summary>
    /// Seconds left before a pending login shows as slow; only STARTUP and LOGIN_BAD reset it to
    /// 10, not LOGGING_IN.
    /// </summary>
    float timer = 0;
    public Toggle saveToggle;
    public InputField UserField;
    public InputField PassField;
    public Text quickLoginText;
    bool tokenGood;
    bool isQuickScreenActive;


    public GameObject SceneSelection;
    public GameObject LoginGroup;
    public GameObject QuickLogin;


    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        tokenGood = false;


        // Loading must come before the toggle and STARTUP read rememberMe, userNInput and
        // RefreshToken.
        LoadLoginSettings();
        EVRAFENSettings.Load();

        saveToggle.isOn = rememberMe;
        LoginGroup.SetActive(true);
        QuickLogin.SetActive(false);

        EVRAFENSimpleButton.onClick.AddListener(() => ApiLogin());
        ChangeState(LoadState.STARTUP);
    }


    public void ApiLogin()
    {
        // Ignored once logged in, so repeated presses or Enter keys do not restart a login.
        if (!ApiHandler.LoggedIn)
        {
            LoginGroup.SetActive(true);
            QuickLogin.SetActive(false);
            ChangeState(LoadState.LOGGING_IN);
        }
     
    }

    private void ChangeState(LoadState newState)
    {
        // Re-entering the current state does nothing, so coroutines started on entry run once per
        // change.
        if (newState != state)
        {
            state = newState;

            switch (state)
            {
                case LoadState.STARTUP:
                    loadingwheel.gameObject.SetActive(false);
                    mainloadingwheel.gameObject.SetActive(false);
                    timer = 10f;
                    UserField.text = userNInput;
                    PassField.text = "";
               

                    if (string.IsNullOrEmpty(ApiHandler.RefreshToken))
                    {
                        tokenGood = false;
                        Debug.Log("token null");
                    }
                    else
                        tokenGood = true;

                    // The quick-login panel needs both the remember-me flag and a stored token.
                    if (rememberMe && tokenGood)
                    {
                        LoginGroup.SetActive(false);
                        QuickLogin.SetActive(true);
                        isQuickScreenActive = true;
                        quickLoginText.text = userNInput;
                        
                    }


                    break;
                case LoadState.LOGGING_IN:
                    LoginOutputMessage.text = "Logging In";
                    UserField.interactable = false;
                    PassField.interactable = false;
                    EVRAFENSimpleButton.interactable = false;
                    saveToggle.interactable = false;

                    // The token path needs a stored token, the toggle on and no pending refresh;
                    // otherwise the typed credentials are sent.
                    if (tokenGood && saveToggle.isOn && !ApiHandler.RefreshNeeded)
                    {
                        Debug.Log("Connecting to login server");
                        StartCoroutine(LoginAccessToken());
                    }
                    else
                        StartCoroutine(ApiLoginHandler(UserField.text, PassField.text));

                    break;
                case LoadState.SERVER_SLOW:
                    LoginOutputMessage.text = "Waiting on Server";
                    break;
                case LoadState.LOGIN_BAD:
                    timer = 10f;
                    // Status codes are matched as substrings of the error text: 401 means bad
                    // credentials, 422 an expired authorisation, and anything else is shown as is.
                    if (returnedErrorMessage.Contains("401"))
                    {
                        LoginOutputMessage.text = "Incorrect <color=red>Username & Password</color>";
                        
                    }
                    else if (returnedErrorMessage.Contains("422"))
                    {
                        LoginOutputMessage.text = "Authorisation expired\nPlease login again";

                    }
                    else
                    {
                        LoginOutputMessage.text = returnedErrorMessage;
                    }

                    
                    // Clearing the message matters because otherwise the next LOGGING_IN would see
                    // it in Update and drop straight back into LOGIN_BAD.
                    returnedErrorMessage = null;
                    UserField.interactable = true;
                    PassField.interactable = true;
                    EVRAFENSimpleButton.interactable = true;
                    saveToggle.interactable = true;
                    LoginResult = ErrorCodes.OK;
                    break;
                case LoadState.LOADSCENE:
                    LoginOutputMessage.text = "Loading Media " + (progress).ToString() + "%";
                    UserField.interactable = false;
                    PassField.interactable = false;
                    EVRAFENSimpleButton.interactable = false;
                    loadingwheel.gameObject.SetActive(true);
                    mainloadingwheel.gameObject.SetActive(true);
                    StartCoroutine(LoadALevel(2));


                    break;
                case LoadState.LOADMATERIALS:
                    LoginOutputMessage.text = "Setting up the universe";
                    break;
                case LoadState.DONE:
                    LoginOutputMessage.text = "Launching...";
                    // Lets the scene that was held back activate now that the wheel is full.
                    async.allowSceneActivation = true;
                    break;
                default:
                    break;


            }


           
        }
    }
    /// <summary>
    /// Copies the UI values into the statics first so the saved file matches what the user entered.
    /// </summary>
    private void SaveSettings()
    {
        userNInput = UserField.text;
        rememberMe = saveToggle.isOn;
        SaveLoginSettings();
    }

    /// <summary>
    /// Settings are saved before loading starts, and the new scene is kept inactive until DONE.
    /// </summary>
    private IEnumerator LoadALevel(int levelIndex )
    {
        SaveSettings();

        bool sceneLoadComplete = false;
        //start up loading sense and scene
        async = SceneManager.LoadSceneAsync(levelIndex);
        async.allowSceneActivation = false;
        loadingwheel.gameObject.SetActive(true);

        while (!sceneLoadComplete)
        {
            //Feedback for progress to wheels
            progress = Mathf.Clamp01(async.progress / 0.9f);
            
            loadingwheel.fillAmount = progress;

            // Waiting before the check keeps even an instant load on screen for at least one
            // second.
            yield return waitTime;

            if (loadingwheel.fillAmount >= 1)
            {
                loadingwheel.fillAmount = 1;
                sceneLoadComplete = true;
                StopCoroutine(LoadALevel(levelIndex));
                progress = 0;
                ChangeState(LoadState.DONE);

            }
        }

    }

    /// <summary>
    /// Login coroutines report only through ApiHandler's static LoggedIn and returnedErrorMessage,
    /// so the outcome has to be polled here.
    /// </summary>
    private void Update()
    {
        
        switch (state)
        {
            case LoadState.LOGGING_IN:
            case LoadState.SERVER_SLOW:
                timer -= Time.deltaTime;

                // Success is checked before errors and the timeout, and SERVER_SLOW keeps polling,
                // so a late success still proceeds.
                if (ApiHandler.LoggedIn)
                {
                    // Moving to IDLE first stops this polling before SetScene starts the load.
                    ChangeState(LoadState.IDLE);
                    LoginGroup.SetActive(false);
                    QuickLogin.SetActive(false);
                    SetScene(2);
                }
                else if (returnedErrorMessage != null)
                {
                    ChangeState(LoadState.LOGIN_BAD);
                }
                else if (timer <= 0)
                {

                    ChangeState(LoadState.SERVER_SLOW);
                }
                break;
           

            case LoadState.LOADSCENE:
                // Shown as a whole percentage, for example a fillAmount of 0.456 displays as 46%.
                LoginOutputMessage.text = "Loading Media " +(Math.Round(100 * (loadingwheel.fillAmount))).ToString() + "%";
                break;

            case LoadState.STARTUP:
            case LoadState.LOGIN_BAD:
                break;
            case LoadState.IDLE:
                break;
            default:
                print("Loading has encountered an issue");
                break;
        }

        // Either Enter key starts a login, and the quick-login panel stays up if it was being
        // shown.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (isQuickScreenActive)
            {
                LoginGroup.SetActive(false);
                QuickLogin.SetActive(true);
            }
            ApiLogin();
        }
    }
    /// <summary>
    /// The login group is reactivated here, apparently to keep the status text visible during
    /// loading, and the chosen build index is loaded.
    /// </summary>
    public void SetScene(int Level)
    {//the scene to go to after login
        SceneSelection.SetActive(false);
        LoginGroup.SetActive(true);
        mainloadingwheel.gameObject.SetActive(true);
        StartCoroutine(LoadALevel(Level));
    }

    /// <summary>
    /// Everything remembered is cleared and the empty settings are written, so the next launch
    /// shows the full login form.
    /// </summary>
    public void ForgetMe()
    {
        UserField.text = "";
        PassField.text = "";
        tokenGood = false;
        ApiHandler.RefreshToken = "";
        saveToggle.isOn = false;
        isQuickScreenActive = false;
        rememberMe = false;
        userNInput = "";
        ApiHandler.RefreshToken = "";
        SaveLoginSettings();
        LoginGroup.SetActive(true);
        QuickLogin.SetActive(false);


    }




    void SaveLoginSettings()
    {
        SettingsData settingsData = new SettingsData();
        settingsData.userName = userNInput;
        // The token is stored only when remember-me is on; otherwise an empty string is saved.
        settingsData.refreshToken = rememberMe ? ApiHandler.RefreshToken : "";
        settingsData.rememberMe = rememberMe;

        SaveDataHandler.SaveBinaryData(SaveDataPaths.UserDatFile, settingsData);
    }

    void LoadLoginSettings()
    {
        // Null means nothing was saved, in which case the existing defaults stay in place.
        SettingsData settingsData = SaveDataHandler.LoadBinaryData<SettingsData>(SaveDataPaths.UserDatFile);
        if(settingsData!=null)
        {
            userNInput = settingsData.userName;
            ApiHandler.RefreshToken = settingsData.refreshToken;
            rememberMe = settingsData.rememberMe;
            
        }
    }
}

[Serializable]
public class SettingsData
{
    public string userName;
    public string refreshToken;
    public bool rememberMe;
}
