using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
/// <summary>
/// Plots up to eight alpha series loaded by DataProcessor against UTC time. Adds a draggable
/// data-point line, grid, zoom and screenshot saving.
/// </summary>
public class AlphaGraph : MonoBehaviour{

	public GameObject dataProcessorObject;
	DataProcessor DP;
	public GameObject alertLevelsObject;
	AlertLevels AL;
	public GameObject loadingCanvas;
	public GameObject errorWindow;
	public Text errorText;

	public GameObject xCoordsParent;
	public GameObject yCoordsParent;
	Text[] xCoordsText;
	Text[] yCoordsText;

	public GameObject graphWindow;	//Main graph window
	RectTransform graphWindowRectTransform; //Rect Transform main graph window

	public GameObject alphaGraphWindow;	//The graph panel for the XRS data
	RectTransform alphaGraphWindowRectTransform;

	public GameObject rangeOptionsWindow;
	public Text titleRangeText;

	public GameObject dateInputs;
	InputField[]inputArray;
	/// <summary>
	/// Evaluated once at construction: one day before the current UTC time.
	/// </summary>
	[NonSerialized] public DateTime startDateTime = DateTime.UtcNow.Subtract(new TimeSpan(1, 0, 0, 0));

	/// <summary>
	/// Sizes every per-line array. The loops written with a literal 8 must agree with it.
	/// </summary>
	static int numberOfLines = 8;
	public GameObject[] legendEntries = new GameObject[numberOfLines];
	public GameObject[] lineObjects = new GameObject[numberOfLines];
	[NonSerialized] public VectorLine[] lines = new VectorLine[numberOfLines];

	//var for drawing the grid lines
	public GameObject gridLineObject;
	VectorLine gridline;
	int gridPixels;
	public Slider gridDensitySlider;
	public GameObject gridOptionsWindow;
	public Toggle gridOnToggle;
	List<Vector2> pointsList = new List<Vector2>();

	public GameObject graphArea;
	RectTransform GArt;
	int GAwidth;
	int GAheight;
	float GAstartX;
	float GAstartY;

	public GameObject linesArea;
	RectTransform LArt;
	[NonSerialized] public int LAwidth;
	[NonSerialized] public int LAheight;
	[NonSerialized] public float LAstartX;
	[NonSerialized] public float LAstartY;

	Vector3 savedMousePos;
	Vector3 initialPosition;
	public Texture2D dataPointCursorTexture;
	Vector2 hotSpot;
	bool mouseInLineArea;
	public GameObject dataPointObject; //Object that holds the datapont values
	public Text[] dataPointTextboxes = new Text[numberOfLines];
	public GameObject[] dataPointRedDots = new GameObject[numberOfLines];
	bool moveLine;
	public GameObject[] dataPointPanels = new GameObject[numberOfLines];
	public GameObject dataPointBoxParent;
	public GameObject dataPointDotsParent;
	public Text dataPointUTC;
	public GameObject dataPointVertLine; //Verticle line attached to the mouse pointer
	Transform[] xCoordsTransform;
	Transform[] yCoordsTransform;
	double yMinValue;
	double yMaxValue;
	double yMinPixel;
	double yMaxPixel;
	long xMinValue;
	long xMaxValue;
	double xMinPixel;
	double xMaxPixel;

