/*
 * A button that shows a scene file's name, with its full path in a tooltip. Clicking it turns it
 * green and passes it to the callback, and Deselect restores its original colors.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace SceneManagement
{
    [RequireComponent(typeof(Tooltip))]
    internal class SceneFileButton : Button
    {
        internal string FilePath;

        ColorBlock unselectedColors;
        ColorBlock selectedColors;

        internal void Initialize(string filePath, UnityAction<SceneFileButton> callback)
        {
            // Must run before the listener is added so that unselectedColors keeps the button's
            // starting colors.
            SetColors();

            FilePath = filePath;
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = fileName;
            GetComponent<Tooltip>().toolTipText = $"{fileName} ({FilePath})".Replace("/", "\\");
            onClick.AddListener
                (
                    () =>
                    {
                        colors = selectedColors;
                        callback(this);
                    }
                );
        }

        internal void Deselect()
        {
            colors = unselectedColors;
        }

        void SetColors()
        {
            unselectedColors = colors;
            selectedColors = colors;
            // Highlighted is set to the same green so hovering does not hide the selection.
            selectedColors.normalColor = new Color(0, 0.7f, 0);
            selectedColors.highlightedColor = selectedColors.normalColor;
        }
    }
}
