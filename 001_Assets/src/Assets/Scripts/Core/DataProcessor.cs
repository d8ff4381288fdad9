/*
 * Loads space-weather data from local CSV and text files into the lists and arrays of the PEGraph,
 * AlphaGraph and AlertLevels components, and parses single X-ray data lines for callers. The file
 * readers are coroutines that mostly yield a brief wait per line, so loading is spread across
 * frames. The PE and alpha readers clear their target lists first, then keep one timestamp list in
 * step with several per-channel value lists, inserting filler points where the time between rows
 * exceeds the sampling interval. MakeDateTime turns fixed-position timestamp text into DateTime
 * values for both of those readers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Linq;
using System.Globalization;

public class DataProcessor : MonoBehaviour
{
    /// <summary>
    /// Holds the request started by ReadFileOnline; the request is sent but not awaited there, so
    /// its data is only usable once it completes.
    /// </summary>
    [NonSerialized]
    public UnityWebRequest textfile;
    public PEGraph peg;
    public AlphaGraph ag;
    public AlertLevels al;
    /// <summary>
    /// Counts the filler points ReadFilePE inserts; nothing here resets it, so it keeps growing
    /// across repeated loads.
    /// </summary>
    [NonSerialized]
    public int totalBlankPoints;
    /// <summary>
    /// Yielded once per line so a long file is read over many frames rather than in one.
    /// </summary>
    WaitForSeconds Wait = new WaitForSeconds(0.00001f);
    TimeSpan twoMinutes = new TimeSpan(0, 2, 0);
    TimeSpan fiveMinutes = new TimeSpan(0, 5, 0);

    void Start()
    {
    }

    /// <summary>
    /// Opens a stream to an endpoint that answers with an empty response; the call blocks until it
    /// opens or throws, and any exception counts as offline.
    /// </summary>
    public bool InternetConnection()
    {
        try
        {
            using (var client = new System.Net.WebClient())
            using (client.OpenRead("http://clients3.google.com/generate_204"))
                return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Rows with index 0 and 3 are skipped; every other row needs a timestamp in column 0 and ten
    /// numeric columns, with blanks read as 0.
    /// </summary>
    public IEnumerator ReadFilePE()
    {
        peg.PE_UTCFull.Clear();
        for (int i = 0; i < 10; i++)
        {
            peg.peFullLists[i].Clear();
        }
        using (var reader = new StreamReader(Application.dataPath + "/Resources/DataFiles/SpaceWeatherCSVs/ace_epam_32s-pt2.csv"))
        {
            int index = 0;
            while (!reader.EndOfStream)
            {
                yield return Wait;
                var line = reader.ReadLine();
                var values = line.Split(',');
                if (index != 0 && index != 3)
                {
                    for (int i = 1; i < 11; i++)
                    {
                        if (values[i] == "")
                        {
                            values[i] = "0";
                        }
                    }
                    peg.PE_UTCFull.Add(MakeDateTime(values[0]));
                    for (int i = 0; i < 10; i++)
                    {
                        peg.peFullLists[i].Add(double.Parse(values[i + 1], CultureInfo.InvariantCulture));
                    }
                }
                // Gap filling only starts once more than three timestamps exist; the newest point
                // is popped, copies of the previous values are added every two minutes, then the
                // newest point is put back.
                if (peg.PE_UTCFull.Count() > 3)
                {
                    var lastTime = peg.PE_UTCFull[peg.PE_UTCFull.Count() - 1];
                    var secondTime = peg.PE_UTCFull[peg.PE_UTCFull.Count() - 2];
                    var diff = lastTime.Subtract(secondTime);
                    if (diff > twoMinutes)
                    {
                        peg.PE_UTCFull.Remove(lastTime);
                        var lastValues = new double[10];
                        for (int i = 0; i < 10; i++)
                        {
                            lastValues[i] = peg.peFullLists[i].Last();
                            peg.peFullLists[i].RemoveAt(peg.peFullLists[i].Count() - 1);
                        }
                        // Integer division of the gap by two minutes, e.g. a 7-minute gap gives 3,
                        // so fillers land at +2 and +4 minutes before the real point at +7.
                        var rf = (int)((lastTime.Subtract(secondTime).Ticks) / (twoMinutes.Ticks));
                        for (int i = 1; i < rf; i++)
                        {
                            peg.PE_UTCFull.Add(secondTime.AddSeconds((twoMinutes.TotalSeconds * i)));
                            totalBlankPoints++;
                            for (int j = 0; j < 10; j++)
                            {
                                // Each filler repeats the last remaining value, which is the
                                // sample just before the gap because the newest one was removed
                                // above.
                                peg.peFullLists[j].Add(peg.peFullLists[j][peg.peFullLists[j].Count() - 1]);
                            }
                        }
                        peg.PE_UTCFull.Add(lastTime);
                        for (int i = 0; i < 10; i++)
                        {
                            peg.peFullLists[i].Add(lastValues[i]);
                        }
                    }
                }
                index++;
            }
        }
    }
    /// <summary>
    /// The first file supplies the timestamps and channels 0 to 5; the second adds channels 6 and 7
    /// aligned to those same timestamps without adding any of its own.
    /// </summary>
    public IEnumerator ReadFileAlpha()
    {
        ag.alphaUTCFull.Clear();

        for (int i = 0; i < 6; i++)
        {
            ag.alphaFullLists[i].Clear();
        }

        using (var reader = new StreamReader(Application.dataPath + "/Resources/DataFiles/SpaceWeatherCSVs/goes15_alphas_5m-pt2.csv"))
        {
            int index = 0;
            while (!reader.EndOfStream)
            {
                yield return Wait;
                var line = reader.ReadLine();
                var values = line.Split(',');
                if (index != 0 && index != 3)
                {
                    for (int i = 1; i < 7; i++)
                    {
                        if (values[i] == "")
                        {
                            values[i] = "0";
                        }
                    }
                    var time = MakeDateTime(values[0]);
                    //fill the times missing before this one with zeros
                    while (ag.alphaUTCFull.Count() > 0 && time.Subtract(ag.alphaUTCFull.Last()) > fiveMinutes)
                    {
                        ag.alphaUTCFull.Add(ag.alphaUTCFull.Last().Add(fiveMinutes));
                        for (int j = 0; j < 6; j++)
                        {
                            ag.alphaFullLists[j].Add(0);
                        }
                    }
                    ag.alphaUTCFull.Add(time);
                    for (int i = 0; i < 6; i++)
                    {
                        ag.alphaFullLists[i].Add(double.Parse(values[i + 1], CultureInfo.InvariantCulture));
                    }
                }
                index++;
            }
        }

        using (var reader = new StreamReader(Application.dataPath + "/Resources/DataFiles/SpaceWeatherCSVs/goes15_high_energy_alphas_5m-pt2.csv"))
        {
            // Only channels 6 and 7 are cleared here, and only row 0 of this file is skipped.
            for (int m = 6; m < 8; m++)
            {
                ag.alphaFullLists[m].Clear();
            }

            int index = 0;
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();
                var values = line.Split(',');
                if (index != 0)
                {
                    for (int i = 1; i < 3; i++)
                    {
                        if (values[i] == "")
                        {
                            values[i] = "0";
                        }
                    }
                    // make sure to NOT readd dates!!
                    //fill with zeros the times (filled above) that this file has no line for
                    var time = MakeDateTime(values[0]);
                    // Pads with zeros for every existing timestamp earlier than this row so each
                    // value's index matches its timestamp; timestamps after the file's last row
                    // get no padding.
                    while (ag.alphaFullLists[6].Count() < ag.alphaUTCFull.Count() && ag.alphaUTCFull[ag.alphaFullLists[6].Count()] < time)
                    {
                        for (int j = 6; j < 8; j++)
                        {
                            ag.alphaFullLists[j].Add(0);
                        }
                    }
                    for (int j = 6; j < 8; j++)
                    {
                        // j = 6 reads column 1 and j = 7 reads column 2.
                        ag.alphaFullLists[j].Add(double.Parse(values[j - 5], CultureInfo.InvariantCulture));
                    }
                }
                index++;
            }
        }
    }

    public void ReadFileOnline(string theURL)
    {
        if (InternetConnection())
        {
            textfile = UnityWebRequest.Get(theURL);
            textfile.SendWebRequest();
        }
        else
        {
            Debug.Log("no internet connection");
        }
    }

    public IEnumerator ReadFileAL()
    {
        string[] lines = new string[29];

        using (var reader = new StreamReader(Application.dataPath + "/Resources/DataFiles/SpaceWeatherCSVs/daily-geomagnetic-indices_08_Mar.txt"))
        {
            int index = 0;
            while (!reader.EndOfStream)
            {
                yield return Wait;
                var line = reader.ReadLine();
                if (index > 11 && index < 41)
                {
                    lines[index - 12] = line;
                }

                index++;
            }
        }

        int count = 0;
        // Takes the last eight fields of each of the three lines, giving 24 values; each value v
        // becomes 1 - v/9, so 0 maps to 1 and 9 maps to 0.
        for (int j = 26; j < 29; j++)
        {
            var values = lines[j].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < 8; i++)
            {
                al.geoTimeValues[count] = 1f - (float.Parse(values[values.Count() - 8 + i]) / 9);
                count++;
            }
        }

        // The solar and radio series are filled with random values between 0 and 1, not read from
        // any file.
        for (int i = 0; i < 24; i++)
        {
            al.solarTimeValues[i] = UnityEngine.Random.Range(0f, 1f);
        }
        for (int i = 0; i < 24; i++)
        {
            al.radioTimeValues[i] = UnityEngine.Random.Range(0f, 1f);
        }
    }

    /// <summary>
    /// Reads fixed character positions, so "2017-09-06 12:30:45" gives year 2017, month 9, day 6,
    /// 12:30:45; separator characters are never checked and text past position 18 is ignored.
    /// </summary>
    DateTime MakeDateTime(string dateTimeString)
    {
        var year = Int32.Parse(dateTimeString.Substring(0, 4));
        var month = Int32.Parse(dateTimeString.Substring(5, 2));
        var day = Int32.Parse(dateTimeString.Substring(8, 2));
        var hour = Int32.Parse(dateTimeString.Substring(11, 2));
        var minute = Int32.Parse(dateTimeString.Substring(14, 2));
        var seconds = Int32.Parse(dateTimeString.Substring(17, 2));
        return new DateTime(year, month, day, hour, minute, seconds);
    }

    /// <summary>
    /// Fields 0 to 2 are year, month and day, field 3 is the time as one HHMM number, and fields 6
    /// and 7 are the two X-ray values.
    /// </summary>
    public void ProcessXrayData(string dataLine, out System.DateTime time, out double shortxray, out double longxray)
    {
        string[] values = dataLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

        int totalmin = int.Parse(values[3]);

        // For 1435, hour is 14 and min is 1435 - 1400 = 35.
        int hour = totalmin / 100;
        int min = totalmin - hour * 100;

        time = new DateTime(int.Parse(values[0]), //Year
                   int.Parse(values[1]), //Month
                   int.Parse(values[2]), //Day
                   hour,
                   min,
                   0);
        shortxray = double.Parse(values[6], CultureInfo.InvariantCulture);
        longxray = double.Parse(values[7], CultureInfo.InvariantCulture);
    }
}
