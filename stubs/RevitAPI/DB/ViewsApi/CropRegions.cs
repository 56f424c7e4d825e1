// Stand-in for the Autodesk Revit API (not Autodesk's code): a view's crop region (its shape, its annotation crop,
// the crop region element drawn in the view), the view parameters of the crop (annotation crop, scope box, far clip)
// and the view's bounding box.
//
// A view's crop region is its crop box (CropBox: a box placed by its Transform) seen in the view plane, the plane
// through the view's Origin across its ViewDirection. SetCropShape keeps the shape in the crop box's own coordinates,
// so moving or rotating the view carries the shape along; setting CropBox to other bounds drops the shape.
// The crop region element (what Revit draws as the crop boundary, found through its SECTION_CROP_VIEW parameter) is
// made with the views the view commands create, and for other views when their crop region is first used in a
// transaction. Moving or rotating that element moves the view's crop box with it (seen the next time the crop region
// is read through these members).
namespace Autodesk.Revit.DB
{
    public partial class View
    {
        /// <summary>The crop shape's corners in the crop box's coordinates, in the view plane; null for the box's rectangle.</summary>
        internal List<XYZ> cropShapeLocal;
        /// <summary>The crop box bounds the crop shape was set for (a CropBox set to other bounds drops the shape).</summary>
        internal XYZ cropShapeBoxMin;
        internal XYZ cropShapeBoxMax;
        internal bool annotationCropActive;
        internal double annotationCropLeft = 1.0 / 12;
        internal double annotationCropRight = 1.0 / 12;
        internal double annotationCropTop = 1.0 / 12;
        internal double annotationCropBottom = 1.0 / 12;
        internal ElementId scopeBoxId = ElementId.InvalidElementId;
        internal bool farClipActive = true;
        internal double farClipOffset = 30;
        /// <summary>Where the crop region element stood when the view last followed it.</summary>
        internal Transform lastCropElementFrame;
        /// <summary>The view a callout was made in (deleting that view deletes the callout).</summary>
        internal ElementId calloutParentId = ElementId.InvalidElementId;

        /// <summary>The crop region of the view (its shape and annotation crop).</summary>
        public ViewCropRegionShapeManager GetCropRegionShapeManager()
        {
            if (!HasCropRegion)
                throw new Exceptions.InvalidOperationException($"A {viewType} view has no crop region.");
            EnsureCropRegionElement();
            FollowHosts();
            return new ViewCropRegionShapeManager(this);
        }