	List<double> MinValues = new List<double>();
	List<double> MaxValues = new List<double>();
	double[] LimitValues; //y min value, y max value.
	[NonSerialized] public List<DateTime> alphaUTCFull = new List<DateTime>(); //Full amount of UTC times available with 2 sec increments
	/// <summary>
	/// Ten slots, but Awake fills only the first eight, so slots 8 and 9 stay null.
	/// </summary>
	[NonSerialized] public List<double>[] alphaPlotLists = new List<double>[10]; //Initialised in Awake() with 8 spaces.
	[NonSerialized] public List<double>[] alphaFullLists = new List<double>[10]; //Initialised in Awake() with 8 spaces.
	[NonSerialized] public List<DateTime> alphaUTCArray = new List<DateTime>(); //UTC Times
	bool[] alphaActivated = new bool[numberOfLines]; //Whether you want to show, for example, A1 line or not
	double shortScale; //Scale to convert, for example, the alpha 1 values from the data file to fit pixel range
	double longScale; //Scale to convert, for example, the alpha 2 values from the data file to fit pixel range
	double utcScale; //Scale to convert the utc array values from the data file to fit pixel range
	double a1Scale; //Scale to convert the height of the graph to the pixel range
	int[] shortXrayScaled; //Non-scaled to fit pixel range, values of, e.g. alpha 1.
	int[] longXrayScaled; //Non-scaled to fit pixel range, values of, e.g. alpha 2.
	int[] utcScaled; //Non-scaled to fit pixel range, UTC x coordaintes values of the numbers above.
	int[] aScaled;

	public GameObject zoomInOptionsWindow;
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
	RectTransform zoomScrollBarGOrt;
	public Slider zoomSlider;

	//Toggles for show/hide lines
	public GameObject alphaTogglesParent;
	[NonSerialized] public Toggle[] alphaToggles;
	public GameObject allTogglesParent;
	Toggle[] allToggles;
	//Variables for the index indicating which alpha is which. The actual numbers will not match on our graphs
	//because of our legend and toggle order.
	[NonSerialized] public int iA1;
	/// <summary>
	/// These map each toggle handler to a line slot. iA1 is left at its default of 0.
	/// </summary>
	[NonSerialized] public int iA2 = 1;
	[NonSerialized] public int iA3 = 2;
	[NonSerialized] public int iA4 = 3;
	[NonSerialized] public int iA5 = 4;
	[NonSerialized] public int iA6 = 5;
	[NonSerialized] public int iA7 = 6;
	[NonSerialized] public int iA8 = 7;

	#region StarterFunctions
	void Awake(){
		for (int i = 0; i < 8; i++){
			alphaPlotLists[i] = new List<double>();
			alphaFullLists[i] = new List<double>();
		}

		alphaToggles = alphaTogglesParent.GetComponentsInChildren<Toggle>();
		allToggles = allTogglesParent.GetComponentsInChildren<Toggle>();

		graphWindowRectTransform = graphWindow.GetComponent<RectTransform>();
		alphaGraphWindowRectTransform = alphaGraphWindow.GetComponent<RectTransform>();
		DP = dataProcessorObject.GetComponent<DataProcessor>();
		AL = alertLevelsObject.GetComponent<AlertLevels>();
		// Built after DP is assigned, because the lambda reads DP.textfile each time it is polled.
		waitForDownload = new WaitUntil(() => DP.textfile.isDone);
		waitBeforeSave = new WaitForEndOfFrame();
		for (int i = 0; i < numberOfLines; i++)
			lines[i] = lineObjects[i].GetComponent<VectorObject2D>().vectorLine;
		gridline = gridLineObject.GetComponent<VectorObject2D>().vectorLine;
		xCoordsText = xCoordsParent.GetComponentsInChildren<Text>();
		yCoordsText = yCoordsParent.GetComponentsInChildren<Text>();
		errorText = errorText.GetComponent<Text>();
		titleRangeText = titleRangeText.GetComponent<Text>();
		inputArray = dateInputs.GetComponentsInChildren<InputField>();

		GArt = (RectTransform)graphArea.transform;
		GAwidth = (int)GArt.rect.width;
		GAheight = (int)GArt.rect.height;
		// Centre minus half size, using integer halves: a width of 501 gives an offset of 250.
		GAstartX = graphArea.transform.position.x - (GAwidth/2);
		GAstartY = graphArea.transform.position.y - (GAheight/2); 

		//holds height, width and position values for the lines area
		LArt = (RectTransform)linesArea.transform;
		LAwidth = (int)LArt.rect.width;
		LAheight = (int)LArt.rect.height;
		LAstartX = linesArea.transform.position.x - (LAwidth/2);
		LAstartY = linesArea.transform.position.y - (LAheight/2); 

		LimitValues = new double[2];
		xCoordsTransform = xCoordsParent.GetComponentsInChildren<Transform>();
		yCoordsTransform = yCoordsParent.GetComponentsInChildren<Transform>();

		LArt2 = (RectTransform)linesArea2.transform;
		LAw2 = (int)LArt2.rect.width;
		LAh2 = (int)LArt2.rect.height;
		LAw2Initial = LAw2;
		LAh2Initial = LAh2;
		LAstartx2 = linesArea2.transform.position.x;
		LAstarty2 = linesArea2.transform.position.y;
		// Base position for horizontal scrolling. OnZoomHorizontalBarValueChanged offsets from it.
		LAstartX2Initial = linesArea2.transform.position.x;
		// Needs gridline, LAwidth and LAheight, so it must stay after they are set.
		UpdateGrid();
	}

