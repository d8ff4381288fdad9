/*
 * Shows a checklist entry labelled with its GameObject's name, whose Image sprite switches between
 * untested, passed and failed states through Reset and Resolve.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChecklistItem : MonoBehaviour
{
    public Sprite untestedSprite;
    public Sprite passedTestSprite;
    public Sprite failedTestSprite;

    void Start ()
	{
		GetComponentInChildren<Text>().text = gameObject.name;
	}

	public void Resolve(bool success)
    {
        if (success) GetComponent<Image>().sprite = passedTestSprite;
        else GetComponent<Image>().sprite = failedTestSprite;
    }

    public void Reset()
    {
        GetComponent<Image>().sprite = untestedSprite;
    }
}
