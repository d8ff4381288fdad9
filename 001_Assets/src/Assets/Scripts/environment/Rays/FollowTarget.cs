/*
 * Copies the position of the object in pos onto this object every frame.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
	public GameObject pos;

	void Update()
	{
		gameObject.transform.position = pos.transform.position;
	}
}
