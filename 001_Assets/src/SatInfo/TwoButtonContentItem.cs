/*
 * A row holding two buttons, left at child 0 and right at child 1, each with its label in its own
 * first child. The four arrays are parallel by button number. Each method rejects any number other
 * than 0 or 1 by logging an error instead of throwing.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SatInfo
{
    internal class TwoButtonContentItem: ContentItem
    {
        private Button[] ContentButtons;
        private Text[] ButtonTexts;
        private Color[] OriginalColors;
        private string[] OriginalTexts;

        protected override void AssignItems()
        {
            ContentButtons = new Button[] { transform.GetChild(0).GetComponent<Button>(), transform.GetChild(1).GetComponent<Button>() };
            ButtonTexts = new Text[] { ContentButtons[0].transform.GetChild(0).GetComponent<Text>(), ContentButtons[1].transform.GetChild(0).GetComponent<Text>() };
            // Captured once at initialisation; CreateEffect restores these after each effect.
            OriginalColors = new Color[] { ContentButtons[0].targetGraphic.color, ContentButtons[1].targetGraphic.color };
            OriginalTexts = new string[] { ButtonTexts[0].text, ButtonTexts[1].text };
        }

        internal void SetAction(int buttonNo, Action buttonAction)
        {
            if(buttonNo < 0 || buttonNo > 1)
            {
                Debug.LogError("buttonNo must be either 0 (left) or 1 (right).");
                return;
            }
            // Adds to the existing listeners; RemoveAllActions clears both buttons.
            ContentButtons[buttonNo].onClick.AddListener(new UnityEngine.Events.UnityAction(() => buttonAction()));
        }

        /// <summary>
        /// Clears every listener on both buttons, including any not added through SetAction.
        /// </summary>
        internal void RemoveAllActions()
        {
            ContentButtons[0].onClick.RemoveAllListeners();
            ContentButtons[1].onClick.RemoveAllListeners();
        }

        internal void MakeInteractable(int buttonNo, bool interactable)
        {
            if (buttonNo < 0 || buttonNo > 1)
            {
                Debug.LogError("buttonNo must be either 0 (left) or 1 (right).");
                return;
            }
            ContentButtons[buttonNo].interactable = interactable;
        }

        /// <summary>
        /// Run as a coroutine; a bad button number logs an error and ends at once. A null colour or
        /// an empty text leaves that part unchanged, and after duration seconds the button gets its
        /// initial colour and text back.
        /// </summary>
        internal IEnumerator CreateEffect(int buttonNo, float duration, Color? effectColor = null, string effectText = null)
        {
            if (buttonNo < 0 || buttonNo > 1)
            {
                Debug.LogError("buttonNo must be either 0 (left) or 1 (right).");
                yield break;
            }
            if (effectColor.HasValue)
            {
                ContentButtons[buttonNo].targetGraphic.color = effectColor.Value;
            }
            if (!string.IsNullOrEmpty(effectText))
            {
                ButtonTexts[buttonNo].text = effectText;
            }
            yield return new WaitForSeconds(duration);
            ContentButtons[buttonNo].targetGraphic.color = OriginalColors[buttonNo];
            ButtonTexts[buttonNo].text = OriginalTexts[buttonNo];
        }
    }
}
