// Stand-in for MicroStation's SDK (Bentley.DgnPlatformNET.Elements), used in place of the real
// assembly where MicroStation is not installed. Only the types and members that PlaceBubbleNote
// calls are here.
using System;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>A graphic element made of points, belonging to one model.</summary>
    public abstract class Element
    {
        private readonly DgnModel model;

        protected Element(DgnModel model, DPoint3d[] points)
        {
            this.model = model;
            Points = points;
        }

        internal DPoint3d[] Points { get; }

        public abstract MSElementType ElementType { get; }

        /// <summary>Zero until the element is added to its model.</summary>
        public long ElementId { get; private set; }

        public CurveVector GetCurveVector()
        {
            return new CurveVector(new CurvePrimitive(Points));
        }

        public StatusInt AddToModel()
        {
            ElementId = model.NextElementId();
            model.Elements.Add(this);
            return StatusInt.Success;
        }

        public StatusInt DeleteFromModel()
        {
            return model.Elements.Remove(this) ? StatusInt.Success : StatusInt.Error;
        }

        /// <summary>Takes the place and the ID of an element already in the model.</summary>
        public StatusInt ReplaceInModel(Element oldElement)
        {
            int index = model.Elements.IndexOf(oldElement);
            if (index < 0)
                return StatusInt.Error;
            model.Elements[index] = this;
            ElementId = oldElement.ElementId;
            return StatusInt.Success;
        }
    }

    public class LineElement : Element
    {
        public LineElement(DgnModel model, Element templateElement, DSegment3d segment)
            : base(model, new[] { segment.StartPoint, segment.EndPoint })
        {
        }

        public override MSElementType ElementType => MSElementType.Line;

        /// <summary>X along the line in the XY plane, Z up.</summary>
        public void GetOrientation(out DMatrix3d orientation)
        {
            double dx = Points[1].X - Points[0].X, dy = Points[1].Y - Points[0].Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double cos = length == 0 ? 1 : dx / length, sin = length == 0 ? 0 : dy / length;
            orientation = new DMatrix3d(new DVector3d(cos, -sin, 0), new DVector3d(sin, cos, 0), new DVector3d(0, 0, 1));
        }
    }

    public class LineStringElement : Element
    {
        public LineStringElement(DgnModel model, Element templateElement, DPoint3d[] points)
            : base(model, points)
        {
        }

        public override MSElementType ElementType => MSElementType.LineString;
    }
}
