/*
 * Wraps Unity web requests to a REST API in coroutines: single-object GETs, paged and cursor-based
 * lists, raw file downloads, POST/PUT/DELETE with JSON results, and login with token refresh.
 * Every request is built from the static BaseUrl plus a relative path and, apart from login,
 * refresh and a raw-file retry, carries the static AccessToken as a bearer header. A successful
 * ApiLoginHandler stores the access and refresh tokens in static properties shared by every
 * instance, then starts RefreshAccessToken, which renews the access token and reschedules itself
 * every 600 seconds. Results go back through callbacks as Newtonsoft-deserialised objects, and
 * failures go back as the raw UnityWebRequest or an ErrorInfo.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using EVRAFEN.Downlinking;
using EVRAFEN.Utilities;

/// <summary>
/// Being a MonoBehaviour lets the Safe wrappers and the login code start coroutines on this
/// component; the public IEnumerator methods do nothing when simply called and must be run by the
/// caller with StartCoroutine.
/// </summary>
public class ApiHandler :  MonoBehaviour
{
	public Text LoginOutputMessage;
	/// <summary>
	/// Hold the last deserialised login and refresh bodies; each later call overwrites them.
	/// </summary>
	private ApiAuthenticationResponse response = new ApiAuthenticationResponse();
	private ApiRefreshReponse refreshResponse = new ApiRefreshReponse();
	/// <summary>
	/// Caches for the most recent ApiLatestTableCall results, one per table type; CurrentWeather is
	/// replaced wholesale by ApiRetrieveSpwxStatus.
	/// </summary>
	protected ApiLatestGeomagnetism GeoResponse = new ApiLatestGeomagnetism();
	protected ApiLatestProtonFlux ProtonResponse = new ApiLatestProtonFlux();
	protected ApiLatestXrayFlux XrayResponse = new ApiLatestXrayFlux();
	protected SpaceWeatherScales CurrentWeather = new SpaceWeatherScales();
	
	/// <summary>
	/// A single WaitForSeconds is reused for every 600-second refresh wait, so a new one isn't
	/// allocated on each cycle.
	/// </summary>
	WaitForSeconds refresh = new WaitForSeconds(600);

	/// <summary>
	/// Static, so it is read from the environment once, when the class is first used, and is shared
	/// by all instances; a built-in fallback applies when the variable is unset. Paths are appended
	/// directly, so "/login" yields BaseUrl followed by "/login".
	/// </summary>
	protected static string BaseUrl = Environment.GetEnvironmentVariable("EVRAFEN_API_URL") ?? "https://api.spaceweather.example";
	/// <summary>
	/// Static login state is shared across every ApiHandler-derived component, not kept per
	/// instance.
	/// </summary>
	protected static bool LoggedIn = false;
	protected ErrorCodes LoginResult;
	/// <summary>
	/// Null until the first successful login; the Safe POST, PUT and DELETE coroutines check for
	/// null before sending anything.
	/// </summary>
	protected static string AccessToken
	{
		get;
		set;
	}
	protected static string RefreshToken
	{
		get;
		set;
	}
	/// <summary>
	/// Set true when login, refresh-driven login or a status request fails, and cleared after a
	/// successful login or refresh.
	/// </summary>
	protected static bool RefreshNeeded
	{
		get;
		set;
	}
	protected string returnedErrorMessage;
	
	/// <summary>
	/// Values stored in LoginResult so callers can tell a rejected password from an unreachable
	/// server.
	/// </summary>
	protected enum ErrorCodes
	{
		OK = 0,
		LOGIN_NO_HOST = 1,
		LOGIN_401_BAD_PW = 2
	}
	
	/// <summary>
	/// Resets every hazard level to zero and clears LoggedIn; because LoggedIn is static, any
	/// instance that starts clears it for all of them.
	/// </summary>
	protected virtual void Start()
	{
		CurrentWeather.g_hazard = 0;
		CurrentWeather.g_hazard_max = 0;
		CurrentWeather.r_hazard = 0;
		CurrentWeather.r_hazard_max = 0;
		CurrentWeather.s_hazard = 0;
		CurrentWeather.s_hazard_max = 0;
		LoggedIn = false;
	}

	/// <summary>
	/// Builds a three-line diagnostic: URL, status, then body. The null-conditional gives a
	/// placeholder when the request has no download handler, and the size tag shrinks the body in
	/// Unity rich-text displays.
	/// </summary>
	public string ApiRequestToString(UnityWebRequest request)
	{
        var body = request.downloadHandler?.text;
        var bodyText = body == null ? "No response body received" : $"Response body:\n<size=10>{body}</size>";
        
        var statusLine = $"Status code: {request.responseCode} {request.result} {request.error}";
		var apiUrl = "API request to: " + request.url;
		
		return StringUtils.Multiline(
			apiUrl,
			statusLine,
			bodyText
		);
	}
	
	/// <summary>
	/// AccessToken is read when each request is built, so a token renewed by the refresh loop is
	/// picked up by the next request.
	/// </summary>
	void ApiSetRequestHeaders(UnityWebRequest www)
	{
		www.SetRequestHeader("Authorization", "Bearer " + AccessToken);
	}

	public static string GetBaseURL()
	{
		return BaseUrl;
	}

    /// <summary>
    /// onSuccess must be non-null because it is invoked without a check, while onError is optional
    /// and receives the request itself, so the caller can read responseCode or the body.
    /// </summary>
    public IEnumerator ApiFetch<T>(string requestUrl, Action<T> onSuccess, Action<UnityWebRequest> onError = null)
    {
        var www = UnityWebRequest.Get(BaseUrl + requestUrl);
        ApiSetRequestHeaders(www);
        yield return www.SendWebRequest();
        
        // Only connection and protocol errors take this branch; any other non-success result, such
        // as a data-processing error, falls through to the parse branch.
        if (www.result == UnityWebRequest.Result.ConnectionError || 
	        www.result == UnityWebRequest.Result.ProtocolError)
        {
	        // Try to deserialise the returned json into a ServerResponse in order
	        // to get server-sent error messages.
	        string serverMessage;
	        var serverMessageException = string.Empty;

	        // Error bodies are often JSON carrying a msg field; when the body is not, the
	        // exception is captured into the log text instead of escaping the coroutine.
	        try
	        {
		        var serverResponse = JsonConvert.DeserializeObject<ServerResponse>(www.downloadHandler.text);
		        serverMessage = $"\"{serverResponse.msg}\"";
	        }
	        catch (Exception e)
	        {
		        serverMessage = "Failed to deserialise json into <i>ServerResponse</i>";
		        serverMessageException = $"<b>Exception occured when deserialising json into ServerResponse:</b>\n{e}";
	        }
	        
	        
	        Debug.Log(StringUtils.Multiline(
		        // First Line
		        $"<b>Failed to fetch from API, server response: {serverMessage}</b>",
		        
				// Second Line
				ApiRequestToString(www),
				string.Empty,
				
				// Server Message Exception (Can be empty)
				serverMessageException
			));
            
            onError?.Invoke(www);
        }
        else
        {
            // yield break on a parse failure keeps onSuccess from being called with a default
            // value.
            T parsedJson;
            try
            {
	            parsedJson = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
            }
            catch (Exception e)
            {
	            Debug.Log(StringUtils.Multiline(
					$"<b>Failed to deserialise json into <i>{typeof(T)}</i></b>",
					ApiRequestToString(www),
					string.Empty,
					$"<b>Exception info:</b>",
					e.ToString()
				));
	            
	            onError?.Invoke(www);
	            yield break;
            }
            onSuccess(parsedJson);
        }
    }

	/// <summary>
	/// ErrorCode holds the HTTP response code, -1 when no access token was available, or 0 when the
	/// request object could not be built.
	/// </summary>
	public struct ErrorInfo
	{
		public long ErrorCode;
		public string ErrorMessage;
		public string RawDownloadedText;

		public ErrorInfo(long errorCode, string errorMessage, string rawDownloadedText)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
			RawDownloadedText = rawDownloadedText;
		}
	}

	/// <summary>
	/// Fire-and-forget form that starts the coroutine on this component, so the caller doesn't need
	/// StartCoroutine.
	/// </summary>
	public void ApiSafePost<T>(string requestUrl, string postData, bool dataIsJson, Action<T> onSuccess, Action<ErrorInfo> onError = null)
	{
		var enumerator = ApiSafePostIEnumerator(requestUrl, postData, dataIsJson, onSuccess, onError);
		StartCoroutine(enumerator);
		
		
	}

	/// <summary>
	/// With dataIsJson, Put is used only to get a raw upload handler holding the body; the method
	/// is then switched to POST and a JSON content type is set. The other branch leaves the body
	/// encoding and content type to UnityWebRequest.Post.
	/// </summary>
	public IEnumerator ApiSafePostIEnumerator<T>(string requestUrl, string postData, bool dataIsJson, Action<T> onSuccess, Action<ErrorInfo> onError = null)
	{
		// Checked before any request is built, so nothing is sent and onError gets code -1 with an
		// empty raw text.
		if (AccessToken == null)
		{
			onError?.Invoke(new ErrorInfo(-1, "Can't Post Json, Access token is null", ""));
			yield break;
		}
		requestUrl = BaseUrl + requestUrl;
		UnityWebRequest www;
		if (dataIsJson)
		{
			www = UnityWebRequest.Put(requestUrl, postData);
			www.method = "POST";
			www.SetRequestHeader("Content-Type", "application/json");
		}
		else
		{
			www = UnityWebRequest.Post(requestUrl, postData);
		}

		// These flags make the final Dispose also free both handlers.
		www.disposeUploadHandlerOnDispose = true;
		www.disposeDownloadHandlerOnDispose = true;
		ApiSetRequestHeaders(www);
		
		yield return www.SendWebRequest();
		
		if (www.result == UnityWebRequest.Result.ConnectionError || 
		    www.result == UnityWebRequest.Result.ProtocolError)
		{
			Debug.Log(ApiRequestToString(www));
			
			string eMessage;
			try
			{
				eMessage = JsonConvert.DeserializeObject<ServerResponse>(www.downloadHandler.text).msg;
			}
			catch (Exception e)
			{
				eMessage = $"Failed to deserialise json into ServerResponse\n{e}";
			}
			
			// The message is the server's msg field when the body parses, or otherwise the parse
			// exception text; the raw body is passed along either way.
			onError?.Invoke(new ErrorInfo(www.responseCode, eMessage, www.downloadHandler.text));
		}
		else
		{
			T returnObj;
			try
			{
				returnObj = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
			}
			catch (Exception e)
			{
				// Disposed here because the yield break skips the Dispose at the end.
				onError?.Invoke(new ErrorInfo(www.responseCode, e.ToString(), www.downloadHandler.text));
				www.Dispose();
				yield break;
			}
			onSuccess(returnObj);
		}
		www.Dispose();
	}

	/// <summary>
	/// Post builds a form-encoded body from the WWWForm; the method is then changed to PUT so that
	/// body goes out with a PUT.
	/// </summary>
	public void ApiSafePut<T>(string requestUrl, WWWForm wwwForm, Action<T> onSuccess, Action<ErrorInfo> onError = null)
	{
		requestUrl = BaseUrl + requestUrl;
		var www = UnityWebRequest.Post(requestUrl, wwwForm);
		www.method = "PUT";
		StartCoroutine(ApiSafePutIEnumerator(requestUrl, www, onSuccess, onError));
	}
	
	/// <summary>
	/// If UnityWebRequest.Put throws while building the request, the exception text goes to onError
	/// with ErrorCode 0 and no raw text, and no coroutine is started.
	/// </summary>
	public void ApiSafePut<T>(string requestUrl, string postData, bool isDataJson, Action<T> onSuccess, Action<ErrorInfo> onError = null)
	{
		requestUrl = BaseUrl + requestUrl;
		var www = new UnityWebRequest();
		var putSuccessful = false;
		try
		{
			www = UnityWebRequest.Put(requestUrl, postData);
			putSuccessful = true;
		}
		catch (Exception e)
		{
			var temp = new ErrorInfo{ErrorCode = 0, ErrorMessage = e.ToString()};
			onError?.Invoke(temp);
		}

		if (putSuccessful)
		{
			if (isDataJson)
			{
				www.SetRequestHeader("Content-Type", "application/json");
			}
			StartCoroutine(ApiSafePutIEnumerator(requestUrl, www, onSuccess, onError, true, postData));
		}
		
	}

	/// <summary>
	/// The token check happens only when the coroutine runs, after the caller has already created
	/// the request, so a null token still leaves that request object unsent.
	/// </summary>
	public IEnumerator ApiSafePutIEnumerator<T>(string requestUrl, UnityWebRequest www, Action<T> onSuccess, Action<ErrorInfo> onError = null, bool dataIsJson = false, string postData = "")
    {
        if (AccessToken == null)
		{
			onError?.Invoke(new ErrorInfo(-1, "Can't Put Json, Access token is null", ""));
			yield break;
		}
		
		// Same disposal setup as the POST path, so the Dispose calls below also free the handlers.
		www.disposeUploadHandlerOnDispose = true;
		www.disposeDownloadHandlerOnDispose = true;
		ApiSetRequestHeaders(www);
		
		yield return www.SendWebRequest();
		
		if (www.result == UnityWebRequest.Result.ConnectionError || 
		    www.result == UnityWebRequest.Result.ProtocolError)
		{
			Debug.Log(ApiRequestToString(www));
			
			string eMessage;
			try
			{
				eMessage = JsonConvert.DeserializeObject<ServerResponse>(www.downloadHandler.text).msg;
			}
			catch (Exception e)
			{
				eMessage = $"Failed to deserialise json into ServerResponse\n{e}";
			}
			
			onError?.Invoke(new ErrorInfo(www.responseCode, eMessage, www.downloadHandler.text));
		}
		else
		{
			T returnObj;
			try
			{
				returnObj = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
			}
			catch (Exception e)
			{
				onError?.Invoke(new ErrorInfo(www.responseCode, e.ToString(), www.downloadHandler.text));
				www.Dispose();
				yield break;
			}
			onSuccess(returnObj);
		}
		www.Dispose();
    }

	//Delete functions===============================================================================================
	public void ApiSafeDelete<T>(string requestUrl, Action<T> onSuccess, Action<ErrorInfo> onError = null)
	{
		// Fire-and-forget form of ApiSafeDeleteIEnumerator.
		var enumerator = ApiSafeDeleteIEnumerator(requestUrl, onSuccess, onError);
		StartCoroutine(enumerator);
	}

	public IEnumerator ApiSafeDeleteIEnumerator<T>(string requestUrl, Action<T> onSuccess, Action<ErrorInfo> onError = null)
	{
		if (AccessToken == null)
		{
			onError?.Invoke(new ErrorInfo(-1, "Can't deserialize to " + typeof(T) + ": Access token is null", ""));
			yield break;
		}
		requestUrl = BaseUrl + requestUrl;
		var www = UnityWebRequest.Delete(requestUrl);
		// UnityWebRequest.Delete attaches no download handler, so without this buffer
		// downloadHandler.text below could not be read.
		www.downloadHandler = new DownloadHandlerBuffer();
		ApiSetRequestHeaders(www);
		
		yield return www.SendWebRequest();

		if (www.result == UnityWebRequest.Result.ConnectionError ||
			www.result == UnityWebRequest.Result.ProtocolError)
		{
			Debug.Log(ApiRequestToString(www));

			string eMessage;
			try
			{
				eMessage = JsonConvert.DeserializeObject<ServerResponse>(www.downloadHandler.text).msg;
			}
			catch (Exception e)
			{
				eMessage = $"Failed to deserialise json into ServerResponse\n{e}";
			}

			// Error handling matches the POST and PUT coroutines: the server msg or the parse
			// exception text, plus the HTTP code and the raw body.
			onError?.Invoke(new ErrorInfo(www.responseCode, eMessage, www.downloadHandler.text));
		}
		else
		{
			T returnObj;
			try
			{
				returnObj = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
			}
			catch (Exception e)
			{
				onError?.Invoke(new ErrorInfo(www.responseCode, e.ToString(), www.downloadHandler.text));
				yield break;
			}
			onSuccess(returnObj);
		}
	}

	// Fetch a file in raw form (i.e. as a resizable block of binary)
	public IEnumerator ApiFetchRaw(string requestURL, FileType fileType, Action<UnityWebRequest> onSuccess, Action<UnityWebRequest> onError = null, bool logError = true)
	{
		// Images use a texture handler so the caller can take a Texture from the returned request;
		// other file types keep the raw bytes.
		requestURL = BaseUrl + requestURL;

		UnityWebRequest request;

		// If the file type is an image, request the db link as a texture from the database
		if (fileType == FileType.Image)
			request = UnityWebRequestTexture.GetTexture(requestURL);
		// Otherwise, request the download normally
		else
			request = UnityWebRequest.Get(requestURL);

		ApiSetRequestHeaders(request);
		// When a protocol error comes back and request.url no longer equals the address that was
		// sent, the request is repeated once at request.url; that retry is built without
		// ApiSetRequestHeaders, so it carries no bearer token.
		yield return request.SendWebRequest();

		// If the request fails, try again with the new address using a GET
		if (request.result == UnityWebRequest.Result.ProtocolError && request.url != requestURL)
		{
			// If the file type is an image, request the db link as a texture from the database
			if (fileType == FileType.Image)
				request = UnityWebRequestTexture.GetTexture(request.url);
			// Otherwise, request the download normally
			else
				request = UnityWebRequest.Get(request.url);
			yield return request.SendWebRequest();
		}

		// logError=false silences only the log line. Both callbacks get the request itself, which
		// is not disposed here, so reading and freeing it is left to the callback.
		if (request.result == UnityWebRequest.Result.ConnectionError ||
		    request.result == UnityWebRequest.Result.ProtocolError)
		{
			if (logError) Debug.Log(ApiRequestToString(request));
			onError?.Invoke(request);
		}
		else
		{
			onSuccess(request);
		}
	}

	/// <summary>
	/// Appends "?" or "&amp;" depending on whether the path already has a query, then optional
	/// page_size, then page=N for each request. For example, "/items" with pageSize 50 gives
	/// BaseUrl+"/items?page_size=50&amp;page=1", then page=2, and so on.
	/// </summary>
	public IEnumerator ApiFetchPaged<T,T2>(string requestUrl, Action<T, float> forEachPage, int pageSize = 0, Action onSuccess = null, Action<UnityWebRequest> onError = null) where T : ApiPagedRequest
	{
		requestUrl = BaseUrl + requestUrl;
		if (requestUrl.IndexOf('?') == -1)
		{
			requestUrl += "?";
		}
		else
		{
			requestUrl += "&";
		}

		if (pageSize > 0)
		{
			requestUrl += $"page_size={pageSize}&";
		}

		// totalPages starts at 1 so the first request always runs; the real count is taken only
		// from page 1's total_pages.
		var currentPage = 1;
		var totalPages = 1;
	
		while (currentPage <= totalPages)
		{
			// using var disposes each page's request at the end of its loop iteration.
			using var www = UnityWebRequest.Get($"{requestUrl}page={currentPage}");
			ApiSetRequestHeaders(www);
			yield return www.SendWebRequest();
			
			if (www.result == UnityWebRequest.Result.ConnectionError || 
			    www.result == UnityWebRequest.Result.ProtocolError)
			{
				Debug.Log(ApiRequestToString(www));
				onError?.Invoke(www);
				// Stops paging on the first failed page, so onSuccess is never called.
				break;
			}
			else
			{
				try
				{
					var parsedJson = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
					
					if (currentPage == 1)
					{
						totalPages = parsedJson.total_pages;
						if (totalPages == 0)
						{
							// Maps zero pages to one so the progress division has a nonzero
							// divisor and the single empty page is still delivered.
							totalPages = 1; //prevent dividing by 0 if no results, but still need one pass
						}
					}
					// Progress is currentPage/totalPages; with 3 pages the callback sees about
					// 0.33, 0.67 and then 1.0.
					forEachPage(parsedJson, ((float)currentPage)/totalPages);
					
					if (currentPage == totalPages)
					{
						// onSuccess fires only after the last page's callback has run.
						onSuccess?.Invoke();
					}
				}
				catch (Exception e)
				{
					Debug.Log(e);
					Debug.Log("Possible error deserializing api result as: "+typeof(T).FullName);
					onError?.Invoke(www);
					break;
				}
			}

			currentPage += 1;
		}
	}

	/// <summary>
	/// The first request sends an empty "cursor=" value. Each response supplies the next cursor,
	/// and fetching stops when that cursor is null or empty or when pagesToRequest pages have been
	/// handled; with pagesToRequest 2, pages one and two are fetched and then onSuccess runs.
	/// </summary>
	public IEnumerator ApiFetchCursor<T>(string requestUrl, Action<T> forEachCursor, int pageSize = 0, int pagesToRequest = int.MaxValue, Action onSuccess = null, Action<UnityWebRequest> onError = null) where T : ApiCursorRequest
	{
		requestUrl = BaseUrl + requestUrl;
		if (requestUrl.IndexOf('?') == -1)
		{
			requestUrl += "?";
		}
		else
		{
			requestUrl += "&";
		}

		if (pageSize > 0)
		{
			requestUrl += $"page_size={pageSize}&";
		}

		var cursor = "";
		var pageCount = 0;
		var hasNextPage = true;
		
		while (hasNextPage)
		{
			using var www = UnityWebRequest.Get($"{requestUrl}cursor={cursor}");
			ApiSetRequestHeaders(www);
			yield return www.SendWebRequest();
			
			if (www.result == UnityWebRequest.Result.ConnectionError || 
			    www.result == UnityWebRequest.Result.ProtocolError)
			{
				Debug.Log(ApiRequestToString(www));
				onError?.Invoke(www);
				hasNextPage = false;
			}
			else
			{
				try
				{
					var parsedJson = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
					
					// The cursor is captured before the callback runs, so the callback cannot
					// affect which page comes next.
					cursor = parsedJson.cursor;
					forEachCursor(parsedJson);
					
					pageCount++;
					
					// pageCount is incremented before this check, so a pagesToRequest of 0 or
					// below never matches and only an empty cursor ends the loop.
					if (pageCount == pagesToRequest || string.IsNullOrEmpty(cursor))
					{
						onSuccess?.Invoke();
						hasNextPage = false;
					}
				}
				catch (Exception e)
				{
					Debug.Log(e);
					Debug.Log("Possible error deserializing api result as: "+typeof(T).FullName);
					hasNextPage = false;
					// A parse failure ends the loop and reports through onError; onSuccess is not
					// called.
					onError?.Invoke(www);
				}
			}
		}
	}

	public IEnumerator ApiRetrieveSpwxStatus()
	{
		var target = BaseUrl + "/spwx/status";
		
		var apiWww = UnityWebRequest.Get(target);
		ApiSetRequestHeaders(apiWww);
        
		using (apiWww)
		{
			yield return apiWww.SendWebRequest();

			if (apiWww.result == UnityWebRequest.Result.ConnectionError || apiWww.result == UnityWebRequest.Result.ProtocolError)
			{
				// On failure CurrentWeather keeps its previous value, and only the refresh flag is
				// raised.
				RefreshNeeded = true;
			}
			else
			{
				if (String.Compare(apiWww.error, "401 UNAUTHORIZED") == 1)
				{
					RefreshNeeded = true;
				}
				else
				{
					var message = new ApiSpaceWeatherScales();
					message = JsonConvert.DeserializeObject<ApiSpaceWeatherScales>(apiWww.downloadHandler.text);
					// Only the status part of the response is kept.
					CurrentWeather = message.status;
				}
			}
		}
	}

	/// <summary>
	/// Reports through result: -999 when the request fails, -1 for an unrecognised table name, and
	/// otherwise one value from the first element of that table's array. An empty array throws
	/// inside the coroutine, which ends it without calling result.
	/// </summary>
	public IEnumerator ApiLatestTableCall(string destination_path, string table, Action<double> result)
	{
		var target = BaseUrl + destination_path;

		var apiWww = UnityWebRequest.Get(target);
		ApiSetRequestHeaders(apiWww);

		using (apiWww)
		{
			yield return apiWww.SendWebRequest();

			if (apiWww.result == UnityWebRequest.Result.ConnectionError || apiWww.result == UnityWebRequest.Result.ProtocolError)
			{
				result(-999);
			}
			else
			{
				//Checking the error message is a kind of slow to confirm, but there may be a better way.
				if (String.Compare(apiWww.error, "401 UNAUTHORIZED") == 1)
				{
					StartCoroutine(RefreshAccessToken());
					RefreshNeeded = true;
					result(-999);
				}
				else
				{
					// Any non-error response clears the refresh flag before the table is parsed.
					RefreshNeeded = false;
					
					//Geomagnetism = ApiLatestGeomagnetism
					//Proton = ApiLatestProtonFlux
					//Xray = ApiLatestXrayFlux 
					
					//Need a case for each because the message is different
					
					if (table == "kp_index")
					{
						GeoResponse = JsonConvert.DeserializeObject<ApiLatestGeomagnetism>(apiWww.downloadHandler.text);
						var SpaceResponse = GeoResponse.kp_index[0].kp.ToString();
						// For "kp_index" the reported value is kp of element 0, and the whole
						// response stays cached in GeoResponse.
						result(GeoResponse.kp_index[0].kp);
					} 
					else if (table == "goes_epead")
					{
						ProtonResponse = JsonConvert.DeserializeObject<ApiLatestProtonFlux>(apiWww.downloadHandler.text);
						var SpaceResponse = ProtonResponse.goes_epead[0].cpgt10.ToString();
						result(ProtonResponse.goes_epead[0].p1);//[gets as much fidelity near noise floor as possible]
					}
					else if (table == "goes_xray")
					{
						XrayResponse = JsonConvert.DeserializeObject<ApiLatestXrayFlux >(apiWww.downloadHandler.text);
						var SpaceResponse = XrayResponse.goes_xray[0].x_long.ToString();
						// For "goes_xray" the reported value is x_long of element 0.
						result(XrayResponse.goes_xray[0].x_long);
					}
					else //somehow not finding this key in the database so it's defaulting to -1.
					{
						result(-1);
					}
				}
			}
		} 
	}


    /// <summary>
    /// Posts username and password as form fields to BaseUrl+"/login". A 401 is recorded as a bad
    /// password, and any other connection or protocol failure, server errors included, is recorded
    /// as no host.
    /// </summary>
    protected IEnumerator ApiLoginHandler(string username, string password)
    {
	    var loginForm = new WWWForm();
        loginForm.AddField("username", username);
        loginForm.AddField("password", password);
        
        var loginWww = UnityWebRequest.Post(BaseUrl + "/login", loginForm);
        using (loginWww)
        {
            yield return loginWww.SendWebRequest();

	        if (loginWww.result == UnityWebRequest.Result.ConnectionError || loginWww.result == UnityWebRequest.Result.ProtocolError)
	        {
		        Debug.Log("This is what went wrong: "+loginWww.error);
		        returnedErrorMessage = loginWww.error;
		        //Checking the response code tells a rejected login apart from a missing host.
		        if (loginWww.responseCode == 401)
		        {
			        LoginResult = ErrorCodes.LOGIN_401_BAD_PW;
		        }
		        else
		        {
			        LoginResult = ErrorCodes.LOGIN_NO_HOST;
			        Debug.Log("no host");
		        }

		        LoggedIn = false;
		        RefreshNeeded = true;
	        }
	        else
	        {
                // Tokens come straight from the response body, so a body missing either field
                // leaves that token null.
                response = JsonConvert.DeserializeObject<ApiAuthenticationResponse>(loginWww.downloadHandler.text);
                AccessToken = response.access_token;
                RefreshToken = response.refresh_token;
                LoggedIn = true;
                RefreshNeeded = false;
                // Starts the self-rescheduling refresh loop once the tokens are stored.
                StartCoroutine(RefreshAccessToken());
	        }
        }
    }

	//Refresh a user's bearer authentication key every 10 minutes, co-routined, continuously repeating, started when they login
    protected IEnumerator RefreshAccessToken()
    {
	    // The refresh endpoint is called with the refresh token as the bearer, not the access
	    // token.
	    var authHeader = "Bearer " + RefreshToken;
	    var target = BaseUrl + "/refresh";
		
	    var refreshWww = UnityWebRequest.Get(target);
		
	    refreshWww.SetRequestHeader("Authorization", authHeader);
	    refreshWww.SetRequestHeader("Content-Type", "application/json");
	    
	    using (refreshWww)
	    {
		    yield return refreshWww.SendWebRequest();

		        if (refreshWww.result == UnityWebRequest.Result.ConnectionError || refreshWww.result == UnityWebRequest.Result.ProtocolError)
		        {
			        //No host to refresh access key needed response - prompt re-login
			        Debug.Log(refreshWww.downloadHandler.text);
			        // A failed refresh is only logged; AccessToken keeps its old value,
			        // RefreshNeeded is left as it was, and the loop still reschedules.
			        Debug.Log(refreshWww.error);
			        Debug.Log(DateTime.Now.ToString());
		        }
		        else
		        {
                  refreshResponse = JsonConvert.DeserializeObject<ApiRefreshReponse>(refreshWww.downloadHandler.text);
                  RefreshNeeded = false;
                  // When the server puts "Token is expired" in access_token, the current access
                  // token is kept rather than replaced by that text.
                  if (refreshResponse.access_token != "Token is expired")
                  {
                     AccessToken = refreshResponse.access_token;
                  }
		      }
            }
        
            // After 600 seconds a fresh coroutine runs this method again, so the loop keeps going
            // until the GameObject is deactivated or the component is destroyed.
            yield return refresh;
            StartCoroutine(RefreshAccessToken());
	    
    }
    /// <summary>
    /// A one-shot login from the stored RefreshToken: failures are classified like ApiLoginHandler,
    /// success sets LoggedIn and replaces AccessToken, and no refresh loop is started.
    /// </summary>
    protected IEnumerator LoginAccessToken()
    {       
	    var authHeader = "Bearer " + RefreshToken;
	    var target = BaseUrl + "/refresh";
		
	    var refreshWww = UnityWebRequest.Get(target);
		
	    refreshWww.SetRequestHeader("Authorization", authHeader);
	    refreshWww.SetRequestHeader("Content-Type", "application/json");
	    refreshWww.SetRequestHeader("Access-Control-Allow-Origin", "*");
	    using (refreshWww)
	    {
		    yield return refreshWww.SendWebRequest();

		        if (refreshWww.result == UnityWebRequest.Result.ConnectionError || refreshWww.result == UnityWebRequest.Result.ProtocolError)
		        {
			        LoggedIn = false;
			        Debug.Log("This is what went wrong: "+refreshWww.error);
			        returnedErrorMessage = refreshWww.error;
			        //Checking the response code tells a rejected login apart from a missing host.
			        if (refreshWww.responseCode == 401)
			        {
				        LoginResult = ErrorCodes.LOGIN_401_BAD_PW;
			        }
			        else
			        {
				        LoginResult = ErrorCodes.LOGIN_NO_HOST;
				        Debug.Log("no host");
			        }
			        LoggedIn = false;
			        RefreshNeeded = true;
		        }
		        else
		        {
			        refreshResponse = JsonConvert.DeserializeObject<ApiRefreshReponse>(refreshWww.downloadHandler.text);
			        RefreshNeeded = false;
			        if (refreshResponse.access_token != "Token is expired")
			        {
				        AccessToken = refreshResponse.access_token;
			        }
			        
			        LoggedIn = true;
			        RefreshNeeded = false;
		        }
	    }
    }
}
