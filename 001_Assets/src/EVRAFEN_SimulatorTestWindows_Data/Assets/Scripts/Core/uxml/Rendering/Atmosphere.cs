/*
 * Pushes atmospheric-scattering parameters into a material. Start sets the fixed scattering
 * constants once through InitMaterial. Update then refreshes the sun direction, position and radii
 * every frame. Both radii come from this object's scale, so resizing the sphere resizes the
 * atmosphere. Sun, material and a main camera must all exist before Start.
 */
using UnityEngine;

public class Atmosphere : MonoBehaviour
{
    /// 大气厚度比
    public float atmosphereScale = 1.025f;
    /// 太阳光强度
    public float m_ESun = 20f;
    /// 大气分子散射常数
    public Vector3 m_waveLength = new Vector3(0.65f, 0.57f, 0.475f);
    /// 大气散射常数
    public float m_kr = 0.0025f;
    /// 大气散射常数
    public float m_km = 0.001f;
    /// gMie 米氏散射方向，值越大太阳周围的光越大[-1, 1]  0霾各个方向相同, -1完全背离, 1完全朝向
    public float m_g = -0.995f;
    //hdr曝光参数
    public float m_hdrExposure = 0.8f;
    /// <summary>
    /// Sent to the shader as "bleeding" without change.
    /// </summary>
    public float m_bleed = 1;
    public Transform Sun;
    public Material material;

    private float surfaceRadius;
    private float atmosphereRadius;
    /// <summary>
    /// Shared by fScaleDepth and the fScaleOverScaleDepth ratio, so both always stay consistent.
    /// </summary>
    private const float scaleDepth = 0.25f;

    void Start()
    {
        InitMaterial(material);
    }

    void Update()
    {
        UpdateMaterial(material);
    }

    /// <summary>
    /// 初始化星球材质
    /// </summary>
    /// <param name="mat"></param>
    private void InitMaterial(Material mat)
    {
        // Inverse fourth power of each RGB wavelength; for example 0.65 gives 1/0.1785, about
        // 5.60.
        Vector3 invWaveLength = new Vector3(1 / Mathf.Pow(m_waveLength.x, 4)
            , 1 / Mathf.Pow(m_waveLength.y, 4)
            , 1 / Mathf.Pow(m_waveLength.z, 4));

        mat.SetVector("v3InvWavelength", invWaveLength);
        mat.SetFloat("fKrESun", m_kr * m_ESun);
        mat.SetFloat("fKmESun", m_km * m_ESun);
        // The 4π products and g squared are computed here once, not per pixel.
        mat.SetFloat("fKr4PI", m_kr * 4 * Mathf.PI);
        mat.SetFloat("fKm4PI", m_km * 4 * Mathf.PI);
        mat.SetFloat("fScaleDepth", scaleDepth);
        mat.SetFloat("fHdrExposure", this.m_hdrExposure);
        mat.SetFloat("g", m_g);
        mat.SetFloat("g2", m_g * m_g);
        mat.SetFloat("bleeding", m_bleed);

        // Calling UpdateMaterial here makes the geometry values valid before the first Update.
        UpdateMaterial(mat);
    }

    /// <summary>
    /// 更新星球材质
    /// </summary>
    /// <param name="mat"></param>
    private void UpdateMaterial(Material mat)
    {

        // With lossyScale.x = 2.05, the atmosphere radius is 1.025 and the surface radius is 1.0.
        // That gives fScale = 1/0.025 = 40 and fScaleOverScaleDepth = 160.
        atmosphereRadius = this.transform.lossyScale.x / 2;
        surfaceRadius = atmosphereRadius / atmosphereScale;

        float fScale = 1f / (atmosphereRadius - surfaceRadius);
        // Negated so the vector points from the planet toward the sun.
        mat.SetVector("v3LightPos", Sun.forward * -1);
        mat.SetVector("v3Translate", this.transform.position);
        mat.SetFloat("fScale", fScale);
        mat.SetFloat("fScaleOverScaleDepth", fScale / scaleDepth);

        // Camera.main is read every frame, so a camera switch is picked up.
        mat.SetFloat("fCamNearClip", Camera.main.nearClipPlane);
        mat.SetFloat("fAtmosphereScale", atmosphereScale);
        mat.SetFloat("fAtmosphereRadius", atmosphereRadius);
        mat.SetFloat("fAtmosphereRadius2", atmosphereRadius * atmosphereRadius);
        mat.SetFloat("fSurfaceRadius", surfaceRadius);
        mat.SetFloat("fSurfaceRadius2", surfaceRadius * surfaceRadius);
    }
}
