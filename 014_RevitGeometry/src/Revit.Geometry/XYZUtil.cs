using System;
using System.Globalization;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry
{
    public static class XYZUtil
    {
        /// <summary>
        /// Rotates a vector in the XY plane by the angle (radians, counter-clockwise), keeping its Z.
        /// </summary>
        public static XYZ RotateUnitVector2D(this XYZ vector, double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return new XYZ(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos, vector.Z);
        }

        /// <summary>
        /// Rotates a vector about the axis by the angle (radians, counter-clockwise looking down the axis).
        /// </summary>
        public static XYZ RotateUnitVector3D(this XYZ vector, XYZ axis, double angle)
        {
            return Transform.CreateRotation(axis, angle).OfVector(vector);
        }

        /// <summary>
        /// The point moved along the vector's direction by the distance (backwards for a negative distance).
        /// </summary>
        public static XYZ MovePointByVectorAndDistance(this XYZ point, XYZ vector, double distance)
        {
            return point + vector.Normalize() * distance;
        }

        /// <summary>
        /// The point as a WPF path point ("x,y"), with Y flipped since WPF's Y axis points down.
        /// </summary>
        public static string GetWpfPathPoint(XYZ point)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1} ", Math.Round(point.X, 4), Math.Round(-point.Y, 4));
        }
    }
}