	void Update(){
		// Each click inside the lines area flips moveLine: one click freezes the line, the next
		// resumes following the mouse.
		if (Input.GetMouseButtonDown(0) && mouseOverGraph){
			alphaGraphWindowRectTransform.SetAsLastSibling();
			if (dataPointBoxParent.activeInHierarchy && mouseInLineArea && !loadingCanvas.activeInHierarchy){//Toggles moveLine to true or not
				moveLine = !moveLine;
			}
		}

		if (dataPointBoxParent.activeInHierarchy && moveLine && !loadingCanvas.activeInHierarchy){ //If we're not on onFirstOpen and the line is moving
			FindGraphLimits(); //Finds boundaries of the graph
			double newPostionx = Input.mousePosition.x; //The mouse postion is expressed in pixels
			// Clamped to the lines area, so the time lookup stays inside the plotted range.
			if (newPostionx < xMinPixel){ //If the mouse is less than the min graph pixel value (ie. hasn't gone off the graph)
				newPostionx = xMinPixel; //Then don't move the line past that point
			}
			if (newPostionx > xMaxPixel){
				newPostionx = xMaxPixel;
			}
			DateTime tme = FindXCoordinate(newPostionx); //Finds the time associated with that pixel on the x axis
			int index = FindIndex(tme); //Finds the corresponding index in the file for that time
			if (index < 0) //The data file doesn't always start at midnight but the app will time travel to that point if we let it go before that time
				index = 0; //So don't let it happen

			Vector3 tempVect;
			double newYvalue = 0;
			double ypixel = 0;
			for (int i = 0; i < numberOfLines; i++){
				if (alphaActivated[i]){
					// The clamp lowers index for all later lines too, not just this one.
					if (index > alphaPlotLists[i].Count() - 1){ //The datafile sometimes ends before 23:59:58 UTC and other times goes to the next day
						index = alphaPlotLists[i].Count() - 1; // So don't let it go beyond the last point
					}
					newYvalue = alphaPlotLists[i][index]; //Get the value from the data array
					ypixel = FindYPixelNumber(newYvalue); //Convert the value to a pixel number on the graph
					tempVect.x = (float)newPostionx;
					tempVect.y = (float)ypixel;
					tempVect.z = 0;
					dataPointRedDots[i].transform.position = tempVect;
					// A value of exactly zero is shown as NO DATA, so a real zero reading is
					// indistinguishable from a missing one.
					if (newYvalue == 0){
						dataPointTextboxes[i].text = "NO DATA";
					}
					else{
						dataPointTextboxes[i].text = newYvalue.ToString("####.###E00");
					}
				}
			}

			tempVect.x = (float)newPostionx;
			tempVect.y = dataPointVertLine.transform.position.y;
			tempVect.z = 0;
			dataPointVertLine.transform.position = tempVect;
			dataPointUTC.text = tme.ToString("HH:mm");
			// The time goes to AlertLevels only while this window sits at sibling index 5.
			if (alphaGraphWindowRectTransform.GetSiblingIndex() == 5){
				AL.dataPointLineValue = tme;
				Debug.Log(tme);
			}

		}
	}
	#endregion
	#region Calculations
	void ConvertDataToPixels(){
		//Works out the scale needed to fit the utc array into the window width
		double utcRange = alphaUTCArray.Last().Subtract(alphaUTCArray.First()).TotalMinutes;
		utcScale = LAw2 / utcRange;

		Vector2 tempVect;
		utcScaled = new int[alphaUTCArray.Count()];
		for(int i = 0; i < alphaUTCArray.Count(); i++){
			utcScaled[i] = (int)(alphaUTCArray[i].Subtract(alphaUTCArray.First()).TotalMinutes * utcScale);
		}

		for (int j = 0; j < 8; j++){
			if (alphaActivated[j]){
				lines[j].points2.Clear();
				aScaled = new int[alphaPlotLists[j].Count()];
				// Stops two short of the end, so the final two samples are never plotted.
				for (int i = 0; i < alphaPlotLists[j].Count()-2; i++){
					// Linear map of LimitValues onto 0..LAheight. With limits 0 and 10, LAheight
					// 200 and value 2.5, the result is 50 px.
					aScaled[i] = (int)(LAheight / (LimitValues[1] - LimitValues[0]) * (alphaPlotLists[j][i] - LimitValues[0]));
					tempVect.x = utcScaled[i];
					tempVect.y = aScaled[i];
					lines[j].points2.Add(tempVect);
				}
			}

		}
	}

