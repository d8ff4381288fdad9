using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;


/// <summary>
/// Draws the short and long X-ray flux lines from a downloaded daily file, with grid, zoom,
/// scrolling, DataPoint readout and screenshot. iShortX and iLongX select the emission in
/// xrayPlotLists, xrayFullData, lines and the per-emission arrays.
/// </summary>
public class Graph : MonoBehaviour
{
    //window
    public GameObject[] legendEntries = new GameObject[2];
    public GameObject dataProcessorObject;
    private DataProcessor DP;
    public GameObject solarEmissionsObject;
    private SolarEmissions SE;
    public GameObject alertLevelsObject;
    private AlertLevels AL;
    public GameObject loadingCanvas;
    public GameObject errorWindow;
    public Text errorText;
    public GameObject xCoordsParent;
    public GameObject yCoordsParent;
    private Text[] xCoordsText;
    private Text[] yCoordsText;

    public GameObject graphWindow;
    private RectTransform graphWindowRectTransform;

    public GameObject xrayGraphWindow;
    private RectTransform xrayGraphWindowRectTransform;


    public GameObject rangeOptionsWindow;
    public Text titleRangeText;
    public GameObject dateInputs;
    private InputField[] inputArray;

    public GameObject gridLineObject;
    private VectorLine gridline;

    /// <summary>
    /// NonSerialized keeps the inspector from overriding it. The initializer sets it to one day
    /// before the component is created, in UTC.
    /// </summary>
    [NonSerialized]
    public DateTime startDateTime = DateTime.UtcNow.Subtract(new TimeSpan(1, 0, 0, 0));

    private List<Vector2> pointsList = new List<Vector2>();

    private int gridPixels;
    public Slider gridDensitySlider;



    public GameObject gridOptionsWindow;
    public Toggle gridOnToggle;

    //graph Area
    public GameObject graphArea;
    private RectTransform GArt;
    private int GAwidth;
    private int GAheight;
    private float GAstartX;
    private float GAstartY;

    public GameObject linesArea;
    private RectTransform LArt;
    [NonSerialized]
    public int LAwidth;
    [NonSerialized]
    public int LAheight;
    [NonSerialized]
    public float LAstartX;
    [NonSerialized]
    public float LAstartY;

    //DataPoint
    private Vector3 savedMousePos;
    private Vector3 initialPosition;
    public Texture2D dataPointCursorTexture;
    private Vector2 hotSpot;
    private bool mouseInLineArea;
    public GameObject dataPointObject; //activate to draw a vertical grey DataPoint line
    private bool moveLine;
    public GameObject dataPointBoxParent;
    public GameObject dataPointDotsParent;
    public Text dataPointUTC;
    public Text[] dataPointTextboxes = new Text[2];
    public GameObject dataPointVertLine;
    public GameObject[] dataPointRedDots = new GameObject[2];

    public GameObject[] dataPointPanels = new GameObject[2];

    [NonSerialized]
    public List<DateTime> UTC_xray = new List<DateTime>();
    [NonSerialized]
    public List<double>[] xrayPlotLists = new List<double>[2];//one list per Solar Emission. Data = flux values

    private List<double> MinValues = new List<double>();
    private List<double> MaxValues = new List<double>();

    public GameObject[] lineObjects = new GameObject[2]; // each object has a lineRenderer component where the graph is drawn
    [NonSerialized]
    public VectorLine[] lines = new VectorLine[2];
    private Transform[] xCoordsTransform;
    private Transform[] yCoordsTransform;
    [NonSerialized]
    public bool[] SolarEmissionsActivated = new bool[9];

    //data
    private double yMinValue;
    private double yMaxValue;
    private double yMinPixel;
    private double yMaxPixel;
    private long xMinValue;
    private long xMaxValue;
    private double xMinPixel;
    private double xMaxPixel;

    [NonSerialized]
    public int iShortX = 0;
    [NonSerialized]
    public int iLongX = 1;
    [NonSerialized]
    public double[,] xrayFullData;
    [NonSerialized]
    public DateTime[] xrayUTC;
    private double[] LimitValues;
    private double xrayMissingValue;

    //xray scaling
    private double shortScale;
    private double longScale;
    private double utcXrayScale;
    private int[] shortXrayScaled;
    private int[] longXrayScaled;
    private int[] utcXrayScaled;

    //zoom window
    public GameObject zoomInOptionsWindow;
    public GameObject linesArea2;
    private RectTransform LArt2;
    private float LAw2;
    private float LAh2;
    private float LAw2Initial;
    private float LAh2Initial;
    private float LAstartx2;
    private float LAstarty2;
    private float LAstartX2Initial;
    public Scrollbar zoomHorizontalScrollBar;
    public GameObject zoomScrollBarGO;
    private RectTransform zoomScrollBarGOrt;
    public Slider zoomSlider;

