using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CataloguePageManager : MonoBehaviour
{
    public float pageTurnSpeed = 1f;
    int currentPageIndex = 0;
    readonly List<Transform> allPages = new();

    public GameObject CatalogueItemPrefab;
    public GameObject CataloguePagePrefab;


    // static public var's are so hideous
    private static CataloguePageManager _instance;
    public static CataloguePageManager Instance { get { return _instance; } }

    private void Awake()
    {
        // No constructors - silly C#
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    void Start ()
	{
		PopulateCatalogue();
	}
    void PopulateCatalogue()
    {
        var partCategories = System.Enum.GetNames(typeof(SatelliteFactory.PartCategory));

        for (var i = 0; i < partCategories.Length; i++)
        {
            // Spawn a blank page
            allPages.Add(Instantiate(CataloguePagePrefab, transform).transform);

            // Set its side header to the part name
            allPages.Last().GetChild(0).GetComponent<Text>().text = partCategories[i];
            allPages.Last().name = allPages.Last().name.Replace("(Clone)", "") + partCategories[i];

            // Set the navigation buttons
            allPages.Last().GetChild(1).GetComponent<Button>().onClick.AddListener(() => { TurnPage(false); });
            allPages.Last().GetChild(2).GetComponent<Button>().onClick.AddListener(() => { TurnPage(true); });

            // Get a simpler reference to the scroll area
            var catalogueScroll = allPages.Last().GetChild(3).GetComponent<ScrollRect>();

            var partCount = 0;
            foreach (var part in SatelliteFactory.Instance.partDictionary)
            {
                // If A part matches a category
                if (part.Key.Contains(partCategories[i] + ":"))
                {
                    // Instantiate a catalogue item into the current page
                    var partEntry = Instantiate(CatalogueItemPrefab, catalogueScroll.content).GetComponent<RectTransform>();

                    // Instantiate a model of the part
                    var model = SatelliteFactory.Instance.InstantiateAndCalibrate(part.Value);
                    model.transform.parent = partEntry.GetComponentInChildren<ShowcaseRotate>().transform; ;

                    // Name the model
                    model.name = part.Value.Key();

                    // Centre the model
                    model.transform.localPosition = Vector3.zero;

                    // Set the name displaying the part key
                    partEntry.transform.GetChild(1).GetComponent<Text>().text = part.Value.name;

                    // Set the name visible in the hierarchy
                    partEntry.name = part.Value.name;

                    // layout the new part
                    partEntry.anchoredPosition = new Vector2(partEntry.anchoredPosition.x + (partCount % 2 * 240), -120 + -235 * Mathf.FloorToInt(partCount / 2));
                    partCount++;
                }
            }

            // Reset the page on the first pass
            TurnPage(true, true);
        }
    }
    void TurnPage(bool next, bool instant = false)
    {
        // Flip to next page
        StartCoroutine(Turn(next, true, allPages[currentPageIndex], instant));
        
        // Log which page is currently menu
        if (next) currentPageIndex = (currentPageIndex + 1) % allPages.Count;
        else 
        {
            if (currentPageIndex == 0) currentPageIndex = allPages.Count;
            currentPageIndex -= 1 % allPages.Count; 
        }

        // This page is in position, but needs to be rotated to start off for the transition
        if (next) allPages[currentPageIndex].rotation = Quaternion.Euler(0, -90, 0);
        else allPages[currentPageIndex].rotation = Quaternion.Euler(0, 90, 0);

        // Rotate it so it can be turned back on top
        if (next) allPages[currentPageIndex].SetSiblingIndex(0);
        else allPages[currentPageIndex].SetSiblingIndex(allPages.Count - 1);

        // Turn the page back to show the new current page
        StartCoroutine(Turn(next, false, allPages[currentPageIndex], instant));
    }

    IEnumerator Turn(bool next, bool leaving, Transform page, bool instant = false)
    {
        float t = 0;
        if (instant) t = 1;
        Quaternion startingRotation = page.rotation;
        Quaternion targetRotation;

        // End rotation, could be flipped to turn the other way
        if (leaving)
        {
            if (next) targetRotation = Quaternion.Euler(0, 90, 0);
            else targetRotation = Quaternion.Euler(0, -90, 0);
        }
            
        else
        {
            if (next) targetRotation = startingRotation * Quaternion.Euler(0, 90, 0);
            else targetRotation = startingRotation * Quaternion.Euler(0, -90, 0);
        }
            


        while (t <= 1)
          {
              page.rotation = Quaternion.Lerp(startingRotation, targetRotation, t);
              t += Time.deltaTime * pageTurnSpeed;
              yield return null;
          }

          page.rotation = Quaternion.Lerp(startingRotation, targetRotation, 1);
    }
}
