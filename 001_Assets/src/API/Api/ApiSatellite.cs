/*
 * Wraps the satellite and TLE endpoints as coroutines built on the inherited request helpers. The
 * paged fetches append each page's results to a list captured by a closure and report progress per
 * page. They pass onSuccess with that list to ApiFetchPaged as its completion callback. FetchTle
 * builds its own GET request with a bearer header from the shared ApiHandler.AccessToken and
 * BaseUrl, so the token must already be set. TleType values map to short query codes through
 * GetTleType, which both MassFetchTle and IsSameTleType use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

public class ApiSatellite : ApiHandler
{
    public static string ApiTemplateScript = "script"; //template.stage
    public static string ApiTemplateCommand = "command"; //command.stage

    public struct ApiError
    {
        public bool HasError;
        public long Code;

        [CanBeNull]
        public string Message;

        public ApiError(bool hasError, long code, string message)
        {
            HasError = hasError;
            Code = code;
            Message = message;
        }
    }

    public enum ApiErrorType {
        Command,
        Telemetry
    }

    public enum TleType
    {
        All,
        Payload,
        RocketBody,
        Debris,
        Tba
    }

    /// <summary>
    /// Every enum value has an entry, so the lookup cannot miss for a TleType argument; the
    /// dictionary is rebuilt on each call.
    /// </summary>
    private static string GetTleType(TleType Key)
    {
        Dictionary<Enum, string> TleSearchType = new Dictionary<Enum, string>
        {
            { TleType.All, "ALL" },
            { TleType.Payload, "PAY" },
            { TleType.RocketBody, "R/B" },
            { TleType.Debris, "DEB" },
            { TleType.Tba, "UNK" }
        };

        return TleSearchType[Key];
       
    }

    public IEnumerator FetchSatellites(
        Action<List<SatResult>> onSuccess,
        Action<float> onProgress = null,
        Action<UnityWebRequest> onError = null)
    {
        var satResults = new List<SatResult>();
        // onSuccess receives the same list object that was filled page by page, so it holds every
        // page's results.
        yield return StartCoroutine(ApiFetchPaged<SatRequest, SatResult>("/satellite",
            (pageRequest, progress) => 
            {
                satResults.AddRange(pageRequest.sat_results);
                onProgress?.Invoke(progress);
            }, 0,
            () => onSuccess(satResults),
            onError));
    }

    public IEnumerator FetchTle(
        int SatelliteID,
        Action<UnityWebRequest> OnSuccess,
        Action<UnityWebRequest> OnError = null)
    {

        string auth = "Bearer " + ApiHandler.AccessToken;
        string address = $"{ApiHandler.BaseUrl}/tle/{SatelliteID}";
        UnityWebRequest www = UnityWebRequest.Get(address);
        www.SetRequestHeader("Authorization", auth);
       
        // Yielding suspends the coroutine until the request completes or fails.
        yield return www.SendWebRequest();
        
        // Connection and protocol errors are logged and sent to OnError; any other result,
        // including a data processing error, reaches OnSuccess with the raw request.
        if (www.result == UnityWebRequest.Result.ConnectionError ||
            www.result == UnityWebRequest.Result.ProtocolError)
        {
           
            print(ApiRequestToString(www));
            OnError?.Invoke(www);
        }
        else
        {
            OnSuccess(www);
        }
    }

    public IEnumerator MassFetchTle( 
        string time,TleType type,
        Action<List<SatTleResult>> onSuccess,
        int pageSize = 10,
        string range = "",
        Action<float> onProgress = null,
        Action<UnityWebRequest> onError = null
    )
    {
        var tles = new List<SatTleResult>();

        // With type All and the default empty range, the path becomes
        // /tle?time=<time>&type=ALL&range=.
        yield return StartCoroutine(ApiFetchPaged<TleRequest, SatTleResult>(
            "/tle?time=" + time+ "&type=" + GetTleType(type) +"&range=" + range,
            (pageRequest, progress) =>
            {
                tles.AddRange(pageRequest.tle_results);
                onProgress?.Invoke(progress);
            }, pageSize,    () => onSuccess(tles),onError));

    }

    /// <summary>
    /// A null or empty Type2 counts as unknown, so IsSameTleType(TleType.Tba, "") is true and
    /// IsSameTleType(TleType.Payload, null) is false.
    /// </summary>
    public static bool IsSameTleType (TleType Type1,string Type2)
    {
        if (string.IsNullOrEmpty(Type2))
            Type2 = GetTleType(TleType.Tba);
        return GetTleType(Type1)==Type2;

    }

    /// <summary>
    /// This method starts its own coroutine and returns at once; failures go to onError first and
    /// are then logged with the id.
    /// </summary>
    public void FetchSatellite(string id, Action<SatResult> onSuccess,
        Action<UnityWebRequest> onError = null)
    {
        StartCoroutine(ApiFetch<SatResult>("/satellite/" + id, onSuccess,
            www =>
            {
                onError?.Invoke(www);
                Debug.Log("Failed fetching API satellite: " + id);
            }));
    }
}