    //coroutines waits
    private WaitUntil waitForDownload;
    private WaitForEndOfFrame waitBeforeSave;
    private bool mouseOverGraph = false;

    public GameObject SolarEmissionTogglesParent;
    [NonSerialized]
    public Toggle[] SolarEmissionToggles;

    private void Awake()
    {
        //initialization
        xrayPlotLists[0] = new List<double>();
        xrayPlotLists[1] = new List<double>();
        SolarEmissionToggles = SolarEmissionTogglesParent.GetComponentsInChildren<Toggle>();
        graphWindowRectTransform = graphWindow.GetComponent<RectTransform>();
        xrayGraphWindowRectTransform = xrayGraphWindow.GetComponent<RectTransform>();
        zoomScrollBarGOrt = zoomScrollBarGO.GetComponent<RectTransform>();

        //required for "WaitUntil"s in WaitForDownload and SaveScreenShot
        waitForDownload = new WaitUntil(() => DP.textfile.isDone);
        waitBeforeSave = new WaitForEndOfFrame();

        //Basic GO and Components-assignments
        SE = solarEmissionsObject.GetComponent<SolarEmissions>();
        DP = dataProcessorObject.GetComponent<DataProcessor>();
        AL = alertLevelsObject.GetComponent<AlertLevels>();

        lines[0] = lineObjects[0].GetComponent<VectorObject2D>().vectorLine;
        lines[1] = lineObjects[1].GetComponent<VectorObject2D>().vectorLine;
        gridline = gridLineObject.GetComponent<VectorObject2D>().vectorLine;


        xCoordsText = xCoordsParent.GetComponentsInChildren<Text>();
        yCoordsText = yCoordsParent.GetComponentsInChildren<Text>();

        errorText = errorText.GetComponent<Text>();

        titleRangeText = titleRangeText.GetComponent<Text>();

        inputArray = dateInputs.GetComponentsInChildren<InputField>();



        GArt = (RectTransform)graphArea.transform;
        GAwidth = (int)GArt.rect.width;
        GAheight = (int)GArt.rect.height;
        // Assumes the rect's pivot is centred; integer division drops half a pixel for odd widths.
        // Example: a centre x of 400 and a width of 301 give a start of 250.
        GAstartX = graphArea.transform.position.x - GAwidth / 2;
        GAstartY = graphArea.transform.position.y - GAheight / 2;


        LArt = (RectTransform)linesArea.transform;
        LAwidth = (int)LArt.rect.width;
        LAheight = (int)LArt.rect.height;
        LAstartX = linesArea.transform.position.x - LAwidth / 2;
        LAstartY = linesArea.transform.position.y - LAheight / 2;

        xrayMissingValue = -100000;
        LimitValues = new double[2];
        // GetComponentsInChildren<Transform> also returns the parent's own transform, at index 0.
        xCoordsTransform = xCoordsParent.GetComponentsInChildren<Transform>();
        yCoordsTransform = yCoordsParent.GetComponentsInChildren<Transform>();

        //ZoomIn stuff
        LArt2 = (RectTransform)linesArea2.transform;
        // Truncated to whole pixels before being stored.
        LAw2 = (int)LArt2.rect.width;
        LAh2 = (int)LArt2.rect.height;
        LAw2Initial = LAw2;
        LAh2Initial = LAh2;
        LAstartx2 = linesArea2.transform.position.x;
        LAstarty2 = linesArea2.transform.position.y;
        // Base position that horizontal scrolling offsets from.
        LAstartX2Initial = linesArea2.transform.position.x;

        UpdateGrid();
    }