	void DrawDataLine(){
		// Order matters: limits first, then pixels, which read LimitValues, then axis labels.
		FindMinMaxValues();
		ConvertDataToPixels();
		SetCoordinateValues();
		for (int i = 0; i < 8; i++){
			if (alphaActivated[i]){
				lines[i].Draw();
				dataPointRedDots[i].SetActive(true);
			}
		}
	}

	WaitUntil waitForDownload; //Wait until data has downloaded from NOAA to start drawing a line
	public IEnumerator DrawGraphLine(){
		loadingCanvas.SetActive(true);

		yield return (waitForDownload);
		loadingCanvas.SetActive(false);
		// Passing 0, 0 selects the full-range branch of ExtractData.
		ExtractData(0, 0); //Create arrays of correct range
		DrawDataLine();
	}

	// Extracts the lower and upper range of the data within the date ranges given
	void ExtractData(int i1, int i2){
		alphaUTCArray.Clear();
		for (int i = 0; i < 8; i++){
			alphaPlotLists[i].Clear();
		}
		int startIndex;
		int endIndex;

		// A zero i2 means the full list without its first and last samples, since endIndex is
		// exclusive.
		if (i2 == 0){
			startIndex = 1;
			endIndex = alphaUTCFull.Count() - 1;
		}
		else{
			startIndex = i1;
			endIndex = i2;
		}

		for (int i = startIndex; i < endIndex; i++){ //Starts from index 1 because @ 23:59:57 UTC there is a spike in all graphs
													 //ie. all graphs have spike at the beginning and the second to last point and then jump to 0 after that
			alphaUTCArray.Add(alphaUTCFull[i]); //Add time
			for (int j = 0; j < 8; j++){ //Loop for setting the y values of each variable.
				alphaPlotLists[j].Add(alphaFullLists[j][i]);
			}
		}
	}

	void FindMinMaxValues(){
		MinValues.Clear();
		MaxValues.Clear();
		for (int i = 0; i < 8; i++){ //NEED TO LOOP THROUGH ALL 8 ALPHA LINES TO GET THE HIGHEST AND LOWEST Y VALUES FOR THE RANGE
			if (alphaActivated[i]){
				MinValues.Add(alphaPlotLists[i].Min());
				MaxValues.Add(alphaPlotLists[i].Max());
			}
		}
		// With no line active, LimitValues keep their previous values, which start at 0 and 0.
		if (MinValues.Count() > 0){
			LimitValues[0] = MinValues.Min();
			LimitValues[1] = MaxValues.Max();
		}
	}

