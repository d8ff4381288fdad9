/*
 * Draws a horizontally scrolling 24-hour timeline of tick marks, driven each frame by a Julian
 * date and stretched by a zoom factor. Awake wires the zoom buttons and slider, and Start builds
 * 48 hour ticks plus pooled ten-minute and minute ticks that begin inactive. Each frame, Update
 * reads the time and Ticks slides every hour tick by its fraction of the day, then places the
 * finer ticks between neighbouring hours at high zoom. Every zoom change goes through RefreshZoom,
 * which updates the buttons, the label and OverPassController, shows or hides the finer-tick
 * canvases and rescales the labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimeLine : MonoBehaviour
{
    /// <summary>
    /// Horizontal extent of one full day; Start replaces it with this object's RectTransform rect.
    /// </summary>
    public Rect RangeWindow = new Rect();
    /// <summary>
    /// Two days of hour ticks: indices 24-47 repeat the labels of 0-23 and keep ticks visible past
    /// the window edges as the day wraps.
    /// </summary>
    GameObject[] TickMarks = new GameObject[maxNumDisplayedHours];
    Image[] TickMarkImages = new Image[maxNumDisplayedHours];
    TMP_Text[] tickMarkLabels = new TMP_Text[maxNumDisplayedHours];
    Rect UV = new Rect(0, 0, 1, 1);
    /// <summary>
    /// Scratch position that Ticks reuses; after each hour tick is placed, the finer ticks use its
    /// x as their left end.
    /// </summary>
    Vector3 Pos = Vector3.zero;
    Color HourTickLineColor = new Color(0f, 0.75f, 1);
    Color TenMinuteTickLineColor = new Color(0f, 0.75f, 1, 0.4f);
    Color MinuteTickLineColor = new Color(0f, 0.75f, 1, 0.15f);
    /// <summary>
    /// Multiplier on every tick x position; the clamps keep it a power of two from 0.5 to 32.
    /// </summary>
    public float ZoomLevel = 1f;
    Tooltip ZoomLevelLabelTooltip;
    [SerializeField] Text ZoomLevelLabel;
    [SerializeField] Button ZoomIn;
    [SerializeField] Button ZoomOut;
    [SerializeField] Slider ZoomSlider;
    const int maxNumDisplayedHours = 48;
    public GameObject TickMark;
    const int HourSeparationCount = 6;
    const int MinutesPerHour = 60;
    /// <summary>
    /// Index 0 is the normal label scale; index 1 applies while minute ticks are shown, to make
    /// room.
    /// </summary>
    readonly float[] HourTextSize = { 1f, 0.8f };
    readonly float[] TenMinuteTextSize = { 0.8f, 0.7f };
    readonly float MinuteTextSize = 0.65f;
    /// <summary>
    /// Marks between two hour ticks, excluding the hour itself: 5 ten-minute ticks and 59 minute
    /// ticks.
    /// </summary>
    int TenMinuteTickCount;
    int MinuteTickCount;
    [SerializeField] Canvas tenMinuteTickMarkHolder;
    GameObject[] TenMinuteTickMarks;
    [SerializeField] Canvas minuteTickMarkHolder;
    GameObject[] MinuteTickMarks;
    /// <summary>
    /// Julian number; only its fractional part after subtracting i/24 sets tick positions.
    /// </summary>
    double Time;
    JulianDate _JD;

    string ZoomLevelLabelText;
    string ZoomLevelTooltipText;

    const float MinZoomLevel = 0.5f;
    const float MaxZoomLevel = 32;
    const int MaxZoomedOutZoomLevel = 8;
    const int ShowTenMinuteTickMarksZoomLevel = 4;
    const int ShowMinuteTickMarksZoomLevel = 32;

    void Awake()
    {
        // Each tick prefab is expected to have a TMP_Text at child 0 and the line Image at child
        // 1.
        ZoomLevelLabelTooltip = ZoomLevelLabel.gameObject.GetComponent<Tooltip>();

        ZoomIn.onClick.AddListener(() => { IncrementZoomLevel(true); });
        ZoomOut.onClick.AddListener(() => { IncrementZoomLevel(false); });
        // Slider values are exponents of two, truncated to int: 3 gives zoom 8.
        ZoomSlider.onValueChanged.AddListener((float value) => { SetZoomLevel((int)value); });

        // Sets the controls to match the starting zoom of 1, which reads "24 hr".
        RefreshZoomButtons();
        RefreshZoomLevelLabel();
    }

    // Start is called before the first frame update
    void Start()
    {
        _JD = JulianDate.Instance;
        RangeWindow = GetComponent<RectTransform>().rect;
        TenMinuteTickCount = HourSeparationCount - 1;
        MinuteTickCount = MinutesPerHour - 1;
        // Flat pools indexed hour * count + j: 48 * 5 = 240 ten-minute ticks and 48 * 59 = 2832
        // minute ticks.
        TenMinuteTickMarks = new GameObject[maxNumDisplayedHours * TenMinuteTickCount];
        MinuteTickMarks = new GameObject[maxNumDisplayedHours * MinuteTickCount];

        for (int i = 0; i < TickMarks.Length; i++)
        {
            // Ticks 24-47 reuse the labels 00:00-23:00.
            int labelHour = i % 24;
            TickMarks[i] = Instantiate(TickMark, transform);
            tickMarkLabels[i] = TickMarks[i].transform.GetChild(0).GetComponent<TMP_Text>();
            tickMarkLabels[i].text = labelHour.ToString("D2") + ":00";
            TickMarks[i].transform.GetChild(0).localScale = Vector3.one * HourTextSize[0];
            TickMarkImages[i] = TickMarks[i].transform.GetChild(1).GetComponent<Image>();
            TickMarkImages[i].color = HourTickLineColor;

            for (int j = 0; j < TenMinuteTickCount; j++)
            {
                // Hour 2 with j = 0 gives index 10, labelled "02:10".
                int tickIndex = i * TenMinuteTickCount + j;

                TenMinuteTickMarks[tickIndex] = Instantiate(TickMark, tenMinuteTickMarkHolder.transform);
                TenMinuteTickMarks[tickIndex].SetActive(false);
                TenMinuteTickMarks[tickIndex].name = "Minute Tick " + tickIndex;
                var tickMinute = (j + 1) * 10;
                TenMinuteTickMarks[tickIndex].transform.GetChild(0).GetComponent<TMP_Text>().text = labelHour.ToString("D2") + ":" + (tickMinute).ToString("D2");
                TenMinuteTickMarks[tickIndex].transform.GetChild(0).localScale = Vector3.one * TenMinuteTextSize[0];
                TenMinuteTickMarks[tickIndex].transform.GetChild(1).GetComponent<Image>().color = TenMinuteTickLineColor;
            }

            for (int j = 0; j < MinuteTickCount; j++)
            {
                int tickIndex = i * MinuteTickCount + j;

                MinuteTickMarks[tickIndex] = Instantiate(TickMark, minuteTickMarkHolder.transform);
                MinuteTickMarks[tickIndex].SetActive(false);
                MinuteTickMarks[tickIndex].name = "Minute Tick " + tickIndex;
                var tickMinute = j + 1;
                MinuteTickMarks[tickIndex].transform.GetChild(0).GetComponent<TMP_Text>().text = labelHour.ToString("D2") + ":" + (tickMinute).ToString("D2");
                MinuteTickMarks[tickIndex].transform.GetChild(0).localScale = Vector3.one * MinuteTextSize;
                MinuteTickMarks[tickIndex].transform.GetChild(1).GetComponent<Image>().color = MinuteTickLineColor;

                // Hide the line at multiples of 10
                if ((j + 1) % 10 == 0)
                {
                    // Only the line becomes transparent, so the ten-minute line at minutes 10-50
                    // is not drawn twice; the label stays.
                    MinuteTickMarks[tickIndex].transform.GetChild(1).GetComponent<Image>().color = new Color(0f, 0, 0, 0);
                }
            }
        }
    }


    void Update()
    {
        // Time must be refreshed before Ticks, which reads it.
        Time = _JD.JulianNumber();
        Ticks();
    }

    void RefreshZoomButtons()
    {
        ZoomIn.interactable = ZoomLevel < MaxZoomLevel;
        ZoomOut.interactable = ZoomLevel > MinZoomLevel;
    }
    /// <summary>
    /// The exponent maps to 2^n and is then clamped: -1 gives 0.5, 5 gives 32, 6 also gives 32.
    /// </summary>
    void SetZoomLevel(int powerOfTwo)
    {
        // Set the new zoom level for the power above
        ZoomLevel = Mathf.Clamp(Mathf.Pow(2, powerOfTwo), MinZoomLevel, MaxZoomLevel);

        RefreshZoom();
    }
    void IncrementZoomLevel(bool isIncreasing)
    {
        // Set the new zoom level to double or half of current zoom level
        ZoomLevel = Mathf.Clamp(ZoomLevel * Mathf.Pow(2f, isIncreasing ? 1 : -1), MinZoomLevel, MaxZoomLevel);

        RefreshZoom();

        // Without notify, so the slider's listener does not call SetZoomLevel again; zoom 8 sets
        // the slider to 3.
        ZoomSlider.SetValueWithoutNotify(Mathf.Log(ZoomLevel, 2.0f));
    }
    void RefreshZoom()
    {
        RefreshZoomButtons();
        RefreshZoomLevelLabel();
        // Other code is told about every zoom change, including one that the clamp leaves
        // unchanged.
        OverPassController.Instance.TimelineZoomUpdate();

        // Minute ticks appear only at the top zoom of 32; disabling a holder canvas hides a whole
        // layer without changing each tick's active state.
        bool showMinutes = ZoomLevel >= MaxZoomLevel;
        bool showTenMinutes = ZoomLevel >= ShowTenMinuteTickMarksZoomLevel;

        minuteTickMarkHolder.enabled = showMinutes;
        tenMinuteTickMarkHolder.enabled = showTenMinutes;

        Vector3 hourTextSize = showMinutes ? Vector3.one * HourTextSize[1] : Vector3.one * HourTextSize[0];
        Vector3 tenMinuteTextSize = showMinutes ? Vector3.one * TenMinuteTextSize[1] : Vector3.one * TenMinuteTextSize[0];

        // Resize text when zooming in
        foreach (GameObject tickMark in TickMarks)
        {
            tickMark.transform.GetChild(0).localScale = hourTextSize;
        }

        // Ten-minute labels are rescaled only while their layer is shown.
        if (showTenMinutes)
        {

            foreach (GameObject tenMinuteTickMark in TenMinuteTickMarks)
            {
                tenMinuteTickMark.transform.GetChild(0).localScale = tenMinuteTextSize;
            }
        }
    }

    void RefreshZoomLevelLabel()
    {
        // Zoom 8 gives 3 hr; zoom 16 gives 1.5, which is not whole, so it becomes 90 min; zoom 32
        // gives 45 min; zoom 0.5 gives 48 hr.
        float hoursInWindow = 24f / ZoomLevel;
        int windowLength = (int)hoursInWindow;
        string timeUnit = "hr";

        if (hoursInWindow % 1 != 0)
        {
            windowLength = (int)(hoursInWindow * 60f);
            timeUnit = "min";
        }

        ZoomLevelLabel.text = string.Format("{0} {1}", windowLength, timeUnit);
        ZoomLevelLabelTooltip.toolTipText = string.Format("Viewing {0} {1} Window", windowLength, timeUnit);
    }

    public bool IsZoomedOut()
    {
        // True at zoom 0.5, 1, 2 and 4.
        return ZoomLevel < MaxZoomedOutZoomLevel;
    }

    void Ticks()
    {
        // One extra window width on each side gives the off-screen ends for ticks 24-47.
        float maxX = RangeWindow.xMax + RangeWindow.width;
        float minX = RangeWindow.xMin - RangeWindow.width;
        float firstMaxX = maxX;
        float firstMinX = minX;
        float eachHour = 0f;

        for (int i = 0; i < TickMarks.Length; i++)
        {
            // The fractional day since hour i; Lerp from right to left moves each tick from xMax
            // toward xMin over one day. For a day fraction of 0.25, tick 0 gets 0.25 and tick 6
            // gets 0, so tick 6 sits at the right edge.
            eachHour = (float)((Time - (i / 24d)) % 1);

            // Turn off last hour tick to create illusion that tick markers are looping
            if (i > 23)
            {
                // Set the tick mark's zoom levels to show for the last and second to last hour as the current 23:00 hour is reaching 0:00
                if (eachHour < 0.5f)
                {
                    // Tick i+24 gets the same fraction as tick i. Below 0.5 it moves from xMin out
                    // to the left half-width; from 0.5 up it moves in from the right half-width to
                    // xMax. Both ticks swap edges when tick i wraps.
                    firstMaxX = RangeWindow.xMin;
                    firstMinX = minX;
                }
                else
                {
                    firstMaxX = maxX;
                    firstMinX = RangeWindow.xMax;
                }
            }
            else
            {
                firstMaxX = RangeWindow.xMax; ;
                firstMinX = RangeWindow.xMin;
            }

            Pos = TickMarks[i].transform.localPosition;
            Pos.x = Mathf.Lerp(firstMaxX, firstMinX, eachHour);
            // The scale is applied about x = 0 of the rect, so zoom 0.5 packs the day into half
            // the width and the copies fill the rest.
            Pos.x *= ZoomLevel;
            TickMarks[i].transform.localPosition = Pos;

            // Below zoom 1, odd hours lose their label and get the fainter line. Zoom 1 or more
            // restores both on every tick.
            if (ZoomLevel < 1)
            {
                if (i % 2 != 0)
                {
                    tickMarkLabels[i].gameObject.SetActive(false);
                    TickMarkImages[i].color = TenMinuteTickLineColor;
                }
            }
            else
            {
                tickMarkLabels[i].gameObject.SetActive(true);
                TickMarkImages[i].color = HourTickLineColor;
            }

            if (ZoomLevel >= ShowTenMinuteTickMarksZoomLevel)
            {
                // Hour i+1's position, computed with hour i's endpoints; it is normally to the
                // right of Pos.x.
                var eachNextHour = Mathf.Lerp(firstMaxX, firstMinX, (float)((Time - ((i + 1) / 24d)) % 1));
                eachNextHour *= ZoomLevel;

                if (ZoomLevel >= ShowMinuteTickMarksZoomLevel)
                {
                    for (int j = 0; j < MinuteTickCount; j++)
                    {
                        GameObject minuteTick = MinuteTickMarks[i * MinuteTickCount + j];
                        // If the next hour has wrapped to the other side, scale 0 stacks every
                        // minute tick on the hour tick.
                        float scale = eachNextHour < Pos.x ? 0f : (j + 1) / 60f;
                        // j = 29 gives scale 0.5, the midpoint: minute 30.
                        float minutePosX = Mathf.Lerp(Pos.x, eachNextHour, scale);

                        // The test uses the unscaled window against positions that are already
                        // zoom-scaled. A tick outside it keeps its old position and is
                        // deactivated.
                        if (minutePosX >= RangeWindow.xMin && minutePosX <= RangeWindow.xMax)
                        {
                            minuteTick.transform.localPosition = new Vector3(minutePosX, minuteTick.transform.localPosition.y, minuteTick.transform.localPosition.z);
                        }
                        minuteTick.SetActive(minutePosX >= RangeWindow.xMin && minutePosX <= RangeWindow.xMax);
                    }
                }

                for (int j = 0; j < TenMinuteTickCount; j++)
                {
                    GameObject tenMinuteTick = TenMinuteTickMarks[i * TenMinuteTickCount + j];
                    // j = 0 gives 1/6 of the way to the next hour: minute 10.
                    float scale = eachNextHour < Pos.x ? 0f : (j + 1) / (float)HourSeparationCount;
                    float tenMinutePosX = Mathf.Lerp(Pos.x, eachNextHour, scale);

                    if (tenMinutePosX >= RangeWindow.xMin && tenMinutePosX <= RangeWindow.xMax)
                    {
                        tenMinuteTick.transform.localPosition = new Vector3(tenMinutePosX, tenMinuteTick.transform.localPosition.y, tenMinuteTick.transform.localPosition.z);
                    }
                    tenMinuteTick.SetActive(tenMinutePosX >= RangeWindow.xMin && tenMinutePosX <= RangeWindow.xMax);
                }
            }
        }
    }
}
