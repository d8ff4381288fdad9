/*
 * Loads a custom satellite model from an asset bundle on disk, kept in a subfolder named after the
 * asset, and returns null if the file or bundle is missing.
 */
using System.IO;
using UnityEngine;

public class LoadModelFromDisk 
{
	static readonly string persistentDataPath = Application.persistentDataPath;

	public GameObject LoadAssetBundleNow(string assetName)
	{
		// For example, "Sat1" gives the file name "sat1_assetbundle".
		string file = assetName.ToLower() + "_assetbundle";

		string subdirectory = Path.Combine(SaveDataPaths.SatelliteFactoryCustomSatellites, assetName);
		string pathToAssetBundle = Path.Combine(subdirectory, file);
		if(!File.Exists(pathToAssetBundle))
        {
			return null;
        }

		AssetBundle bundle = AssetBundle.LoadFromFile(pathToAssetBundle);

		if(bundle == null) { return null; }

        GameObject theObject = bundle.LoadAssetAsync<GameObject>(assetName).asset as GameObject;

		bundle.Unload(false);

		return theObject;
	}

}
