/*
 * Wraps the TextMeshPro dropdown in the row's second child, so callers can set options, read the
 * chosen index and react to changes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SatInfo
{
    internal class ContentItemWithDropdown : ContentItem
    {
        private TMP_Dropdown dropdown;

        protected override void AssignItems()
        {
            dropdown = transform.GetChild(1).GetComponent<TMP_Dropdown>();
        }

        internal void SetAction(Action<int> dropdownAction)
        {
            // The action receives the newly chosen option index on each change.
            dropdown.onValueChanged.AddListener(value => dropdownAction(value));
        }

        /// <summary>
        /// Zero-based index of the current option.
        /// </summary>
        internal int GetSelectedOption()
        {
            return dropdown.value;
        }

        internal void SetOptions(List<string> options)
        {
            List<TMP_Dropdown.OptionData> stringOptions = new List<TMP_Dropdown.OptionData>();
            foreach(string option in options)
            {
                stringOptions.Add(new TMP_Dropdown.OptionData(option));
            }
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
        }

        internal void MakeInteractable(bool interactable)
        {
            dropdown.interactable = interactable;
        }

        /// <summary>
        /// Resets to index 0 without raising onValueChanged, so actions added by SetAction don't
        /// fire.
        /// </summary>
        internal void ClearOptions()
        {
            dropdown.ClearOptions();
            dropdown.SetValueWithoutNotify(0);
        }
    }
}
