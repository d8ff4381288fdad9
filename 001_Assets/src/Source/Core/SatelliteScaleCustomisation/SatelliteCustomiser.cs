/*
 * Holds the scene references and state for a screen that browses folders for model files in
 * accepted formats, checks an explosion-distance setting, and names and saves a custom satellite.
 * It tracks the current and root directories, the generated folder and file buttons, checklist
 * entries keyed by string, and each transform's original local position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SatelliteCustomiser : MonoBehaviour
{
    //user interaction objects
    public Text currentDirectoryLabel;
    public RectTransform fileBrowser;
    public RectTransform checklist;
    public Text errorText;

    public Button folderButtonPrefab;
    public Button fileButtonPrefab;
    public RectTransform explosionVerificationPanel;
    public RectTransform namingAndSavingScreen;
    public InputField nameBox;
    public Slider maxExplosionDistanceSlider;
    public GameObject customModelAnchor;

    public GameObject loadingSign;
    public Camera customisationCamera;

    List<Button> existingButtons = new List<Button>();
    /// <summary>
    /// Keyed by transform, so each part's starting local position can be looked up again.
    /// </summary>
    Dictionary<Transform, Vector3> originalLocalPositions = new Dictionary<Transform, Vector3>();

    GameObject newlyCreatedSatellite;
    Vector3 buttonStartPosition;
    Vector3 buttonSeparationDistance;
    Dictionary<string, ChecklistItem> checklistItems;

    string rootModelDirectory;
    string currentDirectory;
    public List<GameObject> hideOnStartup;
    public List<string> acceptableFileFormats;
}
