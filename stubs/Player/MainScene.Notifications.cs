// The Unity player's part (a stand-in): scene 2's notification window, its toasts and its toolbar, as the scene file holds them.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>NotificationWindow (the HUD's notifications toggle opens it): the unread counter, the two toasts under one holder,
        /// the list with its toolbar ("•••" → clear read), the full-message popup and the item prefab.</summary>
        static void Notifications()
        {
            var window = Window<NotificationWindow>("NotificationWindow", true);
            GameObject go = window.gameObject;
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(go, "unreadCounterHolder", typeof(Image)), "unreadCounter");
            GameObject toasts = SceneBuilder.Child(SceneBuilder.Child(go, "toastNotificationAnchor"), "Toasts");
            NotificationItem(toasts, "temporaryToastNotification", typeof(ToastNotification)).SetActive(false);
            NotificationItem(toasts, "persistentToastNotification", typeof(ToastNotification)).SetActive(false);

            GameObject holder = SceneBuilder.Child(go, "interfaceHolder", typeof(Image));
            var toolbar = SceneBuilder.Child(holder, "toolbarMenu", typeof(HorizontalLayoutGroup), typeof(ToolbarMenu)).GetComponent<ToolbarMenu>();
            ToolbarPrefabs(toolbar);
            SceneBuilder.Child(holder, "contentPanel", typeof(VerticalLayoutGroup));
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(go, "fullNotificationPopup", typeof(Image)), "fullNotificationText");
            SceneBuilder.Set(window, "notificationItemPrefab", NotificationItem(null, "NotificationItem"));
        }

        /// <summary>A notification's view: its button, icons, title, message, severity, age and unread mark, the blinking highlight; a toast's dismiss button.</summary>
        static GameObject NotificationItem(GameObject parent, string name, params System.Type[] components)
        {
            GameObject item = parent == null ? SceneBuilder.Prefab(name, typeof(Image), typeof(NotificationItemUI)) : SceneBuilder.Child(parent, name, typeof(Image), typeof(NotificationItemUI));
            foreach (System.Type component in components)
            {
                item.AddComponent(component);
            }
            SceneBuilder.Child(item, "button", typeof(Image), typeof(Button));
            foreach (string text in new[] { "title", "message", "severityReadout", "timeOffset" })
            {
                SceneBuilder.Child<TextMeshProUGUI>(item, text);
            }
            // The unread mark (an icon in the art; a word here, so that the tree shows it)
            SceneBuilder.Label(item, "readStatusIcon", "Unread");
            GameObject blink = SceneBuilder.Child(item, "blinkHighlight", typeof(Image), typeof(SimpleTween));
            SceneBuilder.Set(item.GetComponent<NotificationItemUI>(), "blinkTween", blink.GetComponent<SimpleTween>());
            if (parent != null)
            {
                // Only the toasts have one
                SceneBuilder.Button(item, "dismissButton", "Dismiss");
            }
            return item;
        }

        /// <summary>The toolbar's prefabs: a menu (button, highlight, drop-down window with its item list), a button item (label child 0),
        /// a toggle item (child 0 the toggle, whose child 1 is the label) and a separator.</summary>
        static void ToolbarPrefabs(ToolbarMenu toolbar)
        {
            GameObject menu = SceneBuilder.Prefab("ToolbarItem", typeof(LayoutElement), typeof(ToolbarItem));
            GameObject button = SceneBuilder.Child(menu, "menuButton", typeof(Image), typeof(Button));
            SceneBuilder.Child<TextMeshProUGUI>(button, "buttonText");
            SceneBuilder.Child(menu, "buttonHighlight", typeof(Image));
            SceneBuilder.Child(SceneBuilder.Child(menu, "window", typeof(Image)), "listHolder", typeof(VerticalLayoutGroup));
            SceneBuilder.Set(toolbar, "ToolbarItemPrefab", menu);

            GameObject item = SceneBuilder.Prefab("ButtonItem", typeof(Image), typeof(Button), typeof(LayoutElement));
            SceneBuilder.Child<TextMeshProUGUI>(item, "Text");
            SceneBuilder.Set(toolbar, "ButtonItemPrefab", item.GetComponent<Button>());
            GameObject toggleItem = SceneBuilder.Prefab("ToggleItem", typeof(Image), typeof(Button), typeof(LayoutElement));
            GameObject toggle = SceneBuilder.Child(toggleItem, "Toggle", typeof(Toggle));
            SceneBuilder.Child(toggle, "Checkmark", typeof(Image));
            SceneBuilder.Child<TextMeshProUGUI>(toggle, "Label");
            SceneBuilder.Set(toolbar, "ToggleItemPrefab", toggleItem.GetComponent<Button>());
            SceneBuilder.Set(toolbar, "SeperatorItemPrefab", SceneBuilder.Prefab("Seperator", typeof(Image), typeof(LayoutElement)));
        }
    }
}
