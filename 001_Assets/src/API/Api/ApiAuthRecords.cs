// API records shared by every call: login and refresh answers, server messages, paged and cursor pages.
using System;

[Serializable]
public class ApiAuthenticationResponse
{
    public string access_token { get; set; }
    public string refresh_token { get; set; }
}

[Serializable]
public class ApiRefreshReponse
{
    public string access_token { get; set; }
}

[Serializable]
public class ServerResponse
{
    public string msg { get; set; }
}

[Serializable]
public class ApiPagedRequest
{
    public int total_pages { get; set; }
}

[Serializable]
public class ApiCursorRequest
{
    public string cursor { get; set; }
}
