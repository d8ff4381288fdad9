using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN.UIComponents
{
    /// <summary>
    /// A toggle shown as an icon button, whose tooltip tells what a click does: one text while off, another while on.
    /// </summary>
    [RequireComponent(typeof(Tooltip))]
    public class ToggleButtonIcon : Toggle
    {
        private string tooltipText = "";
        private string tooltipWhenToggledText = "";

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(_ => UpdateTooltip());
        }

        /// <summary>
        /// Sets the tooltip shown while the toggle is off.
        /// </summary>
        public void SetTooltip(string text)
        {
            tooltipText = text;
            UpdateTooltip();
        }

        /// <summary>
        /// Sets the tooltip shown while the toggle is on.
        /// </summary>
        public void SetTooltipWhenToggled(string text)
        {
            tooltipWhenToggledText = text;
            UpdateTooltip();
        }

        private void UpdateTooltip()
        {
            GetComponent<Tooltip>().toolTipText = isOn ? tooltipWhenToggledText : tooltipText;
        }
    }
}
