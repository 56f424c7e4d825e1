/*
 * Sets up schedule filters and elevation crop regions for views created per room.
 * ChangeScheduleFilters goes through the configured room filters. For each one it finds the
 * matching field and existing filter in a new schedule, then writes either the room's own
 * parameter value or a fixed value into it. AdjustViewCropBoxForRoomBoundaryLine rebuilds an
 * elevation's crop shape as a rectangle between the two points where the room boundary meets the
 * view. The other two crop methods only move an existing crop's sides horizontally, one through
 * the crop shape and one through the crop box. RotateElevationMarker turns a marker by an angle
 * taken from the room loop.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using Point = System.Drawing.Point;
using RalveZo.Revit.Elements;
using RalveZo.Glyph.Core;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit.Core;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Media;
using Curve = Autodesk.Revit.DB.Curve;
using System.Collections;

namespace RalveZo.Glyph.Revit.Commands.Views;

public partial class CreateViewsByRoomCommand : GlyphExternalCommand
{
    /// <summary>
    /// Returns true only when no filter produced an error. errorMessage keeps only the most recent
    /// failure, because later successes never clear it, and each failure skips just that filter
    /// while the loop goes on. The counter i advances on every path, so it always equals the
    /// current filter's position in the list.
    /// </summary>
    private bool ChangeScheduleFilters(ViewSchedule newSchedule, Room room,
        List<RoomScheduleFilter> filters,
        out string errorMessage)
    {
        var scheduleDefinition = newSchedule.Definition;

        errorMessage = "";
        var i = 0;
        foreach (var scheduleFilter in filters)
        {
            var shouldGetFromDefinition =
                scheduleFilter.ParameterFilterSelectedName.Contains($"{LanguageConverter.RoomString()}: ");
            var nonCustomFilter = false;

            if (scheduleFilter.ParameterFilterSelectedName.Contains($"{LanguageConverter.RoomString()}: "))
            {
                shouldGetFromDefinition = true;
            }

            // When the schedule's own category is Rooms, filters are matched by position: the i-th
            // filter in the schedule definition and filter index i, instead of a lookup by field
            // id.
            if (scheduleDefinition.CategoryId != ElementId.InvalidElementId &&
                scheduleDefinition.CategoryId.GetElementIdInteger().Equals(EnumToIntConverter.RoomCategoryEnum))
            {
                shouldGetFromDefinition = true;
                nonCustomFilter = true;
            }

            // A filter with no mapper or an empty parameter name is skipped without setting an
            // error.
            if (scheduleFilter.RoomParameterMapper == null || scheduleFilter.RoomParameterMapper.ParameterName == "")
            {
                i++;
                continue;
            }
            // Getting the parameter from the room to use for filtering
            var param = room.LookupParameter(scheduleFilter.RoomParameterMapper.ParameterName);

            if (param == null)
            {
                errorMessage = "Parameter could not be found within the room selected";
                i++;
                continue;
            }
            // Gets the field to perform the filtering on
            var fields = newSchedule.Definition.GetScheduleFields();
            // The field is picked by a name equal to ParameterFilterSelectedName. When none
            // matches, FirstOrDefault yields null and IndexOf(null) gives -1, so the check below
            // skips the filter before scheduleField is dereferenced.
            var indexOfScheduleField = fields.IndexOf( fields.FirstOrDefault(s=>s.GetName().Equals(scheduleFilter.ParameterFilterSelectedName)));

            var scheduleField =
                fields.ElementAtOrDefault(indexOfScheduleField);

            if (indexOfScheduleField.Equals(-1))
            {
                errorMessage = "Schedule Filter index could not be found";
                i++;
                continue;
            }
            // Get the filter based on the index 
            ScheduleFilter? filter = null;
            if (nonCustomFilter)
            {
                // ElementAtOrDefault yields null when the schedule has fewer than i + 1 filters,
                // which is reported further down as a missing filter.
                filter = newSchedule.Definition.GetFilters().ElementAtOrDefault(i);
            }
            else
            {
                // Otherwise the existing schedule filter is the first one whose FieldId matches
                // the chosen field, compared as integers.
                filter = newSchedule.Definition.GetFilters()
                    .FirstOrDefault(f => f.FieldId.GetElementIdInteger().Equals(scheduleField.FieldId.GetElementIdInteger()));
            }

            if (filter == null && scheduleField != null)
            {
                filter = newSchedule.Definition.GetFilters().FirstOrDefault(f =>
                    f.FieldId.GetElementIdInteger().Equals(scheduleField.FieldId.GetElementIdInteger()));
            }

            // fieldIndex is the position of that filter in the definition's filter list. For
            // example, filters on field ids 7, 12 and 15 with a matching field id of 12 give index
            // 1. In the room-category case it is simply i.
            var fieldIndex = nonCustomFilter
                ? i
                : newSchedule.Definition.GetFilters().Select(f => f.FieldId.GetElementIdInteger())
                    .ToList().IndexOf(scheduleField.FieldId.GetElementIdInteger());
            if (fieldIndex.Equals(-1))
                fieldIndex = nonCustomFilter
                    ? i
                    :
                    newSchedule.Definition.GetFilters()
                        .Select(x => x.FieldId.GetElementIdInteger())
                        .ToList().IndexOf((scheduleField.FieldId.GetElementIdInteger()));

            if (fieldIndex.Equals(-1))
            {
                errorMessage = "Schedule Filter index could not be found";
                i++;
                continue;
            }

            if (filter == null)
            {
                errorMessage = "Schedule Filter could not be found";
                i++;
                continue;
            }

            try
            {
                // With RoomValuesChecked the room's own value is written: its formatted value
                // string when that is neither null nor empty, else its raw string. Otherwise the
                // fixed Value from the filter settings is written.
                if (scheduleFilter.RoomValuesChecked)
                {
                    var valueString = param.AsValueString() != string.Empty && param.AsValueString() != null
                        ? param.AsValueString()
                        : param.AsString();
                    scheduleDefinition.SetScheduleFilterValue(newSchedule.Document, fieldIndex, filter, valueString);
                }

                else
                {
                    scheduleDefinition.SetScheduleFilterValue(newSchedule.Document, fieldIndex, filter, scheduleFilter.Value);
                }
            }
            catch (Exception e)
            {
                // A failed write is caught and reported, so the remaining filters are still
                // processed.
                errorMessage = $"Failed to set schedule filter value: {e.Message}";
            }

            i++;
        }

        return errorMessage.Equals("");
    }

    /// <summary>
    /// Replaces the elevation's crop shape with a rectangle. Its bottom edge runs between the two
    /// points where the room boundary crosses the view, and its height equals the vertical edge of
    /// elevationCurveLoop. Whenever a needed line or exactly two crossing points cannot be found,
    /// it returns without setting a shape. Only the Left and Right offsets move corners; Top and
    /// Bottom only take part in deciding whether offsets apply at all.
    /// </summary>
    private static void AdjustViewCropBoxForRoomBoundaryLine(View elevation, ModelElement modelElement,
        Plane viewPlane, ViewCropRegionShapeManager viewCropRegionShapeManager, Curve currentBottomCurve,
        CurveLoop elevationCurveLoop, CurveLoop curveRoomLoop, (double Top, double Right, double Bottom, double Left) viewCropOffset)
    {
        elevation.CropBoxActive = true;
        elevation.CropBoxVisible = true;

        var curves = new List<Curve>();
        
        // Room curves from a linked model are converted into this document's coordinates so they
        // can be intersected with the host elevation's geometry.
        if (modelElement.IsLinkedElement)
        {
            foreach (var curve  in curveRoomLoop)
            {
                curves.Add(CommandHelpers.TransformCurveToCurrentDocumentCoordinates(modelElement.RevitLinkInstance,
                    curve));
            }

        }
        else
        {
            foreach (var curve in curveRoomLoop)
            {
                curves.Add(curve);
            }
        }

        Line horizontalLine = null;
        Line? verticalLine = null;

        if (elevationCurveLoop != null && curves != null)
        {
            // The first straight room curve supplies the Z level used below, and the first
            // vertical edge of the elevation loop supplies the crop's bottom and height. If either
            // is missing, nothing is changed.
            horizontalLine = curves.FirstOrDefault(x => x is Line) as Line;

            if (horizontalLine != null)
            {
                verticalLine = elevationCurveLoop.FirstOrDefault(x => x.Direction().IsParallel(XYZ.BasisZ)) as Line;
                if (verticalLine == null) return;
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }


        // The difference between the room line's Z and the current bottom edge's Z is used to
        // shift that edge along Z onto the room boundary's level. For example, a bottom at Z 0 and
        // a room line at Z 10 give a difference of 10 along BasisZ.
        var difference =
                horizontalLine.GetEndPoint(0).Z - currentBottomCurve.GetEndPoint(0).Z;
       
        var newBottomLine = currentBottomCurve as Line;
        
        if (!difference.Equals(0))
        {
            newBottomLine = Line.CreateBound(currentBottomCurve.GetEndPoint(0).MovePointByVectorAndDistance(XYZ.BasisZ, difference), currentBottomCurve.GetEndPoint(1).MovePointByVectorAndDistance(XYZ.BasisZ, difference));
        }
        
        // create a list of points where each curve intersects the elevation curve loop
        var intersectionPoints = new List<XYZ>();
        // Only overlapping intersections count, and only the first hit from each curve is kept.
        // The loop stops as soon as two points are collected.
        foreach (var curve in curves)
        {
            if(intersectionPoints.Count()==2)break;
            var result = newBottomLine.Intersect(curve, out var intersectResults);
            if (result != SetComparisonResult.Overlap || intersectResults.Size == 0) continue;
            
            var intersectResult = intersectResults[0];
	    
            var intersectPoint = intersectResult.XYZPoint;
            intersectionPoints.Add(intersectPoint);
        }

        // if only two intersects were found, then this is a basical crop region and we have our intersect points.
        if (!(intersectionPoints.Count() == 2))
        {
            // Without exactly two hits, the list is restarted and filled instead from room lines
            // that cross the view plane, again stopping at two.
            intersectionPoints = new List<XYZ>();
            double lineParameter = 0;
            // if two intersects were not found, then check for faces.
            foreach (var curve in curves)
            {
                if(intersectionPoints.Count()==2)break;
                if (!viewPlane.DoPlaneAndLineIntersect(curve as Line)) continue;
                
                var intersectionPoint = viewPlane.PlaneAndLineIntersection(curve as Line, ref lineParameter);
                intersectionPoints.Add(intersectionPoint);
            }
        }
        
        // of these are not 2, then give up when we return.
	if(!(intersectionPoints.Count()==2))return;
        // determine based on the insert intent the proper corners
        XYZ point1 = null, point2 = null;

        // The two points are ordered as the right and left corners. Views whose right direction is
        // along Y compare Y values, and others compare X. The sign of the view direction, rounded
        // to one decimal and tested as text for a minus sign, decides whether the smaller or
        // larger coordinate becomes point1. For example, an elevation with ViewDirection X = -1
        // and right along Y takes the lower-Y point as point1.
        if (elevation.RightDirection.IsParallel(XYZ.BasisY))
        {
            if (Math.Round(elevation.ViewDirection.X, 1).ToString().Contains('-'))
            {
                point1 = intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Min())); //Right
                point2 = intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Max())); //Left
            }
            else
            {
                point1 = intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Max())); //Right
                point2 = intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Min())); //Left
            }
        }
        else
        {
            if (Math.Round(elevation.ViewDirection.Y, 1).ToString().Contains('-'))
            {
                point1 = intersectionPoints
                    .FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Max())); //Right
                point2 = intersectionPoints
                    .FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Min())); //Left
            }
            else
            {
                point1 = intersectionPoints
                    .FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Min())); //Right
                point2 = intersectionPoints
                    .FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Max())); //Left
            }
        }

        if (point1 == null || point2 == null) return;


        // The rectangle's bottom is the lower end of the vertical crop edge, and its height is
        // that edge's length, so the crop keeps its current vertical extent.
        var bottomZ = verticalLine.GetEndPoint(0).Z > verticalLine.GetEndPoint(1).Z
            ? verticalLine.GetEndPoint(1).Z
            : verticalLine.GetEndPoint(0).Z;
        var view_br = new XYZ(point1.X, point1.Y, bottomZ);
        var view_bl = new XYZ(point2.X, point2.Y, bottomZ);
        var view_tr = new XYZ(view_br.X, view_br.Y,
            view_br.MovePointByVectorAndDistance(XYZ.BasisZ, verticalLine.Length).Z);
        var view_tl = new XYZ(view_bl.X, view_bl.Y,
            view_bl.MovePointByVectorAndDistance(XYZ.BasisZ, verticalLine.Length).Z);


        // Corners over point1 move along RightDirection by Right, and corners over point2 move
        // against it by Left.
        if (viewCropOffset is not {Bottom: 0, Top: 0, Left: 0, Right: 0})
        {
            var offsetLeft = viewCropOffset.Left;
            var offsetRight = viewCropOffset.Right;
            view_br = view_br.MovePointByVectorAndDistance(elevation.RightDirection.Normalize(), offsetRight);
            view_tr = view_tr.MovePointByVectorAndDistance(elevation.RightDirection.Normalize(), offsetRight);
            view_tl = view_tl.MovePointByVectorAndDistance(elevation.RightDirection.Negate().Normalize(), offsetLeft);
            view_bl = view_bl.MovePointByVectorAndDistance(elevation.RightDirection.Negate().Normalize(), offsetLeft);
        }


        // Edges are chained bottom, right, top, left so each starts where the previous one ends,
        // which CurveLoop.Create needs to form a closed loop.
        var bottom = Line.CreateBound(view_bl, view_br);
        var right = Line.CreateBound(view_br, view_tr);
        var top = Line.CreateBound(view_tr, view_tl);
        var left = Line.CreateBound(view_tl, view_bl);

        List<Curve> curveList = new List<Curve> { bottom, right, top, left };

        var polyLine = CurveLoop.Create(curveList);

        if (polyLine == null) return;

        viewCropRegionShapeManager.SetCropShape(polyLine);
    }

    /// <summary>
    /// Turns the marker about a vertical axis through markerPoint by the angle from
    /// ViewUtil.FindAngleToRotate, rounded to 8 decimals. For angles strictly between 3 and 3.3, a
    /// band containing π, the turn is split into two equal rotations that add up to the same angle.
    /// Any other angle is applied in one step.
    /// </summary>
    private void RotateElevationMarker(Document doc, ElevationMarker elevationMarker, XYZ markerPoint, CurveLoop roomLoop)
    {
        var line = Line.CreateBound(markerPoint, markerPoint + XYZ.BasisZ);
            
        var angle = Math.Round(ViewUtil.FindAngleToRotate(roomLoop), 8);

        if (angle > 3 && angle < 3.3)
        {
            angle = angle / 2;
            ElementTransformUtils.RotateElement(doc, elevationMarker.Id, line, angle);
        }
        
        ElementTransformUtils.RotateElement(doc, elevationMarker.Id, line, angle);
    }
    /// <summary>
    /// Rebuilds the first crop loop as a rectangle from its lowest edge and the Z of its highest
    /// edge, optionally moving the two vertical sides by viewCropOffset. The document is
    /// regenerated first so the crop shape read from the manager is current.
    /// </summary>
    public ViewSection AdjustElevationCropBoundaryLeftAndRightOnly(ViewSection elevation, Room r, double viewCropOffset = 0)
    {
        elevation.CropBoxActive = true;
        elevation.CropBoxVisible = true;
        r.Document.Regenerate();
        var viewCropRegionShapeManager = elevation.GetCropRegionShapeManager();

        var polyline = viewCropRegionShapeManager.GetCropShape().First();
        if (polyline == null)
            return elevation;

        // Edges are sorted by the Z of their start point, then their end point. This puts the
        // bottom horizontal edge first, and the last edge starts at the top level.
        var curves = polyline.OrderBy(c => c.GetEndPoint(0).Z)
            .ThenBy(c => c.GetEndPoint(1).Z).ToList();

        var bottomCurve = curves.FirstOrDefault();

        if (bottomCurve == null!)
        {
            return elevation;
        }

        var leftPoint = bottomCurve.GetEndPoint(0);
        var rightPoint = bottomCurve.GetEndPoint(1);
        var bottomZ = leftPoint.Z;
        var topZ = curves.LastOrDefault().GetEndPoint(0).Z;
        // Corners named br and tl sit over the bottom edge's start point; bl and tr sit over its
        // end point.
        var view_br = new XYZ(leftPoint.X, leftPoint.Y, bottomZ);
        var view_bl = new XYZ(rightPoint.X, rightPoint.Y, bottomZ);
        var view_tr = new XYZ(view_bl.X, view_bl.Y, topZ);
        var view_tl = new XYZ(view_br.X, view_br.Y, topZ);

 
        
        // With offset o, br and tl move by +o along RightDirection, and bl and tr move by -o. For
        // example, RightDirection (1,0,0) and o = 0.5 shift the start-side edge 0.5 in +X and the
        // end-side edge 0.5 in -X.
        if (!viewCropOffset.Equals(0))
        {
            view_br = view_br - (elevation.RightDirection.Negate() * viewCropOffset);
            view_bl = view_bl - (elevation.RightDirection * viewCropOffset);
            view_tr = view_tr + (elevation.RightDirection.Negate() * viewCropOffset);
            view_tl = view_tl + (elevation.RightDirection * viewCropOffset);
        }

        // The edges are chained head to tail in the order listed, so the four lines close into one
        // loop.
        var top = Line.CreateBound(view_br, view_bl);
        var right = Line.CreateBound(view_bl, view_tr);
        var bottom = Line.CreateBound(view_tr, view_tl);
        var left = Line.CreateBound(view_tl, view_br);

        IList<Curve> curveList = new List<Curve> { top, right, bottom, left };

        var cloop = CurveLoop.Create(curveList);

        if (cloop == null)
            return elevation;

        viewCropRegionShapeManager.SetCropShape(cloop);

        return elevation;
    }

  
    
    
    //Adjust Crop Margin
        public ViewSection AdjustElevationCropBoxLeftAndRightOnly(ViewSection elevation, ModelElement modelElement, (double Bottom, double Right, double Top, double Left) viewCropOffset)
    {
        // set modifiable property.
        elevation.CropBoxActive = true;
        // always be visible
        elevation.CropBoxVisible = true;
        // Regenerates RevitState.Document before reading the crop box. The crop shape is only read
        // so the method can return the view unchanged when its first loop or lowest edge is
        // missing.
        RevitState.Document.Regenerate();
        var viewCropRegionShapeManager = elevation.GetCropRegionShapeManager();

        var polyline = viewCropRegionShapeManager.GetCropShape().First();
        var cropBox = elevation.CropBox;

        if (polyline == null)
            return elevation;

        var curves = polyline.OrderBy(c => c.GetEndPoint(0).Z)
            .ThenBy(c => c.GetEndPoint(1).Z).ToList();

        var bottomCurve = curves.FirstOrDefault();

        if (bottomCurve == null!)
        {
            return elevation;
        }

        var originalMin = cropBox.Min;
        var originalMax = cropBox.Max;

        // Offsets are negated and applied along the crop box's local X: newMin is moved along -X
        // by -Left, and newMax along +X by -Right. Only the X extent is changed.
        var heightOffset = -viewCropOffset.Right;
        var widthOffset = -viewCropOffset.Left;
        
        var newMin = originalMin.MovePointByVectorAndDistance(XYZ.BasisX.Negate(), widthOffset);
        var newMax = originalMax.MovePointByVectorAndDistance(XYZ.BasisX, heightOffset);

        // The new box copies the original Transform so Min and Max stay in the same view-aligned
        // frame. Assigning CropBox is what applies the change.
        var box = new BoundingBoxXYZ();
        box.Transform = cropBox.Transform;
        box.Min = newMin;
        box.Max = newMax;

        elevation.CropBox = box;

        return elevation;
     
    }
}