        /// <summary>The extent of the view's crop box in model coordinates.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (!HasCropRegion)
                return null;
            FollowHosts();
            BoundingBoxXYZ box = CropBox;
            List<XYZ> corners = new List<XYZ>();
            foreach (double x in new[] { box.Min.X, box.Max.X })
                foreach (double y in new[] { box.Min.Y, box.Max.Y })
                    foreach (double z in new[] { box.Min.Z, box.Max.Z })
                        corners.Add(box.Transform.OfPoint(new XYZ(x, y, z)));
            return new BoundingBoxXYZ
            {
                Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)),
                Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)),
            };
        }

        /// <summary>Views that are drawn through a crop region (not schedules, sheets, legends, drafting views or templates).</summary>
        internal bool HasCropRegion => !isTemplate && viewType is not (ViewType.Schedule or ViewType.DrawingSheet or ViewType.Legend or ViewType.DraftingView
            or ViewType.ProjectBrowser or ViewType.SystemBrowser or ViewType.Report or ViewType.CostReport or ViewType.LoadsReport
            or ViewType.PresureLossReport or ViewType.ColumnSchedule or ViewType.PanelSchedule or ViewType.SystemsAnalysisReport or ViewType.Internal);

        internal bool CanHaveAnnotationCropRegion => HasCropRegion && viewType != ViewType.ThreeD && viewType != ViewType.Walkthrough && viewType != ViewType.Rendering;

        /// <summary>A point of the view plane in the crop box's coordinates (its Z is the plane's).</summary>
        internal double ViewPlaneLocalZ(BoundingBoxXYZ box) => box.Transform.Inverse.OfPoint(origin).Z;

        /// <summary>Whether the crop shape was set for the crop box's current bounds.</summary>
        internal bool CropShapeFitsBox(BoundingBoxXYZ box)
            => cropShapeLocal != null && cropShapeBoxMin != null && cropShapeBoxMax != null
               && SameXY(cropShapeBoxMin, box.Min) && SameXY(cropShapeBoxMax, box.Max);

        private static bool SameXY(XYZ a, XYZ b) => Math.Abs(a.X - b.X) < 1e-7 && Math.Abs(a.Y - b.Y) < 1e-7;

        /// <summary>The crop region element of the view: made when missing and the document is in a transaction.</summary>
        internal ViewCropRegion EnsureCropRegionElement()
        {
            if (!HasCropRegion || Document == null)
                return null;
            ViewCropRegion existing = Document.AllElements.OfType<ViewCropRegion>().FirstOrDefault(c => c.OwnerViewId == Id);
            if (existing != null || !Document.IsModifiable)
                return existing;

            BoundingBoxXYZ box = CropBox;
            ViewCropRegion region = Document.Add(new ViewCropRegion { OwnerViewId = Id }, BuiltInCategory.OST_CropBoundary);
            region.location = new LocationCurve(Line.CreateBound(box.Transform.Origin, box.Transform.Origin + box.Transform.BasisX.Normalize()));
            region.SetNameInternal("Crop Region");
            lastCropElementFrame = region.Frame;
            return region;
        }

        /// <summary>
        /// Brings the view to where what places it now is: an elevation to its marker, the crop box to the crop region element.
        /// </summary>
        internal void FollowHosts()
        {
            if (this is ViewSection section && Document?.GetElement(section.markerId) is ElevationMarker marker)
                marker.Follow();
            FollowCropRegionElement();
        }

        /// <summary>Moves the crop box by what the crop region element was moved or rotated by since the view last followed it.</summary>
        internal void FollowCropRegionElement()
        {
            ViewCropRegion region = Document?.AllElements.OfType<ViewCropRegion>().FirstOrDefault(c => c.OwnerViewId == Id);
            if (region == null)
                return;
            Transform frame = region.Frame;
            if (lastCropElementFrame != null && !lastCropElementFrame.AlmostEqual(frame))
            {
                Transform delta = frame.Multiply(lastCropElementFrame.Inverse);
                BoundingBoxXYZ box = CropBox;
                box.Transform = delta.Multiply(box.Transform);
                cropBox = box;
                origin = delta.OfPoint(origin);
                viewDirection = delta.OfVector(viewDirection);
                upDirection = delta.OfVector(upDirection);
            }
            lastCropElementFrame = frame;
        }

        /// <summary>Crops the view to the scope box: the crop box becomes the scope box's extent, placed as the scope box is.</summary>
        internal void ApplyScopeBox(ElementId id)
        {
            if (id != ElementId.InvalidElementId && !(Document.GetElement(id) is ScopeBox))
                throw new Exceptions.ArgumentException("The id is not a scope box.");
            scopeBoxId = id;
            if (!(Document.GetElement(id) is ScopeBox scopeBox))
                return;

            BoundingBoxXYZ current = CropBox;
            Transform placement = scopeBox.Placement;
            Transform toBox = current.Transform.Inverse.Multiply(placement);
            List<XYZ> corners = scopeBox.LocalCorners().Select(toBox.OfPoint).ToList();
            current.Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), current.Min.Z);
            current.Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), current.Max.Z);
            cropBox = current;
            cropShapeLocal = null;
            cropBoxActive = true;
        }
    }

    /// <summary>The element that stands for a view's crop boundary; its SECTION_CROP_VIEW parameter names the view.</summary>
    internal sealed partial class ViewCropRegion : Element
    {
        /// <summary>Where the element stands: its location line runs from the crop box's origin along the box's X axis.</summary>
        internal Transform Frame => ViewsApiMath.FrameOf(location as LocationCurve);

        internal override IEnumerable<BuiltInParameter> BuiltInParameters() => base.BuiltInParameters().Append(BuiltInParameter.SECTION_CROP_VIEW);

        internal override ParameterBinding BuiltInBinding(BuiltInParameter parameter)
            => parameter == BuiltInParameter.SECTION_CROP_VIEW ? Bind("Crop View", StorageType.ElementId, () => OwnerViewId) : base.BuiltInBinding(parameter);
    }

    /// <summary>Reads and changes a view's crop region: its shape and its annotation crop.</summary>
    public partial class ViewCropRegionShapeManager
    {
        private readonly View view;

        internal ViewCropRegionShapeManager(View view) => this.view = view;

        public bool CanHaveShape => view.viewType != ViewType.ThreeD;
        public bool ShapeSet => view.CropShapeFitsBox(view.CropBox);
        public bool CanHaveAnnotationCrop => view.CanHaveAnnotationCropRegion && view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE) != null;

        /// <summary>The crop region as one closed loop in model coordinates, in the view plane, clockwise as the viewer sees it.</summary>
        public IList<CurveLoop> GetCropShape()
        {
            view.FollowHosts();
            BoundingBoxXYZ box = view.CropBox;
            double z = view.ViewPlaneLocalZ(box);
            List<XYZ> local = view.CropShapeFitsBox(box)
                ? view.cropShapeLocal.Select(p => new XYZ(p.X, p.Y, z)).ToList()
                : new List<XYZ> { new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z), new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z) };
            List<XYZ> model = local.Select(box.Transform.OfPoint).ToList();
            // The loop runs clockwise as the viewer sees it (along the bottom from right to left).
            XYZ turn = Enumerable.Range(0, model.Count).Aggregate(XYZ.Zero, (acc, i) => acc + model[i].CrossProduct(model[(i + 1) % model.Count]));
            if (turn.DotProduct(view.viewDirection) > 0)
                model.Reverse();
            List<Curve> curves = Enumerable.Range(0, model.Count).Select(i => (Curve)Line.CreateBound(model[i], model[(i + 1) % model.Count])).ToList();
            return new List<CurveLoop> { CurveLoop.Create(curves) };
        }

        /// <summary>
        /// Makes the loop the crop region: it must be closed and lie in a plane parallel to the view plane (it is
        /// projected onto the view plane). The crop box takes the loop's extent.
        /// </summary>
        public void SetCropShape(CurveLoop boundary)
        {
            view.Document.RequireTransaction();
            if (!CanHaveShape)
                throw new Exceptions.InvalidOperationException("The view's crop region can't have a shape.");
            if (boundary == null || boundary.NumberOfCurves() < 3 || boundary.IsOpen())
                throw new Exceptions.ArgumentException("The crop shape must be a closed loop of at least three curves.");

            List<XYZ> points = boundary.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList();
            XYZ normal = view.viewDirection.Normalize();
            double depth = points[0].DotProduct(normal);
            if (points.Any(p => Math.Abs(p.DotProduct(normal) - depth) > 1e-6))
                throw new Exceptions.ArgumentException("The crop shape is not in a plane parallel to the view plane.");

            view.FollowHosts();
            BoundingBoxXYZ box = view.CropBox;
            Transform toLocal = box.Transform.Inverse;
            List<XYZ> local = points.Select(toLocal.OfPoint).ToList();
            box.Min = new XYZ(local.Min(p => p.X), local.Min(p => p.Y), box.Min.Z);
            box.Max = new XYZ(local.Max(p => p.X), local.Max(p => p.Y), box.Max.Z);
            view.cropBox = box;
            view.cropShapeLocal = local;
            view.cropShapeBoxMin = box.Min;
            view.cropShapeBoxMax = box.Max;
        }

        /// <summary>Drops the crop shape: the crop region is the crop box's rectangle again.</summary>
        public void RemoveCropRegionShape()
        {
            view.Document.RequireTransaction();
            view.cropShapeLocal = null;
        }

        public double LeftAnnotationCropOffset
        {
            get => view.annotationCropLeft;
            set => SetAnnotationOffset(ref view.annotationCropLeft, value);
        }

        public double RightAnnotationCropOffset
        {
            get => view.annotationCropRight;
            set => SetAnnotationOffset(ref view.annotationCropRight, value);
        }

        public double TopAnnotationCropOffset
        {
            get => view.annotationCropTop;
            set => SetAnnotationOffset(ref view.annotationCropTop, value);
        }

        public double BottomAnnotationCropOffset
        {
            get => view.annotationCropBottom;
            set => SetAnnotationOffset(ref view.annotationCropBottom, value);
        }

        private void SetAnnotationOffset(ref double field, double value)
        {
            view.Document.RequireTransaction();
            if (!CanHaveAnnotationCrop)
                throw new Exceptions.InvalidOperationException("The view can't have an annotation crop.");
            if (value < 0)
                throw new Exceptions.ArgumentOutOfRangeException("The annotation crop offset can't be negative.");
            field = value;
        }
    }

    /// <summary>The crop, scope box and far clip parameters of views (VIEWER_...), shared by the kinds of view that have them.</summary>
    internal static class ViewerParameters
    {
        /// <summary>The viewer parameters the view has.</summary>
        public static IEnumerable<BuiltInParameter> Of(View view)
        {
            if (!view.HasCropRegion)
                yield break;
            yield return BuiltInParameter.VIEWER_CROP_REGION;
            yield return BuiltInParameter.VIEWER_CROP_REGION_VISIBLE;
            yield return BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP;
            if (view.CanHaveAnnotationCropRegion)
                yield return BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE;
            if (view.viewType is ViewType.Section or ViewType.Elevation or ViewType.Detail)
            {
                yield return BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR;
                yield return BuiltInParameter.VIEWER_BOUND_OFFSET_FAR;
            }
        }

        /// <summary>The binding of one viewer parameter of the view; null when the view doesn't have it.</summary>
        public static Element.ParameterBinding Binding(View view, BuiltInParameter parameter)
        {
            if (!Of(view).Contains(parameter))
                return null;
            switch (parameter)
            {
                case BuiltInParameter.VIEWER_CROP_REGION:
                    return Element.Bind("Crop View", StorageType.Integer, () => view.cropBoxActive ? 1 : 0, v => view.cropBoxActive = (int)v != 0);
                case BuiltInParameter.VIEWER_CROP_REGION_VISIBLE:
                    return Element.Bind("Crop Region Visible", StorageType.Integer, () => view.cropBoxVisible ? 1 : 0, v => view.cropBoxVisible = (int)v != 0);
                case BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE:
                    return Element.Bind("Annotation Crop", StorageType.Integer, () => view.annotationCropActive ? 1 : 0, v => view.annotationCropActive = (int)v != 0);
                case BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP:
                    return Element.Bind("Scope Box", StorageType.ElementId, () => view.scopeBoxId, v => view.ApplyScopeBox((ElementId)v));
                case BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR:
                    return Element.Bind("Far Clipping", StorageType.Integer, () => view.farClipActive ? 1 : 0, v => view.farClipActive = (int)v != 0);
                case BuiltInParameter.VIEWER_BOUND_OFFSET_FAR:
                    return Element.Bind("Far Clip Offset", StorageType.Double, () => view.farClipOffset, v =>
                    {
                        if ((double)v <= 0) throw new Exceptions.ArgumentOutOfRangeException("The far clip offset must be positive.");
                        view.farClipOffset = (double)v;
                    });
            }
            return null;
        }
    }

    /// <summary>Frames (placements) of the stand-in's elements that carry their placement in a location line.</summary>
    internal static class ViewsApiMath
    {
        /// <summary>The frame a location line stands for: its start as origin, its direction as X, Z up.</summary>
        public static Transform FrameOf(LocationCurve location)
        {
            Transform frame = Transform.Identity;
            if (location?.Curve == null)
                return frame;
            XYZ start = location.Curve.GetEndPoint(0), x = (location.Curve.GetEndPoint(1) - start).Normalize();
            frame.Origin = start;
            frame.BasisX = x;
            frame.BasisZ = XYZ.BasisZ;
            frame.BasisY = XYZ.BasisZ.CrossProduct(x);
            return frame;
        }

        /// <summary>Moves the view by the transform, as ElementTransformUtils moves a view: its crop box, origin and directions.</summary>
        public static void Move(View view, Transform delta)
        {
            BoundingBoxXYZ box = view.CropBox;
            box.Transform = delta.Multiply(box.Transform);
            view.cropBox = box;
            view.origin = delta.OfPoint(view.origin);
            view.viewDirection = delta.OfVector(view.viewDirection);
            view.upDirection = delta.OfVector(view.upDirection);
        }
    }
}
