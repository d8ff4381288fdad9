/*
 * Shows a 2880-by-1 texture in a RawImage that is twice as wide as its parent, and scrolls it by
 * setting the image's uvRect x from the Julian date each frame. Data arrives either as a whole
 * array through UpdateFull or as 720-pixel quarters through ForwardUpdateSegment and
 * BackUpdateSegment, which treat the texture as a ring. Start creates the texture and must run
 * before any update call.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverPassGraph : MonoBehaviour
{
    private Texture2D texture;
    private Color[] col = new Color[2880];
    private RawImage image;
    private RectTransform canvas;
    private RectTransform parentCanvas;
    private Vector2 size;
    private Rect pos = new Rect(0, 0, 1, 1);
    private JulianDate julianDate;
    private double aTime;

    /// <summary>
    /// Fraction of the texture width where a quarter segment is written; it holds 0, 0.25, 0.5 or
    /// 0.75, so 0.75 starts at pixel 2160. Quarters are exact in binary, so the == checks below
    /// match reliably.
    /// </summary>
    private float step = 0.75f;

    private double offset;
    private double lerpValue;

    // Start is called before the first frame update
    void Start()
    {

        texture = new Texture2D(2880, 1, TextureFormat.RGBA32, false);
        julianDate = JulianDate.Instance;

        image = this.GetComponent<RawImage>();
        canvas = this.GetComponent<RectTransform>();
        parentCanvas = transform.parent.GetComponent<RectTransform>();
        size = canvas.sizeDelta;
        size.x = parentCanvas.rect.width * 2;
        canvas.sizeDelta = size;
        image.texture = texture;

        aTime = julianDate.JulianNumber();

        // Fraction of the Julian number over a two-day cycle, e.g. 2460000.5 / 2 = 1230000.25,
        // giving 0.25.
        offset = Mathd.Lerp(0, 1, (aTime / 2) % 1); //Start the offset at the current time

        for (int i = 0; i < 2880; i++)
        {
            col[i].a = 0;
        }

        texture.SetPixels(col);
        texture.Apply(false);
    }

    public void UpdateFull(Color[] color)
    {
        step = 0.75f;
        col = color;
        texture.SetPixels(col);
        texture.Apply(false);
    }

    public void ForwardUpdateSegment(Color[] color)
    {
        step += 0.25f;

        // After 0.75 the step reaches 1 and wraps to 0, the first quarter.
        if (step == 1)
        {
            step = 0;
        }
        if (step == -0.25f)
        {
            step = 0.75f;
        }

        for (int i = 0; i < 720; i++)
        {
            // With step 0.25, pixels 720 to 1439 are written.
            int position = ((int)(step * 2880)) + i;
            texture.SetPixel(position, 1, color[i]);
        }
        texture.Apply(false);
    }

    public void BackUpdateSegment(Color[] color)
    {
        for (int i = 0; i < 720; i++)
        {
            int position = ((int)(step * 2880)) + i;
            texture.SetPixel(position, 1, color[i]);
        }
        // Back writes at the current quarter first and only then moves back, wrapping -0.25 to
        // 0.75.
        step -= 0.25f;

        if (step == 1)
        {
            step = 0;
        }
        if (step == -0.25f)
        {
            step = 0.75f;
        }
        texture.Apply(false);
    }

    // Update is called once per frame
    void Update()
    {
        aTime = julianDate.JulianNumber();
        aTime /= 2;
        aTime %= 1;
        // Subtracting the start offset makes uvRect x begin near 0, e.g. offset 0.25 and later
        // fraction 0.30 give 0.05.
        lerpValue = Mathd.Lerp(0, 1 / 1, aTime) - offset;
        pos.x = (float)lerpValue;
        image.uvRect = pos;
    }
}
