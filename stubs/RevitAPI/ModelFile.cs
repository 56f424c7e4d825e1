// Stand-in for Revit's model files (not Autodesk's format): a document is opened from a JSON file of
// this stand-in's own format. Lengths are in feet; points are [x, y] or [x, y, z]. Example:
// {
//   "title": "Two levels", "units": "Imperial",
//   "levels": [ { "name": "Level 1", "elevation": 0 }, { "name": "Level 2", "elevation": 12 } ],
//   "viewFamilyTypes": [ { "name": "Floor Plan", "family": "FloorPlan", "template": "Architectural Plan" } ],
//   "viewTemplates": [ { "name": "Architectural Plan", "viewType": "FloorPlan", "scale": 48 } ],
//   "views": [ { "name": "Level 1", "viewType": "FloorPlan", "level": "Level 1", "active": true } ],
//   "storage": { "<schema guid>": { "<field>": "<string value>" } }    (extensible storage on the project information)
// }
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        public static Document Load(Application application, string path)
        {
            JObject model = JObject.Parse(File.ReadAllText(path));
            Document doc = new Document(application, path);
            if (model["title"] != null) doc.Title = (string)model["title"];
            doc.DisplayUnitSystem = string.Equals((string)model["units"], "Metric", StringComparison.OrdinalIgnoreCase) ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;

            ProjectInfo info = doc.Add(new ProjectInfo(), BuiltInCategory.INVALID);
            info.SetNameInternal((string)model["projectName"] ?? doc.Title);
            doc.Add(new Phase()).SetNameInternal("New Construction");

            Dictionary<string, Level> levels = new Dictionary<string, Level>();
            foreach (JToken l in Items(model, "levels"))
            {
                Level level = doc.Add(new Level { elevation = (double?)l["elevation"] ?? 0 }, BuiltInCategory.OST_Levels);
                level.SetNameInternal((string)l["name"]);
                ReadParameters(level, l);
                levels[level.Name] = level;
            }

            Dictionary<string, View> templates = new Dictionary<string, View>();
            foreach (JToken t in Items(model, "viewTemplates"))
            {
                View template = doc.Add(NewView(ParseEnum<ViewType>(t["viewType"], ViewType.FloorPlan)), BuiltInCategory.OST_Views);
                template.isTemplate = true;
                template.scale = (int?)t["scale"] ?? 96;
                template.detailLevel = ParseEnum(t["detailLevel"], ViewDetailLevel.Coarse);
                template.SetNameInternal((string)t["name"]);
                templates[template.Name] = template;
            }

            foreach (JToken t in Items(model, "viewFamilyTypes"))
            {
                ViewFamilyType type = doc.Add(new ViewFamilyType { viewFamily = ParseEnum(t["family"], ViewFamily.FloorPlan) });
                type.SetNameInternal((string)t["name"]);
                type.FamilyName = type.viewFamily.ToString();
                if (t["template"] != null && templates.TryGetValue((string)t["template"], out View template))
                    type.defaultTemplateId = template.Id;
            }

            View active = null;
            foreach (JToken v in Items(model, "views"))
            {
                ViewType kind = ParseEnum(v["viewType"], ViewType.FloorPlan);
                View view = doc.Add(NewView(kind), BuiltInCategory.OST_Views);
                view.SetNameInternal((string)v["name"]);
                view.scale = (int?)v["scale"] ?? 96;
                if (v["level"] != null && levels.TryGetValue((string)v["level"], out Level level))
                {
                    view.genLevelId = level.Id;
                    view.origin = new XYZ(0, 0, level.elevation);
                }
                if (kind == ViewType.CeilingPlan) view.viewDirection = -XYZ.BasisZ;
                ViewFamilyType type = doc.AllElements.OfType<ViewFamilyType>().FirstOrDefault(t => t.viewFamily.ToString() == kind.ToString());
                if (type != null) view.typeId = type.Id;
                if (v["template"] != null && templates.TryGetValue((string)v["template"], out View template))
                    view.viewTemplateId = template.Id;
                if ((bool?)v["active"] == true || active == null) active = view;
            }
            doc.ActiveView = active;

            foreach (JProperty schema in (model["storage"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Guid guid = Guid.Parse(schema.Name);
                JObject fields = (JObject)schema.Value;
                Schema s = Schema.Lookup(guid) ?? RegisterStringSchema(guid, fields);
                Entity entity = new Entity(s);
                foreach (JProperty f in fields.Properties())
                    entity.Set(s.GetField(f.Name), (string)f.Value);
                info.entities[guid] = entity;
            }
            return doc;
        }

        private static Schema RegisterStringSchema(Guid guid, JObject fields)
        {
            SchemaBuilder builder = new SchemaBuilder(guid);
            foreach (JProperty f in fields.Properties()) builder.AddSimpleField(f.Name, typeof(string));
            return builder.Finish();
        }

        private static View NewView(ViewType kind) => kind switch
        {
            ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.AreaPlan or ViewType.EngineeringPlan => new ViewPlan { viewType = kind },
            _ => new View { viewType = kind },
        };

        internal static IEnumerable<JToken> Items(JObject model, string key) => (model[key] as JArray) ?? Enumerable.Empty<JToken>();

        internal static T ParseEnum<T>(JToken token, T fallback) where T : struct
            => token != null && Enum.TryParse((string)token, true, out T value) ? value : fallback;

        internal static XYZ Point(JToken token)
        {
            JArray a = (JArray)token;
            return new XYZ((double)a[0], (double)a[1], a.Count > 2 ? (double)a[2] : 0);
        }

        /// <summary>The element's own parameters: "parameters": { "Comments": "text", "Fire Rating": 2 }.</summary>
        internal static void ReadParameters(Element element, JToken item)
        {
            foreach (JProperty p in (item["parameters"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                switch (p.Value.Type)
                {
                    case JTokenType.Integer: element.SetOwnParameter(p.Name, StorageType.Integer, (int)p.Value); break;
                    case JTokenType.Float: element.SetOwnParameter(p.Name, StorageType.Double, (double)p.Value); break;
                    default: element.SetOwnParameter(p.Name, StorageType.String, (string)p.Value); break;
                }
            }
        }
    }
}
