/*
 * Draws a straight arrow with a LineRenderer of four points, plus a text label held by a child
 * transform. The width curve runs at line width along the shaft, jumps to three times that at the
 * head base and tapers to zero at the tip. CreateVector sets colours, sizes and material and
 * lazily caches the components; UpdateLine then redraws from the stored width and head size and
 * moves the object to an anchor, and UpdateLabel shows the label, sets its text and turns it
 * toward the camera. The curve keys and the position points use the same fractions along the line,
 * so the width changes fall at the head base.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VectorArrow
{
    /// <summary>
    /// Generates a 2 point vector, with optional arrowhead shape.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public sealed class GenericVector : MonoBehaviour
    {
        #region private fields

        LineRenderer arrowLine;
        Transform labelTransform;
        UnityEngine.UI.Text labelText;
        private CameraControl cameraController;

        //internal fields used for calculations
        private float width;
        private float arrowheadSize;
        AnimationCurve arrowCurve;
        Vector3[] arrowPositions;

        #endregion

        #region private setup methods

        bool isInitialised;
        /// <summary>
        /// Runs once; labelText is the grandchild's Text, and its parent is the transform that is
        /// moved and scaled as the label.
        /// </summary>
        void Initialise()
        {
            if (isInitialised) { return; }
            cameraController = Camera.main.GetComponent<CameraControl>();
            arrowLine = GetComponent<LineRenderer>();
            labelText = transform.GetChild(0).GetChild(0).GetComponent<Text>();
            labelTransform = labelText.transform.parent;
            isInitialised = true;
        }
        #endregion

        #region internal update methods
        internal void CreateVector(Vector3[] points, Color lineColor, float width, float headSize, float labelScale, string name)
        {
            // headSize is a fraction of the line length, used both as curve time and as lerp
            // parameter; outside 0 to 1 the call returns before anything is initialised. With 0.2,
            // the shaft ends at 0.799, the head base sits at 0.8 and the tip at 1.
            if (headSize < 0 || headSize > 1) { return; } //quik numbah check
            Initialise();
            arrowLine.startColor = lineColor;
            arrowLine.endColor = lineColor;

            this.width = width;
            arrowheadSize = headSize;
            UpdateArrow(points, width, headSize);
            labelText.color = lineColor;
            labelTransform.localScale = new Vector3(labelScale, labelScale, 1);
            // Points are then local to this object, which UpdateLine moves to the anchor.
            arrowLine.useWorldSpace = false;
            // Each call creates a new material from the named shader.
            arrowLine.material = new Material(Shader.Find("Mobile/Particles/Alpha Blended"));
            gameObject.name = name;
        }

        /// <summary>
        /// Needs CreateVector first, since it reuses the width and head size stored there; the
        /// label sits at the tip, points[1], in local space.
        /// </summary>
        internal void UpdateLine(Vector3[] points, Transform positionAnchor) {
            UpdateArrow(points, width, arrowheadSize);
            labelTransform.localPosition = points[1];
            transform.position = positionAnchor.position;//this is so that the vectors will track the planet
        }
        #endregion

        #region internal line rendering methods
        AnimationCurve CreateLineCurve(float lineWidth, float arrowheadSize)
        {
            if (arrowCurve != null)
            {
                // update extisting curve
                var keys = arrowCurve.keys;
                // keys returns a copy, so the edited array must be assigned back. The keys at
                // 0.999 - head and 1 - head are only 0.001 apart, giving a near-step from shaft
                // width to head width.
                keys[0].value = lineWidth;
                keys[1].time = 0.999f - arrowheadSize;
                keys[1].value = lineWidth;
                keys[2].time = 1 - arrowheadSize;
                keys[2].value = lineWidth * 3; // <- this factor determines the arrowhead's width
                arrowCurve.keys = keys;
            }
            else
            {
                // create new curve
                arrowCurve = new AnimationCurve(
                    new Keyframe(0f, lineWidth),
                    new Keyframe(0.999f - arrowheadSize, lineWidth),
                    new Keyframe(1 - arrowheadSize, lineWidth * 3), // <- this factor determines the arrowhead's width
                    new Keyframe(1f, 0f));
            }
            return arrowCurve;
        }

        /// <summary>
        /// The array is reused between calls; a point array of any length but two yields null.
        /// </summary>
        Vector3[] SetOrUpdateLinePositions(Vector3[] points, float arrowheadSize)
        {
            // current supported number of points is 2.
            if (points.Length != 2)
                return null;

            if (arrowPositions != null)
            {
                // update extisting
                arrowPositions[0] = points[0];
                // Positions 1 and 2 match the times of curve keys 1 and 2, so the widening happens
                // at the head base.
                arrowPositions[1] = Vector3.Lerp(points[0], points[1], 0.999f - arrowheadSize);
                arrowPositions[2] = Vector3.Lerp(points[0], points[1], 1 - arrowheadSize);
                arrowPositions[3] = points[1];
            }
            else
            {
                // create new
                arrowPositions = new[] { points[0], Vector3.Lerp(points[0], points[1], 0.999f - arrowheadSize), Vector3.Lerp(points[0], points[1], 1 - arrowheadSize), points[1] };
            }
            return arrowPositions;
        }

        private void UpdateArrow(Vector3[] points, float lineWidth, float arrowheadSize) {
            // Width shrinks with CameraControl.Scale below 1 but is never enlarged; e.g. width 4
            // at Scale 0.25 draws 1.
            lineWidth *= Mathf.Min(CameraControl.Scale, 1f);//this is so that rescaling is proportional
            arrowLine.widthCurve = CreateLineCurve(lineWidth, arrowheadSize);
            arrowLine.SetPositions(SetOrUpdateLinePositions(points, arrowheadSize));
        }
        #endregion

        #region internal label methods
        internal void UpdateLabel(string labelText)
        {
            // Before CreateVector has run the label fields are not cached, so nothing happens.
            if (!isInitialised) { return; }
            // A null or empty label hides the label object.
            if (string.IsNullOrEmpty(labelText))
            {
                labelTransform.gameObject.SetActive(false);
                return;
            }
            else
            {
                labelTransform.gameObject.SetActive(true);
            }
            this.labelText.text = labelText;
            LookAtCamera(labelTransform);
        }

        void LookAtCamera(Transform labelTransform) {
            // Calculate the camera's axis relative to the vector. This lets us calculate an up normal for the arrow label.
            var cameraPosition = cameraController.transform.position;
            // right points from the camera to the label; crossing it with the arrow's direction
            // (tip minus start) gives a normal perpendicular to both, used as the label's up.
            var right = labelTransform.position - cameraPosition;
            var forward = Vector3.Cross(right, (arrowLine.GetPosition(3) - arrowLine.GetPosition(0)));
            // If the up normal is trying to point away from the camera, flip it. The text should never appear backwards.
            if (Vector3.Dot(forward, cameraController.transform.up) < 0) {
                forward *= -1;
            }
            // Looking along right keeps the text facing the camera, and the up normal lays it
            // along the arrow on the side of the camera's up.
            labelTransform.rotation = Quaternion.LookRotation(right, forward);
        }
        #endregion
    }
}