    /// <summary>
    /// Checks if mouse is the graph area, then starts making radius-check for Line in xrayGraph
    /// </summary>
    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && mouseOverGraph)
        {
            xrayGraphWindowRectTransform.SetAsLastSibling();//bring Xray window to the front for mouse
            if (dataPointBoxParent.activeInHierarchy) //if dataPoint button pressed
            {
                if (mouseInLineArea)
                {
                    // Each click inside the line area freezes or releases the DataPoint line.
                    moveLine = !moveLine;
                }
            }
        }

        //check whether dataPoint "button" is activated and moveLine activated
        if (dataPointBoxParent.activeInHierarchy && moveLine && !loadingCanvas.activeInHierarchy)
        {
            // Limits are refreshed every frame because zoom and scrolling change them.
            FindGraphLimits();

            double position2_x = Input.mousePosition.x;
            // Outside the lines area, the DataPoint snaps to the edge of the zoomed area,
            // xMinPixel or xMaxPixel.
            if (position2_x < LAstartX)
            {
                position2_x = xMinPixel;
            } //stop DataPoint from overflowing
            if (position2_x > LAstartX + LAwidth)
            {
                position2_x = xMaxPixel;
            }//stop DataPoint from overflowing

            //Gets the UTC based on the DataPoint x-coordinate
            DateTime time = FindXCoordinate(position2_x);

            // A time before the first sample gives a negative index, which is clamped to the first
            // sample.
            int index = FindIndex(time);
            if (index < 0)
            {
                index = 0;
            }
            Vector3 dataPointPos = new Vector3();

            double data = 0;
            double position2_y = 0;
            for (int i = 0; i < 2; i++)
            {
                if (SolarEmissionsActivated[i])
                {
                    // Clamped per list, so the dot sits on the last sample when the mouse is past
                    // the data.
                    if (index > xrayPlotLists[i].Count() - 1) //if DataPoint pixel is bigger than biggest 
                    {
                        index = xrayPlotLists[i].Count() - 1;
                    }
                    data = xrayPlotLists[i][index];
                    position2_y = FindYPixelNumber(data);
                    dataPointPos.x = (float)position2_x;
                    dataPointPos.y = (float)position2_y;
                    dataPointPos.z = 0;
                    //sets the Red Dot on the Line
                    dataPointRedDots[i].transform.position = dataPointPos;
                    //sets the Data Panel content
                    if (data != 0)
                        dataPointTextboxes[i].text = data.ToString("0.00E00");
                    else
                        dataPointTextboxes[i].text = "NO DATA";

                }
            }
            //sets the Data Panel UTC
            dataPointPos.x = (float)position2_x;
            dataPointPos.y = dataPointVertLine.transform.position.y;
            dataPointPos.z = 0;
            dataPointVertLine.transform.position = dataPointPos;
            dataPointUTC.text = UTC_xray[index].ToString("HH:mm");
            if (xrayGraphWindowRectTransform.GetSiblingIndex() == 5)
            {
                AL.dataPointLineValue = UTC_xray[index];
            }
        }
    }
    #region Drawing

    /// <summary>
    /// Converts xrayFlux measurements and UTC to pixels from 0 to Graph Width/Height
    /// </summary>
    private void ConvertDataToPixels()
    {
        // Last() and First() throw on an empty UTC_xray. A single entry, or equal timestamps, make
        // totalMinutes zero. Example: a day of one-minute data spans 1439 minutes; with LAw2 at
        // 2878 that is 2 pixels per minute, so 10:30 maps to x = 1260.
        double totalMinutes = UTC_xray.Last().Subtract(UTC_xray.First()).TotalMinutes;
        utcXrayScale = LAw2 / totalMinutes;

        utcXrayScaled = new int[UTC_xray.Count()];

        //UTC minutes past start of graph scaled to Graph Width (0 to Graph Width)
        for (int i = 0; i < UTC_xray.Count(); i++)
        {
            utcXrayScaled[i] = (int)(UTC_xray[i].Subtract(UTC_xray.First()).TotalMinutes * utcXrayScale);
        }

        for (int i = 0; i < 2; i++)
        {
            if (SolarEmissionsActivated[i])
            {
                lines[i].points2.Clear();

                //Flux measurements scaled to 0 to graph height
                shortXrayScaled = new int[xrayPlotLists[i].Count()];
                for (int n = 0; n < xrayPlotLists[i].Count - 2; n++)
                {
                    // Maps LimitValues[0] to 0 and LimitValues[1] to LAh2. Example: limits 0 and
                    // 1.0E-06 with LAh2 at 300 put a flux of 5.0E-07 at y = 150. shortXrayScaled
                    // is reused for whichever emission is being converted.
                    shortXrayScaled[n] = (int)(LAh2 / (LimitValues[1] - LimitValues[0]) * (xrayPlotLists[i][n] - LimitValues[0]));

                    //sets the graph line
                    Vector2 point = new Vector2(utcXrayScaled[n], shortXrayScaled[n]);
                    lines[i].points2.Add(point);
                }
            }
        }
    }
    /// <summary>
    /// Draws the Graph Lines of the selected Emission Types
    /// </summary>
    private void DrawDataLine()
    {
        // Must run first, because ConvertDataToPixels and SetCoordinateValues both read
        // LimitValues.
        FindMinMaxValues();


        //converts the x- and y-value to pixels to put the value on the graph area
        ConvertDataToPixels();
        SetCoordinateValues();

        for (int i = 0; i < 2; i++)
        {
            if (SolarEmissionsActivated[i]) //if Solar Emission type is selected, draw its Line
            {
                lines[i].Draw();
                dataPointRedDots[i].SetActive(true);
            }
        }

    }

    /// <summary>
    /// Coroutine that waits while the data from the webpage is being downloaded. When the download finishes,
    /// extracts the data into managable C# lists and draws the graph from it.
    /// </summary>
    /// <returns>Null.</returns>
    public IEnumerator DrawGraphLine()
    {

        loadingCanvas.SetActive(true);
        yield return waitForDownload;
        loadingCanvas.SetActive(false);
        ExtractData(0, 0);

        //sets the graph
        DrawDataLine();
    }
    #endregion

    #region Reading

    /// <summary>
    /// Extracts data from the downloaded arrays, converts them if necessary
    /// </summary>
    /// <param name="i1">Starting index</param>
    /// <param name="i2">Ending index</param>
    private void ExtractData(int i1, int i2)
    {
        UTC_xray.Clear();
        xrayPlotLists[iShortX].Clear();
        xrayPlotLists[iLongX].Clear();
        int startIndex;
        int endIndex;
        // An end index of 0 selects the whole downloaded range, from slot 0 up to the
        // second-to-last slot of xrayUTC.
        if (i2 == 0)
        {
            startIndex = 0;
            endIndex = xrayUTC.Length - 1;
        }
        else
        {
            startIndex = i1;
            endIndex = i2;
        }
        for (int i = startIndex; i < endIndex; i++)
        {
            // A missing row still adds its timestamp, with both fluxes set to 0. This keeps
            // UTC_xray and both plot lists the same length with shared indices, which FindIndex
            // and Update rely on. Only the short flux is compared with xrayMissingValue.
            if (Convert.ToSingle(xrayFullData[iShortX, i]) != xrayMissingValue)
            {
                UTC_xray.Add(Convert.ToDateTime(xrayUTC[i]));
                xrayPlotLists[iShortX].Add(Convert.ToSingle(xrayFullData[iShortX, i]));
                xrayPlotLists[iLongX].Add(Convert.ToSingle(xrayFullData[iLongX, i]));
            }
            else
            {
                UTC_xray.Add(Convert.ToDateTime(xrayUTC[i]));
                xrayPlotLists[iShortX].Add(0);
                xrayPlotLists[iLongX].Add(0);
            }
        }
    }

    /// <summary>
    /// Finds the min and max values from the data currently plotted
    /// </summary>
    private void FindMinMaxValues()
    {
        MinValues.Clear();
        MaxValues.Clear();

        for (int i = 0; i < 2; i++)
        {
            if (SolarEmissionsActivated[i])
            {
                MinValues.Add(xrayPlotLists[i].Min());
                MaxValues.Add(xrayPlotLists[i].Max());
            }
        }
        // At least one emission must be activated; otherwise MinValues is empty and Min() throws
        // InvalidOperationException. Missing rows were stored as 0, so with positive fluxes any
        // gap pulls the lower limit down to 0.
        LimitValues[0] = MinValues.Min();
        LimitValues[1] = MaxValues.Max();
    }

    /// <summary>
    /// Finds the Index for the Valuelist of the corresponding point in time
    /// </summary>
    /// <param name="time"></param>
    public int FindIndex(DateTime time)
    {
        long timeTicks = time.Ticks;
        long startTicks = UTC_xray.Min().Ticks;//first value

        // Samples are taken to be evenly spaced, using the gap between the first two, so UTC_xray
        // needs at least two entries. Example: with a one-minute step (600,000,000 ticks), 10:30
        // on a series starting at 00:00 gives index 630. Integer division truncates, so a time
        // before the start gives zero or a negative index.
        return (int)((timeTicks - startTicks) / (UTC_xray[1].Ticks - UTC_xray[0].Ticks));
    }

    #endregion

    #region Line Area
    /// <summary>
    /// Finds the x and y limits of the graph
    /// </summary>
    public void FindGraphLimits()
    {
        xMinValue = startDateTime.Subtract(new TimeSpan(startDateTime.Hour, startDateTime.Minute, startDateTime.Second)).Ticks;
        xMaxValue = UTC_xray.Max().Ticks;
        xMinPixel = LAstartx2;
        xMaxPixel = LAstartx2 + LAw2;
        // SetCoordinateValues resets xMinValue and xMaxValue to the UTC_xray range and rewrites
        // the y-axis labels. It must run before the parsing below, which reads those labels.
        SetCoordinateValues();
        // The labels hold flux multiplied by 1e8, so yMinValue and yMaxValue are in those units.
        yMinValue = double.Parse(yCoordsText[0].text);
        yMaxValue = double.Parse(yCoordsText[yCoordsText.Length - 1].text);
        yMinPixel = yCoordsTransform[2].transform.position.y;
        yMaxPixel = yCoordsTransform[yCoordsTransform.Length - 1].transform.position.y;
    }


    /// <summary>
    /// Finds the x coordinate value based on the parameter passed
    /// </summary>
    /// <param name="position">pixel position</param>
    /// <returns>x coordinate - time for any graph location based on the parameter</returns>
    public DateTime FindXCoordinate(double position)
    {
        FindGraphLimits();
        // Linear map from the pixel span xMinPixel..xMaxPixel to the tick span. Example: one day
        // (864,000,000,000 ticks) over 1440 pixels is one minute per pixel.
        return new DateTime((long)((xMaxValue - xMinValue) / (xMaxPixel - xMinPixel) * (position - xMinPixel) + xMinValue));
    }

    public double FindYCoordinate(double position)
    {
        FindGraphLimits();
        // Inverse of FindYPixelNumber, but the result stays in label units (flux times 1e8).
        return (yMaxValue - yMinValue) / (yMaxPixel - yMinPixel) * (position - yMinPixel) + yMinValue;
    }

    public double FindYPixelNumber(double value)
    {
        FindGraphLimits();
        // value is a raw flux, so it is multiplied by 1e8 to match the label units. Example:
        // 2.5E-07 becomes 25, halfway between labels reading 0.00 and 50.00.
        return (yMaxPixel - yMinPixel) / (yMaxValue - yMinValue) * (value * Mathf.Pow(10, 8) - yMinValue) + yMinPixel;
    }
    #endregion
    #region Graph Related functions

    /// <summary>
    /// Function called when the GRAPH button is clicked.
    /// </summary>
    public void OpenGraphWindow()
    {
        //Opens (or closes) the Graph button IF there is at least one SolarEmission selected
        try
        {
            bool isOneActive = false;
            for (int i = 0, n = SolarEmissionToggles.Length; i < n; i++)
            {
                if (isOneActive)
                {
                    break;
                }
                if (SolarEmissionToggles[i].isOn)
                {
                    isOneActive = true;
                }
            }

            if (isOneActive)
                graphWindow.SetActive(true);
            else
            {
                graphWindow.SetActive(false);
                // Closing the window resets the DataPoint time sent to AL to the current time.
                AL.dataPointLineValue = DateTime.UtcNow;
            }

        }
        catch (NullReferenceException) //if graphButtonPanel is null because the OpenGraphWindow was called at startup-SetToggle()
        {
            graphWindow.SetActive(true);
        }
    }

    public void SetCoordinateValues()
    {
        LAstartx2 = linesArea2.transform.position.x;
        xMinValue = UTC_xray.Min().Ticks;
        xMaxValue = UTC_xray.Max().Ticks;
        //x-coordinates
        long xCoordMinValue = (long)((xMaxValue - xMinValue) / (LAw2) * (xCoordsTransform[2].position.x - LAstartx2) + xMinValue);
        long xCoordMaxValue = (long)((xMaxValue - xMinValue) / (LAw2) * (xCoordsTransform.Last().position.x - LAstartx2) + xMinValue);

        xCoordsText[0].text = new DateTime(xCoordMinValue).ToString("HH:mm");
        xCoordsText[xCoordsText.Count() - 1].text = new DateTime(xCoordMaxValue).ToString("HH:mm");

        for (int i = 1; i < xCoordsText.Length - 1; i++)
        {
            long xCoordValue = (long)((xMaxValue - xMinValue) / (LAw2) * (xCoordsTransform[i * 2 + 1].position.x - LAstartx2) + xMinValue); //i*2 because I added a grey line between every 2
            xCoordsText[i].text = new DateTime(xCoordValue).ToString("HH:mm");
        }

        yCoordsText[0].text = LimitValues[0].ToString("###0.00");
        yCoordsText[yCoordsText.Length - 1].text = LimitValues[1].ToString("###0.00");

        //y-coordinates
        double width = (LimitValues[1] - LimitValues[0]) / (yCoordsText.Length - 1);
        for (int i = 0; i < yCoordsText.Length; i++)
        {
            yCoordsText[i].text = ((width * i + LimitValues[0]) * Mathf.Pow(10, 8)).ToString("###0.00");
        }
    }

    /// <summary>
    /// is triggered from the errorButton or from another script
    /// </summary>
    /// <param name="errorString">the error message</param>
    public void SetError(string errorString)
    {
        errorWindow.SetActive(true);
        errorText.text = errorString;
    }

    /// <summary>
    /// This Function is used to update the graph. Extracts the downloaded data and displays it.
    /// </summary>
    public void UpdateGraph()
    {
        ExtractData(0, 0);
        DrawDataLine();
    }

    /// <summary>
    /// This Function is used to update the website with the updated time.
    /// </summary>
    public void ReadFileCaller(DateTime GraphDay)
    {
        titleRangeText.text = startDateTime.ToString("dd/MM/yyyy");

        if (SolarEmissionsActivated[iShortX] || SolarEmissionsActivated[iLongX])
        {
            string newPath = "ftp://ftp.swpc.noaa.gov/pub/lists/xray/" + GraphDay.ToString("yyyyMMdd") + "_Gs_xr_1m.txt";
            Debug.Log("Downloading data from: " + newPath);
            DP.ReadFileOnline(newPath);
            // The coroutines below poll DP.textfile.isDone, so they are only started when a
            // request object exists.
            if (DP.textfile == null)
            {
                SetError("No internet connection: the X-ray data can't be downloaded.");
                return;
            }
            // DrawGraphLine's ExtractData reads xrayUTC and xrayFullData, which WaitForDownload
            // fills. Both coroutines yield on the same request.
            StartCoroutine(WaitForDownload(iShortX));
            StartCoroutine(DrawGraphLine());
        }

    }

    /// <summary>
    /// Waits for the downloaded file to finish downloading, then processes it.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForDownload(int i)
    {
        //waits here until the download is done, then processes next line onward
        yield return waitForDownload;
        string[] lines = DP.textfile.downloadHandler.text.Split("\n"[0]);
        ProcessXrayGraphData(lines);
    }


    /// <summary>
    /// Parses the lines of the downloaded xray textfile into the UTC array and the short/long xray flux data.
    /// </summary>
    /// <param name="lines">The downloaded textfile from the NOAA website, containing xray data.</param>
    private void ProcessXrayGraphData(string[] lines)
    {
        DateTime utc;
        double shortxray, longxray;

        int dataLength = lines.Length - 19;
        xrayUTC = new DateTime[dataLength];
        xrayFullData = new double[2, dataLength];

        for (int i = 0; i < lines.Length - 20; i++)
        {
            DP.ProcessXrayData(lines[i + 19], out utc, out shortxray, out longxray);
            xrayUTC[i] = utc;
            xrayFullData[iShortX, i] = shortxray;
            xrayFullData[iLongX, i] = longxray;
        }
    }
    #endregion
    #region Data point functions

    /// <summary>
    /// Function called when the DATAPOINT button is clicked. Activates or deactivates the
    /// dataPoint lines on graph plus the dataPoint box on the right top.
    /// </summary>
    public void OnDataPointButtonClicked()
    {
        if (!loadingCanvas.activeInHierarchy)
        {
            if (dataPointBoxParent.activeInHierarchy)
            {
                dataPointObject.SetActive(false);
                dataPointVertLine.SetActive(false);
                dataPointDotsParent.SetActive(false); //The Red Dots
            }
            else
            {
                dataPointObject.SetActive(true);
                dataPointVertLine.SetActive(true);
                dataPointDotsParent.SetActive(true); //The Dots
                // A newly shown DataPoint starts out following the mouse.
                moveLine = true;
            }
        }
        else
        {
            SetError("Please wait for the data to load.");
        }
    }

    public void SetMouseOverGraphTrue()
    {
        mouseOverGraph = true;
    }

    public void SetMouseOverGraphFalse()
    {
        mouseOverGraph = false;
    }

    public void SetEVRAFENCursor()
    {
        // A null texture restores the system cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        mouseInLineArea = false;
    }

    public void SetGraphCursor()
    {
        // Centres the hotspot so the click point is the middle of the cursor image.
        hotSpot = new Vector2(dataPointCursorTexture.width / 2, dataPointCursorTexture.height / 2);
        Cursor.SetCursor(dataPointCursorTexture, hotSpot, CursorMode.Auto);
        mouseInLineArea = true;
    }

    #endregion


    #region Grid Communication


    /// <summary>
    /// Prepares the points necessary to draw the grid lines. It then sends them to the grid line list of points in which
    /// they can then be read by CreateLines to be plotted.
    /// </summary>
    /// <param name="gridPixels">Integer containing the amount of pixels between each grid line.</param>
    /// <returns>ListOfPoints containing Vector2 of each grid point. Although list, only 2 points per line in program at current.</returns>
    public List<Vector2> CalculateGridLines(int gridPixels)
    {
        pointsList.Clear();

        // gridPixels must be at least 1, or this loop never ends. Example: LAwidth 1000 and
        // gridPixels 100 give vertical lines at x = 0, 100, ..., 900, two points each, 20 points
        // in all.
        for (int i = 0; i < LAwidth; i = i + gridPixels)
        {
            pointsList.Add(new Vector2(i, 0));
            pointsList.Add(new Vector2(i, LAheight));
        }
        for (int i = 0; i < LAheight; i = i + gridPixels)
        {
            pointsList.Add(new Vector2(0, i));
            pointsList.Add(new Vector2(LAwidth, i));
        }
        // The returned list is the shared pointsList field. UpdateGrid stores it as
        // gridline.points2, so the next pointsList.Clear() also empties the grid line's points.
        return pointsList;
    }
    #endregion

    #region gridlines
    /// <summary>
    /// Function called when the GRIDLINES button is clicked. Activates or deactivates window with grid options.
    /// </summary>
    public void OnGridLinesButtonClicked()
    {
        if (gridOptionsWindow.activeInHierarchy)
        {
            gridOptionsWindow.SetActive(false);
        }
        else
        {
            gridOptionsWindow.SetActive(true);
        }
    }

    public void OnGridToggle()
    {
        if (gridOnToggle.isOn)
        {
            gridDensitySlider.interactable = true;
            gridLineObject.SetActive(true);
            UpdateGrid();
        }
        else
        {
            gridDensitySlider.interactable = false;
            gridLineObject.SetActive(false);
            gridOptionsWindow.SetActive(false);
        }
    }
    /// <summary>
    /// Prepares the points needed to draw the grid lines. Stores points in attached gridline.points2.
    /// </summary>
    public void UpdateGrid()
    {
        if (!gridline.active)
        {
            gridline.active = true;
        }

        gridline.points2.Clear();
        // The cast truncates the slider value, which must be at least 1.
        gridline.points2 = CalculateGridLines((int)gridDensitySlider.value);
        gridline.Draw();
    }
    #endregion

    #region Screenshot

    public void OnSaveButtonClicked()
    {
        if (!loadingCanvas.activeInHierarchy)
        {
            // The coroutine only reads the GA values after the frame ends, so it uses the values
            // refreshed below.
            StartCoroutine(SaveScreenShot());

            GArt = (RectTransform)graphArea.transform;
            GAwidth = (int)GArt.rect.width;
            GAheight = (int)GArt.rect.height;
            GAstartX = graphArea.transform.position.x - GAwidth / 2;
            GAstartY = graphArea.transform.position.y - GAheight / 2;
        }
        else
        {
            SetError("Please wait for the data to load.");
        }
    }

    private IEnumerator SaveScreenShot()
    {
        //wait until the end of the frame so the rendered frame can be read.
        yield return waitBeforeSave;

        //Create new texture with the width/height of the selected rectangle.
        Texture2D tex = new Texture2D(GAwidth, GAheight);
        UnityEngine.Rect rect = new UnityEngine.Rect(GAstartX + 2, GAstartY + 2, GAwidth - 2, GAheight - 2);

        tex.ReadPixels(rect, 0, 0);
        tex.Apply();

        byte[] bytes = tex.EncodeToPNG();

        Destroy(tex);

        // The file name is fixed, so each save overwrites the previous screenshot on the desktop.
        // Only ArgumentException from the write is caught.
        string filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "ScreenShot" + ".png");
        try
        {
            System.IO.File.WriteAllBytes(filePath, bytes);
        }
        catch (ArgumentException)
        {
        }
    }

    #endregion
    #region rangeoptions

    public void OnRangeButtonClicked()
    {
        if (rangeOptionsWindow.activeInHierarchy)
        {
            rangeOptionsWindow.SetActive(false);
        }
        else
        {
            rangeOptionsWindow.SetActive(true);
        }
    }

    public void OnRangeChanged()
    {
        bool noerrors = true;
        try
        {
            // Inputs 0, 1 and 2 hold day, month and year. If parsing fails, startDateTime keeps
            // its previous value and the checks below still run on it.
            startDateTime = new DateTime(Convert.ToInt32(inputArray[2].text),
            Convert.ToInt32(inputArray[1].text), Convert.ToInt32(inputArray[0].text));
        }
        catch (ArgumentOutOfRangeException)
        {
            noerrors = false;
            SetError("Please enter a valid date (DD/MM/YYYY).");
        }
        catch (FormatException)
        {
            noerrors = false;
            SetError("Please enter a valid date (DD/MM/YYYY).");
        }

        if (startDateTime < new DateTime(2015, 1, 21))
        {
            noerrors = false;
            SetError("Data is only available from 21/01/2015. Please insert a later start date.");
        }
        if (startDateTime > DateTime.UtcNow)
        {
            noerrors = false;
            SetError("Dates must not be in the future.");
        }

        if (noerrors)
        {
            ReadFileCaller(startDateTime);
            rangeOptionsWindow.SetActive(false);
        }
    }

    #endregion
    #region ZoomInbutton

    public void OnZoomInButtonClicked()
    {
        if (zoomInOptionsWindow.activeInHierarchy)
        {
            zoomInOptionsWindow.SetActive(false);
        }
        else
        {
            zoomInOptionsWindow.SetActive(true);
            zoomScrollBarGO.SetActive(true);
            OnZoomSliderValueChanged();
        }
    }

    public void OnZoomHorizontalBarValueChanged()//activated whenever the Horizontal Bar is clicked or dragged
    {
        LAw2 = LArt2.sizeDelta.x;
        LAstartX = linesArea.transform.position.x - LAwidth / 2;
        LAstartY = linesArea.transform.position.y - LAheight / 2;

        Vector3 newPos = linesArea2.transform.position;
        // Scrollbar value 0 keeps linesArea2 at its initial x, and 1 shifts it left by the full
        // excess width LAw2 - LAwidth. Example: LAwidth 1000 and LAw2 2000 at value 0.5 shift it
        // 500 pixels.
        newPos.x = LAstartX2Initial - (zoomHorizontalScrollBar.value * (LAw2 - LAwidth));
        linesArea2.transform.position = newPos;

        // Re-read after the move so SetCoordinateValues uses the new placement.
        LAstartx2 = linesArea2.transform.position.x;
        LAw2 = LArt2.sizeDelta.x;

        SetCoordinateValues();
    }

    public void OnZoomSliderValueChanged() //activated whenever the Slider is clicked or dragged
    {
        // The zoom factor is 1 divided by the slider value, so 0.25 makes linesArea2 four times
        // LAw2Initial. The slider value must not be 0.
        float LAw2New = LAw2Initial / zoomSlider.value;
        LArt2.sizeDelta = new Vector2(LAw2New, LArt2.sizeDelta.y);
        LAw2 = LArt2.sizeDelta.x;
        OnZoomHorizontalBarValueChanged(); //Adjust the Linesarea2 size for the scrollBar and the slider
        // A full re-extract and redraw is needed because the x scale in ConvertDataToPixels
        // depends on LAw2.
        UpdateGraph();//Redraw the graph with the adjusted settings
    }

    #endregion

    #region toggle button


    public void ToggleFunction(int i)
    {
        bool isOn;
        // SolarEmissionToggles is null until Awake assigns it; calls before that treat the
        // emission as on.
        if (SolarEmissionToggles == null)//at start
        {
            isOn = true;
        }
        else //when you derpress
        {
            isOn = SolarEmissionToggles[i].isOn;
        }
        OpenGraphWindow();
        xrayGraphWindowRectTransform.SetAsLastSibling();//bring Xray window to the front for toggle

        //sets Legend entries and their respective lines active, based on if their toggle is on/off
        legendEntries[i].SetActive(isOn);
        lineObjects[i].SetActive(isOn);

        SolarEmissionsActivated[i] = isOn;
        dataPointPanels[i].SetActive(isOn);

        dataPointRedDots[i].SetActive(isOn);

        //clears the lines if necessary
        if (xrayPlotLists[i] != null)
        {
            lines[i].points2.Clear();
            xrayPlotLists[i].Clear();
        }

        if (isOn)
            ReadFileCaller(startDateTime);

    }

    public void ToggleShortXray()
    {
        bool isOn = true;
        solarEmissionsObject.SetActive(true);

        // The particle systems are switched only once the toggles exist; before that, only
        // solarEmissionsObject is activated.
        if (SolarEmissionToggles != null) //when you derpress
        {
            isOn = SolarEmissionToggles[iShortX].isOn;
            SE.shortXrayParticleSystemGO.SetActive(isOn);
        }

        ToggleFunction(iShortX);
    }

    public void ToggleLongXray()
    {
        solarEmissionsObject.SetActive(true);
        bool isOn = true;
        if (SolarEmissionToggles != null) //when you derpress
        {
            isOn = SolarEmissionToggles[iLongX].isOn;
            SE.longXrayParticleSystemGO.SetActive(isOn);
        }

        ToggleFunction(iLongX);
    }

    #endregion
}
