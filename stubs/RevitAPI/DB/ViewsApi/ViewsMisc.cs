// Stand-in for the Autodesk Revit API (not Autodesk's code): smaller members the view commands use: the short
// curve tolerance, the project location (the angle from project north to true north, from the model file),
// transform bases by index, grid curves in a view, plan view ranges, points as geometry, transformed solids.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>The shortest curve the stand-in makes (Line.CreateBound refuses shorter ones).</summary>
        public double ShortCurveTolerance => 1.0 / 256 / 12;
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The project's location: where the project sits and how it is turned from true north.</summary>
        public ProjectLocation ActiveProjectLocation
            => AllElements.OfType<ProjectLocation>().FirstOrDefault() ?? throw new Exceptions.InvalidOperationException("The document has no project location.");
    }

    public partial class ProjectLocation : Element
    {
        /// <summary>The angle (radians) from project north to true north.</summary>
        internal double angle;

        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(point?.X ?? 0, point?.Y ?? 0, point?.Z ?? 0, angle);
    }

    public partial class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; set; }
        public double NorthSouth { get; set; }
        public double Elevation { get; set; }
        public double Angle { get; set; }
    }

    public partial class Transform
    {
        public XYZ get_Basis(int index) => index switch
        {
            0 => BasisX,
            1 => BasisY,
            2 => BasisZ,
            _ => throw new Exceptions.ArgumentOutOfRangeException("The basis index must be 0, 1 or 2."),
        };

        public void set_Basis(int index, XYZ basis)
        {
            switch (index)
            {
                case 0: BasisX = basis; break;
                case 1: BasisY = basis; break;
                case 2: BasisZ = basis; break;
                default: throw new Exceptions.ArgumentOutOfRangeException("The basis index must be 0, 1 or 2.");
            }
        }
    }

    public enum DatumExtentType { Model, ViewSpecific }

    public partial class Grid
    {
        /// <summary>The grid's curve as the view shows it (the stand-in's grids have no view-specific extents).</summary>
        public IList<Curve> GetCurvesInView(DatumExtentType extentMode, View view)
        {
            if (view == null) throw new Exceptions.ArgumentNullException("view");
            return new List<Curve> { Curve.CreateTransformed(Transform.Identity) };
        }
    }

    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }

    /// <summary>The planes of a plan's view range, each a level and an offset from it.</summary>
    public partial class PlanViewRange
    {
        private readonly Dictionary<PlanViewPlane, (ElementId Level, double Offset)> planes = new Dictionary<PlanViewPlane, (ElementId, double)>();

        internal PlanViewRange(ElementId levelId, bool ceiling)
        {
            planes[PlanViewPlane.TopClipPlane] = (levelId, ceiling ? 10 : 7.5);
            planes[PlanViewPlane.CutPlane] = (levelId, ceiling ? 7.5 : 4);
            planes[PlanViewPlane.BottomClipPlane] = (levelId, ceiling ? 7.5 : 0);
            planes[PlanViewPlane.ViewDepthPlane] = (levelId, ceiling ? 10 : 0);
            planes[PlanViewPlane.UnderlayBottom] = (ElementId.InvalidElementId, 0);
        }

        private PlanViewRange(PlanViewRange other) => planes = new Dictionary<PlanViewPlane, (ElementId, double)>(other.planes);

        internal PlanViewRange Copy() => new PlanViewRange(this);

        public ElementId GetLevelId(PlanViewPlane plane) => planes[plane].Level;
        public double GetOffset(PlanViewPlane plane) => planes[plane].Offset;
        public void SetLevelId(PlanViewPlane plane, ElementId levelId) => planes[plane] = (levelId, planes[plane].Offset);
        public void SetOffset(PlanViewPlane plane, double offset) => planes[plane] = (planes[plane].Level, offset);
    }

    public partial class ViewPlan
    {
        internal PlanViewRange viewRange;

        /// <summary>The plan's view range; by default cut 4 ft above the level (7.5 ft for ceiling plans).</summary>
        public PlanViewRange GetViewRange() => (viewRange ?? new PlanViewRange(genLevelId, viewType == ViewType.CeilingPlan)).Copy();

        public void SetViewRange(PlanViewRange newViewRange)
        {
            Document.RequireTransaction();
            viewRange = (newViewRange ?? throw new Exceptions.ArgumentNullException("newViewRange")).Copy();
        }
    }

    /// <summary>A point as a geometry object, with a reference a dimension can be drawn to.</summary>
    public partial class Point : GeometryObject
    {
        private Point(XYZ coord) => Coord = coord;

        public XYZ Coord { get; }
        public Reference Reference { get; internal set; }

        public static Point Create(XYZ coord) => new Point(coord ?? throw new Exceptions.ArgumentNullException("coord"));
    }

    public static partial class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) => solid.Transformed(transform);
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>Whether the element can be changed now: it is in its document and the document is in a transaction.</summary>
        public bool IsModifiable => Document != null && Document.IsModifiable && IsValidObject;
    }
}
