using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Views
{
    public static class ViewUtil
    {
        /// <summary>
        /// The characters Revit doesn't allow in view and sheet names.
        /// </summary>
        private const string ProhibitedNameCharacters = "\\/:{}[]|;<>?~";

        /// <summary>
        /// The name without the characters Revit doesn't allow (hasRemovedChars tells whether any were there), made
        /// unique among the existing names by a " (n)" suffix.
        /// </summary>
        public static string GetUniqueViewName(this string name, List<string> existingNames, out bool hasRemovedChars)
        {
            string clean = new string((name ?? "").Where(c => !ProhibitedNameCharacters.Contains(c)).ToArray()).Trim();
            hasRemovedChars = clean != (name ?? "").Trim();

            string unique = clean;
            for (int i = 1; existingNames.Contains(unique); i++)
                unique = $"{clean} ({i})";
            return unique;
        }

        /// <summary>
        /// The name without the " (n)" that <see cref="GetUniqueViewName"/> appends to make it unique.
        /// </summary>
        public static string RemoveUniqueViewName(this string name)
        {
            return Regex.Replace(name ?? "", @" \(\d+\)$", "");
        }

        /// <summary>
        /// The fields of the schedule, in their order.
        /// </summary>
        public static IList<ScheduleField> GetScheduleFields(this ScheduleDefinition definition)
        {
            List<ScheduleField> fields = new List<ScheduleField>();
            for (int i = 0; i < definition.GetFieldCount(); i++)
                fields.Add(definition.GetField(i));
            return fields;
        }

        /// <summary>
        /// The filter's value as text, whatever its storage.
        /// </summary>
        public static string GetScheduleFilterValue(ScheduleFilter filter)
        {
            if (filter.IsStringValue)
                return filter.GetStringValue();
            if (filter.IsDoubleValue)
                return filter.GetDoubleValue().ToString(CultureInfo.InvariantCulture);
            if (filter.IsIntegerValue)
                return filter.GetIntegerValue().ToString(CultureInfo.InvariantCulture);
            if (filter.IsElementIdValue)
                return filter.GetElementIdValue().Value.ToString(CultureInfo.InvariantCulture);
            return "";
        }
    
        /// <summary>
        /// The rotation (radians, counter-clockwise about Z) that lines the loop's longest straight edge up with the
        /// X or Y axis, between -45 and 45 degrees; 0 for a loop already square to the axes or without straight edges.
        /// </summary>
        public static double FindAngleToRotate(CurveLoop loop)
        {
            if (loop == null)
                return 0;

            Line longest = loop.OfType<Line>().Where(l => l.IsBound).OrderByDescending(l => l.Length).FirstOrDefault();
            if (longest == null)
                return 0;

            XYZ direction = longest.GetEndPoint(1) - longest.GetEndPoint(0);
            double angle = Math.Atan2(direction.Y, direction.X);
            double quarter = Math.PI / 2;
            angle -= quarter * Math.Round(angle / quarter);
            return Math.Abs(angle) < 1e-9 ? 0 : angle;
        }

        /// <summary>
        /// Rotates the view's crop region (and so the view) by the angle (radians, counter-clockwise) about the
        /// vertical axis through the crop region's centre.
        /// </summary>
        public static void RotateView(View view, double angle)
        {
            if (view == null || Math.Abs(angle) < 1e-9)
                return;

            BoundingBoxXYZ box = view.CropBox;
            XYZ center = box.Transform.OfPoint((box.Min + box.Max) / 2);
            Line axis = Line.CreateBound(center, center + XYZ.BasisZ);
            ElementId cropBoxId = new FilteredElementCollector(view.Document)
                .WherePasses(new ElementParameterFilter(new FilterElementIdRule(new ParameterValueProvider(new ElementId(BuiltInParameter.SECTION_CROP_VIEW)), new FilterNumericEquals(), view.Id)))
                .ToElementIds().FirstOrDefault(id => id != view.Id);
            if (cropBoxId == null)
                return;
            ElementTransformUtils.RotateElement(view.Document, cropBoxId, axis, angle);
        }

        /// <summary>
        /// The id of the view family type with the name (or, failing that, the family name); invalid when there is none.
        /// </summary>
        public static ElementId GetViewTypeIdByName(Document doc, string name)
        {
            List<ViewFamilyType> types = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();
            ViewFamilyType type = types.FirstOrDefault(t => t.Name == name) ?? types.FirstOrDefault(t => t.FamilyName == name);
            return type?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// The id of the first view family type that makes views of the type; invalid when there is none.
        /// </summary>
        public static ElementId GetViewTypeIdByType(Document doc, ViewType viewType)
        {
            ViewFamily family;
            switch (viewType)
            {
                case ViewType.FloorPlan: family = ViewFamily.FloorPlan; break;
                case ViewType.CeilingPlan: family = ViewFamily.CeilingPlan; break;
                case ViewType.EngineeringPlan: family = ViewFamily.StructuralPlan; break;
                case ViewType.AreaPlan: family = ViewFamily.AreaPlan; break;
                case ViewType.Elevation: family = ViewFamily.Elevation; break;
                case ViewType.Section: family = ViewFamily.Section; break;
                case ViewType.Detail: family = ViewFamily.Detail; break;
                case ViewType.ThreeD: family = ViewFamily.ThreeDimensional; break;
                case ViewType.Schedule: family = ViewFamily.Schedule; break;
                case ViewType.DraftingView: family = ViewFamily.Drafting; break;
                case ViewType.Legend: family = ViewFamily.Legend; break;
                case ViewType.DrawingSheet: family = ViewFamily.Sheet; break;
                case ViewType.Walkthrough: family = ViewFamily.Walkthrough; break;
                default: return ElementId.InvalidElementId;
            }

            return new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .FirstOrDefault(t => t.ViewFamily == family)?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Sets the value of the schedule's filter at the index to the text, read as the filter's kind of value
        /// (a number for numeric filters, an element id or the name of an element in the document for element filters).
        /// </summary>
        public static void SetScheduleFilterValue(this ScheduleDefinition definition, Document doc, int filterIndex, ScheduleFilter filter, string value)
        {
            value ??= "";
            if (filter.IsDoubleValue)
                filter.SetValue(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
            else if (filter.IsIntegerValue)
                filter.SetValue(int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture));
            else if (filter.IsElementIdValue)
                filter.SetValue(long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id) ? new ElementId(id)
                    : new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(e => e.Name == value)?.Id ?? ElementId.InvalidElementId);
            else
                filter.SetValue(value);

            definition.SetFilter(filterIndex, filter);
        }

        /// <summary>
        /// Whether annotations (dimensions, tags) can be placed in the view: a plan, elevation, section or detail view
        /// that is not a template.
        /// </summary>
        public static bool IsViewDimensionable(this View view)
        {
            return !view.IsTemplate && view.ViewType is ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan
                or ViewType.AreaPlan or ViewType.Elevation or ViewType.Section or ViewType.Detail;
        }
}
}
