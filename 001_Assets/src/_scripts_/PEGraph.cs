/*
 * Plots up to ten data series against UTC time as Vectrosity lines inside a zoomable, horizontally
 * scrollable area, and adds a movable readout cursor, a background grid, a date range setting and
 * a PNG screenshot. Series values live in peFullLists and their times in PE_UTCFull, which the
 * DataProcessor's ReadFilePE enumerator fills. Toggle, range and zoom handlers all follow the same
 * path: ExtractData copies a window of the full lists into the plot lists, then DrawDataLine
 * computes limits, converts values to pixels, relabels the axes and draws each active line. Update
 * turns the mouse x position into a time and a plot index to move the cursor dots. The width and
 * position of linesArea2 (LAw2, LAstartx2) are shared by pixel conversion, axis labels and cursor
 * mapping, so they must be current before any redraw.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

using UnityEngine;
using UnityEngine.UI;

using Vectrosity;




public class PEGraph : MonoBehaviour
{
	
	#region GameObjects and Components
	/// <summary>
	/// Each ten-slot array here and below is indexed by series number; the matching toggle indices
	/// are the iP and iDe fields further down.
	/// </summary>
	public GameObject[] legendEntries = new GameObject[10];
	public GameObject[] lineObjects   = new GameObject[10];
	[NonSerialized] public VectorLine[] lines   = new VectorLine[10];
	
	/// <summary>
	/// Defaults to one day before the current UTC time; OnRangeChanged replaces it with the date
	/// the user types.
	/// </summary>
	[NonSerialized] public DateTime startDateTime = DateTime.UtcNow.Subtract(new TimeSpan(1,0,0,0));		// Start date for when data is first available.
	
	public GameObject dataProcessorObject;
	public DataProcessor DP;
	
	public GameObject solarEmissionsObject;
	SolarEmissions SE;
	
	public GameObject alertLevelsObject;
	AlertLevels AL;
	
	
	
	public GameObject loadingCanvas;
	public GameObject errorWindow;
	public Text errorText;
	
	
	public GameObject xCoordsParent;
	public GameObject yCoordsParent;
	Text[] xCoordsText;
	Text[] yCoordsText;
	
	
	public GameObject graphWindow;
	RectTransform graphWindowRectTransform;
	
	public GameObject peGraphWindow;
	RectTransform 	  peGraphWindowRectTransform;
	
	[NonSerialized] bool mouseOverGraph;
	
	
	public GameObject rangeOptionsWindow;
	public Text titleRangeText;
	
	public GameObject dateInputs;
	InputField[] inputArray;
	
	/// <summary>
	/// Bounds of the slice of the full lists that ExtractData copied; Update adds startCount to a
	/// plot index to read the matching full-list entry.
	/// </summary>
	int startCount;
	int endCount;
	
	
	public GameObject gridLineObject;
	VectorLine gridline;		
	List<Vector2> pointsList = new List<Vector2>();

	int gridPixels;

	public Slider gridDensitySlider;
	
	public GameObject gridOptionsWindow;
	public Toggle	  gridOnToggle;
	
	
	public GameObject graphArea;
	/// <summary>
	/// Size and lower-left corner of the graph area, used as the pixel region that SaveScreenShot
	/// reads back.
	/// </summary>
	RectTransform GArt;
	int GAwidth;
	int GAheight;
	float GAstartX;
	float GAstartY;
	
	public GameObject linesArea;
	/// <summary>
	/// Size and lower-left corner of the fixed lines area; the corner is the centre position minus
	/// half the size.
	/// </summary>
	RectTransform LArt;
	[NonSerialized] public int   LAwidth;
	[NonSerialized] public int   LAheight;
	[NonSerialized] public float LAstartX;
	[NonSerialized] public float LAstartY;
	
	Vector3 savedMousePos;
	Vector3 initialPosition;
	
	
	public Text[] dataPointTextboxes = new Text[10];
	public Texture2D dataPointCursorTexture;
	Vector2 hotSpot;
	bool    mouseInLineArea;
	
	public GameObject[] dataPointRedDots = new GameObject[10];
	public GameObject[] dataPointPanels  = new GameObject[10];
	
	public GameObject dataPointObject;
	bool moveLine = false;
	
	public GameObject dataPointBoxParent;
	public GameObject dataPointDotsParent;
	
	/// <summary>
	/// One entry per active series, rebuilt by FindMinMaxValues on each redraw.
	/// </summary>
	List<double> MinValues = new List<double>();
	List<double> MaxValues = new List<double>();
	
	public Text   dataPointUTC;
	public GameObject dataPointVertLine;
	
	Transform[] xCoordsTransform;
	Transform[] yCoordsTransform;
	
	/// <summary>
	/// Value and pixel ranges of both axes, refreshed by FindGraphLimits before each pixel-to-value
	/// conversion.
	/// </summary>
	double yMinValue;
	double yMaxValue;
	double yMinPixel;
	double yMaxPixel;
	
	long xMinValue;
	long xMaxValue;
	double xMinPixel;
	double xMaxPixel;
	
	[NonSerialized] public List<DateTime> PE_UTCFull    = new List<DateTime>();
	[NonSerialized] public List<DateTime> peUTCPlot     = new List<DateTime>();
	
	[NonSerialized] public 	List<double>[] peFullLists  = new List<double>[10];
	[NonSerialized] public 	List<double>[] pePlotLists  = new List<double>[10];
	bool[] 	peActivated = new bool[10];
	
	
	/// <summary>
	/// Index 0 holds the lowest and index 1 the highest value over all active series; both stay
	/// zero until a series is active.
	/// </summary>
	double[] LimitValues;
	double   utcScale;			// X axis ratio (time).
	double   p1Scale;			// Y axis ratio (particle count).
	
	int[] utcScaled;
	int[]   pScaled;
	
	
	
	
	public GameObject zoomInOptionsWindow;
	
	/// <summary>
	/// Lines area that the zoom stretches and the scrollbar slides; LAw2 is its current width and
	/// the Initial fields keep the values from Awake.
	/// </summary>
	public GameObject linesArea2;
	RectTransform LArt2;
	float LAw2;
	float LAh2;
	float LAw2Initial;
	float LAh2Initial;
	float LAstartx2;
	float LAstarty2;
	float LAstartX2Initial;
	
	public Scrollbar zoomHorizontalScrollBar;
	
	public GameObject zoomScrollBarGO;
	RectTransform 	zoomScrollBarGOrt;
	
	public Slider	zoomSlider;
	
	
	
	
	WaitUntil waitForDownload;
	WaitForEndOfFrame waitBeforeSave;
	#endregion
	
	
	
	
	#region Awake
	
	
	/// <summary>
	/// The plot and full lists are created here because ExtractData and Update index them before
	/// any data arrives.
	/// </summary>
	void Awake()																					// Reference to components.
	{
		for (int i=0; i<10; i++)
		{
			pePlotLists[i] 	   = new List<double>();
			peFullLists[i] 	   = new List<double>();
		}
		
		
		peActivated  	   = new bool[10];
		peToggles  	 = peTogglesParent.GetComponentsInChildren<Toggle>();
		allToggles	 = allTogglesParent.GetComponentsInChildren<Toggle>();
		
		graphWindowRectTransform   = graphWindow.GetComponent<RectTransform>();
		peGraphWindowRectTransform = peGraphWindow.GetComponent<RectTransform>();
		
		
		DP = dataProcessorObject.GetComponent<DataProcessor>();
		SE = solarEmissionsObject.GetComponent<SolarEmissions>();
		AL = alertLevelsObject.GetComponent<AlertLevels>();
		
		// Polled once per frame while DrawGraphLine waits, so the graph is built only after the
		// download reports done.
		waitForDownload  = new WaitUntil( ()=> DP.textfile.isDone );
		waitBeforeSave   = new WaitForEndOfFrame();
		
		// Each line comes from its VectorObject2D, so lineObjects needs all ten slots assigned or
		// this loop throws.
		for (int i=0; i<10; i++)
			lines[i] = lineObjects[i].GetComponent<VectorObject2D>().vectorLine;
		
		gridline = gridLineObject.GetComponent<VectorObject2D>().vectorLine;
		
		
		xCoordsText= xCoordsParent .GetComponentsInChildren<Text>();
		yCoordsText= yCoordsParent .GetComponentsInChildren<Text>();
		errorText  = errorText.     GetComponent<Text>();
		
		titleRangeText = titleRangeText.GetComponent<Text>();
		inputArray = dateInputs.GetComponentsInChildren<InputField>(); 
		
		
		GArt    = graphArea.transform         as RectTransform;
		GAwidth = (int)GArt.rect.width;
		GAheight= (int)GArt.rect.height;
		GAstartX= graphArea.transform.position.x - GAwidth /2;
		GAstartY= graphArea.transform.position.y - GAheight/2;
		
		
		LArt    = linesArea.transform as RectTransform;
		LAwidth = (int)LArt.rect.width;
		LAheight= (int)LArt.rect.height;
		LAstartX= linesArea.transform.position.x - LAwidth /2;
		LAstartY= linesArea.transform.position.y - LAheight/2;
		
		LimitValues = new double[2];
		
		
		xCoordsTransform = xCoordsParent.GetComponentsInChildren<Transform>();
		yCoordsTransform = yCoordsParent.GetComponentsInChildren<Transform>();
		
		
		// Width and height are cast to int before being stored, so the initial zoom width is a
		// whole number of units.
		LArt2 	 = linesArea2.transform as RectTransform;
		LAw2 	 = (int)LArt2.rect.width;
		LAh2 	 = (int)LArt2.rect.height;
		LAw2Initial = LAw2;
		LAh2Initial = LAh2;
		
		LAstartx2 = linesArea2.transform.position.x;
		LAstarty2 = linesArea2.transform.position.y;
		LAstartX2Initial = LAstartx2;
		
		// Draws the grid once at startup using the slider's starting density.
		UpdateGrid();
		
	}
	#endregion
	



	#region Update
	void Update()
	{
		// Any click over the graph brings its window to the front; a click inside the line area
		// also switches whether the cursor follows the mouse.
		if (Input.GetMouseButtonDown(0) && mouseOverGraph)
		{
			peGraphWindowRectTransform.SetAsLastSibling();
			if (dataPointBoxParent.activeInHierarchy && mouseInLineArea)
				moveLine = !moveLine;
		}
		
		
		// The cursor tracks the mouse only while the readout is shown, following is on, and no
		// load is running.
		if (dataPointBoxParent.activeInHierarchy && moveLine && !loadingCanvas.activeInHierarchy)
		{
			FindGraphLimits();
			
			// The mouse x is clamped to the stretched area's extent; for example with LAstartx2
			// 100 and LAw2 800, a mouse at 950 is held at 900.
			double dataPointXMin = Input.mousePosition.x;
			if (dataPointXMin < xMinPixel)
				dataPointXMin = xMinPixel;
			if (dataPointXMin > xMaxPixel)
				dataPointXMin = xMaxPixel;
			
			DateTime x_pos = FindXCoordinate(dataPointXMin);
			// The time under the cursor becomes a plot index; a time before the first sample gives
			// a negative index, which is raised to 0.
			int index = FindIndex(x_pos);
			if (index < 0)
				index = 0;
			
			Vector3 pos;
			double p;
			double dataPointY = 0;
			for (int i=0; i<10; i++)
			{
				if (peActivated[i])
				{
					// A series shorter than the index pulls it back to that series' last element,
					// and the lowered index also applies to the series after it.
					if (index > pePlotLists[i].Count() - 1)
						index = pePlotLists[i].Count() - 1;
					
					// Plot index 0 is full-list index startCount, so with startCount 1, index 0
					// reads peFullLists[i][1].
					p          = peFullLists[i][index + startCount];
					dataPointY = FindYPixelNumber(p);
					
					pos.x = (float)dataPointXMin;
					pos.y = (float)dataPointY;
					pos.z = 0;
					
					dataPointRedDots[i].transform.position = pos;
					
					// A value of exactly zero is shown as missing rather than as a number.
					if (p==0)
						dataPointTextboxes[i].text = "NO DATA";
					else 
						dataPointTextboxes[i].text = p.ToString("####.##");
				}
			}
			
			pos.x = (float)dataPointXMin;
			pos.y = dataPointVertLine.transform.position.y;
			pos.z = 0;
			dataPointVertLine.transform.position = pos;
			
			dataPointUTC.text = x_pos.ToString("HH:mm");
			
			// The time is passed to AlertLevels only while the graph window sits at sibling index
			// 5.
			if (peGraphWindowRectTransform.GetSiblingIndex() == 5)
				AL.dataPointLineValue = x_pos;
		}
	}
	#endregion
	




	#region CONVERTING DATA TO PIXELS
	// Takes UTC, plot data and converts it to a pixel format
	// FIND WHERE EACH DATA POINT IS IN THE LISTS, MULTIPLY THE RATIO BY THE PIXEL VALUE TO RENDER THE CORRECT PIXEL
	void ConvertDataToPixels()
	{
		// utcScale is pixels per minute; a 1440-minute span over LAw2 720 gives 0.5, so a sample
		// 60 minutes after the first lands at x 30. An empty plot list makes Last() throw.
		double timeScaleFactor = peUTCPlot.Last().Subtract(peUTCPlot.First()).TotalMinutes;
		utcScale = LAw2 / timeScaleFactor;
		
		utcScaled = new int[peUTCPlot.Count()];
		
		Vector2 point;
		
		for (int i=0; i<peUTCPlot.Count(); i++)
			utcScaled[i] = (int)(peUTCPlot[i].Subtract(peUTCPlot.First()).TotalMinutes * utcScale);
		
		for (int i=0; i<10; i++)
		{
			if (peActivated[i])
			{
				lines[i].points2.Clear();
				pScaled = new int[pePlotLists[i].Count()];
				
				// The loop stops at Count-2, so each line leaves out the last two plotted samples.
				for (int j=0; j<pePlotLists[i].Count()-2; j++)
				{
					// Values map linearly into LAheight; with limits 10 and 110 and LAheight 200,
					// a value of 60 lands at y 100.
					pScaled[j] = (int)(LAheight / (LimitValues[1] - LimitValues[0]) * (pePlotLists[i][j] - LimitValues[0]));
					
					point.x = utcScaled[j];
					point.y = pScaled [j];
					
					lines[i].points2.Add(point);
				}
			}
		}
	}
	#endregion




	#region DRAWDATALINE
	// UPDATES THE DATA LINE COMPONENTS WITH THE UTC AND PLOT DATA LISTS.
	void DrawDataLine()
	{
		// Limits must be found first, because both the pixel conversion and the y labels read
		// LimitValues.
		FindMinMaxValues();
		ConvertDataToPixels();
		SetCoordinateValues();
		
		for (int i=0; i<10; i++)
		{
			if (peActivated[i])
			{
				lines[i].Draw();
				dataPointRedDots[i].SetActive(true);
			}
		}
		
	}
	#endregion




	#region DrawGraphLine() CALL THIS METHOD
	// ATTACH DRAWDATALINE TO THE DATA PROCESSOR SCRIPT
	public IEnumerator DrawGraphLine()
	{
		// A coroutine that the caller must start; the loading canvas stays visible until the
		// download finishes, and the whole range is then plotted.
		loadingCanvas.SetActive(true);
		
		yield return waitForDownload;
		
		loadingCanvas.SetActive(false);
		
		
		ExtractData(0, 0);
		DrawDataLine();
	}
	#endregion
	




	#region OPEN/CLOSE GRAPH WINDOWS
	// OPEN AND CLOSE GRAPH WINDOWS
	public void OpenGraphWindow()
	{
		try
		{
			// The window opens if at least one toggle anywhere is on; a NullReferenceException,
			// such as when allToggles is unset, opens it anyway.
			bool atLeastOneIsOn = false;
			
			for (int i=0, amountOfToggles=allToggles.Length; i<amountOfToggles; i++)
			{
				if (atLeastOneIsOn)
					break;
				
				if (allToggles[i].isOn)
					atLeastOneIsOn = true;
			}
					
			if (atLeastOneIsOn)
				graphWindow.SetActive(true);
			else
				graphWindow.SetActive(false);
		}
		catch (NullReferenceException)
		{
			graphWindow.SetActive(true);
		}
	}
	#endregion




	#region FIND MIN AND MAX VALUES
	// LOCATES THE MINIMUM AND MAXIMUM VALUES IN THE PLOTLISTS
	void FindMinMaxValues()
	{
		MinValues.Clear();
		MaxValues.Clear();
		
		for (int i=0; i<10; i++)
		{
			if (peActivated[i])
			{
				MinValues.Add(pePlotLists[i].Min());
				MaxValues.Add(pePlotLists[i].Max());
			}
		}
		
		// With no active series the old limits are kept, so the axes show the last range drawn.
		if (MinValues.Count() > 0)
		{
			LimitValues[0] = MinValues.Min();
			LimitValues[1] = MaxValues.Max();
		}
		
	}
	#endregion




	#region FIND INDEX [FROM UTC TO DATA LIST]
	
	// GET INDEX FROM UTC
	public int FindIndex(DateTime time)
	{
		DateTime tstart = DateTime.MaxValue;
		Int64    dTime  = tstart.Ticks;
		
		// Treats the samples as evenly spaced and uses the gap between the first two; with
		// one-minute spacing, a time five minutes after the earliest gives index 5. At least two
		// plot samples are needed.
		return (int)((time.Ticks - peUTCPlot.Min().Ticks) / (peUTCPlot[1].Ticks - peUTCPlot[0].Ticks));
	}
	#endregion




	#region FIND GRAPH LIMITS [FROM PIXELS TO COORDINATES]
	public void FindGraphLimits()
	{
		// The time range spans the plotted samples, and the pixel range is the stretched area's
		// left and right edges.
		xMinValue = peUTCPlot.Min().Ticks;
		xMaxValue = peUTCPlot.Max().Ticks;
		
		xMinPixel = LAstartx2;
		xMaxPixel = LAstartx2 + LAw2;
		
		// The labels are rewritten first because the y limits below are parsed back from their
		// text.
		SetCoordinateValues();
		
		yMinValue = double.Parse(yCoordsText[0]                   .text);
		yMaxValue = double.Parse(yCoordsText[yCoordsText.Length-1].text);
		
		yMinPixel = yCoordsTransform[2]                   .transform.position.y;
		yMaxPixel = yCoordsTransform[(yCoordsTransform.Length-1)].transform.position.y;
		
	}
	#endregion




	#region FIND XY COORDINATES
	// FIND COORDINATES IN VALUE FROM PIXEL NUMBER
	public DateTime FindXCoordinate(double position)
	{
		FindGraphLimits();
		
		// Linear interpolation from pixel to ticks; with pixels 100 to 900, position 500 gives the
		// midpoint time.
		return new DateTime((long)((xMaxValue - xMinValue) / (xMaxPixel - xMinPixel) * (position - xMinPixel) + xMinValue));
	}
	
	public double FindYCoordinate(double position)
	{
		FindGraphLimits();
		
		return (yMaxValue - yMinValue) / (yMaxPixel - yMinPixel) * (position - yMinPixel) + yMinValue;
	}
	
	public double FindYPixelNumber(double value)
	{
		FindGraphLimits();
		
		// The inverse of FindYCoordinate, mapping a value to a screen y between the bottom and top
		// label positions.
		return (yMaxPixel - yMinPixel) / (yMaxValue - yMinValue) * (value - yMinValue) + yMinPixel;
	}
	#endregion




	#region SET COORDINATE'S VALUES
	public void SetCoordinateValues()
	{
		long ticks1 = peUTCPlot[0]                        .Ticks;
		long ticks2 = peUTCPlot[peUTCPlot.Count() - 1].Ticks;
		
		LAstartx2 = linesArea2.transform.position.x;
		
		long tickValue;
		for (int i=0; i<xCoordsText.Length; i++)
		{
			// Each x label shows the time at its own screen x within the stretched area, so the
			// labels follow zoom and scrolling.
			tickValue = (long)((double)(ticks2 - ticks1) / LAw2 * (xCoordsTransform[2*i+2].position.x - LAstartx2) + ticks1);
			
			xCoordsText[i].text = new DateTime(tickValue).ToString("HH:mm");
		}
		
		
		yCoordsText[0]                  .text = (LimitValues[0]).ToString("####.00");
		yCoordsText[yCoordsText.Length-1].text = (LimitValues[1]).ToString("####.00");
		
		// Labels are evenly spaced; limits 0 and 100 with five labels give 0, 25, 50, 75 and 100.
		double difference = (LimitValues[1] - LimitValues[0]) / (yCoordsText.Length-1);
		
		for (int i=0; i<yCoordsText.Length; i++)
			yCoordsText[i].text = (difference * i + LimitValues[0]).ToString("####.00");
	}
	#endregion




	#region EXTRACT DATA
	void ExtractData(int i1, int i2)
	{
		peUTCPlot.Clear();
		for (int i=0; i<10; i++)
		{
			pePlotLists[i].Clear();
		}
		
		// An i2 of 0 means the full range, which starts at index 1 and, because endCount is
		// exclusive, stops before the last entry; 100 entries give indices 1 to 98.
		if (i2==0)
		{
			startCount = 1;
			endCount = PE_UTCFull.Count() - 1;
		}
		else
		{
			startCount = i1;
			endCount = i2;
		}
		
		
		for (int i=startCount; i<endCount; i++)
		{
			peUTCPlot.Add(PE_UTCFull[i]);
			for (int j=0; j<10; j++)
			{
				
				// Every series is copied whether or not it is active, so each full list must be at
				// least as long as PE_UTCFull up to endCount.
				pePlotLists[j].Add(peFullLists[j][i]);
			}
		}
	}
	#endregion




	#region SET ERROR VALUES
	public void SetError(string errorString)
	{
		errorWindow.SetActive(true);
		
		errorText.text = errorString;
	}
	#endregion




	#region SET MOUSE OVER GRAPH
	/// <summary>
	/// Set from outside; Update reads the flag to decide whether a click belongs to the graph.
	/// </summary>
	public void SetMouseOverGraphTrue()
	{
		mouseOverGraph = true;
	}

	public void SetMouseOverGraphFalse()
	{
		mouseOverGraph = false;
	}
	#endregion
	
	
	
	
	#region UPDATE GRAPH
	public void UpdateGraph()
	{
		ExtractData(0, 0);
		DrawDataLine();
	}
	
	#endregion




	#region UPDATE GRAPH POSITION
	public void UpdateGraphPositions()
	{
		// Records the current x as the base position that the horizontal scrollbar offsets from.
		LAstartX2Initial = linesArea2.transform.position.x;
	}

	#endregion

	




	#region DATAPOINT BUTTON CLICKED
	// FOR DATAPOINTS
	public void OnDataPointButtonClicked()
	{
		if (!loadingCanvas.activeInHierarchy)
		{
			// Switches the cursor, its line and its dots together; showing them also starts mouse
			// following at once.
			if (dataPointBoxParent.activeInHierarchy)
			{
				dataPointObject  .SetActive(false);
				dataPointVertLine.SetActive(false);
				dataPointDotsParent.SetActive(false);
			}
			else
			{
				dataPointObject.SetActive(true);
				dataPointVertLine.SetActive(true);
				dataPointDotsParent.SetActive(true);
				
				moveLine = true;
			}
			return;
		}
		
		SetError("Please wait for the data to load.");
		return;
	}
	#endregion

	
	
	
	#region DATAPOINT CURSORS
	// CHANGE CURSORS TO SHOW YOU CAN'T MOVE THE LINE WHEN OUTSIDE OF THE GRAPH
	public void SetEVRAFENCursor()
	{
		// A null texture restores the system cursor, and clicks then leave moveLine unchanged.
		Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto); 
		mouseInLineArea = false;
	}
	
	
	public void SetGraphCursor()
	{
		// The hotspot is the texture's centre, so the cursor image is centred on the pointer.
		hotSpot = new Vector2(dataPointCursorTexture.width/2, dataPointCursorTexture.height/2);
		Cursor.SetCursor(dataPointCursorTexture, hotSpot, CursorMode.Auto); 
		mouseInLineArea = true;
	}
	#endregion
	



	#region CALCULATE GRIDLINES POINTS 
	/// <summary>
	/// Points come in pairs, each pair the two ends of one full-height or full-width line; LAwidth
	/// 400 with spacing 100 gives x 0, 100, 200 and 300, or eight points. gridPixels must be
	/// positive or the loops never end.
	/// </summary>
	public List<Vector2> CalculateGridLines(int gridPixels)
	{
		// The same list object is cleared and returned on every call.
		pointsList.Clear();
		
		Vector2 point;
		
		for (int i=0; i<LAwidth; i += (gridPixels))
		{
			point.x = i;
			point.y = 0;
			pointsList.Add(point);
			
			point.x = i;
			point.y = LAheight;
			pointsList.Add(point);
		}
		
		for (int i=0; i<LAheight; i += (gridPixels))
		{
			point.x = 0;
			point.y = i;
			pointsList.Add(point);
			
			point.x = LAwidth;
			point.y = i;
			pointsList.Add(point);
		}
		
		return pointsList;
	}
	#endregion



	#region GRID METHODS

	public void OnGridLinesButtonClicked()
	{
		if (gridOptionsWindow.activeInHierarchy)
			gridOptionsWindow.SetActive(false);
		else
			gridOptionsWindow.SetActive(true);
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


	public void UpdateGrid()
	{
		if (!gridline.active) 
			gridline.active = true;			
		
		gridline.points2.Clear();
		// After this assignment the grid line holds pointsList itself, so the Clear above and the
		// next calculation act on the same list.
		gridline.points2 = CalculateGridLines((int)gridDensitySlider.value);
		gridline.Draw();
	}

	#endregion





	#region SAVE SCREENSHOTS
	public void OnSaveButtonClicked()
	{
		if (!loadingCanvas.activeInHierarchy)
		{
			// The coroutine reads the graph-area fields only after its end-of-frame wait, so it
			// uses the values refreshed just below.
			StartCoroutine(SaveScreenShot());
			
			// Update sizes in case they changed.
			GArt    = graphArea.transform         as RectTransform;
			GAwidth = (int)GArt.rect.width;
			GAheight= (int)GArt.rect.height;
			GAstartX= graphArea.transform.position.x - GAwidth /2;
			GAstartY= graphArea.transform.position.y - GAheight/2;
		}
		else
		{
			SetError("Please wait for the data to load.");
		}
	}

	
	IEnumerator SaveScreenShot()
	{
		// Waiting for the end of the frame makes ReadPixels read the finished frame.
		yield return waitBeforeSave;
		
		Texture2D SaveImage = new Texture2D(GAwidth, GAheight);
		// The read region starts two pixels inside the lower-left corner and is two pixels
		// shorter.
		Rect rect           = new Rect(GAstartX + 2, GAstartY + 2, GAwidth, GAheight-2);
		SaveImage.ReadPixels(rect, 0,0);
		SaveImage.Apply();
		
		byte[] byteArray = SaveImage.EncodeToPNG();
		
		Destroy(SaveImage);
		
		// Each save writes the same file name on the desktop and replaces any earlier screenshot.
		string filePath     = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "ScreenShot.png");
		
		try
		{
			File.WriteAllBytes(filePath, byteArray);
		}
		catch (ArgumentException)
		{
			
		}
	}
	#endregion

	
	
	
	#region RANGE SETTINGS
	public void OnRangeButtonClicked()
	{
		if (rangeOptionsWindow.activeInHierarchy)
			rangeOptionsWindow.SetActive(false);
		else
			rangeOptionsWindow.SetActive(true);
	}
	
	
	public void OnRangeChanged()
	{
		bool canContinue = true;
		
		try
		{
			// The inputs are read as day, month and year at indices 0, 1 and 2. A parse failure
			// keeps the previous start date, and the checks below still run on it.
			startDateTime = new DateTime(Convert.ToInt32(inputArray[2].text), Convert.ToInt32(inputArray[1].text), Convert.ToInt32(inputArray[0].text));
		}
		catch (ArgumentOutOfRangeException)
		{
			canContinue = false;
			SetError("Please enter a valid date (DD/MM/YYYY).");
		}
		catch (FormatException)
		{
			canContinue = false;
			SetError("Please enter a valid date (DD/MM/YYYY).");
		}
		
		// Several checks can fail together; each calls SetError, so the last message is the one
		// shown.
		if (startDateTime < new DateTime(2015,1,21))
		{
			canContinue = false;
			SetError("Data is only available from 21/01/2015. Please insert a later start date.");
		}
		
		if (startDateTime > DateTime.UtcNow)
		{
			canContinue = false;
			SetError("Dates must not be in the future.");
		}
		
		if (canContinue)
		{
			// Enumerating to completion runs the whole read in this frame and ignores any yields,
			// so the data is ready before ExtractData.
			IEnumerator reading = DP.ReadFilePE();
			while (reading.MoveNext()) { }
			ExtractData(0, 0);
			DrawDataLine();
			rangeOptionsWindow.SetActive(false);
		}
		
	}
	#endregion




	#region ZOOM METHODS
	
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
	
	
	public void OnZoomHorizontalBarValueChanged()
	{
		// The width is read from sizeDelta, so it reflects the last zoom.
		LAw2 	 = LArt2.sizeDelta.x;
		LAstartX = linesArea.transform.position.x - LAwidth /2;
		LAstartY = linesArea.transform.position.y - LAheight/2;
		
		Vector3 pos = linesArea2.transform.position;
		// The scrollbar value between 0 and 1 shifts the area left by that share of its overflow;
		// LAw2 1600, LAwidth 800 and value 0.5 move it 400 left of its base position.
		pos.x = LAstartX2Initial - (zoomHorizontalScrollBar.value) * (LAw2 - LAwidth);
		linesArea2.transform.position = pos;
		
		
		LAstartx2 = linesArea2.transform.position.x;
		
		LAw2 	 = LArt2.sizeDelta.x;
		
		SetCoordinateValues();
	}
	
	
	public void OnZoomSliderValueChanged()
	{
		// The width is the initial width divided by the slider value; an initial width of 800 and
		// a value of 0.5 give 1600.
		float w = LAw2Initial / zoomSlider.value;
		
		LArt2.sizeDelta = new Vector2(w,	LArt2.sizeDelta.y);
		LAw2 = LArt2.sizeDelta.x;
		
		OnZoomHorizontalBarValueChanged();
		// A full redraw is needed because the pixel scale depends on the new width.
		UpdateGraph();
	}
	#endregion




	#region PLASMA ENVIRONMENT TOGGLE FUNCTIONS
	
	
	[NonSerialized] public Toggle[] peToggles;
	public GameObject peTogglesParent;
	
	public GameObject allTogglesParent;
	Toggle[] allToggles;
	
	
	
	/// <summary>
	/// Series numbers 0 to 9, used to index the per-series arrays and the toggle list.
	/// </summary>
	[NonSerialized] public int iP1;
	[NonSerialized] public int iP2 = 1;
	[NonSerialized] public int iP3 = 2;
	[NonSerialized] public int iP4 = 3;
	[NonSerialized] public int iP5 = 4;
	[NonSerialized] public int iP6 = 5;
	[NonSerialized] public int iP7 = 6;
	[NonSerialized] public int iP8 = 7;
	
	[NonSerialized] public int iDe1 = 8;
	[NonSerialized] public int iDe4 = 9;
	
	
	public void PEToggleFunction(int i)
	{
		Debug.Log("/Users/ZalneTo/bin/evrafen_unity/Assets/Resources/DataFiles/SpaceWeatherCSVs/ace_epam_32s-pt2.csv");
		
		
		// With no toggle list the series is treated as switched on.
		bool togIsOn = true;
		
		if (peToggles != null)
			togIsOn = peToggles[i].isOn;
		
		OpenGraphWindow();
		peGraphWindowRectTransform.SetAsLastSibling();
		
		legendEntries[i].SetActive(togIsOn);
		lineObjects  [i].SetActive(togIsOn);
		
		peActivated  [i]					= togIsOn;
		dataPointPanels[i].SetActive(togIsOn);
		dataPointRedDots[i].SetActive(togIsOn);
		
		
		// Data is reread only when a series is switched on; switching one off only redraws from
		// the lists already loaded.
		if (togIsOn)
		{
			IEnumerator reading = DP.ReadFilePE();
			while (reading.MoveNext()) { }
		}
		
		ExtractData(0, 0);
		DrawDataLine();
	}
	
	
	
	
	
	public void OnP1ToggleClicked()
	{
		PEToggleFunction(iP1);
		
		// The proton particle system follows this toggle's state after the graph is updated.
		if (!peToggles[iP1].isOn)		// If toggle has been turned OFF.
			SE.protonParticleSystemGO.SetActive(false);
		else							// If toggle has been turned  ON.
			SE.protonParticleSystemGO.SetActive(true);
	}
	
	public void OnP2ToggleClicked()
	{
		PEToggleFunction(iP2);
	}
	
	public void OnP3ToggleClicked()
	{
		PEToggleFunction(iP3);
	}
	
	public void OnP4ToggleClicked()
	{
		PEToggleFunction(iP4);
	}
	
	public void OnP5ToggleClicked()
	{
		PEToggleFunction(iP5);
	}
	
	public void OnP6ToggleClicked()
	{
		PEToggleFunction(iP6);
	}
	
	public void OnP7ToggleClicked()
	{
		PEToggleFunction(iP7);
	}
	
	public void OnP8ToggleClicked()
	{
		PEToggleFunction(iP8);
	}
	
	public void OnDe1ToggleClicked()
	{
		// The electron particle system follows this toggle's state before the graph is updated.
		if (!peToggles[iDe1].isOn)		// If toggle has been turned OFF.
			SE.electronParticleSystemGO.SetActive(false);
		else							// If toggle has been turned  ON.
			SE.electronParticleSystemGO.SetActive(true);
		
		PEToggleFunction(iDe1);
	}
	
	public void OnDe4ToggleClicked()
	{
		PEToggleFunction(iDe4);
	}
	#endregion
}
