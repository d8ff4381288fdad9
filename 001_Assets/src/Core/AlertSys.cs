/*
 * Defines an alert record with integer codes for level, type and action, and a payload holding two
 * satellite names, a message and a time. Creating an Alert with the default logToFile action
 * appends it at once to a JSON array file at SaveDataPaths.AlertLog and to the shared
 * OTGlobals.listOfAlerts. Each append reads and rewrites the whole file. Once the shared list
 * holds more than maxLogSize entries, both the list and the file are reset, leaving only the new
 * alert.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

public class Alert 
{
    /// <summary>
    /// These are integer constants, not enums, so level, type and action are stored and serialized
    /// as plain ints.
    /// </summary>
    public struct Levels
    {
        public const int info = 0;
        public const int warning = 1;
        public const int danger = 2;
        public const int critical = 3;
    }

    public struct Types
    {
        public const int space_weather = 1;
        public const int targetAcquired = 2;
        public const int targetLost = 3;
        public const int occlusionStart = 4;
        public const int occlusionEnd = 5;
        public const int commsStart = 6;
        public const int commsEnd = 7;
    }

    public struct Actions
    {
        public const int logToFile = 1;
        public const int sendSMS = 2;
    }

    public class Payload
    {
        public string satellite_1;
        public string satellite_2;
        public string msg;
        public DateTime datetime;
        public Payload(string sat1, string sat2, string theMsg, DateTime theDateTime)
        {
            satellite_1 = sat1;
            satellite_2 = sat2;
            msg = theMsg;
            datetime = theDateTime;
        }        
    }

    private static readonly string alertLogDirectory = SaveDataPaths.AlertLog;

    private const int maxFileLogS = 10;

    private const int maxSmsLogS = 120;

    private const int maxLogSize = 5000;

    public int id { get; set; }

    public int timestamp { get; set; }

    public DateTime timestamp_human { get; set; }

    public int level { get; set; }

    public int type { get; set; }

    public int action { get; set; }

    public Payload payload { get; set; }

    public object data { get; set; }

    public string smsMsg;

    public Alert(int theLevel, int theType, Payload thePayload, int theAction = Actions.logToFile)
    { 
        System.Random rnd = new System.Random();
        // Next has an exclusive upper bound, so ids fall in 1..9998. They are not checked against
        // other alerts, so two alerts can share an id.
        id = rnd.Next(1,9999);
        // Whole seconds since the Unix epoch in UTC; timestamp_human holds local time instead.
        timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        timestamp_human = DateTime.Now;
        level = theLevel;
        type = theType;
        action = theAction;
        payload = thePayload;

        // Any other action value only builds the object, and nothing is written.
        if (theAction == Actions.logToFile)
        {
            logToFile();
        }
    }

    private void logToFile()
    {   
        List<Alert> jsonList = new List<Alert>();
        if (File.Exists(alertLogDirectory))
        {
            string text = File.ReadAllText(alertLogDirectory);
            jsonList = JsonConvert.DeserializeObject<List<Alert>>(text);
        }
        if (jsonList == null) { jsonList = new List<Alert>();} // prevents a null reference error, if the json log file is empty for some reason
        jsonList.Add(this);

        // The limit is checked against the in-memory list, not the file. A large file left from an
        // earlier run is only cut back after this session's list passes 5000 entries.
        if(OTGlobals.listOfAlerts.Count > maxLogSize)
        {
            OTGlobals.listOfAlerts.Clear();
            File.WriteAllText(alertLogDirectory, "");
            jsonList.Clear();
            jsonList.Add(this);
        }

        string newData = JsonConvert.SerializeObject(jsonList);
        File.WriteAllText(alertLogDirectory, newData);
        OTGlobals.listOfAlerts.Add(this);
    }

    /// <summary>
    /// Only the file is deleted; OTGlobals.listOfAlerts keeps its entries.
    /// </summary>
    public static void clearLogFile()
    {
        try
        {
            File.Delete(alertLogDirectory);
        }
        catch (System.Exception)
        {
            
        }
    }


    private void SendSMS()
    {
        string Message = "This is a test message";  /* maximum 160 characters */
        string Reciever = "15550100000";

        /* Sending Message*/
        string url = "action=sendsms&user=YOUR_SMS_USER&password=YOUR_SMS_PASSWORD&from=PRIVEDEX&to=" + Reciever + "&text=" + Message;
    }
}
