/*
 * Drives an alert dashboard for three categories (geo, solar, radio). For each category it shows
 * the newest value as a coloured badge, draws numLines vertical bars whose heights and colours
 * follow the value arrays, overlays a grid, labels four x-axis dates, and can save the graph area
 * as a PNG. Start must run first because it caches the Text, Image and VectorLine references every
 * other method uses. Start then calls UpdateBadges before SetYPixelValue and SetDateAxis, because
 * UpdateBadges fills the value arrays and graphDates that those methods read.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using Environment = System.Environment;
using Path = System.IO.Path;

#endregion

public class AlertLevels : MonoBehaviour
{
    public DataProcessor DP;

    #region BOX GRAPHS
    
    //Panel
    public GameObject panelsParent;
    private Image[] panelImages;
    /// <summary>
    /// One slot per category, in the order geo, solar, radio, matching the first three panel images
    /// and textboxes.
    /// </summary>
    private float[] badgeValues = new float[3];
    
    //Textbox
    public GameObject textboxesParent;
    private Text[] textboxes;

    // Colour
    private float red;
    /// <summary>
    /// Scratch fields written by ValueToColor on each call and then read back to build the colour.
    /// </summary>
    private float green;
    
    #endregion

    #region LINE GRAPHS

    // LINE AREA
    // Data
    [NonSerialized]
    public static int numLines = 24;
    
    /// <summary>
    /// numLines sizes every per-category array when the object is created. Start indexes the
    /// inspector-assigned parent arrays up to numLines, so each needs at least that many entries.
    /// </summary>
    public GameObject[] geoLinesParent = new GameObject [numLines];
    private readonly VectorLine[] geoLines = new VectorLine [numLines];
    [NonSerialized] public float[] geoTimeValues = new float [numLines];

    public GameObject[] solarLinesParent = new GameObject [numLines];
    private readonly VectorLine[] solarLines = new VectorLine [numLines];
    [NonSerialized] public float[] solarTimeValues = new float [numLines];

    public GameObject[] radioLinesParent = new GameObject [numLines];
    private readonly VectorLine[] radioLines = new VectorLine [numLines];
    [NonSerialized] public float[] radioTimeValues = new float [numLines];

    // Position
    public GameObject graphArea;
    
    // Cursor
    public Texture2D dataPointCursorTexture;
    private Vector2 hotSpot;

    // Save
    private RectTransform gArt;
    private int gaWidth;
    private int gaHeight;
    private float gaStartX;
    private float gaStartY;


    // AXES
        
    // X-axis
    public GameObject[] xCoordsParent = new GameObject [3];
    private readonly List<Vector2> gridPointsList = new List<Vector2>();
    private readonly DateTime[] graphDates = new DateTime [4];
    private Text[] xCoordsTextGeo;
    private Text[] xCoordsTextSolar;
    private Text[] xCoordsTextRadio;

    // Gridlines   
    public GameObject geoGridLineObject;
    private VectorLine geoGridline;

    public GameObject solarGridLineObject;
    private VectorLine solarGridline;

    public GameObject radioGridLineObject;
    private VectorLine radioGridline;
    
    
    // LINES AREA
    public GameObject linesArea;
    private RectTransform lArt;
    
    // Width and height of the lines area, read from its RectTransform on start.
    [NonSerialized] public int LAwidth;
    [NonSerialized] public int LAheight;

    #endregion
    
    /// <summary>
    /// Cached so each save can yield the same instance instead of allocating a new one.
    /// </summary>
    private WaitForEndOfFrame waitBeforeSave;
    public DateTime dataPointLineValue;

    private void Start()
    {
        #region BOX GRAPHS

        // Set Textbox Graph Objects
        xCoordsTextGeo = xCoordsParent[0].GetComponentsInChildren<Text>();
        xCoordsTextSolar = xCoordsParent[1].GetComponentsInChildren<Text>();
        xCoordsTextRadio = xCoordsParent[2].GetComponentsInChildren<Text>();

        // Get RectTransform components to work out width/height values
        lArt = (RectTransform) linesArea.transform;
        
        // Convert float to int but should all be rounded nums anyway
        LAwidth = (int) lArt.rect.width;
        LAheight = (int) lArt.rect.height;
        
        // Save screenshot
        waitBeforeSave = new WaitForEndOfFrame();
        
        // Set Panel Graph Objects
        panelImages = panelsParent.GetComponentsInChildren <Image> ();
        textboxes = textboxesParent.GetComponentsInChildren<Text>();
        #endregion

        #region LINE GRAPHS

        // Set line graphs vector objects
        for (var i = 0; i < numLines; i++)
        {
            geoLines[i] = geoLinesParent[i].GetComponent<VectorObject2D>().vectorLine;
            solarLines[i] = solarLinesParent[i].GetComponent<VectorObject2D>().vectorLine;
            radioLines[i] = radioLinesParent[i].GetComponent<VectorObject2D>().vectorLine;
        }
        
        // Set gridline vector objects
        geoGridline = geoGridLineObject.GetComponent<VectorObject2D>().vectorLine;
        solarGridline = solarGridLineObject.GetComponent<VectorObject2D>().vectorLine;
        radioGridline = radioGridLineObject.GetComponent<VectorObject2D>().vectorLine;
        #endregion
        
        
        // Reads the data first, so the bars drawn next use the updated values.
        UpdateBadges();

        SetYPixelValue();

        SetGridLines();

        SetDateAxis();
    }
    
    public void UpdateBadges()
    {
        GetValue();
        
        for (var i = 0; i < 3; i++)
        {
            panelImages[i].color = ValueToColor(badgeValues[i]);
            textboxes[i].text = badgeValues[i].ToString("0.0");
        }
        
    }

    /// <summary>
    /// Maps 0 to 1 onto red through yellow to green. For example, 0 gives (1, 0, 0), 0.25 gives (1,
    /// 0.5, 0), 0.5 gives (1, 1, 0) and 0.8 gives (0.4, 1, 0). Values outside 0 to 1 give channels
    /// below 0 or above 1.
    /// </summary>
    public Color ValueToColor(float value)
    {
        if (value <= 0.5f)
        {
            red = 1;
            green = 2 * value;
        }
        else
        {
            red = 2 * (1f - value);
            green = 1;
        }

        return new Color(red, green, 0);
    }
    
    /// <summary>
    /// Fills the shared gridPointsList with pairs of points, and each pair spans the full lines
    /// area. With LAwidth 100, vertical x values run 1, 13, … 97, which makes 9 pairs. The same
    /// list instance is returned on every call.
    /// </summary>
    public List<Vector2> CalculateGridLines()
    {
        gridPointsList.Clear();
        var gridline = new Vector2();
        // Vertical Lines every 12 pixels
        for (var i = 1; i < LAwidth; i += 12)
        {
            gridline.x = i;
            gridline.y = 0;
            gridPointsList.Add(gridline);
            gridline.x = i;
            gridline.y = LAheight;
            gridPointsList.Add(gridline);
        }

        // Horizontal Lines every 7 pixels
        for (var i = 0; i < LAheight; i += 7)
        {
            gridline.x = 0;
            gridline.y = i;
            gridPointsList.Add(gridline);
            gridline.x = LAwidth;
            gridline.y = i;
            gridPointsList.Add(gridline);
        }

        return gridPointsList;
    }
    
    public void GetValue()
    {
        // Update public variables with dailyAlert levels
        IEnumerator reading = DP.ReadFileAL();
        // Steps the enumerator to completion inside this call instead of starting a coroutine. The
        // reading therefore finishes within this frame, before the arrays below are read. Any
        // yielded values are ignored rather than awaited.
        while (reading.MoveNext()) { }
        
        // Update box graph val
        badgeValues[0] = geoTimeValues[numLines - 1];
        badgeValues[1] = solarTimeValues[numLines - 1];
        badgeValues[2] = radioTimeValues[numLines - 1];
        
        // Set X-axis of Graph
        graphDates[0] = new DateTime(2018, 3, 5);
        graphDates[1] = graphDates[0].AddDays(1);
        graphDates[2] = graphDates[1].AddDays(1);
        graphDates[3] = graphDates[2].AddDays(1);
    }
    

    /// <summary>
    /// Only the second point of each bar moves. Its y is 71 - value * 71, so 0 gives 71, 0.5 gives
    /// 35.5 and 1 gives 0. Each line is redrawn after its point and colour change so the new values
    /// take effect.
    /// </summary>
    public void SetYPixelValue()
    {
        // Get second point of each
        // We use getter, mod, and setter to avoid garbage collection
        Vector2 point1;

        for (var i = 0; i < numLines; i++)
        {
            //GEO Y axis
            point1 = geoLines[i].points2[1];
            point1.y = 71 - geoTimeValues[i] * 71;
            geoLines[i].points2[1] = point1;

            // Colour them up
            geoLines[i].color = ValueToColor(geoTimeValues[i]);
            geoLines[i].Draw();

            //SOLAR Y axis
            point1 = solarLines[i].points2[1];
            point1.y = 71 - solarTimeValues[i] * 71;
            solarLines[i].points2[1] = point1;

            // Colour them up
            solarLines[i].color = ValueToColor(solarTimeValues[i]);
            solarLines[i].Draw();

            //RADIO Y axis
            point1 = radioLines[i].points2[1];
            point1.y = 71 - radioTimeValues[i] * 71;
            radioLines[i].points2[1] = point1;

            // Colour them up
            radioLines[i].color = ValueToColor(radioTimeValues[i]);
            radioLines[i].Draw();
        }
    }

    public void SetDateAxis()
    {
        // Each x-axis parent needs at least four Text children, one per entry in graphDates.
        for (var i = 0; i < 4; i++)
        { 
            xCoordsTextGeo[i].text = graphDates[i].ToString("dd MMM");
            xCoordsTextSolar[i].text = graphDates[i].ToString("dd MMM");
            xCoordsTextRadio[i].text = graphDates[i].ToString("dd MMM");
        }
    }

    public void SetGridLines()
    {    
        // All three gridlines are given the same list instance, so they draw identical grids.
        var pointsList = CalculateGridLines();

        geoGridline.points2.Clear();
        geoGridline.points2 = pointsList;
        geoGridline.Draw();
        
        solarGridline.points2.Clear();
        solarGridline.points2 = pointsList;
        solarGridline.Draw();
        
        radioGridline.points2.Clear();
        radioGridline.points2 = pointsList;
        radioGridline.Draw();
    }
    
    //=========================================================


    // Capture Screenshot  
    // https://stackoverflow.com/questions/30860206/unity-taking-screenshot-and-saving-it-to-gallery
    
    public void OnSaveButtonClicked()
    {
        gArt = (RectTransform) graphArea.transform;
        gaWidth = (int) gArt.rect.width;
        gaHeight = (int) gArt.rect.height;
        
        // Find the centre of the chart (which is exactly the same as the defined
        // bounding rectangle of the image) and subtract half of the rectangle's width & height.
        gaStartX = graphArea.transform.position.x - (gaWidth / 2);
        gaStartY = graphArea.transform.position.y - (gaHeight / 2);
        
        // The capture runs as a coroutine so the pixel read can wait for the frame to finish
        // rendering.
        StartCoroutine(SaveScreenShot());
    }
    
    private IEnumerator SaveScreenShot()
    {
        
        // ReadPixels reads the current render target, so it waits until the frame has been fully
        // drawn.
        yield return waitBeforeSave;
        
        // Save screenshot.
        var screenTexture = new Texture2D(gaWidth, gaHeight);
        // slightly smaller to avoid highlighting before/after button 

        var sRect =
            new Rect(gaStartX + 2, gaStartY + 2, gaWidth, gaHeight - 2);
        // Copies the screen rectangle into the texture starting at its bottom-left pixel. Apply
        // then uploads the copied pixels before PNG encoding.
        screenTexture.ReadPixels(sRect, 0, 0);
        screenTexture.Apply();

        var dataToSave = screenTexture.EncodeToPNG();
        // The PNG bytes are already held in dataToSave, so the texture can be destroyed to free
        // it.
        Destroy(screenTexture);

        // Uses one fixed file name, so each save replaces the previous image.
        var destination =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ScreenShot.png");
        
        try
        {
            File.WriteAllBytes(destination, dataToSave);
        }
        catch (ArgumentException)
        {
        }
    }
    
    /// <summary>
    /// Passing a null texture restores the system default cursor.
    /// </summary>
    public void SetEVRAFENCursor() {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void SetGraphCursor()
    {
        // Integer division centres the hotspot. A 33-pixel-wide texture gives x = 16.
        hotSpot.x = dataPointCursorTexture.width / 2;
        hotSpot.y = dataPointCursorTexture.height / 2;
        Cursor.SetCursor(dataPointCursorTexture, hotSpot, CursorMode.Auto);
    }
}
