// Stand-in for Vectrosity's VectorLine and VectorObject2D: a line keeps its points, colour and active state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    [Serializable]
    public class VectorLine
    {
        public List<Vector2> points2 = new List<Vector2>();
        public Color color = Color.white;
        public bool active = true;

        /// <summary>Nothing is rendered.</summary>
        public void Draw()
        {
        }
    }

    /// <summary>The component that holds a 2D line in a canvas.</summary>
    public class VectorObject2D : UnityEngine.UI.RawImage
    {
        public VectorLine vectorLine = new VectorLine();
    }
}
