using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// This isn't needed to be attached:
/// It's just to avoid the raycast bypass the alpha of some images 
/// </summary>

public class UIAlphaMask : MonoBehaviour
{
    void Start()
    {
        this.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;
    }
}
