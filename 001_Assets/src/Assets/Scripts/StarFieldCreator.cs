/*
 * Builds a clickable star field from a comma-separated text resource, grouping stars under one
 * child object per constellation plus a "Misc" group. Awake prepares the colour gradient and the
 * empty group objects. Start subscribes LoadStars to the control panel's catalogue-opened event,
 * so nothing is parsed until that event first fires. Load then creates one StarInfo object per
 * data row, placed on a sphere and sized by magnitude, and hands off to MergeMesh, which bakes
 * each group's stars into a single combined billboard mesh. Both coroutines report progress
 * through the loading manager, Load for the first half and MergeMesh for the second, and MergeMesh
 * finally tells StarManager that loading has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine.UI;
using EVRAFEN;

public class StarFieldCreator : MonoBehaviour
{
    [NonSerialized]
    public Singletons Singletons;

    /// <summary>
    /// Reused for every constellation group in MergeMesh: cleared at the start of each group,
    /// filled with one entry per star, then combined into that group's mesh.
    /// </summary>
    readonly List<CombineInstance> combineList = new List<CombineInstance>();
    public GameObject StarBillboard;
    public GameObject StarInfo;
    public GameObject EmptyObject;
    float magnitude;
    float absoluteMagnitude;
    float rarad;
    float decrad;
    string constellation;
    string baseStuff;
    const float parsec2Au = 206265f;
    /// <summary>
    /// Scratch struct; each Add to combineList copies it, so overwriting it for the next star
    /// leaves earlier entries unchanged.
    /// </summary>
    CombineInstance combineInstance;
    /// <summary>
    /// One shared delay instance, yielded by both coroutines to hand control back to Unity between
    /// batches.
    /// </summary>
    readonly WaitForSeconds wait = new WaitForSeconds(0.01f);
    /// <summary>
    /// Fraction of the whole load from 0 to 1: Load fills 0 to 0.5 and MergeMesh fills 0.5 to 1.
    /// </summary>
    public float Progress;
    Vector3 pos = Vector3.zero;
    Gradient gradColor = new Gradient();

    LoadingManager loadManager;

    public StarFieldManager StarManager;

    /// <summary>
    /// Set at the very start of Load, so later catalogue-opened events, even while loading is still
    /// running, don't start a second load.
    /// </summary>
    bool starsLoaded;

    private void Awake()
    {
        // Singletons is NonSerialized, so unless other code assigned it before Awake, it falls
        // back to the shared instance here.
        if (Singletons == null)
        {
            Singletons = Singletons.Instance;
        }

        // Gradient over the normalized colour index from BVget: blue at 0, pale blue at 0.4,
        // orange at 0.75, red at 1.
        GradientColorKey[] gck = new GradientColorKey[4];
        gck[0].color = new Color(0, 0.2f, 1);
        gck[0].time = 0.0F;
        gck[1].color = new Color(0.62f, 0.68f, 0.95f);
        gck[1].time = 0.4F;
        gck[2].color = new Color(0.8f, 0.5f, 0);
        gck[2].time = 0.75F;
        gck[3].color = new Color(1, 0, 0);
        gck[3].time = 1.0F;
        GradientAlphaKey[] gak = new GradientAlphaKey[2];

        // Both alpha keys are 0, so every colour evaluated from this gradient has alpha 0;
        // MergeMesh sets vertex alpha to 1 itself.
        gak[0].alpha = 0.0f;
        gak[0].time = 0.0f;
        gak[1].alpha = 0.0f;
        gak[1].time = 1.0f;
        gradColor.SetKeys(gck, gak);
        // The groups must exist before Load parents any star to them and before StarFieldManager
        // maps its toggles to these children.
        CreateConstellations();
        loadManager = LoadingManager.Instance;
    }
    void Start()
    {
        // Loading waits until the star catalogue is first opened; LoadStars is the only way Load
        // is started.
        Singletons.ControlPanel.OnStarCatalogueOpened += LoadStars;
    }

    void LoadStars()
    {
        if (starsLoaded)
        {
            return;
        }

        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        loadManager.LoadStart();
        starsLoaded = true;
        // Yields once before the heavy parse so the loading display can appear first.
        yield return wait;
        // Each line is one star; the loop below skips the first two lines.
        TextAsset stars = Resources.Load<TextAsset>("DataFiles/Starfield");
        var lines = stars.text.Split('\n');
        for (int i = 2; i <= lines.Length - 1; i++)
        {
            // Columns are read by fixed position: 0 id, 6 name, 7 and 8 right ascension and
            // declination text, 13 and 14 magnitudes, 16 colour index, 23 and 24 angles in
            // radians, 29 constellation.
            string[] parts = lines[i].Trim().Split(',');
            // StarParameters Definition
            magnitude = float.Parse(parts[13], CultureInfo.InvariantCulture);
            absoluteMagnitude = float.Parse(parts[14], CultureInfo.InvariantCulture);
            rarad = float.Parse(parts[23], CultureInfo.InvariantCulture);
            decrad = float.Parse(parts[24], CultureInfo.InvariantCulture);
            constellation = parts[29];
            // right ascension and declination

            pos.x = (float)(Math.Cos(decrad) * Math.Cos(rarad));
            pos.z = (float)(Math.Cos(decrad) * Math.Sin(rarad));
            // With the two lines above, turns the radian angles into a unit vector with Y as the
            // pole: declination π/2 gives (0,1,0), and right ascension 0 at declination 0 gives
            // (1,0,0).
            pos.y = (float)(Math.Sin(decrad));


            // StarInfo Prefab Creation
            GameObject starInf = Instantiate(StarInfo);
            var Param = starInf.GetComponent<StarParameters>();
            // Tiers run from widest to narrowest, so the last match wins: magnitude 2 gives
            // (6-2)*8 = 32, magnitude 7 gives 11-7 = 4, magnitude 20 gives (30-20)/5 = 2, and 50
            // or more stays 0.
            float adjustScale = 0;
            if (magnitude < 50) adjustScale = (30 - magnitude) / 5;
            if (magnitude < 10) adjustScale = 11 - magnitude;
            if (magnitude <= 5) adjustScale = (6 - magnitude) * 8;
            // The tier value is divided by 20, so magnitude 2 ends at scale 1.6 and magnitude 7 at
            // 0.2.
            starInf.transform.localScale = Vector3.one * adjustScale / 20;

            // The unit vector is stretched to length 100 and rotated 23.45 degrees about the X
            // axis, so every star lies on a sphere of radius 100 around the origin.
            starInf.transform.position = Quaternion.Euler(Vector3.right * 23.45f) * pos * 100;
            starInf.name = parts[6];
            // Find only matches direct children, which are the groups from CreateConstellations;
            // an unknown name returns null and leaves the star at the scene root, outside every
            // merged group.
            if (constellation != "")
            {
                starInf.transform.parent = transform.Find(constellation);
            }
            else
            {
                starInf.transform.parent = transform.Find("Misc");
            }
            // Turns the star to face the origin, the centre of the sphere.
            starInf.transform.LookAt(Vector3.zero);
            starInf.layer = 17;
            Param.Name = parts[6];
            if (string.IsNullOrEmpty(parts[6]))
            {
                Param.Name = "No Name";
            }
            Param.ID = parts[0];
            Param.Magnitude = parts[13];
            Param.AbsoluteMagnitude = parts[14];
            Param.ColorIndex = parts[16];
            // A failed parse, as for an empty colour index, leaves temp at 0, which BVget maps to
            // 0.4/2.4 ≈ 0.17 on the gradient.
            float temp;
            float.TryParse(parts[16], NumberStyles.Float, CultureInfo.InvariantCulture, out temp);
            Param.color = BVget(temp);
            // Checked after the parse, so only the stored text becomes "Unknown" while the colour
            // keeps the value from temp.
            if (string.IsNullOrEmpty(parts[16]))
            {
                Param.ColorIndex = "Unknown";
            }
            Param.RightAscension = parts[7];
            Param.Declination = parts[8];
            Param.Constellation = parts[29];
            if (string.IsNullOrEmpty(parts[29]))
            {
                Param.Constellation = "Unknown";
            }
            // Load covers the first half of the bar: with 1000 lines, row 500 reports 500/1000/2 =
            // 0.25.
            Progress = (float)i / (lines.Length) / 2;
            loadManager.LoadProgress(Progress);
            loadManager.Message("Loading Stars " + Math.Round(100 * Progress) + "%");
            // Yields every 100 rows so the frame and the loading display keep updating.
            if (i % 100 == 0)
            {
                yield return wait;
            }
        }
        // Merging starts only after every row has been parented, because MergeMesh reads the
        // groups' children.
        StartCoroutine(MergeMesh());
        yield break;
    }
    IEnumerator MergeMesh()
    {
        // Each direct child is a group from CreateConstellations and gets one combined mesh.
        for (int i = 0; i < transform.childCount; i++)
        {
            var Child = transform.GetChild(i);
            combineList.Clear();
            // Captured before the loop because each Instantiate below appends a billboard to the
            // same group; the new children go after the stars, so indices 0 to Amount-1 stay on
            // the stars.
            int Amount = Child.childCount;
            for (int j = 0; j < Amount; j++)
            {
                GameObject g = Instantiate(StarBillboard, Child);
                g.transform.localScale = Child.GetChild(j).localScale * 2;
                g.transform.position = Child.GetChild(j).position;
                g.transform.LookAt(Vector3.zero);
                // Reading .mesh gives this billboard its own mesh copy, so the recoloured vertices
                // don't touch the prefab's shared mesh, and the sharedMesh read below returns this
                // copy.
                Mesh m = g.GetComponent<MeshFilter>().mesh;
                Color[] colors = new Color[m.vertices.Length];
                for (int k = 0; k < m.vertices.Length; k++)
                {
                    // Adds 0.5 grey to lighten the star's gradient colour, so red (1,0,0) becomes
                    // (1.5,0.5,0.5), and forces alpha to 1 because the gradient gives 0.
                    colors[k] = Child.GetChild(j).GetComponent<StarParameters>().color + new Color(0.5f, 0.5f, 0.5f);
                    colors[k].a = 1f;
                }
                m.colors = colors;
                MeshFilter tf;
                tf = g.transform.GetComponent<MeshFilter>();
                combineInstance.mesh = tf.sharedMesh;
                // The world matrix is copied now, before the billboard is destroyed; only the mesh
                // reference and this matrix are used later.
                combineInstance.transform = tf.transform.localToWorldMatrix;
                combineList.Add(combineInstance);
                Destroy(tf.gameObject);
                // Yields every 200 stars, counting from the first (j = 0), to spread the work over
                // frames.
                if (j % 200 == 0)
                {
                    yield return wait;
                }
            }
            // A fresh Mesh replaces the group's mesh, then all its billboards are baked into it at
            // their world positions.
            Child.GetComponent<MeshFilter>().mesh = new Mesh();
            Child.GetComponent<MeshFilter>().mesh.CombineMeshes(combineList.ToArray());
            Child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Child.GetComponent<MeshRenderer>().lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            Child.GetComponent<MeshRenderer>().reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // The group is activated only once its merged mesh is in place.
            Child.gameObject.SetActive(true);
            yield return wait;
            // Second half of the bar: with 89 groups, group 44 reports 0.5 + 44/89/2 ≈ 0.75; the
            // final value 1 is set after the loop.
            Progress = 0.5f + (float)i / transform.childCount / 2;
            loadManager.LoadProgress(Progress);
            loadManager.Message("Loading Stars " + Math.Round(100 * Progress) + "%");
        }

        loadManager.Message(string.Empty);
        loadManager.LoadProgress(1);
        loadManager.LoadDone();
        // Lets the manager turn off the skybox and remove its interaction blocker.
        StarManager.FinishStarLoading();
        yield return wait;
    }
    /// <summary>
    /// Creates the 89 group objects in a fixed order. StarFieldManager pairs toggle i with child i,
    /// so its toggle array must follow this order. Star rows name their group by these exact
    /// strings, and rows with an empty constellation go to Misc.
    /// </summary>
    void CreateConstellations()
    {
        Instantiate(EmptyObject, transform).name = "Andromeda";
        Instantiate(EmptyObject, transform).name = "Antlia";
        Instantiate(EmptyObject, transform).name = "Apus";
        Instantiate(EmptyObject, transform).name = "Aquarius";
        Instantiate(EmptyObject, transform).name = "Aquila";
        Instantiate(EmptyObject, transform).name = "Ara";
        Instantiate(EmptyObject, transform).name = "Aries";
        Instantiate(EmptyObject, transform).name = "Auriga";
        Instantiate(EmptyObject, transform).name = "Bootes";
        Instantiate(EmptyObject, transform).name = "Caelum";
        Instantiate(EmptyObject, transform).name = "Camelopardalis";
        Instantiate(EmptyObject, transform).name = "Cancer";
        Instantiate(EmptyObject, transform).name = "Canes Venatici";
        Instantiate(EmptyObject, transform).name = "Canis Major";
        Instantiate(EmptyObject, transform).name = "Canis Minor";
        Instantiate(EmptyObject, transform).name = "Capricornus";
        Instantiate(EmptyObject, transform).name = "Carina";
        Instantiate(EmptyObject, transform).name = "Cassiopeia";
        Instantiate(EmptyObject, transform).name = "Centaurus";
        Instantiate(EmptyObject, transform).name = "Cepheus";
        Instantiate(EmptyObject, transform).name = "Cetus";
        Instantiate(EmptyObject, transform).name = "Chamaeleon";
        Instantiate(EmptyObject, transform).name = "Circinus";
        Instantiate(EmptyObject, transform).name = "Columba";
        Instantiate(EmptyObject, transform).name = "Coma Berenices";
        Instantiate(EmptyObject, transform).name = "Corona Austrina";
        Instantiate(EmptyObject, transform).name = "Corona Borealis";
        Instantiate(EmptyObject, transform).name = "Corvus";
        Instantiate(EmptyObject, transform).name = "Crater";
        Instantiate(EmptyObject, transform).name = "Crux";
        Instantiate(EmptyObject, transform).name = "Cygnus";
        Instantiate(EmptyObject, transform).name = "Delphinus";
        Instantiate(EmptyObject, transform).name = "Dorado";
        Instantiate(EmptyObject, transform).name = "Draco";
        Instantiate(EmptyObject, transform).name = "Equuleus";
        Instantiate(EmptyObject, transform).name = "Eridanus";
        Instantiate(EmptyObject, transform).name = "Fornax";
        Instantiate(EmptyObject, transform).name = "Gemini";
        Instantiate(EmptyObject, transform).name = "Grus";
        Instantiate(EmptyObject, transform).name = "Hercules";
        Instantiate(EmptyObject, transform).name = "Horologium";
        Instantiate(EmptyObject, transform).name = "Hydra";
        Instantiate(EmptyObject, transform).name = "Hydrus";
        Instantiate(EmptyObject, transform).name = "Indus";
        Instantiate(EmptyObject, transform).name = "Lacerta";
        Instantiate(EmptyObject, transform).name = "Leo";
        Instantiate(EmptyObject, transform).name = "Leo Minor";
        Instantiate(EmptyObject, transform).name = "Lepus";
        Instantiate(EmptyObject, transform).name = "Libra";
        Instantiate(EmptyObject, transform).name = "Lupus";
        Instantiate(EmptyObject, transform).name = "Lynx";
        Instantiate(EmptyObject, transform).name = "Lyra";
        Instantiate(EmptyObject, transform).name = "Mensa";
        Instantiate(EmptyObject, transform).name = "Microscopium";
        Instantiate(EmptyObject, transform).name = "Monoceros";
        Instantiate(EmptyObject, transform).name = "Musca";
        Instantiate(EmptyObject, transform).name = "Norma";
        Instantiate(EmptyObject, transform).name = "Octans";
        Instantiate(EmptyObject, transform).name = "Ophiuchus";
        Instantiate(EmptyObject, transform).name = "Orion";
        Instantiate(EmptyObject, transform).name = "Pavo";
        Instantiate(EmptyObject, transform).name = "Pegasus";
        Instantiate(EmptyObject, transform).name = "Perseus";
        Instantiate(EmptyObject, transform).name = "Phoenix";
        Instantiate(EmptyObject, transform).name = "Pictor";
        Instantiate(EmptyObject, transform).name = "Pisces";
        Instantiate(EmptyObject, transform).name = "Piscis Austrinus";
        Instantiate(EmptyObject, transform).name = "Puppis";
        Instantiate(EmptyObject, transform).name = "Pyxis";
        Instantiate(EmptyObject, transform).name = "Reticulum";
        Instantiate(EmptyObject, transform).name = "Sagitta";
        Instantiate(EmptyObject, transform).name = "Sagittarius";
        Instantiate(EmptyObject, transform).name = "Scorpius";
        Instantiate(EmptyObject, transform).name = "Sculptor";
        Instantiate(EmptyObject, transform).name = "Scutum";
        Instantiate(EmptyObject, transform).name = "Serpens";
        Instantiate(EmptyObject, transform).name = "Sextans";
        Instantiate(EmptyObject, transform).name = "Taurus";
        Instantiate(EmptyObject, transform).name = "Telescopium";
        Instantiate(EmptyObject, transform).name = "Triangulum";
        Instantiate(EmptyObject, transform).name = "Triangulum Australe";
        Instantiate(EmptyObject, transform).name = "Tucana";
        Instantiate(EmptyObject, transform).name = "Ursa Major";
        Instantiate(EmptyObject, transform).name = "Ursa Minor";
        Instantiate(EmptyObject, transform).name = "Vela";
        Instantiate(EmptyObject, transform).name = "Virgo";
        Instantiate(EmptyObject, transform).name = "Volans";
        Instantiate(EmptyObject, transform).name = "Vulpecula";
        Instantiate(EmptyObject, transform).name = "Misc";
    }
    /// <summary>
    /// Maps a colour index to gradient time by (bv + 0.4) / 2.4: -0.4 gives 0 (blue), 0.56 gives
    /// 0.4 (pale blue) and 2.0 gives 1 (red).
    /// </summary>
    Color BVget(float bv)
    {
        bv = bv + 0.4f;
        bv = bv / 2.4f;
        return gradColor.Evaluate(bv);
    }
    /// <summary>
    /// Piecewise colour index to RGB: bv is clamped to -0.4..2.0, red and green come from one set
    /// of ranges and blue from a second, and alpha is 0. For bv 1.0, t = 0.6/1.2 = 0.5 gives r 1
    /// and g 0.90, then t = 0.6/1.1 ≈ 0.545 gives b ≈ 0.77.
    /// </summary>
    Color BVtoRGB(float bv)
    {
        float r = 0f;
        float g = 0f;
        float b = 0f;
        float t = 0f;
        if (bv < -0.40) bv = (float)-0.40;
        if (bv > 2.00) bv = (float)2.00;
        if ((bv >= -0.40) && (bv < 0.00))
        {
            t = (bv + (float)0.40) / ((float)0.00 + (float)0.40);
            r = (float)0.61 + (float)0.11 * t + (float)0.1 * t * t;
            g = (float)0.70 + (float)0.07 * t + (float)0.1 * t * t;
            b = (float)1.00;
        }
        else if ((bv >= (float)0.00) && (bv < (float)0.40))
        {
            t = (bv - (float)0.00) / ((float)0.40 - (float)0.00);
            r = (float)0.83 + (float)(0.17) * t;
            g = (float)0.87 + (float)(0.11) * t;
            b = (float)1.00;
        }
        else if ((bv >= 0.40) && (bv < 1.60))
        {
            t = (bv - (float)0.40) / ((float)1.60 - (float)0.40);
            r = (float)1.00;
            g = (float)0.98 - (float)0.16 * t;
        }
        else
        {
            t = (bv - (float)1.60) / ((float)2.00 - (float)1.60);
            r = (float)1.00;
            g = (float)0.82 - (float)0.5 * t * t;
        }
        if ((bv >= (float)0.40) && (bv < (float)1.50))
        {
            t = (bv - (float)0.40) / ((float)1.50 - (float)0.40);
            b = (float)1.00 - (float)0.47 * t + (float)0.1 * t * t;
        }
        else if ((bv >= (float)1.50) && (bv < (float)1.951))
        {
            t = (bv - (float)1.50) / ((float)1.94 - (float)1.50);
            b = (float)0.63 - (float)0.6 * t * t;
        }
        else
        {
            b = (float)0.00;
        }
        return new Color(r, g, b, 0);
    }
}
