using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This currently only works with one toast notification at a time.
/// </summary>
[RequireComponent(typeof(RectTransform), typeof(NotificationItemUI), typeof(SimpleTween))]
public class ToastNotification : MonoBehaviour
{
    public enum Locations { TopLeft, TopMiddle, TopRight, BottomLeft, BottomMiddle, BottomRight }

    private readonly struct VectorsForTween
    {
        public VectorsForTween(Vector3 offscreen, Vector3 onscreen)
        {
            Offscreen = offscreen;
            Onscreen = onscreen;
        }

        public Vector3 Offscreen { get; }
        public Vector3 Onscreen { get; }
    }

    [SerializeField] private Button dismissButton = null;

    private NotificationItemUI notificationUI;
    private RectTransform rectTranform;
    private SimpleTween tween;
    [SerializeField] private CanvasGroup canvasGroup;
    private const float alphaWhenVisible = 0.94f;

    // Values because I might want to use these elsewhere?
    public const float normalAnimationDuration = 0.3f;
    public const float fastAnimationDuration = 0.15f;
    public const float temporaryDuration = 5f;

    // Placing this towards the top of the screen, I believe that these values are better than anchoring?
    private const float width = 555;
    private const float height = 150;
    private const int paddingFromCanvasEdge = 8;

    public event Action onAnimateInCompleted;
    public event Action onAnimateOutCompleted;
    public bool isVisible { get; private set; } = false;

    private static Dictionary<Locations, VectorsForTween> screenLocationsVectors = null;
    private bool isInitialised = false;
    private NotificationItem notificationItem;

    public void Setup(NotificationItem notificationData, Action onClick = null)
    {
        if (!isInitialised) // To be overly safe moreso than anything.
        {
            rectTranform = GetComponent<RectTransform>();
            notificationUI = GetComponent<NotificationItemUI>();
            tween = GetComponent<SimpleTween>();
            tween.onTweenForwardFinished.AddListener(AnimateInCompleted);
            tween.onTweenBackwardFinished.AddListener(AnimateOutCompleted);
            tween.onVector3ValueChanged.AddListener(AnimationHandler);
            dismissButton.onClick.AddListener(() => Dismiss());

            if (screenLocationsVectors == null)
            {
                CalculateScreenLocations();
            }

            // Since we pass in the screen locations independently (to other toast notification instances).
            SetScreenLocation(EVRAFENSettings.ToastNotificationLocation);
            isInitialised = true;
        }

        notificationItem = notificationData;

        notificationUI.SetupForToast(notificationData, () =>
        {
            onClick?.Invoke();
            Dismiss();
        });

        onAnimateInCompleted = onAnimateOutCompleted = null;
    }

    private static void CalculateScreenLocations()
    {
        var canvasRect = MainCanvas.Instance.GetComponent<RectTransform>().rect;
        var topPosition = -50;
        var bottomPosition = -canvasRect.height + height + 30; // The +30 is for some padding since the canvas might potentially be bigger than the actual screen.
        var halfWidthPosition = (canvasRect.width - (width)) / 2;

        screenLocationsVectors = new Dictionary<Locations, VectorsForTween>
        {
            { Locations.TopLeft,        new VectorsForTween(new Vector3(-width, topPosition, 0),       new Vector3(paddingFromCanvasEdge, topPosition, 0)) },
            { Locations.TopMiddle,      new VectorsForTween(new Vector3(halfWidthPosition, 075, 0),    new Vector3(halfWidthPosition, topPosition, 0)) },
            { Locations.TopRight,       new VectorsForTween(new Vector3(canvasRect.width, topPosition, 0),   new Vector3(canvasRect.width - width - paddingFromCanvasEdge, topPosition, 0)) },
            { Locations.BottomLeft,     new VectorsForTween(new Vector3(-width, bottomPosition, 0),    new Vector3(paddingFromCanvasEdge, bottomPosition, 0)) },
            { Locations.BottomMiddle,   new VectorsForTween(new Vector3(halfWidthPosition, bottomPosition - 75, 0), new Vector3(halfWidthPosition, bottomPosition, 0)) },
            { Locations.BottomRight,    new VectorsForTween(new Vector3(canvasRect.width, bottomPosition, 0),  new Vector3(canvasRect.width - width - paddingFromCanvasEdge, bottomPosition, 0)) },
        };
    }

    public void SetScreenLocation(Locations location)
    {
        if (tween == null)
        {
            return;
        }

        var endpoints = screenLocationsVectors[location];
        tween.SetupTween(SimpleTween.ValueType.Vector3, SimpleTween.TweenEasing.Smooth, normalAnimationDuration, endpoints.Offscreen, endpoints.Onscreen);

        if (isVisible)
        {
            Display();
        }
        else
        {
            SetPosition(endpoints.Offscreen);
        }
    }

    public void Display(bool isQuick = false)
    {
        gameObject.SetActive(true);
        StopAllCoroutines();
        tween.duration = isQuick ? fastAnimationDuration : normalAnimationDuration;
        AnimateIn();

        if (!notificationItem.IsPersistent)
        {
            StartCoroutine(DelayedDismiss(temporaryDuration));
        }

        notificationUI.Display();
    }

    public void Dismiss(bool isQuick = false)
    {
        if (!isVisible) return;
        canvasGroup.blocksRaycasts = false; // So that it won't be covered by this gameObject with blocks raycasts on.
        tween.duration = isQuick ? fastAnimationDuration : normalAnimationDuration;
        AnimateOut();
    }

    private IEnumerator DelayedDismiss(float delay)
    {
        yield return new WaitForSeconds(delay);
        Dismiss();
    }

    private void AnimateIn()
    {
        isVisible = true;
        tween.SetToStart();
        tween.StartTween();
    }

    private void AnimateInCompleted()
    {
        canvasGroup.blocksRaycasts = true; // So that events don't happen behind from an incomplete animation.
        onAnimateInCompleted?.Invoke();
    }

    private void AnimateOut()
    {
        isVisible = false;
        tween.StartTween(false);
    }

    private void AnimateOutCompleted()
    {
        onAnimateOutCompleted?.Invoke();
        gameObject.SetActive(false);
    }

    private void AnimationHandler(Vector3 position)
    {
        SetPosition(position);
        canvasGroup.alpha = alphaWhenVisible * tween.percentAnimated;
    }

    private void SetPosition(Vector3 position)
    {
        rectTranform.anchoredPosition3D = position;
    }
}
