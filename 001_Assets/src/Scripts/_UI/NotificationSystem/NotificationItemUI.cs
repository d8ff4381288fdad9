using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class NotificationItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Notification Elements")]
    [SerializeField] private Button button = null;
    [SerializeField] private Image icon = null;
    [SerializeField] private Image severityIcon = null;
    [SerializeField] private GameObject readStatusIcon = null;
    [SerializeField] private TextMeshProUGUI title = null;
    [SerializeField] private TextMeshProUGUI message = null;
    [SerializeField] private TextMeshProUGUI severityReadout = null;
    [SerializeField] private TextMeshProUGUI timeOffset = null;
    [SerializeField] private Image blinkHighlight = null;
    [SerializeField] private SimpleTween blinkTween = null;

    [Header("Notification Class Sprites")]
    [Tooltip("Astro UXDS Status Symbol - Normal")]
    [SerializeField] private Sprite normalNotificationSprite = null;
    [Tooltip("Astro UXDS Status Symbol - Caution")]
    [SerializeField] private Sprite cautionNotificationSprite = null;
    [Tooltip("Astro UXDS Status Symbol - Serious")]
    [SerializeField] private Sprite seriousNotificationSprite = null;
    [Tooltip("Astro UXDS Status Symbol - Critical")]
    [SerializeField] private Sprite criticalNotificationSprite = null;

    [Header("Notification Type Sprites")]
    [Tooltip("Notifications regarding satellites.")]
    [SerializeField] private Sprite satellite = null;
    [Tooltip("Notifications regarding ground stations.")]
    [SerializeField] private Sprite groundStation = null;
    [Tooltip("A system (application) notification.")]
    [SerializeField] private Sprite system = null;
    [Tooltip("A general notification.")]
    [SerializeField] private Sprite general = null;

    public event Action OnClick;
    public NotificationItem notificationItem;

    private readonly Color defaultBackgroundColor = new Color32(162, 162, 162, 255);
    private readonly Color infoBaseColor = new Color32(86, 240, 0, 255);
    private readonly Color cautionBaseColor = new Color32(252, 232, 58, 255);
    private readonly Color seriousBaseColor = new Color32(255, 179, 2, 255);
    private readonly Color criticalBaseColor = new Color32(255, 56, 56, 255);

    private const float popupFullNotificationDelay = 0.5f;
    private float hoverTime = 0.0f;
    private const float blinkDuration = 0.5f;
    private bool isInitialised = false;

    private void Update()
    {
        UpdateTimeOffset();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (message.isTextTruncated)
        {
            StartCoroutine(DelayedShowPopup());
        }
    }

    private IEnumerator DelayedShowPopup()
    {
        hoverTime = 0.0f;

        while (hoverTime < popupFullNotificationDelay)
        {
            hoverTime += Time.deltaTime;
            yield return null;
        }

        NotificationWindow.Instance.ToggleFullNotificationWindow(true, this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        NotificationWindow.Instance.ToggleFullNotificationWindow(false);
    }

    public virtual void Setup(NotificationItem item)
    {
        // This has to be in here for now - since Display can be called on its own in another script (prior to the first OnEnable)
        if (!isInitialised)
        {
            blinkTween.SetupTween(SimpleTween.ValueType.Float, SimpleTween.TweenEasing.Smooth, blinkDuration, 1, 0);
            blinkTween.onFloatValueChanged.AddListener((value) =>
            {
                Color color = blinkHighlight.color;
                color.a = value;
                blinkHighlight.color = color;
            });

            isInitialised = true;
        }

        notificationItem = item;

        title.text = notificationItem.Title;
        message.text = notificationItem.Message;

        severityReadout.text = notificationItem.Severity.ToString().ToUpperInvariant();

        switch (notificationItem.Type)
        {
            case NotificationItem.NotificationType.Satellite:
                icon.sprite = satellite;
                break;
            case NotificationItem.NotificationType.GroundStation:
                icon.sprite = groundStation;
                break;
            case NotificationItem.NotificationType.System:
                icon.sprite = system;
                break;
            default:
                icon.sprite = general;
                break;
        }

        SetAppearanceBasedOnSeverity(notificationItem.Severity);
        SetUIToRead(notificationItem.ReadStatus == NotificationItem.NotificationReadStatus.Read);

        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            // Set the read status first, then preform super-specific actions.
            if (GetReadStatus() == NotificationItem.NotificationReadStatus.Unread)
            {
                SetReadStatus(NotificationItem.NotificationReadStatus.Read);
            }

            OnClick?.Invoke();
            notificationItem.Action?.Invoke();
        });

        OnClick = () =>
        {
            SetUIToRead(notificationItem.ReadStatus == NotificationItem.NotificationReadStatus.Read);
        };
    }

    public void SetupForToast(NotificationItem notificationData, Action onClick = null)
    {
        Setup(notificationData);

        message.fontStyle = timeOffset.fontStyle = FontStyles.Normal;
        title.fontStyle = FontStyles.Bold;

        // We do it this way since we still want to have the title toggling if read/unread.
        OnClick = onClick;
    }

    public void Display()
    {
        blinkTween.SetToStart();
        blinkTween.StartTween();
    }

    public void SetUIToRead(bool isRead)
    {
        readStatusIcon.SetActive(!isRead);
        message.fontStyle = title.fontStyle = timeOffset.fontStyle = isRead ? FontStyles.Normal : FontStyles.Bold;
    }

    public void SetReadStatus(NotificationItem.NotificationReadStatus readStatus)
    {
        notificationItem.ReadStatus = readStatus;
    }

    public NotificationItem.NotificationReadStatus GetReadStatus()
    {
        return notificationItem.ReadStatus;
    }

    private void SetAppearanceBasedOnSeverity(NotificationItem.NotificationSeverity severity)
    {
        var colors = button.colors;
        severityIcon.transform.localRotation = Quaternion.identity;
        severityIcon.transform.localScale = Vector3.one;

        switch(severity)
        {
            case NotificationItem.NotificationSeverity.Critical:
                severityIcon.color = Color.white;
                severityIcon.sprite = criticalNotificationSprite;
                severityIcon.transform.localEulerAngles = new Vector3(0, 0, 270);
                severityIcon.transform.localScale *= 1.1f;
                colors.normalColor = criticalBaseColor;
                break;
            case NotificationItem.NotificationSeverity.Serious:
                severityIcon.color = Color.white;
                severityIcon.sprite = seriousNotificationSprite;
                severityIcon.transform.localEulerAngles = new Vector3(0, 0, 45);
                colors.normalColor = seriousBaseColor;
                break;
            case NotificationItem.NotificationSeverity.Caution:
                severityIcon.color = cautionBaseColor;
                severityIcon.sprite = cautionNotificationSprite;
                severityIcon.transform.localScale *= 1.1f;
                colors.normalColor = defaultBackgroundColor;
                break;
            // Informational is the default
            case NotificationItem.NotificationSeverity.Info:
            default:
                severityIcon.color = infoBaseColor;
                severityIcon.sprite = normalNotificationSprite;
                colors.normalColor = defaultBackgroundColor;
                break;
        }

        colors.highlightedColor = colors.normalColor * new Color(0.6f, 0.6f, 0.6f);
        colors.pressedColor = colors.normalColor * new Color(0.5f, 0.5f, 0.5f);
        colors.normalColor = colors.normalColor * new Color(0.55f, 0.55f, 0.55f);
        button.colors = colors;
    }

    private void UpdateTimeOffset()
    {
        var offset = JulianDate.Instance.UTCtimeLive().Subtract(notificationItem.TimeRetrieved);
        string output = "";

        if (offset.Days > 0)
        {
            output += $"{offset.Days} day(s), {offset.Hours} hours";
        }
        else if (offset.Hours > 0)
        {
            output += $"{offset.Hours} hour(s), {offset.Minutes} minutes";
        }
        else if (offset.Minutes > 0)
        {
            output += $"{offset.Minutes} minute(s)";
        }
        else
        {
            output += $"{offset.Seconds} seconds";
        }

        timeOffset.text = $"{output} ago";
    }
}
