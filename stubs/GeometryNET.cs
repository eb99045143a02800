// Stand-in for MicroStation's SDK (Bentley.GeometryNET), used in place of the real assembly where
// MicroStation is not installed. Only the types and members that PlaceBubbleNote calls are here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void ScaleInPlace(double scale)
        {
            X *= scale;
            Y *= scale;
            Z *= scale;
        }
    }

    public struct DVector3d
    {
        public double X, Y, Z;

        public DVector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct DSegment3d
    {
        public DPoint3d StartPoint, EndPoint;

        public DSegment3d(DPoint3d startPoint, DPoint3d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
    }

    /// <summary>A 3x3 matrix kept as its three rows.</summary>
    public struct DMatrix3d
    {
        public DVector3d RowX { get; }
        public DVector3d RowY { get; }
        public DVector3d RowZ { get; }
        public DVector3d ColumnX => new DVector3d(RowX.X, RowY.X, RowZ.X);
        public DVector3d ColumnZ => new DVector3d(RowX.Z, RowY.Z, RowZ.Z);

        internal DMatrix3d(DVector3d rowX, DVector3d rowY, DVector3d rowZ)
        {
            RowX = rowX;
            RowY = rowY;
            RowZ = rowZ;
        }

        internal static DMatrix3d Identity => new DMatrix3d(new DVector3d(1, 0, 0), new DVector3d(0, 1, 0), new DVector3d(0, 0, 1));
    }

    public struct DRange3d
    {
        public DPoint3d Low, High;

        public bool Contains(DPoint3d point)
        {
            return point.X >= Low.X && point.X <= High.X && point.Y >= Low.Y && point.Y <= High.Y && point.Z >= Low.Z && point.Z <= High.Z;
        }

        /// <summary>The smallest range holding every point; zero when there are none.</summary>
        internal static DRange3d FromPoints(IEnumerable<DPoint3d> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                return new DRange3d();
            return new DRange3d
            {
                Low = new DPoint3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                High = new DPoint3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z))
            };
        }
    }

    /// <summary>A path of primitives; the elements here each hold one.</summary>
    public class CurveVector
    {
        private readonly List<CurvePrimitive> primitives = new List<CurvePrimitive>();

        internal CurveVector(CurvePrimitive primitive)
        {
            primitives.Add(primitive);
        }

        public CurvePrimitive GetPrimitive(int index)
        {
            return primitives[index];
        }
    }

    /// <summary>A line or a line string, kept as its points.</summary>
    public class CurvePrimitive
    {
        private readonly DPoint3d[] points;

        internal CurvePrimitive(params DPoint3d[] points)
        {
            this.points = points;
        }

        public bool TryGetLineString(List<DPoint3d> points)
        {
            points.AddRange(this.points);
            return true;
        }

        public bool GetRange(out DRange3d range)
        {
            range = DRange3d.FromPoints(points);
            return points.Length > 0;
        }
    }
}
