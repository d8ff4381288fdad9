/*
 * Shows a modal prompt in one of two forms: a confirm/cancel choice or a notice with only a close
 * button. The title and description texts are filled in, button listeners are attached, and then
 * the object is activated. Confirm and cancel each run the caller's callback and then hide the
 * dialog through Close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SceneManagement
{
    internal class SceneManagerConfirmation : MonoBehaviour
    {
        [SerializeField] private GameObject confirmationDialogue;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI actionDescription;
        [SerializeField] private Button confirm;
        [SerializeField] private TextMeshProUGUI confirmButtonText;
        [SerializeField] private Button cancel;
        [SerializeField] private Button closeBtn;

        internal delegate void OnConfirm();
        internal delegate void OnCancel();

        /// <summary>
        /// Swaps the close button for the confirm/cancel pair. The confirm label falls back to
        /// "Confirm" when no text is passed.
        /// </summary>
        internal void PromptConfirmation(string action, string description, OnConfirm onConfirm, OnCancel onCancel = null, string confirmText = "Confirm")
        {
            confirm.gameObject.SetActive(true);
            cancel.gameObject.SetActive(true);
            closeBtn.gameObject.SetActive(false);

            title.text = action;
            actionDescription.text = description;
            confirmButtonText.text = confirmText;

            SetCallbacks(onConfirm, onCancel);

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Close-only variant, so no callbacks are attached.
        /// </summary>
        internal void PromptClose(string action, string description)
        {
            confirm.gameObject.SetActive(false);
            cancel.gameObject.SetActive(false);
            closeBtn.gameObject.SetActive(true);

            closeBtn.onClick.AddListener(() => Close());

            title.text = action;
            actionDescription.text = description;

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Works inverted: AllowInteraction(false) activates this object and deactivates
        /// confirmationDialogue.
        /// </summary>
        internal void AllowInteraction(bool canInteract)
        {
            gameObject.SetActive(!canInteract);
            confirmationDialogue.SetActive(canInteract);
        }

        /// <summary>
        /// The parameters shadow the button fields, so `this.` selects the buttons.
        /// </summary>
        private void SetCallbacks(OnConfirm confirm, OnCancel cancel)
        {
            this.confirm.onClick.AddListener(() =>
            {
                // onConfirm is called without a null check, so callers must pass a delegate.
                confirm();
                Close();
            });

            this.cancel.onClick.AddListener(() =>
            {
                // onCancel is optional in PromptConfirmation, so it may be null here.
                cancel?.Invoke();
                Close();
            });
        }

        private void Close()
        {
            // Clearing these listeners stops the next prompt from also running this prompt's
            // callbacks.
            confirm.onClick.RemoveAllListeners();
            cancel.onClick.RemoveAllListeners();

            gameObject.SetActive(false);
        }
    }
}
