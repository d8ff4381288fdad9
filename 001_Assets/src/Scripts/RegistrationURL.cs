/*
 * Opens a fixed web address in the default browser when urlLinkOrWeb is called.
 */
using UnityEngine;

public class RegistrationURL : MonoBehaviour
{
    readonly string url = "https://account.orbitdesk.example/";

    public void urlLinkOrWeb()
    {
        Application.OpenURL(url);
    }
}
