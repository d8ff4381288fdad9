/*
 * Pressing F8 starts a coroutine that sends a GET request to a fixed URL and logs whether it
 * succeeded. The coroutine passes the result to a callback once the request finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class InternetDetector : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F8))
        {
            // The lambda runs only after the request completes, so the log line appears some
            // frames after the key press.
            StartCoroutine(CheckInternetConnection(isConnected =>
            {
                if (isConnected)
                {
                    print("Internet is connected...");
                }
                else
                {
                    print("Internet is not connected...");

                }
            }));
        }
    }



    //  The below codes are used for checking internet connection  
    public IEnumerator CheckInternetConnection(System.Action<bool> action)
    {
        UnityWebRequest www = UnityWebRequest.Get("https://connectivity.example/");
        yield return www.SendWebRequest();
        // A request counts as connected only when it ends with no error.
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
    }
}
