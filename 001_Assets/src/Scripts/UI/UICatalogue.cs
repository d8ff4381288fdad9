/*
 * Base for a searchable catalogue of T items. It loads a saved list from LoadDataPath, shows it in
 * a UISearchableListBox, refreshes it through a subclass coroutine and saves the result back.
 * Awake fetches the list box before Start wires the search bar, buttons and selection. An update
 * calls UpdateStarted and then lets FetchUpdate fill a new list. A non-empty result replaces the
 * data, is saved and reloaded, and has the current filter and sort reapplied before UpdateStopped.
 * Subclasses supply the path, fetching, filter test, sorting, selection handling and item
 * creation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVRAFEN.UIComponents;

public abstract class UICatalogue<T> : MonoBehaviour
{
    protected List<T> CatalogueData = new List<T>();

    public CanvasGroup SearchFiltersGroup;
    public UISearchbar Searchbar;
    public GameObject SearchListObject;
    protected UISearchableListBox<T> SearchList;
    public Text ResultsCount;
    public Button UpdateCatalogueButton;
    public Text UpdateAllTextbox;
    /// <summary>
    /// True for the length of an update; while set, selecting an item does not enable
    /// AddItemButton.
    /// </summary>
    protected bool IsUpdating = false;
    public Button AddItemButton;
    protected abstract string LoadDataPath { get; }


    //Note all children must call base.start() if they override this 
    protected virtual void Start()
    {
        // An empty path skips loading here and saving in SaveCatalogueToFile.
        if (!string.IsNullOrEmpty(LoadDataPath))
        {
            LoadCatalogueFromFile();
        }

        
        Searchbar.onValueChanged.AddListener(FilterCatalogue);

        UpdateCatalogueButton.onClick.AddListener(() => StartCoroutine(UpdateCatalogue()));

        // Selection always reaches OnItemSelected, but adding is enabled only when no update is
        // running.
        SearchList.onItemSelect.AddListener((T item) => { if(!IsUpdating) AddItemButton.interactable = true; OnItemSelected(item);});
        
        AddItemButton.onClick.AddListener(() => { Create(); });


        SearchFiltersGroup.interactable = true;
        AddItemButton.interactable = false;
        // With no data the filters stay disabled until an update brings results.
        if (CatalogueData.Count == 0) 
        {
            SearchFiltersGroup.interactable = false;
            DisplayMessage(UpdateAllTextbox, "No existing data, please update");
        }
    }

    /// <summary>
    /// Awake runs before Start, so SearchList is set before Start adds a listener to it.
    /// </summary>
    private void Awake()
    {
        SearchList = SearchListObject.GetComponent<UISearchableListBox<T>>();
    }


    protected virtual void LoadCatalogueFromFile()
    {
        var savedData = SaveDataHandler.LoadDataFromJson<List<T>>(LoadDataPath);
        // When nothing is loaded, CatalogueData stays the empty list created with the field.
        if (savedData != null)
        {
            CatalogueData = savedData;
            SearchList.LoadData(ref CatalogueData);
            UpdateResultsCount();
        }
    }

    protected virtual void UpdateStarted()
    {
        IsUpdating = true;

        UpdateCatalogueButton.interactable = false;
        DisplayMessage(UpdateAllTextbox, "Updating... Please wait");
        Debug.Log("Updating catalogue...");
    }

    protected virtual void UpdateStopped()
    {
        IsUpdating = false;
        UpdateCatalogueButton.interactable = true;
    }

    //The code for writing the file, FetchUpdate had to be done together  for each catalog type
    protected IEnumerator UpdateCatalogue()
    {
        UpdateStarted();

        List<T> UpdatedResults = new List<T>();
        // Waits for the subclass coroutine to finish filling UpdatedResults in place.
        yield return StartCoroutine(FetchUpdate(UpdatedResults));

        // An empty result keeps the previous data and file, and the "Updating..." message stays
        // shown.
        if (UpdatedResults.Count > 0)
        {
            CatalogueData = UpdatedResults;
            SaveCatalogueToFile();
            SearchList.LoadData(ref CatalogueData);

            DisplayMessage(UpdateAllTextbox, CatalogueData.Count.ToString("N0") + " results updated!");
            Debug.Log("Catalogue updated with " + CatalogueData.Count.ToString("N0") + " results");
            SearchFiltersGroup.interactable = true;
            // Reapplies the current search text as a fresh, non-cumulative filter over the new
            // data.
            FilterCatalogue();
            SortBy(true);
        }

        UpdateStopped();
    }

    //We don't want to pass public functions more than we have to, since the UISearchableListbox is public already we just do it internally.
    protected void FilterCatalogue(string query, bool isCumulative)
    {
        SearchList.FilterItems((T item) => { return FilterCatalogueCriteria(item, query); }, isCumulative);
        UpdateResultsCount();
    }

    protected void FilterCatalogue()
    {
        FilterCatalogue(Searchbar.text, false);
    }

    protected void UpdateResultsCount()
    {
        var resultsCount = SearchList.Count();
        // Example: 1 gives "1 result" and 1234 gives "1,234 results", with the group separator
        // taken from the current culture.
        ResultsCount.text = resultsCount.ToString("N0") + " result" + (resultsCount == 1 ? "" : "s");
    }

    protected void SaveCatalogueToFile()
    {
        if (!string.IsNullOrEmpty(LoadDataPath))
        {
            SaveDataHandler.SaveDataToJson(LoadDataPath, CatalogueData);
        }
    }

    protected void DisplayMessage(Text Textbox, string Message) => Textbox.text = Message;


    protected abstract void OnItemSelected(T SelectedItem);
    protected abstract IEnumerator FetchUpdate(List<T> UpdatedResults);
    protected abstract void SortBy(bool IsOn);
    protected abstract bool FilterCatalogueCriteria(T Item, string Query);
    protected abstract void Create();
}
