using UnityEngine;
using TMPro;
using UnityEngine.UI;
using EVRAFEN.Utilities;

namespace EVRAFEN.Build
{
    /// <summary>
    /// Renders a version line into a TMP input field, and a hotkey toggles extra build details and
    /// pointer input on the panel.
    /// </summary>
    public class BuildInfoText : MonoBehaviour
    {
        const string debugTextColour = "white";

        TMP_InputField textbox;

        [SerializeField]
        private BuildInfo buildInfo;

        private bool isDebugInfoVisible;

        void Start()
        {
            // Keeps the parent panel alive across scene loads, which Unity applies only to root
            // objects.
            DontDestroyOnLoad(transform.parent.gameObject);
            textbox = gameObject.GetComponent<TMP_InputField>();

            // Each later key press re-renders through ToggleDebugInfo; Start draws the first,
            // collapsed text.
            HotkeyManager.ProgramShowDebugInfoKeyDown += ToggleDebugInfo;

            RenderVersionText();
        }

        private void ToggleDebugInfo()
        {
            isDebugInfoVisible = !isDebugInfoVisible;

            textbox.interactable = isDebugInfoVisible;
            // The field takes clicks only while the details show, since the raycaster is switched
            // with the same flag.
            transform.parent.gameObject.GetComponent<GraphicRaycaster>().enabled = isDebugInfoVisible;

            RenderVersionText();
        }

        private void RenderVersionText()
        {
            var buildMode = "Casual";
            var flag = "";

            // TrimEnd drops the trailing spaces left when flag is empty.
            var output = $"P.I.G.I.™  v{buildInfo.Version}  {buildMode}  {flag}".TrimEnd();

            if (isDebugInfoVisible)
            {
                // The colour tag opens on the first line and closes on the second, so only the two
                // detail lines are coloured and the version line stays last.
                output = StringUtils.Multiline($"<color={debugTextColour}>Build no: {buildInfo.BuildNumber}",
                                               $"Commit: {buildInfo.RepoCommit}</color>",
                                               output);
            }

            textbox.text = output;
        }
    }
}
