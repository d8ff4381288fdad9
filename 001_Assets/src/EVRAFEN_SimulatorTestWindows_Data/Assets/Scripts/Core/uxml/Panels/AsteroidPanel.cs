/*
 * Drives a searchable asteroid list and its Show/Hide and Hide All buttons against
 * AsteroidManager. Start disables every control. Loaded enables the search bar once data arrives,
 * and selecting an item enables Show/Hide. Button labels and the Hide All state refresh on
 * selection, and also when the manager reports a creation or deletion with shouldRefresh set.
 * Manager events are subscribed in Awake and removed in OnDestroy.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using System;

public class AsteroidPanel : MonoBehaviour
{
    [SerializeField] private AsteroidSearchList SearchList;
    [SerializeField] private Text LoadingMessage;
    [SerializeField] private UISearchbar Searchbar;
    [SerializeField] private Button ShowOrHideButton, HideAllButton;

    /// <summary>
    /// Subscribing here rather than in Start lets manager events raised before Start still reach
    /// the panel.
    /// </summary>
    private void Awake()
    {
        AsteroidManager.AfterAsteroidCreated += OnAsteroidCreated;
        AsteroidManager.AfterAsteroidDeleted += OnAsteroidDeleted;
    }

    private void OnDestroy()
    {
        // Removing the handlers stops the static events from holding and calling a destroyed
        // panel.
        AsteroidManager.AfterAsteroidCreated -= OnAsteroidCreated;
        AsteroidManager.AfterAsteroidDeleted -= OnAsteroidDeleted;
    }

    private void OnAsteroidCreated(Asteroid asteroid, bool shouldRefresh) { if (shouldRefresh) UpdateButtonStates(); }

    private void OnAsteroidDeleted(bool shouldRefresh) { if (shouldRefresh) UpdateButtonStates(); }

    void Start()
    {
        Searchbar.onValueChanged.AddListener(FilterAsteroids);
        SearchList.onItemSelect.AddListener(OnItemSelected);
        ShowOrHideButton.onClick.AddListener(Show);
        HideAllButton.onClick.AddListener(AsteroidManager.Instance.DeleteAllAsteroids);
        // Controls stay locked until Loaded is called; HideAllButton is only enabled later by
        // UpdateButtonStates.
        Searchbar.interactable = false;
        ShowOrHideButton.interactable = false;
        HideAllButton.interactable = false;
    }

    public void Loaded()
    {
        LoadingMessage.gameObject.SetActive(false);
        // The list is given the manager's own collection by reference.
        SearchList.LoadData(ref AsteroidManager.Instance.AllAsteroids);
        Searchbar.interactable = true;
    }

    public void UpdateProgress(int percent)
    {
        LoadingMessage.text = $"Please wait...\n\nLoading Asteroids {percent}%";
    }

    private void FilterAsteroids(string query, bool isCumulative)
    {
        // The match is a case-insensitive prefix, so "ce" matches "Ceres"; isCumulative is passed
        // through to the list unchanged.
        SearchList.FilterItems((Asteroid a) => { return a.name.ToUpper().StartsWith(query.ToUpper()); }, isCumulative);
    }
    
    private void OnItemSelected(Asteroid asteroid) 
    {
        UpdateButtonStates();
        // Once any item has been selected, Show/Hide stays enabled.
        ShowOrHideButton.interactable = true;
    }
    
    private void Show()
    {
        AsteroidManager.Instance.ShowOrDelete(SearchList.SelectedAsteroid);
    }

    public void UpdateButtonStates()
    {
        // With no selection the null-conditional falls back to false, so the label reads "Show".
        SetButtonText(SearchList.SelectedAsteroid?.orbitAndTracked ?? false);
        // Hide All is usable only while the manager's Whitelist has entries.
        HideAllButton.interactable = AsteroidManager.Instance.Whitelist.Count > 0;
    }

    public void SetButtonText(bool isBeingShown)
    {
        // Expects the button's label Text on its first child.
        ShowOrHideButton.transform.GetChild(0).GetComponent<Text>().text = isBeingShown ? "Hide" : "Show";
    }
}
