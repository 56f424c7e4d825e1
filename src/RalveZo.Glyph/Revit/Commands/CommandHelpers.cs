/*
 * Static helpers for Glyph commands. They build sheet and view names from a naming scheme, decide
 * whether host or linked elements and points fall inside a view, and thin out rebar tag candidates
 * that sit on top of each other. For naming, GetElementSheetName resolves id strings to elements
 * in the given document or an open linked one. GetSettingString then walks the scheme units and
 * asks GetParameterFromNamingUnit for the first element that carries each parameter. Linked
 * geometry is moved into host coordinates with the link instance's total transform before it is
 * compared with host views. Many methods read RevitState.Document as the host document, so it must
 * be set before they run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ThirdParty.Revit;
using Curve=Autodesk.Revit.DB.Curve;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Parameters;
using RalveZo.Revit;

using System.Numerics;
using System.Text;
using RalveZo.Glyph.Revit.Commands.Tags.Helpers;
using Vector3 = System.Numerics.Vector3;
using Plane = Autodesk.Revit.DB.Plane;

namespace RalveZo.Glyph.Revit.Commands;

public static class CommandHelpers
{
    #region naming
    
    /// <summary>
    /// Resolves each id to an element and returns the naming-scheme string built from all of them.
    /// An id of the form "12345@Structure" is looked up in the open document whose Title equals
    /// "Structure". Any other id is looked up in doc. A malformed id or an unknown document title
    /// is logged as failed and skipped. An element that cannot be found is skipped without logging.
    /// </summary>
    public static string GetElementSheetName(Document doc, NamingScheme SheetNaming, string[] ids)
    {
        var elements = new List<Element>();

        foreach (var id in ids)
        {
            if (id.Contains("@"))
            {
                var subs = id.Split('@');
                // Ids with more than one '@' split into more than two parts and are rejected here.
                if (subs.Length != 2)
                {
                    GlyphLogger.Log(new TaskLog{Status = Status.failed,Notes = $"Invalid format for id '{id}'. Expected format 'elementId@documentTitle'."});
                    continue;
                }

                // Linked documents are searched among every document open in the application of
                // RevitState.Document, not the application of doc.
                var openDocuments = RevitState.Document.Application.Documents;
                var linkedDocument = openDocuments.OfType<Document>()
                    .FirstOrDefault(x => x.Title.Equals(subs.ElementAt(1)));
                
                if (linkedDocument == null)
                {
                    GlyphLogger.Log(new TaskLog{Status = Status.failed,Notes = $"Document selected is invalid."});
                    continue;
                }

                var element = linkedDocument.GetElement(subs.FirstOrDefault());
                if (element is null)
                {
                    continue;
                }
                elements.Add(element);
            }
            else
            {
                var element = doc.GetElement(id);
                if (element is null)
                {
                    continue;
                }
                elements.Add(element);
            }
        }
        // If no id resolved, the array is empty. Any parameter unit in the scheme then finds no
        // parameter, and GetSettingString throws.
        var docElements = elements.Any() ? elements.ToArray() : Array.Empty<Element>();
       
        var name = new StringBuilder();
        name.Append(GetSettingString(SheetNaming, docElements));
        return name.ToString();
    }
    
    /// <summary>
    /// Concatenates unit values in scheme order. A parameter unit takes the value from the first
    /// element that has the parameter, with prohibited view and sheet name characters replaced by
    /// '-'. A user unit takes its literal value. When UseSeparators is false, a space follows each
    /// unit and the final one is trimmed, so units "A" and "B" give "A B". When it is true, values
    /// are joined directly here. AllCaps uppercases the whole result.
    /// </summary>
    public static string GetSettingString(NamingScheme ns, params Element[] elements)
    {
        IList<string> schemeItems = new List<string>();
        foreach (var unit in ns.GetNamingSchemeUnits())
        {
            // A unit of any other type leaves this empty, so it adds an empty item (plus a space
            // when separators are off).
            var tempName = "";
            switch (unit)
            {
                case ParameterNamingUnit parameterNamingUnit:
                {
                    var param = GetParameterFromNamingUnit(parameterNamingUnit, elements);
                    if (param == null)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            Notes = $"Could not find parameter '{parameterNamingUnit.ParameterName}' for naming view.",
                            ElementAction = ElementAction.supplied,
                            Status = Status.failed
                        });
                        // The log uses only the parameter name, while the exception text carries
                        // both the id and the name.
                        throw new GlyphException($"Could not find parameter '{parameterNamingUnit.ParameterId}' '{parameterNamingUnit.ParameterName}' for naming view.");
                    }

                    tempName = param.ParameterToString();
                    if (tempName == null)
                    {
                        // continue skips the rest of the loop body, so a parameter whose string is
                        // null adds neither a value nor its trailing space.
                        continue;
                    }

                    tempName = new string(tempName.Select(c => NamingSchemeUtil.ProhibitedViewAndSheetNameCharacters.Contains(c) ? '-' : c).ToArray());
                    break;
                }
                case UserNamingUnit userNamingUnit:
                    tempName = userNamingUnit.Value;
                    break;
            }

            schemeItems.Add(tempName);
            
            if(!ns.UseSeparators)
                schemeItems.Add(" ");
        }

        // Only the last item is removed. This is the trailing space whenever at least one unit was
        // added.
        if(!ns.UseSeparators && schemeItems.Count > 0)
            schemeItems.RemoveAt(schemeItems.Count - 1);
        
        return ns.AllCaps ? string.Concat(schemeItems).ToUpper() : string.Concat(schemeItems);
    }
    
    #endregion

    #region dimension
    
    /// <summary>
    /// Keeps those linkedElements that a collector, scoped to the view and to a link instance,
    /// finds in categoryId. Each kept element is paired with its link instance. Elements are
    /// grouped by document title, and every link instance matching that title is searched. An
    /// element that shows through two instances of the same link is therefore returned twice. If
    /// viewId is not a View in the host, every element is returned unpaired and unfiltered.
    /// </summary>
    public static List<ModelElement> GetLinkedElementsVisibleInView(ElementId viewId, ElementId categoryId, List<Element> linkedElements)
    {
        var returnModelElements = new List<ModelElement>();
        
        var linkedElementsByDocument = linkedElements.GroupBy(x => x.Document.Title);
        
        var view = RevitState.Document.GetElement(viewId) as View;
        if (view == null)
        {
            return linkedElements.Select(x => new ModelElement(x)).ToList();    
        }
        
        foreach (var currentGroup in linkedElementsByDocument)
        {
            var existingElements = currentGroup.ToList();
            var relevantLinks = LinkUtil.GetLinkInstancesFromString(RevitState.Document, currentGroup.Key);
            
            foreach (var link in relevantLinks)
            {
                var elementsInCurrentLink = new FilteredElementCollector(RevitState.Document, viewId, link.Id)
                    .OfCategoryId(categoryId)
                    .WhereElementIsNotElementType()
                    .WhereElementIsViewIndependent()
                    .ToList();

                foreach (var el in elementsInCurrentLink)
                {
                    // Collector results are matched to the supplied elements by UniqueId rather
                    // than by object reference.
                    if (existingElements.Any(x => x.UniqueId.Equals(el.UniqueId)))
                    {
                        returnModelElements.Add(new ModelElement(link, el));
                    }
                }
            }
        }
        return returnModelElements;
    }
    
    /// <summary>
    /// Returns the element's view bounding box. For a linked element, both corners are moved into
    /// host coordinates and then re-sorted per axis, because the link transform can swap which
    /// corner is lower. Example: with a link rotated 180° about Z, the corners (0,0,0) and (10,5,3)
    /// map to (0,0,0) and (-10,-5,3), giving Min (-10,-5,0) and Max (0,0,3). The box spans only
    /// those two transformed corners, and the same box object is changed and returned.
    /// </summary>
    public static BoundingBoxXYZ? GetLinkedElementBoundingBox(Element el, View view, bool isLinkedElement, string linkedNameAndId)
    {
        var bb = el.get_BoundingBox(view);
        if (bb == null)
        {
            return null;
        }

        if (isLinkedElement)
        {
            var min = TransformPointToCurrentDocumentCoordinates(bb.Min, view.Document, linkedNameAndId);
            var max = TransformPointToCurrentDocumentCoordinates(bb.Max, view.Document, linkedNameAndId);

            bb.Min = new XYZ(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
            bb.Max = new XYZ(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));

            return bb;
        }
        else
        {
            return bb;
        }
    }

    /// <summary>
    /// Returns null for anything that is not a Room. A host room returns its own level. For a
    /// linked room, the method tries three host levels in turn: a level with exactly the same name,
    /// then the first level whose name contains that name, then a level whose ProjectElevation
    /// equals the transformed elevation.
    /// </summary>
    public static Level? GetLevelOfRoom(ModelElement modelElement)
    {
        var element = modelElement.Element;
        if (element is not Room room)
        {
            return null;
        }

        
        if(modelElement.IsLinkedElement)
        {
            var allLevels = new FilteredElementCollector(RevitState.Document)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Levels))
                .ToElements()
                .OfType<Level>()
                .ToList();

            // Example: a linked level "L2" matches a host "L2" first. Without one, it matches the
            // first host level whose name contains "L2", such as "Level L2".
            var hostLevel = allLevels.FirstOrDefault(l => l.Name.Equals(room.Level.Name)) ?? allLevels.FirstOrDefault(l => l.Name.Contains(room.Level.Name));
            if (hostLevel != null)
            {
                return hostLevel;
            }
            
            var roomElevation = room.Level.ProjectElevation;
            // The link instance string is built as "<link document title>@<link instance id>", the
            // form LinkUtil resolves. Only the Z of the transformed point is used below.
            var elevationTransformed = TransformPointToCurrentDocumentCoordinates(new XYZ(0, 0, roomElevation), RevitState.Document, $"{modelElement.RevitLinkInstance.GetLinkDocument().Title}@{modelElement.RevitLinkInstance.Id}");
            // Equals compares the two doubles exactly, so the elevations must match without any
            // tolerance.
            var hostLevelElevation = allLevels.FirstOrDefault(x => x.ProjectElevation.Equals(elevationTransformed.Z));
            
            if (hostLevelElevation != null)
            {
                return hostLevelElevation;
            }
            
            return null;
        }
        
        return room.Level;
    }
    
    /// <summary>
    /// Extension method. When the string does not resolve to a link instance in document, the point
    /// is returned unchanged, so host points pass through untouched.
    /// </summary>
    public static XYZ TransformPointToCurrentDocumentCoordinates(this XYZ point, Document document, string linkedNameAndId)
    {
        var revitLinkInstance = LinkUtil.GetLinkInstanceFromString(document, linkedNameAndId);
        if (revitLinkInstance == null)
        {
            return point;
        }
        
        // Get the transform for the link
        Transform transform = revitLinkInstance.GetTotalTransform();

        // Transform the point
        return transform.OfPoint(point);
    }

    /// <summary>
    /// A null link instance returns the curve as given. Otherwise CreateTransformed returns a new
    /// curve in host coordinates.
    /// </summary>
    public static Curve TransformCurveToCurrentDocumentCoordinates(RevitLinkInstance revitLinkInstance, Curve curve)
    {
        if (revitLinkInstance == null)
        {
            return curve;
        }
        
        // Get the transform for the link
        Transform transform = revitLinkInstance.GetTotalTransform();
        
        // Transform the curve
        return curve.CreateTransformed(transform);
    }
    
    /// <summary>
    /// A linked grid returns its model curve moved into host coordinates. A host grid returns the
    /// first view-specific curve, which can be null if the view has none. Only host grids therefore
    /// reflect extents adjusted in the view.
    /// </summary>
    public static Curve? GetGridCurveBasedOnModelElement(ModelElement modelElement, View view)
    {
        if (modelElement.Element is not Autodesk.Revit.DB.Grid grid)
        {
            return null;
        }

        if (modelElement.IsLinkedElement)
        {
            return TransformCurveToCurrentDocumentCoordinates(modelElement.RevitLinkInstance, grid.Curve);
        }
        else
        {
            return grid.GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault();
        }
    }
    
    /// <summary>
    /// Extension method with the same rule as for grids: a linked edge is transformed by its link
    /// instance, and a host edge is returned as its own curve.
    /// </summary>
    public static Curve? GetEdgeCurveBasedOnModelElement(this ModelElement modelElement, Edge edge)
    {
        if (modelElement.IsLinkedElement)
        {
            return TransformCurveToCurrentDocumentCoordinates(modelElement.RevitLinkInstance, edge.AsCurve());
        }
        else
        {
            return edge.AsCurve();
        }
    }

    /// <summary>
    /// There are three cases. For a ViewPlan whose UpDirection is not vertical, the view bounding
    /// box is used. Other views first need a crop shape and take their plane from its first loop.
    /// With the crop active, the point is projected onto that plane and tested against each crop
    /// loop. With the crop off, the point must be on the visible side of the plane and within the
    /// far clip depth when far clipping is active.
    /// </summary>
    public static bool IsPointInsideView(View view, Autodesk.Revit.DB.BoundingBoxXYZ viewBoundingBoxXyz, XYZ testPoint)
    {
        // plan view
        if (!view.UpDirection.IsParallel(XYZ.BasisZ) && view is ViewPlan)
        {
            var viewRange = view.get_Parameter(BuiltInParameter.VIEW_RANGE_DEPTH_LIMIT).AsInteger();

            // With VIEW_RANGE_DEPTH_LIMIT at 0, only Z is tested: from Min.Z up to 0.5 internal
            // units above Max.Z. X and Y are ignored.
            if (viewRange == 0)
            {
                if (testPoint.Z >= viewBoundingBoxXyz.Min.Z && testPoint.Z <= viewBoundingBoxXyz.Max.Z + 0.5)
                {
                    return true;
                }

                return false;
            }

            if (!BoundingBoxUtil.Contains(viewBoundingBoxXyz, testPoint))
            {
                return false;
            }

            return true;
        }

        var cropShapeManager = view.GetCropRegionShapeManager();
        // No crop shape means false before any other test.
        var viewCurveLoop = cropShapeManager.GetCropShape().FirstOrDefault();
        if (viewCurveLoop == null)
        {
            return false;
        }

        var viewPlane = viewCurveLoop.GetPlane();

        if (view.CropBoxActive)
        {
            var point2 = viewPlane.ProjectOnto(testPoint);
            var cropRegions = cropShapeManager.GetCropShape();
            if (cropRegions != null && cropRegions.Any())
            {
                foreach (var cropBoxRegion in cropRegions)
                {
                    if (IsPointInsideCurveLoop(point2, cropBoxRegion))
                    {
                        return true;
                    }
                }

                return false;
            }

            if (BoundingBoxUtil.Contains(viewBoundingBoxXyz, point2))
            {
                return true;
            }

            return false;
        }

        var viewRangeSetting = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR).AsInteger();
        var projectedPoint = viewPlane.ProjectOnto(testPoint);
            
        // The target keeps only the test point's X and Y (Z is set to 0). It is tested against the
        // full projected point, with the negated ViewDirection as the plane normal.
        var isVisible = IsPointVisibleInView(new Vector3((float) testPoint.X, (float) testPoint.Y, 0), new Vector3((float) projectedPoint.X, (float) projectedPoint.Y, (float) projectedPoint.Z), new Vector3((float) view.ViewDirection.Negate().X, (float) view.ViewDirection.Negate().Y, (float) view.ViewDirection.Negate().Z));
        if (isVisible)
        {
            if (viewRangeSetting == 0)
            {
                return true;
            }

            var viewRangeDepth = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).AsDouble();
            // The distance from the point to its projection is its depth behind the view plane,
            // which is compared with the far clip offset.
            var distanceFromPlaneToTestPoint = projectedPoint.DistanceTo(testPoint);

            if (distanceFromPlaneToTestPoint <= viewRangeDepth)
            {
                return true;
            }
            return false;
        }

        return false;
    }

    /// <summary>
    /// Tests the point against the axis-aligned box of the loop's curve start points, with 1e-6
    /// slack on each axis, not against the exact outline. An L-shaped crop therefore counts its
    /// notch as inside. Any exception gives false.
    /// </summary>
    private static bool IsPointInsideCurveLoop(XYZ point, CurveLoop curveLoop) 
    {
        if (curveLoop == null)
        {
            return false;
        }
        try
        {
            var relevantBoundingBox = BoundingBoxUtil.CreateBoundingBoxFromPoints(curveLoop.Select(c => c.GetEndPoint(0)).ToList());
            bool isXInBounds = point.X >= relevantBoundingBox.Min.X - 0.000001 && point.X <= relevantBoundingBox.Max.X + 0.000001;
            bool isYInBounds = point.Y >= relevantBoundingBox.Min.Y - 0.000001 && point.Y <= relevantBoundingBox.Max.Y + 0.000001;
            bool isZInBounds = point.Z >= relevantBoundingBox.Min.Z - 0.000001 && point.Z <= relevantBoundingBox.Max.Z + 0.000001;
            return isXInBounds && isYInBounds && isZInBounds;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Plan views pass when Z lies between the bottom clip elevation and the cut plane elevation;
    /// each is the level's ProjectElevation plus its offset, and a missing level counts as 0.
    /// Example: a cut level at 10 with offset 4 gives 14, and a bottom level at 10 with offset 0
    /// gives 10. So Z=12 passes and Z=15 fails. Other views use the signed distance along
    /// viewDirection.
    /// </summary>
    public static bool IsPointInsideView(View view, Plane viewPlane, XYZ viewDirection, XYZ testPoint)
    {
        const double farClipTolerance = 1e-6;

        // Normalizing makes the dot product below a true distance. It is positive when the point
        // lies on the side viewDirection points to.
        viewDirection = viewDirection.Normalize();

        XYZ projectedPoint = viewPlane.ProjectOnto(testPoint);
        XYZ pointToProjectedVector = testPoint - projectedPoint;

        double distanceAlongNormal = pointToProjectedVector.DotProduct(viewDirection);
        if (!view.UpDirection.IsParallel(XYZ.BasisZ) && view is ViewPlan viewPlan)
        {
            var planViewRange = viewPlan.GetViewRange();
            var cutOffset = planViewRange.GetOffset(PlanViewPlane.CutPlane) + ((view.Document.GetElement(planViewRange.GetLevelId(PlanViewPlane.CutPlane)) as Level)?.ProjectElevation ?? 0.0);
            var bottomOffset = planViewRange.GetOffset(PlanViewPlane.BottomClipPlane) + ((view.Document.GetElement(planViewRange.GetLevelId(PlanViewPlane.BottomClipPlane)) as Level)?.ProjectElevation ?? 0.0);

            var pointOfInterest = testPoint.Z;

            if (pointOfInterest < bottomOffset || pointOfInterest > cutOffset)
            {
                return false;
            }
            return true;
        }
        else if (view.CropBoxActive)
        {
            // With the crop active, the point fails only if it lies more than 1e-6 on the positive
            // side of the plane.
            if (distanceAlongNormal > farClipTolerance)
            {
                return false;
            }
            return true;
        }
        else
        {
            // With the crop off, a point on or behind the plane passes when far clipping is off,
            // or when its distance to the plane is within the far clip offset.
            var farClipInactive = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR).AsInteger() == 0;

            if (distanceAlongNormal <= farClipTolerance)
            {
                return farClipInactive || projectedPoint.DistanceTo(testPoint) <= view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).AsDouble();
            }

            return false;
        }
    }

    /// <summary>
    /// Returns true when the target lies on the side the normal points to, or on the plane itself
    /// (dot ≥ 0). Example: with the plane point at the origin and normal (0,0,1), the target
    /// (0,0,-2) gives dot -2 and returns false.
    /// </summary>
    public static bool IsPointVisibleInView(Vector3 targetPoint, Vector3 planePoint, Vector3 planeNormal)
    {
        var targetVector = targetPoint - planePoint;
        double dotProduct = Vector3.Dot(planeNormal, targetVector);
        if (dotProduct > 0)
        {
            return true; // Target is on the positive side of the plane
        }
        else if (dotProduct < 0)
        {
            return false; // Target is on the negative side of the plane
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Extension method. For a ViewSection with an active crop and a vertical UpDirection, it
    /// builds the box from the crop loops' start points. When there is exactly one loop and the far
    /// clip is active, Max is pushed the far clip distance along the negated ViewDirection. Views
    /// with a vertical UpDirection otherwise return the view's own box. Plan views keep that box's
    /// X and Y but take Z from the bottom clip and cut plane elevations.
    /// </summary>
    public static BoundingBoxXYZ? GetViewBoundingBox(this View view)
    {
        if (view.CropBoxActive && view.UpDirection.IsParallel(XYZ.BasisZ) && view is ViewSection viewSection)
        {
            var cropShapeManager = view.GetCropRegionShapeManager();
            var cropRegionShape = cropShapeManager.GetCropShape().ToList();
            if (cropRegionShape == null || !cropRegionShape.Any())
            {
                return null;
            }
            var boundingBox = BoundingBoxUtil.CreateBoundingBoxFromPoints(cropRegionShape.SelectMany(x => x).Select(e => e.GetEndPoint(0)).ToList());
            // With several crop loops, the box is not extended by depth.
            if (cropRegionShape.Count() == 1)
            {
                var viewRange = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR).AsInteger();
                if (viewRange != 0)
                {
                    var farClip = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).AsDouble();
                    boundingBox.Max = boundingBox.Max.MovePointByVectorAndDistance(view.ViewDirection.Negate(), farClip);
                }
            }
            return boundingBox;
        }
        var bb = view.get_BoundingBox(null);
        if (view.UpDirection.IsParallel(XYZ.BasisZ))
        {
            return bb;
        }

        if (!view.UpDirection.IsParallel(XYZ.BasisZ) && view is ViewPlan viewPlan)
        {
            var viewRange = viewPlan.GetViewRange();
            var topOffset = 0.0;
            var topLevelId = viewRange.GetLevelId(PlanViewPlane.CutPlane);
            switch (topLevelId)
            {
                case not null when view.Document.GetElement(topLevelId) is Level level:
                    topOffset = level.ProjectElevation;
                    break;
            }

            // Example: a cut plane on a level at 0 with offset 4 gives a top of 4. A bottom clip
            // at offset 0 on the same level gives a Z range of 0 to 4.
            topOffset += viewRange.GetOffset(PlanViewPlane.CutPlane);

            var bottomOffset = 0.0;
            var bottomLevelId = viewRange.GetLevelId(PlanViewPlane.BottomClipPlane);
            switch (bottomLevelId)
            {
                case not null when view.Document.GetElement(bottomLevelId) is Level level:
                    bottomOffset = level.ProjectElevation;
                    break;
            }

            bottomOffset += viewRange.GetOffset(PlanViewPlane.BottomClipPlane);

            bb.Max = new XYZ(bb.Max.X, bb.Max.Y, topOffset);
            bb.Min = new XYZ(bb.Min.X, bb.Min.Y, bottomOffset);

            return bb;
        }

        // This is reached by non-plan views whose UpDirection is not vertical; they return the
        // view box unchanged.
        return bb;
    }
    #endregion

    #region private
    /// <summary>
    /// Returns the parameter from the first element, in the given order, that has ParameterId. It
    /// returns null when no element has it or when the array is empty.
    /// </summary>
    private static Parameter? GetParameterFromNamingUnit(ParameterNamingUnit parameterNamingUnit, params Element[] elements)
    {
        var doc = elements.FirstOrDefault()?.Document;
        var q = new Queue<Element>(elements);
        Parameter? param = null;
        while (param == null && q.Count > 0)
        {
            var element = q.Dequeue();
            param = element.GetParameterById(parameterNamingUnit.ParameterId);
        }

        return param;
    }
    #endregion
    
    /// <summary>
    /// In plan views, rebar is bucketed by its bounding box center snapped to a 0.55 grid in X and
    /// Y, and the element with the highest Max.Z in each bucket is kept. Example: centers at X 1.0
    /// and 1.2 both round to 2 steps, giving 1.1, so they share a bucket. Other views with a
    /// vertical UpDirection bucket by center Z instead. Elements without a model bounding box are
    /// dropped. Any other view returns an empty list.
    /// </summary>
    public static List<TagElement> FilterOutStackedRebarElements(View view, List<TagElement> rebarElements)
    {
        var filteredRebarInstances = new List<TagElement>();
        // The ViewPlan check comes first, so every plan view uses the X/Y grouping whatever its
        // UpDirection.
        if (view is ViewPlan)
        {
            double MARGIN = 0.55;

            var groupedByLocation = new Dictionary<(double, double), List<TagElement>>();

            foreach (var rebar in rebarElements)
            {
                var bb = rebar.ElementBeingTagged.get_BoundingBox(null);
                if (bb == null)
                    continue;

                var center = (bb.Min + bb.Max) / 2;
                double roundedX = Math.Round(center.X / MARGIN) * MARGIN;
                double roundedY = Math.Round(center.Y / MARGIN) * MARGIN;

                var key = (roundedX, roundedY);
                if (!groupedByLocation.ContainsKey(key))
                    groupedByLocation[key] = new List<TagElement>();

                groupedByLocation[key].Add(rebar);
            }
            foreach (var group in groupedByLocation.Values)
            {
                if (group.Count > 1)
                {
                    // The ! relies on the box having been non-null when this element was bucketed
                    // above.
                    var topRebar = group.OrderByDescending(rebar => rebar.ElementBeingTagged.get_BoundingBox(null)!.Max.Z).First();
                    filteredRebarInstances.Add(topRebar);
                }
                else
                {
                    filteredRebarInstances.Add(group.FirstOrDefault());
                }
            }
            return filteredRebarInstances;
        }

        if (view.UpDirection.IsParallel(XYZ.BasisZ))
        {
            // Group rebar instances by their Z value (floating-point imprecision)
            double MARGIN = 0.55;
            var groupedByLocation = new Dictionary<double, List<TagElement>>();

            foreach (var rebar in rebarElements)
            {
                var bb = rebar.ElementBeingTagged.get_BoundingBox(null);
                if (bb == null)
                    continue;

                var center = (bb.Min + bb.Max) / 2;
                // Round to the nearest margin
                double roundedZ = Math.Round(center.Z / MARGIN) * MARGIN;

                var key = roundedZ;
                if (!groupedByLocation.ContainsKey(key))
                    groupedByLocation[key] = new List<TagElement>();

                groupedByLocation[key].Add(rebar);
            }

            foreach (var group in groupedByLocation.Values)
            {
                // In vertical views, each Z bucket keeps whichever element was added to it first,
                // which follows input order.
                filteredRebarInstances.Add(group.FirstOrDefault());
            }
            return filteredRebarInstances;
        }

        // This is reached only by views that are neither ViewPlan nor vertical, so the result is
        // empty.
        return filteredRebarInstances;
    }
}