	// Finds Day/Time of mouse position on X axis
	public int FindIndex(DateTime tme){
		// Assumes evenly spaced samples and at least two of them. With 2 s spacing, a time 10 s
		// after the earliest sample gives index 5.
		return (int)((tme.Ticks - alphaUTCFull.Min().Ticks)/(alphaUTCFull[1].Ticks-alphaUTCFull[0].Ticks));
	}

	// find lower and upper limit values of the graph area
	public void FindGraphLimits(){
		// Midnight of the start day in ticks: a start time of 14:30:15 gives 00:00:00 on the same
		// day.
		xMinValue = startDateTime.Subtract(new TimeSpan(startDateTime.Hour, startDateTime.Minute, startDateTime.Second)).Ticks;
		xMaxValue = alphaUTCFull.Max().Ticks;

		xMinPixel = (double)LAstartx2;
		xMaxPixel = LAstartx2 + LAw2;

		// SetCoordinateValues reassigns xMinValue and xMaxValue from alphaUTCArray, replacing the
		// two values computed above.
		SetCoordinateValues();

		yMinValue = LimitValues[0];
		yMaxValue = LimitValues[1];

		// GetComponentsInChildren includes the parent transform itself at index 0, so these
		// indices depend on the child order.
		yMinPixel = (double)yCoordsTransform[2].transform.position.y;
		yMaxPixel = (double)yCoordsTransform[yCoordsTransform.Length - 1].transform.position.y;
	}

	// finds the x axis value (date/time) to the corresponding pixel value
	public System.DateTime FindXCoordinate(double position){
		FindGraphLimits();
		// Ticks per pixel times the pixel offset. Example: 86400 s over 864 px is 100 s per pixel,
		// so 50 px past the left edge gives start + 5000 s.
		return new DateTime((long)((((xMaxValue - xMinValue) / (xMaxPixel - xMinPixel)) * (position - xMinPixel)) + xMinValue));
	}

	// finds the y axis value (double) to the corresponding pixel value
	public double FindYCoordinate(double position){
		FindGraphLimits();
		return (((yMaxValue - yMinValue) / (yMaxPixel - yMinPixel)) * (position - yMinPixel)) + yMinValue;
	}

	public double FindYPixelNumber(double value){
		FindGraphLimits();
		// Inverse of FindYCoordinate: maps a value to its screen y between the lowest and highest
		// label positions.
		return (((yMaxPixel - yMinPixel) / (yMaxValue - yMinValue)) * (value - yMinValue)) + yMinPixel;
	}

	// Shows/Hides the Graph window with labels
	public void OpenGraphWindow(){
		try{//Try and Catch for onFirstOpen
			bool linesVisible = false;
			// Stops at the first toggle that is on; the window hides only when every toggle is
			// off.
			for (int i = 0, j = allToggles.Length; i < j; i++){ //First checks si any lines visible - if not, close window
				if (linesVisible)
					break;
				if (allToggles[i].isOn){
					linesVisible = true;
				}
			}
			graphWindow.SetActive(linesVisible);
		}
		catch (System.NullReferenceException){ //When starting a new session, have to signify it hasn't been done before - won't draw lines!
			graphWindow.SetActive(true);
		}

	}

	// Finds the y axis values and x axis values of the graph window and write them in text
	public void SetCoordinateValues(){
		LAstartx2 = linesArea2.transform.position.x;

		xMinValue = alphaUTCArray.Min().Ticks;
		xMaxValue = alphaUTCArray.Max().Ticks;
		for (int i = 0; i < xCoordsText.Length; i++){
			long xCoordValueNumber = (long)((((double)(xMaxValue - xMinValue) / LAw2) * (xCoordsTransform[(i * 2) + 2].position.x - LAstartx2)) + xMinValue);
			xCoordsText[i].text = new DateTime(xCoordValueNumber).ToString("HH:mm");
		}

		yCoordsText[0].text = LimitValues[0].ToString("####.00##");
		yCoordsText[yCoordsText.Length - 1].text = LimitValues[1].ToString("####.00##");

		// Even label spacing: limits 0 and 10 with six labels give a step of 2.
		double yrange = (LimitValues[1] - LimitValues[0]) / (yCoordsText.Length - 1);
		for (int i = 0; i < yCoordsText.Length; i++){
			yCoordsText[i].text = ((yrange * i) + LimitValues[0]).ToString("####.00##");
		}
	}

