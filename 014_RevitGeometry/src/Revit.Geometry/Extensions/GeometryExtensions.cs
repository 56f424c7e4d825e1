using System;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry.Extensions
{
    /// <summary>
    /// Extension methods on Revit geometry used by the geometry and element utilities.
    /// </summary>
    public static class GeometryExtensions
    {
        private const double Tolerance = 1e-6;

        public static bool IsParallel(this XYZ vector, XYZ other)
        {
            return vector.Normalize().CrossProduct(other.Normalize()).GetLength() < Tolerance;
        }

        public static bool IsPerpendicular(this XYZ vector, XYZ other)
        {
            return Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < Tolerance;
        }

        /// <summary>
        /// The unit direction from the curve's start to its end.
        /// </summary>
        public static XYZ Direction(this Curve curve)
        {
            return (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
        }

        /// <summary>
        /// The unit direction of the edge, with the edge as a curve.
        /// </summary>
        public static XYZ Direction(this Edge edge, out Curve curve)
        {
            curve = edge.AsCurve();
            return curve.Direction();
        }

        public static UV GetFaceCenter(this Face face)
        {
            return FaceUtil.GetFaceCenter(face);
        }

        /// <summary>
        /// The box's size along X.
        /// </summary>
        public static double GetWidth(this BoundingBoxXYZ box)
        {
            return Math.Abs(box.Max.X - box.Min.X);
        }

        /// <summary>
        /// The box's size along Y.
        /// </summary>
        public static double GetHeight(this BoundingBoxXYZ box)
        {
            return Math.Abs(box.Max.Y - box.Min.Y);
        }

        /// <summary>
        /// The box's size along Z.
        /// </summary>
        public static double GetZHeight(this BoundingBoxXYZ box)
        {
            return Math.Abs(box.Max.Z - box.Min.Z);
        }

        /// <summary>
        /// Grows the box to contain the other box; an empty (all zero) box takes the other's extent.
        /// </summary>
        public static void ExpandToContain(this BoundingBoxXYZ box, BoundingBoxXYZ other)
        {
            if (other == null)
                return;

            bool empty = box.Min.IsZeroLength() && box.Max.IsZeroLength();
            XYZ min = empty ? other.Min : box.Min, max = empty ? other.Max : box.Max;
            box.Min = new XYZ(Math.Min(min.X, other.Min.X), Math.Min(min.Y, other.Min.Y), Math.Min(min.Z, other.Min.Z));
            box.Max = new XYZ(Math.Max(max.X, other.Max.X), Math.Max(max.Y, other.Max.Y), Math.Max(max.Z, other.Max.Z));
        }
    }
}
