/*
 * Declares a subclass of ApiHandler that adds no members of its own.
 */
using Newtonsoft.Json;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SatCommandApprovalWindow : ApiHandler
{
}