	//Error handler - shows canvas with an error message
	public void SetError(string errorString){
		errorWindow.SetActive(true);
		errorText.text = errorString;
	}

	public void UpdateGraph(){
		ExtractData(0, 0);
		DrawDataLine();
	}

	public void UpdateGraphPositions(){
		LAstartX2Initial = linesArea2.transform.position.x;
	}

	//Attached to Datapoint button: toggles the draggable red datapoint line thing
	public void OnDataPointButtonClicked(){
		if (!loadingCanvas.activeInHierarchy){
			if (dataPointBoxParent.activeInHierarchy){
				dataPointObject.SetActive(false);
				dataPointVertLine.SetActive(false);
				dataPointDotsParent.SetActive(false);
			}
			else{
				dataPointObject.SetActive(true);
				dataPointVertLine.SetActive(true);
				dataPointDotsParent.SetActive(true);
				moveLine = true;
			}
		}
		else{
			SetError("Please wait for the data to load.");
		}
	}
	//Checks if mouse is over this window - in order to raise the z index above others
	bool mouseOverGraph = false;
	public void SetMouseOverGraphTrue(){
		mouseOverGraph = true;
	}
	public void SetMouseOverGraphFalse(){
		mouseOverGraph = false;
	}
	//Attached to EventTrigger Entry in Inspector for main graph area - so you know you can click inside the window and NOT in the window area.
	public void SetEVRAFENCursor(){
		Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		mouseInLineArea = false;
	}
	public void SetGraphCursor(){
		// Puts the cursor hotspot at the texture centre.
		hotSpot = new Vector2(dataPointCursorTexture.width / 2, dataPointCursorTexture.height / 2);
		Cursor.SetCursor(dataPointCursorTexture, hotSpot, CursorMode.Auto);
		mouseInLineArea = true;
	}


	//Calculates the positions of the gridlines - creates a list of points based on a given pixel spacing
	public List<Vector2> CalculateGridLines(int gridPixels){
		pointsList.Clear();
		Vector2 tempPoint;

		// gridPixels must be at least 1. A zero step never advances, so the slider minimum must
		// stay at or above 1.
		for (int i = 0; i < LAwidth; i += gridPixels){ //Creates vertical lines across x axis
			tempPoint.x = i;
			tempPoint.y = 0;
			pointsList.Add(tempPoint);
			tempPoint.x = i;
			tempPoint.y = LAheight;
			pointsList.Add(tempPoint);
		}

		for (int i = 0; i < LAheight; i += gridPixels){ //Creates horizontal lines across y axis
			tempPoint.x = 0;
			tempPoint.y = i;
			pointsList.Add(tempPoint);
			tempPoint.x = LAwidth;
			tempPoint.y = i;
			pointsList.Add(tempPoint);
		}

		return pointsList;
	}

	public void OnGridLinesButtonClicked(){
		if (gridOptionsWindow.activeInHierarchy){ //Toggles if the grid lines options window is active in hierarchy
			gridOptionsWindow.SetActive(false);
		}
		else{
			gridOptionsWindow.SetActive(true);
		}
	}

	public void OnGridToggle(){ //Toggles whether grid lines are shown
		if (gridOnToggle.isOn){
			gridDensitySlider.interactable = true;
			gridLineObject.SetActive(true);
			UpdateGrid();
		}
		else{
			gridDensitySlider.interactable = false;
			gridLineObject.SetActive(false);
			gridOptionsWindow.SetActive(false);
		}
	}

