// The Unity player's part (a stand-in): scene 1, the login screen, built in code.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Build index 1: patch notes from the API server, the registration link, the scene selection (Solar System, Satellite Creator),
    /// the loading spinners and the quit panel that Escape shows.
    /// </summary>
    public static class LoginScene
    {
        public static void Build()
        {
            GameObject canvas = SceneBuilder.Root("Canvas", typeof(Canvas));

            var patch = SceneBuilder.Child<LoginPatch>(canvas, "PatchNotes");
            string api = Environment.GetEnvironmentVariable("EVRAFEN_API_URL");
            if (api != null)
            {
                patch.patchNotesURL = api.TrimEnd('/') + "/PatchNotes.txt";
            }

            var registration = SceneBuilder.Child<RegistrationURL>(canvas, "Registration");
            SceneBuilder.Button(registration.gameObject, "RegisterButton", "Register").onClick.AddPersistentListener(registration.urlLinkOrWeb);

            SceneBuilder.Child<LoginSceneSelection>(canvas, "SceneSelection");
            SceneBuilder.Child(canvas, "LoadingWheel", typeof(Image), typeof(LoadingCircle));
            SceneBuilder.Child(canvas, "ThinkingWheel", typeof(Image), typeof(ThinkingCircle));

            GameObject quit = SceneBuilder.Child(canvas, "Quit", typeof(SplashQuit));
            var panel = SceneBuilder.Child<QuitFunction>(quit, "QuitPanel");
            SceneBuilder.Label(panel.gameObject, "Question", "Quit EVRAFEN?");
            SceneBuilder.Button(panel.gameObject, "Yes", "Quit").onClick.AddPersistentListener(panel.CloseApp);
            SceneBuilder.Button(panel.gameObject, "No", "Cancel").onClick.AddPersistentListener(() => panel.gameObject.SetActive(false));
            panel.gameObject.SetActive(false);

            SceneBuilder.Root("EventSystem", typeof(EventSystem));
            SceneBuilder.Activate();
        }
    }
}
