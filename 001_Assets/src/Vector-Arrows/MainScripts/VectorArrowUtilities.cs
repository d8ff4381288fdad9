using EVRAFEN.Utilities;
using Zeptomoby.OrbitTools;
using UnityEngine;

namespace VectorArrow
{
    public static class VectorArrowUtilities
    {
        /// <summary>
        /// To what unit will non-zero vectors be scaled to when vectors are exploded? Usually the Satellite 3D model is used as a size reference or guideline for scaling.
        /// </summary>
        public const int BaseGraphicSize = 400;

        public static void CreateVectorRepresentation(this Satellite sat, Vector3[] linePoints, int[] indicies, Color[] colors, ref int index, Color color, Vector startPos, Vector vector)
        {
            if (linePoints.Length != 2 || indicies.Length != 2 || colors.Length != 2) { return; }
            colors[0] = color;
            indicies[0] = index;
            linePoints[0] = ReferenceFrameUtils.RealToUnityWRTPlanet(startPos, sat.Planet);
            index++;
            colors[1] = color;
            indicies[1] = index;
            linePoints[1] = ReferenceFrameUtils.RealToUnityWRTPlanet(startPos + vector, sat.Planet);
            index++;
        }

        /// <summary>
        /// Updates the graphic display with current debug vector data.
        /// </summary>
        public static void CreateOrUpdateVector(this Satellite sat, ref GenericVector vector, GameObject vectorPrefab, Transform solarSystem, Vector3[] linePoints, Color lineColor, float lineWidth, float arrowHeadSize, float labelScale, string vectorName, string vectorLabel)
        {
            if (vector == null)//this is called every time a new velocity is figured out, if it's the first time this type of vector is being made for this satellite
            {
                vector = GameObject.Instantiate(vectorPrefab, solarSystem).GetComponent<GenericVector>();
                vector.CreateVector(linePoints, lineColor, lineWidth, arrowHeadSize, labelScale, sat.Name + " " +vectorName);
            }
            vector.UpdateLine(linePoints, sat.PlanetTransform);
            vector.UpdateLabel(vectorLabel);
        }

        public static double CalculateBoundedGraphicSize(int lowerBound, double sizeToConstrain, int upperBound) {
            if (System.Math.Abs(sizeToConstrain) < lowerBound) { return (System.Math.Sign(sizeToConstrain) < 0)? -lowerBound : lowerBound; }
            if (System.Math.Abs(sizeToConstrain) > upperBound) { return (System.Math.Sign(sizeToConstrain) < 0) ? -upperBound : upperBound; }
            return sizeToConstrain;
        }
    }
}
