// Stand-in for the Autodesk Revit API (not Autodesk's code): perspective 3D views and the camera of 3D views.
// A 3D view's camera is its Origin (the eye), its UpDirection, and its ViewDirection, which points from the model
// toward the eye (the camera looks along the opposite, forward, direction).
namespace Autodesk.Revit.DB
{
    public partial class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            if (eyePosition == null || upDirection == null || forwardDirection == null)
                throw new Exceptions.ArgumentNullException("The eye position and the up and forward directions must be given.");
            if (Math.Abs(upDirection.Normalize().DotProduct(forwardDirection.Normalize())) > 1e-6)
                throw new Exceptions.ArgumentException("The up direction must be perpendicular to the forward direction.");
            EyePosition = eyePosition;
            UpDirection = upDirection.Normalize();
            ForwardDirection = forwardDirection.Normalize();
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public partial class View3D
    {
        /// <summary>A 3D view of the type, looking at the model from the south-east corner above it (a camera view).</summary>
        public static View3D CreatePerspective(Document document, ElementId viewFamilyTypeId)
        {
            document.RequireTransaction();
            ViewFamilyType type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (type == null || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new Exceptions.ArgumentException("viewFamilyTypeId is not a 3D view family type.");

            Outline extents = ViewNames.ModelExtents(document);
            XYZ center = (extents.MinimumPoint + extents.MaximumPoint) / 2;
            XYZ toEye = new XYZ(1, -1, 1).Normalize();
            double distance = Math.Max(10, extents.MinimumPoint.DistanceTo(extents.MaximumPoint));
            XYZ forward = toEye.Negate();
            XYZ up = XYZ.BasisZ - forward * forward.DotProduct(XYZ.BasisZ);
            View3D view = document.Add(new View3D
            {
                viewType = ViewType.ThreeD,
                typeId = type.Id,
                origin = center + toEye * distance,
                viewDirection = toEye,
                upDirection = up.Normalize(),
            }, BuiltInCategory.OST_Views);
            if (type.DefaultTemplateId != ElementId.InvalidElementId)
                view.viewTemplateId = type.DefaultTemplateId;
            view.SetNameInternal(ViewNames.Unique(document, ViewType.ThreeD, "3D View 1"));
            return view;
        }

        public ViewOrientation3D GetOrientation() => new ViewOrientation3D(origin, upDirection, viewDirection.Negate());

        /// <summary>Places the camera: the eye, and the up and forward directions.</summary>
        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            Document.RequireTransaction();
            if (newViewOrientation3D == null)
                throw new Exceptions.ArgumentNullException("The orientation must be given.");
            origin = newViewOrientation3D.EyePosition;
            upDirection = newViewOrientation3D.UpDirection;
            viewDirection = newViewOrientation3D.ForwardDirection.Negate();
        }
    }
}
