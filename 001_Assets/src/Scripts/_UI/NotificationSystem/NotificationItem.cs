using System;

/// <summary>
/// The data of one notification: what it says, how severe it is, what it concerns, when it came and whether it was read.
/// Shown by a NotificationItemUI in the NotificationWindow, and as a toast.
/// </summary>
public class NotificationItem
{
    public enum NotificationSeverity
    {
        Info,
        Caution,
        Serious,
        Critical
    }

    public enum NotificationType
    {
        General,
        Satellite,
        GroundStation,
        System
    }

    public enum NotificationReadStatus
    {
        Unread,
        Read
    }

    public string Title { get; private set; }
    public string Message { get; private set; }
    public NotificationSeverity Severity { get; private set; }
    public NotificationType Type { get; private set; }
    public NotificationReadStatus ReadStatus { get; set; }

    /// <summary>
    /// Run when the notification is clicked; may be null.
    /// </summary>
    public Action Action { get; private set; }
    public DateTime TimeRetrieved { get; private set; }

    /// <summary>
    /// A persistent notification's toast stays until it is dismissed.
    /// </summary>
    public bool IsPersistent { get; private set; }

    /// <summary>
    /// Fills in a new, unread notification.
    /// </summary>
    public void Setup(string title, string message, NotificationSeverity severity, NotificationType type, Action action, DateTime timeRetrieved, bool isPersistent)
    {
        Title = title;
        Message = message;
        Severity = severity;
        Type = type;
        Action = action;
        TimeRetrieved = timeRetrieved;
        IsPersistent = isPersistent;
        ReadStatus = NotificationReadStatus.Unread;
    }
}
