/*
 * Every late update, sets this object's LineRenderer widths so the line tapers from zero at its
 * start to 0.5 at its end.
 */
using UnityEngine;
using Vectrosity;

public class RangeFan : MonoBehaviour
{
    public GameObject rangeFan;

    private LineRenderer coneLine;
    private GameObject mySpacecraft;

    public Transform target;

    // Start is called before the first frame update
    void Start()
    {
        // Expects a LineRenderer on this same GameObject.
        coneLine = this.gameObject.GetComponent<LineRenderer>();
    }

    private void SetRange()
    {
    }

    private void SetVisible()
    {
    }

    void LateUpdate()
    {
        coneLine.startWidth = 0f;
        coneLine.endWidth = 0.5f;
    }
}
