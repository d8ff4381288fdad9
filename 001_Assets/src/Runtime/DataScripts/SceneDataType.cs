using System.Collections.Generic;
using System;

[Serializable]
public class SceneV1
{
    public List<SatData> Satellite = new List<SatData>();
    public List<GSData> Groundstation = new List<GSData>();
}

[Serializable]
public class SavedScene
{
    public string version;
    public List<SatData> satellites;
    public List<GSData> groundStations;

    public SavedScene(string version, List<SatData> satellites, List<GSData> groundStations) {
        this.version = version;
        this.satellites = satellites ?? new List<SatData>();
        this.groundStations = groundStations ?? new List<GSData>();
    }
}

// This file represents the json format for the list of existing recent scenes
// Format
// {
//  "scenes": ["scene1.json", "scene2.json", ... ]
// }
[Serializable]
public class RecentScenes
{
    public List<String> scenes = new List<String>(10);
}
