// The Unity player's part (a stand-in): scene 0, the splash screen, built in code.
using EVRAFEN.Build;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>Build index 0: SplashLoader on the canvas fades the logo (child 4, RawImage) and the black overlay (child 3, Image), then loads scene 1;
    /// the build text stays on through the program.</summary>
    public static class SplashScene
    {
        public static void Build()
        {
            GameObject canvas = SceneBuilder.Root("Canvas", typeof(Canvas), typeof(SplashLoader));
            SceneBuilder.Child<Image>(canvas, "Background").color = Color.black;
            SceneBuilder.Label(canvas, "Title", "EVRAFEN");
            SceneBuilder.Child<Image>(canvas, "ProgressBar");
            SceneBuilder.Child<Image>(canvas, "BlackOverlay").color = Color.black;
            SceneBuilder.Child<RawImage>(canvas, "Logo").color = new Color(1f, 1f, 1f, 0f);

            // The build text on a canvas of its own, which BuildInfoText keeps through the scenes that follow ("=" in the main scene adds build and commit)
            GameObject build = SceneBuilder.Root("BuildInfoCanvas", typeof(Canvas), typeof(GraphicRaycaster));
            build.GetComponent<GraphicRaycaster>().enabled = false;
            var info = new BuildInfo { Version = Application.version, BuildNumber = "1", RepoBranch = "main", RepoCommit = "ad91783" };
            GameObject text = SceneBuilder.Child(build, "BuildInfoText", typeof(TMP_InputField), typeof(BuildInfoText));
            text.GetComponent<TMP_InputField>().interactable = false;
            SceneBuilder.Set(text.GetComponent<BuildInfoText>(), "buildInfo", info);
            SceneBuilder.Activate();
        }
    }
}