	public void UpdateGrid(){
		if (!gridline.active)
			gridline.active = true;
		gridline.points2.Clear();
		// The line now holds pointsList itself, so later CalculateGridLines calls rewrite its
		// points in place.
		gridline.points2 = CalculateGridLines((int)gridDensitySlider.value);
		gridline.Draw();
	}

	//Called from SaveButton - takes a screenshot of the graph area
	public void OnSaveButtonClicked(){
		if (!loadingCanvas.activeInHierarchy){
			// The coroutine runs only to its first yield here, so the sizes below are updated
			// before the pixels are read.
			StartCoroutine(SaveScreenShot());
			GArt = (RectTransform)graphArea.transform;
			GAwidth = (int)GArt.rect.width;
			GAheight = (int)GArt.rect.height;
			GAstartX = graphArea.transform.position.x - (GAwidth/2);
			GAstartY = graphArea.transform.position.y - (GAheight/2); 
		}
		else{
			SetError("Please wait for the data to load.");
		}
	}

	WaitForEndOfFrame waitBeforeSave;
	IEnumerator SaveScreenShot(){
		yield return waitBeforeSave; //Waits one frame after checkbox is clicked, so you don't save a screenshot of the checkbox being ticked
									 //Create a new texture with the width and height of the screen
		Texture2D ScreenshotImage = new Texture2D(GAwidth, GAheight);
		//Read the pixels in the Rect starting at 0,0 and ending at the screen's width and height
		Rect GAreaRect = new Rect(GAstartX + 2, GAstartY + 2, GAwidth - 2, GAheight - 2);
		// Reads from the render target active at the end of the frame.
		ScreenshotImage.ReadPixels(GAreaRect, 0, 0);
		ScreenshotImage.Apply();
		//Encode the image into a PNG
		byte[] bytes = ScreenshotImage.EncodeToPNG();
		//Destroy the image for touch up
		Destroy(ScreenshotImage);
		//Get the path to the desktop
		string destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ScreenShot.png");
		// Only ArgumentException is caught; IO failures still propagate.
		try{
			//Write the PNG bytes to the desired path
			File.WriteAllBytes(destination, bytes);   //Picked desktop as image file save path for users
		}
		catch(ArgumentException){
		}
	}

	//Called when the range button is clicked - toggles the range options window
	public void OnRangeButtonClicked(){
		if (rangeOptionsWindow.activeInHierarchy){
			rangeOptionsWindow.SetActive(false);
		}
		else{
			rangeOptionsWindow.SetActive(true);
		}
	}

	public void OnRangeChanged(){
		bool safeToChange = true;
		try{
			// Inputs are day, month and year in that order, reversed for the DateTime constructor.
			startDateTime = new DateTime(Convert.ToInt32(inputArray[2].text), Convert.ToInt32(inputArray[1].text), Convert.ToInt32(inputArray[0].text));
		}
		catch (ArgumentOutOfRangeException){
			safeToChange = false;
			SetError("Please enter a valid date (DD/MM/YYYY).");
		}
		catch (FormatException){
			safeToChange = false;
			SetError("Please enter a valid date (DD/MM/YYYY).");
		}
		if (startDateTime < new DateTime(2015, 1, 21)){ //Earliest data on NOAA site is 21/01/2015
			safeToChange = false;
			SetError("Data is only available from 21/01/2015. Please insert a later start date.");
		}
		if (startDateTime > DateTime.UtcNow){
			safeToChange = false;
			SetError("Dates must not be in the future.");
		}
		if (safeToChange){
			// Drains the enumerator in the same frame, so any yield inside it is not waited on.
			IEnumerator reading = DP.ReadFileAlpha();
			while (reading.MoveNext()) { }
			ExtractData(0, 0);
			DrawDataLine();
			rangeOptionsWindow.SetActive(false);
		}
	}
	#endregion

	public void OnZoomInButtonClicked(){
		if (zoomInOptionsWindow.activeInHierarchy){ //Toggles if the zoom options window is active in hierarchy
			zoomInOptionsWindow.SetActive(false);
		}
		else{
			zoomInOptionsWindow.SetActive(true);
			zoomScrollBarGO.SetActive(true);
			OnZoomSliderValueChanged();
		}
	}

