using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Newtonsoft.Json;
using EVRAFEN.Utilities;

public class NotificationWindow : MonoBehaviour
{
    [Header("External Objects")]
    [SerializeField] private GameObject unreadCounterHolder = null;
    [SerializeField] private TextMeshProUGUI unreadCounter = null;
    [SerializeField] private Transform toastNotificationAnchor = null;
    [SerializeField] private ToastNotification temporaryToastNotification = null;
    [SerializeField] private ToastNotification persistentToastNotification = null;

    [Header("Internal Objects")]
    [SerializeField] private ToolbarMenu toolbarMenu = null;
    [SerializeField] private GameObject notificationItemPrefab = null;
    [SerializeField] private GameObject interfaceHolder = null;
    [SerializeField] private Transform contentPanel = null;

    [Header("Full Notification Popup")]
    [SerializeField] private Transform fullNotificationPopup = null;
    [SerializeField] private TextMeshProUGUI fullNotificationText = null;

    private readonly List<NotificationItemUI> notificationItemUIs = new List<NotificationItemUI>();
    private int unreadNotificationCount = 0;

    public static NotificationWindow Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        unreadCounterHolder.SetActive(false);
        ToggleFullNotificationWindow(false);
    }

    private void Start()
    {
        ToggleInterface(false);
        UpdateUnreadCount();
        InitToolbar();
        SetToastLocation(EVRAFENSettings.ToastNotificationLocation);
    }

    private void InitToolbar()
    {
        toolbarMenu.Init(27, 20f, 0.25f, false);
        toolbarMenu.AddMenuItem("•••").AddButton("Clear Read Notifications", ClearReadNotifications);
    }

    public void AddItem
    (
        string title,
        NotificationItem.NotificationType notificationType,
        NotificationItem.NotificationSeverity severity,
        string message,
        bool isPersistent = false,
        Action action = null
    )
    {
        var newNotification = new NotificationItem();
        newNotification.Setup(title, message, severity, notificationType, action, JulianDate.Instance.UTCtimeLive(), isPersistent);

        NotificationItemUI uiItem = Instantiate(notificationItemPrefab, contentPanel).GetComponent<NotificationItemUI>();
        uiItem.Setup(newNotification);
        uiItem.transform.SetAsFirstSibling();

        if (interfaceHolder.activeSelf)
        {
            uiItem.Display();
        }

        notificationItemUIs.Add(uiItem);

        if (!interfaceHolder.activeSelf)
        {
            DisplayToastNotification(newNotification, uiItem);
            IncrementUnreadCount();
        }

        Debug.Log($"{title}: {message}");
    }

    public void ToggleInterface(bool isVisible)
    {
        interfaceHolder.SetActive(isVisible);

        if (isVisible)
        {
            temporaryToastNotification.Dismiss(false);
            persistentToastNotification.Dismiss(false);

            // We only set this to false since, once you open the UI, they should be read, and if they aren't, it's in the side menu?
            unreadNotificationCount = 0;
            UpdateUnreadCount();
        }
    }

    /// <summary>
    /// This shouldn't be run by a Notification (UI), instead only via a notification UI from this Notification window (or set properly if run by a notification)
    /// </summary>
    private void IncrementUnreadCount(int increment = 1)
    {
        unreadNotificationCount += increment;
        UpdateUnreadCount();
    }

    private void UpdateUnreadCount()
    {
        unreadNotificationCount = Mathf.Clamp(unreadNotificationCount, 0, 99);
        unreadCounterHolder.SetActive(unreadNotificationCount > 0);
        unreadCounter.text = unreadNotificationCount.ToString();
    }

    public void ToggleFullNotificationWindow(bool isVisible, NotificationItemUI notificationItemUI = null)
    {
        fullNotificationPopup.gameObject.SetActive(isVisible && !string.IsNullOrEmpty(notificationItemUI.notificationItem.Message));

        if (isVisible && notificationItemUI != null)
        {
            fullNotificationText.text = notificationItemUI.notificationItem.Message;

            var newPosition = fullNotificationPopup.transform.position;
            newPosition.y = notificationItemUI.transform.position.y;
            fullNotificationPopup.transform.position = newPosition;
        }
    }

    public void ClearReadNotifications() 
    {
        for (int i = notificationItemUIs.Count - 1; i >= 0; i--)
        {
            var uiItem = notificationItemUIs[i];

            if (uiItem.GetReadStatus() == NotificationItem.NotificationReadStatus.Read)
            {
                notificationItemUIs.Remove(uiItem);
                Destroy(uiItem.gameObject);
            }
        }
    }

    private void DisplayToastNotification(NotificationItem notificationData, NotificationItemUI notificationUI)
    {
        Action onClickToast = null;

        if (notificationUI != null)
        {
            onClickToast = () =>
            {
                notificationUI.SetUIToRead(true);
                IncrementUnreadCount(-1);
            };
        }

        Action displayRoutine = () =>
        {
            var toastNotification = notificationData.IsPersistent ? persistentToastNotification : temporaryToastNotification;
            toastNotification.Setup(notificationData, onClickToast);
            toastNotification.Display();
        };

        // If either are visible, start dismissing and wait afterwards.
        if (temporaryToastNotification.isVisible || (notificationData.IsPersistent && persistentToastNotification.isVisible))
        {
            temporaryToastNotification.Dismiss(true);

            if (notificationData.IsPersistent)
            {
                persistentToastNotification.Dismiss(true);
            }

            StartCoroutine(WaitForToastQuickDismiss(displayRoutine));
            return;
        }

        displayRoutine.Invoke();
    }

    private IEnumerator WaitForToastQuickDismiss(Action delayedAction)
    {
        yield return new WaitForSeconds(ToastNotification.fastAnimationDuration);
        delayedAction.Invoke();
    }

    public void DisplayExampleToastNotification(bool isPersistent = false)
    {
        var notificationData = new NotificationItem();
        notificationData.Setup("An Example " + (isPersistent ? "Persistent " : string.Empty) + "Notification!", "These aren't the notifications you're looking for. Move along.", NotificationItem.NotificationSeverity.Info, NotificationItem.NotificationType.System, null, JulianDate.Instance.UTCtimeLive(), isPersistent);

        DisplayToastNotification(notificationData, null);
    }

    public void SetToastLocation(ToastNotification.Locations location)
    {
        // The bottom always uses the notification canvas group.
        if (location == ToastNotification.Locations.BottomLeft || location == ToastNotification.Locations.BottomMiddle || location == ToastNotification.Locations.BottomRight)
        {
            temporaryToastNotification.transform.parent.SetParent(MainCanvas.Instance.transform, false);
        }
        else
        {
            // Otherwise, it's the parent always.
            temporaryToastNotification.transform.parent.SetParent(toastNotificationAnchor, false);
        }

        temporaryToastNotification.SetScreenLocation(location);
        persistentToastNotification.SetScreenLocation(location);
    }
}
