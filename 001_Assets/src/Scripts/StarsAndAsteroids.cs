/*
 * Binds a UI toggle to the asteroid manager's active state: the toggle starts from that state, and
 * each change turns the manager's object on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarsAndAsteroids : MonoBehaviour
{
    public Toggle AsteroidToggle;

    private AsteroidManager asteroidManager;

    private void Start()
    {
        asteroidManager = MainCanvas.Instance.AsteroidManager;

        AsteroidToggle.isOn = asteroidManager.gameObject.activeSelf;
        AsteroidToggle.onValueChanged.AddListener((a) =>
        {
            asteroidManager.gameObject.SetActive(AsteroidToggle.isOn);
        });
    }
}
