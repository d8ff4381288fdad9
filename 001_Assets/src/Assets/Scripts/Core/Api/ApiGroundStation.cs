using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class ApiGroundStation : ApiHandler {
    public enum StatusType {
        OK,
        DEGRADED,
        ERROR,
        OFFLINE
    }

    /// <summary>
    /// Fetches all ground stations in existence. Request is paginated, but this method handles it.
    /// </summary>
    /// <param name="onSuccess">A function which takes a list of ground station structs.</param>
    /// <param name="onProgress">A function which is invoked whenever a new page is downloaded</param>
    /// <param name="onError">A function which takes a Unity web request.</param>
    public IEnumerator FetchGroundStations(
        Action<List<GroundStationResult>> onSuccess,
        Action<float> onProgress = null,
        Action<UnityWebRequest> onError = null
    ) {
        // List of all of the ground stations
        List<GroundStationResult> groundStations = new List<GroundStationResult>();

        // Call fetch now
        yield return StartCoroutine(ApiFetchPaged<GroundStationRequest, GroundStationResult>(
            "/groundstation",
            (newPageRequest, progress) => {
                groundStations.AddRange(newPageRequest.gs_results);
                onProgress?.Invoke(progress);
            },
            0,
            () => { onSuccess(groundStations); },
            onError
        ));
    }

    /// <summary>
    /// Fetch an individual ground station - a request to the groundstation/{id} endpoint
    /// </summary>
    /// <param name="id">The desired GroundStation</param>
    /// <param name="onSuccess">A function which gets called with a GroundStationResult struct</param>
    /// <param name="onError">Called with a UnityWebRequest.</param>
    public void FetchGroundStation(
            string id,
            Action<GroundStationResult> onSuccess,
            Action<UnityWebRequest> onError = null
        ) {
        StartCoroutine(ApiFetch("/groundstation/" + id, onSuccess, onError));
    }

    /// <summary>
    /// Fetch an individual ground station's status - a request to the groundstation/{id}/status endpoint
    /// </summary>
    /// <param name="id">The desired GroundStation</param>
    /// <param name="onSuccess">A function which gets called with a GroundStationStatusResult struct</param>
    /// <param name="onError">Called with a UnityWebRequest.</param>
    public void FetchStatus(
			string id,
			Action<GroundStationStatusResult> onSuccess,
			Action<UnityWebRequest> onError = null
		) {
        StartCoroutine(ApiFetch("/groundstation/" + id + "/status", onSuccess, onError));
    }

    /// <summary>
    /// Fetch an individual ground station's command - a request to the groundstation/{id}/command endpoint
    /// </summary>
    /// <param name="id">The desired GroundStation</param>
    /// <param name="onSuccess">A function which gets called with the next GroundStationCommand struct</param>
    /// <param name="onError">Called with a UnityWebRequest.</param>
    public void FetchCommand(
			string id,
			Action<GroundStationCommand> onSuccess,
			Action<UnityWebRequest> onError = null
		) {
        StartCoroutine(ApiFetch("/groundstation/" + id + "/command", onSuccess, onError));
    }

    public IEnumerator FetchTelecom(string gsID, Action<UnityWebRequest> onSuccess, Action<UnityWebRequest> onError = null) {
        string url = ApiHandler.BaseUrl + "/groundstation/" + gsID + "/telecom";
        string authorization = "Bearer " + ApiHandler.AccessToken;

        var www = UnityWebRequest.Get(url);
        www.SetRequestHeader("Authorization", authorization);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.ConnectionError ||
                www.result == UnityWebRequest.Result.ProtocolError)
        {
            UnityEngine.MonoBehaviour.print(ApiRequestToString(www));
            onError?.Invoke(www);
        } else {
            onSuccess(www);
        }
    }
}
