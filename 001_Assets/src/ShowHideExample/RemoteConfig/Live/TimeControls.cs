/*
 * Drives a simulated clock held by JulianDate.Instance from UI controls: a play/pause button, a
 * live button, a speed text field, a speed slider, a custom-time window and an optional drag
 * panel. Speed is one float in simulated seconds per real second, and its sign gives the
 * direction. playSpeed records which unit (sec, min, hour or day per second) the text field shows.
 * Each setter changes speed and then calls UpdateSpeed, which sends it to JulianDate unless
 * paused, derives the direction and refreshes the status and speed text. UpdateSliderValue writes
 * speed back onto the slider with its listener detached. Awake publishes Instance; Start then
 * wires listeners and enters live mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LlockhamIndustries;
using System;
using DateTimeSelection;
using UnityEngine.Events;
using EVRAFEN.Utilities;

public class TimeControls : MonoBehaviour
{
    /// <summary>
    /// Set by UpdateStatusText; UpdateDisplayTime shows the offset from live time only while this
    /// is false.
    /// </summary>
    private bool isLiveMode = true;
    private float speed = 1.0f;
    private int speedChange = 2;
    private int maxSpeedLevels = 4;
    private bool triggerSliderCallback = true;
    private enum PlayDirection { PlayForward, PlayBackward };
    /// <summary>
    /// Each unit also owns one quarter of the slider's magnitude range, from seconds up to days.
    /// </summary>
    private enum PlaySpeed { OneSecPerSec, OneMinPerSec, OneHourPerSec, OneDayPerSec };

    /// <summary>
    /// Each Awake overwrites this, so it holds whichever instance woke last.
    /// </summary>
    public static TimeControls Instance;

    [Header("Panels")]
    [SerializeField] GameObject controlPanel;

    [Header("Play Button")]
    [SerializeField] Button playPauseBtn;
    [SerializeField] Image playPauseIcon;

    [Header("Live Mode")]
    [SerializeField] Button setToLiveBtn;
    [SerializeField] TextMeshProUGUI liveStatusText;
    [SerializeField] Image liveStatusBorder;

    [Header("Speed")]
    [SerializeField] TMP_InputField speedMultiplierInputField;
    [SerializeField] TextMeshProUGUI timeText;
    [SerializeField] TextMeshProUGUI timeOffsetText;
    [SerializeField] TextMeshProUGUI roundedTimeText;
    [SerializeField] Slider customSpeedSlider;
    [SerializeField] Button resetSpeedBtn;

    [Header("Custom Time")]
    [SerializeField] Button setCustomTimeBtn;
    [SerializeField] GameObject setCustomTimeWindow;
    [SerializeField] Button acceptCustomTimeBtn;
    [SerializeField] Button cancelCustomTimeBtn;
    [SerializeField] DateTimeSelector dateTimeSelection;


    [Header("Drag Time")]
    [SerializeField] GameObject dragTimePanel;
    /// <summary>
    /// Set by a mouse press inside the drag panel and cleared by any release; positions are
    /// fractions of the panel width.
    /// </summary>
    bool isDragTimeStarted = false;
    float currentDragPosition = 0;
    float oldDragPosition = 0;
    /// <summary>
    /// Reused every frame; GetWorldCorners fills it bottom-left, top-left, top-right, bottom-right,
    /// so [0] and [2] span the panel.
    /// </summary>
    Vector3[] dragPanelCorners = new Vector3[4];

    [Header("Images")]
    [SerializeField] Sprite playSprite;
    [SerializeField] Sprite pauseSprite;

    PlayDirection playDirection;
    PlaySpeed playSpeed;
    bool isPaused;
    bool isCustomSpeed;

    const int secondsPerMinute = 60;
    const int minutesPerHour = 60;
    const int hoursPerDay = 24;
    const int daysPerMonth = 30; //approx value
    const int secondsPerHour = secondsPerMinute * minutesPerHour;
    const int secondsPerDay = secondsPerHour * hoursPerDay;
    /// <summary>
    /// 86400 * 30 = 2,592,000 seconds; this is the speed at the slider's far ends.
    /// </summary>
    const float secondsPerMonth = secondsPerDay * daysPerMonth;

    /// <summary>
    /// DragTime runs each frame only while this is true; it starts false.
    /// </summary>
    bool enableDraggingTime;

    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        controlPanel.SetActive(true);

        playDirection = PlayDirection.PlayForward;
        playSpeed = PlaySpeed.OneSecPerSec;

        playPauseBtn.onClick.AddListener(TogglePause);
        setToLiveBtn.onClick.AddListener(SetToLive);
        speedMultiplierInputField.onEndEdit.AddListener(SetCustomSpeed);
        customSpeedSlider.onValueChanged.AddListener(SetCustomSpeed);
        resetSpeedBtn.onClick.AddListener(ResetSpeed);
        setCustomTimeWindow.SetActive(false);
        setCustomTimeBtn.onClick.AddListener(ShowCustomTimeWindow);
        acceptCustomTimeBtn.onClick.AddListener(AcceptCustomTime);
        cancelCustomTimeBtn.onClick.AddListener(CancelCustomTime);

        UpdateSpeed();
        UpdateSliderValue();

        SetToLive();
        UpdateStatusText();
    }
    void Update()
    {
        // The clock text is not refreshed while paused, so it shows the time at the moment of
        // pausing.
        if (!isPaused) UpdateDisplayTime();
        if (enableDraggingTime) DragTime();
    }
    void DragTime()
    {
        RectTransform rectTrans = dragTimePanel.GetComponent<RectTransform>();
        rectTrans.GetWorldCorners(dragPanelCorners);
        Rect rect = new Rect(dragPanelCorners[0], dragPanelCorners[2] - dragPanelCorners[0]);
        Vector2 imageSize = Vector2.zero;
        imageSize.x = rectTrans.rect.width;
        imageSize.y = rectTrans.rect.height;

        bool hesitate = true;
        Vector2 positionOnImage = new Vector2(0, 0);
        Vector2 screenPosition = new Vector2(0, 0);

        // Releasing the button anywhere, even outside the panel, ends the drag.
        if (Input.GetMouseButtonUp(0)) isDragTimeStarted = false;

        if (rect.Contains(Input.mousePosition))
        {
            if (hesitate == false)
            {
                hesitate = true;
            }

            bool firstCall = false;

            if (Input.GetMouseButtonDown(0))
            {
                isDragTimeStarted = true;
                firstCall = true;
                UpdateStatusText();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                isDragTimeStarted = false;
                UpdateStatusText();
            }
            if (isDragTimeStarted)
            {
                screenPosition.x = Input.mousePosition.x - dragPanelCorners[0].x;
                screenPosition.y = Input.mousePosition.y - dragPanelCorners[0].y;
                // 0 at the panel's left edge and 1 at its right edge.
                positionOnImage.x = screenPosition.x / (dragPanelCorners[2].x - dragPanelCorners[0].x);
                positionOnImage.y = screenPosition.y / (dragPanelCorners[2].y - dragPanelCorners[0].y);
                currentDragPosition = positionOnImage.x;
                if (firstCall)
                {
                    // On the press frame, old and current are made equal so that time does not
                    // jump.
                    oldDragPosition = currentDragPosition;
                    firstCall = false;
                }

                if (currentDragPosition != oldDragPosition)
                {
                    // Dragging right moves time backward. Example: with 3600 visible seconds,
                    // moving from 0.50 to 0.40 adds (0.10 * 3600) = 360 seconds. The int cast
                    // truncates toward zero, so movement worth less than a second per frame adds
                    // nothing.
                    int count = (int)((oldDragPosition - currentDragPosition) * OverPassController.Instance.GetVisibleSecondCount());
                    JulianDate.Instance.AddSeconds(count);
                }
            }
            // Updated every frame the pointer is over the panel, whether or not a drag is active.
            oldDragPosition = currentDragPosition;
        }
        else
        {
            if (hesitate == true)
            {
                hesitate = false;
            }

        }
    }

    void ResetSpeed()
    {
        // SetPlaySpeed then clears the custom flag and pushes 1 s/s to the clock and the slider.
        playDirection = PlayDirection.PlayForward;
        playSpeed = PlaySpeed.OneSecPerSec;
        SetPlaySpeed(playSpeed);
    }
    void UpdateDisplayTime()
    {
        timeText.text = JulianDate.Instance.TimeNow().ToString("ddd  dd-MM-yyyy  HH:mm:ss");
        if (!isLiveMode)
        {
            // Simulated time minus live UTC. The sign is prepended by hand because the custom
            // TimeSpan format does not print one; for example, 1 day 2 hours behind shows "-1d 02h
            // 00m 00s".
            TimeSpan difference = JulianDate.Instance.TimeNow().Subtract(JulianDate.Instance.UTCtimeLive());
            timeOffsetText.text = difference < TimeSpan.Zero ? "-" : "+";
            timeOffsetText.text += difference.ToString(@"d\d\ hh\h\ mm\m\ ss\s");
        }
    }
    void SetCustomSpeed(string customSpeedStr)
    {
        float speed = 0.0f;

        // The typed number is read in the current unit. Example: in min/s, "90" gives 5400 s/s,
        // which reselects OneHourPerSec, and the field then shows 1. Text that fails to parse
        // changes nothing.
        if (float.TryParse(customSpeedStr, out speed))
        {
            isCustomSpeed = true;

            switch (playSpeed)
            {
                case PlaySpeed.OneMinPerSec:
                    speed *= secondsPerMinute;
                    break;
                case PlaySpeed.OneHourPerSec:
                    speed *= secondsPerHour;
                    break;
                case PlaySpeed.OneDayPerSec:
                    speed *= secondsPerDay;
                    break;
                case PlaySpeed.OneSecPerSec:
                default:
                    break;
            }

            float absSpeed = Math.Abs(speed);
            if (absSpeed < secondsPerMinute) playSpeed = PlaySpeed.OneSecPerSec;
            else if (absSpeed < secondsPerHour) playSpeed = PlaySpeed.OneMinPerSec;
            else if (absSpeed < secondsPerDay) playSpeed = PlaySpeed.OneHourPerSec;
            else playSpeed = PlaySpeed.OneDayPerSec;

            this.speed = speed;

            UpdateSpeed();
            UpdateSliderValue();
        }
    }
    void SetCustomSpeed(float sliderValue)
    {
        // Slider 0..1 maps to -1..1, so 0.5 is zero speed and each quarter of the magnitude is one
        // unit band. Example: slider 0.8 gives 0.6, which falls in the hour band, so speed = 3600
        // + 0.4 * (86400 - 3600) = 36720 s/s.
        float speedSlider = MathUtils.LinearTransform(sliderValue, 0, 1, -1, 1);
        float absOfSpeed = Math.Abs(speedSlider);
        if (absOfSpeed < 0.25f)
        {
            playSpeed = PlaySpeed.OneSecPerSec;
            speed = MathUtils.LinearTransform(absOfSpeed, 0, 0.25f, 0, secondsPerMinute);

        }
        else if (absOfSpeed < 0.5f)
        {
            playSpeed = PlaySpeed.OneMinPerSec;
            speed = MathUtils.LinearTransform(absOfSpeed, 0.25f, 0.50f, secondsPerMinute, secondsPerHour);
        }
        else if (absOfSpeed < 0.75f)
        {
            playSpeed = PlaySpeed.OneHourPerSec;
            speed = MathUtils.LinearTransform(absOfSpeed, 0.5f, 0.75f, secondsPerHour, secondsPerDay);
        }
        else
        {
            playSpeed = PlaySpeed.OneDayPerSec;
            speed = MathUtils.LinearTransform(absOfSpeed, 0.75f, 1.0f, secondsPerDay, secondsPerMonth);
        }

        // A value left of centre plays backward at the same magnitude.
        if (speedSlider < 0) speed = speed * (-1);

        isCustomSpeed = true;
        // The slider already holds this value, so unlike the text overload this does not call
        // UpdateSliderValue.
        UpdateSpeed();
    }
    void SetPlaySpeed(PlaySpeed newPlaySpeed)
    {
        playSpeed = newPlaySpeed;
        isCustomSpeed = false;
        switch (newPlaySpeed)
        {
            case PlaySpeed.OneSecPerSec:
                speed = 1.0f;
                break;
            case PlaySpeed.OneMinPerSec:
                speed = secondsPerMinute;
                break;
            case PlaySpeed.OneHourPerSec:
                speed = secondsPerHour;
                break;
            case PlaySpeed.OneDayPerSec:
                speed = secondsPerDay;
                break;
            default:
                speed = 1.0f;
                break;
        }

        // The preset keeps the current direction: backward play gets the negative of the preset.
        if (playDirection == PlayDirection.PlayBackward) speed *= -1;
        UpdateSpeed();
        UpdateSliderValue();
    }
    /// <summary>
    /// Maps speed back to a slider position. Positive speeds land in 0.5..1, with each unit band
    /// taking an eighth, scaled from 0 up to the band's upper limit. Example: 1 s/s gives 0.5 +
    /// (1/60) * 0.125 ≈ 0.502.
    /// </summary>
    void UpdateSliderValue()
    {
        float minVal = 0;
        float maxVal = 1;
        float updatedSpeed = 0;

        float absSpeed = Math.Abs(speed);

        if (absSpeed < secondsPerMinute)
        {
            minVal = MathUtils.LinearTransform(0f, 0f, 1f, 0.5f, 1f);
            maxVal = MathUtils.LinearTransform(0.25f, 0f, 1f, 0.5f, 1f);
            updatedSpeed = MathUtils.LinearTransform(absSpeed, 0f, secondsPerMinute, minVal, maxVal);
        }
        else if (absSpeed < secondsPerHour)
        {
            minVal = MathUtils.LinearTransform(0.25f, 0f, 1f, 0.5f, 1f);
            maxVal = MathUtils.LinearTransform(0.5f, 0f, 1f, 0.5f, 1f);
            updatedSpeed = MathUtils.LinearTransform(absSpeed, 0f, secondsPerHour, minVal, maxVal);
        }
        else if (absSpeed < secondsPerDay)
        {
            minVal = MathUtils.LinearTransform(0.5f, 0f, 1f, 0.5f, 1f);
            maxVal = MathUtils.LinearTransform(0.75f, 0f, 1f, 0.5f, 1f);
            updatedSpeed = MathUtils.LinearTransform(absSpeed, 0f, secondsPerDay, minVal, maxVal);
        }
        else
        {
            minVal = MathUtils.LinearTransform(0.75f, 0f, 1f, 0.5f, 1f);
            maxVal = MathUtils.LinearTransform(1f, 0f, 1f, 0.5f, 1f);
            // Speeds beyond secondsPerMonth pin the slider at its end.
            updatedSpeed = MathUtils.LinearTransform(Mathf.Clamp(absSpeed, 0, secondsPerMonth), 0f, secondsPerMonth, minVal, maxVal);
        }


        if (speed < 0)
        {
            // Negative speeds mirror the position about 0.5, so 0.502 becomes 0.498.
            updatedSpeed = MathUtils.LinearTransform(updatedSpeed, 0.5f, 1f, 0.5f, 0f);
        }

        //this is to turn off the callback while we update value of the slider
        customSpeedSlider.onValueChanged.RemoveListener(SetCustomSpeed);
        customSpeedSlider.value = updatedSpeed;
        customSpeedSlider.onValueChanged.AddListener(SetCustomSpeed);
    }
    void ShowCustomTimeWindow()
    {
        setCustomTimeWindow.SetActive(true);
        // The window opens pre-filled with the current simulated time, not the live time.
        dateTimeSelection.SetFieldValues(JulianDate.Instance.TimeNow(), false);
    }
    void AcceptCustomTime()
    {
        DateTime time = dateTimeSelection.GetTime();

        SetToTime(time);

        // Refreshed directly so the new time shows even when paused, when Update skips the
        // refresh.
        UpdateDisplayTime();
        setCustomTimeWindow.SetActive(false);
    }
    void CancelCustomTime()
    {
        setCustomTimeWindow.SetActive(false);
    }
    void SetToLive()
    {
        // Unpauses first because UpdateSpeed sends speed to JulianDate only when not paused;
        // otherwise the clock would stay at 0.
        if (isPaused) TogglePause();

        speed = 1f;
        isCustomSpeed = false;
        playSpeed = PlaySpeed.OneSecPerSec;

        // Sets JulianDate's live state; UpdateSpeed then reads JulianDate's Simulated flag when it
        // picks the status text.
        JulianDate.Instance.LivePressed();

        UpdateSpeed();
        customSpeedSlider.onValueChanged.RemoveListener(SetCustomSpeed);
        UpdateSliderValue();
        customSpeedSlider.onValueChanged.AddListener(SetCustomSpeed);
    }
    void UpdateSpeed()
    {
        // While paused, JulianDate stays at 0 and the new speed is only stored; TogglePause sends
        // it on resume.
        if (!isPaused) JulianDate.Instance.SetSpeed(speed);
        UpdatePlayMode();
        UpdateStatusText();
        UpdateSpeedText();
    }
    public void SetToTime(DateTime time)
    {
        JulianDate.Instance.SetToTime(time);
        UpdateStatusText();
    }
    void UpdateStatusText()
    {
        // LIVE needs every condition at once. A speed of 1.4 rounds to 1 and still qualifies,
        // while 0.4 rounds to 0 and shows SIMULATED.
        if ((!isPaused && !isDragTimeStarted && playDirection == PlayDirection.PlayForward && Math.Round(speed) == 1 && !JulianDate.Instance.Simulated))
        {
            isLiveMode = true;
            timeOffsetText.gameObject.SetActive(false);
            liveStatusText.text = "LIVE";
            liveStatusText.color = Color.green;
            liveStatusBorder.gameObject.SetActive(true);
        }
        else
        {
            isLiveMode = false;
            timeOffsetText.gameObject.SetActive(true);
            if (isPaused)
            {
                liveStatusText.text = "PAUSED";
                liveStatusText.color = Color.red;
            }
            else
            {
                liveStatusText.text = "SIMULATED";
                liveStatusText.color = Color.yellow;
            }
            liveStatusBorder.gameObject.SetActive(false);
        }
    }
    void TogglePause()
    {
        isPaused = !isPaused;
        if (isPaused)
        {
            playPauseIcon.sprite = playSprite;
            // Pausing sends 0 to the clock but leaves the speed field intact, so resuming restores
            // the exact previous speed.
            JulianDate.Instance.SetSpeed(0);
        }
        else
        {
            playPauseIcon.sprite = pauseSprite;
            JulianDate.Instance.SetSpeed(speed);
        }
        UpdateStatusText();
    }
    void UpdatePlayMode()
    {
        // A speed of zero counts as forward.
        playDirection = speed >= 0 ? PlayDirection.PlayForward : PlayDirection.PlayBackward;
    }
    void UpdateSpeedText()
    {
        roundedTimeText.gameObject.SetActive(true);

        float speedMultiplier = 0;

        // Divides speed by the size of the current unit; for example, 5400 s/s in hour/s gives
        // 1.5.
        switch (playSpeed)
        {
            case PlaySpeed.OneSecPerSec:
                speedMultiplier = speed;
                roundedTimeText.text = "sec/s";
                break;
            case PlaySpeed.OneMinPerSec:
                speedMultiplier = speed / secondsPerMinute;
                roundedTimeText.text = "min/s";

                break;
            case PlaySpeed.OneHourPerSec:
                speedMultiplier = speed / secondsPerHour;
                roundedTimeText.text = "hour/s";
                break;
            case PlaySpeed.OneDayPerSec:
                speedMultiplier = speed / secondsPerDay;
                roundedTimeText.text = "day/s";
                break;
            default:
                speedMultiplier = speed;
                roundedTimeText.text = "sec/s";
                break;
        }
        // Rounds toward zero, so 1.5 shows "1" and -1.5 shows "-1"; zero takes the Ceiling branch
        // and shows "0".
        if (speed > 0)
            speedMultiplierInputField.text = Math.Floor(speedMultiplier).ToString();
        else
            speedMultiplierInputField.text = Math.Ceiling(speedMultiplier).ToString();
    }
}
