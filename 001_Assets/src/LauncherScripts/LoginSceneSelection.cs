using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginSceneSelection : MonoBehaviour
{
    public Button SolarSystem;
    public Button SatelliteCreator;

    // Start is called before the first frame update
    void Start()
    {
        SolarSystem.onClick.AddListener(() => 
        {
            // Scenes load by build index, so reordering the build-settings scene list changes what
            // each button opens.
            SceneManager.LoadScene(2);
        });

        SatelliteCreator.onClick.AddListener(() => 
        {
            SceneManager.LoadScene(3);
        });
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
