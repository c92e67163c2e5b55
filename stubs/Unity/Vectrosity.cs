// Stand-in for the Vectrosity line renderer: a VectorLine keeps its points and style and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }
    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        public List<Vector3> points3;
        public float lineWidth;
        public Color color = Color.white;
        public int layer;

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
        {
            points3 = points;
            lineWidth = width;
        }

        public void Draw3DAuto() { }
        public void Resize(int newCount) { }
    }
}
