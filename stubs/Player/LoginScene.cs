// The Unity player's part (a stand-in): scene 1, the login screen, built in code.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Build index 1: the login (user, password, remember me, quick login with the saved token), the server reachability icon,
    /// patch notes from the API server, the registration link, the scene selection (Solar System, Satellite Creator), the loading
    /// spinners and the quit panel that Escape shows.
    /// </summary>
    public static class LoginScene
    {
        public static void Build()
        {
            GameObject canvas = SceneBuilder.Root("Canvas", typeof(Canvas));

            var login = SceneBuilder.Child<ApiSplashScreen>(canvas, "Login");
            GameObject group = SceneBuilder.Child(login.gameObject, "LoginGroup");
            SceneBuilder.Child<InputField>(group, "UserField");
            SceneBuilder.Child<InputField>(group, "PassField").contentType = InputField.ContentType.Password;
            SceneBuilder.Label(SceneBuilder.Child(group, "saveToggle", typeof(Toggle)), "Label", "Remember me");
            login.EVRAFENSimpleButton = SceneBuilder.Button(group, "LoginButton", "Log in");
            SceneBuilder.Child<Text>(group, "LoginOutputMessage");
            SceneBuilder.Rows(group);
            GameObject quick = SceneBuilder.Child(login.gameObject, "QuickLogin");
            SceneBuilder.Child<Text>(quick, "quickLoginText");
            SceneBuilder.Button(quick, "QuickLoginButton", "Log in").onClick.AddPersistentListener(login.ApiLogin);
            SceneBuilder.Button(quick, "ForgetMe", "Not you?").onClick.AddPersistentListener(login.ForgetMe);

            var status = SceneBuilder.Child<PrivedexConnectionTest>(canvas, "ServerStatus");
            status.gameObject.AddComponent<Text>();
            SceneBuilder.Label(SceneBuilder.Child(status.gameObject, "Icon", typeof(Image)), "Unreachable", "\u2715");
            status.privedexGood = "EVRAFEN server reachable";
            status.privedexBad = "EVRAFEN server unreachable";
            SceneBuilder.Set(status, "urlToTest", "/");

            var patch = SceneBuilder.Child<LoginPatch>(canvas, "PatchNotes");
            patch.patchNotesURL = ApiHandler.GetBaseURL() + "/PatchNotes.txt";

            var registration = SceneBuilder.Child<RegistrationURL>(canvas, "Registration");
            SceneBuilder.Button(registration.gameObject, "RegisterButton", "Register").onClick.AddPersistentListener(registration.urlLinkOrWeb);

            var selection = SceneBuilder.Child<LoginSceneSelection>(canvas, "SceneSelection");
            SceneBuilder.Button(selection.gameObject, "SolarSystem", "Solar System");
            SceneBuilder.Button(selection.gameObject, "SatelliteCreator", "Satellite Creator");
            login.SceneSelection = selection.gameObject;
            login.loadingwheel = SceneBuilder.Child(canvas, "LoadingWheel", typeof(Image), typeof(LoadingCircle)).GetComponent<Image>();
            login.mainloadingwheel = SceneBuilder.Child(canvas, "ThinkingWheel", typeof(Image), typeof(ThinkingCircle)).GetComponent<Image>();
            SceneBuilder.Child(canvas, "Patcher", typeof(LaunchPatcher));

            GameObject quit = SceneBuilder.Child(canvas, "Quit", typeof(SplashQuit));
            var panel = SceneBuilder.Child<QuitFunction>(quit, "QuitPanel");
            SceneBuilder.Label(panel.gameObject, "Question", "Quit EVRAFEN?");
            SceneBuilder.Button(panel.gameObject, "Yes", "Quit").onClick.AddPersistentListener(panel.CloseApp);
            SceneBuilder.Button(panel.gameObject, "No", "Cancel").onClick.AddPersistentListener(() => panel.gameObject.SetActive(false));
            panel.gameObject.SetActive(false);

            // The launcher's ISS, a blank placeholder whose solar panels turn slowly
            GameObject iss = SceneBuilder.Root("ISS");
            SceneBuilder.Child(iss, "SolarPanels", typeof(MeshFilter), typeof(MeshRenderer), typeof(ISSPanelRotator));

            // Tab moves from the selected field to the next one (right, else below)
            SceneBuilder.Root("EventSystem", typeof(EventSystem), typeof(InputNavigator));
            SceneBuilder.Activate();
        }
    }
}
