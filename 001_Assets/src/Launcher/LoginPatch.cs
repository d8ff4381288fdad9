/*
 * Downloads plain text patch notes from a URL once at start and shows them in a UI text. On a
 * connection or protocol error it only logs the error and leaves the text unchanged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LoginPatch : MonoBehaviour
{
    /// <summary>
    /// A value set in the inspector replaces this default.
    /// </summary>
    public string patchNotesURL = "https://s3.amazonaws.com/patchnotes.example/PatchNotes.txt";
    public Text patchNotesText;

    private void Start()
    {
        StartCoroutine(FetchPatchNotes());
    }

    private IEnumerator FetchPatchNotes()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get(patchNotesURL);

        yield return webRequest.SendWebRequest();

        if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log($"Can't fetch patch notes: {webRequest.error}");
        }
        else
        {
            patchNotesText.text = webRequest.downloadHandler.text;
        }
    }
}
