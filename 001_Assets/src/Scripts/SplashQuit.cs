/*
 * Escape flips the active state of the first child, so it needs at least one child.
 */
using UnityEngine;

public class SplashQuit : MonoBehaviour
{
    private void Update()
    {
        //Toggle when Escape is pressed.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            transform.GetChild(0).gameObject.SetActive(!transform.GetChild(0).gameObject.activeSelf);
        }
    }
}
