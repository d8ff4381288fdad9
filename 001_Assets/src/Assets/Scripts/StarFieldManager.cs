/*
 * Drives the star-field controls: constellation toggles switch the matching group under Starfield
 * on and off, two buttons set all toggles at once, and two more toggles switch the camera between
 * skybox and solid colour and show or hide the whole field. An interaction blocker is shown from
 * Start until StarFieldCreator calls FinishStarLoading.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarFieldManager : MonoBehaviour
{
    public UnityEngine.UI.Button ToggleAllOn;
    public UnityEngine.UI.Button ToggleAllOff;
    public StarFieldCreator Starfield;

    [SerializeField]
    private GameObject InteractionBlocker;
    public UnityEngine.UI.Toggle[] Constellations;
    public UnityEngine.UI.Toggle SkyboxToggle;
    bool SkyboxEnabled = true;
    public UnityEngine.UI.Toggle SkyfieldToggle;
    public Camera Starcam;
    public GameObject StarCursor;

    void Start()
    {
        ToggleInteractionBlocker(true);

        int Count = Constellations.Length;
        // Setting isOn fires each toggle's onValueChanged, which the loop below wires to its
        // group's SetActive, so these buttons change visibility through the toggles.
        ToggleAllOn.onClick.AddListener(delegate ()
        {
            for (int i = 0; i < Count; i++)
            {
                ToggleConstellation(i, true);
            }
        }
        );
        ToggleAllOff.onClick.AddListener(delegate ()
        {
            for (int i = 0; i < Count; i++)
            {
                ToggleConstellation(i, false);
                StarCursor.SetActive(false);
            }
        }
        );

        for (int i = 0; i < Count; i++)
        {
            // Toggle i controls child i of Starfield, so this depends on the group order from
            // StarFieldCreator's CreateConstellations.
            var g = Starfield.transform.GetChild(i).gameObject;
            Constellations[i].onValueChanged.AddListener(g.SetActive);
        }
        SkyboxToggle.onValueChanged.AddListener(delegate (bool x)
        {
            ToggleSkybox(SkyboxToggle.isOn);
        });
        SkyfieldToggle.onValueChanged.AddListener(delegate (bool x)
        {
            ToggleSkyfield();
        });
    }

    public void FinishStarLoading()
    {
        // Setting isOn to false fires the listener only if the toggle was on; the direct call
        // switches the camera even when it was already off.
        SkyboxToggle.isOn = false;
        ToggleSkybox(false);
        ToggleInteractionBlocker(false);
    }

    void ToggleSkybox(bool onOff)
    {
        SkyboxEnabled = onOff;
        if (SkyboxEnabled)
        {
            Starcam.clearFlags = CameraClearFlags.Skybox;
        }
        else
        {
            Starcam.clearFlags = CameraClearFlags.SolidColor;
        }
    }

    void ToggleSkyfield()
    {
        Starfield.gameObject.SetActive(SkyfieldToggle.isOn);
        StarCursor.SetActive(false);
    }

    void ToggleConstellation(int index, bool onOff)
    {
        Constellations[index].isOn = onOff;
    }

    void ToggleInteractionBlocker(bool visible)
    {
        InteractionBlocker.SetActive(visible);
    }
}
