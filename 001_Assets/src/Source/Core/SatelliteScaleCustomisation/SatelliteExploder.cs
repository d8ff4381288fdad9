/*
 * Spreads a satellite's parts outward from their parents in an exploded view driven by a slider,
 * with shallower levels of the part tree moving before deeper ones. ToggleSlidingMode(true) calls
 * SetupExploder, which stores every active mesh part's local position and the depth of the tree.
 * Each slider change then makes UpdateExplosion walk the tree and move each stored part along a
 * line from its stored offset to that offset times the multiplier. Leaving sliding mode sets the
 * slider to 0, which puts all stored parts back where they were.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SatelliteExploder : MonoBehaviour
{
    Transform satellite;
    public Slider explosionSlider;
    public Toggle explosionModeButton;
    public RectTransform catalogue;
    public Text maxExplosionDistanceSign;

    MeshRenderer[] allParts;

    /// <summary>
    /// Kept between 1 and 10 by ModifyMaximumExplosionDistance; a part's fully exploded local
    /// position is its stored one times this value.
    /// </summary>
    public float maximumExplosionDistanceMultiplier = 2;
    Dictionary<Transform, Vector3> originalLocalPositions = new Dictionary<Transform, Vector3>();

    private int maxDepth;

    void Start()
    {
        explosionSlider.onValueChanged.AddListener((float a) =>
        {
            // Uses the workbench's first child at the moment of the change, not the satellite
            // stored by SetupExploder.
            UpdateExplosion(Workbench.Instance.transform.GetChild(0), explosionSlider.value);
        });
    }

    public void ModifyMaximumExplosionDistance(float deviation)
    {
        maximumExplosionDistanceMultiplier += deviation;
        maximumExplosionDistanceMultiplier = Mathf.Max(maximumExplosionDistanceMultiplier, 1);
        maximumExplosionDistanceMultiplier = Mathf.Min(maximumExplosionDistanceMultiplier, 10);
        maxExplosionDistanceSign.text = maximumExplosionDistanceMultiplier.ToString("F1");

        // Uses the satellite stored by SetupExploder, so it only moves parts after sliding mode
        // has been entered once.
        UpdateExplosion(satellite, explosionSlider.value);
    }

    public void ToggleSlidingMode(bool isSlidingMode)
    {
        catalogue.gameObject.SetActive(!isSlidingMode);

        if (isSlidingMode)
        {
            SetupExploder();
        }
        else
        {
            explosionSlider.value = 0;
            // At 0, depth 0 gets t = 0 and deeper levels get negative t, which Lerp clamps to 0,
            // so every stored part returns to its start.
            UpdateExplosion(Workbench.Instance.transform.GetChild(0), 0);
        }
    }

    void SetupExploder()
    {
        if (Workbench.Instance.transform.childCount > 0)
        {
            satellite = Workbench.Instance.transform.GetChild(0);
            // Takes active renderers only, including one on the satellite root; the root is never
            // moved, because UpdateExplosion only visits children of its target.
            allParts = satellite.GetComponentsInChildren<MeshRenderer>(false);
            originalLocalPositions.Clear();
            for (int i = 0; i < allParts.Length; i++)
            {
                originalLocalPositions.Add(allParts[i].transform, allParts[i].transform.localPosition);
            }

            maxDepth = GetNumberOfLowerGenerations(satellite);
        }
    }

    void UpdateExplosion(Transform target, float value, int depth=0)
    {
        if (Workbench.Instance.transform.childCount > 0)
        {
            for(int i = 0; i < target.childCount; i++)
            {
                Transform child = target.GetChild(i);

                Vector3 startPosition;
                if (!originalLocalPositions.TryGetValue(child, out startPosition))
                {
                    // Transforms with no stored position, such as ones without a renderer, stay
                    // put, but their children are still visited one level deeper.
                    if (child.childCount > 0)
                        UpdateExplosion(child, value, depth + 1);
                    continue;
                }

                // Each depth gets an equal slice of the slider range. With maxDepth 2 and value
                // 0.25, depth 0 gets t = 0.5 and depth 1 gets t = -0.5, which Lerp clamps to 0, so
                // deeper parts wait until shallower ones have finished.
                float depthStart = depth * 1f / (maxDepth * 1f);
                float depthFinish = depthStart + 1f / maxDepth;

                float normalisedAtDepth = (value-depthStart) / (depthFinish - depthStart);

                child.localPosition = Vector3.Lerp(startPosition, startPosition * maximumExplosionDistanceMultiplier, normalisedAtDepth);

                if(child.childCount>0)
                UpdateExplosion(child, value, depth + 1);
            }
        }
    }

    /// <summary>
    /// Counts the parent steps from each active descendant up to root and returns the largest
    /// count; for root, child and grandchild it returns 2, and 0 for a root with no children.
    /// </summary>
    int GetNumberOfLowerGenerations(Transform root)
    {
        //consult each child and recursively go down the tree
        int maxDepth = 0;//the node at the bottom of the tree
        int currentDepth = 0;//the node from which we are observing the tree

        Transform[] mostChildren = root.GetComponentsInChildren<Transform>();

        for (int i = 0; i < mostChildren.Length; i++)
        {
            currentDepth = 0;
            Transform c = mostChildren[i];
            while (c != root)
            {
                c = c.parent;
                currentDepth++;
            }

            if(maxDepth<currentDepth)
            {
                maxDepth = currentDepth;
            }
        }

        return maxDepth;
    }

    /// <summary>
    /// Slides each part along x from its parent by 0.08 units per index; time rises inside the
    /// per-part loop, so within one frame later parts use a larger t, and a pass ends once time
    /// reaches 1.
    /// </summary>
    IEnumerator SpreadSideways()
    {
        // If only one part is found then no need to disperse and this can be skipped
        if (allParts.Length > 1)
        {
            float time = 0;

            while (time < 1)
            {
                for (int i = 0; i < allParts.Length; i++)
                {
                    allParts[i].transform.position = Vector3.Lerp(allParts[i].transform.parent.position, allParts[i].transform.parent.position + new Vector3(0.08f * i, 0, 0), time);
                    time += Time.deltaTime * 0.35f;
                }

                yield return null;
            }
        }
    }
}
