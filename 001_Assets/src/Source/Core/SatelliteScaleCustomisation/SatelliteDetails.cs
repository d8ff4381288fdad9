/*
 * Stores a satellite's name, JSON source URL, explosion distance multiplier and tally values;
 * SetDetails overwrites all four at once.
 */
using UnityEngine;

public class SatelliteDetails : MonoBehaviour
{
    public string satelliteName;
    public string jsonSourceURL;
    public float maxExplosionDistanceMultiplier = 2f;
    public float[] tallyValues;

    public void SetDetails(string name, string jsonURL, float explosionDistance, float[] tally)
    {
        satelliteName = name;
        jsonSourceURL = jsonURL;
        maxExplosionDistanceMultiplier = explosionDistance;
        // The array is stored by reference, so the caller's later changes to it show here.
        tallyValues = tally;
    }
}
