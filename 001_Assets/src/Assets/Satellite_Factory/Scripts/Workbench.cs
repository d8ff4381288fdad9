/*
 * Holds the satellite being built as the first child of this object and manages it. Right-drag
 * rotates the bench, and New and Load replace its contents after Wipe clears the parts and
 * tallies. Save streams the part tree to a text file: it writes a header, then walks the hierarchy
 * depth first through a chain of coroutines that share the open StreamWriter and the generation
 * counter, writing one part per frame and filling the loading wheel. The telemetry wizard steps
 * through every part in turn, highlighting it and waiting on flags that the UI sets through
 * WizardAdd and WizardScan.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Functional meat of application - instantiates parts, moves them around, and saves and loads data for them
/// </summary>
public class Workbench : MonoBehaviour
{
    #region Singleton
    private static Workbench _instance;
    public static Workbench Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion
    public float clickdragSpeedCap = 0.1f;
    /// <summary>
    /// Mouse position from the previous frame of a right-drag; it is reset on press so rotation
    /// uses only the movement made while dragging.
    /// </summary>
    Vector3 clickdragCursorStartPosition;
    private int wizardScanDirection = 1;
    private int recursiveKey = -1;
    private string jsonURL = "";
    public GameObject fileExistsWarning;
    public Image loadingWheel;
    public TelemetryWizard telemetryWizard;
    public InputField urlTextBox;
    private int totalTransformsToSave;
    private int transformsSavedSoFar;
    /// <summary>
    /// Handle of the running wizard coroutine, kept so RunTelemetryWizard(false) can stop it.
    /// </summary>
    private Coroutine wizardCoroutine;

    #region Recursion Writing
    StreamWriter file;
    int currentGeneration;
    /// <summary>
    /// Set from the UI through WizardAdd and WizardScan; the wizard coroutine polls them each frame
    /// and clears them after handling a part.
    /// </summary>
    bool wizardItemToAdd;
    bool wizardPartDone;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        //singleton setup
        if(_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }
    private void LateUpdate()
    {
        //camera control
        if (Input.GetMouseButtonDown(1))
        {
            clickdragCursorStartPosition = Input.mousePosition;
        }
        if (Input.GetMouseButton(1))
        {
            // Horizontal movement yaws and vertical movement pitches about world axes; e.g. moving
            // 10 px right gives up = -10 * 0.1 = -1 degree about Y at the default cap.
            float up = (clickdragCursorStartPosition.x - Input.mousePosition.x) * clickdragSpeedCap;
            float left = (clickdragCursorStartPosition.y - Input.mousePosition.y) * clickdragSpeedCap;
            // Updating the start each frame makes the drag incremental rather than relative to
            // where the button went down.
            clickdragCursorStartPosition = Input.mousePosition;
            transform.Rotate(-left, up, 0f, Space.World);
        }

        //go back to the main scene
        if (Input.GetKeyDown(KeyCode.Home))
        {
            SceneManager.LoadScene(1);
        }
    }
    #endregion
    #region Saving and Loading
    public void CheckOverwrite(string textSoFar)
    {
        // Shows the warning when a file named textSoFar plus .txt already exists in the custom
        // satellites folder; Save does nothing while it is shown.
        fileExistsWarning.SetActive(File.Exists(Path.Combine(SaveDataPaths.SatelliteFactoryCustomSatellites,textSoFar+".txt")));
    }
    public void UpdateJsonURL(string newUrl)
    {
        jsonURL = newUrl;
    }
    /// <summary>
    /// Saves all data for this satellite to as a list
    /// </summary>
    /// <param name="satelliteName"></param>
    public void Save(string satelliteName){
        // Nothing is written while the overwrite warning is showing or the bench holds no part.
        if (!fileExistsWarning.activeSelf)
        {
            if (transform.childCount > 0)
            {
                #region Setup
                //Create file...
                Directory.CreateDirectory(SaveDataPaths.SatelliteFactoryCustomSatellites);
                // The header is four lines: name, JSON URL, explosion distance multiplier in
                // invariant culture, and the comma-separated tally string; part records follow.
                file = File.CreateText(Path.Combine(SaveDataPaths.SatelliteFactoryCustomSatellites,satelliteName + ".txt"));

                //Write Satellite global attributes...
                file.WriteLine(satelliteName);
                file.WriteLine(jsonURL);
                file.WriteLine(FindObjectOfType<SatelliteExploder>().maximumExplosionDistanceMultiplier.ToString(CultureInfo.InvariantCulture));

                //save the tally panel data
                file.WriteLine(TallyPanel.Instance.GetValues());
                #endregion

                //recurse through the tree structure of the object, writing the details of each part
                totalTransformsToSave = transform.GetChild(0).GetComponentsInChildren<Transform>().Length;
                // The count covers the root part and its descendant transforms and is the
                // denominator for the loading wheel fill.
                StartCoroutine(RecursivelyWriteObject(transform.GetChild(0)));
            }
        }
    }

    /// <summary>
    /// Visits one part per frame in depth-first order, each step starting the next coroutine
    /// instead of looping; alreadyDone marks a parent revisited on the way up, so it is neither
    /// rewritten nor descended into again. With a single root R holding C1 and C2: R is written at
    /// generation 0, C1 and C2 at 1, then the climb back to R drops the generation to -1 and the
    /// save finishes.
    /// </summary>
    IEnumerator RecursivelyWriteObject(Transform part, bool alreadyDone = false)
    {
        yield return null;
        if (!alreadyDone)
        {
            #region Setup
            // Each part record is five lines: generation with the parent's sibling index, name
            // without the (Clone) suffix, local position, local rotation as x,y,z,w, and local
            // scale.
            recursiveKey++;
            //Write part data
            file.WriteLine("{0},{1}",currentGeneration,part.parent.GetSiblingIndex());
            file.WriteLine(part.name.Replace("(Clone)", ""));
            file.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", part.localPosition.x, part.localPosition.y, part.localPosition.z));
            file.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", part.localRotation.x, part.localRotation.y, part.localRotation.z, part.localRotation.w));
            file.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", part.localScale.x, part.localScale.y, part.localScale.z));
            loadingWheel.fillAmount = (float)++transformsSavedSoFar / totalTransformsToSave;
            #endregion
        }
        //recurse from this branch - check for children of the part
        if (part.childCount > 0 && !alreadyDone)
        {
            // Going down one level raises the generation written for the child.
            currentGeneration ++;
            StartCoroutine(RecursivelyWriteObject(part.GetChild(0)));
        }
        //recurse from this part - check siblings of part if the part doesn't have children
        else if (part.GetSiblingIndex() < part.parent.childCount - 1)
        {
            StartCoroutine(RecursivelyWriteObject(part.parent.GetChild(part.GetSiblingIndex() + 1)));
        }
        //out of the line - recurse to parent
        else
        {
            // Leaving the last sibling climbs one level; reaching -1 means the root's level is
            // done, so the counters are reset for the next save, the wheel animation starts and
            // the file is closed.
            currentGeneration--;
            if (currentGeneration == -1)
            {
                currentGeneration = 0;
                transformsSavedSoFar = 0;
                recursiveKey = -1;
                //Finish writing...
                StartCoroutine(SaveSpin());
                file.Close();
            }
            else
            {
                // The parent is revisited with alreadyDone, so only its next sibling is
                // considered.
                part = part.parent;
                StartCoroutine(RecursivelyWriteObject(part, true));
            }
        }
    }
    public void Load(string path)
    {
        // Wipe also zeroes the tally panel, so the loaded values added below become the new
        // totals.
        Wipe();
        SatelliteFactory.Instance.Load(path).transform.parent = transform;
        // Destroy takes effect at the end of the frame, so the wiped parts are still children
        // here; the loaded satellite was parented last and is taken from the last index.
        transform.GetChild(transform.childCount - 1).transform.localPosition = Vector3.zero;
        SatelliteDetails sd = transform.GetChild(transform.childCount - 1).GetComponent<SatelliteDetails>();

        //refresh the whole panel from scratch
        TallyPanel.Instance.AddValues(sd.tallyValues);
        TallyPanel.Instance.Refresh();
    }
    public void New(string objectName = "Shapes:Cube")
    {
        Wipe();

        #region Instantiate Cube
        transform.rotation = Quaternion.identity;
        GameObject go = SatelliteFactory.Instance.InstantiateAndCalibrate(SatelliteFactory.Instance.partDictionary[objectName]);
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        go.transform.parent = transform;
        #endregion
    }
    public void Wipe()
    {
        // Because Destroy is deferred, childCount does not shrink during the loop and every child
        // is reached.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        TallyPanel.Instance.ClearValues();
        TelemetryList.Instance.ToggleVisible(false);
    }

    /// <summary>
    /// t rises by twice deltaTime, so the spin lasts about half a second: the wheel's parent makes
    /// one eased clockwise turn while the fill drains from 1 to 0.
    /// </summary>
    IEnumerator SaveSpin()
    {
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 2f;
            loadingWheel.transform.parent.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, -360f, Mathf.SmoothStep(0f, 1f, t)));
            loadingWheel.fillAmount = Mathf.SmoothStep(1f, 0f, t);
            yield return null;
        }
    }
    #endregion

    #region Telemetry Wizard
    /// <summary>
    /// Passing false stops a running wizard early and does the same cleanup the wizard does after
    /// the last part.
    /// </summary>
    public void RunTelemetryWizard(bool x)
    {
        if (x)
        {
            wizardCoroutine = StartCoroutine(TelemetryWizard());
        }
        else
        {
            if (wizardCoroutine != null)
            {
                StopCoroutine(wizardCoroutine);
                wizardCoroutine = null;
            }
            telemetryWizard.gameObject.SetActive(false);
            TelemetryList.Instance.ToggleVisible(false);
            TallyPanel.Instance.SaveDefinerValues();
        }
    }
    IEnumerator TelemetryWizard()
    {
        if(transform.childCount > 0)
        {
            // The array lists the root first and then its descendants; the loop changes i before
            // its own increment to repeat a part or step back.
            Transform[] allParts = transform.GetChild(0).GetComponentsInChildren<Transform>();
            telemetryWizard.gameObject.SetActive(true);
            TelemetryList.Instance.ToggleVisible(true);
            for (int i = 0; i < allParts.Length; i++)
            {
                //Setup  the wizard for the part
                telemetryWizard.SetTitle(allParts[i].name.Replace("(Clone)", ""),i+1,allParts.Length);
                TelemetryList.Instance.Populate(allParts[i].gameObject);
                HighlightPart(allParts[i]);

                //wait until the user has chosen to add stuff, or has chosen to move on
                while (!wizardPartDone && !wizardItemToAdd)
                {
                    yield return null;
                }
                // Adding keeps the same part: i-- cancels the loop's increment so the part is
                // shown again.
                if (wizardItemToAdd)//ADDING DETAILS
                {
                    i--;
                }
                else if (wizardPartDone)//SKIPPING
                {
                    // Stepping back from i = 3 sets i = 1, so the next pass shows part 2; at i = 0
                    // it only cancels the increment and stays on the first part.
                    if(wizardScanDirection == -1 && i >= 1)
                    {
                        i-=2;
                    }else if (wizardScanDirection == -1)
                    {
                        i--;
                    }
                }
                //tell the wizard one way or another that the part is done
                yield return null;
                // The one-frame yield before clearing the flags lets PartThrob see them, end its
                // loop and restore the part's scale.
                telemetryWizard.ClearValues();
                wizardPartDone = false;
                wizardItemToAdd = false;
            }
            //The whole satellite is done, turn stuff off
            telemetryWizard.gameObject.SetActive(false);
            TelemetryList.Instance.ToggleVisible(false);
            TallyPanel.Instance.SaveDefinerValues();
        }
    }

    IEnumerator PartThrob(Transform part)
    {
        // Scales are captured before the loop so they can be restored exactly when it ends.
        Vector3 originalSize = part.transform.localScale;
        Vector3[] originalChildSizes = new Vector3[part.childCount];
        for (int i = 0; i < part.childCount; i++)
        {
            originalChildSizes[i] = part.GetChild(i).localScale;
        }

        float t = 0f;
        // Runs until the user adds, moves on, or the wizard panel is hidden.
        while (!wizardItemToAdd && !wizardPartDone && telemetryWizard.gameObject.activeSelf)
        {
            // The part pulses between 0.85 and 1.15 of its size while its children get the inverse
            // curve; since child scale multiplies the parent's, a child at 1.15 inside a parent at
            // 0.85 shows at about 0.98, so mostly the part itself appears to throb. t grows three
            // times as fast as time, so each sweep takes about a third of a second.
            part.localScale = originalSize * Mathf.SmoothStep(0.85f, 1.15f, Mathf.PingPong(t, 1f));
            for(int i = 0; i < part.childCount; i++)
            {
                part.GetChild(i).localScale = originalChildSizes[i] * Mathf.SmoothStep(1.15f, 0.85f, Mathf.PingPong(t, 1f));
            }
            t += Time.deltaTime * 3f;
            yield return null;
        }
        part.transform.localScale = originalSize;
        for (int i = 0; i < part.childCount; i++)
        {
            part.GetChild(i).localScale = originalChildSizes[i];
        }
    }

    private void HighlightPart(Transform part)
    {
        StartCoroutine(PartThrob(part));
        // Commits any values still open in the tally definer before the new part is shown.
        TallyPanel.Instance.SaveDefinerValues();
    }
    public void WizardAdd()
    {
        wizardItemToAdd = true;
    }
    /// <summary>
    /// Either direction marks the current part done; the direction only decides whether the wizard
    /// loop steps back.
    /// </summary>
    public void WizardScan(bool scanForward)
    {
        if (scanForward)
        {
            wizardScanDirection = 1;
        }
        else{
            wizardScanDirection = -1;
        }
        wizardPartDone = true;
    }

    /// <summary>
    /// Counts the ancestors between part and this bench object: a part directly under the bench
    /// gives 0, a child of that gives 1. The part is reparented upward one level at a time and then
    /// put back under its original parent.
    /// </summary>
    public int GetPartGeneration(Transform part)
    {
        //record parent
        Transform recordedParent = part.parent;

        //figure out part generation
        int output = 0;
        // Each pass moves part up to its grandparent; the loop also stops if it reaches the scene
        // root.
        while(part.parent != null && part.parent.gameObject != gameObject)
        {
            part.parent = part.parent.parent;
            output++;
        }
        part.parent = recordedParent;
        return output;
    }
    #endregion
}