	//Scroll Bar change method - changes the width of the line area that can be scrolled with the scroll bar
	//and adjusts the position of the lines area according to how far you scroll
	public void OnZoomHorizontalBarValueChanged(){
		LAw2 = LArt2.sizeDelta.x; //Gets the updated value of the line area (which will be stretched)

		LAstartX = linesArea.transform.position.x - (LAwidth / 2);
		LAstartY = linesArea.transform.position.y - (LAheight / 2);

		LAstartx2 = linesArea2.transform.position.x;

		Vector3 tempVector = linesArea2.transform.position;
		// Scroll value 0..1 shifts the area left by up to LAw2 - LAwidth. With LAw2 1000, LAwidth
		// 400 and value 0.5, the shift is 300 px.
		tempVector.x = LAstartX2Initial - (zoomHorizontalScrollBar.value * (LAw2 - LAwidth));
		linesArea2.transform.position = tempVector;
		LAstartx2 = linesArea2.transform.position.x;
		LAw2 = LArt2.sizeDelta.x;
		

		SetCoordinateValues();
	}

	//Changes the width of the lines area to make it stretchier
	public void OnZoomSliderValueChanged(){
		LAw2 = LArt2.sizeDelta.x;
		LAstartX = linesArea.transform.position.x - (LAwidth / 2);
		LAstartY = linesArea.transform.position.y - (LAheight / 2);

		LAstartx2 = linesArea2.transform.position.x;

		// Slider must be above zero. A value of 0.5 doubles the width, zooming in.
		float newSize = LAw2Initial / zoomSlider.value;
		LArt2.sizeDelta = new Vector2(newSize, LArt2.sizeDelta.y);
		LAw2 = LArt2.sizeDelta.x;
		OnZoomHorizontalBarValueChanged();

		UpdateGraph();
	}


	//Toggles legend entries and lines by changing the index of the toggles
	#region AlphaToggles
	public void AlphaToggleFunction(int i){
		OpenGraphWindow();
		bool showLine = true;
		if (alphaToggles != null){ //Might have been getting called before assigned, so there was initially a check for it not being null. Don't think it matters now.
			showLine = alphaToggles[i].isOn;
		}

		// Last sibling draws on top of the other windows.
		alphaGraphWindowRectTransform.SetAsLastSibling(); //Puts dis graph first in z axis index order

		legendEntries[i].SetActive(showLine); //Toggles legend entry
		lineObjects[i].SetActive(showLine); //Toggles whether to activate line at this index
		alphaActivated[i] = showLine; //Changes the correct bool value for the line
		dataPointPanels[i].SetActive(showLine); //Toggles whether to show this line's datapoint info in callout window
		dataPointRedDots[i].SetActive(showLine); //Toggles whether to show the red dot that indicates where the data point is

		// The file is reread only when a line is shown. Hiding redraws from data already loaded.
		if (showLine){
			IEnumerator reading = DP.ReadFileAlpha();
			while (reading.MoveNext()) { }
		}
		ExtractData(0, 0);
		DrawDataLine();
	}

	public void OnA1ToggleClicked(){
		AlphaToggleFunction(iA1);
	}

	public void OnA2ToggleClicked(){
		AlphaToggleFunction(iA2);
	}

	public void OnA3ToggleClicked(){
		AlphaToggleFunction(iA3);
	}

	public void OnA4ToggleClicked(){
		AlphaToggleFunction(iA4);
	}

	public void OnA5ToggleClicked(){
		AlphaToggleFunction(iA5);
	}

	public void OnA6ToggleClicked(){
		AlphaToggleFunction(iA6);
	}

	public void OnA7ToggleClicked(){
		AlphaToggleFunction(iA7);
	}

	public void OnA8ToggleClicked(){
		AlphaToggleFunction(iA8);
	}
	#endregion
}
