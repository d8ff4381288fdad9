/*
 * Polls space-weather status in a never-ending coroutine and colours six labels, the current and
 * maximum values for the radio, solar and geomagnetic hazards. Each reading is mapped to a level
 * from 0 to 6 by a banded threshold function, and that level indexes HazardScaleColors. When a
 * token refresh is needed, the loop starts the refresh instead of fetching. It waits sixty seconds
 * while a refresh is pending or the user is logged out, and ten seconds otherwise.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
public class ApiWeatherScales : ApiHandler
{

    public Text RCurrent, RMax,
                SCurrent, SMax,
                GCurrent, GMax;

    /// <summary>
    /// Needs seven entries: index 0 for readings at or below zero and indexes 1 to 6 for the bands.
    /// </summary>
    public Color[] HazardScaleColors = new Color[7];

    private readonly WaitForSeconds delay60 = new WaitForSeconds(60);
    private readonly WaitForSeconds delay10 = new WaitForSeconds(10);

    protected override void Start()
    {
        Debug.Log("commented out login shortcut");
        base.Start();
        StartCoroutine(UpdateWeatherScales());

    }

    public IEnumerator UpdateWeatherScales()
    {

        while (true)
        {
            // The refresh is started without being awaited, and the next pass checks the flag
            // again after the delay.
            if (ApiHandler.RefreshNeeded)
                StartCoroutine(RefreshAccessToken());
            else
            { 
                // Waiting for the fetch ensures CurrentWeather is updated before the colours read
                // it.
                yield return StartCoroutine(ApiRetrieveSpwxStatus());

                RCurrent.color = HazardScaleColors[ProcessRadioHazard(CurrentWeather.r_hazard)];
                SCurrent.color = HazardScaleColors[ProcessSolarHazard(CurrentWeather.s_hazard)];
                GCurrent.color = HazardScaleColors[ProcessGeomagHazard(CurrentWeather.g_hazard)];
                RMax.color = HazardScaleColors[ProcessRadioHazard(CurrentWeather.r_hazard_max)];
                SMax.color = HazardScaleColors[ProcessSolarHazard(CurrentWeather.s_hazard_max)];
                GMax.color = HazardScaleColors[ProcessGeomagHazard(CurrentWeather.g_hazard_max)];
            }
            if (ApiHandler.RefreshNeeded || !ApiHandler.LoggedIn)
                yield return delay60;
            else
                yield return delay10;

        }

    }



    /// <summary>
    /// Lower bounds are inclusive and upper bounds exclusive, for example 3e-05 gives 2, 0.0015
    /// gives 5, and zero or below gives 0.
    /// </summary>
    private int ProcessRadioHazard(double value)
    {
        // $_[value]_
        // 0~1e-05
        // 1e-05~5e-05
        // 5e-05~1e-04
        // 1e-04~1e-03
        // 1e-03~2e-03
        // 2e-03~

        if (value > 0 && value < 1e-05)
        {
            return 1;
        }if (value >= 1e-05 && value < 5e-05)
        {
            return 2;
        }if (value >= 5e-05 && value < 1e-04)
        {
            return 3;
        }if (value >= 1e-04 && value < 1e-03)
        {
            return 4;
        }if (value >= 1e-03 && value < 2e-03)
        {
            return 5;
        }if (value >= 2e-03)
        {
            return 6;
        }
        return 0;
    }




    /// <summary>
    /// Each band covers one power of ten, for example 250 gives 3, exactly 10 gives 2, and 100000
    /// or more gives 6.
    /// </summary>
    private int ProcessSolarHazard(double value)
    {
        if (value > 0  && value < 10)
        {
            return 1;
        }if (value >= 10 && value < 100)
        {
            return 2;
        }if (value >= 100 && value < 1000)
        {
            return 3;
        }if (value >= 1000 && value < 10000)
        {
            return 4;
        }if (value >= 10000 && value < 100000)
        {
            return 5;
        }if (value >= 100000)
        {
            return 6;
        }
        return 0;
    }



    /// <summary>
    /// Everything above 0 and below 5 is level 1, then each whole unit adds one, for example 4.2
    /// gives 1, 7.0 gives 4 and 12 gives 6.
    /// </summary>
    private int ProcessGeomagHazard(double value)
    {// $_[value]_
        // 0~5
        // 5~6
        // 6~7
        // 7~8
        // 8~9
        // 9~
        //a = [93-115-157] 
        //b = [77-218-255]
        //c = [245-233-66]
        //d = [252-161-4]
        //e = [252-63-4]
        //f = [229-4-4]
        if (value > 0&& value < 5 )
        {
            return 1;
        }if (value >= 5 && value < 6)
        {
            return 2;
        }if (value >= 6 && value < 7)
        {
            return 3;
        }if (value >= 7 && value < 8)
        {
            return 4;
        }if (value >= 8 && value < 9)
        {
            return 5;
        }if (value >= 9)
        {
            return 6;
        }
        return 0;
    }


}
