/*
 * Keeps one lasting factory that looks up part prefabs by a "Category:name" key, makes sure the
 * custom-satellite folder exists, and rebuilds saved satellites from text files. Load reads a
 * header of name, URL string, explosion distance and a CSV float tally, then one record per part:
 * depth CSV, part key, local position, rotation and scale. Each part is made by
 * InstantiateAndCalibrate and attached according to its depth relative to the part before it. The
 * tree is built under the factory's own transform and then detached and returned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System.Globalization;
using UnityEngine.UI;
using System;
using Newtonsoft.Json.Linq;

public class SatelliteFactory : MonoBehaviour
{
    public Dictionary<string, PartDetails> partDictionary = new Dictionary<string, PartDetails>();

    [HideInInspector]
    private DirectoryInfo Folder;

    private string CustomSatelliteDirectory;

    public PartDetails[] partDetails ;

    private static SatelliteFactory _instance;
    public static SatelliteFactory Instance { get { return _instance; } }

    private void Awake()
    {
        // The first instance is kept and survives scene loads; a later one destroys its own game
        // object.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        CustomSatelliteDirectory = SaveDataPaths.SatelliteFactoryCustomSatellites;

        for (int i = 0; i < partDetails.Length; i++)
        {
            // When two entries share a key, the first one in the array is kept.
            if (!partDictionary.ContainsKey(partDetails[i].Key()))
            {
                partDictionary.Add(partDetails[i].Key(), partDetails[i]);
            }
        }

        if (!Directory.Exists(CustomSatelliteDirectory))
        {
            Folder = Directory.CreateDirectory(CustomSatelliteDirectory);
        }
        else
        {
            Folder = new DirectoryInfo(CustomSatelliteDirectory);
        }
    }

    /// <summary>
    /// Names the copy with the part key and adds a convex MeshCollider before normalising its size.
    /// </summary>
    public GameObject InstantiateAndCalibrate(PartDetails prefab)
    {
        GameObject target = UnityEngine.Object.Instantiate(prefab.model);
        target.name = prefab.Key();
        target.AddComponent<MeshCollider>().convex = true;

        StandardizeScale(target);

        return target;
    }

    public void StandardizeScale(GameObject target)
    {
        // The added BoxCollider gives the model's bounds; dividing the scale by the largest side
        // makes that side 1 unit, so bounds of 2×4×1 scale by 0.25. The collider is destroyed
        // again.
        BoxCollider b = target.AddComponent<BoxCollider>();
        target.transform.localScale *= (1f / Mathf.Max(b.bounds.size.x, b.bounds.size.y, b.bounds.size.z));

        Destroy(b);
    }

    public List<FileInfo> GetCustomSatelliteFiles()
    {
        // Only .txt files directly in the folder are listed.
        FileInfo[] fileList = Folder.GetFiles("*.txt");
        List<FileInfo> myFileList = new List<FileInfo>();

        if (fileList != null)
        {
            for (int i = 0; i < fileList.Length; i++)
            {
                myFileList.Add(fileList[i]);
            }
        }

        return myFileList;
    }

    public GameObject Load(string path)
    {
        StreamReader r = File.OpenText(path);

        string satelliteName = r.ReadLine();
        string jsonStringURL = r.ReadLine();
        // Invariant culture makes "." the decimal point whatever the machine's locale.
        float maxExplosionDistance = float.Parse(r.ReadLine(), CultureInfo.InvariantCulture);
        float[] tally = ParseCSVToFloat(r.ReadLine());

        Transform root = this.transform;

        bool isFirstPart = true;
        int previousDepth = 0;

        while (!r.EndOfStream)
        {
            int[] hierarchy = ParseCSVToInt(r.ReadLine());
            string key = r.ReadLine();

            // The key must exist in partDictionary, or the lookup throws.
            GameObject instantiated = InstantiateAndCalibrate(partDictionary[key]);

            //populate root node with details

            if(isFirstPart)
            {
                // The first record carries the satellite's details and hangs under the factory; it
                // is expected at depth 0, so the same-depth branch below keeps it there.
                instantiated.AddComponent<SatelliteDetails>().SetDetails(satelliteName, jsonStringURL, maxExplosionDistance, tally);
                instantiated.transform.parent = this.transform;
                root = instantiated.transform;
                isFirstPart = false;
            }

            // root is the previous part. At the same depth the new part becomes its sibling, and
            // one level deeper it becomes its child. At a shallower depth the code climbs further:
            // from depth 3 to depth 1 it starts at the previous part's parent (depth 2) and goes
            // up two more parents to the depth-0 part.
            if(hierarchy[0] == previousDepth)
            {
                instantiated.transform.parent = root.parent;
            }
            else if(hierarchy[0] > previousDepth)
            {
                instantiated.transform.parent = root;
            }
            else
            {
                instantiated.transform.parent = root.parent;
                
                for(int i = 0; i < previousDepth - hierarchy[0]; i++)
                {
                    instantiated.transform.parent = instantiated.transform.parent.parent;
                }
            }

            instantiated.transform.localPosition = ParseCSVToVector3(r.ReadLine());
            instantiated.transform.localRotation = ParseCSVToQuaternion(r.ReadLine());
            instantiated.transform.localScale = ParseCSVToVector3(r.ReadLine());

            root = instantiated.transform;
            // Only the first value of the depth CSV is used.
            previousDepth = hierarchy[0];
        }

        r.Close();

        // Detaches the built root so it is no longer under the lasting factory.
        GameObject product = transform.GetChild(0).gameObject;
        product.transform.parent = null;

        return product;
    }

    private int[] ParseCSVToInt(string readData)
    {
        string[] entries = readData.Split(',');
        int[] parsedData = new int[entries.Length];

        for (int i = 0; i < entries.Length; i++)
        {
            parsedData[i] = int.Parse(entries[i]);
        }

        return parsedData;
    }

    private float[] ParseCSVToFloat(string readData)
    {
        string[] entries = readData.Split(',');
        float[] parsedData = new float[entries.Length];

        for (int i = 0; i < entries.Length; i++)
        {
            parsedData[i] = float.Parse(entries[i], CultureInfo.InvariantCulture);
        }
        return parsedData;
    }

    private Vector3 ParseCSVToVector3(string readData)
    {
        string[] entries = readData.Split(',');



        return new Vector3(float.Parse(entries[0], CultureInfo.InvariantCulture), float.Parse(entries[1], CultureInfo.InvariantCulture), float.Parse(entries[2], CultureInfo.InvariantCulture));
    }

    private Quaternion ParseCSVToQuaternion(string readData)
    {
        string[] entries = readData.Split(',');
        // Components are read in x, y, z, w order.
        return new Quaternion(float.Parse(entries[0], CultureInfo.InvariantCulture), float.Parse(entries[1], CultureInfo.InvariantCulture), float.Parse(entries[2], CultureInfo.InvariantCulture), float.Parse(entries[3], CultureInfo.InvariantCulture));
    }

    [Serializable]
    public struct PartDetails
    {
        public string name;
        public PartCategory category;
        public GameObject model;

        /// <summary>
        /// For category Power and name "Panel" this returns "Power:Panel"; saved files refer to
        /// parts by this string.
        /// </summary>
        public string Key()
        {
            return category.ToString() + ":" + name;
        }
    }

    /// <summary>
    /// Keys use these names, so renaming a member changes the keys that saved files must match.
    /// </summary>
    public enum PartCategory
    {
        Power, Comms, Motion, Internals, Shapes, Cubesat, Payload
    }
}
