/*
 * Checks once at start whether a server URL answers and shows the result. A good or bad message
 * goes into this object's Text and a matching sprite onto the first child's Image. Relative URLs
 * get the API base URL put in front before the request.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PrivedexConnectionTest : MonoBehaviour
{
    public Sprite privedexGoodSprite;
    public Sprite privedexBadSprite;
    public string privedexGood;
    public string privedexBad;

    private Text contentArea;
    private Image IconImage;
    private WaitForSeconds checkdelay = new WaitForSeconds(1);

    [SerializeField]
    private string urlToTest;

    IEnumerator CheckInternetConnection()
    {
        if (Uri.IsWellFormedUriString(urlToTest, UriKind.Relative))
        {
            // For example, "status" becomes the base URL followed by "status"; the field itself is
            // rewritten.
            urlToTest = ApiHandler.GetBaseURL() + urlToTest;
        }
        UnityWebRequest webRequest = UnityWebRequest.Get(urlToTest);
        yield return webRequest.SendWebRequest();
                
        if (webRequest.error != null)
        {
            contentArea.text = privedexBad;
            IconImage.sprite = privedexBadSprite;
            // The icon's children are shown on failure and hidden on success.
            for(int i = 0; i < IconImage.transform.childCount; i++)
            {
                IconImage.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
        else	// server reachable
        {
            contentArea.text = privedexGood;
            IconImage.sprite = privedexGoodSprite;
            for (int i = 0; i < IconImage.transform.childCount; i++)
            {
                IconImage.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        yield return checkdelay;
    }

    // Start is called before the first frame update
    void Start()
    {
        contentArea = GetComponent<Text>();
        // The icon Image must sit on the first child.
        IconImage = transform.GetChild(0).GetComponent<Image>();
        StartCoroutine(CheckInternetConnection());
    }
}
