// Stand-in for Unity's TextEditor and GUIUtility as used to copy text: the clipboard is a string the player may show.
namespace UnityEngine
{
    /// <summary>Copy puts the text in GUIUtility.systemCopyBuffer.</summary>
    public class TextEditor
    {
        public string text { get; set; } = "";

        public void SelectAll()
        {
        }

        public void Copy() => GUIUtility.systemCopyBuffer = text;
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard; the player may show it.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
