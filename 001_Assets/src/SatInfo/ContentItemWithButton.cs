/*
 * A row whose first child is a button. It can attach click actions and briefly recolour or relabel
 * the button, then restore the look captured at initialisation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SatInfo
{
    internal class ContentItemWithButton : ContentItem
    {
        private Button contentButton;
        private Text buttonText;
        private Color originalColor;
        private string originalText;

        /// <summary>
        /// Restores the original look if the item is disabled while an effect is showing.
        /// </summary>
        private void OnDisable()
        {
            RevertButton();
        }

        protected override void AssignItems()
        {
            contentButton = transform.GetChild(0).GetComponent<Button>();
            buttonText = contentButton.transform.GetChild(0).GetComponent<Text>();
            originalColor = contentButton.targetGraphic.color;
            originalText = buttonText.text;
        }

        internal void SetAction(Action buttonAction)
        {
            // Adds to the existing listeners; RemoveAction clears them all.
            contentButton.onClick.AddListener(() => buttonAction());
        }

        internal void RemoveAction()
        {
            contentButton.onClick.RemoveAllListeners();
        }

        internal void MakeInteractable(bool interactable)
        {
            contentButton.interactable = interactable;
        }

        /// <summary>
        /// Run as a coroutine. A null colour or an empty text leaves that part unchanged, and after
        /// duration seconds both colour and text return to their initial values.
        /// </summary>
        internal IEnumerator CreateEffect(float duration, Color? effectColor = null, string effectText = null)
        {
            if(effectColor.HasValue)
            {
                contentButton.targetGraphic.color = effectColor.Value;
            }
            if(!string.IsNullOrEmpty(effectText))
            {
                buttonText.text = effectText;
            }
            yield return new WaitForSeconds(duration);
            RevertButton();
        }

        private void RevertButton()
        {
            contentButton.targetGraphic.color = originalColor;
            buttonText.text = originalText;
        }
    }
}
