using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents a satellite model proceedure. Will be placed on the root of a satellite with
/// an instance of each deployment state as a child object with the state and name of the state
/// as the object name.
/// 
/// Proceedure must be set manually at this time.
/// </summary>
public class SatelliteModelDeployment : MonoBehaviour
{
    public Dictionary<int, GameObject> ModelDeploymentStages = new Dictionary<int, GameObject>();
    public Dictionary<int, Dictionary<string, Vector3>> ModelInitialPositions = new Dictionary<int, Dictionary<string, Vector3>>();
    public string[] DeploymentStageNames;
    [SerializeField]
    GameObject[] deploymentStageModels;
    int currentDeploymentStage = 0;
    private bool initialized;
    public bool IsValidState => initialized;

    public void Initialize()
    {
        // Initialization fails without setting this flag, so every later call retries and logs
        // again.
        if (initialized) { return; }
        if (DeploymentStageNames.Length == 0 || deploymentStageModels.Length == 0)
        {
            Debug.Log("Cannot set up deployment model stages. Either names or models list are empty");
            return;
        }

        if (DeploymentStageNames.Length != deploymentStageModels.Length)
        {
            Debug.Log("Cannot set up deployment model stages. List of names and models are not the same length");
            return;
        }

        for (int i = 0; i < DeploymentStageNames.Length; i++)
        {
            // Keys are array positions 0..n-1, so stage indexes passed to TrySetDeploymentStage
            // must fall in that range.
            ModelDeploymentStages.Add(i, deploymentStageModels[i]);
        }

        currentDeploymentStage = 0;
        foreach (var stage in ModelDeploymentStages)
        {
            // All stages start hidden and only stage 0 is shown below, so exactly one stage is
            // active.
            stage.Value.SetActive(false);

            //Save positions as well
            var meshFilters = stage.Value.GetComponentsInChildren<MeshFilter>(true);
            Dictionary<string, Vector3> positions = new Dictionary<string, Vector3>();
            for (int i = 0; i < meshFilters.Length; i++)
            {
                var meshFilter = meshFilters[i];
                // Mesh filter names must be unique within a stage, or Add throws.
                positions.Add(meshFilter.name, meshFilter.transform.localPosition);
            }
            ModelInitialPositions.Add(stage.Key, positions);
        }

        ModelDeploymentStages[currentDeploymentStage].SetActive(true);

        initialized = true;
    }

    public bool TrySetDeploymentStage(int deploymentStageIndex)
    {
        if (!initialized)
        {
            Initialize();
        }

        if (currentDeploymentStage == deploymentStageIndex)
        {
            return true;
        }

        if(ModelDeploymentStages.TryGetValue(deploymentStageIndex, out GameObject newStage))
        {
            // The new stage is shown before the old one is hidden.
            newStage.SetActive(true);
            if(ModelDeploymentStages.TryGetValue(currentDeploymentStage, out GameObject oldStage))
            {
                oldStage.SetActive(false);
            }
            currentDeploymentStage = deploymentStageIndex;
            return true;
        }

        // An unknown index leaves the current stage unchanged.
        return false;
    }

    public Transform GetStagedModel()
    {
        if (!initialized)
        {
            Initialize();
        }

        if (ModelDeploymentStages.ContainsKey(currentDeploymentStage))
        {
            return ModelDeploymentStages[currentDeploymentStage].transform;
        }

        // Reached when initialization failed and no stages were stored.
        return null;
    }

    public Dictionary<string, Vector3> GetInitialPositions()
    {
        //Gets dictionary of child mesh filters and their initial positions in the model
        //Key is mesh filter game object name, value is mesh filter initial local transform position
        return new Dictionary<string, Vector3>(ModelInitialPositions[currentDeploymentStage]);
    }
}
