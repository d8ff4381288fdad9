/*
 * Places four particle emitters (short and long X-ray, proton, electron) on the point of the sun's
 * surface that faces the earth, and switches them on or off from UI toggle groups. Start gathers
 * the toggles under three parent objects, caches each emitter's ParticleSystem and Transform,
 * derives the sun radius from its scale and places the emitters once. Update repeats the placement
 * every frame, so the emitters follow the earth. The Start methods read toggles by fixed index, so
 * the order of toggles under each parent matters.
 */
using UnityEngine;

public class SolarEmissions : MonoBehaviour
{
    // SUN TOGGLES

    [System.NonSerialized]
    public UnityEngine.UI.Toggle[] xrayToggles;
    [System.NonSerialized]
    public UnityEngine.UI.Toggle[] peToggles;
    [System.NonSerialized]
    public UnityEngine.UI.Toggle[] alphaToggles;

    // SUN TOGGLE PARENTS

    public GameObject alphaTogglesParent;
    public GameObject peTogglesParent;
    public GameObject xrayTogglesParent;

    // SUN XRAY

    // emitters

    private ParticleSystem short_xray_system;
    private Transform shortXraySystemTransform;
    public GameObject shortXrayParticleSystemGO;

    private ParticleSystem long_xray_system;
    private Transform longXraySystemTransform;
    public GameObject longXrayParticleSystemGO;

    // SUN PE

    private ParticleSystem proton_system;
    private Transform protonSystemTransform;
    public GameObject protonParticleSystemGO;

    private ParticleSystem electron_system;
    private Transform electronSystemTransform;
    public GameObject electronParticleSystemGO;

    // SUN SPOTS

    public GameObject sun;
    public float SunSpotLatDeg;
    public float SunSpotLongDeg;
    private float SunRadius;
    private Vector3 SunSpotPosOnSun;
    private Vector3 vectorDifference;

    public GameObject earth;

    void Start()
    {
        //populate toggle lists
        xrayToggles = xrayTogglesParent.GetComponentsInChildren<UnityEngine.UI.Toggle>();
        peToggles = peTogglesParent.GetComponentsInChildren<UnityEngine.UI.Toggle>();
        alphaToggles = alphaTogglesParent.GetComponentsInChildren<UnityEngine.UI.Toggle>();

        // initialize sun particle systems and their transforms
        short_xray_system = shortXrayParticleSystemGO.GetComponent<ParticleSystem>();
        shortXraySystemTransform = shortXrayParticleSystemGO.GetComponent<Transform>();

        long_xray_system = longXrayParticleSystemGO.GetComponent<ParticleSystem>();
        longXraySystemTransform = longXrayParticleSystemGO.GetComponent<Transform>();

        proton_system = protonParticleSystemGO.GetComponent<ParticleSystem>();
        protonSystemTransform = protonParticleSystemGO.GetComponent<Transform>();

        electron_system = electronParticleSystemGO.GetComponent<ParticleSystem>();
        electronSystemTransform = electronParticleSystemGO.GetComponent<Transform>();

        // calculate the sun's radius
        Transform sunTransfrom = sun.transform;
        // Radius is the x scale times 0.7, so a sun scaled to 10 gives a radius of 7 scene units.
        SunRadius = sunTransfrom.localScale.x * 0.7f; //radius of real sun = 7e7

        // place the particle systems on the sun
        TransformSunSpotPositionRotation();
    }

    public void StartShortXrayParticleSystem()
    {
        // The emitter's active state mirrors the first X-ray toggle, so this both shows and hides
        // it; Play runs either way.
        shortXrayParticleSystemGO.SetActive(xrayToggles[0].isOn);
        short_xray_system.Play();
    }

    public void StartLongXrayParticleSystem()
    {
        longXrayParticleSystemGO.SetActive(xrayToggles[1].isOn);
        long_xray_system.Play();
    }

    public void StartProtonParticleSystem()
    {
        // The proton emitter is active if any of the first eight PE toggles is on, so peToggles
        // needs at least eight entries.
        protonParticleSystemGO.SetActive(peToggles[0].isOn || peToggles[1].isOn || peToggles[2].isOn || peToggles[3].isOn || peToggles[4].isOn || peToggles[5].isOn || peToggles[6].isOn || peToggles[7].isOn);
        proton_system.Play();
    }

    public void StartElectronParticleSystem()
    {
        // Indices 8 and 9 mean peToggles must hold at least ten toggles, or this throws.
        electronParticleSystemGO.SetActive(peToggles[8].isOn || peToggles[9].isOn);
        electron_system.Play();
    }

    // Update is called once per frame
    void Update()
    {
        TransformSunSpotPositionRotation();
    }

    // transform sun spot position and rotation
    void TransformSunSpotPositionRotation()
    {
        Vector3 earthPos = earth.transform.position;
        Vector3 sunPos = sun.transform.position;

        // Longitude is forced to zero, so the emitters only yaw about the vertical axis and never
        // pitch.
        SunSpotLongDeg = 0f; //cuz we don't care about it :)

        // place the sun spots on the exact 3D position
        vectorDifference = (earthPos - sunPos);
        // The earth direction is normalized and scaled to the radius. Example: sun at the origin,
        // earth at (0,0,100), radius 7 gives (0,0,7). If earth and sun share a position, the
        // magnitude is zero and the result is NaN.
        SunSpotPosOnSun = (vectorDifference / vectorDifference.magnitude) * SunRadius;
        Vector3 spotLocation = SunSpotPosOnSun + sunPos;

        // calculate pivot angle / longitude => correction for negative z: add 180 degrees
        SunSpotLatDeg = Mathf.Atan(earthPos.x / earthPos.z) * Mathf.Rad2Deg;
        if (earthPos.z < 0f)
        {
            SunSpotLatDeg += 180f;
        }

        // transform radiation location to SunSpotPosOnSun
        shortXraySystemTransform.position = spotLocation;
        shortXraySystemTransform.rotation = Quaternion.Euler(SunSpotLongDeg, SunSpotLatDeg, 0f);

        longXraySystemTransform.position = spotLocation;
        longXraySystemTransform.rotation = Quaternion.Euler(SunSpotLongDeg, SunSpotLatDeg, 0f);

        protonSystemTransform.position = spotLocation;
        protonSystemTransform.rotation = Quaternion.Euler(SunSpotLongDeg, SunSpotLatDeg, 0f);

        electronSystemTransform.position = spotLocation;
        electronSystemTransform.rotation = Quaternion.Euler(SunSpotLongDeg, SunSpotLatDeg, 0f);
    }

    // toggle reset functions

    public void ResetXrayToggles()
    {
        // Setting isOn on a Unity Toggle also raises its onValueChanged event, so any listeners
        // run for each toggle cleared.
        for (int i = 0; i < xrayToggles.Length; i++)
        {
            xrayToggles[i].isOn = false;
        }
    }

    public void ResetPEToggles()
    {
        for (int i = 0; i < peToggles.Length; i++)
        {
            peToggles[i].isOn = false;
        }
    }

    public void ResetAlphaToggles()
    {
        for (int i = 0; i < alphaToggles.Length; i++)
        {
            alphaToggles[i].isOn = false;
        }
    }
}
