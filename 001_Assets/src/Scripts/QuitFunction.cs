/*
 * Saves the scene through the first SaveScene found, or quits the application.
 */
using UnityEngine;

public class QuitFunction : MonoBehaviour
{
    public void SaveApp()
    {
        FindObjectOfType<SceneManagement.SaveScene>().SaveBeforeQuitting();
    }
    public void CloseApp()
    {
        Application.Quit();
    }
}
