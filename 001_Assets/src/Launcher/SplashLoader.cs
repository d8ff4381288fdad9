using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashLoader : MonoBehaviour
{
    private AsyncOperation async;
    private Image BlackOverlay;
    private RawImage PrivedexImage;
    private Color CanvasColor;
    private WaitForSeconds Delay = new WaitForSeconds(1);

    // Start is called before the first frame update
    void Start()
    {
        BlackOverlay = transform.GetChild(3).GetComponent<Image>();
        PrivedexImage = transform.GetChild(4).GetComponent<RawImage>();
        CanvasColor = PrivedexImage.color;

        StartCoroutine(SceneLoader());
    }

    System.Collections.IEnumerator SceneLoader()
    {
        //Begin to load the Scene you specify
        async = SceneManager.LoadSceneAsync(1);
        //Don't let the Scene activate until you allow it to
        async.allowSceneActivation = false;

        yield return Delay;

        //syncs the fade in animation and pregress bar animation
        while (CanvasColor.a < 1f)
        {
            CanvasColor.a += Time.deltaTime;
            PrivedexImage.color = CanvasColor;
            yield return null;
        }

        //wait for 1 seconds after completing the process
        yield return Delay;

        //syncs the fadeout animation for progress bar
        while (CanvasColor.a > 0f)
        {
            CanvasColor.a -= Time.deltaTime / 2;
            PrivedexImage.color = CanvasColor;
            yield return null;
        }

        //start syncing the fade out for black overlay
        CanvasColor.r = BlackOverlay.color.r;
        CanvasColor.g = BlackOverlay.color.g;
        CanvasColor.b = BlackOverlay.color.b;
        CanvasColor.a = BlackOverlay.color.a;

        while (CanvasColor.a > 0f)
        {
            CanvasColor.a -= Time.deltaTime / 2;
            BlackOverlay.color = CanvasColor;
            yield return null;
        }

        while (!async.isDone)
        {
            if (async.progress < 0.9f)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        //fade in animation for black overlay once the progress bar is complete
        while (CanvasColor.a < 1f)
        {
            CanvasColor.a += Time.deltaTime;
            BlackOverlay.color = CanvasColor;
            yield return null;
        }
        yield return Delay;

        async.allowSceneActivation = true;
    }
}
