/*
 * Builds Revit views and their markers around rooms, levels, single elements and scope boxes:
 * cropped room plans and callouts, section-boxed 3D views, elevation markers with four elevations,
 * and pairs of sections. Most creators open their own Transaction only when the document is not
 * already modifiable, and commit only if they started it. This lets them run inside a caller's
 * transaction or on their own. Room plans and callouts get a boundary loop from room geometry and
 * may rotate the view to match it. The scope-box methods flatten the box's edges into a plan loop,
 * extrude it into a solid, and use its vertical faces to place elevation markers or to size
 * sections. The section helpers at the end turn a center point, view direction and extents into
 * the local box that ViewSection.CreateSection expects.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Enums.Revit;
using RalveZo.Common.Math;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using ThirdParty.Revit;

namespace RalveZo.Revit.Views
{
    public static class ViewCreation
    {
        /// <summary>
        /// Overload that casts the looked-up element straight to Room, so an element of another
        /// kind raises InvalidCastException.
        /// </summary>
        public static ViewPlan CreateRoomPlan(Document doc, ElementId roomId, ElementId planViewTypeId, double cropOffset, bool rotate)
        {
            var room = (Room)doc.GetElement(roomId);
            return CreateRoomPlan(doc, room, planViewTypeId, cropOffset, rotate);
        }

        /// <summary>
        /// Creates a floor plan on the room's level, optionally rotates it to the room's outer
        /// boundary, and crops it to that boundary grown by cropOffset.
        /// </summary>
        public static ViewPlan CreateRoomPlan(Document doc, Room room, ElementId planViewTypeId, double cropOffset, bool rotate)
        {
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                var baseLevel = room.LevelId;
                // Reuses a caller's open transaction when there is one; otherwise starts one here
                // and commits it on every return path below.
                if (!doc.IsModifiable) trans.Start("Create Room Views");
                var boundaryLoop = RoomUtil.GetRoomOuterBoundary(room, cropOffset);
                var roomPlanView = ViewPlan.Create(doc, planViewTypeId, baseLevel);
                // A room with no outer boundary still yields a plan view, left uncropped and
                // unrotated.
                if (boundaryLoop == null)
                {
                    if (trans.HasStarted()) trans.Commit();
                    return roomPlanView;
                }
                if (rotate)
                {
                    // The angle is rounded to four decimals before it is compared. Rotation is
                    // skipped when it is zero or equals the value Angle2Rads(90) returns.
                    var angle = System.Math.Round(ViewUtil.FindAngleToRotate(boundaryLoop), 4);
                    if (angle != RalveZo.Common.Math.Math.Angle2Rads(90) && angle != 0) ViewUtil.RotateView(roomPlanView, angle);
                }
                // Cropping runs after any rotation, so the crop follows the boundary loop in the
                // rotated view.
                ViewCropUtil.CropViewToCurveLoop(roomPlanView, boundaryLoop);
                if (trans.HasStarted()) trans.Commit();
                return roomPlanView;
            }
        }

        /// <summary>
        /// Room-named wrapper; rooms get the same padded-bounding-box 3D view as any other element.
        /// </summary>
        public static View3D CreateRoom3DView(Room r, ElementId threeDViewType, double cropOffset)
        {
            return CreateElement3DView(r, threeDViewType, cropOffset);
        }

        /// <summary>
        /// Makes an isometric 3D view whose section box is the element's model bounding box, padded
        /// by cropOffset on every side. It opens no transaction of its own, so the caller must
        /// already have one open.
        /// </summary>
        public static View3D CreateElement3DView(Element r, ElementId threeDViewType, double cropOffset)
        {
            var doc = r.Document;
            View3D view = View3D.CreateIsometric(doc, threeDViewType);
            var boundingBox = r.get_BoundingBox(null);
            // Each padding vector is a basis axis of the box's own transform scaled by cropOffset,
            // so the padding follows the box orientation. With an identity transform and
            // cropOffset 1, a box from (0,0,0) to (10,10,10) becomes (-1,-1,-1) to (11,11,11).
            var cropOffsetX = boundingBox.Transform.BasisX * cropOffset;
            var cropOffsetY = boundingBox.Transform.BasisY * cropOffset;
            var cropOffsetZ = boundingBox.Transform.BasisZ * cropOffset;

            boundingBox.Max += cropOffsetX + cropOffsetY + cropOffsetZ;
            boundingBox.Min -= cropOffsetX + cropOffsetY + cropOffsetZ;

            view.SetSectionBox(boundingBox);
            return view;
        }

        /// <summary>
        /// The string is passed to Document.GetElement, which resolves it as the view type's
        /// UniqueId.
        /// </summary>
        public static View3D CreateElement3DView(Document doc, Element r, string threeDViewType, double cropOffset)
        {
            var elem = doc.GetElement(threeDViewType);
            return CreateElement3DView(r, elem.Id, cropOffset);
        }

        /// <summary>
        /// Places one elevation marker at the room's centroid and creates its four elevations named
        /// North, West, South and East. It rotates the marker by rotate radians and then crops each
        /// elevation by the chosen height rule. The views go out through elevationViews and their
        /// ids are returned. scale is the marker's view scale.
        /// </summary>
        public static IEnumerable<ElementId> CreateRoomElevationsCardinal(ViewPlan roomPlan, Room r, double rotate, RoomElevationHeight elevationCrop, ElementId elevationViewTypeId, out IList<ViewSection> elevationViews, int scale = 48)
        {
            var doc = roomPlan.Document;
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                elevationViews = new List<ViewSection>();

                //UVT imports can have multiple solids which throw off the ComputeCentroid() method so grabbed the one with the largest volume in the import
                var firstClosedShellSolid = (r.ClosedShell.Any() && r.ClosedShell.Count() > 1 ) ? r.ClosedShell.OrderBy(geo => ((Solid)geo).Volume).Last() as Solid : r.ClosedShell.FirstOrDefault() as Solid;

                // The centroid comes from the chosen shell solid, and only its X and Y are kept;
                // the marker sits at the room level's project elevation.
                var roomCenter = firstClosedShellSolid.ComputeCentroid();
                var newElevationOrigin = new XYZ(roomCenter.X, roomCenter.Y, r.Level.ProjectElevation);
                IList<ElementId> elevationViewIds = new List<ElementId>();
                // The transaction starts before the type check, so it exists whether or not any
                // marker is made.
                if (!doc.IsModifiable) trans.Start("Create Elevation Views");
                // A null elevation type creates nothing and returns an empty id list, with
                // elevationViews left empty.
                if (elevationViewTypeId != null)
                {
                    var elevationMarker = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, newElevationOrigin, scale);
                    string roomName = r.Name;
                    string roomNumber = r.Number;
                    // Marker slots 0 to 3 are filled in order and named North, West, South, East,
                    // so the names depend on the marker's unrotated slot directions.
                    ViewSection elev0 = elevationMarker.CreateElevation(doc, roomPlan.Id, 0);
                    elev0.Name = roomNumber + " - " + roomName + " - North";
                    ViewSection elev1 = elevationMarker.CreateElevation(doc, roomPlan.Id, 1);
                    elev1.Name = roomNumber + " - " + roomName + " - West";
                    ViewSection elev2 = elevationMarker.CreateElevation(doc, roomPlan.Id, 2);
                    elev2.Name = roomNumber + " - " + roomName + " - South";
                    ViewSection elev3 = elevationMarker.CreateElevation(doc, roomPlan.Id, 3);
                    elev3.Name = roomNumber + " - " + roomName + " - East";

                    elevationViews.Add(elev0);
                    elevationViews.Add(elev1);
                    elevationViews.Add(elev2);
                    elevationViews.Add(elev3);

                    elevationViewIds.Add(elev0.Id);
                    elevationViewIds.Add(elev1.Id);
                    elevationViewIds.Add(elev2.Id);
                    elevationViewIds.Add(elev3.Id);

                    // The marker turns about a vertical axis through its own origin, so it changes
                    // direction without moving.
                    var axisLine = Line.CreateBound(newElevationOrigin, newElevationOrigin + XYZ.BasisZ);
                    // A rotation between 3 and 3.3 radians (about a half turn) is applied as two
                    // equal turns. For example, 3.14 becomes two turns of 1.57, so the total is
                    // still 3.14. Any other value is applied once by the call below.
                    if (rotate > 3 && rotate < 3.3)
                    {
                        rotate /= 2;
                        ElementTransformUtils.RotateElement(doc, elevationMarker.Id, axisLine, rotate);
                    }
                    ElementTransformUtils.RotateElement(doc, elevationMarker.Id, axisLine, rotate);
                    // Marker creation and rotation are committed here, before the crop rules below
                    // run.
                    if (trans.HasStarted()) trans.Commit();

                    // Chooses how far up each elevation's crop reaches: room height, the floor or
                    // roof above, or the top of the wall. Any other enum value falls back to room
                    // height. The room is passed as object and cast back to Room inside each
                    // lambda.
                    Func<ViewSection, object, ViewSection> cropFunc = null;
                    switch (elevationCrop)
                    {
                        case RoomElevationHeight.RoomHeight:
                            cropFunc = (section, room) =>
                            {
                                return ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(section, room as Room);
                            };
                            break;
                        case RoomElevationHeight.RoofAbove:
                            cropFunc = (section, room) =>
                            {
                                return ViewCropUtil.AdjustElevationCropBoundaryToFloorRoofAbove(section, room as Room);
                            };
                            break;
                        case RoomElevationHeight.TopOfWall:
                            cropFunc = (section, room) =>
                            {
                                return ViewCropUtil.AdjustElevationCropBoundaryToTopOfWall(section, room as Room);
                            };
                            break;
                        default:
                            cropFunc = (section, room) =>
                            {
                                return ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(section, room as Room);
                            };
                            break;
                    }
                    // Every elevation gets the same rule; the ViewSection each crop call returns
                    // is not used.
                    foreach (ViewSection viewSection in elevationViews)
                    {
                        cropFunc(viewSection, r);
                    }
                }
                return elevationViewIds;

            }
        }

        /// <summary>
        /// Creates a plan callout in parentview around the room's finish-face boundary, padded by 1
        /// unit in X and Y and rotated like the room plan. It returns null when the room has no
        /// boundary segments.
        /// </summary>
        public static View CreateRoomPlanAsCallout(Document doc, Room room, View parentview, ElementId planViewTypeId, double cropOffset)
        {
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                XYZ min = null;
                XYZ max = null;
                CurveLoop boundaryLoop = null;
                if (!doc.IsModifiable) trans.Start("Create Room Views");
                var boundaryOptions = new SpatialElementBoundaryOptions()
                {
                    SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
                    StoreFreeBoundaryFaces = true
                };

                // Boundaries are measured at finish faces, and the first loop returned is used as
                // the outline.
                var boundarySegments = room.GetBoundarySegments(boundaryOptions);
                if (boundarySegments != null && boundarySegments.Count > 0)
                {
                    //Create Free Form Rectangle from Segments
                    var boundarySegment = boundarySegments.ElementAt(0).ToList();
                    var curveList = new List<Curve>();
                    foreach (var segment in boundarySegment)
                    {
                        curveList.Add(segment.GetCurve());
                    }
                    boundaryLoop = CurveUtil.JoinAdjacentLinesInCurves(curveList);
                    // The extents come from each curve's start point only. The joined loop is
                    // closed, so every vertex is the start of some curve.
                    var xMin = boundaryLoop.Cast<Curve>().Select(x => x.GetEndPoint(0).X).Min();
                    var yMin = boundaryLoop.Cast<Curve>().Select(x => x.GetEndPoint(0).Y).Min();
                    var xMax = boundaryLoop.Cast<Curve>().Select(x => x.GetEndPoint(0).X).Max();
                    var yMax = boundaryLoop.Cast<Curve>().Select(x => x.GetEndPoint(0).Y).Max();

                    // Both corners take the Z of the first curve's start point, so the rectangle
                    // lies flat at the boundary's height.
                    min = new XYZ(xMin, yMin, boundaryLoop.Cast<Curve>().FirstOrDefault().GetEndPoint(0).Z);
                    max = new XYZ(xMax, yMax, boundaryLoop.Cast<Curve>().FirstOrDefault().GetEndPoint(0).Z);

                    // Adds 1 unit in X and Y to each corner. Start points spanning X 0 to 20 give
                    // a callout from -1 to 21.
                    min = min + XYZ.BasisX.Negate() + XYZ.BasisY.Negate();
                    max = max + XYZ.BasisX + XYZ.BasisY;

                    // From here on the outline is an axis-aligned rectangle through the padded
                    // corners, and it is also the loop used for the rotation angle below.
                    boundaryLoop = CurveUtil.CreateRectangleCurveLoopByCornerPoints(min, max);

                }
                // A room without a boundary (not placed or not enclosed) gives no callout
                if (boundaryLoop == null) return null;
                // The callout is sized by the min and max corners, not by the rectangle loop.
                var roomPlanCallout = ViewSection.CreateCallout(doc, parentview.Id, planViewTypeId, min, max);
                var angle = System.Math.Round(ViewUtil.FindAngleToRotate(boundaryLoop), 4);
                if (angle != RalveZo.Common.Math.Math.Angle2Rads(90) && angle != 0) ViewUtil.RotateView(roomPlanCallout, angle);
                if (trans.HasStarted()) trans.Commit();
                return roomPlanCallout;
            }
        }

        /// <summary>
        /// Creates a plan on the given level and assigns the scope box to it, so the scope box
        /// controls the crop.
        /// </summary>
        public static ViewPlan CreatePlanByScopeBox(Document doc, ElementId scopeBoxId, ElementId levelId, ElementId planViewTypeId)
        {
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                if (!doc.IsModifiable) trans.Start("Create Scope Box Views");

                var scopeBoxPlan = ViewPlan.Create(doc, planViewTypeId, levelId);
                ViewCropUtil.SetViewScopeBox(scopeBoxPlan, scopeBoxId);
                if (trans.HasStarted()) trans.Commit();
                return scopeBoxPlan;
            }

        }

        /// <summary>
        /// String overload: each argument is a UniqueId resolved through Document.GetElement before
        /// delegating to the ElementId version.
        /// </summary>
        public static ViewPlan CreatePlanByScopeBox(Document doc, string scopeBoxId, string levelId, string planViewTypeId)
        {
            var scopeBox = doc.GetElement(scopeBoxId);
            var level = doc.GetElement(levelId);
            var type = doc.GetElement(planViewTypeId);
            return CreatePlanByScopeBox(doc, scopeBox.Id, level.Id, type.Id);
        }

        /// <summary>
        /// Duplicates v with the given option, assigns the scope box to the copy, and names it
        /// "&lt;original name&gt; - &lt;scope box name&gt;". It opens no transaction, so the caller
        /// must have one open. It returns null if the new element is not a View.
        /// </summary>
        public static View DuplicateViewByScopeBox(Document doc, View v, Element scopeBox, ViewDuplicateOption ops)
        {
            ElementId newViewId = v.Duplicate(ops);
            var duppedView = doc.GetElement(newViewId) as View;

            if (duppedView != null)
            {
                // Setting VIEWER_VOLUME_OF_INTEREST_CROP to the scope box id is what binds the
                // view's crop to that scope box.
                duppedView.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBox.Id);
                var viewName = v.Name;
                duppedView.Name = viewName + " - " + scopeBox.Name;
                return duppedView;
            }
            return null;
        }

        /// <summary>
        /// Puts four elevation markers just outside the scope box's vertical faces and creates one
        /// elevation from each, hosted in levelPlan. It opens no transaction, so the caller must
        /// have one open. It returns an empty list when the scope box gives no plan loop.
        /// </summary>
        public static IList<ViewSection> CreateElevationsByScopeBox(ViewPlan levelPlan, Element scopeBox,
            ElementId elevationViewTypeId, int scale = 48)
        {
            var doc = levelPlan.Document;
            IList<ViewSection> elevationViews = new List<ViewSection>();

            // The project position's angle at the origin turns plan north into the project's
            // north, and that rotated north is used to pick faces.
            var projectAngle = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero).Angle;
            var northVector = new XYZ(0, 1, 0);
            var northVectorRotated = northVector.RotateUnitVector2D(projectAngle);

            var scopeBoxCurveLoop = MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);
            if (scopeBoxCurveLoop == null) return elevationViews;
            var curveLoop = new List<CurveLoop>() { scopeBoxCurveLoop };

            // A 1-unit extrusion is enough here, because only the directions and centers of the
            // side faces are used.
            var cube = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoop, XYZ.BasisZ, 1);

            // Top and bottom faces are dropped by their normals, which leaves the side faces.
            var vertFaces = cube.Faces.ToList().Where(f =>
            {
                var norm = f.ComputeNormal(f.GetFaceCenter());
                return !norm.IsAlmostEqualTo(XYZ.BasisZ) && !norm.IsAlmostEqualTo(-XYZ.BasisZ);
            }).ToList();
            IEnumerable<string> elevDirections = new string[] { "East", "South", "West", "North" };

            var angleToRotate = ViewUtil.FindAngleToRotate(scopeBoxCurveLoop);
            
            // The search starts at north turned by -90 degrees. Each pass picks the side face
            // whose normal is closest to the current direction, then turns it another -90 degrees.
            var directionToMatchFaceNormal = northVectorRotated.RotateUnitVector2D(RalveZo.Common.Math.Math.Angle2Rads(-90));
            int elevationViewNameIndex = 0;
            foreach (string elevationName in elevDirections)
            {
                // If two faces tie on angle, OrderBy keeps their original order, so the earlier
                // face in vertFaces wins.
                var face = vertFaces.OrderBy(f =>
                {
                    return f.ComputeNormal(f.GetFaceCenter()).AngleTo(directionToMatchFaceNormal);
                }).FirstOrDefault();
                // Each marker gets the scope box's rotation angle; the chosen face only sets where
                // the marker stands.
                var elevationMarker = CreateElevationMarkerAtFace(face, levelPlan, elevationViewTypeId, scale, angleToRotate);
                // Slot index 0 to 3 rises with the loop, so each marker makes a different one of
                // its four elevations.
                ViewSection elev = elevationMarker.CreateElevation(doc, levelPlan.Id, elevationViewNameIndex);
                elevationViews.Add(elev);
                directionToMatchFaceNormal = directionToMatchFaceNormal.RotateUnitVector2D(RalveZo.Common.Math.Math.Angle2Rads(-90));
                elevationViewNameIndex += 1;
            }

            return elevationViews;

        }

        /// <summary>
        /// Creates two sections through the scope box's center, one looking along each of two
        /// perpendicular side faces. Each is sized to the box and bound to the scope box as its
        /// crop. The transaction follows the reuse-or-start pattern.
        /// </summary>
        public static IList<ViewSection> CreateSectionsByScopeBox(ViewPlan plan, Element scopeBox, ElementId viewFamilyTypeId)
        {
            var doc = plan.Document;
            IList<ViewSection> sectionViews = new List<ViewSection>();
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                // The solid spans the scope box's full height, so vertical face edges give the
                // section height.
                Solid cube = MakeCubeFromScopeBox(plan, scopeBox);

                var vertFaces = cube.Faces.ToList()
                    .Where(f =>
                    {
                        var norm = f.ComputeNormal(f.GetFaceCenter());
                        return !norm.IsAlmostEqualTo(XYZ.BasisZ) && !norm.IsAlmostEqualTo(-XYZ.BasisZ);
                    })
                    .ToList();

                // Keeps one face per normal direction, so opposite faces count once. For a
                // rectangular box this leaves two perpendicular faces, which vertFaces[0] and
                // vertFaces[1] rely on.
                var vertFacesListNoDups = new List<Face>();

                foreach (var f in vertFaces)
                {
                    if (!vertFacesListNoDups.Any(x => x.FaceNormal().IsParallel(f.FaceNormal())))
                        vertFacesListNoDups.Add(f);
                }

                vertFaces = vertFacesListNoDups;

                // Both sections start at the solid's centroid. Depth is measured from there along
                // the view direction.
                var centroid = cube.ComputeCentroid();

                var faceA = vertFaces[0];

                var faceANormal = faceA.FaceNormal();

                var faceACurveLoop = faceA.GetEdgesAsCurveLoops().First();

                var faceAWidth = 1.0;
                var faceAHeight = 1.0;

                // A vertical edge gives faceA's height and a non-vertical edge its width. The last
                // matching edge wins, and both default to 1.0.
                foreach (var curve in faceACurveLoop)
                {
                    if (curve.Direction().IsParallel(XYZ.BasisZ))
                        faceAHeight = curve.Length;
                    else
                    {
                        faceAWidth = curve.Length;
                    }
                }

                var faceB = vertFaces[1];

                var faceBNormal = faceB.FaceNormal();
                var faceBCurveLoop = faceB.GetEdgesAsCurveLoops().First();

                var faceBWidth = 1.0;

                // Only faceB's width is needed, since every side face has the same height.
                foreach (var curve in faceBCurveLoop)
                {
                    if (!curve.Direction().IsParallel(XYZ.BasisZ))
                    {
                        faceBWidth = curve.Length;
                        break;
                    }
                }

                if (!doc.IsModifiable) trans.Start("Create Elevation Views");
                var scopeBoxId = scopeBox.Id;
                // For a box 40 wide across faceA, 20 wide across faceB and 12 tall, section1 is 40
                // wide, 12 high and 20 deep. section2 is 20 wide, 12 high and 40 deep.
                ViewSection section1 = CreateSection(doc, viewFamilyTypeId, centroid, faceANormal, faceAWidth,
                    faceAHeight, faceBWidth);
                // Binding the scope box as the crop makes the box itself, not only the computed
                // extents, limit what each section shows.
                section1.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBoxId);
                sectionViews.Add(section1);

                ViewSection section2 = CreateSection(doc, viewFamilyTypeId, centroid, faceBNormal, faceBWidth,
                    faceAHeight, faceAWidth);

                section2.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBoxId);
                sectionViews.Add(section2);

                if (trans.HasStarted()) trans.Commit();
            }

            return sectionViews;
        }

        /// <summary>
        /// String overload that resolves the view family type by UniqueId.
        /// </summary>
        public static IList<ViewSection> CreateSectionsByScopeBox(ViewPlan plan, Element scopeBox, string viewFamilyTypeUniqueId)
        {
            var doc = plan.Document;
            var viewFamilyType = doc.GetElement(viewFamilyTypeUniqueId);
            return CreateSectionsByScopeBox(plan, scopeBox, viewFamilyType.Id);
        }

        /// <summary>
        /// Turns the scope box's edges as seen in levelPlan into one closed planar loop. Each
        /// straight edge is flattened to the lowest start-point Z, and the flattened lines are
        /// chained into a continuous CurveLoop.
        /// </summary>
        public static CurveLoop MakeCurveLoopFromScopeBoxInPlanView(ViewPlan levelPlan, Element scopeBox)
        {
            var geoOps = new Options() { View = levelPlan };

            // Casting the view-specific geometry to Curve assumes the scope box's geometry
            // contains only curves.
            var scopeBoxCurves = scopeBox.get_Geometry(geoOps).Cast<Curve>().ToList();
            var zPoint = scopeBoxCurves.Min(c => c.GetEndPoint(0).Z);
            IList<Curve> curveList = new List<Curve>();
            foreach (var scopeBoxCurve in scopeBoxCurves)
            {
                // Non-line curves are skipped, so only straight edges reach the loop.
                var scopeBoxLine = scopeBoxCurve as Line;
                if (scopeBoxLine != null)
                {
                    var scopePt1 = scopeBoxLine.GetEndPoint(0);
                    var scopePt1Moved = new XYZ(scopePt1.X, scopePt1.Y, zPoint);
                    var scopePt2 = scopeBoxLine.GetEndPoint(1);
                    var scopePt2Moved = new XYZ(scopePt2.X, scopePt2.Y, zPoint);
                    var nLine = Line.CreateBound(scopePt1Moved, scopePt2Moved);
                    curveList.Add(nLine);
                }

            }
            return curveList.OrderCurvesIntoContinuousCurveLoop();
        }

        /// <summary>
        /// Extrudes the scope box's plan loop upward through its full height, making a solid whose
        /// faces match the box's sides.
        /// </summary>
        public static Solid MakeCubeFromScopeBox(ViewPlan levelPlan, Element scopeBox)
        {
            // Unlike the plan-view loop, these options request no view, so the full 3D edges give
            // the true lowest and highest Z.
            var geoOps = new Options();

            var scopeBoxCurves = scopeBox.get_Geometry(geoOps).Cast<Curve>().ToList();
            var zPoint = scopeBoxCurves.Min(c => c.GetEndPoint(0).Z);
            var zPointMax = scopeBoxCurves.Max(c => c.GetEndPoint(0).Z);

            var scopeBoxCurveLoop = MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);

            var curveLoop = new List<CurveLoop>() { scopeBoxCurveLoop };

            // The extrusion height is the Z range of the edges: edges from 0 to 30 give a solid 30
            // tall, starting at the plan loop's height.
            return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoop, XYZ.BasisZ, zPointMax - zPoint);
        }

        /// <summary>
        /// Places four elevation markers at the midpoints of the sides of the level's extent box
        /// and creates one elevation from each, hosted in levelPlan and named "&lt;level&gt; -
        /// &lt;direction&gt;" through UpdateName. Throws ArgumentException when levelPlan is null.
        /// </summary>
        public static IList<ViewSection> CreateElevationsByLevel(ViewPlan levelPlan,
            ElementId elevationViewTypeId, IList<string> existingViewNames, double cropOffset, int scale = 48)
        {
            if (levelPlan == null)
            {
                throw new ArgumentException("Plan not found.", nameof(levelPlan));
            }

            var doc = levelPlan.Document;
            var level = levelPlan.GenLevel;
            IList<ViewSection> elevationViews = new List<ViewSection>();
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                // This first transaction is started unconditionally and always rolled back.
                // Because Revit does not allow a second transaction while one is open, this method
                // needs that no transaction be open when it is called.
                trans.Start("TEMP DO NOT COMMIT");
                var threeDViewTypeId = ViewUtil.GetViewTypeIdByType(doc, ViewType.ThreeD);
                // A temporary 3D view is made so the level's bounding box can be measured in a
                // view. Since the document is already modifiable, CreateLevel3DView opens no
                // transaction of its own.
                var level3dView = CreateLevel3DView(level, threeDViewTypeId, cropOffset);
                doc.Regenerate();

                // The level's box in that view gives the plan extent. Only Min and Max are read
                // before the rollback.
                var boundingBoxEntireFloor = level.get_BoundingBox(level3dView);
                var min = boundingBoxEntireFloor.Min;
                var max = boundingBoxEntireFloor.Max;

                // Rolling back discards the temporary 3D view; the XYZ values already read survive
                // it.
                trans.RollBack();
                // All four marker origins are placed at the level's project elevation.
                var newMarksHeight = level.ProjectElevation;
                var northEastCorner =
                    new XYZ(max.X, max.Y, newMarksHeight);

                var southWestCorner =
                    new XYZ(min.X, min.Y, newMarksHeight);

                var northWestCorner = new XYZ(min.X, max.Y, newMarksHeight);

                var southEastCorner = new XYZ(max.X, min.Y, newMarksHeight);

                var eastSideMidpoint = XYZMath.FindMidPoint(northEastCorner, southEastCorner);
                var southSideMidpoint = XYZMath.FindMidPoint(southEastCorner, southWestCorner);
                var westSideMidpoint = XYZMath.FindMidPoint(southWestCorner, northWestCorner);
                var northSideMidpoint = XYZMath.FindMidPoint(northWestCorner, northEastCorner);

                // After the rollback no transaction is open, so a new one starts here for the real
                // views.
                if (!doc.IsModifiable) trans.Start("Create Elevation Views");
                var levelName = level.Name;
                IEnumerable<string> elevDirections = new string[] { "East", "South", "West", "North" };
                // Origin i pairs with name i: East at the west midpoint, South at the north, West
                // at the east and North at the south. Each marker uses slot i for its single
                // elevation.
                IList<XYZ> elevationOrigins = new XYZ[] { westSideMidpoint, northSideMidpoint, eastSideMidpoint, southSideMidpoint };
                int elevationViewNameIndex = 0;
                foreach (string elevationName in elevDirections)
                {
                    var elevationMarker = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, elevationOrigins[elevationViewNameIndex], scale);
                    ViewSection elev = elevationMarker.CreateElevation(doc, levelPlan.Id, elevationViewNameIndex);
                    ViewExtensions.UpdateName(elev, levelName + " - " + elevationName, existingViewNames);
                    elevationViews.Add(elev);
                    elevationViewNameIndex += 1;
                }

                if (trans.HasStarted()) trans.Commit();
            }
            return elevationViews;

        }

        /// <summary>
        /// Creates an isometric 3D view whose section box runs from the level's box up to the level
        /// set in LEVEL_UP_TO_LEVEL, padded by cropOffset on all axes. The transaction follows the
        /// reuse-or-start pattern.
        /// </summary>
        public static View3D CreateLevel3DView(Autodesk.Revit.DB.Level level, ElementId threeDViewType, double cropOffset)
        {
            var doc = level.Document;
            using (var trans = new Transaction(doc).SetErrorHandling())
            {
                if (!doc.IsModifiable) trans.Start("CreateLevel3DView");
                var view = View3D.CreateIsometric(doc, threeDViewType);
                // Regeneration happens before the level's bounding box is read for the new view.
                doc.Regenerate();
                var boundingBox = level.get_BoundingBox(view);
                // GetElement returns null for an unset up-to level id, so that case is handled by
                // the else branch.
                var topLevel = (Level)doc.GetElement(level.get_Parameter(BuiltInParameter.LEVEL_UP_TO_LEVEL).AsElementId());
                var minLeft = boundingBox.Min - new XYZ(cropOffset, cropOffset, cropOffset);
                XYZ maxRight;
                if (topLevel != null)
                {
                    var topLevelBoundingBox = topLevel.get_BoundingBox(view);
                    maxRight = topLevelBoundingBox.Max;
                }
                else
                {
                    // With no level above, the box reaches 10 units above the level's own box.
                    maxRight = boundingBox.Max + 10 * XYZ.BasisZ;
                }
                // Padding is applied equally on X, Y and Z. cropOffset 2 moves a min of (0,0,0) to
                // (-2,-2,-2) and raises max by 2 on each axis.
                maxRight += new XYZ(cropOffset, cropOffset, cropOffset);
                var boundingBoxIso = new BoundingBoxXYZ
                {
                    Enabled = true,
                    Max = maxRight,
                    Min = minLeft
                };
                view.SetSectionBox(boundingBoxIso);
                if (trans.HasStarted()) trans.Commit();
                return view;
            }
        }

        /// <summary>
        /// Places an elevation marker 1 unit outside the center of face, at the plan level's
        /// project elevation, and rotates it by angleToRotate. It returns null when no marker is
        /// created.
        /// </summary>
        public static ElevationMarker CreateElevationMarkerAtFace(Face face, ViewPlan plan, ElementId elevationViewTypeId, int scale, double angleToRotate)
        {
            var doc = plan.Document;
            var uv = face.GetFaceCenter();
            var faceNormal = face.ComputeNormal(uv);
            XYZ origin = face.Evaluate(uv);
            // Only the face center's X and Y are kept. The normalized face normal then steps the
            // point 1 unit away from the face.
            var stepawayXyz = new XYZ(origin.X, origin.Y, plan.GenLevel.ProjectElevation) + faceNormal.Normalize();

            var elevationMarker = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId,
                stepawayXyz, scale);

            if (elevationMarker == null)
            {
                return null;
            }

            var axisLine =
                Line.CreateBound(stepawayXyz, stepawayXyz + XYZ.BasisZ);
            // The same split as in the room elevations: an angle between 3 and 3.3 radians is
            // applied as two half-angle turns with the same total, and any other angle is applied
            // once.
            if (angleToRotate > 3 && angleToRotate < 3.3)
            {
                angleToRotate /= 2;
                ElementTransformUtils.RotateElement(doc, elevationMarker.Id, axisLine, angleToRotate);
            }
            ElementTransformUtils.RotateElement(doc, elevationMarker.Id, axisLine, angleToRotate);

            return elevationMarker;
        }

        /// <summary>
        /// Builds the section's local frame: origin at pt, X to the right, Y up and Z along the
        /// view direction, with right and up taken from viewDir.
        /// </summary>
        private static Transform GenerateSectionTransform(XYZ pt, XYZ viewDir)
        {
            Transform t = Transform.Identity;
            t.Origin = pt;

            var rightDirection = XYZMath.FindRightDirection(viewDir);
            var upDirection = XYZMath.FindUpDirection(viewDir);

            t.set_Basis(0, rightDirection);
            t.set_Basis(1, upDirection);
            t.set_Basis(2, viewDir);

            return t;
        }

        private static BoundingBoxXYZ GenerateSectionBoundingBox(XYZ centerPt, XYZ viewDirection, double width, double height, double depth)
        {
            BoundingBoxXYZ sectionBox = new BoundingBoxXYZ();
            sectionBox.Enabled = true;

            // the right-up corner of the section box, in local coordinates of the section view, 
            // the x, y values are in terms of plan view coordinates, z corresponds to viewing depth
            XYZ max = new XYZ(width / 2, height / 2, depth);
            // the left-low corner of the section box
            XYZ min = new XYZ(-width / 2, -height / 2, 0);
            // Local extents for width 40, height 12 and depth 20 run from (-20,-6,0) to (20,6,20):
            // centered across and up, and reaching forward from the center point.
            sectionBox.Max = max;
            sectionBox.Min = min;

            // The transform places these local extents at centerPt and turns them to face
            // viewDirection.
            var transform = GenerateSectionTransform(centerPt, viewDirection);

            if (transform == null)
                return null;

            sectionBox.Transform = transform;

            return sectionBox;
        }

        /// <summary>
        /// Creates a section from a center, view direction and extents. It opens no transaction, so
        /// the caller must have one open. It returns null only when no section box can be built.
        /// </summary>
        public static ViewSection CreateSection(Document doc, ElementId viewFamilyTypeId, XYZ centerPt, XYZ viewDir, double width, double height, double depth)
        {
            var sectionBox = ViewCreation.GenerateSectionBoundingBox(centerPt, viewDir, width, height, depth);

            if (sectionBox == null)
                return null;

            return ViewSection.CreateSection(doc, viewFamilyTypeId, sectionBox);

        }
    }
}
