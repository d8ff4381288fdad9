/*
 * Starts a coroutine that refreshes the access token when the component starts.
 */
using UnityEngine;

public class ApiRefresh : ApiHandler
{
    protected override void Start()
    {

        StartCoroutine(RefreshAccessToken());
    }


}
