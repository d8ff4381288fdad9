/*
 * Finds a scale at which a model fits inside a box made of this object's child colliders, using
 * physics overlap tests. Start stores the walls and their starting positions as the layout for a
 * box of width 1. FitModelInBox resizes that box, then doubles or halves the model's scale until
 * the fit result flips. It then steps across that range in tenths, from the side that does not
 * fit, until the model fits, and puts the model back where it was.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SizeChecker : MonoBehaviour
{
    Collider[] allColliders;
    Vector3[] unitChildPositions;
    const float PRECISION = 10;

    LayerMask allLayersButSizeChecker;

    void Start()
    {
        // A mask of every layer except SizeChecker, so walls on that layer never detect each
        // other.
        allLayersButSizeChecker = ~(1 << LayerMask.NameToLayer("SizeChecker"));

        allColliders = new Collider[transform.childCount];
        unitChildPositions = new Vector3[transform.childCount];
        for (int i=0;i < transform.childCount; i++)
        {
            allColliders[i] = transform.GetChild(i).GetComponent<Collider>();
            unitChildPositions[i] = transform.GetChild(i).position;
        }
    }

    const int MAX_WHILE_LOOPS = 100;
    public void FitModelInBox(GameObject model, float width)
    {
        int safety = 0;
        Vector3 originalPosition = model.transform.position;

        for (int i = 0; i < transform.childCount; i++)
        {
            // Starting positions count as the layout for width 1, so a wall at (0.5,0,0) goes to
            // (1,0,0) for width 2.
            transform.GetChild(i).position = unitChildPositions[i] * width;
            transform.GetChild(i).localScale = Vector3.one * width;
        }

        model.transform.position = transform.position;
        model.transform.localScale = Vector3.one;
        bool hasFit=CheckIfModelFitsInBox();//true model fits in box

        Vector3 biggestRecordedScale;
        Vector3 smallestRecordedScale;
        float normalisedAmount;

        // biggestRecordedScale keeps the last scale on the starting side of the fit result. If the
        // model fits at 1 but not at 2, it holds 1 and the loop ends at 2.
        do
        {
            biggestRecordedScale = model.transform.localScale;
            if (hasFit)//fits so multiply and retest
            {
                model.transform.localScale *= 2;
            }
            else//too big
            {
                model.transform.localScale *= 0.5f;
                //doesnt fit so reduce until it fits
            }

            safety++;
        } while (hasFit == CheckIfModelFitsInBox() && safety < MAX_WHILE_LOOPS);

        if (safety == MAX_WHILE_LOOPS)
        {
            print("Infinite loop broken");
        }

        safety = 0;
        // This is the first scale whose fit result differs from the start.
        smallestRecordedScale = model.transform.localScale;
        normalisedAmount = 0;
        hasFit=CheckIfModelFitsInBox();//true model fits in box
        do
        {
            // Either way, t = 0 begins at the scale that does not fit. If the model fits at 1 but
            // not at 2, it tries 2, 1.9, 1.8 and so on until it fits; if it fails at 1 but fits at
            // 0.5, it tries 1, 0.95 and so on.
            model.transform.localScale = hasFit ? Vector3.Lerp(biggestRecordedScale, smallestRecordedScale, normalisedAmount) : Vector3.Lerp(smallestRecordedScale, biggestRecordedScale, normalisedAmount);
            normalisedAmount += 0.1f;

            safety++;
        } while (safety < MAX_WHILE_LOOPS && !CheckIfModelFitsInBox());

        if (safety == MAX_WHILE_LOOPS)
        {
            print("Infinite loop 2 broken");
        }

        model.transform.position = originalPosition;
    }

    /// <summary>
    /// The model fits when none of the walls' boxes overlaps a collider outside the SizeChecker
    /// layer; each result is also logged.
    /// </summary>
    bool CheckIfModelFitsInBox()
    {
       bool fits = true;

        for (int i = 0; i < allColliders.Length; i++)
        {
           if(Physics.CheckBox(allColliders[i].bounds.center, allColliders[i].bounds.extents, allColliders[i].transform.rotation, allLayersButSizeChecker))
            {
                fits = false;
            }
        }

        print(fits);
        return fits;
    }
}
