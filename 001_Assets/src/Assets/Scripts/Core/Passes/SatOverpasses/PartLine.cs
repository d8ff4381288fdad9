/*
 * Draws a three-point Vectrosity line from an info box to the on-screen centre of a selected part,
 * then keeps redrawing it every frame. Awake seeds the point list and the screen-space origin.
 * ConstantDrawing picks the side of the box the line leaves from, sets the part end and starts
 * UpdateLine. DeletePartLine stops the per-frame tracking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vectrosity;

public class PartLine : MonoBehaviour {
  public Camera secCamera;
  private VectorLine linePoints;
  public RectTransform infoBox;
  private float x1, y1, x2, y2;
  private RectTransform rectTransform;
  private Vector2 positionInScreenSpace;
  private readonly List<Vector2> points = new List<Vector2>();
  private WaitForSeconds wait = new WaitForSeconds(0.02f);
  private readonly Vector2 leftP = new Vector2(0, 0);
  private readonly Vector2 leftP2 = new Vector2(-100, 0);
  private Vector2 rightP = new Vector2(0, 0);
  private Vector2 rightP2 = new Vector2(0, 0);
  private Vector2 partV = new Vector2(0, 0);

  private void Awake() {
    linePoints = GetComponent<VectorObject2D>().vectorLine;
    partV.x = -infoBox.localPosition.x + infoBox.rect.xMax;
    partV.y = -infoBox.localPosition.y;
    rightP = new Vector2(infoBox.rect.xMax * 2, 0);
    rightP2 = new Vector2(infoBox.rect.xMax * 2 + 100, 0);
    // Three entries are added so that indices 0 to 2 exist before ConstantDrawing and UpdateLine
    // assign them.
    points.Add(rightP);
    points.Add(rightP);
    points.Add(rightP);
    rectTransform = GetComponent<RectTransform>();
    CalculatePositionInScreenSpace();
  }

  public void ConstantDrawing(Transform selPart) {
    // Stops any earlier tracking coroutine, so only one coroutine redraws the shared point list.
    StopAllCoroutines();
    linePoints.active = true;
    var pRend = selPart.gameObject.GetComponent<Renderer>();
    if (pRend == null) return;
    if (pRend != null) {
      // When the box sits in the right half of the screen, the line leaves its left edge with an
      // elbow 100 units further left; otherwise it leaves the right edge.
      if (infoBox.position.x > Screen.width / 2) {
        points[0] = leftP;
        points[1] = leftP2;
      } else {
        points[0] = rightP;
        points[1] = rightP2;
      }
    }

    Vector3 partV2 = this.secCamera.WorldToScreenPoint(pRend.bounds.center);
    x1 = partV2.x;
    y1 = partV2.y;

    partV.x = x1 - positionInScreenSpace.x;
    partV.y = y1 - positionInScreenSpace.y;
    // Turns the pixel offset into the line's local units, for example an offset of (200, 100) at
    // scale 2 becomes (100, 50).
    partV /= rectTransform.lossyScale;

    points[2] = partV;

    linePoints.points2 = points;
    linePoints.Draw();
    StartCoroutine(UpdateLine(pRend));
  }

  private void CalculatePositionInScreenSpace() {
    positionInScreenSpace.x = rectTransform.position.x - rectTransform.pivot.x;
    positionInScreenSpace.y = (rectTransform.position.y - 1f) - rectTransform.pivot.y;
  }

  private IEnumerator UpdateLine(Renderer selPart) {
    // Keeps running once per frame until StopAllCoroutines is called.
    while (points[2] != null) {
      Vector3 partV2 = this.secCamera.WorldToScreenPoint(selPart.bounds.center);
      // The origin is recomputed every frame so that movement of this RectTransform is followed.
      CalculatePositionInScreenSpace();

      partV.x = partV2.x - positionInScreenSpace.x;
      partV.y = partV2.y - positionInScreenSpace.y;
      partV /= rectTransform.lossyScale;

      points[2] = partV;

      linePoints.points2 = points;
      linePoints.Draw();
      yield return null;
    }
  }

  public void DeletePartLine() {
    StopAllCoroutines();
  }
}
