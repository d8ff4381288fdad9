using UnityEngine;

public class QuitFunction : MonoBehaviour
{
    public void SaveApp()
    {

    }
    public void CloseApp()
    {
        Application.Quit();
    }
}
