// Stand-in for Revit's model files (not Autodesk's format): the keys several areas share, read after the others.
// {
//   "familyTypes": [ { "category": "OST_Doors", "family": "Single-Flush", "name": "36\" x 84\"", "width": 3, "height": 7, "depth": 0.5 },
//                    { "category": "OST_TitleBlocks", "family": "E1 30x42 Horizontal", "name": "E1 30x42", "width": 3.5, "height": 2.5 } ],
//   "familyInstances": [ { "type": "36\" x 84\"", "family": "Single-Flush", "host": "<wall name or uniqueId>", "at": [10, 0],
//                          "level": "Level 1" } ],
//   "grids": [ { "name": "A", "start": [0, -5], "end": [0, 40] } ],
//   "assemblies": [ { "name": "Assembly 1", "members": [ "<uniqueId or name>", ... ], "namingCategory": "OST_Walls" } ],
//   "sheets": [ { "number": "A101", "name": "Cover", "titleBlock": "E1 30x42" } ]
// }
// Family types ("familyTypes") are family symbols of any category (doors, windows, title blocks, tags, furniture, ...),
// grouped in one family per "family" name (with no category, as in Revit: its FamilyCategory names it). A hosted
// instance lies on its host wall at the point nearest "at", facing the wall's exterior side, at the host's level (or
// "level"); an unhosted one lies at "at". An assembly's members are named by uniqueId or name; its type is named after
// the assembly. A sheet's title block is a family type of OST_TitleBlocks.
// All of them may carry "parameters" and a "uniqueId" as elsewhere.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    internal static partial class ModelFile
    {
        private static void LoadSharedPart(Document doc, JObject model, Dictionary<string, Level> levels)
        {
            Dictionary<string, Family> families = new Dictionary<string, Family>();
            foreach (JToken t in Items(model, "familyTypes"))
            {
                BuiltInCategory category = ParseEnum(t["category"], BuiltInCategory.OST_GenericModel);
                string familyName = (string)t["family"] ?? (string)t["name"];
                if (!families.TryGetValue(familyName, out Family family))
                {
                    family = doc.Add(new Family());
                    family.SetNameInternal(familyName);
                    families[familyName] = family;
                }
                FamilySymbol symbol = doc.Add(new FamilySymbol
                {
                    familyId = family.Id,
                    width = (double?)t["width"] ?? 3,
                    height = (double?)t["height"] ?? 7,
                    depth = (double?)t["depth"] ?? 0.5,
                }, category);
                symbol.SetNameInternal((string)t["name"]);
                symbol.FamilyName = familyName;
                ReadParameters(symbol, t);
            }

            foreach (JToken i in Items(model, "familyInstances"))
            {
                FamilySymbol symbol = doc.AllElements.OfType<FamilySymbol>().FirstOrDefault(s => s.Name == (string)i["type"] && (i["family"] == null || s.FamilyName == (string)i["family"]))
                                      ?? throw new InvalidDataException($"Family instance: no family type '{i["type"]}'.");
                XYZ at = i["at"] != null ? Point(i["at"]) : XYZ.Zero;
                FamilyInstance instance = new FamilyInstance { typeId = symbol.Id };
                Level level = LevelOf(levels, i);
                if (i["host"] != null)
                {
                    Wall wall = Named(doc, (string)i["host"]) as Wall ?? throw new InvalidDataException($"Family instance: no host wall '{i["host"]}'.");
                    Curve curve = ((LocationCurve)wall.Location).Curve;
                    XYZ onWall = curve.Project(new XYZ(at.X, at.Y, curve.GetEndPoint(0).Z)).XYZPoint;
                    instance.hostId = wall.Id;
                    instance.handOrientation = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                    instance.facingOrientation = wall.Orientation;
                    level ??= doc.GetElement(wall.LevelId) as Level;
                    at = new XYZ(onWall.X, onWall.Y, (level?.Elevation ?? 0) + (at.Z));
                }
                else if (level != null)
                    at = new XYZ(at.X, at.Y, level.Elevation + at.Z);
                instance.location = new LocationPoint(at);
                instance.LevelId = level?.Id ?? ElementId.InvalidElementId;
                doc.Add(instance, (BuiltInCategory)symbol.Category.Id.Value);
                instance.SetNameInternal(symbol.Name);
                ReadParameters(instance, i);
            }

            foreach (JToken g in Items(model, "grids"))
            {
                Grid grid = doc.Add(new Grid { location = new LocationCurve(Line.CreateBound(Point(g["start"]), Point(g["end"]))) }, BuiltInCategory.OST_Grids);
                grid.SetNameInternal((string)g["name"] ?? doc.AllElements.OfType<Grid>().Count().ToString());
                ReadParameters(grid, g);
            }

            foreach (JToken a in Items(model, "assemblies"))
            {
                string name = (string)a["name"] ?? "Assembly";
                ElementType type = doc.Add(new ElementType(), BuiltInCategory.OST_Assemblies);
                type.SetNameInternal(name);
                type.FamilyName = "Assembly";
                AssemblyInstance assembly = doc.Add(new AssemblyInstance { typeId = type.Id }, BuiltInCategory.OST_Assemblies);
                assembly.SetNameInternal(name);
                assembly.memberIds = Items((JObject)a, "members").Select(m => Named(doc, (string)m)?.Id ?? throw new InvalidDataException($"Assembly '{name}': no member '{m}'.")).ToList();
                BuiltInCategory naming = ParseEnum(a["namingCategory"], BuiltInCategory.INVALID);
                assembly.namingCategoryId = naming != BuiltInCategory.INVALID ? new ElementId(naming)
                    : doc.GetElement(assembly.memberIds.FirstOrDefault() ?? ElementId.InvalidElementId)?.Category?.Id ?? ElementId.InvalidElementId;
                XYZ[] centres = assembly.memberIds.Select(id => doc.GetElement(id).get_BoundingBox(null)).Where(b => b != null).Select(b => (b.Min + b.Max) / 2).ToArray();
                assembly.location = new LocationPoint(centres.Length > 0 ? centres.Aggregate(XYZ.Zero, (s, p) => s + p) / centres.Length : XYZ.Zero);
                ReadParameters(assembly, a);
            }

            foreach (JToken s in Items(model, "sheets"))
            {
                FamilySymbol titleBlock = s["titleBlock"] == null ? null
                    : doc.AllElements.OfType<FamilySymbol>().FirstOrDefault(t => t.Name == (string)s["titleBlock"] && t.Category?.Id.Value == (long)BuiltInCategory.OST_TitleBlocks)
                      ?? throw new InvalidDataException($"Sheet: no title block type '{s["titleBlock"]}'.");
                ViewSheet sheet = doc.Add(new ViewSheet { viewType = ViewType.DrawingSheet, scale = 1, sheetNumber = (string)s["number"] ?? "" }, BuiltInCategory.OST_Sheets);
                sheet.SetNameInternal((string)s["name"] ?? "Unnamed");
                if (titleBlock != null)
                {
                    FamilyInstance tb = doc.Add(new FamilyInstance { typeId = titleBlock.Id, OwnerViewId = sheet.Id, location = new LocationPoint(XYZ.Zero) }, BuiltInCategory.OST_TitleBlocks);
                    tb.SetNameInternal(titleBlock.Name);
                }
                ReadParameters(sheet, s);
            }
        }

        /// <summary>The element a model file names by uniqueId or name.</summary>
        internal static Element Named(Document doc, string nameOrUniqueId)
            => doc.AllElements.FirstOrDefault(e => e.UniqueId == nameOrUniqueId) ?? doc.AllElements.FirstOrDefault(e => e.Name == nameOrUniqueId && !(e is ElementType));
    }
}
