// The Unity player's part (a stand-in): scene 0, the splash screen, built in code.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>Build index 0: SplashLoader on the canvas fades the logo (child 4, RawImage) and the black overlay (child 3, Image), then loads scene 1.</summary>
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
            SceneBuilder.Activate();
        }
    }
}
